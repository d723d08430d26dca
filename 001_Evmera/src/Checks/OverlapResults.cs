using UnityEngine;

namespace Evmera.Checks
{
    /// <summary>
    /// Per-target outcome of one frame's overlap check, indexed like the target array.
    /// </summary>
    internal class OverlapResults : IResults
    {
        /// <summary>
        /// Binary value to check whether an Ad is visible at a given moment.
        /// </summary>
        public bool isVisible { get; set; }

        /// <summary>
        /// normalized value [0,1] that represent current weight in exposing Ad.
        /// </summary>
        public float durationFactor { get; set; }

        /// <summary>
        /// normalized value [0,1] of percent of the Ad visible.
        /// </summary>
        public float visibilityFactor { get; set; }

        /// <summary>
        /// is the Ad visible in both eyes, Not used in AR version.
        /// </summary>
        public bool visibleInBothEyes { get; set; }

        public Vector3[] worldPoints { get; set; }
        public Vector3[] localPoints { get; set; }

        public override string ToString()
        {
            // Throws if either point array is null, as it is on results that never became visible.
            return string.Format(
                "isVisible: {0}, durationFactor: {1}, visibilityFactor: {2}, visibleInBothEyes: {3}, worldPoints: {4}, localPoints: {5}",
                isVisible, durationFactor, visibilityFactor, visibleInBothEyes, worldPoints.Length,
                localPoints.Length);
        }
    }
}
