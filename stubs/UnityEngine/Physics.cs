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
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public RigidbodyConstraints constraints { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public void AddForce(Vector3 force) { }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>Sends OnTriggerEnter(other) to the scripts on this collider's object, as a physics step would.</summary>
        public void NotifyTriggerEnter(Collider other)
        {
            if (!m_Enabled || !gameObject.activeInHierarchy) return;
            foreach (Component c in gameObject.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || !mb.enabled) continue;
                var m = Messages.For(mb).OnTriggerEnter;
                if (m != null) Messages.Call(mb, m, other);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }



    public sealed class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public sealed class AnimationState
    {
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public string name { get { return clip != null ? clip.name : ""; } }
        public AnimationClip clip { get; internal set; }
    }

    /// <summary>Plain animation: clips are named entries; Play records which one plays.</summary>
    public sealed class Animation : Behaviour
    {
        readonly List<AnimationClip> clips = new List<AnimationClip>();
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public string playing { get; private set; }
        public bool isPlaying { get { return playing != null; } }

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            clips.Add(clip);
            states[newName] = new AnimationState { clip = clip };
        }

        public AnimationClip GetClip(string name) { return clips.FirstOrDefault(c => c.name == name); }

        public AnimationState this[string name]
        {
            get { AnimationState s; return states.TryGetValue(name, out s) ? s : null; }
        }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(string animation)
        {
            if (!states.ContainsKey(animation)) return false;
            playing = animation;
            return true;
        }

        public void Stop() { playing = null; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;
        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters.Remove(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void Play(string stateName) { parameters["@state"] = stateName; }
    }


}
