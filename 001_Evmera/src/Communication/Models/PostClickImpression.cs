/*
 * Body for a click on an ad's video or image content.
 */
namespace Evmera.Communication.Models
{
    internal sealed class PostClickImpression
    {
        public string accessToken { get; set; }
        public string adId { get; set; }
        public ClickType clickType { get; set; }
    }
}
