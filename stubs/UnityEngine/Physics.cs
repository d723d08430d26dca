// Stand-in for Unity's physics and animation components. Plain: no simulation runs; rigidbody
// settings and animation state are recorded. Trigger messages (OnTriggerEnter) are sent by whatever
// moves objects (the track stand-in) through Collider.NotifyTriggerEnter.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Hosting;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePosition = 14,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public RigidbodyConstraints constraints { get; set; }
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        /// <summary>Sends OnTriggerEnter(other) to the scripts on this collider's object, as a physics step would.</summary>
        public void NotifyTriggerEnter(Collider other)
        {
            if (!gameObject.activeInHierarchy) return;
            foreach (Component c in gameObject.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || !mb.enabled) continue;
                var m = Messages.For(mb).OnTriggerEnter;
                if (m != null) Messages.Call(mb, m, other);
            }
        }
    }

    public class BoxCollider : Collider { }



    public sealed class AnimationClip : Object { }

    public sealed class AnimationState
    {
        public float speed { get; set; } = 1f;
    }

    /// <summary>Plain animation: clips are named entries; Play answers whether the named one is there.</summary>
    public sealed class Animation : Behaviour
    {
        readonly List<AnimationClip> clips = new List<AnimationClip>();
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            clips.Add(clip);
            states[newName] = new AnimationState();
        }

        public AnimationClip GetClip(string name) { return clips.FirstOrDefault(c => c.name == name); }

        public AnimationState this[string name]
        {
            get { AnimationState s; return states.TryGetValue(name, out s) ? s : null; }
        }

        public bool Play(string animation) { return states.ContainsKey(animation); }
    }

    public class Animator : Behaviour { }


}
