using System.Linq;
using UnityEngine;

namespace Evmera.Checks
{
    class OverlapCheckVR : OverlapCheck
    {
        /// <summary>
        /// Read once when the class is first used and needs Camera.main to exist then; later
        /// field-of-view changes are not picked up.
        /// </summary>
        public static float HEAD_SET_FOV = (Camera.main.fieldOfView - 10);//for taking orientation changes

        public OverlapCheckVR(Camera camera) : base(camera)
        {
        }

        /// <summary>
        /// There are two factors that contribute to calculating the value of
        /// multiplyingFactor which is used as multiplier for overlapFactor
        /// (area visible) in a VR setting. These are IncidenceAngle and
        /// ViewingAngle.
        /// </summary>
        protected override float CalculateMultiplyingFactor(Transform cameraTransform)
        {
            float multiplyingFactor =
                CalculateIncidenceAngleFactor(cameraTransform) * CalculateViewingAngleFactor(targetTransform, cameraTransform);

            return multiplyingFactor;
        }

        /// <summary>
        /// There are three factors that determine whether an Ad is a valid impression:
        /// the area (overlap factor), visibility (percent of Ad visible in viewport),
        /// and solid angle (angle used to estimate perspective view).
        /// </summary>
        protected override bool ValidOverlapFactor(ref float overlapFactor, Vector2[] toViewportPoints)
        {
            overlapFactor = CalculateArea(toViewportPoints);

            float minAngle, maxAngle;
            CalculateMinMaxAngle(Camera.main.transform, out minAngle, out maxAngle);

            float visibilityFactor = CalculateVisibilityFactor(maxAngle, minAngle);

            float angle = GetAngleFromForward(targetTransform.position, Camera.main.transform.position,
                Camera.main.transform.forward);

            // The solid-angle estimate falls by 0.034 per degree from 2.3 at the screen centre; at
            // 30 degrees it is 1.28, scaling the area by about 0.41.
            overlapFactor = overlapFactor * ApproximateToSolidAngle(angle) / Mathf.PI;

            if (overlapFactor < Constants.OverlapCheck.MINIMAL_OVERLAP_AREA || visibilityFactor < Constants.OverlapCheck.MINIMAL_VISIBILITY)
            {
                return false;
            }

            return true;
        }

        protected override bool IsInViewport(Vector3 worldPosition)
        {
            float angle = GetAngleFromForward(worldPosition, Camera.main.transform.position,
                Camera.main.transform.forward);

            // Replaces the rectangular viewport test with a cone of half HEAD_SET_FOV around the
            // camera forward.
            return angle < HEAD_SET_FOV / 2;
        }

        /// <summary>
        /// Calculate visibility factor that is used to determine whether an Ad is a valid impression
        /// </summary>
        private static float CalculateVisibilityFactor(float maxAngle, float minAngle)
        {

            float visibilityFactor = Constants.OverlapCheck.DEFAULT_VISIBILITY_FACTOR;

            if (maxAngle > HEAD_SET_FOV / 2)
            {
                if (minAngle > HEAD_SET_FOV / 2)
                {
                    visibilityFactor = 0;
                }
                else
                {
                    float deltaAngle = maxAngle - minAngle;
                    // The share of the sampled angle range that lies inside the cone; with min 10,
                    // max 50 and a half field of 30 it is 20 / 40 = 0.5. Equal angles cannot reach
                    // here, since min would then also be outside.
                    visibilityFactor = (HEAD_SET_FOV / 2 - minAngle) / deltaAngle;
                }

            }

            return visibilityFactor;
        }

        /// <summary>
        /// This method calculates the IncidenceAngle.
        /// At first, we are calculating the contribution of IncidenceAngle the result.
        /// With these values sampled by several check point (or vertex) we find the minimal value between the values.
        /// If everything in the viewport while we will give the value 1 to the contribution of IncidenceAngle factor
        /// otherwise we check for each p point.
        /// If there are more than 60 degree between the center of the Camera and the p, value 0 will be assigned.
        /// </summary>
        private float CalculateIncidenceAngleFactor(Transform cameraTransform)
        {

            float[] anglePoints = getAngleFromCameraArray(cameraTransform);
            float minAnglePoints = anglePoints.Min();

            float coef = 1;

            // Above 40 degrees the angle is scaled by 1.5, so the factor drops from about 0.5 at
            // 40 to 0 at 60, matching the cutoff.
            if (minAnglePoints > 60)
            {
                coef = 0;
            }
            else if (minAnglePoints > 40)
            {
                coef = Mathf.Cos(Mathf.Deg2Rad * (minAnglePoints * 1.5f));
            }
            else if (minAnglePoints > 20)
            {
                coef = Mathf.Cos(Mathf.Deg2Rad * minAnglePoints);
            }

            return coef;
        }

        private static float ApproximateToSolidAngle(float angle)
        {
            // Positive only up to about 67.6 degrees; beyond that the scaled area goes negative
            // and fails the minimum.
            return 2.3f - angle * 0.034f;
        }

        /// <summary>
        /// This method computes the minAngle and maxAngle to the Camera state in the current frame.
        /// </summary>
        private void CalculateMinMaxAngle(Transform cameraTransform, out float minAngle, out float maxAngle)
        {
            float[] angle = getAngleFromCameraArray(cameraTransform);
            minAngle = angle.Min();
            maxAngle = angle.Max();
        }
    }
}
