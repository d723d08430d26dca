/*
 * Body reporting that an ad's video was viewed.
 */
namespace Evmera.Communication.Models
{
    internal sealed class PostVideoImpression
    {
        public string accessToken { get; set; }
        public string adId { get; set; }
    }
}
