/*
 * Runs the park management screen. Start loads local history from PlayerPrefs and waits for the
 * CloudManager to initialize. It then fetches timers, inventory, the "Park Upgrades" catalog and
 * park data in a nested callback chain, and builds the ride and shop lists. Owned items come from
 * the inventory and purchasable ones from the catalog; both are merged into allUpgrades, where the
 * purchase, hurry, supply, level-up and pricing actions look items up. Each cloud action sets the
 * busy state through OnCloudUpdateStart and clears it through OnCloudUpdateComplete or
 * OnCloudUpdateFailed. Park data is rebuilt from the owned lists on every save, and timers are
 * uploaded by a coroutine that waits until no update is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine.UI;

/// <summary>
/// Tomorrow's weather; rootSimulator writes it through TryShowCountdown, and
/// GetWeatherTypeTomorrowAsText turns it into display text.
/// </summary>
public enum WeatherType
{
	Sunny,
	Cloudy,
	Overcast,
	Showers,
	HeavyRain
}

public class MyParkManager : MonoBehaviour {
	public UIParkUpgrade prefabUpgradeUI;
	public GameObject prefabDividerUI;

	public RectTransform rootRides;
	public RectTransform rootRidesListContainer;
	public RectTransform rootShops;
	public RectTransform rootShopsListContainer;

	public RectTransform rootMarketing;

	public RectTransform rootCurrencyShop;
	public RectTransform rootBusy;
	public RectTransform rootLoading;
	public UIMyParkError rootError;

	public Text txtCurrencyShopOutOfFunds;

	// userdata
	private UserParkData parkdata = new UserParkData();
	/// <summary>
	/// Holds SecureTimers keyed by item id, plus a "_dayTimer" entry that LateTimersToCloud keeps
	/// when it prunes stopped timers.
	/// </summary>
	private UserTimerData timerdata = new UserTimerData();
	/// <summary>
	/// Loaded from PlayerPrefs under history.id in Start, and cleared if the stored JSON fails to
	/// import.
	/// </summary>
	private ParkHistoryData history = new ParkHistoryData();

	public UISimulator rootSimulator;

	// upgrade info class
	public List<UpgradeInfo> myRides = new List<UpgradeInfo>();
	/// <summary>
	/// Catalog rides the player does not own, kept in ascending purchase price by AddSortedRide.
	/// </summary>
	public List<UpgradeInfo> purchaseRides = new List<UpgradeInfo>();
	public List<UpgradeInfo> myShops = new List<UpgradeInfo>();
	public List<UpgradeInfo> purchaseShops = new List<UpgradeInfo>();
	/// <summary>
	/// Every owned and purchasable upgrade keyed by item id; RefreshLocalData clears and rebuilds
	/// it together with the four lists.
	/// </summary>
	public Dictionary<string, UpgradeInfo> allUpgrades = new Dictionary<string, UpgradeInfo>();

	// cloud manager
	private CloudManager cm;
	/// <summary>
	/// Set only after park data is fetched. Until then the price and currency getters return
	/// sentinels or false, and the save and refresh methods return early.
	/// </summary>
	private bool cloudReady = false;
	/// <summary>
	/// True from OnCloudUpdateStart until complete or failed; LateTimersToCloud waits for it to
	/// clear before uploading.
	/// </summary>
	private bool cloudUpdating = false;
	private List<CatalogItem> purchaseCat;
	/// <summary>
	/// Set by CloudPurchase so that the next OnCloudUpdateComplete rebuilds the UI lists after the
	/// inventory refresh.
	/// </summary>
	private bool refreshListWhenCompleted = false;

	// weather
	private WeatherType weather;

	// start tab
	private static string startTab = null;

	void Awake()
	{
		// The static startTab picks the opening tab: CLASS_SHOP opens shops, and anything else,
		// including null, opens rides.
		if (!string.IsNullOrEmpty(startTab) && startTab == CLASS_SHOP)
		{
			EnableRidesTab(false);
		}
		else
		{
			EnableRidesTab(true);
		}
		// Reset so the choice applies to this Awake only.
		startTab = null;

		// The template stays inactive; PopulateLists activates each clone it makes.
		prefabUpgradeUI.gameObject.SetActive(false);

		// Reuses an existing CloudManager when the scene has one. Otherwise it creates one with
		// autoInitialize off, so Start initializes it explicitly, and with cash as the default
		// currency.
		cm = GameObject.FindObjectOfType(typeof(CloudManager)) as CloudManager;
		if (cm == null)
		{
			GameObject go =  new GameObject();
			cm = go.AddComponent<CloudManager>();
			go.name = "CloudManager";
			cm.autoInitialize = false;
			cm.defaultVirtualCurrency = CASHID;
		}

		// The loading overlay stays up until OnCloudReady hides it.
		rootLoading.gameObject.SetActive(true);
		rootSimulator.gameObject.SetActive(false);
	}

	public ParkHistoryData GetHistory()
	{
		return history;
	}

	/// <summary>
	/// Coroutine: history is read while the cloud may still be initializing, then the coroutine
	/// polls once per frame until initialization ends and picks the connected or disconnected path.
	/// </summary>
	IEnumerator Start () {
		if (!cm.isInitialized)
		{
			if (!cm.isInitializing)
			{
				cm.Initialize(null, null);
			}
		}

		string jsonHistory = PlayerPrefs.GetString(history.id, string.Empty);
		if (!string.IsNullOrEmpty(jsonHistory))
		{
			if (!history.JsonImport(jsonHistory))
			{
				history.Clear();
			}
		}

		while(cm.isInitializing)
		{
			yield return new WaitForEndOfFrame();
		}

		if (cm.isInitialized)
		{
			InitCloudConnected();
		}
		else
		{
			InitCloudDisconnected();
		}
	}

	void Update()
	{
		// Escape closes the currency shop first, and marketing only when the shop is not open;
		// both go through the tutorial checks.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (rootCurrencyShop.gameObject.activeSelf)
			{
				ClickCloseCurrencyShop();
			}
			else if (rootMarketing.gameObject.activeSelf)
			{
				ClickCloseMarketing();
			}
		}
	}

	/// <summary>
	/// The fetch order matters. Park data comes last because RefreshLocalData, run from
	/// OnCloudReady, reads both purchaseCat and parkdata. An empty park-data result is treated as a
	/// new park with default values.
	/// </summary>
	private void InitCloudConnected()
	{
		cm.FetchUserData(timerdata.id, delegate(string timerResult) {
			if (!string.IsNullOrEmpty(timerResult))
			{
				// The result of this import is not checked; an empty result keeps the existing
				// timerdata.
				timerdata.JsonImport(timerResult);
			}

			cm.RefreshInventory(delegate() {
				cm.FetchPurchaseCatalog("Park Upgrades", delegate(List<CatalogItem> list) {
					purchaseCat = list;

					cm.FetchUserData(parkdata.id, delegate(string result) {
							if (!string.IsNullOrEmpty(result))
							{
								if (parkdata.JsonImport(result))
								{
									cloudReady = true;
									OnCloudReady();
								}
							}
							else
							{
								cloudReady = true;
								OnCloudReady();
							}
						}, delegate(PlayFab.PlayFabError failed) {
							OnCloudUpdateFailed(failed);
						}
					);
				}, delegate(PlayFab.PlayFabError catError) {
					OnCloudUpdateFailed(catError);
				});

			}, delegate(PlayFab.PlayFabError error) {
				OnCloudUpdateFailed(error);
			});

		}, delegate(PlayFab.PlayFabError failed) {
			OnCloudUpdateFailed(failed);
		});

	}

	public void ActivateErrorView(PlayFab.PlayFabError err)
	{
		OnCloudUpdateFailed(err);
	}

	/// <summary>
	/// RefreshLocalData must run before PopulateLists because it fills the lists the UI is built
	/// from; the simulator then supplies the weather.
	/// </summary>
	void OnCloudReady()
	{
		RefreshLocalData();
		PopulateLists();
		rootSimulator.TryShowCountdown(out weather);
		rootLoading.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only active children are destroyed, so inactive objects under the container are kept.
	/// Destroy is deferred to the end of the frame, so the child count does not change during the
	/// loop.
	/// </summary>
	void ClearActiveChildren(RectTransform parent)
	{
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform child = parent.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// -1 tells callers that park data has not loaded yet.
	/// </summary>
	public int GetTicketPrice()
	{
		if (!cloudReady)
		{
			return -1;
		}
		return parkdata.ticketPrice;
	}

	public WeatherType GetWeatherTypeTomorrow()
	{
		return weather;
	}

	public void SetWeatherTypeTomorrow(WeatherType wt)
	{
		weather = wt;
	}

	/// <summary>
	/// Returns empty before the cloud is ready or for an unlisted value.
	/// </summary>
	public string GetWeatherTypeTomorrowAsText()
	{
		if (!cloudReady)
		{
			return string.Empty;
		}
		if (weather == WeatherType.Cloudy)
		{
			return "Cloudy";
		}
		if (weather == WeatherType.HeavyRain)
		{
			return "Heavy Rain";
		}
		if (weather == WeatherType.Overcast)
		{
			return "Overcast";
		}
		if (weather == WeatherType.Showers)
		{
			return "Showers";
		}
		if (weather == WeatherType.Sunny)
		{
			return "Sunny";
		}
		return string.Empty;
	}

	/// <summary>
	/// Ids match those in CalcUpdatedPopularity. An unknown id returns 0, which PurchaseAdCampaign
	/// treats as nothing to buy.
	/// </summary>
	public int GetAdCampaignPrice(string id)
	{
		if (id == "newspaper")
		{
			return 5000;
		}
		if (id == "social")
		{
			return 15000;
		}
		if (id == "tv")
		{
			return 50000;
		}
		return 0;
	}

	public Dictionary<string, int> GetYesterdaysRideCount()
	{
		return rootSimulator.GetYesterdaysRideCount();
	}

	public Dictionary<string, int> GetYesterdaysShopCount()
	{
		return rootSimulator.GetYesterdaysShopCount();
	}

	public Dictionary<string, int> GetYesterdaysRidePrice()
	{
		return rootSimulator.GetYesterdaysRidePrice();
	}

	public Dictionary<string, int> GetYesterdaysShopPrice()
	{
		return rootSimulator.GetYesterdaysShopPrice();
	}

	public float GetRatingAverage()
	{
		return parkdata.ratingAverage;
	}

	public long GetRatingCount()
	{
		return parkdata.ratingCount;
	}

	/// <summary>
	/// Treats ratings as a 0 to 5 scale, for example 4.0 gives 0.8.
	/// </summary>
	public float GetRatingAverageInPercentage()
	{
		return parkdata.ratingAverage / 5.0f;
	}

	/// <summary>
	/// Merges a batch into the stored rating as a count-weighted average. Example: stored 4.0 over
	/// 10 and new 3.0 over 5 give sum 40+15=55, count 15, average about 3.67.
	/// </summary>
	public void AddRatings(float avg, long count)
	{
		float sum = avg * (float)count;
		sum += GetRatingAverage() * GetRatingCount();
		count += GetRatingCount();
		avg = sum / (float)count;
		
		parkdata.ratingAverage = avg;
		parkdata.ratingCount = count;
	}

	public void SetPopularity(float p)
	{
		parkdata.popularity = p;
	}

	public float GetPopularity()
	{
		return parkdata.popularity;
	}

	/// <summary>
	/// Each container gets owned items first, then a divider only if something is owned, then
	/// purchasable items in price order.
	/// </summary>
	void PopulateLists()
	{
		ClearActiveChildren(rootRidesListContainer);

		foreach(UpgradeInfo ri in myRides)
		{
			UIParkUpgrade tmp = Instantiate<UIParkUpgrade>(prefabUpgradeUI);
			tmp.AttachItem(ri.id);
			tmp.gameObject.SetActive(true);
			tmp.GetComponent<RectTransform>().SetParent(rootRidesListContainer);
			// SetParent keeps world transforms by default, so scale is reset to keep rows at their
			// prefab size under a scaled canvas.
			tmp.GetComponent<RectTransform>().localScale = Vector3.one;
		}
		if (myRides.Count > 0)
		{
			GameObject dividerTmp = Instantiate<GameObject>(prefabDividerUI);
			dividerTmp.gameObject.SetActive(true);
			dividerTmp.GetComponent<RectTransform>().SetParent(rootRidesListContainer);
			dividerTmp.GetComponent<RectTransform>().localScale = Vector3.one;
		}
		foreach(UpgradeInfo ri in purchaseRides)
		{
			UIParkUpgrade tmp = Instantiate<UIParkUpgrade>(prefabUpgradeUI);
			tmp.AttachItem(ri.id);
			tmp.gameObject.SetActive(true);
			tmp.GetComponent<RectTransform>().SetParent(rootRidesListContainer);
			tmp.GetComponent<RectTransform>().localScale = Vector3.one;
		}


		ClearActiveChildren(rootShopsListContainer);

		foreach(UpgradeInfo ri in myShops)
		{
			UIParkUpgrade tmp = Instantiate<UIParkUpgrade>(prefabUpgradeUI);
			tmp.AttachItem(ri.id);
			tmp.gameObject.SetActive(true);
			tmp.GetComponent<RectTransform>().SetParent(rootShopsListContainer);
			tmp.GetComponent<RectTransform>().localScale = Vector3.one;
		}
		if (myShops.Count > 0)
		{
			GameObject dividerTmp = Instantiate<GameObject>(prefabDividerUI);
			dividerTmp.gameObject.SetActive(true);
			dividerTmp.GetComponent<RectTransform>().SetParent(rootShopsListContainer);
			dividerTmp.GetComponent<RectTransform>().localScale = Vector3.one;
		}
		foreach(UpgradeInfo ri in purchaseShops)
		{
			UIParkUpgrade tmp = Instantiate<UIParkUpgrade>(prefabUpgradeUI);
			tmp.AttachItem(ri.id);
			tmp.gameObject.SetActive(true);
			tmp.GetComponent<RectTransform>().SetParent(rootShopsListContainer);
			tmp.GetComponent<RectTransform>().localScale = Vector3.one;
		}	
	}

	void OnCloudUpdateStart()
	{
		cloudUpdating = true;
		rootBusy.gameObject.SetActive(true);
	}

	void OnCloudUpdateComplete()
	{
		cloudUpdating = false;
		if (refreshListWhenCompleted)
		{
			refreshListWhenCompleted = false;
			PopulateLists();
		}
		rootBusy.gameObject.SetActive(false);
	}

	void OnCloudUpdateFailed(PlayFab.PlayFabError error)
	{
		cloudUpdating = false;
		rootBusy.gameObject.SetActive(false);

		// The PlayFab error enum is shown as text in the error view.
		rootError.ActivateWithErrorCode(error.Error.ToString());
	}

	void InitCloudDisconnected()
	{
		cloudUpdating = false;
		rootBusy.gameObject.SetActive(false);

		// Shown when initialization finished without connecting.
		rootError.ActivateWithErrorCode("no connection (-1)");
	}

	public bool HasSoftCurrency(int val)
	{
		// True only when the cloud is ready and the balance covers the amount; an equal balance
		// passes, for example 5000 against a cost of 5000.
		return cloudReady && !(val > cm.currencies[CASHID]);
	}

	public bool HasHardCurrency(int val)
	{
		return cloudReady && !(val > cm.currencies[DIAMONDSID]);
	}

	/// <summary>
	/// Ids not in the catalog do nothing. The cash price is read from the catalog entry, not from
	/// UpgradeInfo.
	/// </summary>
	public void CloudPurchase(string itemId)
	{
		CatalogItem ci = GetCatalogItem(itemId);
		if (ci != null)
		{
			int cost = (int)ci.VirtualCurrencyPrices[CASHID];

			if (HasSoftCurrency(cost))
			{
				OnCloudUpdateStart();
				cm.Purchase(ci, delegate(CatalogItem item) {
					UpgradeInfo ri = allUpgrades[itemId];
					SecureTimer st = new SecureTimer();
					// The build duration comes from GetBuildTime: 21600 for rides and 10800 for
					// shops.
					st.StartTimer(ri.buildTime);

					timerdata.timers.Add(itemId, st);
					// The coroutine waits until RefreshOnlineData below has finished and cleared
					// cloudUpdating, then uploads the timers.
					StartCoroutine(LateTimersToCloud());

					// Makes OnCloudUpdateComplete repopulate the lists so the item moves into the
					// owned section.
					refreshListWhenCompleted = true;
					RefreshOnlineData(true);

					CoreX.CxApi.Analytics.TrackEvent("mp_purchaseItem", new Dictionary<string, object>(){
						{"itemId", itemId}
					});
				}, delegate(PlayFab.PlayFabError error) {
					OnCloudUpdateFailed(error);
				});
			}
			else
			{
				// Not enough cash opens the currency shop with the cash message.
				ActivateCurrencyShop(true, true, true);
			}
		}
	}

	/// <summary>
	/// Waits one frame and then until no cloud update is running. It drops every stopped timer
	/// except "_dayTimer" and uploads the rest; upload failures are ignored.
	/// </summary>
	IEnumerator LateTimersToCloud()
	{
		yield return new WaitForEndOfFrame();

		while(cloudUpdating)
		{
			yield return new WaitForEndOfFrame();
		}

		// remove finished timer
		List<string> toRemove = new List<string>();
		foreach(string key in timerdata.timers.Keys)
		{
			if (!timerdata.timers[key].IsRunning() && key != "_dayTimer")
			{
				toRemove.Add(key);
			}
		}
		foreach(string key in toRemove)
		{
			timerdata.timers.Remove(key);
		}

		cm.UpdateUserData(timerdata.id, timerdata.JsonExport(), delegate() {
			// done
		}, delegate(PlayFab.PlayFabError error) {
		});
	}

	/// <summary>
	/// Replaces any timer already stored under the id, then schedules an upload.
	/// </summary>
	public void CloudSaveTimer(string timerId, SecureTimer st)
	{
		// remove if exists
		if (timerdata.timers.ContainsKey(timerId))
		{
			timerdata.timers.Remove(timerId);
		}

		// add timer
		timerdata.timers.Add(timerId, st);

		StartCoroutine(LateTimersToCloud());
	}

	public void ClickCurrencyShop(bool soft)
	{
		if (!TutorialManager.CanPress("CurrencyShop"))
		{
			return;
		}
		ActivateCurrencyShop(true, soft);
	}

	public void ClickCloseCurrencyShop()
	{
		if (!TutorialManager.CanPress("CloseCurrencyShop"))
		{
			return;
		}
		ActivateCurrencyShop(false);
	}

	public void ClickStartNextDay()
	{
		if (!TutorialManager.CanPress("NextDay"))
		{
			return;
		}
		rootSimulator.StartCountdown();
		CoreX.CxApi.Analytics.TrackEvent("mp_startDay");
	}
	
	/// <summary>
	/// The out-of-funds text shows only when the shop opens with outOfFundMessage set: soft picks
	/// the cash text, otherwise the crowns text. Any other call hides it.
	/// </summary>
	public void ActivateCurrencyShop(bool active, bool soft = true, bool outOfFundMessage = false)
	{
		rootCurrencyShop.gameObject.SetActive(active);

		if (active && outOfFundMessage)
		{
			if (soft)
			{
				txtCurrencyShopOutOfFunds.text = "INSUFFICIENT CASH!";
			}
			else
			{
				txtCurrencyShopOutOfFunds.text = "INSUFFICIENT CROWNS!";
			}
			txtCurrencyShopOutOfFunds.gameObject.SetActive(true);
		}
		else
		{
			txtCurrencyShopOutOfFunds.gameObject.SetActive(false);
		}
	}

	public void ClickReturnMain()
	{
		Application.LoadLevel("menu");
	}

	/// <summary>
	/// Returns null when no timer is stored for the id.
	/// </summary>
	public SecureTimer GetBuildTimer(string id)
	{
		if (timerdata.timers.ContainsKey(id))
		{
			return timerdata.timers[id];
		}
		return null;
	}

	public SecureTimer GetTimer(string id)
	{
		return GetBuildTimer(id);
	}

	/// <summary>
	/// Spends hurryPrice in DIAMONDSID to finish a build at once. For rides it appends the hashed
	/// id to the "ors" PlayerPrefs string so CheckRideOwnershipOffline reports the ride as usable
	/// straight away.
	/// </summary>
	public void CloudPurchaseHurry(string itemId)
	{
		UpgradeInfo ri = GetUpgradeById(itemId);
		if (ri != null)
		{
			if (HasHardCurrency(ri.hurryPrice))
			{
				OnCloudUpdateStart();
				cm.IncreaseCurrency(DIAMONDSID, -ri.hurryPrice, delegate() {

					string ors = PlayerPrefs.GetString("ors", string.Empty);
						if (ri.type == CLASS_RIDE)
						{
						ors += itemId.GetHashCode() + ";";
						}
					PlayerPrefs.SetString("ors", ors);
					PlayerPrefs.Save();

					SecureTimer st = GetBuildTimer(itemId);
					// Clearing the timer stops it, so the next LateTimersToCloud prunes it from
					// the saved timers.
					st.Clear();

					StartCoroutine(LateTimersToCloud());
					// Ends the busy state directly; no inventory refresh is needed because
					// ownership did not change.
					OnCloudUpdateComplete();

					CoreX.CxApi.Analytics.TrackEvent("mp_hurryItem", new Dictionary<string, object>(){
						{"itemId", itemId}
					});
				}, delegate(PlayFab.PlayFabError error) {
					OnCloudUpdateFailed(error);
				});
			}
			else
			{
				ActivateCurrencyShop(true, false, true);
			}
		}
	}

	/// <summary>
	/// Only owned shops can buy supplies. Cost is itemSupplyPrice times tmpSupplyPurchaseAmount;
	/// for example, a unit price of 80000 gives a supply price of 10, so 50 units cost 500 cash.
	/// </summary>
	public void CloudPurchaseSupplies(string itemId)
	{
		UpgradeInfo ri = GetMyShop(itemId);
		if (ri != null)
		{
			if (HasSoftCurrency(ri.itemSupplyPrice * ri.tmpSupplyPurchaseAmount))
			{
				OnCloudUpdateStart();
				cm.IncreaseCurrency(CASHID, -(ri.itemSupplyPrice * ri.tmpSupplyPurchaseAmount), delegate() {
					// Supplies change only after the currency call succeeds, and the pending
					// amount is reset to 0 before saving.
					ri.supplies += ri.tmpSupplyPurchaseAmount;
					ri.tmpSupplyPurchaseAmount = 0;
					LocalUserDataToCloud(true);

					CoreX.CxApi.Analytics.TrackEvent("mp_purchaseSupplies", new Dictionary<string, object>(){
						{"itemId", itemId}
					});

				}, delegate(PlayFab.PlayFabError error) {
					OnCloudUpdateFailed(error);
				});
			}
			else
			{
				ActivateCurrencyShop(true, true, true);
			}
		}
	}

	/// <summary>
	/// Ids priced at 0 are ignored.
	/// </summary>
	public void PurchaseAdCampaign(string id)
	{
		int cost = GetAdCampaignPrice(id);
		if (cost > 0)
		{
			if (HasSoftCurrency(cost))
			{
				OnCloudUpdateStart();
				cm.IncreaseCurrency(CASHID, -cost, delegate() {

					parkdata.popularity = CalcUpdatedPopularity(id);
					LocalUserDataToCloud(true);
					CoreX.CxApi.Analytics.TrackEvent("mp_purchaseMarketing", new Dictionary<string, object>(){
						{"itemId", id}
					});
				}, delegate(PlayFab.PlayFabError error) {
					OnCloudUpdateFailed(error);
				});
			}
			else
			{
				ActivateCurrencyShop(true, true, true);
			}
		}
	}

	/// <summary>
	/// Closes a fraction of the gap to 100 instead of adding a fixed amount. Example: popularity 60
	/// with "social" gives a gap of 40, 40 * 0.05 = 2, so the new value is 62. Unknown ids leave it
	/// unchanged.
	/// </summary>
	private float CalcUpdatedPopularity(string id)
	{
		float cur = parkdata.popularity;
		float maxDiff = 100.0f - cur;
		float perc = 0.0f;

		// $5,000 = 1%
		// $15,000 = 5%
		// $50,000 = 10%

		if (id == "newspaper")
		{
			perc = 0.01f;
		}
		if (id == "social")
		{
			perc = 0.05f;
		}
		if (id == "tv")
		{
			perc = 0.1f;
		}

		float val = (float)maxDiff * perc;

		cur += val;

		// Caps the result at 100.
		if (cur > 100.0f)
		{
			cur = 100.0f;
		}

		return cur;
	}

	/// <summary>
	/// The new price is applied to the UpgradeInfo first, because LocalUserDataToCloud copies
	/// prices from the lists; the save then ends the busy state.
	/// </summary>
	public void CloudSetItemSalesPrice(string itemId, int salesPrice)
	{
		UpgradeInfo ri = GetUpgradeById(itemId);
		if (ri != null)
		{
			OnCloudUpdateStart();
			ri.itemPrice = salesPrice;
			LocalUserDataToCloud(true);

			CoreX.CxApi.Analytics.TrackEvent("mp_setItemPrice", new Dictionary<string, object>(){
				{"itemId", itemId},
				{"price", salesPrice}
			});
		}
	}

	public void CloudSetTicketPrice(int ticketPrice)
	{
		OnCloudUpdateStart();
		parkdata.ticketPrice = ticketPrice;
		LocalUserDataToCloud(true);

		CoreX.CxApi.Analytics.TrackEvent("mp_setTicketPrice", new Dictionary<string, object>(){
			{"price", ticketPrice}
		});
	}


	/// <summary>
	/// The level goes up only after the cash deduction succeeds; the new level is saved through the
	/// owned lists.
	/// </summary>
	public void CloudPurchaseLevelUp(string itemId)
	{
		UpgradeInfo ri = GetUpgradeById(itemId);
		if (ri != null)
		{
			if (HasSoftCurrency(ri.levelUpPrice))
			{
				OnCloudUpdateStart();
				cm.IncreaseCurrency(CASHID, -ri.levelUpPrice, delegate() {
					ri.level += 1;
					LocalUserDataToCloud(true);

					CoreX.CxApi.Analytics.TrackEvent("mp_purchaseLevel", new Dictionary<string, object>(){
						{"itemId", itemId}
					});
				}, delegate(PlayFab.PlayFabError error) {
					OnCloudUpdateFailed(error);
				});
			}
			else
			{
				ActivateCurrencyShop(true, true, true);
			}
		}
	}

	/// <summary>
	/// The rides and shops panels are mutually exclusive, and switching tabs closes the marketing
	/// and currency overlays.
	/// </summary>
	private void EnableRidesTab(bool enable)
	{
		rootRides.gameObject.SetActive(enable);
		rootShops.gameObject.SetActive(!enable);
		rootMarketing.gameObject.SetActive(false);
		rootCurrencyShop.gameObject.SetActive(false);
	}

	public void ClickMarketing()
	{
		if (!TutorialManager.CanPress("Marketing"))
		{
			return;
		}
		rootMarketing.gameObject.SetActive(true);
	}

	public void CloseMarketingSection()
	{
		rootMarketing.gameObject.SetActive(false);
	}
	

	public void ClickCloseMarketing()
	{
		if (!TutorialManager.CanPress("CloseMarketing"))
		{
			return;
		}
		CloseMarketingSection();
	}

	public void ClickRides()
	{
		if (!TutorialManager.CanPress("RidesTab"))
		{
			return;
		}
		EnableRidesTab(true);
	}

	public void ClickShops()
	{
		if (!TutorialManager.CanPress("ShopsTab"))
		{
			return;
		}
		EnableRidesTab(false);
	}

	public void ActivateShopsTab()
	{
		EnableRidesTab(false);
	}

	public bool IsCloudBusy()
	{
		return cloudUpdating;
	}

	public bool IsCloudReadyReadyForUpdates()
	{
		return cloudReady && !cloudUpdating;
	}

	public UpgradeInfo GetUpgradeById(string id)
	{
		if (allUpgrades.ContainsKey(id))
		{
			return allUpgrades[id];
		}
		return null;
	}

	/// <summary>
	/// Saves without touching the busy overlay; the caller gets the success and error callbacks. If
	/// the cloud is not ready, neither callback runs.
	/// </summary>
	public void CloudUpdateParkData(System.Action succeeded, System.Action<PlayFab.PlayFabError> error)
	{
		LocalUserDataToCloud(false, succeeded, error);
	}

	/// <summary>
	/// Rebuilds the level, price and supply dictionaries from the owned lists so the saved JSON
	/// matches in-memory state; only shops contribute supplies. With notifyEndEvents the busy state
	/// is ended on either outcome.
	/// </summary>
	private void LocalUserDataToCloud(bool notifyEndEvents = false, System.Action succeeded = null, System.Action<PlayFab.PlayFabError> err = null)
	{
		if (!cloudReady)
		{
			return;
		}

		// yeah not so clean
		parkdata.upgradeLevels.Clear();
		parkdata.upgradePrices.Clear();
		parkdata.upgradeSupplies.Clear();
		foreach(UpgradeInfo ri in myRides)
		{
			parkdata.upgradeLevels.Add(ri.id, ri.level);
			parkdata.upgradePrices.Add(ri.id, ri.itemPrice);
		}
		foreach(UpgradeInfo ri in myShops)
		{
			parkdata.upgradeLevels.Add(ri.id, ri.level);
			parkdata.upgradePrices.Add(ri.id, ri.itemPrice);
			parkdata.upgradeSupplies.Add(ri.id, ri.supplies);
		}

		cm.UpdateUserData(parkdata.id, parkdata.JsonExport(), delegate() {
			// done
			if (notifyEndEvents)
			{
				OnCloudUpdateComplete();
			}
			if (succeeded != null)
			{
				succeeded();
			}
		}, delegate(PlayFab.PlayFabError error) {
			if (notifyEndEvents)
			{
				OnCloudUpdateFailed(error);
			}
			if (err != null)
			{
				err(error);
			}
		});
	}

	/// <summary>
	/// Re-reads the inventory and rebuilds local data. The UI lists are redrawn only through
	/// refreshListWhenCompleted in OnCloudUpdateComplete.
	/// </summary>
	private void RefreshOnlineData(bool notifyEndEvents = false)
	{
		if (!cloudReady)
		{
			return;
		}
		cm.RefreshInventory(delegate() {
			RefreshLocalData();
			if (notifyEndEvents)
			{
				OnCloudUpdateComplete();
			}
		}, delegate(PlayFab.PlayFabError error) {
			if (notifyEndEvents)
			{
				OnCloudUpdateFailed(error);
			}
		});
	}

	/// <summary>
	/// Reads the "ors" PlayerPrefs string of "hash;" tokens written by RefreshLocalData and
	/// CloudPurchaseHurry. The token for "thrills_unlock_all" counts as owning every ride, and an
	/// empty string means nothing is owned.
	/// </summary>
	public static bool CheckRideOwnershipOffline(string id)
	{
		string ors = PlayerPrefs.GetString("ors", string.Empty);
		if (!string.IsNullOrEmpty(ors))
		{
			int codeId = ("thrills_unlock_all").GetHashCode();
			string unlockAll = codeId + ";";
			if (ors.Contains(unlockAll))
			{
				return true;
			}
			int code = id.GetHashCode();
			string track = code + ";";
			return ors.Contains(track);
		}
		return false;
	}

	/// <summary>
	/// Appends the unlock-all token so CheckRideOwnershipOffline returns true for any id.
	/// </summary>
	public static void UnlockAllRidesForViewing()
	{
		string ors = PlayerPrefs.GetString("ors", string.Empty);
		int codeId = ("thrills_unlock_all").GetHashCode();
		string unlockAll = codeId + ";";
		ors += unlockAll;
		PlayerPrefs.SetString("ors", ors);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Currency codes, used as keys into cm.currencies and into catalog VirtualCurrencyPrices.
	/// </summary>
	public const string CASHID = "CA";
	public const string DIAMONDSID = "DI";
	public const string CLASS_RIDE = "ride"; // NOT for catalogue
	public const string CLASS_SHOP = "shop"; // NOT for catalogue
	/// <summary>
	/// Rebuilds allUpgrades and the four lists. Owned items take levels, prices and supplies from
	/// parkdata with defaults, and catalog items fill the purchasable lists.
	/// </summary>
	private void RefreshLocalData()
	{
		if (!cloudReady)
		{
			return;
		}

		allUpgrades.Clear();

		// The "ors" string is rebuilt from scratch here, replacing anything CloudPurchaseHurry
		// appended earlier.
		string offlineOwnedRides = string.Empty;
		myRides.Clear();
		myShops.Clear();

		foreach(ItemInstance item in cm.inventory)
		{
			if (item.ItemClass == CLASS_RIDE || item.ItemClass == CLASS_SHOP)
			{
				UpgradeInfo ri = new UpgradeInfo();
				ri.id = item.ItemId;
				ri.type = item.ItemClass;
				ri.inInventory = true;
				ri.displayName = item.DisplayName;
				ri.buildTime = GetBuildTime(item);
				ri.hurryPrice = GetHurryBasePrice(item);
				ri.levelUpPrice = GetLevelUpPrice(item);
				ri.itemPrice = GetItemPrice(item.ItemId, (int)item.UnitPrice, item.ItemClass == CLASS_RIDE);
				ri.itemSupplyPrice = GetItemSupplyPrice(item.ItemId, (int)item.UnitPrice);
				ri.level = GetLevel(item.ItemId);
				ri.purchasePrice = (int)item.UnitPrice;
				ri.supplies = GetSupplies(item.ItemId);
				ri.maxLevel = 10;
				ri.maxSupply = 2000;
				ri.multiplierSun = GetMultiplierWeather(item.ItemId, true);
				ri.multiplierRain = GetMultiplierWeather(item.ItemId, false);

				if (item.ItemClass == CLASS_RIDE)
				{
					myRides.Add(ri);
				}
				else
				{
					myShops.Add(ri);
				}
				allUpgrades.Add(item.ItemId, ri);

				if (item.ItemClass == CLASS_RIDE)
				{
					// offline used ride tracking
					SecureTimer timer = GetBuildTimer(item.ItemId);
					// Rides whose build timer is still running are left out of "ors" until the
					// timer stops.
					if (timer == null || !timer.IsRunning())
					{
						int code = item.ItemId.GetHashCode();
						offlineOwnedRides += code + ";";
					}
				}
			}
			else if (item.ItemId == "thrills_unlock_all")
			{
				int code = item.ItemId.GetHashCode();
				offlineOwnedRides += code + ";";
			}
		}

		// offline for the simulation
		PlayerPrefs.SetString("ors", offlineOwnedRides);
		PlayerPrefs.Save();

		purchaseRides.Clear();
		purchaseShops.Clear();

		// Catalog entries the player already owns are skipped, so each id is added to allUpgrades
		// once.
		foreach(CatalogItem item in purchaseCat)
		{
			if (item.ItemClass == CLASS_RIDE || item.ItemClass == CLASS_SHOP)
			{
				// catalog is in the list too
				if (GetMyRide(item.ItemId) == null && GetMyShop(item.ItemId) == null)
				{
					UpgradeInfo ri = new UpgradeInfo();
					ri.id = item.ItemId;
					ri.inInventory = false;
					ri.type = item.ItemClass;
					ri.displayName = item.DisplayName;
					ri.description = item.Description;

					ri.buildTime = GetBuildTime(item);
					// A catalog item without a cash price gets 0 and sorts first.
					ri.purchasePrice = GetCashPrice(item);
					ri.itemPrice = GetItemPrice(item.ItemId, ri.purchasePrice, item.ItemClass == CLASS_RIDE);

					if (item.ItemClass == CLASS_RIDE)
					{
						AddSortedRide(ri);
					}
					else
					{
						AddSortedShop(ri);
					}

					allUpgrades.Add(item.ItemId, ri);
				}
			}
		}
	}

	/// <summary>
	/// Inserts after every cheaper ride; an equal price goes before the existing entries. Example:
	/// [100, 300] with 200 gives index 1 and [100, 200, 300].
	/// </summary>
	private void AddSortedRide(UpgradeInfo ri)
	{
		int index = 0;
		foreach(UpgradeInfo item in purchaseRides)
		{
			if (ri.purchasePrice > item.purchasePrice)
			{
				++index;
			}
			else
			{
				break;
			}
		}
		purchaseRides.Insert(index, ri);
	}

	private void AddSortedShop(UpgradeInfo ri)
	{
		int index = 0;
		foreach(UpgradeInfo item in purchaseShops)
		{
			if (ri.purchasePrice > item.purchasePrice)
			{
				++index;
			}
			else
			{
				break;
			}
		}
		purchaseShops.Insert(index, ri);
	}

	/// <summary>
	/// Defaults to 1.0; only the listed shops are scaled, for example ice_shop earns 0.1 of normal
	/// in rain.
	/// </summary>
	private float GetMultiplierWeather(string id, bool forSunny)
	{
		float multiplier = 1.0f;
		
		if (id == "foto_shop")
		{
			if (!forSunny)
			{
				multiplier = 0.5f;
			}
		}
		if (id == "hotchocolate_shop")
		{
			if (forSunny)
			{
				multiplier = 0.1f;
			}
		}
		if (id == "ice_shop")
		{
			if (!forSunny)
			{
				multiplier = 0.1f;
			}
		}
		if (id == "lemonade_shop")
		{
			if (!forSunny)
			{
				multiplier = 0.5f;
			}
		}
		if (id == "soda_shop")
		{
			if (!forSunny)
			{
				multiplier = 0.6f;
			}
		}
		if (id == "toy_shop")
		{
			if (forSunny)
			{
				multiplier = 0.8f;
			}
		}

		return multiplier;
	}

	private UpgradeInfo GetMyShop(string id)
	{
		foreach(UpgradeInfo ri in myShops)
		{
			if (ri.id == id)
			{
				return ri;
			}
		}
		return null;
	}

	private UpgradeInfo GetMyRide(string id)
	{
		foreach(UpgradeInfo ri in myRides)
		{
			if (ri.id == id)
			{
				return ri;
			}
		}
		return null;
	}

	private CatalogItem GetCatalogItem(string itemId)
	{
		foreach(CatalogItem ci in purchaseCat)
		{
			if (ci.ItemId == itemId)
			{
				return ci;
			}
		}
		return null;
	}

	private int GetCashPrice(CatalogItem item)
	{
		if (item.VirtualCurrencyPrices.ContainsKey(CASHID))
		{
			return (int)item.VirtualCurrencyPrices[CASHID];
		}
		return 0;
	}
	
	/// <summary>
	/// A flat 30 for every item.
	/// </summary>
	private int GetHurryBasePrice(ItemInstance item)
	{
		return 30;
	}

	/// <summary>
	/// The base is 2500 for lemonade_shop, 10000 for rides and 5000 for other items, raised to
	/// UnitPrice/12 when that is larger. Example: a ride at 240000 gives 20000, which replaces
	/// 10000.
	/// </summary>
	private int GetLevelUpPrice(ItemInstance item)
	{
		int price = 0;
		if (item.ItemId == "lemonade_shop")
		{
			price = 2500;
		}	
		else
		{
			price = item.ItemClass == CLASS_RIDE ? 10000 : 5000;
		}

		int priceFromBase = (int)(item.UnitPrice / 12);
		if (priceFromBase > price)
		{
			price = priceFromBase;
		}

		return price;
	}

	/// <summary>
	/// 21600 for rides, 10800 for other classes, and 0 for an object of any other type.
	/// </summary>
	private int GetBuildTime(object obj)
	{
		if (obj is ItemInstance)
		{
			return ((ItemInstance)obj).ItemClass == CLASS_RIDE ? 21600 : 10800;
		}
		else if (obj is CatalogItem)
		{
			return ((CatalogItem)obj).ItemClass == CLASS_RIDE ? 21600 : 10800;
		}
		return 0;
	}

	/// <summary>
	/// A saved price wins. Otherwise rides default to 0, and shops to twice purchase price / 8000
	/// with integer division: 20000 gives 2*2=4, and anything under 8000 gives 0.
	/// </summary>
	private int GetItemPrice(string itemID, int purchasPriceWas, bool isRide)
	{
		if (parkdata.upgradePrices.ContainsKey(itemID))
		{
			return parkdata.upgradePrices[itemID];
		}
		if (isRide)
		{
			return 0;
		}
		else
		{
			return (purchasPriceWas / 8000) * 2;
		}
	}

	/// <summary>
	/// Integer division, so 20000 gives 2 and prices under 8000 give 0.
	/// </summary>
	private int GetItemSupplyPrice(string itemID, int purchasPriceWas)
	{
		return purchasPriceWas / 8000;
	}

	private int GetLevel(string itemID)
	{
		if (parkdata.upgradeLevels.ContainsKey(itemID))
		{
			return parkdata.upgradeLevels[itemID];
		}
		return 0;
	}

	/// <summary>
	/// Shops with no saved value start with 1000 supplies.
	/// </summary>
	private int GetSupplies(string itemID)
	{
		if (parkdata.upgradeSupplies.ContainsKey(itemID))
		{
			return parkdata.upgradeSupplies[itemID];
		}
		return 1000;
	}

	public bool IsShopTabActive()
	{
		return rootShops.gameObject.activeSelf;
	}

	public bool IsMarketingTabActive()
	{
		return rootMarketing.gameObject.activeSelf;
	}

	public bool IsSimulatorActive()
	{
		return rootSimulator.gameObject.activeSelf;
	}
}
