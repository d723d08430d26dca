// Stand-in for the PlayFab game server behind the client SDK: the title's catalogs and starting
// balances come from PlayFab/PlayFabTitle.json next to the program; players (by device id) are kept in
// PlayFabPlayers.json in the engine's data folder, read at each engine reset and written when they change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine.Hosting;

namespace PlayFab
{
    public static class PlayFabServer
    {
        sealed class Title
        {
            public string TitleId;
            public string PrimaryCatalog;
            public Dictionary<string, int> StartingBalances;
            public Dictionary<string, List<CatalogItem>> Catalogs;
        }

        sealed class Player
        {
            public string Id;
            public Dictionary<string, int> Currency;
            public readonly List<ItemInstance> Inventory = new List<ItemInstance>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        internal sealed class Refusal : Exception
        {
            public readonly PlayFabErrorCode Code;
            public Refusal(PlayFabErrorCode code) : base(code.ToString()) { Code = code; }
        }

        static readonly Title title = Load();
        static readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        static Player session;

        /// <summary>Host control: while true, calls sent fail with ConnectionError, as with no network.</summary>
        public static bool Offline;

        static PlayFabServer() { Read(); Engine.Resetting += () => { Read(); session = null; Offline = false; }; }

        static string PlayersFile { get { return Path.Combine(Engine.DataPath, "PlayFabPlayers.json"); } }

        static void Read()
        {
            players.Clear();
            if (File.Exists(PlayersFile)) JsonConvert.PopulateObject(File.ReadAllText(PlayersFile), players);
        }

        static void Write() { File.WriteAllText(PlayersFile, JsonConvert.SerializeObject(players, Formatting.Indented)); }

        internal static string TitleId { get { return title.TitleId; } }

        static Title Load()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlayFab", "PlayFabTitle.json");
            var t = JsonConvert.DeserializeObject<Title>(File.ReadAllText(path));
            foreach (KeyValuePair<string, List<CatalogItem>> c in t.Catalogs)
                foreach (CatalogItem item in c.Value) item.CatalogVersion = c.Key;
            return t;
        }

        static Player Session()
        {
            if (session == null) throw new Refusal(PlayFabErrorCode.NotAuthenticated);
            return session;
        }

        static List<CatalogItem> Catalog(string version)
        {
            List<CatalogItem> items;
            title.Catalogs.TryGetValue(string.IsNullOrEmpty(version) ? title.PrimaryCatalog : version, out items);
            return items ?? new List<CatalogItem>();
        }

        static void Grant(Player p, CatalogItem item, uint price)
        {
            // The granted instance gets no ItemInstanceId or purchase date, though PlayFab sets
            // both on each item it grants.
            p.Inventory.Add(new ItemInstance { ItemId = item.ItemId, ItemClass = item.ItemClass, DisplayName = item.DisplayName, UnitPrice = price });
            if (item.BundledVirtualCurrencies != null)
                foreach (KeyValuePair<string, uint> c in item.BundledVirtualCurrencies)
                {
                    int balance;
                    p.Currency.TryGetValue(c.Key, out balance);
                    p.Currency[c.Key] = balance + (int)c.Value;
                }
        }

        internal static LoginResult Login(LoginWithAndroidDeviceIDRequest request)
        {
            string device = request.AndroidDeviceId ?? "";
            Player p;
            if (!players.TryGetValue(device, out p))
            {
                // As in PlayFab, an unknown device without CreateAccount set to true is refused
                // with AccountNotFound rather than given an account.
                if (request.CreateAccount != true) throw new Refusal(PlayFabErrorCode.AccountNotFound);
                // The id is derived from the device id, so it stays the same for a device.
                byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(device));
                p = new Player
                {
                    Id = BitConverter.ToString(hash, 0, 8).Replace("-", ""),
                    Currency = new Dictionary<string, int>(title.StartingBalances)
                };
                players[device] = p;
                Write();
            }
            session = p;
            return new LoginResult { PlayFabId = p.Id };
        }

