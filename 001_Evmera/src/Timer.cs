using UnityEngine;

namespace Evmera
{
    /// <summary>
    /// Releases units whose ad request has not been answered within the unit time-out.
    /// </summary>
    internal sealed class Timer : MonoBehaviour
    {
        private void Update()
        {
            if (Session.IsActive)
            {
                UnitsManager.ReleaseTimedOut(Constants.Unit.TIMEOUT_DURATION);
            }
        }
    }
}
