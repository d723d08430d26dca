using System;

namespace Evmera
{
    /// <summary>
    /// Frame events of the SDK, raised by MonoBehaviourEventsHandler. The static events are for
    /// static subscribers and outlive the check camera; the others are dropped with it.
    /// </summary>
    internal static class CustomUpdateManager
    {
        /// <summary>
        /// Once a frame, after Update and before onAfterRenderingUpdateEvent.
        /// </summary>
        public static event Action onRenderImageEvent;

        public static event Action onAfterRenderingUpdateEvent;

        public static event Action onStaticAfterRenderingUpdateEvent;

        /// <summary>
        /// Raised when the SDK is torn down with the check camera's scene.
        /// </summary>
        public static event Action onStaticDestroyEvent;

        internal static void RenderImage()
        {
            onRenderImageEvent?.Invoke();
        }

        internal static void AfterRendering()
        {
            onAfterRenderingUpdateEvent?.Invoke();
            onStaticAfterRenderingUpdateEvent?.Invoke();
        }

        internal static void ClearFrameEvents()
        {
            onRenderImageEvent = null;
            onAfterRenderingUpdateEvent = null;
        }

        internal static void TearDown()
        {
            onStaticDestroyEvent?.Invoke();
        }
    }
}
