using UnityEngine;

namespace Evmera.Communication
{
    /// <summary>
    ///     Class used for running coroutines.
    /// </summary>
    public sealed class CoroutinesHandler : MonoBehaviour
    {
        /// <summary>
        ///     Singleton instance used for running coroutine
        /// </summary>
        private static CoroutinesHandler instance;

        /// <summary>
        ///     Gets singleton instance
        /// </summary>
        internal static CoroutinesHandler Instance
        {
            // Created on first use and kept across scene loads, so coroutines it runs are not
            // stopped when a scene changes.
            get
            {
                if (instance == null)
                {
                    instance = (new GameObject("CoroutinesHandler")).AddComponent<CoroutinesHandler>();
                    // Hidden from the hierarchy so it does not show up in the editor.
                    instance.gameObject.hideFlags = HideFlags.HideInHierarchy;
                    DontDestroyOnLoad(instance);
                }
                return instance;
            }
        }
    }
}
