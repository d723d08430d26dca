using UnityEngine;

namespace Evmera.Communication.Models
{
    /// <summary>
    /// Tunable values for the targets and checks managers, filled from the settings payload; names
    /// must match the JSON keys.
    /// </summary>
    public class Settings
    {
        // TargetsManager
        public double heartbeatDelay { set; get; }
        public double maxAngleForClick { set; get; }
        public double timeoutDuration { set; get; }
        public double vrMinimalOverlapArea { set; get; }         // - The minimum amount of cover that an object can have to be considered as a potential occluding object
        public double vrMaximumOverlapArea { set; get; }         // - The maximum amount of cover that an object can have to be considered as a potential occluding object
        public double arMinimalOverlapArea { set; get; }         // - The minimum amount of cover that an object can have to be considered as a potential occluding object
        public double arMaximumOverlapArea { set; get; }         // - The maximum amount of cover that an object can have to be considered as a potential occluding object
        /// <summary>
        /// Applies to VR mode; arMaxMinOverlapDifference is the AR counterpart.
        /// </summary>
        public double vrMaxMinOverlapDifference { set; get; }    // - The maximum a surface can overlap the ad, while the ad only overlaps its minimum overlap area of the surface, before the surface is considered to fully overlap the ad.
        public double arMaxMinOverlapDifference { set; get; }    // - The maximum a surface can overlap the ad, while the ad only overlaps its minimum overlap area of the surface, before the surface is considered to fully overlap the ad.
        /// <summary>
        /// With a factor of 0 the local points do not spread out at all.
        /// </summary>
        public double localPointsScale { set; get; }             // - A factor in the range [0,inf) for scaling the local point distribution. The larger this factor is, the more the points will spread out.
        public double minimalVisibility { set; get; }
        public double durationBestCase { set; get; }
        public double durationWorstCase { set; get; }
        public double durationFactor { set; get; }
        /// <summary>
        /// Expressed in degrees, unlike the other doubles here, which carry no unit.
        /// </summary>
        public double humanFov { set; get; }                    // - Viewing angle of a human (degrees)

        // CheckManager
        public double defaultVisibilityFactor { set; get; }
        public double defaultOccludingFactor { set; get; }
        public double updateCanvasInterval { set; get; }
        public double upperBound { set; get; }
        public double lowerBound { set; get; }
        public double angleSpan { set; get; }                                       // - angle span for clustering points
        /// <summary>
        /// A count of points, hence int where the other thresholds are double.
        /// </summary>
        public int minimumAllowedVisiblePoints { set; get; }                        // - The minimum allowed number of points to be visible
        public double minimumAllowedBlockingOpacity { set; get; }                   // - Opacity of blocking objects (if it is less than X), ad is visible automatically
        public double impressionDuration { set; get; }                              // - Duration of valid impression
        public double minimumLightFactor { set; get; }                              // - minimum amount of dark to consider the ad visible if visible above X
        public double maximumLightFactor { set; get; }                              // - maximum amount of light to not consider the ad visible if visible above X
        public double playButtonScale { set; get; }
        public double visibilityCheckInterval { set; get; }
        public double overlapCheckInterval { set; get; }
    }

    /// <summary>
    /// Wraps the settings payload together with its version number.
    /// </summary>
    internal sealed class SettingsInfo
    {
        public int version { get; set; }
        public Settings fields { get; set; }
    }
}
