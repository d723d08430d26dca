/*
 * Image impression body; the three metrics are long values produced by Converter.ToRequestInt from
 * floats.
 */
namespace Evmera.Communication.Models
{
    internal sealed class RequestPostImpression
    {
        public string accessToken { get; set; }
        public string adId { get; set; }
        public long fovCoverage { get; set; }
        public long blockingOpacity { get; set; }
        public long lightCondition { get; set; }
    }
}
