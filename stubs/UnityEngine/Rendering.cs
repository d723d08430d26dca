// Stand-in for Unity's renderer-side objects. Plain: materials, shaders and command buffers store
// what is set on them; compute shaders and buffers keep the data set and give it back, nothing is
// drawn or computed. Textures know their size (read from the image bytes) and keep their pixels.
using System;
using System.Collections.Generic;
using System.Linq;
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
        public int sortingLayerID { get; set; }
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; instanced = false; }
        }

        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }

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

        public Material[] materials { get { Material m = material; return sharedMaterials; } set { sharedMaterials = value; } }

        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Vector3[] v = mf.sharedMesh.vertices;
                var b = new Bounds(transform.TransformPoint(v.Length > 0 ? v[0] : Vector3.zero), Vector3.zero);
                foreach (Vector3 p in v) b.Encapsulate(transform.TransformPoint(p));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        int[] m_Triangles = new int[0];
        Color[] m_Colors = new Color[0];

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])value.Clone(); } }
        public int vertexCount { get { return m_Vertices.Length; } }

        public Bounds bounds
        {
            get
            {
                if (m_Vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(m_Vertices[0], Vector3.zero);
                foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
                return b;
            }
        }

        public void Clear() { m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_Triangles = new int[0]; m_Colors = new Color[0]; }
        public void RecalculateBounds() { }
        public void MarkDynamic() { }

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
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        public int renderQueue { get; set; } = 2000;
        public bool isSupported { get { return true; } }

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
        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static float GetGlobalFloat(string name) { object v; return globals.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { globals[name] = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
            foreach (string k in source.keywords) keywords.Add(k);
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
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public string[] shaderKeywords { get { return keywords.ToArray(); } set { keywords.Clear(); foreach (string k in value) keywords.Add(k); } }

        T Get<T>(string name, T fallback) { object v; return properties.TryGetValue(name, out v) && v is T ? (T)v : fallback; }

        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { properties[name] = (float)value; }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetMatrix(string name, Matrix4x4 value) { properties[name] = value; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        public void CopyPropertiesFromMaterial(Material mat) { foreach (KeyValuePair<string, object> p in mat.properties) properties[p.Key] = p.Value; }
    }

    public sealed class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public int dispatchCount { get; private set; }

        public int FindKernel(string name)
        {
            int i = kernels.IndexOf(name);
            if (i < 0) { kernels.Add(name); i = kernels.Count - 1; }
            return i;
        }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { parameters[kernelIndex + ":" + name] = buffer; }
        public void SetTexture(int kernelIndex, string name, Texture texture) { parameters[kernelIndex + ":" + name] = texture; }
        public void SetFloat(string name, float val) { parameters[name] = val; }
        public void SetInt(string name, int val) { parameters[name] = val; }
        public void SetVector(string name, Vector4 val) { parameters[name] = val; }
        public void SetFloats(string name, params float[] values) { parameters[name] = values; }

        public ComputeBuffer GetBuffer(int kernelIndex, string name)
        {
            object v;
            return parameters.TryGetValue(kernelIndex + ":" + name, out v) ? v as ComputeBuffer : null;
        }

        /// <summary>Plain: the GPU work is not done; buffers keep what was set on them.</summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { dispatchCount++; }
    }

    public enum ComputeBufferType
    {
        Default = 0,
        Raw = 1,
        Append = 2,
        Counter = 4,
        Structured = 16
    }

    /// <summary>A GPU buffer kept in memory as bytes: GetData gives back what SetData put in.</summary>
    public sealed class ComputeBuffer : IDisposable
    {
        byte[] data;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count;
            this.stride = stride;
            data = new byte[count * stride];
        }

        public int count { get; private set; }
        public int stride { get; private set; }
        public bool IsValid() { return data != null; }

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
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12,
        BGRA32 = 14
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); }
    }

    public sealed class Texture2D : Texture
    {
        byte[] encoded;
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            this.format = format;
        }

        internal Texture2D() : this(2, 2) { }

        public TextureFormat format { get; private set; }

        /// <summary>The image file bytes this texture was loaded from, if any.</summary>
        internal byte[] EncodedBytes { get { return encoded; } }

        public static Texture2D whiteTexture { get { return new Texture2D(4, 4) { name = "white" }; } }
        public static Texture2D blackTexture { get { return new Texture2D(4, 4) { name = "black" }; } }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            return new Texture2D(width, height, format, mipChain);
        }

        public void UpdateExternalTexture(IntPtr nativeTex) { }

        /// <summary>Takes the size of a PNG, JPEG or GIF image; other bytes fail, as Unity's decoder does.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ImageSize.TryRead(data, out w, out h))
            {
                m_Width = m_Height = 8;
                return false;
            }
            m_Width = w;
            m_Height = h;
            encoded = data;
            pixels = null;
            return true;
        }

        public void Resize(int width, int height) { m_Width = width; m_Height = height; pixels = null; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        Color[] Pixels { get { return pixels ?? (pixels = Enumerable.Repeat(Color.white, m_Width * m_Height).ToArray()); } }

        public Color GetPixel(int x, int y) { return Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)]; }
        public void SetPixel(int x, int y, Color color) { Pixels[y * m_Width + x] = color; }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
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

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, R8 = 16 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool IsCreated() { return created; }
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static RenderTexture GetTemporary(int width, int height, int depth) { return new RenderTexture(width, height, depth); }
        public static void ReleaseTemporary(RenderTexture temp) { }

        bool created;
    }

    public sealed class RenderSettings : Object
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static Color ambientLight { get; set; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterDepthTexture = 1,
        BeforeDepthNormalsTexture = 2,
        AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4,
        AfterGBuffer = 5,
        BeforeLighting = 6,
        AfterLighting = 7,
        BeforeFinalPass = 8,
        AfterFinalPass = 9,
        BeforeForwardOpaque = 10,
        AfterForwardOpaque = 11,
        BeforeImageEffectsOpaque = 12,
        AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14,
        AfterSkybox = 15,
        BeforeForwardAlpha = 16,
        AfterForwardAlpha = 17,
        BeforeImageEffects = 18,
        AfterImageEffects = 19,
        AfterEverything = 20
    }

    public enum BuiltinRenderTextureType
    {
        PropertyName = -4,
        BufferPtr = -3,
        RenderTexture = -2,
        BindableTexture = -1,
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2,
        Depth = 3,
        DepthNormals = 4
    }

    public struct RenderTargetIdentifier
    {
        internal BuiltinRenderTextureType type;
        internal int nameID;
        internal Texture texture;

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier { type = type }; }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier { type = BuiltinRenderTextureType.PropertyName, nameID = nameID }; }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier { type = BuiltinRenderTextureType.RenderTexture, texture = tex }; }
    }

    /// <summary>Records rendering steps. Executing it is plain: global values are set and compute dispatches are counted, nothing is drawn.</summary>
    public class CommandBuffer : IDisposable
    {
        readonly List<Action> steps = new List<Action>();
        readonly List<string> log = new List<string>();

        public string name { get; set; }
        public int sizeInBytes { get { return steps.Count * 16; } }

        /// <summary>The recorded steps, by name, for the host to inspect.</summary>
        public IList<string> Steps { get { return log.AsReadOnly(); } }

        void Add(string what, Action step) { log.Add(what); steps.Add(step); }

        public void Clear() { steps.Clear(); log.Clear(); }
        public void Release() { Clear(); }
        public void Dispose() { Clear(); }

        internal void Execute() { foreach (Action s in steps.ToArray()) s(); }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { Add("Blit", () => { }); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { Add("Blit", () => { }); }
        public void Blit(Texture source, RenderTargetIdentifier dest) { Add("Blit", () => { }); }
        public void GetTemporaryRT(int nameID, int width, int height) { Add("GetTemporaryRT", () => { }); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer) { Add("GetTemporaryRT", () => { }); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { Add("GetTemporaryRT", () => { }); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { Add("GetTemporaryRT", () => { }); }
        public void ReleaseTemporaryRT(int nameID) { Add("ReleaseTemporaryRT", () => { }); }
        public void SetRenderTarget(RenderTargetIdentifier rt) { Add("SetRenderTarget", () => { }); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { Add("ClearRenderTarget", () => { }); }
        public void SetGlobalFloat(string name, float value) { Add("SetGlobalFloat", () => Shader.SetGlobalFloat(name, value)); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { Add("SetGlobalTexture", () => { }); }
        public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, string name, RenderTargetIdentifier rt) { Add("SetComputeTextureParam", () => { }); }
        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, string name, ComputeBuffer buffer)
        {
            Add("SetComputeBufferParam", () => computeShader.SetBuffer(kernelIndex, name, buffer));
        }
        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            Add("DispatchCompute", () => computeShader.Dispatch(kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ));
        }
        public void DrawRenderer(Renderer renderer, Material material) { Add("DrawRenderer", () => { }); }
    }
}
