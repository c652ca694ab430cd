// Stand-in for the Unity engine's physics API without a physics engine: UnityEngine.Physics (raycasts tested
// against the world-space boxes of active, enabled colliders, sorted by distance, honouring layer masks, max
// distance and triggers; trigger enter/stay/exit messages from box overlaps each frame, between layers that the
// layer collision settings let meet), Collider/BoxCollider/CapsuleCollider, Rigidbody (values only), RaycastHit,
// Collision, QueryTriggerInteraction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Answers physics queries from axis-aligned world boxes: each Collider's local box, mapped
    /// through its transform into bounds, serves both raycasts and the trigger pass. Raycasts take
    /// every live collider that passes the trigger and layer filters and sort the hits by distance.
    /// The first Collider constructed hooks the trigger pass onto EngineLoop.OnFrame. That pass
    /// keys each overlapping pair by its two instance ids and compares the keys with the previous
    /// pass's set to choose Enter, Stay or Exit. ResetState clears that shared pair state along
    /// with the global settings.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        private Vector3 m_Point;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Vector3 point, float distance, Collider collider)
        {
            m_Point = point; m_Distance = distance; m_Collider = collider;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    /// <summary>A collider: enabled, trigger flag, world box; subclasses give the local shape.</summary>
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public Collider() { Physics.EnsureTriggerPass(); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public Rigidbody attachedRigidbody { get { return gameObject != null ? GetComponentInParent<Rigidbody>() : null; } }

        internal bool IsLive { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>Local box (center, size) of the shape.</summary>
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }

        /// <summary>World-space axis-aligned bounds of the collider.</summary>
        public Bounds bounds
        {
            get
            {
                var t = transform;
                if (t == null) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 c, s, mn, mx;
                LocalBox(out c, out s);
                MiscMath.WorldBox(t, c, s, out mn, out mx);
                return MiscMath.MakeBounds(mn, mx);
            }
        }

        /// <summary>Ray test against this collider's world box; distance along the (normalized) ray.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float d;
            // The ray is tested against the axis-aligned world box from bounds, so a rotated
            // BoxCollider or any CapsuleCollider is hit anywhere in its bounding box, whereas
            // Unity tests the collider's real shape.
            if (!IsLive || !bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
            hitInfo = new RaycastHit(ray.GetPoint(d), d, this);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override void LocalBox(out Vector3 center, out Vector3 size) { center = m_Center; size = m_Size; }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = m_Center;
            float d = 2f * m_Radius, h = Math.Max(m_Height, d);
            size = m_Direction == 0 ? new Vector3(h, d, d) : (m_Direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d));
        }
    }

    /// <summary>A rigid body: its values kept; MovePosition/MoveRotation set the transform. No simulation.</summary>
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_IsKinematic;
        [NonSerialized] private Vector3 m_Velocity;
        [NonSerialized] private Vector3 m_AngularVelocity;

        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        /// <summary>
        /// Velocities are only stored here and never move the transform, unlike Unity, whose
        /// simulation applies them.
        /// </summary>
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
    }

    /// <summary>Contact description passed to OnCollision* messages.</summary>
    public class Collision
    {
        private readonly Collider m_Collider;

        public Collision() { }

        /// <summary>
        /// m_Collider is never assigned, so transform is always null in this stub, while Unity
        /// gives the transform of the object that was hit.
        /// </summary>
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static Physics() { ResetState(); }

        internal static void ResetState()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            queriesHitTriggers = true;
            autoSimulation = true;
            lock (s_Pairs) { s_Pairs.Clear(); s_PairObjects.Clear(); }
        }

        public static Vector3 gravity { get; set; }
        public static bool queriesHitTriggers { get; set; }
        public static bool autoSimulation { get; set; }

        private static readonly int[] s_IgnoredLayers = new int[32];

        /// <summary>The layer collision settings: whether colliders of the two layers meet.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { s_IgnoredLayers[layer1] |= 1 << layer2; s_IgnoredLayers[layer2] |= 1 << layer1; }
            else { s_IgnoredLayers[layer1] &= ~(1 << layer2); s_IgnoredLayers[layer2] &= ~(1 << layer1); }
        }

        // ---- raycasts ------------------------------------------------------------------------------

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            if (ray.direction == Vector3.zero) return hits;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.IsLive) continue;
                if (c.isTrigger && !triggers) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        /// <summary>Fills results with the nearest hits (sorted by distance) and returns how many were stored.</summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (results == null) return 0;
            var hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // ---- triggers ------------------------------------------------------------------------------

        private static readonly HashSet<long> s_Pairs = new HashSet<long>();
        private static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_PairObjects = new Dictionary<long, KeyValuePair<Collider, Collider>>();
        private static bool s_Hooked;

        /// <summary>Starts the per-frame trigger pass (hooked when the first collider is created).</summary>
        internal static void EnsureTriggerPass()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.OnFrame += TriggerPass;
        }

        private static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) { int t = x; x = y; y = t; }
            return ((long)x << 32) ^ (uint)y;
        }

        /// <summary>
        /// Pairs of live colliders, at least one a trigger and at least one with a Rigidbody, on layers that meet,
        /// whose world boxes overlap: OnTriggerEnter on the first overlapping frame, OnTriggerStay after,
        /// OnTriggerExit when they part.
        /// </summary>
        private static void TriggerPass()
        {
            var all = Object.FindObjectsOfType<Collider>();
            var live = new List<Collider>();
            foreach (var c in all) if (c.IsLive) live.Add(c);
            var boxes = new Bounds[live.Count];
            var bodies = new bool[live.Count];
            for (int i = 0; i < live.Count; i++) { boxes[i] = live[i].bounds; bodies[i] = live[i].attachedRigidbody != null; }

            var now = new HashSet<long>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i]; var b = live[j];
                    // Pairs of two solid colliders are skipped, so no OnCollisionEnter,
                    // OnCollisionStay or OnCollisionExit is ever sent, whereas Unity sends those
                    // when such colliders touch and one has a non-kinematic Rigidbody.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (!bodies[i] && !bodies[j]) continue;
                    if (a.gameObject == b.gameObject) continue;
                    if ((s_IgnoredLayers[a.gameObject.layer] & (1 << b.gameObject.layer)) != 0) continue;
                    if (bodies[i] && bodies[j] && a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    long k = Key(a, b);
                    now.Add(k);
                    if (s_Pairs.Contains(k)) { Send(a, b, "OnTriggerStay"); }
                    else { s_PairObjects[k] = new KeyValuePair<Collider, Collider>(a, b); Send(a, b, "OnTriggerEnter"); }
                }
            }
            foreach (var k in s_Pairs)
            {
                if (now.Contains(k)) continue;
                KeyValuePair<Collider, Collider> p;
                if (s_PairObjects.TryGetValue(k, out p))
                {
                    // Only pairs that are still live and separated get an exit, as when objects move apart.
                    if (p.Key != null && p.Value != null && p.Key.IsLive && p.Value.IsLive) Send(p.Key, p.Value, "OnTriggerExit");
                    s_PairObjects.Remove(k);
                }
            }
            s_Pairs.Clear();
            foreach (var k in now) s_Pairs.Add(k);
        }

        private static void Send(Collider a, Collider b, string message)
        {
            SendTo(a, b, message);
            SendTo(b, a, message);
        }

        private static void SendTo(Collider self, Collider other, string message)
        {
            if (self == null || other == null) return;
            try
            {
                var go = self.gameObject;
                MiscMessages.Send(go, message, other);
                var rb = self.attachedRigidbody;
                if (rb != null && rb.gameObject != go) MiscMessages.Send(rb.gameObject, message, other);
            }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
