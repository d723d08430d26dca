// Stand-in for Unity IAP (UnityEngine.Purchasing) on a Google Play store: prices come from
// Purchasing/GooglePlayStore.json next to the program; every purchase is declined unless the host has set it paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.Hosting;

namespace UnityEngine.Purchasing
{
    public enum AppStore { GooglePlay }

    public enum ProductType { Consumable }

    public enum InitializationFailureReason { NoProductsAvailable }

    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

    public enum PurchaseProcessingResult { Complete }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance(AppStore androidStore) { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ids = new List<string>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ids.Add(id);
            return this;
        }
    }

    public class ProductDefinition
    {
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        internal bool available;
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        public Product WithID(string id) { return all.Find(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public static class UnityPurchasing
    {
        sealed class StoreData
        {
            public string Locale;
            public Dictionary<string, decimal> Prices;
        }

        sealed class Store : IStoreController, IExtensionProvider
        {
            internal IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null) { Debug.LogWarning("Unable to purchase unknown product with id: " + productId); return; }
                bool paid = HostPaid;
                Later.Call(() =>
                {
                    if (!product.available) listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    else if (!paid) listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    else
                    {
                        product.transactionID = Guid.NewGuid().ToString("N");
                        product.receipt = Receipt(productId, product.transactionID);
                        listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                    }
                });
            }
        }

        /// <summary>Host control: while true, purchases are paid; otherwise the store declines them.</summary>
        public static bool HostPaid;

        static UnityPurchasing() { Engine.Resetting += () => HostPaid = false; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Purchasing", "GooglePlayStore.json");
            var data = JsonConvert.DeserializeObject<StoreData>(File.ReadAllText(path));
            var culture = new CultureInfo(data.Locale);
            var store = new Store { listener = listener };
            foreach (string id in builder.ids)
            {
                decimal price;
                bool listed = data.Prices.TryGetValue(id, out price);
                store.products.all.Add(new Product
                {
                    available = listed,
                    definition = new ProductDefinition { storeSpecificId = id },
                    metadata = listed
                        ? new ProductMetadata { localizedPriceString = price.ToString("C", culture), isoCurrencyCode = new RegionInfo(culture.Name).ISOCurrencySymbol, localizedPrice = price }
                        : new ProductMetadata { localizedPriceString = "", isoCurrencyCode = "" }
                });
            }
            Later.Call(() =>
            {
                if (store.products.all.Exists(p => p.available)) listener.OnInitialized(store, store);
                else listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            });
        }

        /// <summary>A receipt in Unity IAP's unified shape around a Google Play purchase; the store has no signing key here.</summary>
        static string Receipt(string productId, string token)
        {
            string json = JsonConvert.SerializeObject(new
            {
                orderId = "GPA." + token.Substring(0, 20),
                packageName = Application.identifier,
                productId,
                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseState = 0,
                purchaseToken = token
            });
            // The signature is a plain SHA-1 hash of the json, not an RSA signature from Google
            // Play, so checking it against the app's public key fails, unlike a real store
            // receipt.
            string signature = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(json)));
            string payload = JsonConvert.SerializeObject(new { json, signature });
            return JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = token, Payload = payload });
        }
    }
}
