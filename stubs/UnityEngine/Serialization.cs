// Stand-in engine internals: Unity's script messages found by name (public or not, as Unity does),
// the default values Unity's serializer gives serialized fields, and Instantiate's deep copy of a
// hierarchy with references inside the clone remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.Events;

namespace UnityEngine.Hosting
{
    internal static class Messages
    {
        internal sealed class Set
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnTriggerEnter;
        }

        static readonly Dictionary<Type, Set> cache = new Dictionary<Type, Set>();

        internal static Set For(MonoBehaviour b)
        {
            if (b.messages != null) return b.messages;
            Set s;
            Type t = b.GetType();
            if (!cache.TryGetValue(t, out s))
            {
                s = new Set
                {
                    Awake = Find(t, "Awake", 0),
                    OnEnable = Find(t, "OnEnable", 0),
                    Start = Find(t, "Start", 0),
                    Update = Find(t, "Update", 0),
                    LateUpdate = Find(t, "LateUpdate", 0),
                    OnDisable = Find(t, "OnDisable", 0),
                    OnDestroy = Find(t, "OnDestroy", 0),
                    OnApplicationQuit = Find(t, "OnApplicationQuit", 0),
                    OnTriggerEnter = Find(t, "OnTriggerEnter", 1),
                };
                cache[t] = s;
            }
            b.messages = s;
            return s;
        }

        internal static MethodInfo Find(Type t, string name, int parameters)
        {
            for (Type x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType)
            {
                foreach (MethodInfo m in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) return m;
            }
            return null;
        }

        internal static object Call(MonoBehaviour b, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>A parameterless message as a delegate, for those that run every frame (Update).</summary>
        internal static Action Bind(MonoBehaviour b, MethodInfo m)
        {
            if (m.ReturnType != typeof(void)) return () => Call(b, m);
            var a = (Action)Delegate.CreateDelegate(typeof(Action), b, m);
            return () =>
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            };
        }

        internal static object Invoke(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = Find(b.GetType(), name, arg == null ? 0 : 1) ?? Find(b.GetType(), name, 0);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called."); return null; }
            return Call(b, m, m.GetParameters().Length == 0 ? new object[0] : new[] { arg });
        }

        internal static void Send(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = Find(b.GetType(), name, arg == null ? 0 : 1) ?? Find(b.GetType(), name, 0);
            if (m != null) Call(b, m, m.GetParameters().Length == 0 ? new object[0] : new[] { arg });
        }
    }

    internal static class Serialization
    {
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        /// <summary>Whether a field's state belongs to the engine (copied whole) rather than to a script.</summary>
        internal static bool IsEngineField(FieldInfo f)
        {
            Type d = f.DeclaringType;
            return d.Assembly == engineAssembly && d.Namespace != null && d.Namespace.StartsWith("UnityEngine");
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (Type x = t; x != null && x != typeof(Object) && x != typeof(object); x = x.BaseType)
                foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>Gives a script's serialized fields the values Unity's serializer gives them: "" for strings, empty arrays and lists, new events and serializable classes.</summary>
        internal static void InitializeSerializedFields(object target) { Initialize(target, 0); }

        static void Initialize(object target, int depth)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (IsEngineField(f) || !IsSerialized(f) || f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) value = Activator.CreateInstance(t, true);
                else if (IsSerializableClass(t) && !t.IsAbstract)
                {
                    value = Activator.CreateInstance(t, true);
                    Initialize(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        /// <summary>Copies an object's state onto its clone; references to objects in the map point at their copies.</summary>
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) continue;
                bool engine = IsEngineField(f);
                if (!engine && !IsSerialized(f)) continue;
                object v = f.GetValue(src);
                if (!engine && !IsSerializableValue(f.FieldType)) continue;
                f.SetValue(dst, Copy(v, map, engine));
            }
        }

        static bool IsSerializableValue(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Assembly == engineAssembly || t.IsSerializable;
            if (t.IsArray) return IsSerializableValue(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableValue(t.GetGenericArguments()[0]);
            // Dictionaries pass here too, so Instantiate copies the entries of a script's
            // Dictionary field into the clone through Copy's dictionary branch; Unity's serializer
            // skips dictionaries, so the field on a Unity clone keeps only what its field
            // initializer made.
            return IsSerializableClass(t);
        }

        internal static object Copy(object v, Dictionary<Object, Object> map, bool engine)
        {
            if (v == null) return null;
            var o = v as Object;
            if (o != null) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            var ev = v as UnityEventBase;
            if (ev != null) return ev.CloneFor(map);
            var array = v as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, engine), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) list.Add(Copy(item, map, engine));
                return list;
            }
            var dict = v as IDictionary;
            if (dict != null && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[e.Key] = Copy(e.Value, map, engine);
                return copy;
            }
            if (engine) return v;
            object obj = FormatterServices.GetUninitializedObject(t);
            CopyFields(v, obj, map);
            return obj;
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            var go = original as GameObject;
            var comp = original as Component;
            if (go == null && comp == null)
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                Serialization.CopyFields(original, asset, new Dictionary<Object, Object>());
                asset.name = original.name + "(Clone)";
                return asset;
            }
            GameObject source = go ?? comp.gameObject;
            var map = new Dictionary<Object, Object>();
            Engine.BeginConstruction();
            GameObject root;
            try
            {
                root = CloneObject(source, null, map);
                root.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                    if (pair.Key is Component) Serialization.CopyFields(pair.Key, pair.Value, map);
            }
            finally { Engine.EndConstruction(); }
            return go != null ? root : map[comp];
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.name = c.name;
                copy.Attach(nc);
                map[c] = nc;
                var mb = nc as MonoBehaviour;
                if (mb != null) Engine.OnComponentAdded(mb);
            }
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            else if (copy.sceneData != null) copy.sceneData.roots.Add(copy);
            foreach (Transform child in source.transform.children.ToArray())
                CloneObject(child.gameObject, copy.transform, map);
            return copy;
        }
    }
}
