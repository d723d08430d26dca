// Stand-in for the PlayFab client SDK's request and result models (PlayFab.ClientModels), with the
// members the app reads or sets.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PlayFab.ClientModels
{
    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string CatalogVersion;
        public string DisplayName;
        public string Description;
        public Dictionary<string, uint> VirtualCurrencyPrices;

        // Title data only: the currencies granted with the item (PlayFab's bundled virtual currencies).
        [JsonProperty] internal Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public class ItemInstance
    {
        public string ItemId;
        public string ItemClass;
        public string DisplayName;
        public uint UnitPrice;
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string TitleId;
        public string AndroidDeviceId;
        public bool? CreateAccount;
        public string OS;
        public string AndroidDevice;
    }

    public class LoginResult
    {
        public string PlayFabId;
    }

    public class GetCatalogItemsRequest
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult
    {
        public List<CatalogItem> Catalog;
    }

    public class GetUserInventoryRequest { }

    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    public class PurchaseItemRequest
    {
        public string CatalogVersion;
        public string ItemId;
        public string VirtualCurrency;
        public int Price;
    }

    /// <summary>
    /// Empty in this stub, while PlayFab's purchase result lists the item instances that were
    /// granted.
    /// </summary>
    public class PurchaseItemResult { }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
    }

    public class UpdateUserDataResult { }

    public class GetUserDataRequest
    {
        public List<string> Keys;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UserDataRecord
    {
        public string Value;
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
    }

    /// <summary>
    /// Empty in this stub, while PlayFab's result carries the function's return value, its logs and
    /// any script error.
    /// </summary>
    public class ExecuteCloudScriptResult { }

    public class ValidateGooglePlayPurchaseRequest
    {
        public string CurrencyCode;
        public uint? PurchasePrice;
        public string ReceiptJson;
        public string Signature;
    }

    public class ValidateGooglePlayPurchaseResult { }
}
