// Stand-in for Unity's Camera and Canvas. Projections (world to screen and viewport, screen point to
// ray) are computed for real from the transform, field of view and the stand-in Screen; rendering
// itself is plain: Render only runs the command buffers' recorded steps, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Hosting;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Only UsePlayerSettings and Forward are declared, with Unity's numbers; Unity's enum also has
    /// VertexLit and two deferred paths, which are absent here.
    /// </summary>
    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        Forward = 1
    }

    /// <summary>
    /// Unity's Left (1) and Right (2) members are not declared here; None and Both keep Unity's
    /// values.
    /// </summary>
    [Flags]
    public enum StereoTargetEyeMask
    {
        None = 0,
        Both = 3
    }

    /// <summary>
    /// Unity's ScreenSpaceCamera (1) is not declared; the two values kept have Unity's numbers.
    /// </summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        WorldSpace = 2
    }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        float m_FieldOfView = 60f;
        float m_Near = 0.3f;
        float m_Far = 1000f;
        float m_Aspect = -1f;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_Near; } set { m_Near = value; } }
        public float farClipPlane { get { return m_Far; } set { m_Far = value; } }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public RenderTexture targetTexture { get; set; }

        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = -1f; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }

        static readonly List<Camera> enabledCameras = new List<Camera>();

        static Camera() { Engine.Resetting += () => enabledCameras.Clear(); }

        internal override void EngineEnable() { enabledCameras.Add(this); }

        internal override void EngineDisable() { enabledCameras.Remove(this); }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in enabledCameras) if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public static Camera[] allCameras { get { return enabledCameras.ToArray(); } }

        float TanHalf { get { return Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); } }

        Vector3 ToLocal(Vector3 world)
        {
            return Quaternion.Inverse(transform.rotation) * (world - transform.position);
        }

        Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = ToLocal(position);
            float vx, vy;
            if (orthographic)
            {
                vx = l.x / (orthographicSize * aspect);
                vy = l.y / orthographicSize;
            }
            else
            {
                vx = l.x / (l.z * TanHalf * aspect);
                vy = l.y / (l.z * TanHalf);
            }
            return new Vector3(vx * 0.5f + 0.5f, vy * 0.5f + 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float x = (position.x * 2f - 1f), y = (position.y * 2f - 1f);
            if (orthographic)
            {
                Vector3 o = ToWorld(new Vector3(x * orthographicSize * aspect, y * orthographicSize, m_Near));
                return new Ray(o, transform.forward);
            }
            Vector3 dir = new Vector3(x * TanHalf * aspect, y * TanHalf, 1f);
            return new Ray(ToWorld(dir * m_Near), transform.rotation * dir);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!commandBuffers.TryGetValue(evt, out list)) commandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (commandBuffers.TryGetValue(evt, out list)) list.Remove(buffer);
        }

        public int commandBufferCount { get { return commandBuffers.Values.Sum(l => l.Count); } }

        /// <summary>Renders plainly: the command buffers' steps run in event order; nothing is drawn.</summary>
        public void Render()
        {
            foreach (CameraEvent evt in commandBuffers.Keys.OrderBy(e => (int)e).ToArray())
                foreach (CommandBuffer cb in commandBuffers[evt].ToArray()) cb.Execute();
        }

        /// <summary>Called by the frame loop: each enabled camera "renders" and raises the camera callbacks.</summary>
        internal static void RenderAll()
        {
            foreach (Camera c in allCameras.OrderBy(x => x.depth))
            {
                if (onPreCull != null) onPreCull(c);
                if (onPreRender != null) onPreRender(c);
                c.Render();
                if (onPostRender != null) onPostRender(c);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
    }
}
