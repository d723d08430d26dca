using UnityEngine;

namespace Evmera.Checks
{
    class OverlapCheckAR : OverlapCheck
    {
        public OverlapCheckAR(Camera camera) : base(camera)
        {
        }

        protected override float CalculateMultiplyingFactor(Transform cameraTransform)
        {
            return CalculateViewingAngleFactor(targetTransform, cameraTransform);
        }

        /// <summary>
        /// Determine whether the area visible is >= MINIMAL_OVERLAP_AREA
        /// If valid duration factor, we have overlapFactor normalized to 1.0f.
        /// </summary>
        protected override bool ValidOverlapFactor(ref float overlapFactor, Vector2[] toViewportPoints)
        {
            // Area is in viewport units, so a quad covering the whole viewport scores 1.
            overlapFactor = CalculateArea(toViewportPoints);

            if (overlapFactor < Constants.OverlapCheck.MINIMAL_OVERLAP_AREA)
            {
                return false;
            }

            return true;
        }
    }
}
