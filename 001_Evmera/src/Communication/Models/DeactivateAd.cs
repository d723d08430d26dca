/*
 * Request body that asks the server to remove ads by id; LitJson uses the property names as JSON
 * keys, so renaming one changes the wire format.
 */
namespace Evmera.Communication.Models
{
    internal sealed class DeactivateAd
    {
        public string accessToken { get; set; }
        public string[] adIds { get; set; }
    }
}
