using UnityEngine;

namespace LORDAVIO.Internal
{
    //
    //  We use this script to find the coroutine runner for our API/request calls.
    //

    public class CXRuntime : MonoBehaviour
    {

    }

    // 
    //  Small place for some helpers.
    //
    public static class InternalUtil
    {
        static MonoBehaviour            _runtime;

        /// <summary>
        /// Returns a component whose object can run coroutines for API calls. An existing CxApi is
        /// preferred, and a new one is created only when none is found; the result is cached until
        /// that object is destroyed.
        /// </summary>
        public static MonoBehaviour GetRuntimeBehaviour()
        {
            if (_runtime)
            {
                return                  _runtime;
            }

            // do we have an existing runtime?

            _runtime                    = Object.FindObjectOfType<CoreX.CxApi>();

            // create one if we don't

            if (!_runtime)
            {
                var         go          = new GameObject();

                go.name                 = "[cx-runtime]";

                // Created without DontDestroyOnLoad, so a scene change can destroy it and the next
                // call makes another.
                _runtime                = go.AddComponent<CXRuntime>();
            }

            return          _runtime;
        }
    }
}
