/*
 * Connects the game to PlayFab and Unity IAP. It logs in with the Android device ID, loads the
 * player's inventory and currency balances, fetches the PlayFab catalog and registers each catalog
 * item as a consumable Google Play product. Initialize runs these steps in order: Authenticate,
 * RefreshInventory, RefreshIAPItems, then InitializePurchasing, and it finishes only when Unity
 * IAP calls OnInitialized. The store reports through IStoreListener callbacks, so the pending
 * handlers for initialization and for a real-money purchase are kept in fields and cleared once
 * they fire. Many failure paths pass a null PlayFabError, so failure handlers must accept null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PlayFab;
using PlayFab.ClientModels;

using UnityEngine.Purchasing;


public class CloudManager : MonoBehaviour, IStoreListener {
  
  /// <summary>
  /// When true, Start begins Initialize with no callbacks.
  /// </summary>
  public bool autoInitialize = true;
  /// <summary>
  /// PlayFab player id, set by a successful login; isAuthenticated only checks that it is
  /// non-empty.
  /// </summary>
  [HideInInspector] public string userId;
  [HideInInspector] public List<ItemInstance> inventory;
  /// <summary>
  /// Balances keyed by currency code. RefreshInventory replaces the whole dictionary, and
  /// IncreaseCurrency adjusts it only after its cloud call succeeds. It stays null until the first
  /// inventory refresh.
  /// </summary>
  [HideInInspector] public Dictionary<string, int> currencies;
  /// <summary>
  /// Currency code used by the Purchase overloads that take no currency argument.
  /// </summary>
  public string defaultVirtualCurrency;
  /// <summary>
  /// Handlers for the initialization in progress; RefreshIAPItems stores them and OnInitialized or
  /// OnInitializeFailed consumes them.
  /// </summary>
  private Action<PlayFabError> _pfErrorInitIAPs;
  private Action _pfSucceedInitIAPs;
  /// <summary>
  /// Handlers for the single pending real-money purchase; each BuyIAPProduct call replaces them.
  /// </summary>
  private Action<PlayFabError> _pfErrorPurchaseIAP;
  private Action _pfSucceedIAP;
  private bool _initializing;
  private List<CatalogItem> Catalog;
  /// <summary>
  /// Static, so every CloudManager instance shares the Unity IAP controller and it outlives any one
  /// instance.
  /// </summary>
  private static IStoreController m_StoreController;

  // Start is called before the first frame update
  void Start() {
    // Keeps the manager alive across scene loads, so login and store state persist.
    DontDestroyOnLoad(gameObject);

    if (autoInitialize) {
      Initialize(null, null);
    }
  }

  // Update is called once per frame
  void Update() {

  }

  public bool isAuthenticated {
    get { return !string.IsNullOrEmpty(userId); }
  }

  /// <summary>
  /// True only when both the store controller exists and the PlayFab catalog has been loaded.
  /// </summary>
  public bool isInitialized {
    get { return (m_StoreController != null) && (Catalog != null); }
  }

  public List<CatalogItem> iapCatalog {
    get { return Catalog; }
  }

  public bool isInitializing {
    get { return _initializing; }
  }

  /// <summary>
  /// Reports success at once when everything is ready. A second call made while initialization is
  /// running fails at once with a null error instead of waiting.
  /// </summary>
  public void Initialize(Action succeeded, Action<PlayFabError> failed) {
    if (isInitialized) {
      succeeded?.Invoke();
      return;
    } else if (_initializing) {
      failed?.Invoke(null);
      return;
    }

    _initializing = true;

    // The wrappers clear the in-progress flag on either outcome before passing it on, so a failed
    // attempt can be retried.
    _Initialize(
      () => {
        _initializing = false;
        succeeded?.Invoke();
      }, (error) => {
        _initializing = false;
        failed?.Invoke(error);
      }); 

  }

  /// <summary>
  /// Picks the payment path from the item's VirtualCurrencyPrices. An "RM" entry sends the item
  /// through the Google Play store; otherwise a price in VC buys it with PlayFab virtual currency.
  /// Items with no prices, or with neither key, fail with a null error.
  /// </summary>
  public void Purchase(CatalogItem item, string VC, Action<CatalogItem> succeeded, Action<PlayFabError> failed) {

    if (!isInitialized || item == null) {
      failed?.Invoke(null);
      return;
    }

    if (item.VirtualCurrencyPrices != null && item.VirtualCurrencyPrices.Count > 0) {

      if (item.VirtualCurrencyPrices.ContainsKey("RM")) {

        BuyIAPProduct(item.ItemId, () => {
          succeeded?.Invoke(item);
        }, failed); 

      } else if (item.VirtualCurrencyPrices.ContainsKey(VC)) {

        // The catalog price is cast to int, so a price of 50 in VC sends Price 50; the request
        // uses the item's own catalog version.
        var request = new PurchaseItemRequest {
          CatalogVersion = item.CatalogVersion,
          ItemId = item.ItemId,
          VirtualCurrency = VC,
          Price = (int)item.VirtualCurrencyPrices[VC]
        };

        PlayFabClientAPI.PurchaseItem(request,
          (PurchaseItemResult result) => {
            succeeded?.Invoke(item);
          }, failed);

      } else {
        failed?.Invoke(null);
      }


    } else {
      failed?.Invoke(null);
    }

  }

  public void Purchase(CatalogItem item, Action<CatalogItem> succeeded, Action<PlayFabError> failed) {

    Purchase(item, defaultVirtualCurrency, succeeded, failed);

  }

  /// <summary>
  /// Finds the id in the loaded catalog; if several items share the id, the last one found is used.
  /// The purchase uses the default virtual currency.
  /// </summary>
  public void Purchase(string id, Action<CatalogItem> succeeded, Action<PlayFabError> failed) {
    if (iapCatalog == null || iapCatalog.Count <= 0) {
      failed?.Invoke(null);
      return;
    }

    CatalogItem item = null;

    foreach (var i in iapCatalog) {
      if (i.ItemId == id) {
        item = i;
      }
    }

    if (item == null) {
      failed?.Invoke(null);
      return;
    }

    Purchase(item, defaultVirtualCurrency, succeeded, failed);

  }

  /// <summary>
  /// Requires a finished Initialize even though only PlayFab is called. The result goes to the
  /// caller and is not stored in Catalog.
  /// </summary>
  public void FetchPurchaseCatalog(string catalogVersion, Action<List<CatalogItem>> succeeded, Action<PlayFabError> failed) {
    if (!isInitialized) {
      failed?.Invoke(null);
      return;
    }

    var request = new GetCatalogItemsRequest { CatalogVersion = catalogVersion };
    PlayFabClientAPI.GetCatalogItems(request,
      (GetCatalogItemsResult result) => {
        succeeded?.Invoke(result.Catalog); 
      }, (PlayFabError error) => {
        failed?.Invoke(error);

     });
  }

  /// <summary>
  /// Needs only a login, not a ready store, which lets the initialization chain call it before the
  /// store exists.
  /// </summary>
  public void RefreshInventory(Action succeeded, Action<PlayFabError> failed) {
    if (!isAuthenticated) {
      failed?.Invoke(null);
      return;
    }

    PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(),
      (GetUserInventoryResult result) => {
        inventory = result.Inventory;
        currencies = result.VirtualCurrency;

        succeeded?.Invoke();

      }, (PlayFabError error) => {
        failed?.Invoke(error);
      });
  }

  /// <summary>
  /// Writes one key/value pair to the player's PlayFab user data.
  /// </summary>
  public void UpdateUserData(string key, string value, Action succeeded, Action<PlayFabError> failed) {
    if (!isInitialized) {
      failed?.Invoke(null);
      return;
    }

    var data = new Dictionary<string, string>();
    data.Add(key, value);
    var request = new UpdateUserDataRequest() { Data = data };

    PlayFabClientAPI.UpdateUserData(request,
      (UpdateUserDataResult result) => {
        succeeded?.Invoke();
      }, failed);
  }

  public void FetchUserData(string key, Action<string> succeeded, Action<PlayFabError> failed) {
    if (!isInitialized) {
      failed?.Invoke(null);
      return;
    }

    var keys = new List<string>();
    keys.Add(key);
    var request = new GetUserDataRequest() { Keys = keys };

    PlayFabClientAPI.GetUserData(request, 
      (GetUserDataResult result) => {
        // A missing key gives null instead of a failure; without a success handler the result is
        // dropped.
        if (succeeded != null) {
          if (result.Data != null && result.Data.ContainsKey(key)) {
            succeeded(result.Data[key].Value);
          } else {
            succeeded(null);
          }
        }
      }, (PlayFabError error) => {
        failed?.Invoke(error);
      });

  }

  /**
   * 소모값을 갱신합니다. val 만큼 증가합니다(음수를 입력하면 val 만큼 감소합니다)
   */
  public void IncreaseCurrency(string currency, int val, Action succeeded, Action<PlayFabError> failed) {
    // The cloud script receives the new total, not the change, and the local balance changes only
    // after the script succeeds. For example, a balance of 10 with val -3 sends 7, while val -11
    // gives -1 and is rejected locally. An unknown currency code also fails with a null error.
    if (!isInitialized) {
      failed?.Invoke(null);
      return;
    }

    if (currencies.ContainsKey(currency)) {
      if (currencies[currency]+val > -1) {

        var cs = new Dictionary<string, int>();
        cs.Add(currency, currencies[currency] + val);

        var request = new ExecuteCloudScriptRequest() {
          FunctionName = "AddCurrency",
          FunctionParameter = new { currencies = cs }
        };

        PlayFabClientAPI.ExecuteCloudScript(request,
        (ExecuteCloudScriptResult result) => {
          currencies[currency] += val;
          succeeded?.Invoke();
        }, failed);

      } else {
        failed?.Invoke(null);
      }
    } else {
      failed?.Invoke(null);
    }

  }

  //인앱이랑 아이템 업데이트
  private void _Initialize(Action succeeded, Action<PlayFabError> failed) {

    // Skips the login when a user id is already set. Either way, the inventory is refreshed before
    // the catalog is fetched and the store is set up.
    if (!isAuthenticated) {
      Authenticate(() => {

        RefreshInventory(() => {
        RefreshIAPItems(succeeded, failed);
        }, failed);

      }, failed);

    } else {
      RefreshInventory(() => {
        RefreshIAPItems(succeeded, failed);
      }, failed);
    }

  }

  private void Authenticate(Action succeeded, Action<PlayFabError> failed) {
    if (isAuthenticated) {
      succeeded?.Invoke();
    } else {
      // CreateAccount makes the first login from a device create a new PlayFab account tied to its
      // device id.
      var request = new LoginWithAndroidDeviceIDRequest {
        TitleId = PlayFabSettings.TitleId,
        AndroidDeviceId = GetDeviceId(),
        CreateAccount = true,
        OS = SystemInfo.operatingSystem,
        AndroidDevice = SystemInfo.deviceModel,
      };

      PlayFabClientAPI.LoginWithAndroidDeviceID(request,
        (LoginResult result) => {
          userId = result.PlayFabId;
          succeeded?.Invoke();
        }, (PlayFabError error) => {

          failed?.Invoke(error);

        });
    }
  }

  /// <summary>
  /// Reads Android's Settings.Secure android_id through JNI; these calls work only in an Android
  /// player.
  /// </summary>
  private string GetDeviceId() {
    AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
    AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
    AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
    return secure.CallStatic<string>("getString", contentResolver, "android_id");

  }

  /// <summary>
  /// The handlers are stored only after the catalog arrives, because InitializePurchasing finishes
  /// through the IStoreListener callbacks rather than by returning.
  /// </summary>
  private void RefreshIAPItems(Action succeeded, Action<PlayFabError> failed) {
    var request = new GetCatalogItemsRequest();

    PlayFabClientAPI.GetCatalogItems(request,
      (GetCatalogItemsResult result) => {

      _pfErrorInitIAPs = failed;
      _pfSucceedInitIAPs = succeeded;

      Catalog = result.Catalog;

      InitializePurchasing();

      }, (PlayFabError error) => {
        failed?.Invoke(error);
      });
  }

  /// <summary>
  /// Does nothing when already initialized. Each catalog item id becomes a consumable Google Play
  /// product id, so store product ids have to match the PlayFab item ids.
  /// </summary>
  public void InitializePurchasing() {
    if (isInitialized) {
      return;
    }

    var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(AppStore.GooglePlay));

    foreach (var i in Catalog) {
      builder.AddProduct(i.ItemId, ProductType.Consumable);
    }

    UnityPurchasing.Initialize(this, builder);
  }

  /// <summary>
  /// Returns the store's localized price text, or an empty string when the store is not ready or
  /// the id is unknown.
  /// </summary>
  public string GetDisplayPrice(string id) {
    if (m_StoreController != null) {
      var p = m_StoreController.products.WithID(id);

      if (p != null) {
        return p.metadata.localizedPriceString;
      }
    }
    return String.Empty;
  }

  /// <summary>
  /// Calls the pending success handler once and then clears it.
  /// </summary>
  public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
    m_StoreController = controller;
    if (_pfSucceedInitIAPs != null) {
      _pfSucceedInitIAPs();
      _pfSucceedInitIAPs = null;
    }

  }
  /// <summary>
  /// Failure is reported with a null error, since the store's reason is not a PlayFabError.
  /// </summary>
  public void OnInitializeFailed(InitializationFailureReason error) {
    Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);

    _pfErrorInitIAPs?.Invoke(null);
    _pfErrorInitIAPs = null;
  }
  public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
    Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

    _pfErrorPurchaseIAP?.Invoke(null);
    _pfErrorPurchaseIAP = null;
  }

  /// <summary>
  /// Unity IAP calls this to confirm each purchase. Every path returns Complete, even before
  /// PlayFab validation has answered, so the store treats the transaction as finished at once. The
  /// pending purchase handlers fire later from the validation callbacks.
  /// </summary>
  public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
    if (!isInitialized) {
      return PurchaseProcessingResult.Complete;
    }

    if (e.purchasedProduct == null) {
      Debug.LogWarning("Attempted to process purchasewith unknown product. Ignoring");

      _pfErrorPurchaseIAP?.Invoke(null);
      _pfErrorPurchaseIAP = null;

      return PurchaseProcessingResult.Complete;
    }

    if (String.IsNullOrEmpty(e.purchasedProduct.receipt)) {
      Debug.LogWarning("Attempted to process purchase with no receipt: ignoring");

      _pfErrorPurchaseIAP?.Invoke(null);
      _pfErrorPurchaseIAP = null;

      return PurchaseProcessingResult.Complete;
    }

    Debug.Log("Processing transaction: " + e.purchasedProduct.transactionID);

    // The receipt holds nested JSON: the outer Payload string contains json and signature, which
    // are passed on unchanged for validation.
    GooglePurchase google = GooglePurchase.FromJson(e.purchasedProduct.receipt);

    PlayFab.ClientModels.ValidateGooglePlayPurchaseRequest request = new PlayFab.ClientModels.ValidateGooglePlayPurchaseRequest();
    request.CurrencyCode = e.purchasedProduct.metadata.isoCurrencyCode;
    // Converts the localized price to hundredths, so 4.99 becomes 499.
    request.PurchasePrice = (uint)(e.purchasedProduct.metadata.localizedPrice * 100);
    request.ReceiptJson = google.PayloadData.json;
    request.Signature = google.PayloadData.signature;

    PlayFabClientAPI.ValidateGooglePlayPurchase(request, 
    (PlayFab.ClientModels.ValidateGooglePlayPurchaseResult result) => {
      _pfSucceedIAP?.Invoke();
      _pfSucceedIAP = null;
    }, (PlayFabError error) => {
      _pfErrorPurchaseIAP?.Invoke(error);
      _pfErrorPurchaseIAP = null;
    });

    return PurchaseProcessingResult.Complete;
  }

  private void BuyIAPProduct(string productId, Action succeeded, Action<PlayFabError> failed) {
    if (!isInitialized) {
      failed?.Invoke(null);
      return;
    }

    // The handlers wait in fields because the outcome arrives later, through ProcessPurchase or
    // OnPurchaseFailed.
    _pfErrorPurchaseIAP = failed;
    _pfSucceedIAP = succeeded;
    m_StoreController.InitiatePurchase(productId); 

  }


}

