// The theme park through the mythemepark scene (jobs 10-14): loading the lists, buying and building, levels,
// supplies, prices, marketing, running and claiming a day, and the tutorial.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>Opens the park and reads and presses what a player sees; seeds the game server through its client.</summary>
    public abstract class ParkTest : EngineTest
    {
        protected ParkTest() { ClearStatics(); }

        /// <summary>The billing controller and the last ride bundle are statics of the code; a new process starts
        /// without them, but nothing else clears them between engine resets.</summary>
        protected static void ClearStatics()
        {
            // GetField returns null when no static field has this name, so a renamed field makes
            // this line throw rather than quietly leave the old value behind.
            typeof(CloudManager).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Setting the field to null stands for the fresh start a new process would have, so a
            // scene bundle from an earlier test is not reused.
            typeof(LORDAVIO.AssetBundles.Behaviours.BundleSceneLoader).GetField("_lastSceneBundle", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        protected static MyParkManager OpenPark(bool tutorial = false)
        {
            // Unless a test asks for the tutorial, the done flag is set before the scene loads so
            // its guided steps never block the buttons; the tutorial test depends on the flag
            // staying unset here.
            if (!tutorial) PlayerPrefs.SetInt("TutorialDone", 1);
            Engine.LoadFirstScene("mythemepark");
            return Ready();
        }

        /// <summary>Loads the park again, so it reads what the game server now holds.</summary>
        protected static MyParkManager Reload()
        {
            // SceneManager.LoadScene finishes on a later frame, so one Step runs before polling,
            // and the old scene's manager is not mistaken for the new one.
            SceneManager.LoadScene("mythemepark");
            Engine.Step();
            return Ready();
        }

        protected static MyParkManager Ready()
        {
            MyParkManager pm = null;
            // The lambda assigns the found manager to pm as it polls, so the manager that met the
            // condition is the one returned; the park counts as ready only when the cloud is ready
            // for updates and the loading root is hidden, and the assert fails the test if that
            // takes longer than the limit of 10.
            Assert.True(Engine.RunUntil(() => (pm = Object.FindObjectOfType<MyParkManager>()) != null && pm.IsCloudReadyReadyForUpdates() && !pm.rootLoading.gameObject.activeSelf, 10));
            // One more frame after the condition holds, before any caller reads the screen.
            Engine.Step();
            return pm;
        }

        /// <summary>The text shown at a path (or the end of one), or null when nothing is shown there.</summary>
        protected static string Shown(string path)
        {
            // The first enabled Text on an object active in the hierarchy at the path wins; hidden
            // or disabled text counts as not shown, which is what the Null checks rely on.
            Text shown = Engine.LiveObjects().Where(g => g.activeInHierarchy && Engine.IsAt(g, path))
                .Select(g => g.GetComponent<Text>()).FirstOrDefault(t => t != null && t.enabled);
            return shown != null ? shown.text : null;
        }

        protected static void Click(string name)
        {
            // The name doubles as the assert message, so a failed click says which button it was.
            Assert.True(Engine.Click(name), name);
            Settle();
        }

        /// <summary>Runs frames until the park has no cloud update in flight.</summary>
        protected static void Settle()
        {
            Engine.Step();
            // RunUntil's result is ignored, so a cloud update still running after the limit of 2
            // ends the wait without failing the test; no manager at all, as during a scene change,
            // also ends it.
            Engine.RunUntil(() => { MyParkManager pm = Object.FindObjectOfType<MyParkManager>(); return pm == null || !pm.IsCloudBusy(); }, 2);
            Engine.Step();
        }

        protected static UIParkUpgrade Panel(string title)
        {
            // Single fails the test when no panel, or more than one, among those FindObjectsOfType
            // returns carries the title.
            return Object.FindObjectsOfType<UIParkUpgrade>().Single(p => p.txtTitle.text == title);
        }

        protected static string Shown(Component panel, string path)
        {
            // Unlike the path form of Shown, a path missing under the panel makes Find return null
            // and the next line throw; only the object's active state is checked, not whether its
            // Text is enabled.
            Transform t = panel.transform.Find(path);
            return t.gameObject.activeInHierarchy ? t.GetComponent<Text>().text : null;
        }

        protected static void Press(Component panel, string path)
        {
            Button b = panel.transform.Find(path).GetComponent<Button>();
            // onClick.Invoke would fire even on a disabled button, so this assert is what keeps
            // Press to what a player could actually press.
            Assert.True(b.isActiveAndEnabled && b.interactable, path);
            b.onClick.Invoke();
            Settle();
        }

        protected static string[] List(RectTransform container)
        {
            var items = new List<string>();
            for (int i = 0; i < container.childCount; i++)
            {
                GameObject g = container.GetChild(i).gameObject;
                // Only children active themselves are counted, in child order; a child with no
                // UIParkUpgrade is written as "--", the divider between owned items and items for
                // sale.
                if (g.activeSelf) items.Add(g.GetComponent<UIParkUpgrade>() ? g.GetComponent<UIParkUpgrade>().txtTitle.text : "--");
            }
            return items.ToArray();
        }

        /// <summary>A call to the game server, answered on a later frame.</summary>
        protected static T Call<T>(Action<Action<T>, Action<PlayFabError>> call)
        {
            T result = default(T);
            PlayFabError error = null;
            bool done = false;
            // Either callback sets done, so the wait below ends on success or failure alike; an
            // error then fails the test through the Null assert.
            call(r => { result = r; done = true; }, e => { error = e; done = true; });
            Assert.True(Engine.RunUntil(() => done, 5));
            Assert.Null(error);
            return result;
        }

        protected static GetUserInventoryResult Inventory()
        {
            return Call<GetUserInventoryResult>((ok, fail) => PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), ok, fail));
        }

        protected static void SetBalance(string currency, int value)
        {
            var cs = new Dictionary<string, int> { { currency, value } };
            // Runs the server's AddCurrency cloud script with a one-entry currencies map; the
            // tests then read the amount as the new balance, as the cash 90,000 after a 10,000
            // level-up from 100,000 shows.
            Call<ExecuteCloudScriptResult>((ok, fail) => PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = "AddCurrency", FunctionParameter = new { currencies = cs } }, ok, fail));
        }

        protected static void Own(string itemId, int price)
        {
            // Buys from the "Park Upgrades" catalog in CA at the given price, which takes that
            // cash from the balance.
            Call<PurchaseItemResult>((ok, fail) => PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { CatalogVersion = "Park Upgrades", ItemId = itemId, VirtualCurrency = "CA", Price = price }, ok, fail));
        }

        protected static void SaveData(string key, string json)
        {
            Call<UpdateUserDataResult>((ok, fail) => PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { key, json } } }, ok, fail));
        }

        /// <summary>A park owning a built airplane and lemonade stand, with the cash given.</summary>
        protected static MyParkManager ParkWithRideAndShop(int cash, string parkData = null, string timerData = null)
        {
            OpenPark();
            Own("airplane", 15000);
            Own("lemonade_shop", 8000);
            // The balance is set only after both purchases, so their prices do not come off the
            // cash the test asked for.
            SetBalance("CA", cash);
            // Both saves are optional JSON written under the keys the park reads, and Reload makes
            // the park fetch them again.
            if (parkData != null) SaveData("UserParkData", parkData);
            if (timerData != null) SaveData("UserTimerData", timerData);
            return Reload();
        }

        protected static void EndDay()
        {
            // One second past the day timer makes sure the day has ended; the claim button's text
            // appearing marks the results as shown.
            UnbiasedTime.HostSkip(TimeSpan.FromSeconds(UISimulator.DAYTIMER + 1));
            Assert.True(Engine.RunUntil(() => Shown("ClaimDay/Text") != null, 2));
        }
    }

    public class ParkTests : ParkTest
    {
        [Fact]
        public void ParkListsOwnedItemsFirstThenADividerThenItemsForSaleByPrice()
        {
            MyParkManager pm = OpenPark();
            // A new player starts with 30,000 cash and 60 crowns.
            Assert.Equal("30,000", Shown("Header/Cash"));
            Assert.Equal("60", Shown("Header/Crowns"));
            Assert.NotEmpty(Shown("Header/UserId"));
            // With nothing owned, no divider is listed, only the rides for sale.
            Assert.Equal(new[] { "Airplane", "Carousel", "Ferris Wheel" }, List(pm.rootRidesListContainer));
            Assert.Equal("15,000", Shown(Panel("Airplane"), "Purchase/Buy/Price"));

            Click("ShopsTab");
            Press(Panel("Soda Shop"), "Purchase/Buy");
            // The bought shop moves first, then the divider, then the shops still for sale.
            Assert.Equal(new[] { "Soda Shop", "--", "Lemonade Stand", "Photo Shop", "Ice Cream Shop", "Hot Chocolate", "Toy Shop" }, List(pm.rootShopsListContainer));
            // The screen and the server's CA balance both drop from 30,000 to 18,000.
            Assert.Equal("18,000", Shown("Header/Cash"));
            Assert.Equal(18000, Inventory().VirtualCurrency["CA"]);
        }

        [Fact]
        public void NoConnectionShowsTheErrorViewAndRetryLoadsThePark()
        {
            // Offline from the first scene means sign-in itself fails, shown as no connection
            // (-1).
            PlayFabServer.Offline = true;
            Engine.LoadFirstScene("mythemepark");
            Assert.True(Engine.RunUntil(() => Shown("Error/ErrorCode") != null, 5));
            Assert.Equal("Error code: no connection (-1)", Shown("Error/ErrorCode"));

            PlayFabServer.Offline = false;
            Click("Retry");
            // Retry must both load the cash and hide the error view.
            Assert.True(Engine.RunUntil(() => Shown("Header/Cash") == "30,000" && Shown("Error/ErrorCode") == null, 5));

            // Lost once signed in: the park's first fetch fails, and the error view shows that too.
            PlayFabServer.Offline = true;
            SceneManager.LoadScene("mythemepark");
            Assert.True(Engine.RunUntil(() => Shown("Error/ErrorCode") != null, 5));
            Assert.Equal("Error code: ConnectionError", Shown("Error/ErrorCode"));
        }

        [Fact]
        public void TooLittleCashOpensTheCurrencyShopWithItsMessage()
        {
            OpenPark();
            Press(Panel("Ferris Wheel"), "Purchase/Buy");
            Assert.Equal("INSUFFICIENT CASH!", Shown("CurrencyShop/OutOfFunds"));
            Assert.Equal("30,000", Shown("Header/Cash"));
            // A refused purchase changes neither the cash shown nor the server inventory.
            Assert.Empty(Inventory().Inventory);

            Click("CloseShop");
            Assert.Null(Shown("CurrencyShop/CloseShop/Text"));
            // Opened from GetCrowns, the currency shop shows no out-of-funds message.
            Click("GetCrowns");
            Assert.NotNull(Shown("CurrencyShop/CloseShop/Text"));
            Assert.Null(Shown("CurrencyShop/OutOfFunds"));
        }

        [Fact]
        public void ABoughtItemBuildsForItsTimeAndHurryingCostsCrowns()
        {
            OpenPark();
            Press(Panel("Airplane"), "Purchase/Buy");
            // An extra frame lets the build timer text appear after the purchase.
            Engine.Step();
            UIParkUpgrade airplane = Panel("Airplane");
            Assert.Equal("UNDER CONSTRUCTION", Shown(airplane, "Purchase/UnderConstruction"));
            // One second into a six-hour build the timer reads 5:59:xx; the stand below reads
            // 2:59:xx for a three-hour build.
            Assert.StartsWith("5:59:", Shown(airplane, "Purchase/BuildTimer"));
            Assert.Equal("HURRY", Shown(airplane, "Purchase/Buy/Label"));
            Assert.Equal("30", Shown(airplane, "Purchase/Buy/Price"));
            Assert.Equal("15,000", Shown("Header/Cash"));
            // A ride still being built is not counted as owned.
            Assert.False(MyParkManager.CheckRideOwnershipOffline("airplane"));

            Click("ShopsTab");
            Press(Panel("Lemonade Stand"), "Purchase/Buy");
            Engine.Step();
            Assert.StartsWith("2:59:", Shown(Panel("Lemonade Stand"), "Purchase/BuildTimer"));

            // Three hours finish the stand, which opens with 1000 of its 2000 supplies, while the
            // airplane has three hours left.
            UnbiasedTime.HostSkip(TimeSpan.FromHours(3));
            Engine.Step();
            Assert.Equal("1000/2000", Shown(Panel("Lemonade Stand"), "Supplies/Stock"));
            Click("RidesTab");
            airplane = Panel("Airplane");
            Assert.StartsWith("2:59:", Shown(airplane, "Purchase/BuildTimer"));

            // Hurrying costs 30 of the 60 crowns; the server's DI balance confirms 30, and the
            // ride becomes level 1 and can be taken.
            Press(airplane, "Purchase/Buy");
            Assert.Equal("30", Shown("Header/Crowns"));
            Assert.Equal("Level 1/10", Shown(airplane, "Level/LevelText"));
            Assert.Equal("TAKE RIDE", Shown(airplane, "TakeRide/Text"));
            Assert.True(MyParkManager.CheckRideOwnershipOffline("airplane"));
            Assert.Equal(30, Inventory().VirtualCurrency["DI"]);
        }

        [Fact]
        public void StartingAgainOverTheSameDataKeepsBalancesOwnedItemsAndRunningBuilds()
        {
            OpenPark();
            Press(Panel("Airplane"), "Purchase/Buy");
            // Quitting, resetting the engine over the same data folder and clearing the statics
            // stand for a new process, so only what was saved can bring the purchase back.
            Application.Quit();
            Engine.Reset(DataFolder);
            ClearStatics();

            MyParkManager pm = OpenPark();
            Assert.Equal("15,000", Shown("Header/Cash"));
            Assert.Equal("60", Shown("Header/Crowns"));
            Assert.Equal(new[] { "Airplane", "--", "Carousel", "Ferris Wheel" }, List(pm.rootRidesListContainer));
            // No time was skipped, so the build is still near the start of its six hours.
            Assert.StartsWith("5:59:", Shown(Panel("Airplane"), "Purchase/BuildTimer"));
        }

        [Fact]
        public void LevelUpRaisesTheLevelUpToTheCap()
        {
            // A saved level of 8 shows as Level 9/10, so the saved value runs one below the level
            // shown.
            ParkWithRideAndShop(100000, "{\"upgradeLevels\":{\"airplane\":8}}");
            UIParkUpgrade airplane = Panel("Airplane");
            Assert.Equal("Level 9/10", Shown(airplane, "Level/LevelText"));
            Assert.Equal("10,000", Shown(airplane, "Level/LevelUp/Price"));

            Press(airplane, "Level/LevelUp");
            Assert.Equal("Level 10/10", Shown(airplane, "Level/LevelText"));
            // The level-up takes 10,000 from 100,000; at level 10 the button stops being
            // interactable, and Reload shows the level was saved.
            Assert.Equal("90,000", Shown("Header/Cash"));
            Assert.False(airplane.butUpgrade.GetComponent<Button>().interactable);
            Reload();
            Assert.Equal("Level 10/10", Shown(Panel("Airplane"), "Level/LevelText"));
        }

        [Fact]
        public void SuppliesStepByATenthOfTheCapAndFillOnlyTheFreeSpace()
        {
            ParkWithRideAndShop(30000);
            Click("ShopsTab");
            UIParkUpgrade shop = Panel("Lemonade Stand");
            // The amount starts at the free space, 2000 - 1000 = 1000, at 1 cash per unit, so More
            // starts disabled.
            Assert.Equal("1000", Shown(shop, "Supplies/Amount"));
            Assert.Equal("1,000", Shown(shop, "Supplies/BuySupplies/Price"));
            Assert.False(shop.butIncreaseSupplies.interactable);

            for (int i = 0; i < 5; i++) Press(shop, "Supplies/Less");
            // Each Less takes 200, a tenth of the 2000 cap: 1000, 800, 600, 400, 200, and the
            // fifth press stops at 20 instead of 0, after which Less is disabled.
            Assert.Equal("20", Shown(shop, "Supplies/Amount"));
            Assert.False(shop.butDescreaseSupplies.interactable);
            Press(shop, "Supplies/More");
            Assert.Equal("220", Shown(shop, "Supplies/Amount"));

            Press(shop, "Supplies/BuySupplies");
            // Buying 220 gives 1220/2000 and costs 220 cash, 30,000 - 220 = 29,780.
            Assert.Equal("1220/2000", Shown(shop, "Supplies/Stock"));
            Assert.Equal("29,780", Shown("Header/Cash"));
            for (int i = 0; i < 3; i++) Press(shop, "Supplies/More");
            // With 780 free, three More presses go 420, 620, then stop at 780 instead of 820.
            Assert.Equal("780", Shown(shop, "Supplies/Amount"));
            Assert.False(shop.butIncreaseSupplies.interactable);
        }

        [Fact]
        public void ItemAndTicketPricesWaitForConfirmAndZeroShowsFree()
        {
            ParkWithRideAndShop(30000);
            Click("ShopsTab");
            UIParkUpgrade shop = Panel("Lemonade Stand");
            Assert.Equal("$2", Shown(shop, "Unit/Price"));
            Assert.Null(Shown(shop, "Unit/PriceConfirm/Text"));
            // A changed price shows at once but stays pending, with Confirm shown, until confirmed
            // or cancelled.
            Press(shop, "Unit/PriceUp");
            Assert.Equal("$3", Shown(shop, "Unit/Price"));
            Assert.NotNull(Shown(shop, "Unit/PriceConfirm/Text"));
            Press(shop, "Unit/PriceCancel");
            Assert.Equal("$2", Shown(shop, "Unit/Price"));
            Assert.Null(Shown(shop, "Unit/PriceCancel/Text"));
            Press(shop, "Unit/PriceDown");
            Press(shop, "Unit/PriceDown");
            Press(shop, "Unit/PriceDown");
            // From $2, three Down presses go $1, then 0, which shows as FREE and goes no lower.
            Assert.Equal("FREE", Shown(shop, "Unit/Price"));
            Press(shop, "Unit/PriceConfirm");
            Assert.Null(Shown(shop, "Unit/PriceConfirm/Text"));

            Assert.Equal("$5", Shown("Business/Ticket"));
            Click("TicketUp");
            Assert.Equal("$6", Shown("Business/Ticket"));
            Click("CancelTicket");
            Assert.Equal("$5", Shown("Business/Ticket"));
            Assert.Null(Shown("CancelTicket/Text"));
            // The ticket works the same way: five Down presses take $5 to 0, shown as FREE.
            for (int i = 0; i < 5; i++) Click("TicketDown");
            Assert.Equal("FREE", Shown("Business/Ticket"));
            Click("ConfirmTicket");
            Assert.Null(Shown("ConfirmTicket/Text"));

            // After Reload, both confirmed FREE prices are still there, so confirming saved them.
            Reload();
            Click("ShopsTab");
            Assert.Equal("FREE", Shown(Panel("Lemonade Stand"), "Unit/Price"));
            Assert.Equal("FREE", Shown("Business/Ticket"));
        }

        [Fact]
        public void MarketingMovesPopularityByItsShareOfTheGapTo100()
        {
            ParkWithRideAndShop(100000, "{\"popularity\":60}");
            Assert.Equal("60.00%", Shown("Stats/Popularity"));
            Click("Marketing");
            Assert.Equal("50,000", Shown("tv/Campaign/Price"));
            Click("tv/Campaign");
            // The tv campaign adds a tenth of the gap: 60 + 0.1 * (100 - 60) = 64.
            Assert.Equal("64.00%", Shown("Stats/Popularity"));
            Click("newspaper/Campaign");
            // The newspaper adds a hundredth of the new gap, 64 + 0.01 * 36 = 64.36, and costs
            // 5,000, since 100,000 - 50,000 - 5,000 = 45,000.
            Assert.Equal("64.36%", Shown("Stats/Popularity"));
            Assert.Equal("45,000", Shown("Header/Cash"));
        }

        [Fact]
        public void ADayShowsVisitorsSalesAndReviewsAndClaimingPaysItsTotal()
        {
            ParkWithRideAndShop(1000);
            Click("NextDay");
            // While the day runs, the total shows as "?" and there is no claim button.
            Assert.Equal("?", Shown("Day/Total"));
            Assert.Null(Shown("ClaimDay/Text"));
            EndDay();
            // The screen formats numbers with thousands separators, so parsing allows them.
            int visitors = int.Parse(Shown("Day/Visitors"), System.Globalization.NumberStyles.AllowThousands);
            int total = int.Parse(Shown("Day/Total"), System.Globalization.NumberStyles.AllowThousands);
            // At the default $5 ticket, ticket income is five times the visitors, and the total is
            // the sum of tickets, rides and shops.
            Assert.Equal(5 * visitors, int.Parse(Shown("Day/Tickets"), System.Globalization.NumberStyles.AllowThousands));
            Assert.Equal(total, new[] { "Tickets", "Rides", "Shops" }.Sum(s => int.Parse(Shown("Day/" + s), System.Globalization.NumberStyles.AllowThousands)));
            // The label's count is visitors / 100, never below 3.
            Assert.Equal("Today (" + Math.Max(3, visitors / 100) + ")", Shown("Day/TodayLabel"));
            string rating = Shown("Day/TodayRating");

            Click("ClaimDay");
            Assert.True(Engine.RunUntil(() => Shown("Day/Visitors") == null, 2));
            // Claiming adds the total to the 1000 cash and moves the day's figures into
            // yesterday's stats.
            Assert.Equal((1000 + total).ToString("n0"), Shown("Header/Cash"));
            Assert.Equal(visitors.ToString("n0"), Shown("Stats/VisitorsYesterday"));
            Assert.Equal("$" + total.ToString("n0"), Shown("Stats/IncomeYesterday"));
            Assert.NotEqual("?", rating);
            Assert.Equal(rating, Shown("Stats/Rating"));
            Assert.Contains("\"visitors\":" + visitors, PlayerPrefs.GetString("ParkHistory"));
            // Tomorrow's weather is the first Range(0, 5) draw from seed 3, day number plus one
            // for the next day; the screen puts spaces into the enum name, so they are removed
            // before comparing.
            UnityEngine.Random.InitState(3);
            Assert.Equal(((WeatherType)UnityEngine.Random.Range(0, 5)).ToString(), Shown("Stats/Tomorrow").Replace(" ", ""));
        }

        [Fact]
        public void VisitorsFollowPopularityRatingTicketPriceAndWeather()
        {
            // The day's weather and luck come from the day number: this picks a day of heavy rain.
            int day = 1;
            // The loop has no bound and ends only at a seed whose first draw is HeavyRain;
            // Range(0, 5) on ints never returns 5.
            while (true)
            {
                UnityEngine.Random.InitState(day + 1);
                if ((WeatherType)UnityEngine.Random.Range(0, 5) == WeatherType.HeavyRain) break;
                day++;
            }
            // Luck is the next draw from the same seeded sequence, so it matches the value the
            // game draws for that day.
            float luck = UnityEngine.Random.Range(0.9f, 1.1f);
            ParkWithRideAndShop(1000, "{\"popularity\":40,\"ratingAverage\":4,\"ratingCount\":10,\"ticketPrice\":3}",
                "{\"timers\":{\"_dayTimer\":{\"startTimestamp\":0,\"endTimestamp\":0,\"userVal\":" + (day - 1) + "}}}");
            Click("NextDay");
            EndDay();

            // One ride and one shop make an expected ticket of 1: the price takes 3 / ((2.5 + 1) * 3) off.
            float ticket = (1 - 3f / 10.5f) * 1.5f;
            // The expected count rounds to the nearest whole visitor by adding 0.5 before the
            // cast.
            int expected = (int)(41f * (60 + 4 * 8) * luck * ticket * 0.4f + 0.5f);
            Assert.Equal(expected.ToString("n0"), Shown("Day/Visitors"));
            Assert.Equal("Heavy Rain", Shown("Day/Weather"));
        }

        [Fact]
        public void ShopSalesAreCappedByTheirSupplies()
        {
            ParkWithRideAndShop(1000, "{\"popularity\":90,\"upgradeSupplies\":{\"lemonade_shop\":3}}");
            Click("NextDay");
            EndDay();
            // Sales stop at the 3 units in stock: 3 x $2 = 6, after which the stand shows 0/2000.
            Assert.Equal("6", Shown("Day/Shops"));
            Click("ClaimDay");
            Click("ShopsTab");
            UIParkUpgrade shop = Panel("Lemonade Stand");
            Assert.Equal("0/2000", Shown(shop, "Supplies/Stock"));
            Assert.Equal("Yesterday (3 x $2) = $6", Shown(shop, "Unit/Yesterday"));
        }

        [Fact]
        public void HurryingADayCostsTwoCrowns()
        {
            ParkWithRideAndShop(1000);
            Click("NextDay");
            Click("HurryDay");
            // Hurrying takes 60 - 2 = 58 crowns, ends the day at once and hides the hurry button.
            Assert.Equal("58", Shown("Header/Crowns"));
            Assert.NotNull(Shown("ClaimDay/Text"));
            Assert.Null(Shown("HurryDay/Text"));

            Click("ClaimDay");
            // With 1 crown the hurry is refused with the currency shop's message, and the day
            // keeps running.
            SetBalance("DI", 1);
            Reload();
            Click("NextDay");
            Click("HurryDay");
            Assert.Equal("INSUFFICIENT CROWNS!", Shown("CurrencyShop/OutOfFunds"));
            Assert.Equal("?", Shown("Day/Total"));
        }

        [Fact]
        public void TutorialWalksThroughTheFirstDayBlockingOtherButtonsAndEndsOnDayTwo()
        {
            // With the done flag left unset, the park opens on the tutorial's first step.
            MyParkManager pm = OpenPark(true);
            Assert.Equal("Welcome to your park! Buy the Airplane ride.", Shown("Tutorial/Text"));
            // The arrow marker sits on the airplane, the one item the step wants bought.
            Assert.Equal(">>", Shown(Panel("Airplane"), "@@airplane@@"));
            Click("ShopsTab");
            Press(Panel("Carousel"), "Purchase/Buy");
            // During this step the shops tab doesn't open, and another ride's buy button does
            // nothing, not even opening the currency shop.
            Assert.False(pm.IsShopTabActive());
            Assert.Null(Shown("CurrencyShop/OutOfFunds"));

            Press(Panel("Airplane"), "Purchase/Buy");
            Assert.StartsWith("Your ride is being built", Shown("Tutorial/Text"));
            UnbiasedTime.HostSkip(TimeSpan.FromHours(6));
            Engine.Step();
            Assert.Equal("Visitors get thirsty. Open the shops.", Shown("Tutorial/Text"));
            Assert.Equal(">>", Shown("@@ShopsTab@@"));
            Click("ShopsTab");
            Assert.Equal("Buy a Lemonade Stand.", Shown("Tutorial/Text"));
            Press(Panel("Lemonade Stand"), "Purchase/Buy");
            // The second press hurries the stand's build, which moves the tutorial to marketing.
            Press(Panel("Lemonade Stand"), "Purchase/Buy");
            Assert.Equal("Nobody knows your park yet. Open Marketing.", Shown("Tutorial/Text"));
            Click("Marketing");
            Click("tv/Campaign");
            // The tv campaign here costs far more than the cash left, yet the currency shop does
            // not open.
            Assert.Null(Shown("CurrencyShop/OutOfFunds"));
            Click("newspaper/Campaign");
            Assert.Equal("Your park is ready. Open it for the day!", Shown("Tutorial/Text"));
            Click("NextDay");
            Assert.StartsWith("Visitors are coming.", Shown("Tutorial/Text"));
            Click("HurryDay");
            Assert.Equal("The day is over. Claim your earnings.", Shown("Tutorial/Text"));
            Click("ClaimDay");
            // Claiming the day leads, a few frames later, to the supplies step.
            Assert.True(Engine.RunUntil(() => Shown("Tutorial/Text") == "Your stand runs low. Buy supplies.", 2));
            Press(Panel("Lemonade Stand"), "Supplies/BuySupplies");
            Assert.Equal("Good job! You are ready to run your park.", Shown("Tutorial/Text"));
            // Buying supplies ends the tutorial and sets the done flag.
            Assert.Equal(1, PlayerPrefs.GetInt("TutorialDone"));

            Click("NextDay");
            Assert.Null(Shown("Tutorial/Text"));
        }
    }
}
