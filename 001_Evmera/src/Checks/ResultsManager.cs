/*
 * Accumulates check results per id in two records: a segment record that lives from Subscribe to
 * Unsubscribe and is reset whenever a check is rejected, and a totals record that outlives
 * Unsubscribe until Clear. Add runs each overlap or visibility result through an approval test,
 * folds it into both records, and grows the segment's time. Once that time passes
 * IMPRESSION_DURATION, Add posts one image impression per totals record and raises
 * OnViewRegistered once per segment record. Unsubscribe folds the segment into the totals and
 * queues a summary. Queued summaries are posted together after rendering or on destroy.
 */
using System;
using System.Collections.Generic;

using Evmera.Communication;
using Evmera.Communication.Models;

using UnityEngine;

namespace Evmera.Checks
{
    internal static class ResultsManager
    {
        /// <summary>
        /// Raised the first time a segment record passes approval, with the id and the totals'
        /// viewedCount from before it is incremented, so an id's first view reports 0.
        /// </summary>
        public static event Action<string, int> OnViewRegistered;

        /// <summary>
        /// Running sums for one subscribed segment. The + operators that take a check result return
        /// a new instance built from a copy of the left side, so the caller must store the returned
        /// object; later Done, AddDuration and AddFirstDuration calls change whichever instance is
        /// stored.
        /// </summary>
        class Results
        {
            public float durationFactorSum { get; private set; }
            public float visibilityFactor { get; private set; }
            public float grayscaleDifferenceSum { get; private set; }
            public int blockingOpacityPointsCount { get; private set; }
            public float blockingOpacitySum { get; private set; }
            public int visiblePointsCount { get; private set; }
            public int visibilityChecksCount { get; private set; }
            public int overlapChecksCount { get; private set; }
            public float duration { get; private set; }
            public float firstDuration { get; private set; }

            /// <summary>
            /// Turns true on the first Done and then stays true, because Reset does not clear
            /// doneCount.
            /// </summary>
            public bool isViewed => doneCount > 0;

            int doneCount;

            public void AddDuration(float durationFactor, float duration)
            {
                // Time is scaled by the inverse of the factor, so a factor below 1 makes each step
                // count for more than its real length.
                this.duration += duration / durationFactor;
            }

            /// <summary>
            /// Fed with Time.unscaledDeltaTime on each approved check, not with the duration passed
            /// to Add.
            /// </summary>
            public void AddFirstDuration(float unscaledDeltaTime)
            {
                this.firstDuration += unscaledDeltaTime;
            }

            public void Done()
            {
                doneCount++;
            }

            public override string ToString()
            {
                return string.Format("visiblePointsCount: {0}, blockingOpacitySum: {1}, blockingOpacityPointsCount: {2}, grayscaleDifferenceSum: {3}",
                    visiblePointsCount, blockingOpacitySum, blockingOpacityPointsCount, grayscaleDifferenceSum);
            }

            /// <summary>
            /// Starts a new segment after a rejected check. doneCount and firstDuration are kept,
            /// so a segment that was once viewed stays viewed, and its first-view time keeps
            /// growing across resets.
            /// </summary>
            public void Reset()
            {
                durationFactorSum = 0;
                visibilityFactor = 0;
                grayscaleDifferenceSum = 0;
                blockingOpacityPointsCount = 0;
                blockingOpacitySum = 0;
                visiblePointsCount = 0;
                visibilityChecksCount = 0;
                overlapChecksCount = 0;
                duration = 0;
            }

            void CopyFrom(Results from)
            {
                durationFactorSum = from.durationFactorSum;
                visibilityFactor = from.visibilityFactor;
                grayscaleDifferenceSum = from.grayscaleDifferenceSum;
                blockingOpacityPointsCount = from.blockingOpacityPointsCount;
                blockingOpacitySum = from.blockingOpacitySum;
                visiblePointsCount = from.visiblePointsCount;
                visibilityChecksCount = from.visibilityChecksCount;
                overlapChecksCount = from.overlapChecksCount;
                duration = from.duration;
                doneCount = from.doneCount;
                firstDuration = from.firstDuration;
            }

