// Stand-in for Unity's data access: Resources (the Resources folders copied next to the program:
// text files as TextAsset, images as Texture2D/Sprite, JSON files as ScriptableObjects),
// PlayerPrefs (persisted in a file under the data folder) and JsonUtility (handed on to Newtonsoft.Json
// with Unity's rules: fields only, public or [SerializeField]).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".tga", ".psd" };

        /// <summary>The Resources folders searched, in order; the one beside the program by default.</summary>
        public static readonly List<string> Folders = new List<string> { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") };

        internal static void ClearCache() { cache.Clear(); }

        /// <summary>Resource paths compare without case, as on the devices the app ships to.</summary>
        static string FindFile(string path)
        {
            string wanted = path.Replace('\\', '/').Trim('/');
            foreach (string folder in Folders)
            {
                if (!Directory.Exists(folder)) continue;
                string stem = Path.GetFileName(wanted);
                string found = FindDirectory(folder, wanted.Contains("/") ? wanted.Substring(0, wanted.LastIndexOf('/')) : "");
                if (found == null) continue;
                foreach (string file in Directory.GetFiles(found).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (file.EndsWith(".meta")) continue;
                    if (string.Equals(Path.GetFileNameWithoutExtension(file), stem, StringComparison.OrdinalIgnoreCase)) return file;
                }
            }
            return null;
        }

        static string FindDirectory(string root, string relative)
        {
            string current = root;
            if (relative.Length == 0) return current;
            foreach (string part in relative.Split('/'))
            {
                string next = Directory.GetDirectories(current).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        static Type DefaultType(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (imageExtensions.Contains(ext)) return typeof(Texture2D);
            if (ext == ".shader") return typeof(Shader);
            if (ext == ".compute") return typeof(ComputeShader);
            return typeof(TextAsset);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path.Replace('\\', '/').Trim('/').ToLowerInvariant() + "|" + systemTypeInstance.FullName;
            Object cached;
            if (cache.TryGetValue(key, out cached) && cached) return cached;
            string file = FindFile(path);
            if (file == null) return null;
            Type type = systemTypeInstance == typeof(Object) ? DefaultType(file) : systemTypeInstance;
            Object asset = Create(file, type);
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
                cache[key] = asset;
            }
            return asset;
        }

        static Object Create(string file, Type type)
        {
            byte[] bytes = File.ReadAllBytes(file);
            bool image = imageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
            if (type == typeof(TextAsset)) return new TextAsset(bytes);
            if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                if (!image) return null;
                var tex = new Texture2D(2, 2);
                tex.name = Path.GetFileNameWithoutExtension(file);
                tex.LoadImage(bytes);
                if (type != typeof(Sprite)) return tex;
                // The sprite always covers the whole texture, with a centred pivot and 100 pixels
                // per unit, whereas Unity builds a loaded sprite from its import settings.
                return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                // The object's fields are filled from the file read as JSON text, whereas Unity
                // loads a ScriptableObject from its serialized asset.
                JsonUtility.FromJsonOverwrite(new TextAsset(bytes).text, so);
                return so;
            }
            if (type == typeof(Shader) || type == typeof(ComputeShader) || type == typeof(Mesh) || type == typeof(AnimationClip))
                return (Object)Activator.CreateInstance(type, true);
            // No material data is read from the file; a new material is made with the shader that
            // Shader.Find returns for the file's own name. Unity instead loads the material asset
            // with its saved shader and properties.
            if (type == typeof(Material)) return new Material(Shader.Find(Path.GetFileNameWithoutExtension(file)));
            return null;
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        static string FilePath { get { return Path.Combine(Engine.DataPath, "PlayerPrefs.json"); } }

        internal static void Load()
        {
            values.Clear();
            if (!File.Exists(FilePath)) return;
            JObject root = JObject.Parse(File.ReadAllText(FilePath));
            foreach (JProperty p in root.Properties())
            {
                JToken v = p.Value;
                if (v.Type == JTokenType.Integer) values[p.Name] = v.Value<int>();
                else if (v.Type == JTokenType.Float) values[p.Name] = v.Value<float>();
                else values[p.Name] = v.Value<string>();
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Engine.DataPath);
            var root = new JObject();
            foreach (KeyValuePair<string, object> p in values)
            {
                if (p.Value is float) root[p.Key] = new JValue((double)(float)p.Value);
                else root[p.Key] = JToken.FromObject(p.Value);
            }
            File.WriteAllText(FilePath, root.ToString());
        }

        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value ?? ""; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
    }

    public static class JsonUtility
    {
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Serialization.IsSerialized(f) && !f.DeclaringType.Namespace.StartsWithSafe("UnityEngine")) members.Add(f);
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = Activator.CreateInstance(type, true);
            JsonConvert.PopulateObject(json, target, settings);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        static bool StartsWithSafe(this string s, string prefix) { return s != null && s.StartsWith(prefix); }
    }
}
