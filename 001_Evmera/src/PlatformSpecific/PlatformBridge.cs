/*
 * Finds the implementation of an interface at runtime. On first access it scans every loaded
 * assembly for a class that implements an interface whose simple name matches T's, creates it with
 * its parameterless constructor and caches it in a static field, one per closed T.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Evmera.PlatformSpecific
{
    public static class PlatformBridge<T>
    {
        private static T platformSpecificInstance;

        public static T Instance
        {
            get
            {
                if(platformSpecificInstance == null)
                {
                    platformSpecificInstance = CreateInstance();
                }
                return platformSpecificInstance;
            }
        }

        private static T CreateInstance()
        {
            string className = typeof(T).Name;

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                try
                {
                    // Assemblies whose types cannot be loaded throw ReflectionTypeLoadException
                    // and are skipped entirely.
                    Type[] types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        // The first match in assembly and type enumeration order wins, and the
                        // lookup compares interface names only.
                        if (type.IsClass && type.GetInterface(className) != null)
                        {
                            return (T)Activator.CreateInstance(type);
                        }
                    }
                }
                catch (ReflectionTypeLoadException)
                {
                }
            }

            // Thrown from the Instance getter on every access while no implementation is found,
            // because nothing gets cached.
            throw new Exception("Evmera plugin can't find class derived from " + className);
        }
    }
}
