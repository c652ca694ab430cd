// Stand-in for the Unity engine's UnityEngine.Camera (no renderer): settings kept as values; Camera.main finds
// the first enabled camera tagged MainCamera (else the first camera); screen/viewport/world conversions use real
// perspective maths from the transform, the vertical field of view and the Screen size.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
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

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = Math.Max(1e-5f, Math.Min(179f, value)); } }

        private float TargetWidth { get { return Screen.width; } }
        private float TargetHeight { get { return Screen.height; } }

        public int pixelWidth { get { return Math.Max(1, (int)Math.Round(TargetWidth * m_Rect.width)); } }
        public int pixelHeight { get { return Math.Max(1, (int)Math.Round(TargetHeight * m_Rect.height)); } }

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

        // ---- conversions ---------------------------------------------------------------------------

        private float TanHalf { get { return (float)Math.Tan(m_FieldOfView * Math.PI / 360.0); } }

        /// <summary>Viewport (0..1, z = distance along forward) to camera-local space.</summary>
        private Vector3 ViewportToLocal(Vector3 v)
        {
            float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f;
            float th = TanHalf;
            return new Vector3(nx * th * aspect * v.z, ny * th * v.z, v.z);
        }

        /// <summary>Camera-local point to viewport (0..1, z = distance along forward).</summary>
        private Vector3 LocalToViewport(Vector3 l)
        {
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

        /// <summary>Ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var t = transform;
            var onNear = ViewportToLocal(new Vector3(position.x, position.y, m_NearClipPlane));
            var dir = ViewportToLocal(new Vector3(position.x, position.y, 1f));
            return new Ray(ToWorld(onNear), t.rotation * dir);
        }

        public Ray ScreenPointToRay(Vector3 pos) { return ViewportPointToRay(ScreenToViewport(pos)); }
    }
}
