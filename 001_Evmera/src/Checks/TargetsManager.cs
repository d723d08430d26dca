/*
 * Keeps one static list of targets, each pairing an id with a GameObject's MeshRenderer,
 * MeshFilter and main texture and a given material. Subscribe appends, Unsubscribe removes by id,
 * and GetTargets hands out a snapshot.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Evmera.Checks
{
    internal sealed class TargetsManager
    {
        internal sealed class Target
        {
            public string id { get; private set; }
            public Texture texture { get; private set; }
            public Material[] materials { get; private set; }
            public Renderer renderer { get; private set; }
            public MeshFilter filter { get; private set; }
            public Material material { get; private set; }

            /// <summary>
            /// The GameObject must carry a MeshRenderer, since its material's main texture is read
            /// here at once.
            /// </summary>
            public Target(string id, GameObject gameObject, Material material)
            {
                this.id = id;
                renderer = gameObject.GetComponent<MeshRenderer>();
                filter = gameObject.GetComponent<MeshFilter>();
                this.material = material;
                texture = renderer.material.mainTexture;
            }
        }

        private static List<Target> targets = new List<Target>();

        public static Target[] GetTargets()
        {
            // Returns a copy of the list, so callers can iterate while targets are added or
            // removed.
            return targets.ToArray();
        }

        /// <summary>
        /// There is no duplicate check, so subscribing an id twice keeps two targets.
        /// </summary>
        public static void Subscribe(string id, GameObject gameObject, Material material)
        {
            Target target = new Target(id, gameObject, material);
            Add(target);
        }

        /// <summary>
        /// An unknown id is ignored. Only the first match is removed.
        /// </summary>
        public static void Unsubscribe(string id)
        {
            int index = targets.FindIndex(t => t.id == id);
            if (index >= 0)
                targets.RemoveAt(index);
        }

        public static void Clear()
        {
            targets.Clear();
        }

        public static bool IsEmpty()
        {
            return targets.Count == 0;
        }

        private static void Add(Target target)
        {
            targets.Add(target);
        }
    }
}
