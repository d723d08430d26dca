/*
 * Declares a four-member enum whose values run 0 to 3 in declared order.
 */
namespace LORDAVIO.Ads.Behaviours
{
    public enum ShowBillboard
    {
        DisplayMode,
        Delay,
        Distance,
        Manual
    }
}
