/*
 * Ad request body: one UnitGroup per group of units, with its size, ratio, scene tags as enum
 * names and allowed locations.
 */
namespace Evmera.Communication.Models
{
    internal sealed class RequestAd
    {
        public class UnitGroup
        {
            public int ratioId { get; set; }
            public int adUnitSizeId { get; set; }
            public string type { get; set; }
            public string timePeriod { get; set; }
            public string setting { get; set; }
            public string lighting { get; set; }
            public string time { get; set; }
            public string graphics { get; set; }
            /// <summary>
            /// Names of the Location flags that are set in the group's configuration mask.
            /// </summary>
            public string[] locations { get; set; }
            /// <summary>
            /// Number of units in the group, which is also how many ad entries the response holds
            /// for it.
            /// </summary>
            public int amount { get; set; }
        }        

        public string applicationType { get; set; }
        public string accessToken { get; set; }
        public UnitGroup[] adUnits { get; set; }
    }
}
