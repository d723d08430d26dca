using System;
using Evmera.Communication;

namespace Evmera
{
    /// <summary>
    /// The signed-in session: the access token and the server's settings, kept alive by heartbeats.
    /// </summary>
    internal static class Session
    {
        private static bool signingIn;

        /// <summary>
        /// Counts deactivations, so answers meant for an earlier session are ignored.
        /// </summary>
        private static int generation;

        public static Communication.Models.Settings Settings { get; private set; }

        public static string AccessToken { get; private set; }

        public static bool IsActive { get; private set; }

        public static event Action<bool> onActivated;

        /// <summary>
        /// Signs in with the device's details, unless a sign-in is under way. An active session
        /// reports back at once.
        /// </summary>
        public static void Activate()
        {
            if (IsActive)
            {
                onActivated?.Invoke(true);
                return;
            }
            if (signingIn)
                return;
            signingIn = true;
            int current = generation;
            CommunicationManager.PostHardwareData((ok, token, settings) => OnSignedIn(current, ok, token, settings));
        }

        /// <summary>
        /// Ends the session and its heartbeats; a sign-in under way is answered as failed. The token
        /// and settings stay for reports still on their way.
        /// </summary>
        public static void Deactivate()
        {
            bool wasSigningIn = signingIn;
            IsActive = false;
            signingIn = false;
            generation++;
            if (wasSigningIn)
                onActivated?.Invoke(false);
        }

        private static void OnSignedIn(int current, bool ok, string token, Communication.Models.Settings settings)
        {
            if (current != generation)
                return;
            signingIn = false;
            if (ok)
            {
                AccessToken = token;
                Settings = settings;
                IsActive = true;
                Heartbeat(current);
            }
            else
            {
                WarningsHandler.LogWarning("Sign-in to the ad server failed");
            }
            onActivated?.Invoke(ok);
        }

        /// <summary>
        /// Each heartbeat schedules the next; a failed one signs in again.
        /// </summary>
        private static void Heartbeat(int current)
        {
            CommunicationManager.Hearbeat(AccessToken, ok =>
            {
                if (current != generation)
                    return;
                if (ok)
                {
                    Heartbeat(current);
                    return;
                }
                IsActive = false;
                Activate();
            });
        }
    }
}
