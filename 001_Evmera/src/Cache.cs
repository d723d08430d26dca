/*
 * Stores downloaded Unity objects by URL in one static dictionary shared by all callers.
 */
using System.Collections.Generic;

namespace Evmera
{
    /// <summary>
    /// Downloaded resources by URL, kept until the SDK is torn down.
    /// </summary>
    internal static class Cache
    {
        private static readonly Dictionary<string, UnityEngine.Object> items = new Dictionary<string, UnityEngine.Object>();

        public static bool Contains(string key)
        {
            return items.ContainsKey(key);
        }

        public static T Get<T>(string key) where T : UnityEngine.Object
        {
            // An absent key throws; an object of another type gives null.
            return items[key] as T;
        }

        public static void Add(string key, UnityEngine.Object value)
        {
            // A repeated key throws, so check Contains first.
            items.Add(key, value);
        }

        public static void Clear()
        {
            items.Clear();
        }
    }
}
