// Registers every scene builder of the Player: a static method marked [Scene("name")] creates the
// objects of that scene, as Unity would load them from the scene file.
using System;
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
        /// <summary>Runs the extensions registered for a scene, under its root object.</summary>
        public static void Extend(string scene, UnityEngine.Transform root)
        {
            foreach (MethodInfo m in typeof(Scenes).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                foreach (SceneExtensionAttribute a in m.GetCustomAttributes(typeof(SceneExtensionAttribute), false))
                    if (a.Name == scene) ((Action<UnityEngine.Transform>)Delegate.CreateDelegate(typeof(Action<UnityEngine.Transform>), m))(root);
        }

        public static void RegisterAll()
        {
            foreach (MethodInfo m in typeof(Scenes).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                foreach (SceneAttribute a in m.GetCustomAttributes(typeof(SceneAttribute), false))
                {
                    Engine.RegisterScene(a.Name, (Action)Delegate.CreateDelegate(typeof(Action), m));
                }
        }
    }
}