            public static Results operator +(Results a, Results b)
            {
                Results result = new Results();
                result.visiblePointsCount = a.visiblePointsCount + b.visiblePointsCount;
                result.blockingOpacityPointsCount = a.blockingOpacityPointsCount + b.blockingOpacityPointsCount;
                result.blockingOpacitySum = a.blockingOpacitySum + b.blockingOpacitySum;
                result.durationFactorSum = a.durationFactorSum + b.durationFactorSum;
                result.visibilityFactor = a.visibilityFactor + b.visibilityFactor;
                result.grayscaleDifferenceSum = a.grayscaleDifferenceSum + b.grayscaleDifferenceSum;
                result.visibilityChecksCount = a.visibilityChecksCount + b.visibilityChecksCount;
                result.overlapChecksCount = a.overlapChecksCount + b.overlapChecksCount;
                result.doneCount = a.doneCount + b.doneCount;
                result.duration = a.duration + b.duration;
                return result;
            }

            /// <summary>
            /// Counts one visibility check and adds its point counts and sums; the overlap fields
            /// carry over unchanged through CopyFrom.
            /// </summary>
            public static Results operator +(Results a, VisibilityResults b)
            {
                Results result = new Results();
                result.CopyFrom(a);
                result.visibilityChecksCount++;
                result.visiblePointsCount = a.visiblePointsCount + b.visiblePointsCount;
                result.blockingOpacityPointsCount = a.blockingOpacityPointsCount + b.blockingOpacityPointsCount;
                result.blockingOpacitySum = a.blockingOpacitySum + b.blockingOpacitySum;
                result.grayscaleDifferenceSum = a.grayscaleDifferenceSum + b.grayscaleDifferenceSum;
                return result;
            }

            /// <summary>
            /// Counts one overlap check and adds its duration and visibility factors;
            /// SendImpression and the duration scaling in Add later divide these sums by
            /// overlapChecksCount.
            /// </summary>
            public static Results operator +(Results a, OverlapResults b)
            {
                Results result = new Results();
                result.CopyFrom(a);
                result.overlapChecksCount++;
                result.durationFactorSum = a.durationFactorSum + b.durationFactor;
                result.visibilityFactor = a.visibilityFactor + b.visibilityFactor;
                return result;
            }
        }

        /// <summary>
        /// Lifetime figures for one id, kept across Unsubscribe and later Subscribe calls until
        /// Clear.
        /// </summary>
        class TotalResults
        {
            float overlapSum;
            DateTime startTime;
            int overlapChecksCount;

            public float totalViewedTime { get; private set; }

            /// <summary>
            /// Seconds since construction. CopyFrom carries startTime over, so the copies made by
            /// the + operators keep the first start time.
            /// </summary>
            public float totalLiveTime => (float) (DateTime.UtcNow - startTime).TotalSeconds;

            /// <summary>
            /// Mean of the visibility factors from overlap checks; for example, 0.4 and 0.8 give
            /// 0.6.
            /// </summary>
            public float averageOverlap => overlapSum / overlapChecksCount;

            /// <summary>
            /// Highest visibility factor seen. It starts at 0, so only positive factors raise it.
            /// </summary>
            public float maxOverlap { get; private set; }

            public float firstDuration { get; private set; }

            public int viewedCount { get; private set; }

            /// <summary>
            /// An impression is allowed only while no segment of this id has been viewed.
            /// </summary>
            public bool canSendImpression => viewedCount == 0;

            /// <summary>
            /// A summary is queued only for ids with at least one viewed segment.
            /// </summary>
            public bool canSendSummary => viewedCount > 0;

