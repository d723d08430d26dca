/*
 * A DataEntity named UserParkData that holds ticket price, popularity, rating figures and
 * string-keyed upgrade prices, levels and supplies.
 */
using System.Collections.Generic;



public class UserParkData : DataEntity
{
	public int ticketPrice;
	public float popularity;
	public float ratingAverage;
	public long ratingCount;

	public Dictionary<string, int> upgradePrices;
	public Dictionary<string, int> upgradeLevels;
	public Dictionary<string, int> upgradeSupplies;

	public UserParkData() : base("UserParkData")
	{
	}

	/// <summary>
	/// Resets to empty upgrade maps, a ticket price of 5 and a popularity of 1; ratingAverage and
	/// ratingCount are not set here.
	/// </summary>
	public override void Clear()
	{
		base.Clear();

		upgradePrices = new Dictionary<string, int>();
		upgradeLevels = new Dictionary<string, int>();
		upgradeSupplies = new Dictionary<string, int>();
		ticketPrice = 5;
		popularity = 1;
	}
}
