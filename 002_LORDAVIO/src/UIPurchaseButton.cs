/*
 * Runs one purchase button, drawn and clicked according to its PurchaseType: ad campaign,
 * supplies, level up or park upgrade. Each frame it reads the item from MyParkManager and sets
 * label, price, currency icon and style; a click routes to the matching manager call. Both drawing
 * and clicking stop while the manager reports the cloud not ready. For supplies, the amount comes
 * from the item's tmpSupplyPurchaseAmount, which UIParkUpgrade keeps up to date.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPurchaseButton : MonoBehaviour {

    public enum PurchaseType
    {
        ParkUprade,
        LevelUp,
        Supplies,
        Ads
    }

    #region Inspector

    public PurchaseType purchaseType = PurchaseType.ParkUprade;
    public Sprite styleDefault;
    public Sprite styleSupplies;
    public Sprite styleHurry;

    public Image imgCurrencySoft;
    public Image imgCurrencyHard;
    public Text txtPrice;
    public Text txtLabel;
    public Text txtTimer;
    
    #endregion

    /// <summary>
    /// Awake reads the Button on this same object; the sprite and interactable changes below use
    /// it.
    /// </summary>
    private Button buttonMe;
    private MyParkManager _pm = null;

    /// <summary>
    /// Set through AttachItem; for Ads it names the campaign passed to the manager.
    /// </summary>
    public string _itemId;

    #region Public API

    public void AttachItem(string item)
    {
        _itemId = item;
    }

    #endregion

    #region MonoBehaviour implementation

    // Use this for initialization
    void Awake()
    {
        buttonMe = GetComponent<Button>();
        _pm = FindObjectOfType<MyParkManager>();
    }

    void Update()
    {
        UpdateUI();
    }

    #endregion

    #region Private

    /// <summary>
    /// Returns without changes while the cloud is not ready, so the button keeps whatever it showed
    /// last.
    /// </summary>
    void UpdateUI()
    {
        if (_pm.IsCloudReadyReadyForUpdates() == false)
        {
            return;
        }

        if (purchaseType == PurchaseType.Ads)
        {
            txtLabel.text = "START";
            EnableSoftCurrency(true);
            txtPrice.text = ParkUtil.FormatNumber(_pm.GetAdCampaignPrice(_itemId));
            buttonMe.image.sprite = styleDefault;
        }
        else
        {
            UpgradeInfo ui = null;

            if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui))
            {
                if (ui != null)
                {
                    if (purchaseType == PurchaseType.Supplies)
                    {
                        buttonMe.image.sprite = styleSupplies;
                    }
                    else
                    {
                        buttonMe.image.sprite = styleDefault;
                    }

                    if (purchaseType == PurchaseType.Supplies)
                    {
                        txtLabel.text = "PURCHASE";
                        EnableSoftCurrency(true);
                        // The price is the pending amount times the unit supply price, e.g. 150 ×
                        // 4 shows 600.
                        txtPrice.text = ParkUtil.FormatNumber(ui.tmpSupplyPurchaseAmount * ui.itemSupplyPrice);
                    }
                    else if (purchaseType == PurchaseType.LevelUp)
                    {
                        txtLabel.text = "LEVEL UP";
                        EnableSoftCurrency(true);
                        txtPrice.text = ParkUtil.FormatNumber(ui.levelUpPrice);
                        // Disabled at the top level: level 4 with maxLevel 5 gives 5 < 5, which is
                        // false.
                        buttonMe.interactable = (ui.level + 1) < ui.maxLevel;
                    }
                    else if (purchaseType == PurchaseType.ParkUprade)
                    {
                        // While the item is being built, the button turns into a hurry button
                        // priced in hard currency; otherwise it is a soft-currency buy button.
                        if (IsBuilding())
                        {
                            txtLabel.text = "HURRY";
                            EnableSoftCurrency(false);
                            txtPrice.text = ParkUtil.FormatNumber(ui.hurryPrice);
                            buttonMe.image.sprite = styleHurry;

                            // The timer text is optional; when present, it shows the time left on
                            // the item's build timer.
                            if (txtTimer != null)
                            {
                                SecureTimer st = _pm.GetBuildTimer(ui.id);
                                txtTimer.text = st.GetRemainingTimeFormatted();
                            }
                        }
                        else
                        {
                            txtLabel.text = "BUY";
                            EnableSoftCurrency(true);
                            txtPrice.text = ParkUtil.FormatNumber(ui.purchasePrice);
                            buttonMe.image.sprite = styleDefault;
                        }
                    }
                }         
            }
        }
    }

    /// <summary>
    /// Exactly one of the two currency icons is visible at a time.
    /// </summary>
    void EnableSoftCurrency(bool enable)
    {
        imgCurrencySoft.gameObject.SetActive(enable);
        imgCurrencyHard.gameObject.SetActive(!enable);
    }

    /// <summary>
    /// Same test as the upgrade panel: the manager has a running build timer for this item.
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
    /// A click does nothing while the cloud is not ready or while TutorialManager does not allow
    /// this button name and item. Otherwise it calls the manager action for the type. A park
    /// upgrade picks hurry or purchase from the build state at the moment of the click.
    /// </summary>
    public void ClickButton()
    {
        if (_pm.IsCloudReadyReadyForUpdates() == false)
        {
            return;
        }

        if (TutorialManager.CanPress(gameObject.name, _itemId) == false)
        {
            return;
        }

        if (purchaseType == PurchaseType.Ads)
        {
            _pm.PurchaseAdCampaign(_itemId);
        }
        else
        {
            UpgradeInfo ui = null;

            if (!string.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out ui))
            {
                if (purchaseType == PurchaseType.Supplies)
                {
                    _pm.CloudPurchaseSupplies(ui.id);
                }
                else if (purchaseType == PurchaseType.LevelUp)
                {
                    _pm.CloudPurchaseLevelUp(ui.id);
                }
                else if (purchaseType == PurchaseType.ParkUprade)
                {
                    if (IsBuilding())
                    {
                        _pm.CloudPurchaseHurry(ui.id);
                    }
                    else
                    {
                        _pm.CloudPurchase(ui.id);
                    }
                }
            }
        }
    }

    #endregion
}
