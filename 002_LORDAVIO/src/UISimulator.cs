/*
 * Runs one simulated park day as a timed results panel. StartCountdown or TryShowCountdown sets up
 * the day timer and calls OnResumeDay, which seeds the random generator from the day number, picks
 * the weather and works out the whole day's visitors, ride sales and shop sales up front. While
 * the timer runs, each frame's UpdateUI shows those totals scaled by the elapsed fraction of the
 * day. When the timer completes, or Hurry is paid for, OnDayCompleted generates reviews and shows
 * Continue. ClickContinue then consumes shop supplies, saves the day's history and cloud data, and
 * credits the day's total.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UISimulator : MonoBehaviour
{
    // -----------------------------------------------------------------------
    public Text txtDayTimer;
	public Text txtVisitors;
    public Text txtWeather;
    public Image imgWeather;
    public Sprite spriteSunny;
    public Sprite spriteCloudy;
    public Sprite spriteOvercast;
    public Sprite spriteShowers;
    public Sprite spriteRain;

    // sales
    public Text txtSalesTickets;
    public Text txtSalesRides;
    public Text txtSalesShops;
    public Text txtSalesTotal;
    public Button butSalesRidesMore;
    public Button butSalesShopsMore;

    // Ratings
    public Text txtTodayRatingLabel;
    public Text txtTodayRatingNum;
    public Image imgFillTodayRating;
    public Text txtAvgRatingLabel;
    public Text txtAvgRatingNum;
    public Image imgFillAvgRating;

    // reviews
    public RectTransform rootNegativeReview;
    public Text txtNegativeReview;
    public Image imgFillNegativeRating;

    public RectTransform rootPositiveReview;
    public Text txtPositiveReview;
    public Image imgFillPositiveRating;

    // buttons
    public Button butContinue;
    public Button butHurry;

    public GameObject rootSaving;

    // time system
    public const int DAYTIMER = 240;
    public const int DAYTIMER_VIRTUAL = 12 * 60 * 60;
    /// <summary>
    /// Day timer shared with the park manager under the key "_dayTimer"; its user value holds the
    /// day number. It is null until StartCountdown or TryShowCountdown runs, and UpdateUI and
    /// UpdateCalc do nothing while it is null.
    /// </summary>
    private SecureTimer _timer;
    private MyParkManager _pm;
    /// <summary>
    /// Current day number, also used to seed the random generator, so each day's weather and
    /// results come from a fixed seed.
    /// </summary>
    private long _dayCount = 1;

    private WeatherType _weather;

    // results
    private int _visitors = 0;
    /// <summary>
    /// Per-item results of the last CalcDayResults, keyed by upgrade id: units sold and the unit
    /// price used. The calc methods replace these with new instances each day rather than clearing
    /// them.
    /// </summary>
    private Dictionary<string, int> shopCount = new Dictionary<string, int>();
    private Dictionary<string, int> rideCount = new Dictionary<string, int>();
    private Dictionary<string, int> shopPrice = new Dictionary<string, int>();
    private Dictionary<string, int> ridePrice = new Dictionary<string, int>();
    private int _totalTickets = 0;
    private int _totalRides = 0;
    private int _totalShops = 0;
    /// <summary>
    /// Sum of ticket, ride and shop income for the day; ClickContinue credits this amount.
    /// </summary>
    private int _totalToClaim = 10;

    /// <summary>
    /// Parallel lists: the review text at index i belongs to the rating at index i. OnResumeDay
    /// replaces both with empty lists.
    /// </summary>
    private List<int> ratings = new List<int>();
    private List<string> reviews = new List<string>();
    private float averageRating = 0;

    // review generator
    private float _r_scorePrice = 0;
    private float _r_scoreComfort = 0;
    private float _r_scoreShopQuality = 0;
    private float _r_scoreShopPrice = 0;
    /// <summary>
    /// Set once a ride with its own price is found while the entrance ticket also costs money;
    /// review type 8 reads it.
    /// </summary>
    private bool _r_doublePricing = false;
    /// <summary>
    /// Guards RenderReviews: setting it true starts the coroutine once, and setting it false makes
    /// the coroutine's loop exit.
    /// </summary>
    private bool _renderingReviews = false;

    void Start()
    {
    }

    void Update()
    {
        UpdateCalc();
        UpdateUI();
    }

    private void UpdateCalc()
    {
        // Checking rootSaving keeps the day from completing a second time while a Hurry or
        // Continue request is in flight.
        if (_timer != null && _timer.IsCompleted() && !rootSaving.activeSelf)
        {
            OnDayCompleted();
        }
    }

    /// <summary>
    /// Fraction of the day that has passed, from 0 to 1, computed as elapsed seconds over DAYTIMER.
    /// For example, 60 seconds remaining gives (240 - 60) / 240 = 0.75. When the timer is not
    /// running, the full result is shown with a value of 1.
    /// </summary>
    private float GetLinearMultiplier()
    {
        if (!_timer.IsRunning())
        {
            return 1.0f;
        }

        double remDate = _timer.GetRemainingTime().TotalSeconds;
        float total = DAYTIMER;

        float elapsedTime = (float) (total - remDate);
        float perTime = 1.0f / total;
        float perCalc = elapsedTime * perTime;
        return perCalc;
    }

    // calculating numbers and things
    private int CalcCurrentVisitorsInt()
    {
        // Visitors revealed so far. For example, 168 day visitors at multiplier 0.75 shows 126;
        // the cast truncates.
        return (int) (GetLinearMultiplier() * (float) _visitors);
    }

    private string CalcCurrentVisitors()
    {
        return ParkUtil.FormatNumber(CalcCurrentVisitorsInt());
    }

    private string CalcCurrentTickets()
    {
        return ParkUtil.FormatNumber(CalcCurrentVisitorsInt() * _pm.GetTicketPrice());
    }

    private string CalcCurrentRides()
    {
        // Rides and shops reuse the revealed share of visitors rather than the time fraction, so
        // all the counters move together.
        float mult = (float) CalcCurrentVisitorsInt() / (float) _visitors;
        return ParkUtil.FormatNumber((int)(mult * _totalRides));
    }

    private string CalcCurrentShops()
    {
        float mult = (float) CalcCurrentVisitorsInt() / (float) _visitors;
        return ParkUtil.FormatNumber((int)(mult * _totalShops));
    }

    private void UpdateUI()
    {
        if (_timer != null)
        {
            // Hurry is offered only while the day is still counting down and no save is pending.
            // The "more" buttons are kept hidden.
            butHurry.gameObject.SetActive(_timer.IsRunning() && !rootSaving.activeSelf);
            butSalesRidesMore.gameObject.SetActive(false);
            butSalesShopsMore.gameObject.SetActive(false);

            if (_timer.IsRunning())
            {
                txtDayTimer.text = _timer.GetRemainingTimeFormatted(3 * (60.0f + 0.0f));
            }
            else
            {
                txtDayTimer.text = "-";
            }

            txtVisitors.text = CalcCurrentVisitors();
            txtSalesTickets.text = CalcCurrentTickets();
            txtSalesRides.text = CalcCurrentRides();
            txtSalesShops.text = CalcCurrentShops();
            imgWeather.sprite = GetWeatherSprite(_weather);
            txtWeather.text = _pm.GetWeatherTypeTomorrowAsText();

            // The day's total stays hidden while the day runs and appears once the timer stops.
            if (_timer.IsRunning())
            {
                txtSalesTotal.text = "?";
            }
            else
            {
                txtSalesTotal.text = ParkUtil.FormatNumber(_totalToClaim);
            }

            // Overall rating
            txtAvgRatingNum.text = string.Format("{0:0.0}", _pm.GetRatingAverage());
            imgFillAvgRating.fillAmount = _pm.GetRatingAverageInPercentage();

            // Revies
            if (ratings.Count > 0)
            {
                txtTodayRatingNum.text = string.Format("{0:0.0}", averageRating);
                txtTodayRatingLabel.text = "Today (" + ratings.Count + ")";
                imgFillTodayRating.fillAmount = averageRating / 5f;

                // Starts the review coroutine only once per day; OnResumeDay and ClickContinue
                // reset the flag.
                if (!_renderingReviews)
                {
                    _renderingReviews = true;
                    StartCoroutine(RenderReviews());
                }
            }
            else
            {
                txtTodayRatingNum.text = "?";
                txtTodayRatingLabel.text = "Today";
                imgFillTodayRating.fillAmount = 0;
            }
        }
    }

    /// <summary>
    /// Fills the negative and positive review panels. A first pass shows the newest review of each
    /// kind. After that, the coroutine loops through all reviews every 1.5 seconds until
    /// _renderingReviews becomes false.
    /// </summary>
    private IEnumerator RenderReviews()
    {
        txtPositiveReview.text = "-";
        imgFillPositiveRating.fillAmount = 0;
        txtNegativeReview.text = "-";
        imgFillNegativeRating.fillAmount = 0;

        bool gotPos = false;
        bool gotNeg = false;
        // Walks from the newest review back and stops as soon as one negative and one positive
        // review have been found. A review missing from either side leaves that panel at "-".
        for (int i = ratings.Count - 1; i >= 0; i--)
        {
            int rating = ratings[i];
            string review = reviews[i];

            // Ratings of 1 and 2 go to the negative panel and 4 and 5 to the positive panel. A
            // rating of 3 goes to neither. The fill is rating / 5, so a rating of 2 fills 0.4.
            if (rating <= 2 && !gotNeg)
            {
                gotNeg = true;
                txtNegativeReview.text = review;
                imgFillNegativeRating.fillAmount = (float)rating / 5f;
            }
            else if (rating >= 4 && !gotPos)
            {
                gotPos = true;
                txtPositiveReview.text = review;
                imgFillPositiveRating.fillAmount = (float)rating / 5f;
            }

            if (gotPos && gotNeg)
            {
                break;
            }
        }

       
        // The panels stay hidden from OnResumeDay until the first pass has set their text.
        rootNegativeReview.gameObject.SetActive(true);
        rootPositiveReview.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();

        // Cycles through the reviews in order. A rating of 3 still takes a 1.5 second turn without
        // changing either panel.
        while (_renderingReviews)
        {
            for (int i = 0; i < ratings.Count; i++)
            {
                int rating = ratings[i];
                string review = reviews[i];

                if (rating <= 2)
                {
                    txtNegativeReview.text = review;
                    imgFillNegativeRating.fillAmount = (float)rating / 5f;
                }
                else if (rating >= 4)
                {
                    txtPositiveReview.text = review;
                    imgFillPositiveRating.fillAmount = (float)rating / 5f;
                }

                if (!_renderingReviews)
                {
                    break;
                }

                // Realtime wait, so the cycling speed does not depend on Time.timeScale.
                yield return new WaitForSecondsRealtime(1.5f);
            }
        }
    }

    /// <summary>
    /// Works out the whole day in advance from the park's current state. The order matters: the
    /// visitor count feeds ticket, ride and shop sales, and CalcVisitors sets _r_scorePrice before
    /// CalcRideCount blends into it.
    /// </summary>
    private void CalcDayResults()
    {
        _visitors = CalcVisitors();

        _totalTickets = _pm.GetTicketPrice() * _visitors;
        _totalRides = CalcRidesResults(_visitors);
        _totalShops = CalcShopsResults(_visitors);

        _totalToClaim = _totalTickets + _totalRides + _totalShops;
    }

    /// <summary>
    /// Visitors are popularity plus 1, times 60 plus 8 per rating star. The result is then scaled
    /// by random noise of ±10%, the ticket price multiplier and the weather.
    /// </summary>
    private int CalcVisitors()
    {
        // - for visitors the popularity and review average and then we are going to use a formula
        // earlier success and failure for reviews counted
        float reviewAvg = _pm.GetRatingAverage();
        // An average of 0 is treated as 3 stars, so the formula has a middle value to work with.
        if (reviewAvg == 0)
        {
            reviewAvg = 3;
        }
        // pop (1,0-  x.0)
        float popularity = (_pm.GetPopularity() + 1);
        // For example, popularity 1 and an average of 3 give 2 * (60 + 24) = 168 before the other
        // multipliers.
        float visitor = popularity * (60  + (reviewAvg * 8));

        visitor *= UnityEngine.Random.Range(0.9f, 1.1f);

        float ticketMult = GetTicketPriceMultiplier();
        visitor *= ticketMult;

        // Only the two rain types lower attendance, to 40% for HeavyRain and 60% for Showers;
        // other weather leaves the count as it is.
        if (_weather == WeatherType.HeavyRain)
        {
            visitor *= 0.4f;
        }
        else if (_weather == WeatherType.Showers)
        {
            visitor *= 0.6f;
        }

        // Adding 0.5 before the cast rounds a positive count to the nearest whole visitor.
        return (int)(visitor + 0.5f);
    }

    /// <summary>
    /// Scales attendance by how the ticket price compares with the size of the park, and also sets
    /// _r_scorePrice for the reviews. A free entrance gives the largest boost, 1.9, and the top
    /// price score of 5.
    /// </summary>
    private float GetTicketPriceMultiplier()
    {
        if (_pm.GetTicketPrice() <= 0)
        {
            _r_scorePrice = 5;
            return 1.90f;
        }

        // Shops count half, with integer division. For example, 4 rides and 3 shops give 5, so
        // mult is (2.5 + 5) * 3 = 22.5. A ticket price of 9 then gives (1 - 0.4) * 1.5 = 0.9 and a
        // price score of 2.7.
        int expectedPrice = _pm.myRides.Count + _pm.myShops.Count / 2;
        float multPrice = 2.5f + expectedPrice;
        float mult = multPrice * 3;
        float ticketMult = 1 - (_pm.GetTicketPrice() / mult);
        // The floor keeps very high prices from giving zero or negative attendance, so the
        // smallest multiplier after scaling is 0.015.
        if (ticketMult <= 0.01f)
        {
            ticketMult = 0.01f;
        }

        ticketMult *= 1.50f;
        _r_scorePrice = ticketMult * 3;
        return ticketMult;
    }

    /// <summary>
    /// Number of rides sold for one ride: a quarter of the visitors, plus a small share split
    /// across all rides, scaled by a price score from the ride's own price against its purchase
    /// price.
    /// </summary>
    private int CalcRideCount(string rideId, int visitors)
    {
        UpgradeInfo u = _pm.GetUpgradeById(rideId);

        float priceScore = 1.0f;
        // each visitors goes on the attraction  and and it depends on how many
        float attractionPerVisitor = (float)visitors * 0.25f;
        // decrease based on the amount of attractions
        attractionPerVisitor += 0.25f / _pm.myRides.Count;

        // A free entrance adds a small fixed bonus to the ride count.
        if (_pm.GetTicketPrice() == 0)
        {
            attractionPerVisitor += 0.05f;
        }

        // Ride prices charged on top of a paid entrance ticket set this flag.
        if (!_r_doublePricing && _pm.GetTicketPrice() > 0 && u.itemPrice > 0)
        {
            _r_doublePricing = true;
        }


        // With the purchase-price term at 0, paidForMeMult is 7.5, so an item price of 3 gives (1
        // - 0.4) * 1.5 = 0.9.
        float paidForMe = 2 + (float)(u.purchasePrice  /100000) + 0.5f;
        float paidForMeMult = paidForMe * 3;
        priceScore = 1 - (float)u.itemPrice / paidForMeMult;

        if (priceScore < 0) { priceScore = 0.0f; }

        priceScore *= 1.5f;

        if (u.itemPrice > 0)
        {
            // Each priced ride pulls _r_scorePrice toward its own priceScore * 3, with weight 1 /
            // (rides + 1). Free rides leave it unchanged.
            _r_scorePrice = ((_r_scorePrice * _pm.myRides.Count) + (priceScore * 3)) / (_pm.myRides.Count + 1);
        }

        priceScore += UnityEngine.Random.Range(0f, 0.10f);
        // The random bonus of 0 to 0.1 is added after the review score is taken, so only sales
        // vary by it. The cast truncates.
        return  (int)(attractionPerVisitor * priceScore);
    }

    /// <summary>
    /// Totals ride income as price times rides sold, skipping rides still being built. It also
    /// averages the level of the counted rides, halved, into the comfort score for the reviews.
    /// </summary>
    private int CalcRidesResults(int visitors)
    {
        // Fresh dictionaries mean the getters and ConsumeSupplies see only this day's items.
        // Dictionary.Add throws if an id appears twice in the list.
        rideCount = new Dictionary<string, int>();
        ridePrice = new  Dictionary<string, int>();

        int count = 0;
        float scoreComfort = 0;
        int c = 0;
        foreach (UpgradeInfo u in _pm.myRides)
        {
            if (!IsBuilding(u.id))
            {
                int cRides = CalcRideCount(u.id, visitors);
                rideCount.Add(u.id, cRides);
                ridePrice.Add(u.id, u.itemPrice);
                count += u.itemPrice * cRides;
                scoreComfort += (float)u.level;
                c++;
            }
        }

        // With no working rides, comfort is 0, which GenerateReviews later raises to 1.
        if (c > 0)
        {
            _r_scoreComfort = scoreComfort / (float)c;
            _r_scoreComfort *= 0.5f;
        }
        else
        {
            _r_scoreComfort = 0;
        }

        return count;
    }

    /// <summary>
    /// True only when the id is a known upgrade whose build timer is running. Null, empty or
    /// unknown ids count as not building.
    /// </summary>
    private bool IsBuilding(string _itemId)
    {
        UpgradeInfo item = null;
        if (!String.IsNullOrEmpty(_itemId) && _pm.allUpgrades.TryGetValue(_itemId, out item))
        {
            SecureTimer t = _pm.GetBuildTimer(item.id);
            if (t != null && t.IsRunning())
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Blends the shop's sun and rain multipliers in quarter steps from Sunny, which is all sun, to
    /// HeavyRain, which is all rain. A weather value not listed keeps 1.
    /// </summary>
    private float CalcShopWeatherModifier(string shopId)
    {
        UpgradeInfo u = _pm.GetUpgradeById(shopId);
        float multiplierSun = u.multiplierSun;
        float multiplierRain = u.multiplierRain;

        float weatherMod = 1;
        switch (_weather)
        {
            case WeatherType.Sunny:
                weatherMod = multiplierSun;
                break;
            case WeatherType.Cloudy:
                weatherMod = (multiplierSun * 0.75f) + (multiplierRain * 0.25f);
                break;
            case WeatherType.Overcast:
                weatherMod = (multiplierSun * 0.5f) + (multiplierRain * 0.5f);
                break;
            case WeatherType.Showers:
                weatherMod = (multiplierSun * 0.25f) + (multiplierRain * 0.75f);
                break;
            case WeatherType.HeavyRain:
                weatherMod = (multiplierRain);
                break;
        }
        return weatherMod;
    }
    /// <summary>
    /// Number of sales for one shop: a tenth of the visitors plus a share split across all shops.
    /// It is reduced for shops with a supply price of 4 or more, scaled by the weather and by the
    /// price score, and capped at the supplies left.
    /// </summary>
    private int CalcShopCount(string rideId, int visitors)
    {
        UpgradeInfo u = _pm.GetUpgradeById(rideId);

        float priceScore = 1.0f;
        // each visitors goes on the attraction  and and it depends on how many
        float attractionPerVisitor = (float)visitors * 0.1f;
        // decrease based on the amount of attractions
        attractionPerVisitor += 0.45f / _pm.myShops.Count;

        // more expensive the item decrease amount of people who likes it
        if (u.itemSupplyPrice >= 4)
        {
            attractionPerVisitor *= 0.65f;
        }

        // look at weather
        float weatherMod = CalcShopWeatherModifier(rideId);
        attractionPerVisitor *= weatherMod;

        // The fair price rises with good weather. For example, a supply price of 2 and a
        // weatherMod of 1 give 6 * 4 = 24, so an item price of 6 scores (1 - 0.25) * 1.5 = 1.125.
        float paidForMe = (float)(u.itemSupplyPrice * 3);
        float paidForMeMult = paidForMe * (2 + (weatherMod * 2));
        priceScore = 1 - ((float)u.itemPrice / paidForMeMult);

        if (priceScore < 0) { priceScore = 0.0f; }

        priceScore *= 1.5f;

        // This overwrites the value for each shop, so the last shop processed sets the shop price
        // score for the reviews.
        _r_scoreShopPrice = priceScore * 3;
        priceScore += UnityEngine.Random.Range(0f, 0.10f);
        int expected = (int)(attractionPerVisitor * priceScore);
        // A shop cannot sell more than its supplies; ConsumeSupplies later subtracts this count.
        if (expected > u.supplies)
        {
            expected = u.supplies;
        }

        return expected;
    }

    /// <summary>
    /// Same pattern as CalcRidesResults, but for shops. The average shop level, halved, becomes the
    /// shop quality score.
    /// </summary>
    private int CalcShopsResults(int visitors)
    {
        shopCount = new Dictionary<string, int>();
        shopPrice = new Dictionary<string, int>();

        int count = 0;
        float scoreShopQuality = 0;
        int c = 0;
        foreach (UpgradeInfo u in _pm.myShops)
        {
            if (!IsBuilding(u.id))
            {
                int cRides = CalcShopCount(u.id, visitors);
                shopCount.Add(u.id, cRides);
                shopPrice.Add(u.id, u.itemPrice);

                count += u.itemPrice * cRides;
                scoreShopQuality += (float)u.level;

                c++;
            }
        }

        if (c > 0)
        {
            _r_scoreShopQuality = scoreShopQuality / (float)c;
            _r_scoreShopQuality *= 0.5f;
        }
        else
        {
            _r_scoreShopQuality = 0;
        }

        return count;
    }

    /// <summary>
    /// Seeding with the day number + 1 means the first draw, the weather, matches the one
    /// TryShowCountdown and ClickContinue predict for this day. Resuming the same day with the same
    /// park state therefore gives the same results again.
    /// </summary>
    private void OnResumeDay()
    {
        UnityEngine.Random.InitState((int)(_dayCount + 1));

        ratings = new List<int>();
        reviews = new List<string>();

        // Clearing the flag first stops any review coroutine still running from an earlier day.
        _renderingReviews = false;
        _weather = (WeatherType)UnityEngine.Random.Range(0, 5);
        rootSaving.SetActive(false);
        butContinue.gameObject.SetActive(false);
        rootNegativeReview.gameObject.SetActive(false);
        rootPositiveReview.gameObject.SetActive(false);
        butHurry.gameObject.SetActive(_timer.IsRunning());
        // Must come after the weather is drawn, because the visitor and shop formulas read
        // _weather.
        CalcDayResults();
    }

    /// <summary>
    /// Raises each review score by 1, capped at 5, then writes about 1% of visitors as reviews, at
    /// least 3 but never more than there are visitors. For example, 1234 visitors give 12 reviews,
    /// 250 give 3, and 2 give 2. It then stores the average rating.
    /// </summary>
    private void GenerateReviews()
    {
        // min max related to price and comfort of the bunny rides and food
        _r_scorePrice += 1;
        if( _r_scorePrice > 5f)
        {
            _r_scorePrice = 5f;
        }
        _r_scoreComfort += 1;
        if (_r_scoreComfort > 5f)
        {
            _r_scoreComfort = 5f;
        }
        _r_scoreShopPrice += 1;
        if (_r_scoreShopPrice > 5f)
        {
            _r_scoreShopPrice = 5f;
        }
        _r_scoreShopQuality += 1;
        if (_r_scoreShopQuality > 5f)
        {
            _r_scoreShopQuality = 5f;
        }

        // 1% of visitors will write a review
        int reviewCount = _visitors / 100;
        if( reviewCount <= 3 )
        {
            reviewCount = 3;
        }
        if(reviewCount > _visitors)
        {
            reviewCount = _visitors;
        }
        int luckyReviewer = UnityEngine.Random.Range(0, 100);

        for( int iA = 0; iA < reviewCount; iA++)
        {
            GenerateReview();
        }

        // The lists were emptied in OnResumeDay, so the first reviewCount entries are the ones
        // just generated.
        float averageRating = 0;
        for (int iA = 0; iA < reviewCount; iA++)
        {
          Debug.Log("" + iA + ". " + reviews[iA] + " [" + ratings[iA] + "]");
          averageRating += ratings[iA];
        }
        this.averageRating = (averageRating / reviewCount);
    }

    /// <summary>
    /// All ten picks have a case, so a real phrase is always returned.
    /// </summary>
    private string _rGenHappy()
    {
        int pick = UnityEngine.Random.Range(0, 10);
        string review = string.Empty;
        switch (pick)
        {
            case 0:
                review = "Had a great day!";
                break;
            case 1:
                review = "Fun!";
                break;
            case 2:
                review = "Thanks was awesome :)";
                break;
            case 3:
                review = "Awesome park";
                break;
            case 4:
                review = "Great park";
                break;
            case 5:
                review = "Gr8 park!";
                break;
            case 6:
                review = "Super day";
                break;
            case 7:
                review = "Love it";
                break;
            case 8:
                review = "I'll be back";
                break;
            case 9:
                review = "Recommended";
                break;
        }

        return review;
    }

    /// <summary>
    /// All ten picks have a case, so a real phrase is always returned.
    /// </summary>
    private string _rGenExpensive()
    {

        int pick = UnityEngine.Random.Range(0, 10);
        string review = string.Empty;
        switch (pick)
        {
            case 0:
                review = "Pricy :(";
                break;
            case 1:
                review = "Expensive park";
                break;
            case 2:
                review = "Price it to high";
                break;
            case 3:
                review = "Expensive";
                break;
            case 4:
                review = "Way to pricy";
                break;
            case 5:
                review = "Rip off";
                break;
            case 6:
                review = "My wallet is hurting";
                break;
            case 7:
                review = "Money scam!";
                break;
            case 8:
                review = "To little for that price";
                break;
            case 9:
                review = "Price is to high!!";
                break;
        }

        return review;
    }

    /// <summary>
    /// Six picks, all covered.
    /// </summary>
    private string _rGenExpensiveShops()
    {
        int pick = UnityEngine.Random.Range(0, 6);
        string review = string.Empty;
        switch (pick)
        {
            case 0:
                review = "Pricy shops :(";
                break;
            case 1:
                review = "Don't buy in the shop";
                break;
            case 2:
                review = "Shops are a rippoff";
                break;
            case 3:
                review = "Expensive shops";
                break;
            case 4:
                review = "Way to pricy shops";
                break;
            case 5:
                review = "Shops no go!";
                break;
        }

        return review;
    }

    /// <summary>
    /// Six picks, all covered.
    /// </summary>
    private string _rGenHate()
    {
        int pick = UnityEngine.Random.Range(0, 6);
        string review = string.Empty;
        switch (pick)
        {
            case 0:
                review = "Don't like it";
                break;
            case 1:
                review = "Boooooh";
                break;
            case 2:
                review = "Please close this park";
                break;
            case 3:
                review = "Not my type of park";
                break;
            case 4:
                review = "Terrible!";
                break;
            case 5:
                review = "Zero points";
                break;
        }
        return review;
    }

    /// <summary>
    /// Draws a topic from 0 to 10 and picks a score and text from the matching review score. Topics
    /// 0 to 2 are always a happy 5, so about 3 in 11 reviews are positive no matter how the park is
    /// doing.
    /// </summary>
    private void GenerateReview()
    {
        int amountOfRides = _pm.myRides.Count;
        // This local is the number of shops; it hides the shop sales dictionary field of the same
        // name inside this method.
        int shopCount = _pm.myShops.Count;
        int amountOfAttractions = amountOfRides + shopCount/2;

        int score = 5;
        string review = String.Empty;

        int type = UnityEngine.Random.Range(0, 11);
        if (type <= 2)
        {
            // normal review
            score = 5;
            review = _rGenHappy();
        }
        else
        {
            if (type == 3)
            {
                // ticket prices
                if (_r_scorePrice <= 2)
                {
                    // gets unhappy
                    score = (UnityEngine.Random.Range(0, 2) != 0)? 2 : 1;
                    // Random.Range with ints excludes the upper bound, so a range of (0, 2) is a
                    // coin flip and a range of (1, 4) gives 1 to 3.
                    review = _rGenExpensive();
                }
                else if (_r_scorePrice > 2 && _r_scorePrice <= 3)
                {
                    // gets unhappy
                    score = (UnityEngine.Random.Range(0, 2) != 0) ? 3 : 2;
                    review = _rGenExpensive();
                }
                else if (_r_scorePrice > 3 && _r_scorePrice <= 4)
                {
                    // gets happy
                    score = 4;
                    review = _rGenHappy();
                }
                else
                {
                    score = 5;
                    review = _rGenHappy();
                }
            }
            else if (type == 4)
            {
                // shop prices
                if (_r_scoreShopPrice <= 2)
                {
                    // gets unhappy
                    score = (UnityEngine.Random.Range(0, 2) != 0) ? 2 : 1;
                    review = _rGenExpensiveShops();
                }
                else if (_r_scoreShopPrice > 2 && _r_scoreShopPrice <= 3)
                {
                    // gets unhappy
                    score = (UnityEngine.Random.Range(0, 2) != 0) ? 3 : 2;
                    review = _rGenExpensiveShops();
                }
                else if (_r_scoreShopPrice > 3 && _r_scoreShopPrice <= 4)
                {
                    // gets happy
                    score = 4;
                    review = _rGenHappy();
                }
                else
                {
                    score = 5;
                    review = _rGenHappy();
                }
            }
            else if (type == 5)
            {
                if (_r_scoreComfort <= 2.8f)
                {
                    // gets unhappy
                    score = UnityEngine.Random.Range(1, 4);
                    review = (UnityEngine.Random.Range(0, 2) != 0) ? "Rides are uncomfortable!" : "Uncomfortable rides";
                }
                else if (_r_scoreComfort <= 4)
                {
                    // gets unhappy
                    score = 3;
                    review = (UnityEngine.Random.Range(0, 2) != 0) ? "Rides are a bit uncomfortable!" : "Somewhat uncomfortable";
                }
                else
                {
                    // normal review
                    score = 5;
                    review = _rGenHappy();
                }
            }
            else if (type == 6)
            {
                // Only a park with 8 or fewer weighted attractions and a low price score gets this
                // 1-star review.
                if (_r_scorePrice <= 2.5f && amountOfAttractions <= 8)
                {
                    // gets very unhappy
                    score = 1;
                    review = "Small park - big price";
                }
                else
                {
                    score = 5;
                    review = _rGenHappy();
                }
            }
            else if (type == 7)
            {
                if (_r_scoreShopQuality <= 2.5F && _r_scorePrice <= 2.5f)
                {
                    // gets very unhappy
                    score = UnityEngine.Random.Range(1, 4);
                    review = (UnityEngine.Random.Range(0, 2) != 0) ? "Shop quality is terrible" : "Low quality!";
                }
                else if (_r_scoreComfort <= 2.5F && _r_scorePrice <= 2.5f)
                {
                    // gets very unhappy
                    score = UnityEngine.Random.Range(1, 4);
                    review = (UnityEngine.Random.Range(0, 2) != 0) ? "Rides are uncomfortable!" : "Uncomfortable rides";
                }
                else
                {
                    score = 5;
                    review = _rGenHappy();
                }
            }
            else if (type == 8)
            {
                // double pricing
                if (_r_doublePricing)
                {
                    // With double pricing, only a price score above 4.5 avoids the complaint, and
                    // even then the score is 4.
                    if (_r_scorePrice > 4.5f)
                    {
                        score = 4;
                        review = _rGenHappy();
                    }
                    else
                    {
                        // gets unhappy
                        score = UnityEngine.Random.Range(1, 4);
                        review = (UnityEngine.Random.Range(0, 2) != 0) ? "Pay for ride and entrance ticket" : "Have to pay for entrance and ride";
                    }
                }
                else
                {
                    score = 5;
                    review = _rGenHappy();
                }
            }
            else if (type == 9)
            {
                // found hidden
                if (_r_scorePrice >= 4f && _r_scoreComfort >= 3.5f && _r_scoreShopQuality >= 3.5f && _r_scoreShopPrice >= 4)
                {
                    // Even a park scoring high on all four counts gets a hate review 30% of the
                    // time; otherwise the result is always 1 star.
                    int chanceHidden = UnityEngine.Random.Range(0, 100);
                    if (chanceHidden < 30)
                    {
                        // found hidden
                        // gets very unhappy
                        score = (UnityEngine.Random.Range(0, 2) != 0) ? 2 : 1;
                        review = _rGenHate();
                    }
                    else
                    {
                        score = 4;
                        review = _rGenHappy();
                    }
                }
                else
                {
                    // gets very unhappy
                    score = 1;
                    review = _rGenHate();
                }


            }
            else if (type == 10)
            {
                // spoiled food
                if (_r_scoreShopQuality <= 2.8f)
                {
                    // gets unhappy
                    score = UnityEngine.Random.Range(1, 4);
                    review = (UnityEngine.Random.Range(0, 2) != 0) ? "Food is terrible!" : "Don't eat here";
                }
                else if (_r_scoreShopQuality <= 4)
                {
                    // gets unhappy
                    score = 3;
                    review = (UnityEngine.Random.Range(0, 2) != 0) ? "Quality issues!" : "Don't go for the shops";
                }
                else
                {
                    // normal review
                    score = 5;
                    review = _rGenHappy();
                }
            }
        }

        // Both lists are appended together to keep their indexes in step.
        ratings.Add(score);
        reviews.Add(review);
    }

    /// <summary>
    /// Clearing the timer stops UpdateCalc from completing the day again and switches the UI to its
    /// finished state.
    /// </summary>
    private void OnDayCompleted()
    {
        GenerateReviews();
        _timer.Clear();
        butContinue.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each getter returns the dictionary built by the last day calculation. A reference kept
    /// across days still points to the old dictionary, because the calc methods assign new
    /// instances.
    /// </summary>
    public Dictionary<string, int> GetYesterdaysRideCount()
    {
        return rideCount;
    }

    public Dictionary<string, int> GetYesterdaysShopCount()
    {
        return shopCount;
    }

    public Dictionary<string, int> GetYesterdaysRidePrice()
    {
        return ridePrice;
    }

    public Dictionary<string, int> GetYesterdaysShopPrice()
    {
        return shopPrice;
    }

    // -----------------------------------------------------------------------
    // -----------------------------------------------------------------------
    // 1 counts down on if there is a timer  shows screen
    public bool TryShowCountdown(out WeatherType wt)
    {
        // The out value is a default, used only when the method returns true.
        wt = WeatherType.Sunny;
        _pm = FindObjectOfType<MyParkManager>();
        _timer = _pm.GetTimer("_dayTimer");

        // A timer that is not idle means a day was started and not yet claimed, so that day is
        // resumed from the day number stored in the timer.
        if (_timer != null && !_timer.IsIdle())
        {
            _dayCount = _timer.GetUserVal();
            if (_dayCount <= 0) { _dayCount = 1; }

            OnResumeDay();
            gameObject.SetActive(true);
            return true;
        }

        // No day is pending, so the next day number is predicted and its weather is drawn with the
        // same seed OnResumeDay will use.
        long next = 1;
        if (_timer != null)
        {
            next = _timer.GetUserVal() + 1;
            if (next <= 0) { next = 1; }
        }
        else
        {
            next = 1;
        }

        UnityEngine.Random.InitState((int)(next + 1));
        wt = (WeatherType)UnityEngine.Random.Range(0, 5);
        return false;
    }

    /// <summary>
    /// Starts a new day numbered one past the stored timer, runs it for DAYTIMER seconds, and saves
    /// the timer to the cloud before resuming. A restart can then find it through TryShowCountdown.
    /// </summary>
    public void StartCountdown()
    {
        _pm = FindObjectOfType<MyParkManager>();
        SecureTimer stDay = _pm.GetTimer("_dayTimer");
        if (stDay != null)
        {
            _dayCount = stDay.GetUserVal() + 1;
            if (_dayCount <= 0) { _dayCount = 1; }
        }
        else
        {
            _dayCount = 1;
        }

        _timer = new SecureTimer();
        _timer.SetUserVal(_dayCount);
        _timer.StartTimer(DAYTIMER);

        // save timer and i count on this to load up the timer every time
        _pm.CloudSaveTimer("_dayTimer", _timer);
        OnResumeDay();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Any weather value not listed returns null.
    /// </summary>
    private Sprite GetWeatherSprite(WeatherType wt)
    {
        if (wt == WeatherType.Cloudy)
        {
            return spriteCloudy;
        }
        else if (wt == WeatherType.HeavyRain)
        {
            return spriteRain;
        }
        else if (wt == WeatherType.Overcast)
        {
            return spriteOvercast;
        }
        else if (wt == WeatherType.Showers)
        {
            return spriteShowers;
        }
        else if (wt == WeatherType.Sunny)
        {
            return spriteSunny;
        }
        return null;
    }

    /// <summary>
    /// Applies the finished day to the park: shop supplies, popularity decay, ratings and history.
    /// It then passes the callbacks to the cloud update of the park data.
    /// </summary>
    private void ConsumeSupplies( Action succeeded, Action<PlayFab.PlayFabError> error)
    {
        foreach (UpgradeInfo u in _pm.myShops)
        {
            int cShop;
            if (shopCount.TryGetValue(u.id, out cShop))
            {
                // Uses the sales worked out in CalcShopsResults; shops without an entry, such as
                // those still building, are left unchanged.
                u.supplies -= cShop;
            }
        }

        float popularity = _pm.GetPopularity();
        // Popularity decays by 0.15% a day with a floor of 1; for example, 50 becomes 49.925.
        popularity -= popularity * 0.0015f;
        if(popularity < 1)
        {
            popularity = 1;
        }
        _pm.SetPopularity(popularity);

        if (ratings.Count > 0)
        {
            _pm.AddRatings(averageRating, ratings.Count);
        }

        // History is written locally to PlayerPrefs under the history's id before the cloud save
        // starts.
        HistoryDay hd = new HistoryDay();
        hd.visitors = _visitors;
        hd.ratingCount = ratings.Count;
        hd.averageRatings = averageRating;
        hd.salesTickets = _totalTickets;
        hd.salesRides = _totalRides;
        hd.salesShops = _totalShops;
        hd.weather = _weather;
        _pm.GetHistory().AddHistory(hd);
        string str_history = _pm.GetHistory().JsonExport();

        if (!String.IsNullOrEmpty(str_history))
        {
            PlayerPrefs.SetString(_pm.GetHistory().id, str_history);
            PlayerPrefs.Save();
        }

        // save everything to cloud
       _pm.CloudUpdateParkData(succeeded, error);
    }

    // -----------------------------------------------------------------------
    public void ClickHurry()
    {

        // Blocked while the tutorial does not allow this step.
        if (!TutorialManager.CanPress("HurryDay"))
        {
            return;
        }

        // Costs 2 units of hard currency. Showing rootSaving hides Hurry and stops UpdateCalc
        // until the request returns, and the day completes only on success.
        if (_pm.HasHardCurrency(2))
        {
            CloudManager cm = FindObjectOfType<CloudManager>();
            if (cm)
            {
                rootSaving.SetActive(true);
                cm.IncreaseCurrency(
                    "DI",
                    -2,
                    () =>
                    {
                        OnDayCompleted();
                        rootSaving.SetActive(false);

                        CoreX.CxApi.Analytics.TrackEvent("mp_hurryDay");
                    },
                    (PlayFab.PlayFabError failed) =>
                    {
                        rootSaving.SetActive(false);
                    }
                );
            }
        }
        else
        {
            // Without enough currency, the currency shop opens instead.
            _pm.ActivateCurrencyShop(true, false, true);
        }
    }

    /// <summary>
    /// Tells every UIParkUpgrade in the scene that the day is done.
    /// </summary>
    private void NotifyDayDone()
    {
        UIParkUpgrade[] ups = FindObjectsOfType<UIParkUpgrade>();
        foreach (UIParkUpgrade up in ups)
        {
            up.OnDayCompleted();
        }

        CoreX.CxApi.Analytics.TrackEvent("mp_dayComplete");
    }

    /// <summary>
    /// Claims the day's income. The steps run in order: save the park data through ConsumeSupplies,
    /// credit _totalToClaim, then work out tomorrow's weather and save the timer. A failure at
    /// either cloud step closes the panel and shows the error.
    /// </summary>
    public void ClickContinue()
    {
        if (!TutorialManager.CanPress("ClaimDay"))
        {
            return;
        }

        rootSaving.SetActive(true);
        // Stops the review coroutine before the panel closes.
        _renderingReviews = false;

        butContinue.gameObject.SetActive(false);
        CloudManager cm = FindObjectOfType<CloudManager>();
        if (cm)
        {
            ConsumeSupplies(
                ()=> { 
                    cm.IncreaseCurrency(
                        "CA",
                        _totalToClaim,
                        () =>
                        {
                            long _newDayCount = _dayCount + 1;
                            // Seeding with the next day's number + 1 gives the same weather that
                            // the next OnResumeDay will draw.
                            UnityEngine.Random.InitState((int)(_newDayCount + 1));
                            _pm.SetWeatherTypeTomorrow((WeatherType)UnityEngine.Random.Range(0, 5));
                            _pm.CloudSaveTimer("_dayTimer", _timer);
                            rootSaving.SetActive(false);
                            gameObject.SetActive(false);

                            NotifyDayDone();
                        },
                        (PlayFab.PlayFabError failed) =>
                        {
                            rootSaving.SetActive(false);
                            gameObject.SetActive(false);
                            _pm.ActivateErrorView(failed);
                        }
                    );
                },(PlayFab.PlayFabError err)=> {
                    rootSaving.SetActive(false);
                    gameObject.SetActive(false);
                    _pm.ActivateErrorView(err);
                }
            );
        }
    }
}
