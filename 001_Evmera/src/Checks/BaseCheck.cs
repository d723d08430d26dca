using System;
using UnityEngine;

namespace Evmera.Checks
{
    /// <summary>
    /// Base classs for all checks
    /// </summary>
    internal abstract class BaseCheck
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="camera">Camera for the checks</param>
        public BaseCheck(Camera camera)
        {
            // May be null, as EmptyPostEffectCheck passes null here.
            this.camera = camera;
        }

        /// <summary>
        /// Setting up before the execution of the check
        /// </summary>
        /// <param name="targets">Array of all given targets</param>
        public virtual void BeforeExecute(TargetsManager.Target[] targets)
        {
            // Only the array reference is stored, so later changes to the array show through.
            this.targets = targets;
        }

        /// <summary>
        /// Execute the check
        /// </summary>
        public virtual void Execute()
        {
        }

        protected Camera camera { get; private set; }
        protected TargetsManager.Target[] targets { get; private set; }
    }
}