        internal static GetCatalogItemsResult GetCatalog(GetCatalogItemsRequest request)
        {
            Session();
            return new GetCatalogItemsResult { Catalog = new List<CatalogItem>(Catalog(request.CatalogVersion)) };
        }

        internal static GetUserInventoryResult GetInventory()
        {
            Player p = Session();
            return new GetUserInventoryResult
            {
                Inventory = new List<ItemInstance>(p.Inventory),
                VirtualCurrency = new Dictionary<string, int>(p.Currency)
            };
        }

        internal static PurchaseItemResult Purchase(PurchaseItemRequest request)
        {
            Player p = Session();
            CatalogItem item = Catalog(request.CatalogVersion).FirstOrDefault(i => i.ItemId == request.ItemId);
            if (item == null) throw new Refusal(PlayFabErrorCode.ItemNotFound);
            uint price;
            if (!item.VirtualCurrencyPrices.TryGetValue(request.VirtualCurrency, out price)) throw new Refusal(PlayFabErrorCode.WrongVirtualCurrency);
            if (request.Price != price) throw new Refusal(PlayFabErrorCode.WrongPrice);
            int balance;
            p.Currency.TryGetValue(request.VirtualCurrency, out balance);
            if (balance < price) throw new Refusal(PlayFabErrorCode.InsufficientFunds);
            p.Currency[request.VirtualCurrency] = balance - (int)price;
            Grant(p, item, price);
            Write();
            return new PurchaseItemResult();
        }

        internal static UpdateUserDataResult UpdateData(UpdateUserDataRequest request)
        {
            Player p = Session();
            foreach (KeyValuePair<string, string> kv in request.Data) p.Data[kv.Key] = kv.Value;
            Write();
            return new UpdateUserDataResult();
        }

        internal static GetUserDataResult GetData(GetUserDataRequest request)
        {
            Player p = Session();
            var data = new Dictionary<string, UserDataRecord>();
            foreach (string key in request.Keys ?? p.Data.Keys.ToList())
                if (p.Data.ContainsKey(key)) data[key] = new UserDataRecord { Value = p.Data[key] };
            return new GetUserDataResult { Data = data };
        }

        /// <summary>The title's cloud script: AddCurrency sets each given currency to the given total.</summary>
        internal static ExecuteCloudScriptResult RunCloudScript(ExecuteCloudScriptRequest request)
        {
            Player p = Session();
            if (request.FunctionName != "AddCurrency") throw new Refusal(PlayFabErrorCode.CloudScriptNotFound);
            // The cloud script is fixed C# here, not the title's uploaded script; any parameter
            // without a "currencies" object fails here with an exception rather than a PlayFab
            // error.
            foreach (KeyValuePair<string, JToken> c in (JObject)JObject.FromObject(request.FunctionParameter)["currencies"])
                p.Currency[c.Key] = (int)c.Value;
            Write();
            return new ExecuteCloudScriptResult();
        }

        /// <summary>Grants the primary-catalog item named by the Google Play receipt's productId.</summary>
        internal static ValidateGooglePlayPurchaseResult ValidateReceipt(ValidateGooglePlayPurchaseRequest request)
        {
            Player p = Session();
            string productId;
            // Signature, CurrencyCode and PurchasePrice are ignored and a receipt may be redeemed
            // again, whereas PlayFab checks the signature against the title's Google Play key and
            // refuses a receipt already used.
            try { productId = (string)JObject.Parse(request.ReceiptJson)["productId"]; }
            catch (JsonException) { throw new Refusal(PlayFabErrorCode.InvalidReceipt); }
            CatalogItem item = Catalog(null).FirstOrDefault(i => i.ItemId == productId);
            if (item == null) throw new Refusal(PlayFabErrorCode.InvalidReceipt);
            Grant(p, item, 0);
            Write();
            return new ValidateGooglePlayPurchaseResult();
        }
    }
}
