// Stand-in for the Unity engine's UnityEngine.Canvas and UnityEngine.CanvasGroup (no renderer): plain data with the
// engine's meaning for hit tests (a disabled Canvas hides its graphics; CanvasGroup alpha/interactable/
// blocksRaycasts apply to the children unless a group ignores its parents), plus the UI helpers that use them.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stores canvas and canvas-group values as plain data and works out their effect by walking a
    /// transform's parent chain. rootCanvas climbs through parent canvases until none is left. The
    /// group helpers visit each enabled CanvasGroup from a transform upward, multiplying alphas or
    /// failing on the first false flag, and stop after a level whose group ignores its parents.
    /// ScreenRect projects a RectTransform's corners through the camera that CanvasCamera returns,
    /// and DriveRootCanvas sizes a root screen-space canvas to the screen.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] Camera m_Camera;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] int m_SortingOrder;
        [SerializeField] float m_ScaleFactor = 1f;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }

        public int sortingOrder
        {
            get
            {
                if (!isRootCanvas && !m_OverrideSorting)
                {
                    var p = UIHelpers.ParentCanvas(this);
                    if (p != null) return p.sortingOrder;
                }
                return m_SortingOrder;
            }
            set { m_SortingOrder = value; }
        }

        public bool isRootCanvas { get { return UIHelpers.ParentCanvas(this) == null; } }

        public Canvas rootCanvas
        {
            get
            {
                var c = this;
                for (var p = UIHelpers.ParentCanvas(c); p != null; p = UIHelpers.ParentCanvas(c)) c = p;
                return c;
            }
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
    }

    /// <summary>Shared UI rules (stand-in helper, not engine API).</summary>
    internal static class UIHelpers
    {
        static IEnumerable<T> Enabled<T>(GameObject go) where T : Behaviour
        {
            foreach (var c in go.GetComponents<T>())
                if (c != null && c.enabled) yield return c;
        }

        internal static Canvas ParentCanvas(Canvas c)
        {
            var p = c.transform.parent;
            return p != null ? p.GetComponentInParent<Canvas>() : null;
        }

        /// <summary>The nearest Canvas at or above t (enabled or not).</summary>
        internal static Canvas NearestCanvas(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>False when a Canvas at or above t is disabled (its graphics are neither drawn nor hit).</summary>
        internal static bool CanvasesEnabled(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && !c.enabled) return false;
            }
            return true;
        }

        /// <summary>Product of the CanvasGroup alphas that apply to t.</summary>
        internal static float GroupAlpha(Transform t)
        {
            float a = 1f;
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in Enabled<CanvasGroup>(t.gameObject))
                {
                    a *= g.alpha;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return a;
        }

        internal static bool GroupsInteractable(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in Enabled<CanvasGroup>(t.gameObject))
                {
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        internal static bool GroupsBlockRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in Enabled<CanvasGroup>(t.gameObject))
                {
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        /// <summary>The screen rectangle of a RectTransform: world corners as screen pixels (overlay canvas), or
        /// through the camera when one is given.</summary>
        internal static bool ScreenRect(Transform t, Camera cam, out Rect r)
        {
            r = default(Rect);
            var rt = t as RectTransform;
            if (rt == null) return false;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                var p = cam != null ? cam.WorldToScreenPoint(corners[i]) : corners[i];
                if (p.x < xMin) xMin = p.x;
                if (p.y < yMin) yMin = p.y;
                if (p.x > xMax) xMax = p.x;
                if (p.y > yMax) yMax = p.y;
            }
            r = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
            return r.width > 0f && r.height > 0f;
        }

        /// <summary>As the engine drives it: a root screen-space canvas covers the screen (centre at the screen
        /// centre, size = screen / scaleFactor, scale = scaleFactor).</summary>
        internal static void DriveRootCanvas(Canvas c)
        {
            if (c == null || !c.isRootCanvas || c.renderMode == RenderMode.WorldSpace) return;
            var rt = c.transform as RectTransform;
            if (rt == null) return;
            float s = c.scaleFactor > 0f ? c.scaleFactor : 1f;
            float w = Screen.width, h = Screen.height;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / s, h / s);
            rt.localScale = new Vector3(s, s, s);
            rt.localRotation = Quaternion.identity;
            // A ScreenSpaceCamera canvas keeps its existing position in this stub, whereas Unity
            // places it at the plane distance in front of its camera.
            if (c.renderMode == RenderMode.ScreenSpaceOverlay) rt.localPosition = new Vector3(w / 2f, h / 2f, 0f);
        }

        internal static Camera CanvasCamera(Canvas c)
        {
            if (c == null) return null;
            var root = c.rootCanvas;
            return root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
        }
    }
}
