using System.Collections;
using UnityEngine;

namespace Evmera
{
    /// <summary>
    /// Turns the frame of the check camera's object into CustomUpdateManager events: at the end of
    /// each frame the render event, then the after-rendering events; on destroy the teardown event.
    /// </summary>
    internal sealed class MonoBehaviourEventsHandler : MonoBehaviour
    {
        private IEnumerator Start()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                CustomUpdateManager.RenderImage();
                CustomUpdateManager.AfterRendering();
            }
        }

        private void OnDestroy()
        {
            CustomUpdateManager.Destroy();
        }
    }
}
