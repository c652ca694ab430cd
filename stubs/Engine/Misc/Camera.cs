// Stand-in for the Unity engine's UnityEngine.Camera (no renderer): settings kept as values; Camera.main finds
// the first enabled camera tagged MainCamera (else the first camera); screen/viewport/world conversions use real
// perspective (or orthographic) maths from the transform, the vertical field of view and the Screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private Color m_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float m_Depth;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private DepthTextureMode m_DepthTextureMode;
        [SerializeField] private bool m_AllowHDR = true;
        [SerializeField] private bool m_AllowMSAA = true;
        [NonSerialized] private float m_Aspect = -1f;

        /// <summary>The first enabled, active camera tagged "MainCamera"; else the first enabled, active camera.</summary>
        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>();
                foreach (var c in all)
                    if (c.CompareTag("MainCamera")) return c;
                return all.Length > 0 ? all[0] : null;
            }
        }

        /// <summary>The camera being rendered: none outside rendering.</summary>
        public static Camera current { get { return null; } }

        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = Math.Max(1e-5f, Math.Min(179f, value)); } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public DepthTextureMode depthTextureMode { get { return m_DepthTextureMode; } set { m_DepthTextureMode = value; } }
        public bool allowHDR { get { return m_AllowHDR; } set { m_AllowHDR = value; } }
        public bool allowMSAA { get { return m_AllowMSAA; } set { m_AllowMSAA = value; } }

        /// <summary>Normalized viewport rectangle on the screen (or target texture).</summary>
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        private float TargetWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        private float TargetHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

        public int pixelWidth { get { return Math.Max(1, (int)Math.Round(TargetWidth * m_Rect.width)); } }
        public int pixelHeight { get { return Math.Max(1, (int)Math.Round(TargetHeight * m_Rect.height)); } }
        public int scaledPixelWidth { get { return pixelWidth; } }
        public int scaledPixelHeight { get { return pixelHeight; } }

        public Rect pixelRect
        {
            get { return new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, pixelWidth, pixelHeight); }
            set
            {
                float w = TargetWidth, h = TargetHeight;
                m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        /// <summary>Width over height: the set value, else the pixel size's.</summary>
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = -1f; }

        // ---- conversions ---------------------------------------------------------------------------

        private float TanHalf { get { return (float)Math.Tan(m_FieldOfView * Math.PI / 360.0); } }

        /// <summary>Viewport (0..1, z = distance along forward) to camera-local space.</summary>
        private Vector3 ViewportToLocal(Vector3 v)
        {
            float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f;
            if (m_Orthographic)
                return new Vector3(nx * m_OrthographicSize * aspect, ny * m_OrthographicSize, v.z);
            float th = TanHalf;
            return new Vector3(nx * th * aspect * v.z, ny * th * v.z, v.z);
        }

        /// <summary>Camera-local point to viewport (0..1, z = distance along forward).</summary>
        private Vector3 LocalToViewport(Vector3 l)
        {
            if (m_Orthographic)
                return new Vector3((l.x / (m_OrthographicSize * aspect) + 1f) * 0.5f, (l.y / m_OrthographicSize + 1f) * 0.5f, l.z);
            float th = TanHalf;
            float z = Math.Abs(l.z) < 1e-7f ? 1e-7f : l.z;
            return new Vector3((l.x / (z * th * aspect) + 1f) * 0.5f, (l.y / (z * th) + 1f) * 0.5f, l.z);
        }

        private Vector3 ToLocal(Vector3 world)
        {
            var t = transform;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }

        private Vector3 ToWorld(Vector3 local)
        {
            var t = transform;
            return t.position + t.rotation * local;
        }

        private Vector3 ScreenToViewport(Vector3 p)
        {
            var pr = pixelRect;
            return new Vector3((p.x - pr.x) / pr.width, (p.y - pr.y) / pr.height, p.z);
        }

        private Vector3 ViewportToScreen(Vector3 v)
        {
            var pr = pixelRect;
            return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position) { return LocalToViewport(ToLocal(position)); }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreen(WorldToViewportPoint(position)); }

        public Vector3 ViewportToWorldPoint(Vector3 position) { return ToWorld(ViewportToLocal(position)); }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewport(position)); }

        public Vector3 ScreenToViewportPoint(Vector3 position) { return ScreenToViewport(position); }

        public Vector3 ViewportToScreenPoint(Vector3 position) { return ViewportToScreen(position); }

        /// <summary>Ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var t = transform;
            if (m_Orthographic)
            {
                var o = ViewportToLocal(new Vector3(position.x, position.y, m_NearClipPlane));
                return new Ray(ToWorld(o), t.rotation * Vector3.forward);
            }
            var onNear = ViewportToLocal(new Vector3(position.x, position.y, m_NearClipPlane));
            var dir = ViewportToLocal(new Vector3(position.x, position.y, 1f));
            return new Ray(ToWorld(onNear), t.rotation * dir);
        }

        public Ray ScreenPointToRay(Vector3 pos) { return ViewportPointToRay(ScreenToViewport(pos)); }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var t = transform;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get { return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane); }
        }

        /// <summary>No renderer: does nothing.</summary>
        public void Render() { }
    }
}
