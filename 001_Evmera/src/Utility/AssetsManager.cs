/*
 * Wraps Resources.Load, returning the typed asset at a resources path, or null.
 */
using UnityEngine;

namespace Evmera.Utility
{
    internal static class AssetsManager
    {
        public static T GetAsset<T>(string path) where T : Object
        {
            return Resources.Load<T>(path);
        }
    }
}
