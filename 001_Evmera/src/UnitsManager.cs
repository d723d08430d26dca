using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evmera.Communication;
using UnityEngine;

namespace Evmera
{
    /// <summary>
    /// Registry of the enabled units: requests ads for them in groups of equal configuration, hands
    /// each unit its answer and counts its activations.
    /// </summary>
    internal static class UnitsManager
    {
        private static readonly List<Unit> pendingUnits = new List<Unit>();

        /// <summary>
        /// Units whose request is under way, with the time it was sent.
        /// </summary>
        private static readonly Dictionary<Unit, float> requestedUnits = new Dictionary<Unit, float>();

        private static readonly Dictionary<Unit, int> activationCounts = new Dictionary<Unit, int>();

        private static readonly List<string> undeactivatedIds = new List<string>();

        static UnitsManager()
        {
            Session.onActivated += OnSessionActivated;
        }

        /// <summary>
        /// Units registered in the same frame go out in one request, once the session is active.
        /// </summary>
        public static void Register(Unit unit)
        {
            pendingUnits.Add(unit);
            if (Session.IsActive)
            {
                CoroutinesHandler.Instance.StartCoroutine(RequestNextFrame());
            }
        }

        public static void Unregister(Unit unit)
        {
            pendingUnits.Remove(unit);
            requestedUnits.Remove(unit);
        }

        public static void Forget(Unit unit)
        {
            activationCounts.Remove(unit);
        }

        public static int UnitActivationCount(Unit unit)
        {
            int count;
            activationCounts.TryGetValue(unit, out count);
            return count;
        }

        public static void ActivateUnit(Unit unit, bool success, string adId, ResourceData data)
        {
            Count(unit);
            unit.Activate(success, adId, data);
        }

        /// <summary>
        /// A new ad replaces the unit's current one; on failure the unit keeps what it shows.
        /// </summary>
        public static void ReActivateUnit(Unit unit, bool success, string adId, ResourceData data)
        {
            Count(unit);
            if (success)
            {
                unit.ReleaseAd();
            }
            unit.Activate(success, adId, data);
        }

        /// <summary>
        /// Tells the server an ad is gone, together with the ids whose deactivation failed before.
        /// </summary>
        public static void Deactivate(string adId)
        {
            undeactivatedIds.Add(adId);
            string[] ids = undeactivatedIds.ToArray();
            undeactivatedIds.Clear();
            CommunicationManager.Deactivate(ids, failed => undeactivatedIds.AddRange(failed));
        }

        public static void ReleaseTimedOut(float timeout)
        {
            foreach (Unit unit in requestedUnits.Where(u => Time.time - u.Value > timeout).Select(u => u.Key).ToArray())
            {
                requestedUnits.Remove(unit);
                unit.LeavePending();
            }
        }

        private static void Count(Unit unit)
        {
            activationCounts[unit] = UnitActivationCount(unit) + 1;
            requestedUnits.Remove(unit);
        }

        private static void OnSessionActivated(bool isActivated)
        {
            if (isActivated)
            {
                RequestPending();
                return;
            }
            foreach (Unit unit in pendingUnits)
            {
                unit.LeavePending();
            }
            pendingUnits.Clear();
        }

        private static IEnumerator RequestNextFrame()
        {
            yield return null;
            RequestPending();
        }

        private static void RequestPending()
        {
            if (!Session.IsActive || pendingUnits.Count == 0)
                return;

            // A new dictionary keeps the groups in the order they were first seen.
            var groups = new Dictionary<string, List<Unit>>();
            foreach (Unit unit in pendingUnits)
            {
                List<Unit> group;
                if (!groups.TryGetValue(unit.configuration.key, out group))
                {
                    group = new List<Unit>();
                    groups.Add(unit.configuration.key, group);
                }
                group.Add(unit);
                requestedUnits[unit] = Time.time;
            }
            Unit[] units = pendingUnits.ToArray();
            pendingUnits.Clear();
            CommunicationManager.Activate(groups, () => ReleaseUnanswered(units));
        }

        /// <summary>
        /// Units the answer left out leave their pending state.
        /// </summary>
        private static void ReleaseUnanswered(Unit[] units)
        {
            foreach (Unit unit in units)
            {
                if (requestedUnits.Remove(unit) && unit != null)
                {
                    unit.LeavePending();
                }
            }
        }
    }
}
