// Stand-in for Unity's renderer-side objects. Plain: materials and command buffers store what is set
// on them; compute buffers keep the data set and give it back, nothing is drawn or computed. Textures
// know their size (read from the image bytes).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Hosting;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        bool instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; instanced = false; }
        }

        /// <summary>Like Unity, the first access gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial != null)
                {
                    Material copy = new Material(sharedMaterial);
                    copy.name = sharedMaterial.name + " (Instance)";
                    m_Materials[0] = copy;
                    instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        int[] m_Triangles = new int[0];

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }

        /// <summary>
        /// Empty: this stub keeps no bounds, whereas Unity recomputes the mesh's bounding box from
        /// its vertices.
        /// </summary>
        public void RecalculateBounds() { }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly HashSet<string> globalKeywords = new HashSet<string>();

        public int renderQueue { get; set; } = 2000;

        /// <summary>
        /// Always gives a new shader, even for a name no shader has; Unity returns null when the
        /// shader is not found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }
        /// <summary>
        /// The value is dropped in this stub; Unity stores it as a global shader property.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
            m_RenderQueue = source.m_RenderQueue;
        }

        internal Material() { }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string name, T fallback) { object v; return properties.TryGetValue(name, out v) && v is T ? (T)v : fallback; }

        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
    }

    public sealed class ComputeShader : Object
    {
        public int dispatchCount { get; private set; }

        /// <summary>
        /// Ignores its arguments; Unity binds the buffer to the kernel, so Dispatch here never
        /// touches the buffer's data.
        /// </summary>
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }

        /// <summary>Plain: the GPU work is not done; buffers keep what was set on them.</summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { dispatchCount++; }
    }

    public enum ComputeBufferType
    {
        Default = 0
    }

    /// <summary>A GPU buffer kept in memory as bytes: GetData gives back what SetData put in.</summary>
    public sealed class ComputeBuffer : IDisposable
    {
        byte[] data;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }

        /// <summary>
        /// The buffer type is ignored here; only count times stride bytes are kept.
        /// </summary>
        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            data = new byte[count * stride];
        }

        static byte[] ToBytes(Array values)
        {
            int size = Marshal.SizeOf(values.GetType().GetElementType()) * values.Length;
            var bytes = new byte[size];
            GCHandle h = GCHandle.Alloc(values, GCHandleType.Pinned);
            try { Marshal.Copy(h.AddrOfPinnedObject(), bytes, 0, size); }
            finally { h.Free(); }
            return bytes;
        }

        public void SetData(Array values)
        {
            if (data == null) throw new ObjectDisposedException("ComputeBuffer");
            byte[] bytes = ToBytes(values);
            // Values past the buffer's size are dropped silently here, where Unity throws an
            // ArgumentException for data larger than the buffer.
            Buffer.BlockCopy(bytes, 0, data, 0, Math.Min(bytes.Length, data.Length));
        }

        public void GetData(Array values)
        {
            if (data == null) throw new ObjectDisposedException("ComputeBuffer");
            int size = Math.Min(Marshal.SizeOf(values.GetType().GetElementType()) * values.Length, data.Length);
            GCHandle h = GCHandle.Alloc(values, GCHandleType.Pinned);
            try { Marshal.Copy(data, 0, h.AddrOfPinnedObject(), size); }
            finally { h.Free(); }
        }

        public void Release() { data = null; }
        public void Dispose() { Release(); }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        DXT1 = 10,
        BGRA32 = 14
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
        }

        internal Texture2D() : this(2, 2) { }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            // The native texture pointer is ignored, as are the format and mip flag; Unity wraps
            // the given native texture.
            return new Texture2D(width, height, format, mipChain);
        }

        /// <summary>
        /// Empty: Unity points the texture at the new native object.
        /// </summary>
        public void UpdateExternalTexture(IntPtr nativeTex) { }

        /// <summary>Takes the size of a PNG, JPEG or GIF image; other bytes fail, as Unity's decoder does.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            // Only the size is read from the header; no pixels are decoded, whereas Unity replaces
            // the texture's contents.
            if (!ImageSize.TryRead(data, out w, out h))
            {
                m_Width = m_Height = 8;
                return false;
            }
            m_Width = w;
            m_Height = h;
            return true;
        }
    }

    internal static class ImageSize
    {
        internal static bool TryRead(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] == (byte)'G' && d[1] == (byte)'I' && d[2] == (byte)'F')
            {
                w = d[6] | (d[7] << 8);
                h = d[8] | (d[9] << 8);
                return w > 0 && h > 0;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public enum RenderTextureFormat { Default = 7 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public sealed class RenderSettings : Object
    {
        public static Material skybox { get; set; }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeForwardOpaque = 10,
        BeforeForwardAlpha = 16,
        AfterForwardAlpha = 17
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CameraTarget = 2
    }

    public struct RenderTargetIdentifier
    {
        /// <summary>
        /// Both conversions drop their argument, so every identifier is the same default value;
        /// Unity's keeps the built-in type or name id.
        /// </summary>
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(); }
    }

    /// <summary>Records rendering steps. Executing it is plain: compute dispatches are counted, nothing is drawn.</summary>
    public class CommandBuffer : IDisposable
    {
        readonly List<Action> steps = new List<Action>();

        void Add(Action step) { steps.Add(step); }

        public void Clear() { steps.Clear(); }
        public void Dispose() { Clear(); }

        internal void Execute() { foreach (Action s in steps.ToArray()) s(); }

        /// <summary>
        /// Blit, the temporary texture calls and SetComputeTextureParam record empty steps, so
        /// running the buffer copies and allocates nothing, unlike Unity.
        /// </summary>
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { Add(() => { }); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { Add(() => { }); }
        public void GetTemporaryRT(int nameID, int width, int height) { Add(() => { }); }
        public void ReleaseTemporaryRT(int nameID) { Add(() => { }); }
        public void SetGlobalFloat(string name, float value) { Add(() => Shader.SetGlobalFloat(name, value)); }
        public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, string name, RenderTargetIdentifier rt) { Add(() => { }); }
        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            Add(() => computeShader.Dispatch(kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ));
        }
    }
}
