/*
 * Sign-in request body: hardwareDescription holds device, GPU, CPU, headset and advertising
 * details from Unity's SystemInfo and Application, and clientKey carries the application key.
 */
namespace Evmera.Communication.Models
{
    internal sealed class PostHardwareInformation
    {
        public class Hardware
        {
            public string os { get; set; }
            public string platform { get; set; }
            public string deviceModel { get; set; }
            public string deviceType { get; set; }
            public string gpuName { get; set; }
            /// <summary>
            /// An integer, unlike the other device fields, because it takes Unity's
            /// graphicsDeviceID directly.
            /// </summary>
            public int gpuID { get; set; }
            public string cpu { get; set; }
            public string advertisingID { get; set; }
			public bool limitedAdTracking { get; set; }
            public string hmd { get; set; }
            public bool supportsComputeShaders { get; set; }
        }

		
        public Hardware hardwareDescription { get; set; }
        public string clientKey { get; set; }
    }
}
