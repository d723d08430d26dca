// Scenes of the theme park (jobs 10-15): mythemepark (lists of rides and shops, marketing, ticket price, stats,
// the day simulator, the tutorial and the currency shop) and the menu's unlock-all panel.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// MyThemePark builds the park scene, and UnlockAll extends the menu. Each tutorial step is
    /// tied by name: its first column names a button built here, and its third column names an
    /// arrow that Arrow creates.
    /// </summary>
    static class ParkScenes
    {
        // The tutorial's steps in TutorialManager's order: the button it lets through (and its item), the
        // highlight it shows and its text.
        static readonly string[,] Steps =
        {
            { "Buy", "airplane", "@@airplane@@", "Welcome to your park! Buy the Airplane ride." },
            { "Buy", "airplane", "@@airplane@@", "Your ride is being built. Wait for it, or hurry it with crowns." },
            { "ShopsTab", "", "@@ShopsTab@@", "Visitors get thirsty. Open the shops." },
            { "Buy", "lemonade_shop", "@@lemonade_shop@@", "Buy a Lemonade Stand." },
            { "Buy", "lemonade_shop", "@@lemonade_shop@@", "Your stand is being built. Wait for it, or hurry it with crowns." },
            { "Marketing", "", "@@Marketing@@", "Nobody knows your park yet. Open Marketing." },
            { "Campaign", "newspaper", "@@newspaper@@", "Start a newspaper campaign." },
            { "NextDay", "", "@@NextDay@@", "Your park is ready. Open it for the day!" },
            { "HurryDay", "", "@@HurryDay@@", "Visitors are coming. Wait for the day to end, or hurry it for 2 crowns." },
            { "ClaimDay", "", "@@ClaimDay@@", "The day is over. Claim your earnings." },
            { "BuySupplies", "lemonade_shop", "@@supply_lemonade_shop@@", "Your stand runs low. Buy supplies." },
        };

        /// <summary>
        /// The park scene is built in this order: header, tabs, lists, marketing, business, stats,
        /// then hidden panels and overlays, the tutorial and finally the item templates.
        /// </summary>
        [Scene("mythemepark")]
        static void MyThemePark()
        {
            Build.Camera();
            Transform canvas = Build.Canvas().transform;
            var park = Build.Add<MyParkManager>("MyPark");

            Transform header = Build.UI("Header", canvas).transform;
            // The Cash text binds to CASHID, and the Crowns text binds to DIAMONDSID.
            Build.Text("Cash", header).gameObject.AddComponent<UIBindCurrency>().currencyCode = MyParkManager.CASHID;
            Build.Text("Crowns", header).gameObject.AddComponent<UIBindCurrency>().currencyCode = MyParkManager.DIAMONDSID;
            Build.Text("UserId", header).gameObject.AddComponent<UIBindUserId>();
            // Both plus buttons open the currency shop: true for cash, false for crowns.
            UnityEventTools.AddBoolPersistentListener(Build.Button("GetCash", header, null, "+").onClick, park.ClickCurrencyShop, true);
            UnityEventTools.AddBoolPersistentListener(Build.Button("GetCrowns", header, null, "+").onClick, park.ClickCurrencyShop, false);
            Build.Button("Menu", header, park.ClickReturnMain, "MENU");

            Transform tabs = Build.UI("Tabs", canvas).transform;
            Build.Button("RidesTab", tabs, park.ClickRides, "RIDES");
            // Each tab's arrow is named for its Steps row; for example, the ShopsTab row
            // highlights "@@ShopsTab@@", the arrow made here under the Shops tab button.
            Arrow("@@ShopsTab@@", Build.Button("ShopsTab", tabs, park.ClickShops, "SHOPS").transform);
            Arrow("@@Marketing@@", Build.Button("Marketing", tabs, park.ClickMarketing, "MARKETING").transform);
            Arrow("@@NextDay@@", Build.Button("NextDay", tabs, park.ClickStartNextDay, "OPEN THE PARK").transform);

            // The casts rely on Build.UI giving its objects a RectTransform; a plain Transform
            // would throw InvalidCastException.
            park.rootRides = (RectTransform)Build.UI("Rides", canvas).transform;
            // Both list containers are named "List" and are told apart only by their parents.
            park.rootRidesListContainer = (RectTransform)Build.UI("List", park.rootRides).transform;
            park.rootShops = (RectTransform)Build.UI("Shops", canvas).transform;
            park.rootShopsListContainer = (RectTransform)Build.UI("List", park.rootShops).transform;

            park.rootMarketing = (RectTransform)Build.UI("MarketingPanel", canvas).transform;
            // Each campaign entry gets an Ads purchase button whose item id is the campaign name.
            // Only newspaper gets an arrow, matching the Steps row { "Campaign", "newspaper",
            // "@@newspaper@@" }.
            foreach (string campaign in new[] { "newspaper", "social", "tv" })
            {
                Transform entry = Build.UI(campaign, park.rootMarketing).transform;
                PurchaseButton("Campaign", entry, UIPurchaseButton.PurchaseType.Ads)._itemId = campaign;
                if (campaign == "newspaper") Arrow("@@newspaper@@", entry);
            }
            Build.Button("CloseMarketing", park.rootMarketing, park.ClickCloseMarketing, "CLOSE");

            // The ticket price has minus and plus buttons; the confirm and cancel buttons are
            // grouped under TicketChange.
            var business = Build.UI("Business", canvas).AddComponent<UIBusiness>();
            business.txtTicket = Build.Text("Ticket", business.transform);
            Build.Button("TicketDown", business.transform, business.ClickDecreasePrice, "-");
            Build.Button("TicketUp", business.transform, business.ClickIncreasePrice, "+");
            business.rootConfirmTickets = Build.UI("TicketChange", business.transform);
            Build.Button("ConfirmTicket", business.rootConfirmTickets.transform, business.ClickConfirmPrice, "CONFIRM");
            Build.Button("CancelTicket", business.rootConfirmTickets.transform, business.ClickCancelPrice, "CANCEL");

            var stats = Build.UI("Stats", canvas).AddComponent<UIStats>();
            stats.txtWeatherType = Build.Text("Tomorrow", stats.transform);
            stats.imgWeatherType = Build.Image("TomorrowIcon", stats.transform);
            stats.txtVisitorsYesterday = Build.Text("VisitorsYesterday", stats.transform);
            stats.txtIncomeYesterday = Build.Text("IncomeYesterday", stats.transform);
            stats.imgWeaterYesterday = Build.Image("WeatherYesterday", stats.transform);
            stats.txtPopularity = Build.Text("Popularity", stats.transform);
            stats.imgFillPopularity = Build.Image("PopularityBar", stats.transform);
            // Promote calls the same ClickMarketing as the Marketing tab.
            stats.butPromote = Build.Button("Promote", stats.transform, park.ClickMarketing, "PROMOTE");
            stats.txtRatings = Build.Text("Rating", stats.transform);
            stats.imgFillRatings = Build.Image("RatingBar", stats.transform);

            // The day panel from Simulator starts hidden.
            park.rootSimulator = Simulator(canvas);

            // The currency shop starts hidden and offers four packs, each named by its store id.
            park.rootCurrencyShop = (RectTransform)Build.UI("CurrencyShop", canvas, false).transform;
            park.txtCurrencyShopOutOfFunds = Build.Text("OutOfFunds", park.rootCurrencyShop);
            Pack(park.rootCurrencyShop, "cash_pack_small", "50,000 CASH");
            Pack(park.rootCurrencyShop, "cash_pack_large", "300,000 CASH");
            Pack(park.rootCurrencyShop, "crowns_pack_small", "100 CROWNS");
            Pack(park.rootCurrencyShop, "crowns_pack_large", "600 CROWNS");
            Build.Button("CloseShop", park.rootCurrencyShop, park.ClickCloseCurrencyShop, "CLOSE");

            // The Busy, Loading and Error overlays all start hidden.
            park.rootBusy = (RectTransform)Build.Text("Busy", canvas, "SAVING...", false).transform;
            park.rootLoading = (RectTransform)Build.Text("Loading", canvas, "LOADING YOUR PARK...", false).transform;
            // rootError is the UIMyParkError component itself; its retry and main-menu buttons
            // call that component.
            park.rootError = Build.UI("Error", canvas, false).AddComponent<UIMyParkError>();
            park.rootError.txtErrorCode = Build.Text("ErrorCode", park.rootError.transform);
            Build.Button("Retry", park.rootError.transform, park.rootError.ClickRetry, "RETRY");
            Build.Button("MainMenu", park.rootError.transform, park.rootError.ClickMainMenu, "MAIN MENU");

            var tutorial = Build.Add<TutorialManager>("Tutorial");
            tutorial.rootTutorial = (RectTransform)Build.UI("Tutorial", canvas).transform;
            tutorial.txtTutorial = Build.Text("Text", tutorial.rootTutorial);
            // GetLength(0) counts the rows of Steps, which is 11, and the three arrays get one
            // entry per row.
            int steps = Steps.GetLength(0);
            tutorial.stepData = new TutorialStepData[steps];
            tutorial.objectNames = new string[steps];
            tutorial.texts = new string[steps];
            for (int i = 0; i < steps; i++)
            {
                // Row i fills index i of all three arrays, so row 0 gives the button "Buy", the id
                // "airplane", the object "@@airplane@@" and the welcome text; rows with no item,
                // such as ShopsTab, get the id "".
                tutorial.stepData[i] = new TutorialStepData { buttonName = Steps[i, 0], id = Steps[i, 1] };
                tutorial.objectNames[i] = Steps[i, 2];
                tutorial.texts[i] = Steps[i, 3];
            }

            // The templates sit under a Prefabs group on the canvas; the divider starts hidden and
            // reads "FOR SALE".
            Transform prefabs = Build.UI("Prefabs", canvas).transform;
            park.prefabUpgradeUI = Upgrade(prefabs);
            park.prefabDividerUI = Build.UI("Divider", prefabs, false);
            Build.Text("Text", park.prefabDividerUI.transform, "FOR SALE");
        }

        /// <summary>The item panel the park clones for each ride and shop.</summary>
        static UIParkUpgrade Upgrade(Transform parent)
        {
            // The template starts inactive. It holds sections for level, supplies, unit price and
            // purchase, then a preview area, a take-ride button and an arrow.
            GameObject go = Build.UI("Upgrade", parent, false);
            Transform t = go.transform;
            var up = go.AddComponent<UIParkUpgrade>();
            up.txtTitle = Build.Text("Title", t);
            up.imgIcon = Build.Image("Icon", t);

            up.rootLevel = Build.UI("Level", t);
            Transform level = up.rootLevel.transform;
            up.txtLevel = Build.Text("LevelText", level);
            up.txtLevelExtra = Build.Text("LevelExtra", level);
            up.txtQuality = Build.Text("Quality", level);
            up.rootQualityBar = Build.UI("QualityBar", level);
            up.imgFillQuality = Build.Image("Fill", up.rootQualityBar.transform);
            // Level-up, supply and park purchases each use their own purchase type through
            // PurchaseButton.
            up.butUpgrade = PurchaseButton("LevelUp", level, UIPurchaseButton.PurchaseType.LevelUp);

            up.rootSupplies = Build.UI("Supplies", t);
            Transform supplies = up.rootSupplies.transform;
            up.txtSupplyStatus = Build.Text("Stock", supplies);
            up.imgFillSupply = Build.Image("StockBar", supplies);
            up.txtSupplyIncrease = Build.Text("Amount", supplies);
            up.txtSupplyPricePerItem = Build.Text("UnitCost", supplies);
            up.butDescreaseSupplies = Build.Button("Less", supplies, up.ClickDecreaseSupply, "-");
            up.butIncreaseSupplies = Build.Button("More", supplies, up.ClickIncreaseSupply, "+");
            // The button name "BuySupplies" is the one the last Steps row lets through.
            up.butBuySupplies = PurchaseButton("BuySupplies", supplies, UIPurchaseButton.PurchaseType.Supplies);
            // Unlike the tab arrows, the supply arrow and the panel's main arrow are plain ">>"
            // texts with no UITutorialArrow.
            up.tutorialArrowSupply = Build.Text("SupplyArrow", supplies, ">>").gameObject;

            up.rootUnit = Build.UI("Unit", t);
            Transform unit = up.rootUnit.transform;
            up.txtUnitPriceName = Build.Text("PriceName", unit);
            up.txtUnitPrice = Build.Text("Price", unit);
            up.butLowerUnitPrice = Build.Button("PriceDown", unit, up.ClickDecreasePrice, "-");
            up.butIncreaseUnitPrice = Build.Button("PriceUp", unit, up.ClickIncreasePrice, "+");
            up.butConfirmUnitPrice = Build.Button("PriceConfirm", unit, up.ClickConfirmItemPrice, "CONFIRM");
            up.butCancelUnitPrice = Build.Button("PriceCancel", unit, up.ClickCancelItemPrice, "CANCEL");
            up.txtYesterday = Build.Text("Yesterday", unit);

            up.rootPurchase = Build.UI("Purchase", t);
            Transform purchase = up.rootPurchase.transform;
            up.txtDescription = Build.Text("Description", purchase);
            up.txtUnderConstruction = Build.Text("UnderConstruction", purchase, "UNDER CONSTRUCTION");
            up.txtBuildTimer = Build.Text("BuildTimer", purchase);
            // The name "Buy" is the one the airplane and lemonade rows of Steps let through.
            up.butPurchase = PurchaseButton("Buy", purchase, UIPurchaseButton.PurchaseType.ParkUprade);
            // The purchase button shows its timer in the same BuildTimer text that the panel
            // holds.
            up.butPurchase.txtTimer = up.txtBuildTimer;

            // The preview area itself starts a preview; its play button comes back once a preview is closed.
            Button preview = Build.Button("Preview", t, null, "PREVIEW");
            up.rootPreview = preview.gameObject.AddComponent<UIPreviewRide>();
            Build.OnClick(preview, up.rootPreview.ClickPreview);
            up.rootPreview.butPreview = Build.Button("PlayPreview", preview.transform, up.rootPreview.ClickPreview, "PREVIEW");
            up.rootPreview.rootRendering = Build.UI("Rendering", preview.transform);
            up.rootPreview.imgRenderer = Build.UI("View", up.rootPreview.rootRendering.transform).AddComponent<RawImage>();
            // The view renders into a 512 by 256 RenderTexture with a 16-bit depth buffer.
            up.rootPreview.imgRenderer.texture = new RenderTexture(512, 256, 16);
            Build.Button("ClosePreview", up.rootPreview.rootRendering.transform, up.rootPreview.ClickClose, "CLOSE");
            up.rootPreview.txtLoading = Build.Text("Loading", preview.transform, "LOADING PREVIEW...");

            up.rootTakeRide = Build.Button("TakeRide", t, up.ClickTakeRide, "TAKE RIDE").gameObject;
            up.tutorialArrow = Build.Text("Arrow", t, ">>").gameObject;
            return up;
        }

        /// <summary>
        /// Builds a button with its label, price and both currency icons, then adds the purchase
        /// component and hooks its click; the component must be added first so the click has a
        /// target.
        /// </summary>
        static UIPurchaseButton PurchaseButton(string name, Transform parent, UIPurchaseButton.PurchaseType type)
        {
            Button b = Build.Button(name, parent);
            var p = b.gameObject.AddComponent<UIPurchaseButton>();
            p.purchaseType = type;
            p.txtLabel = Build.Text("Label", b.transform);
            p.txtPrice = Build.Text("Price", b.transform);
            p.imgCurrencySoft = Build.Image("CashIcon", b.transform);
            p.imgCurrencyHard = Build.Image("CrownIcon", b.transform);
            Build.OnClick(b, p.ClickButton);
            return p;
        }

        /// <summary>A tutorial highlight that registers itself and hides until its step.</summary>
        static void Arrow(string name, Transform parent)
        {
            // The arrow is a ">>" text with both flags switched on, and its object name is the one
            // that Steps' third column refers to.
            var arrow = Build.Text(name, parent, ">>").gameObject.AddComponent<UITutorialArrow>();
            arrow.autoRegisterHighlight = true;
            arrow.autoDisable = true;
        }

        static UISimulator Simulator(Transform canvas)
        {
            // The day panel starts hidden; its ClaimDay and HurryDay buttons match the Steps rows
            // of those names, and each gets its arrow as a child.
            var sim = Build.UI("Day", canvas, false).AddComponent<UISimulator>();
            Transform t = sim.transform;
            sim.txtDayTimer = Build.Text("DayTimer", t);
            sim.txtVisitors = Build.Text("Visitors", t);
            sim.txtWeather = Build.Text("Weather", t);
            sim.imgWeather = Build.Image("WeatherIcon", t);
            sim.txtSalesTickets = Build.Text("Tickets", t);
            sim.txtSalesRides = Build.Text("Rides", t);
            sim.txtSalesShops = Build.Text("Shops", t);
            sim.txtSalesTotal = Build.Text("Total", t);
            sim.butSalesRidesMore = Build.Button("RidesMore", t);
            sim.butSalesShopsMore = Build.Button("ShopsMore", t);
            sim.txtTodayRatingLabel = Build.Text("TodayLabel", t);
            sim.txtTodayRatingNum = Build.Text("TodayRating", t);
            sim.imgFillTodayRating = Build.Image("TodayBar", t);
            // Only the average label has fixed text ("Overall"); the other labels and numbers are
            // filled in by the simulator.
            sim.txtAvgRatingLabel = Build.Text("AverageLabel", t, "Overall");
            sim.txtAvgRatingNum = Build.Text("AverageRating", t);
            sim.imgFillAvgRating = Build.Image("AverageBar", t);
            sim.rootNegativeReview = (RectTransform)Build.UI("NegativeReview", t).transform;
            sim.txtNegativeReview = Build.Text("Text", sim.rootNegativeReview);
            sim.imgFillNegativeRating = Build.Image("Bar", sim.rootNegativeReview);
            sim.rootPositiveReview = (RectTransform)Build.UI("PositiveReview", t).transform;
            sim.txtPositiveReview = Build.Text("Text", sim.rootPositiveReview);
            sim.imgFillPositiveRating = Build.Image("Bar", sim.rootPositiveReview);
            sim.butContinue = Build.Button("ClaimDay", t, sim.ClickContinue, "CLAIM");
            Arrow("@@ClaimDay@@", sim.butContinue.transform);
            sim.butHurry = Build.Button("HurryDay", t, sim.ClickHurry, "HURRY (2 CROWNS)");
            Arrow("@@HurryDay@@", sim.butHurry.transform);
            // The saving line starts hidden.
            sim.rootSaving = Build.Text("Saving", t, "SAVING...", false).gameObject;
            return sim;
        }

        /// <summary>A real-money pack of the currency shop, named by its store id.</summary>
        static void Pack(Transform shop, string iapId, string label)
        {
            // The object name and iapId are the same store id; the processing overlay starts
            // hidden.
            var pack = Build.UI(iapId, shop).AddComponent<UICurrencyPack>();
            pack.iapId = iapId;
            pack.txtPackLabel = Build.Text("Label", pack.transform, label);
            pack.txtPrice = Build.Text("Price", pack.transform);
            Build.Button("BuyPack", pack.transform, pack.ClickBuy, "BUY");
            pack.processingOverlay = Build.Text("Processing", pack.transform, "PROCESSING...", false).gameObject;
        }

        /// <summary>The menu's unlock-all panel, and the cloud manager it prices and buys through.</summary>
        [SceneExtension("menu")]
        static void UnlockAll(Transform canvas)
        {
            // The cloud manager keeps itself across scenes; a scene adds one only when none is kept yet.
            if (Object.FindObjectOfType<CloudManager>() == null)
            {
                // A scene-made cloud manager does not initialize itself, and its default virtual
                // currency is the cash id.
                var cm = Build.Add<CloudManager>("CloudManager");
                cm.autoInitialize = false;
                cm.defaultVirtualCurrency = MyParkManager.CASHID;
            }
            // The panel starts hidden; the UnlockAll button built last opens it with
            // SetActive(true), and ClickClose is its way out.
            var unlock = Build.UI("UnlockAllPanel", canvas, false).AddComponent<UIUnlockAll>();
            Build.Text("Title", unlock.transform, "UNLOCK EVERY RIDE");
            unlock.txtPrice = Build.Text("Price", unlock.transform);
            unlock.butBuy = Build.Button("BuyUnlockAll", unlock.transform, unlock.ClickBuy, "BUY");
            // Unlike the panel, the Purchasing line is created active.
            unlock.rootPurchasing = Build.Text("Purchasing", unlock.transform, "PURCHASING...").gameObject;
            Build.Button("PlayPark", unlock.transform, unlock.ClickPlay, "PLAY MY THEME PARK");
            Build.Button("CloseUnlockAll", unlock.transform, unlock.ClickClose, "CLOSE");
            UnityEventTools.AddBoolPersistentListener(Build.Button("UnlockAll", canvas, null, "UNLOCK ALL RIDES").onClick, unlock.gameObject.SetActive, true);
        }
    }
}