            /// <summary>
            /// The first-view time is set only once; after SetFirstDuration with a positive value
            /// this turns false.
            /// </summary>
            public bool canSetFirstDuration => firstDuration <= 0;

            public TotalResults()
            {
                startTime = DateTime.UtcNow;
            }

            public void Viewed()
            {
                viewedCount++;
            }

            public void SetFirstDuration(float duration)
            {
                this.firstDuration = duration;
            }

            public void AddTotalViewedTime(float duration)
            {
                this.totalViewedTime += duration;
            }

            void CopyFrom(TotalResults from)
            {
                this.totalViewedTime = from.totalViewedTime;
                this.maxOverlap = from.maxOverlap;
                this.firstDuration = from.firstDuration;
                this.viewedCount = from.viewedCount;
                this.overlapSum = from.overlapSum;
                this.startTime = from.startTime;
                this.overlapChecksCount = from.overlapChecksCount;
            }

            public static TotalResults operator +(TotalResults a, OverlapResults b)
            {
                TotalResults result = new TotalResults();
                result.CopyFrom(a);
                result.overlapChecksCount++;
                result.overlapSum += b.visibilityFactor;
                result.maxOverlap = b.visibilityFactor > result.maxOverlap ? b.visibilityFactor : result.maxOverlap;
                return result;
            }

            /// <summary>
            /// Visibility checks leave the totals as they were; only a copy is returned.
            /// </summary>
            public static TotalResults operator +(TotalResults a, VisibilityResults b)
            {
                TotalResults result = new TotalResults();
                result.CopyFrom(a);
                return result;
            }
        }

        /// <summary>
        /// Holds segment records for subscribed ids only; Add and Unsubscribe test membership here.
        /// </summary>
        private static Dictionary<string, Results> resultsHolder = new Dictionary<string, Results>();
        /// <summary>
        /// Totals stay after their segment record is removed, so repeated subscriptions of one id
        /// share a single live time and view count.
        /// </summary>
        private static Dictionary<string, TotalResults> totalResultsHolder = new Dictionary<string, TotalResults>();
        /// <summary>
        /// Summaries queued by Unsubscribe wait here until the next flush in OnAfterRendering.
        /// </summary>
        private static List<RequestSummaryPostImpression.Summary> pendingSummaryRequests = new List<RequestSummaryPostImpression.Summary>();

        /// <summary>
        /// Runs on first use of the class and hooks the flush to CustomUpdateManager's static
        /// after-rendering and destroy events.
        /// </summary>
        static ResultsManager()
        {
            CustomUpdateManager.onStaticAfterRenderingUpdateEvent += OnAfterRendering;
            CustomUpdateManager.onStaticDestroyEvent += OnDestroy;
        }

        static void OnDestroy()
        {
            // Flushes any summaries that are still queued.
            OnAfterRendering();
        }

        static void OnAfterRendering()
        {
            if (pendingSummaryRequests.Count > 0)
            {
                // Each flush makes one batched post, and the list is cleared afterwards so no
                // summary is posted twice.
                CommunicationManager.PostSummary(pendingSummaryRequests.ToArray());
                pendingSummaryRequests.Clear();
            }
        }

        /// <summary>
        /// Returns whether the result was approved and folded in. If the segment's time then
        /// exceeds IMPRESSION_DURATION, Add posts the impression when the totals have no view yet.
        /// On the segment's first such pass it also raises OnViewRegistered and counts a view, then
        /// marks the segment done.
        /// </summary>
        public static bool Add(string id, IResults result, float duration)
        {
            if (!resultsHolder.ContainsKey(id))
            {
                return false;
            }

            TotalResults totalResults;
            // results and totalResults come back as the instances now stored in the holders, so
            // Viewed and Done below change the stored records.
            bool added = Add(id, result, out Results results, out totalResults, duration);
            if (added && Approve(results))
            {
                if (totalResults.canSendImpression)
                {
                    SendImpression(id, results);
                }
                if (!results.isViewed)
                {
                    OnViewRegistered?.Invoke(id, totalResults.viewedCount);
                    totalResults.Viewed();
                }
                results.Done();
            }
            return added;
        }

