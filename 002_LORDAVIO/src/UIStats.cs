/*
 * Each frame, once the park manager reports it is ready for cloud updates, shows tomorrow's
 * weather, popularity, the average rating and yesterday's results from the park history.
 * Popularity is treated as a percentage out of 100.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStats : MonoBehaviour {

    // weather type
    public Image imgWeatherType;
    public Text txtWeatherType;
    public Sprite spriteSunny;
    public Sprite spriteCloudy;
    public Sprite spriteOvercast;
    public Sprite spriteShowers;
    public Sprite spriteRain;

    public Text txtCelsius;
    public Text txtFahrenheit;

    public Text txtVisitorsYesterday;
    public Text txtIncomeYesterday;
    public Image imgWeaterYesterday;

    // popularity
    public Image imgFillPopularity;
    public Text txtPopularity;
    public Button butPromote;

    // ratings
    public Image imgFillRatings;
    public Text txtRatings;

    private MyParkManager _pm;

	// Use this for initialization
	void Start () {
        _pm = FindObjectOfType<MyParkManager>();
    }
	
	// Update is called once per frame
	void Update () {
        if (_pm.IsCloudReadyReadyForUpdates())
        {
            txtWeatherType.text = _pm.GetWeatherTypeTomorrowAsText();
            imgWeatherType.sprite = GetWeatherSprite(_pm.GetWeatherTypeTomorrow());

            // popularity
            float pop = _pm.GetPopularity();
            // Popularity fills the bar as pop / 100 and is shown with two decimals; for example,
            // 37.5 shows "37.50%" and fills 0.375.
            imgFillPopularity.fillAmount = pop / 100f;
            txtPopularity.text = string.Format("{0:0.00}", pop) + "%";
            // Promote stays available while the whole-number part of popularity is below 100.
            butPromote.gameObject.SetActive(((int)pop < 100));

            // ratings
            imgFillRatings.fillAmount = _pm.GetRatingAverageInPercentage();
            txtRatings.text = string.Format("{0:0.0}", _pm.GetRatingAverage());

            HistoryDay yesterday = _pm.GetHistory().GetYesterday();
            // With no history entry for yesterday, the weather icon is hidden and both texts show
            // "-".
            imgWeaterYesterday.gameObject.SetActive( yesterday != null);
            if (yesterday != null)
            { 

                // Income is the sum of ride, ticket and shop sales from the history entry.
                txtIncomeYesterday.text = "$" + ParkUtil.FormatNumber(yesterday.salesRides + yesterday.salesTickets + yesterday.salesShops);
                txtVisitorsYesterday.text = ParkUtil.FormatNumber(yesterday.visitors);
                imgWeaterYesterday.sprite = GetWeatherSprite(yesterday.weather);
            }
            else
            {
                txtIncomeYesterday.text = "-";
                txtVisitorsYesterday.text = "-";
            }
        }
    }

    // -----------------------------------------------------------------------
    // Private
    // -----------------------------------------------------------------------
    private Sprite GetWeatherSprite( WeatherType wt )
    {
        if( wt == WeatherType.Cloudy )
        {
            return spriteCloudy;
        }
        else if( wt == WeatherType.HeavyRain )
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
}
