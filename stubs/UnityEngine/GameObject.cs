// Stand-in for Unity's GameObject: components, active flags, layers and tags, AddComponent that
// honours [RequireComponent], and the lifecycle calls (Awake, OnEnable, OnDisable) that activation
// triggers, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal SceneData sceneData;
        [NonSerialized] bool activeFlag = true;
        [NonSerialized] internal bool underConstruction;
        [NonSerialized] int layerValue;
        [NonSerialized] string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneData = Engine.SceneForNewObjects;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            Transform t0 = rect ? new RectTransform() : new Transform();
            Attach(t0);
            Engine.RegisterGameObject(this);
            if (sceneData != null) sceneData.roots.Add(this);
            foreach (Type t in components) if (!(t == typeof(Transform) || t == typeof(RectTransform))) AddComponent(t);
        }

        /// <summary>Creates an object for the cloner without a transform; the cloner adds its own.</summary>
        internal GameObject(string name, bool active)
        {
            this.name = name;
            activeFlag = active;
            sceneData = Engine.SceneForNewObjects;
            Engine.RegisterGameObject(this);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeFlag) return false;
                Transform p = components.Count > 0 ? transform.parent : null;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Any int is stored here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get { return layerValue; } set { layerValue = value; } }

        /// <summary>
        /// Any string is taken as the tag and null becomes "Untagged"; Unity instead requires a tag
        /// defined in the Tag Manager and throws for an undefined one.
        /// </summary>
        public string tag { get { return tagValue; } set { tagValue = value ?? "Untagged"; } }

        /// <summary>
        /// A tag that is not defined simply gives false here, while Unity also logs an error for
        /// it.
        /// </summary>
        public bool CompareTag(string tag) { return tagValue == tag; }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            activeFlag = value;
            Engine.RefreshHierarchy(this);
        }

        internal void MoveToScene(SceneData target)
        {
            if (sceneData == target) return;
            if (sceneData != null) sceneData.roots.Remove(this);
            foreach (GameObject g in Hierarchy()) g.sceneData = target;
            if (target != null && transform.parent == null) target.roots.Add(this);
        }

        /// <summary>This object and every descendant, parents before children.</summary>
        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            if (components.Count == 0) yield break;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.Hierarchy()) yield return g;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: " + componentType.Name + " is not a component that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) return Engine.UpgradeToRectTransform(this);
                return transform;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.name = name;
            Attach(c);
            Serialization.InitializeSerializedFields(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject g in Hierarchy())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                T c = g.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Hierarchy().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour) Messages.Send((MonoBehaviour)c, methodName, value);
        }

        public static GameObject Find(string name)
        {
            return Engine.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && Engine.IsAt(g, name));
        }

        internal override void OnEngineDestroy()
        {
            base.OnEngineDestroy();
            foreach (Component c in components) c.destroyed = true;
        }
    }
}
