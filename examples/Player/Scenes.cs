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

    public static class Scenes
    {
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