//사용 방법 GooglePurchase google = GooglePurchase.FromJson(product.receipt);
public class JsonData {
  /// <summary>
  /// Fields of the purchase json inside a Google Play receipt; JsonUtility fills them by exact
  /// name.
  /// </summary>
  public string orderId;
  public string packageName;
  public string productId;
  public long purchaseTime;
  public int purchaseState;
  public string purchaseToken;
}

public class PayloadData {
  public JsonData JsonData;

  // JSON Fields, ! Case-sensitive
  public string signature;
  public string json;

  /// <summary>
  /// Parses the payload, then parses its json string again into JsonData; the raw json string is
  /// kept for validation.
  /// </summary>
  public static PayloadData FromJson(string json) {
    var payload = JsonUtility.FromJson<PayloadData>(json);
    payload.JsonData = JsonUtility.FromJson<JsonData>(payload.json);
    return payload;
  }
}

public class GooglePurchase {
  public PayloadData PayloadData;

  // JSON Fields, ! Case-sensitive
  public string Store;
  public string TransactionID;
  public string Payload;

  /// <summary>
  /// Parses the outer receipt, then its Payload string, in two separate JsonUtility passes.
  /// </summary>
  public static GooglePurchase FromJson(string json) {
    var receipt = JsonUtility.FromJson<GooglePurchase>(json);
    receipt.PayloadData = global::PayloadData.FromJson(receipt.Payload);
    return receipt;
  }
}
