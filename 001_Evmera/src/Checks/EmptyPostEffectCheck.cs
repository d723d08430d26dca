using UnityEngine;

namespace Evmera.Checks
{
    /// <summary>
    /// Empty post effect check.
    /// </summary>
    internal sealed class EmptyPostEffectCheck : PostEffectCheck
    {
        public EmptyPostEffectCheck() : base ( null )
        {
        }

        /// <summary>
        /// Override executing the render, empty effect check ignores execution.
        /// </summary>
        public override void Render()
        {
        }
    }
}
