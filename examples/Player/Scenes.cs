// Registers every scene builder of the Player: a static method marked [Scene("name")] creates the
// objects of that scene, as Unity would load them from the scene file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Hosting;

namespace Player
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class SceneAttribute : Attribute
    {
        public readonly string Name;
        public SceneAttribute(string name) { Name = name; }
    }

    /// <summary>Marks a static method (Transform root) that adds its job's objects to another group's scene.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class SceneExtensionAttribute : Attribute
    {
        public readonly string Name;
        public SceneExtensionAttribute(string name) { Name = name; }
    }

    public static class Scenes
    {
        /// <summary>The Player's static methods, each with the attributes of type T it carries; read once.</summary>
        static IEnumerable<KeyValuePair<MethodInfo, T>> Marked<T>() where T : Attribute
        {
            return methods.SelectMany(m => m.GetCustomAttributes(typeof(T), false).Cast<T>().Select(a => new KeyValuePair<MethodInfo, T>(m, a)));
        }

        static readonly MethodInfo[] methods = typeof(Scenes).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).ToArray();

        static readonly KeyValuePair<MethodInfo, SceneExtensionAttribute>[] extensions = Marked<SceneExtensionAttribute>().ToArray();

        /// <summary>Runs the extensions registered for a scene, under its root object.</summary>
        public static void Extend(string scene, UnityEngine.Transform root)
        {
            foreach (KeyValuePair<MethodInfo, SceneExtensionAttribute> e in extensions)
                if (e.Value.Name == scene) ((Action<UnityEngine.Transform>)Delegate.CreateDelegate(typeof(Action<UnityEngine.Transform>), e.Key))(root);
        }

        public static void RegisterAll()
        {
            foreach (KeyValuePair<MethodInfo, SceneAttribute> s in Marked<SceneAttribute>())
                Engine.RegisterScene(s.Value.Name, (Action)Delegate.CreateDelegate(typeof(Action), s.Key));
        }
    }
}