        /// <summary>
        /// Drops all segment and totals records; queued summaries stay for the next flush.
        /// </summary>
        public static void Clear()
        {
            resultsHolder.Clear();
            totalResultsHolder.Clear();
        }

        private static void SendImpression(string id, Results result)
        {
            // With no blocking points or no visible points that average is 0. A segment's time
            // counts only after an overlap check, so overlapChecksCount is never 0 here.
            var averageBlockingOpacity = result.blockingOpacityPointsCount > 0 ? result.blockingOpacitySum / result.blockingOpacityPointsCount : 0f;
            var differenceGrayscale = result.visiblePointsCount > 0 ? result.grayscaleDifferenceSum / result.visiblePointsCount : 0f;
            // Example: visibility factors summing to 1.5 over 3 overlap checks give a visibility
            // of 0.5.
            var visibility = result.visibilityFactor / result.overlapChecksCount;
            CommunicationManager.PostImageImpression(id, averageBlockingOpacity, visibility, differenceGrayscale);
        }

        /// <summary>
        /// Builds the summary from the totals: bounceBack carries the number of viewed segments,
        /// and the times go through Converter before the summary is queued.
        /// </summary>
        private static void AddSummary(string id, TotalResults result)
        {
            RequestSummaryPostImpression.Summary summary = new RequestSummaryPostImpression.Summary();
            summary.adId = id;
            summary.totalViewTime = Converter.SecondsToMilliseconds(result.totalViewedTime);
            summary.totalLiveTime = Converter.SecondsToMilliseconds(result.totalLiveTime);
            summary.lengthOfRegisteredViewSegment = Converter.SecondsToMilliseconds(result.firstDuration);
            summary.averageFOV = Converter.ToRequestInt(result.averageOverlap);
            summary.maxFOV = Converter.ToRequestInt(result.maxOverlap);
            summary.bounceBack = result.viewedCount;
            pendingSummaryRequests.Add(summary);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the id is already subscribed. The totals are
        /// created only on an id's first subscription, so its live time is measured from then.
        /// </summary>
        public static void Subscribe(string id)
        {
            Results result = new Results();
            resultsHolder.Add(id, result);
            if (!totalResultsHolder.ContainsKey(id))
            {
                TotalResults totalResult = new TotalResults();
                totalResultsHolder.Add(id, totalResult);
            }
        }

        /// <summary>
        /// Ignores ids that are not subscribed. The segment's time is folded into the totals
        /// before the summary is queued.
        /// </summary>
        public static void Unsubscribe(string id)
        {
            if (!resultsHolder.ContainsKey(id))
            {
                return;
            }
            TotalResults totalResult = totalResultsHolder[id];
            Results result = resultsHolder[id];
            totalResult.AddTotalViewedTime(result.duration);
            // The first-view time comes from the first viewed segment; once it is positive, later
            // segments do not replace it.
            if (result.isViewed && totalResult.canSetFirstDuration)
            {
                totalResult.SetFirstDuration(result.firstDuration);
            }
            if (totalResult.canSendSummary)
            {
                AddSummary(id, totalResult);
            }
            // Only the segment record is removed; the totals stay for a later Subscribe.
            resultsHolder.Remove(id);
        }

        /// <summary>
        /// A rejected check ends the segment: its time is added to the totals, its first-view time
        /// is recorded if it was viewed, and it is reset. An accepted check is folded into both
        /// records, and the new instances are written back to the holders.
        /// </summary>
        private static bool Add(string id, IResults result, out Results sumResults, out TotalResults totalResults, float duration)
        {
            sumResults = resultsHolder[id];
            totalResults = totalResultsHolder[id];
            if (!Approve(result))
            {
                if (sumResults.isViewed && totalResults.canSetFirstDuration)
                {
                    totalResults.SetFirstDuration(sumResults.firstDuration);
                }
                totalResults.AddTotalViewedTime(sumResults.duration);
                sumResults.Reset();
                return false;
            }
            sumResults = AddResults(sumResults, result);
            totalResults = AddResults(totalResults, result);
            var fixedDeltaTime = Time.unscaledDeltaTime;
            // Time counts from the segment's first overlap check, which gives the duration factor.
            if (sumResults.overlapChecksCount > 0)
            {
                // Example: a factor sum of 1.5 over 3 checks averages 0.5, so a duration of 0.1
                // adds 0.2 s to the segment.
                var averageDurationFactor = sumResults.durationFactorSum / sumResults.overlapChecksCount;
                sumResults.AddDuration(averageDurationFactor, duration);
            }
            sumResults.AddFirstDuration(fixedDeltaTime);
            resultsHolder[id] = sumResults;
            totalResultsHolder[id] = totalResults;
            return true;
        }

        /// <summary>
        /// IResults of any other type pass through unchanged.
        /// </summary>
        private static Results AddResults(Results sumResult, IResults result)
        {
            if (result is OverlapResults)
            {
                sumResult += result as OverlapResults;
            }
            else if (result is VisibilityResults)
            {
                sumResult += result as VisibilityResults;
            }
            return sumResult;
        }

        private static TotalResults AddResults(TotalResults totalResults, IResults result)
        {
            if (result is OverlapResults)
            {
                totalResults += result as OverlapResults;
            }
            else if (result is VisibilityResults)
            {
                totalResults += result as VisibilityResults;
            }
            return totalResults;
        }

        private static bool Approve(IResults result)
        {
            if (result is OverlapResults)
            {
                return Approve(result as OverlapResults);
            }
            else if (result is VisibilityResults)
            {
                return Approve(result as VisibilityResults);
            }
            // Any other IResults type is rejected, which makes Add reset the segment.
            return false;
        }

        private static bool Approve(OverlapResults result)
        {
            // An overlap check is accepted only when its isVisible flag is set.
            return result.isVisible;
        }

        /// <summary>
        /// Accepts when three tests pass. The mean grayscale difference per visible point must lie
        /// strictly between MINIMUM_LIGHT_FACTOR and MAXIMUM_LIGHT_FACTOR. There must be at least
        /// MINIMUM_ALLOWED_VISIBLE_POINTS visible points. The blocking sum divided by the visible
        /// point count must not exceed MINIMUM_ALLOWED_BLOCKING_OPACITY.
        /// </summary>
        private static bool Approve(VisibilityResults result)
        {
            var differenceGrayscale = result.grayscaleDifferenceSum / result.visiblePointsCount;
            var crosshadingGrayscale = differenceGrayscale > Constants.ResultsManager.MINIMUM_LIGHT_FACTOR;
            crosshadingGrayscale &= differenceGrayscale < Constants.ResultsManager.MAXIMUM_LIGHT_FACTOR;
            bool blockingOpacity = true;
            // With no blocking points, or a blocking sum of 0, the blocking test passes outright.
            if (result.blockingOpacityPointsCount > 0 && result.blockingOpacitySum > 0)
            {
                blockingOpacity = (result.blockingOpacitySum) / (result.visiblePointsCount) <= Constants.ResultsManager.MINIMUM_ALLOWED_BLOCKING_OPACITY;
            }
            bool approve = result.visiblePointsCount >= Constants.ResultsManager.MINIMUM_ALLOWED_VISIBLE_POINTS;
            approve &= blockingOpacity;
            approve &= crosshadingGrayscale;
            return approve;
        }

        private static bool Approve(Results result)
        {
            // The comparison is strict, so a segment at exactly IMPRESSION_DURATION is not yet
            // approved.
            return result.duration > Constants.ResultsManager.IMPRESSION_DURATION;
        }
    }
}
