/*
 * Heartbeat request body carrying only the access token.
 */
namespace Evmera.Communication.Models
{
    internal sealed class PostHeartbeat
    {
        public string accessToken { get; set; }
    }
}
