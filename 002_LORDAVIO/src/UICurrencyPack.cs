/*
 * Sells one IAP catalog item through CloudManager. Start hides the tile if the manager is not
 * initialized or no id is set, and otherwise shows the display price. ClickBuy looks the item up
 * in the IAP catalog and shows an overlay, which the success or failure callback of Purchase hides
 * again.
 */
using UnityEngine;
using PlayFab.ClientModels;
using UnityEngine.UI;
using PlayFab;

/// <summary>
/// MyPark currency pack for buying, it must be linked to the IAP catalog items.
/// </summary>
public class UICurrencyPack : MonoBehaviour {

    public string iapId;
    public Text txtPackLabel;
    public Text txtPrice;
    public GameObject processingOverlay;

    MyParkManager _pm;
    CloudManager _cm;

	// Use this for initialization
	void Start () {
        _pm = FindObjectOfType<MyParkManager>();
        _cm = FindObjectOfType<CloudManager>();
        if (!_cm.isInitialized || string.IsNullOrEmpty(iapId)) {
            gameObject.SetActive(false);
        } else {
            txtPrice.text = _cm.GetDisplayPrice(iapId);
        }
    }
	
    public void ClickBuy() {
        CatalogItem item = GetIapItem(iapId);
        // An id that is not in the catalog makes the click do nothing, and no overlay appears.
        if (item != null) {
            OnPaymentStart();
            _cm.Purchase(item, delegate (CatalogItem ok) {
                OnPaymentCompleted();
            },
            delegate (PlayFabError failed)
            {
                OnPaymentFailed(failed);
            });
        }
    }

    private void OnPaymentStart() {
        processingOverlay.SetActive(true);
    }

    private void OnPaymentCompleted() {
        processingOverlay.SetActive(false);
    }

    private void OnPaymentFailed(PlayFabError err) {
        processingOverlay.SetActive(false);
    }

    private CatalogItem GetIapItem(string id) {
        // Linear search by ItemId; the first match is returned.
        foreach (CatalogItem ci in _cm.iapCatalog) {
            if (ci.ItemId == id) {
                return ci;
            }
        }
        return null;
    }
}
