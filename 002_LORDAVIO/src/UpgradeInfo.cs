/*
 * Serializable record of one park item, such as a ride or shop: prices, build time, supply stock
 * and cap, level limits and weather multipliers.
 */
using System;

[Serializable]
public class UpgradeInfo
{
    public string id;
    public string type;
    public bool inInventory;
    public string displayName;
    public string description;
    public int purchasePrice;
    public int levelUpPrice;
    public int hurryPrice;
    public int buildTime;
    public int itemPrice;
    public int itemSupplyPrice;
    /// <summary>
    /// The tutorial compares supplies with maxSupply and with half of it to pick its step.
    /// </summary>
    public int supplies;
    public int maxSupply;
    public int level;
    public int maxLevel;
    public float multiplierSun;
    public float multiplierRain;
    public int tmpSupplyPurchaseAmount;
}
