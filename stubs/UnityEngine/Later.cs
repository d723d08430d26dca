// For the stand-ins of outside services (game server, billing, ads, surveys): their answers arrive on a
// later frame, on the main thread, from a hidden object kept across scene loads and made again after a reset.
using System;
using System.Collections.Generic;

namespace UnityEngine.Hosting
{
    internal sealed class Later : MonoBehaviour
    {
        static Later runner;
        static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

        static Later() { Engine.Resetting += () => queue.Clear(); }

        /// <summary>Runs the action in the Update of a frame after the current one.</summary>
        internal static void Call(Action action)
        {
            if (runner == null)
            {
                var go = new GameObject("StandInServices");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                runner = go.AddComponent<Later>();
            }
            queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
        }

        void Update()
        {
            while (queue.Count > 0 && queue[0].Key < Time.frameCount)
            {
                Action a = queue[0].Value;
                queue.RemoveAt(0);
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
