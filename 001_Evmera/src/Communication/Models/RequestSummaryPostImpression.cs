/*
 * Session summary body: one Summary per ad, with view and lifetime totals plus FOV statistics.
 */
namespace Evmera.Communication.Models
{
    internal sealed class RequestSummaryPostImpression
    {
        /// <summary>
        /// The times are longs and the FOV values ints; the units depend on the code that fills
        /// them in.
        /// </summary>
        public class Summary
        {
            public string adId { get; set; }
            public long totalViewTime { get; set; }
            public long totalLiveTime { get; set; }
            public long lengthOfRegisteredViewSegment { get; set; }
            public int averageFOV { get; set; }
            public int maxFOV { get; set; }
            public int bounceBack { get; set; }
        }

        public string accessToken { get; set; }
        public Summary[] impressions { get; set; }
    }
}
