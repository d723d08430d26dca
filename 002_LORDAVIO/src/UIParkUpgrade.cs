/*
 * Drives one item's upgrade panel in the park screen: AttachItem binds an item id, and Update then
 * recomputes the supply default and redraws every frame from the MyParkManager entry for that id.
 * An item not yet owned, or owned but still under construction, shows the purchase section; an
 * owned item shows level, quality, supplies (shops only) and price controls. Two edit values live
 * only here until sent: _supplyIncrease, mirrored into the item's tmpSupplyPurchaseAmount so the
 * supplies button can price it, and salesPrice, sent to the manager only on confirm. Every click
 * handler does nothing until the manager reports the cloud ready.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIParkUpgrade : MonoBehaviour
{
    #region Inspector

    public Text txtTitle;
    public Image imgIcon;

    public GameObject rootLevel;
    public Text txtLevel;
    public Text txtLevelExtra;
    public Text txtQuality;
    public GameObject rootQualityBar;
    public Image imgFillQuality;
    public UIPurchaseButton butUpgrade;

    public GameObject rootSupplies;
    public Text txtSupplyStatus;
    public Image imgFillSupply;
    public Text txtSupplyIncrease;
    public Text txtSupplyPricePerItem;
    public Button butDescreaseSupplies;
    public Button butIncreaseSupplies;
    public UIPurchaseButton butBuySupplies;

    public GameObject rootUnit;
    public Text txtUnitPriceName;
    public Text txtUnitPrice;
    public Button butLowerUnitPrice;
    public Button butIncreaseUnitPrice;
    public Button butConfirmUnitPrice;
    public Button butCancelUnitPrice;
    public Text txtYesterday;

    public GameObject rootPurchase;
    public Text txtDescription;
    public Text txtBuildTimer;
    public Text txtUnderConstruction;
    public UIPurchaseButton butPurchase;

    public UIPreviewRide rootPreview;
    public GameObject rootTakeRide;

    public GameObject tutorialArrow;
    public GameObject tutorialArrowSupply;

    #endregion

    /// <summary>
    /// Id of the item this panel shows; while empty, every per-frame and click method does nothing.
    /// </summary>
    private string _itemId;
    /// <summary>
    /// Number of supplies to buy next; -1 means "not set yet", so CalcDefaults fills in the default
    /// on its next frame.
    /// </summary>
    private int _supplyIncrease = -1;
    private MyParkManager _pm = null;

    private string itemName;
    /// <summary>
    /// Unit price being edited, starting at the item's current price; the confirm and cancel
    /// buttons show while it differs from that price.
    /// </summary>
    private int salesPrice = -1;
    #region Public API

    /// <summary>
    /// Binds the panel and its child buttons to one item and reads its starting price, price label
    /// and icon. Call it before the panel needs to show anything, since Update does nothing while
    /// the id is empty.
    /// </summary>
    public void AttachItem(string item)
    {
        _itemId = item;
        butUpgrade.AttachItem(item);
        butPurchase.AttachItem(item);
        butBuySupplies.AttachItem(item);
        rootPreview.AttachItem(item);
        // The highlight object is renamed after the item between "@@" markers and hidden, then
        // handed to TutorialManager.
        tutorialArrow.name = "@@" + item + "@@";
        tutorialArrow.gameObject.SetActive(false);
        TutorialManager.RegisterHighlight(tutorialArrow);
        // Only this one item id also registers a tutorial highlight for its supply control.
        if (item == "lemonade_shop")
        {
            tutorialArrowSupply.name = "@@supply_lemonade_shop@@";
            TutorialManager.RegisterHighlight(tutorialArrowSupply);
        }
        tutorialArrowSupply.gameObject.SetActive(false);

        // Looks up the manager here as well as in Awake, so _pm is set whenever this method runs.
        if (_pm == null)
        {
            _pm = FindObjectOfType<MyParkManager>();
        }

        UpgradeInfo ui = _pm.GetUpgradeById(item);
        if (ui != null)
        {
            salesPrice = ui.itemPrice;

            if (ui.type == "ride")
            {
                itemName = "Ride";
            }
            else
            {
                // Non-ride items use the first word of their display name as the label, so "Pizza
                // Cart" becomes "Pizza Price"; a name with no space falls back to "Item".
                int endIndex = ui.displayName.IndexOf(' ');
                if (endIndex > -1)
                {
                    itemName = ui.displayName.Substring(0, endIndex);
                    itemName = itemName.Trim();
                }
                else
                {
                    itemName = "Item";
                }
            }
        }

        // The icon is loaded from Resources under "Channels/" plus the item id; if no sprite is
        // found, the current icon stays.
        Sprite sp = Resources.Load<Sprite>("Channels/" + item);
        if (sp != null)
        {
            imgIcon.sprite = sp;
        }
    }

    #endregion

    #region MonoBehaviour implementation

    // Use this for initialization
    void Awake()
    {
        _pm = FindObjectOfType<MyParkManager>();
    }

    /// <summary>
    /// Runs CalcDefaults before drawing, so the supply amount the UI shows has already been clamped
    /// this frame.
    /// </summary>
    void Update()
    {  
        CalcDefaults();
        UpgradeUI();
    }

    #endregion

    /// <summary>
    /// Clears the supply amount so the next frame recomputes a fresh default from the current
    /// stock.
    /// </summary>
    public void OnDayCompleted()
    {
        _supplyIncrease = -1;
    }

    #region Private

    /// <summary>
    /// Keeps _supplyIncrease within the room left in stock for an owned item. From unset it starts
    /// at maxSupply and is clamped to the room left: maxSupply 200 with 50 in stock gives 150. If
    /// the item's stored amount no longer matches, the value is clamped again and written back.
    /// </summary>
    private void CalcDefaults()
    {
        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui) && ui != null && ui.inInventory)
        {
            if (_supplyIncrease == -1)
            {
                _supplyIncrease = ui.maxSupply;
                if (ui.supplies + _supplyIncrease > ui.maxSupply)
                {
                    _supplyIncrease = ui.maxSupply - ui.supplies;
                }
                ui.tmpSupplyPurchaseAmount = _supplyIncrease;
            }

            if (ui.tmpSupplyPurchaseAmount != _supplyIncrease)
            {
                if (ui.supplies + _supplyIncrease > ui.maxSupply)
                {
                    _supplyIncrease = ui.maxSupply - ui.supplies;
                }
                ui.tmpSupplyPurchaseAmount = _supplyIncrease;
            }
        }
    }

    /// <summary>
    /// The plus button stays enabled only while stock plus the pending amount is below maxSupply;
    /// an unknown or null item disables it.
    /// </summary>
    private bool CanIncreaseSupplies()
    {
        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui))
        {
            if (ui != null)
            {
                if ((ui.supplies + _supplyIncrease) >= ui.maxSupply) return false;
                else return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The minus button stays enabled only while the pending amount is above one percent of
    /// maxSupply, the same floor ClickDecreaseSupply clamps to (2 when maxSupply is 200).
    /// </summary>
    private bool CanDecreaseSupplies()
    {
        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui))
        {
            if (ui != null)
            {
                if (_supplyIncrease <= (ui.maxSupply / 100)) return false;
                else return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
  
    /// <summary>
    /// Picks one of two layouts: owned and not building shows the stats view, and anything else
    /// shows the purchase view. A missing or null item leaves the panel untouched.
    /// </summary>
    void UpgradeUI()
    {
        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui) && ui != null)
        {
            txtTitle.text = ui.displayName;

            bool isPurchase = false;
            bool isBuilding = IsBuilding();

            if (ui.inInventory)
            {
                if (isBuilding == true)
                {
                    isPurchase = true;
                }
                else
                {
                    EnablePurchaseSection(false, ui.type == "ride");

                    // Level is zero-based, so level 2 with maxLevel 5 reads "Level 3/5".
                    txtLevel.text = "Level " + (ui.level + 1) + "/" + ui.maxLevel;
                    if (ui.type == "ride")
                    {
                        txtLevelExtra.gameObject.SetActive(false);
                        txtQuality.gameObject.SetActive(true);
                        txtQuality.text = "COMFORT";
                        rootQualityBar.SetActive(true);

                        // Both values are converted to float so the division keeps its fraction:
                        // the same example gives a fill of 0.6, where integer division would give
                        // 0.
                        float zf = ui.level + 1;
                        float mf = ui.maxLevel;
                        
                        imgFillQuality.fillAmount = (zf / mf);
                    }
                    else
                    {
                        txtLevelExtra.gameObject.SetActive(false);
                        txtQuality.gameObject.SetActive(true);
                        txtQuality.text = "QUALITY";
                        rootQualityBar.SetActive(true);

                        float zf = ui.level + 1;
                        float mf = ui.maxLevel;
                        imgFillQuality.fillAmount = (zf / mf);
                    }

                    // Only shops have the supplies block; other types hide it.
                    if (ui.type == "shop")
                    {
                        txtSupplyIncrease.text = "" + _supplyIncrease;

                        butIncreaseSupplies.interactable = CanIncreaseSupplies();
                        butDescreaseSupplies.interactable = CanDecreaseSupplies();

                        // Buying is disabled when the amount is 0, as happens once the stock is
                        // full.
                        butBuySupplies.GetComponent<Button>().interactable = (_supplyIncrease > 0);

                        txtSupplyStatus.text = "" + ui.supplies + "/" + ui.maxSupply;
                        txtSupplyPricePerItem.text = "$" + ui.itemSupplyPrice;

                        // The bar shows current stock against capacity, e.g. 50 of 200 fills a
                        // quarter.
                        float ofs = ui.supplies;
                        float ofm = ui.maxSupply;
                        imgFillSupply.fillAmount = (ofs / ofm);

                        rootSupplies.SetActive(true);
                    }
                    else
                    {
                        rootSupplies.SetActive(false);
                    }

                    // Confirm and cancel show only while an edited price is pending; the
                    // "Yesterday" line is hidden at those times and shown otherwise.
                    bool showItemPrices = salesPrice != ui.itemPrice;
                    butConfirmUnitPrice.gameObject.SetActive(showItemPrices);
                    butCancelUnitPrice.gameObject.SetActive(showItemPrices);

                    if (salesPrice <= 0)
                    {
                        txtUnitPrice.text = "FREE";
                    }
                    else
                    {
                        txtUnitPrice.text = "$" + salesPrice;
                    }

                    txtUnitPriceName.text = itemName + " Price";

                    // Shops and everything else read different yesterday tables. The line shows
                    // count times price, e.g. 12 x $3 = $36, and is blank when the item has no
                    // entry in the count table.
                    Dictionary<string, int> stats = (ui.type == "shop") ? _pm.GetYesterdaysShopCount() : _pm.GetYesterdaysRideCount();
                    Dictionary<string, int> prices = (ui.type == "shop") ? _pm.GetYesterdaysShopPrice() : _pm.GetYesterdaysRidePrice();
                    if (stats != null && stats.ContainsKey(ui.id))
                    {
                        txtYesterday.text = "Yesterday (" + stats[ui.id] + " x $" + prices[ui.id] + ") = $" + ParkUtil.FormatNumber(stats[ui.id] * prices[ui.id]);
                    }
                    else
                    {
                        txtYesterday.text = string.Empty;
                    }

                    txtYesterday.gameObject.SetActive(showItemPrices == false);
                }
            }
            else
            {
                // Items not in the inventory always get the purchase layout.
                isPurchase = true; 
            }

            if (isPurchase == true)
            {
                EnablePurchaseSection(true, ui.type == "ride");

                txtDescription.text = ui.description;
                // While building, the "under construction" text and build timer show alongside the
                // purchase section.
                txtUnderConstruction.gameObject.SetActive(isBuilding);
                txtBuildTimer.gameObject.SetActive(isBuilding);
            }
        }
    }

    /// <summary>
    /// Shows either the purchase section or the owned-item sections, never both. For rides, the
    /// take-ride control follows the owned view and the preview follows the purchase view.
    /// </summary>
    void EnablePurchaseSection(bool enabled, bool isRide)
    {
        rootLevel.SetActive(!enabled);
        rootSupplies.SetActive(!enabled);
        rootUnit.SetActive(!enabled);
        rootPurchase.SetActive(enabled);
        if (isRide)
        {
            rootTakeRide.SetActive(!enabled);

            // An open preview is closed through ClickClose before being hidden, so its loaded
            // scene is unloaded rather than left behind an inactive object.
            if ( (enabled == false) && rootPreview.IsPreviewActive())
            {
                rootPreview.ClickClose();
            }

            rootPreview.gameObject.SetActive(enabled);
        }
        else
        {
            rootTakeRide.SetActive(false);
            rootPreview.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Counts as building only while the manager has a build timer for the item and that timer is
    /// running.
    /// </summary>
    bool IsBuilding()
    {
        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui))
        {
            SecureTimer buildTimer = _pm.GetBuildTimer(ui.id);
            if (buildTimer != null && buildTimer.IsRunning())
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Static API

    /// <summary>
    /// Opens the ride through MyParkRideManager, but only for an id the manager knows.
    /// </summary>
    public void ClickTakeRide()
    {
        if (!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }

        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui))
        {
            MyParkRideManager.OpenRide(_itemId);
        }
    }

    public void ClickPreview()
    {
        if (!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }

        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui))
        {
            MyParkRideManager.OpenRide(_itemId, true, false);
        }
    }

    /// <summary>
    /// Raises the pending amount by a tenth of capacity, capped at the room left. With maxSupply
    /// 200 and 50 in stock the step is 20 and the cap is 150, so 140 goes to 150. The result is
    /// copied to the item so the buy button prices it.
    /// </summary>
    public void ClickIncreaseSupply()
    {
        if (!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }

        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui) && ui != null)
        {
            int max = ui.maxSupply - ui.supplies;
            int inc = ui.maxSupply / 10;
            if ((_supplyIncrease + inc) > max)
            {
                _supplyIncrease = max;
            }
            else
            {
                _supplyIncrease += inc;
            }

            ui.tmpSupplyPurchaseAmount = _supplyIncrease;
        }
    }

    /// <summary>
    /// Lowers the pending amount by a tenth of capacity, with a floor of one percent: with
    /// maxSupply 200, 15 would drop to -5, so it is set to 2.
    /// </summary>
    public void ClickDecreaseSupply()
    {
        if (!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }

        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui) && ui != null)
        {
            int min = ui.maxSupply / 100;
            int inc = ui.maxSupply / 10;
            if ((_supplyIncrease - inc) < min)
            {
                _supplyIncrease = min;
            }
            else
            {
                _supplyIncrease -= inc;
            }
            ui.tmpSupplyPurchaseAmount = _supplyIncrease;
        }
    }
     
    /// <summary>
    /// Changes only the local edit value, capped at 100; nothing is sent until confirm.
    /// </summary>
    public void ClickIncreasePrice()
    {
        if (!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }

        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui) && ui != null)
        {
            salesPrice++;
            if (salesPrice > 100)
            {
                salesPrice = 100;
            }
        }
    }

    /// <summary>
    /// The price floor is 0, which the panel shows as "FREE".
    /// </summary>
    public void ClickDecreasePrice()
    {
        if (!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }

        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui) && ui != null)
        {
            salesPrice--;
            if (salesPrice < 0)
            {
                salesPrice = 0;
            }
        }
    }

    /// <summary>
    /// Drops the pending edit by copying back the item's current price, which hides the confirm and
    /// cancel buttons.
    /// </summary>
    public void ClickCancelItemPrice()
    {
        if (!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }

        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui) && ui != null)
        {
            salesPrice = ui.itemPrice;
        }
    }

    /// <summary>
    /// Sends the edited price to the manager. The buttons stay visible until the item's stored
    /// price equals salesPrice.
    /// </summary>
    public void ClickConfirmItemPrice()
    {
        if (!_pm.IsCloudReadyReadyForUpdates())
        {
            return;
        }

        UpgradeInfo ui = null;
        if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui) && ui != null)
        {
            _pm.CloudSetItemSalesPrice(_itemId, salesPrice);
        }
    }

    #endregion
}
