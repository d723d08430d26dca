using UnityEngine;
using System.Globalization;

/// <summary>
/// MyPark util
/// </summary>
public class ParkUtil
{

    /// <summary>
    /// Converts t to a time format.
    /// </summary>
    /// <returns>The formatted time.</returns>
    /// <param name="t">T.</param>
    /// <param name="realWorldRatio">Value to multiply t by to increase / decrease the "virtual" speed of time. Use this to speed up or slow down time to make the gameplay easier or more challenging.</param>
    public static string GetFormattedTime(float t, float realWorldRatio, bool zeroAsDash = false)
    {
        // Zero and negative values never reach the scaling below, so a ratio cannot turn them into
        // a clock.
        if (t <= 0)
        {
            if(zeroAsDash)
            {
                return "-";
            }
            return "00:00:00";
        }
        // Output is minutes:seconds:hundredths of the scaled value; e.g. t=61.257, ratio 1 gives
        // "01:01:25".
        t *= realWorldRatio;
        int i = (int)t;
        int minutes = i / 60;
        i -= minutes * 60;
        // Fraction is truncated to two digits, not rounded, and padded to two; a whole number
        // gives "00".
        double decimals = t - (int)t;
        // get rid of 0.
        string last = decimals.ToString(CultureInfo.InvariantCulture);
        last = last.Replace("0.", string.Empty);
        if (last.Length >= 2)
        {
            last = last.Substring(0, 2);
        }
        if (last.Length == 1)
        {
            last += "0";
        }
        if (last.Length == 0)
        {
            last += "00";
        }
        // Minutes are not capped at 60 and only get a leading zero below ten, so 125 minutes
        // prints as "125".
        string r = (minutes >= 10 ? string.Empty : "0") + minutes +
                    ":" +
                    (i >= 10 ? string.Empty : "0") + i +
                    ":";
        r += last;
        return r;
    }
    

    /// <summary>
    /// Formats a number with group separators.
    /// </summary>
    /// <param name="num">Number. 1999</param>
    public static string FormatNumber(int num)
    {
        // Group separator follows the current culture, e.g. 1999 becomes "1,999" in English.
        return string.Format("{0:n0}", num);
    }
}
