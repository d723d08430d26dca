using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evmera
{
    /// <summary>
    /// Turns the frame of the check camera's object into CustomUpdateManager events: at the end of
    /// each frame the render event, then the after-rendering events; when it goes, the teardown event.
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

        /// <summary>
        /// Units of the same scene may go after this object, so the teardown event waits until the
        /// scene has unloaded.
        /// </summary>
        private void OnDestroy()
        {
            CustomUpdateManager.ClearFrameEvents();
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        private static void OnSceneUnloaded(Scene scene)
        {
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            CustomUpdateManager.TearDown();
        }
    }
}
