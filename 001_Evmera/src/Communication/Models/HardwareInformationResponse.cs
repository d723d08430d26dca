/*
 * Sign-in response body: data carries the access token and the settings, whose fields
 * CommunicationManager passes to the sign-in callback.
 */
namespace Evmera.Communication.Models
{
    internal sealed class HardwareInformationResponse
    {
        public class Data
        {
            public string accessToken { get; set; }
            public SettingsInfo settings { get; set; }
        }

		public Data data { get; set; }
    }
}
