/*
 * Forwards each message to Unity's console log as a warning.
 */
using UnityEngine;

namespace Evmera
{
    internal static class WarningsHandler
    {
        public static void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }
    }
}
