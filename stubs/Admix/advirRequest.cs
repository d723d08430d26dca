// Stand-in for the Admix SDK's in-scene ad request: enabling it requests a bid, which fills on a
// later frame unless the host has made the network fail (then it retries up to maxAttempts).
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Hosting;

namespace Admix.AdmixCore
{
    public class advirRequest : MonoBehaviour
    {
        public int maxAttempts = 3;
        public int attempts;
        public bool isRequesting;
        public string bidId;

        /// <summary>Host control: while true, requests get no fill.</summary>
        public static bool HostNoFill;

        static advirRequest() { Engine.Resetting += () => HostNoFill = false; }

        void OnEnable() { StartCoroutine(Request()); }

        IEnumerator Request()
        {
            attempts = 0;
            bidId = "";
            while (attempts < maxAttempts)
            {
                attempts++;
                isRequesting = true;
                yield return null;
                isRequesting = false;
                if (!HostNoFill)
                {
                    bidId = Guid.NewGuid().ToString("N");
                    yield break;
                }
            }
        }
    }
}
