// Stand-in for the Unity engine's UnityEngine.Object: the root of every engine object, with
// Unity's "destroyed equals null" semantics, Destroy at frame end, Instantiate with references
// remapped inside the clone, and the FindObjectOfType family over active objects of loaded scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Hosting;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int nextInstanceId = 1;

        [NonSerialized] internal int instanceId = nextInstanceId++;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";
        [NonSerialized] HideFlags flags;

        /// <summary>A component's name is its game object's, as in Unity.</summary>
        public string name
        {
            get { var c = this as Component; return c != null && c.owner != null ? c.owner.name : objectName; }
            set { var c = this as Component; if (c != null && c.owner != null) c.owner.name = value; else objectName = value ?? ""; }
        }

        public HideFlags hideFlags
        {
            get { return flags; }
            set { flags = value; }
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null) return false;
            return this == o;
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        /// <summary>Called by the engine when the object is destroyed for good.</summary>
        internal virtual void OnEngineDestroy() { destroyed = true; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MoveToScene(Engine.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.FindLiveObjects(type)) return o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = Engine.FindLiveObjects(type).ToList();
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    /// <summary>Stand-in for Unity's ScriptableObject: a data object, created in code or loaded from a JSON resource.</summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Serialization.InitializeSerializedFields(so);
            return so;
        }
    }
}
