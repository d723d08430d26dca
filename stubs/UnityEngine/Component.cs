// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the component side of the object
// model, the enabled flag that gates Update and raises OnEnable/OnDisable, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public bool CompareTag(string tag) { return owner.CompareTag(tag); }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }

        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        // Engine hooks for built-in components (cameras, canvases); scripts use Unity's messages.
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enableCalled;
        internal virtual bool IsEnabledFlag { get { return true; } }
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineDestroy() { }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.RefreshComponent(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && owner != null && owner.activeInHierarchy; } }

        internal override bool IsEnabledFlag { get { return enabledFlag; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;
        [NonSerialized] internal Messages.Set messages;
        [NonSerialized] internal Action updateCall, lateUpdateCall;

        /// <summary>
        /// As in Unity, the routine runs at once up to its first yield. Only the IEnumerator
        /// overload exists here, and this MonoBehaviour has no StopCoroutine or StopAllCoroutines,
        /// both of which Unity's class offers.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Scheduler.Start(this, routine);
        }

        public void Invoke(string methodName, float time) { Scheduler.Invoke(this, methodName, time); }
    }
}
