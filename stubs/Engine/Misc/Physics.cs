// Stand-in for the Unity engine's physics API without a physics engine: UnityEngine.Physics (raycasts tested
// against the world-space boxes of active, enabled colliders — exact spheres for SphereCollider — sorted by
// distance, honouring layer masks, max distance and triggers; trigger enter/stay/exit messages from box
// overlaps each frame, between layers that the layer collision settings let meet), Collider/BoxCollider/
// SphereCollider/CapsuleCollider/MeshCollider, Rigidbody (values only), RaycastHit, LayerMask, Collision,
// QueryTriggerInteraction, ForceMode, RigidbodyConstraints.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    /// <summary>A layer bit mask; layer names are the engine's built-in ones.</summary>
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        private static readonly string[] s_Names = BuildNames();

        private static string[] BuildNames()
        {
            var n = new string[32];
            for (int i = 0; i < 32; i++) n[i] = string.Empty;
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            return n;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? s_Names[layer] : string.Empty; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            m_Point = point; m_Normal = normal; m_Distance = distance; m_Collider = collider;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public int triangleIndex { get { return -1; } }
    }

    /// <summary>A collider: enabled, trigger flag, world box; subclasses give the local shape.</summary>
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private float m_ContactOffset = 0.01f;

        public Collider() { Physics.EnsureTriggerPass(); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public float contactOffset { get { return m_ContactOffset; } set { m_ContactOffset = value; } }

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

        public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }

        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        /// <summary>Ray test against this collider's shape; distance along the (normalized) ray.</summary>
        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            var b = bounds;
            normal = Vector3.zero;
            if (!b.IntersectRay(ray, out distance)) return false;
            var p = ray.GetPoint(distance);
            var mn = b.min; var mx = b.max;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float dMin = Math.Abs(p[i] - mn[i]), dMax = Math.Abs(p[i] - mx[i]);
                if (dMin < best) { best = dMin; normal = Axis(i, -1f); }
                if (dMax < best) { best = dMax; normal = Axis(i, 1f); }
            }
            if (b.Contains(ray.origin) && distance == 0f) normal = -ray.direction;
            return true;
        }

        private static Vector3 Axis(int i, float s)
        {
            return i == 0 ? new Vector3(s, 0f, 0f) : (i == 1 ? new Vector3(0f, s, 0f) : new Vector3(0f, 0f, s));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float d; Vector3 n;
            if (!IsLive || !Intersect(ray, out d, out n) || d > maxDistance) return false;
            hitInfo = new RaycastHit(ray.GetPoint(d), n, d, this);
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

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        private float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            var s = transform.lossyScale;
            float r = WorldRadius;
            center = m_Center;
            size = new Vector3(2f * r / NonZero(s.x), 2f * r / NonZero(s.y), 2f * r / NonZero(s.z));
        }

        private static float NonZero(float v) { v = Math.Abs(v); return v < 1e-7f ? 1e-7f : v; }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f; normal = Vector3.zero;
            var c = transform.TransformPoint(m_Center);
            float r = WorldRadius;
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float q = Vector3.Dot(oc, oc) - r * r;
            if (q > 0f && b > 0f) return false;
            float disc = b * b - q;
            if (disc < 0f) return false;
            distance = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            var p = ray.GetPoint(distance);
            normal = q <= 0f ? -ray.direction : (p - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = m_Center;
            float d = 2f * m_Radius, h = Math.Max(m_Height, d);
            size = m_Direction == 0 ? new Vector3(h, d, d) : (m_Direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d));
        }
    }

    /// <summary>Uses the shared mesh's bounds, else the renderer's mesh bounds, else a unit box.</summary>
    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public bool convex { get { return m_Convex; } set { m_Convex = value; } }

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            Mesh mesh = m_Mesh;
            if (mesh == null)
            {
                var mf = GetComponent<MeshFilter>();
                if (mf != null) mesh = mf.sharedMesh;
            }
            if (mesh == null)
            {
                var smr = GetComponent<SkinnedMeshRenderer>();
                if (smr != null) mesh = smr.sharedMesh;
            }
            if (mesh != null && mesh.bounds.size != Vector3.zero) { center = mesh.bounds.center; size = mesh.bounds.size; return; }
            center = Vector3.zero; size = Vector3.one;
        }
    }

    /// <summary>A rigid body: its values kept; MovePosition/MoveRotation set the transform. No simulation.</summary>
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyConstraints m_Constraints;
        [SerializeField] private RigidbodyInterpolation m_Interpolate;
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;
        [SerializeField] private bool m_DetectCollisions = true;
        [NonSerialized] private Vector3 m_Velocity;
        [NonSerialized] private Vector3 m_AngularVelocity;
        [NonSerialized] private bool m_Sleeping;

        public float mass { get { return m_Mass; } set { m_Mass = Math.Max(1e-7f, value); } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public RigidbodyConstraints constraints { get { return m_Constraints; } set { m_Constraints = value; } }
        public RigidbodyInterpolation interpolation { get { return m_Interpolate; } set { m_Interpolate = value; } }
        public CollisionDetectionMode collisionDetectionMode { get { return m_CollisionDetection; } set { m_CollisionDetection = value; } }
        public bool detectCollisions { get { return m_DetectCollisions; } set { m_DetectCollisions = value; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        public Vector3 position
        {
            get { return transform != null ? transform.position : Vector3.zero; }
            set { if (transform != null) transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform != null ? transform.rotation : Quaternion.identity; }
            set { if (transform != null) transform.rotation = value; }
        }

        public void MovePosition(Vector3 position) { this.position = position; }
        public void MoveRotation(Quaternion rot) { rotation = rot; }

        /// <summary>Changes velocity as one step of the force would (no integration of position).</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: m_Velocity += force * (dt / m_Mass); break;
                case ForceMode.Acceleration: m_Velocity += force * dt; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                default: m_Velocity += force; break;
            }
            m_Sleeping = false;
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: m_AngularVelocity += torque * (dt / m_Mass); break;
                case ForceMode.Acceleration: m_AngularVelocity += torque * dt; break;
                case ForceMode.Impulse: m_AngularVelocity += torque / m_Mass; break;
                default: m_AngularVelocity += torque; break;
            }
            m_Sleeping = false;
        }

        public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
        public void WakeUp() { m_Sleeping = false; }
        public bool IsSleeping() { return m_Sleeping; }
    }

    /// <summary>Contact description passed to OnCollision* messages.</summary>
    public class Collision
    {
        private readonly Collider m_Collider;
        private readonly Vector3 m_RelativeVelocity;

        public Collision() { }

        internal Collision(Collider collider, Vector3 relativeVelocity) { m_Collider = collider; m_RelativeVelocity = relativeVelocity; }

        public Collider collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public Vector3 impulse { get { return Vector3.zero; } }
        public int contactCount { get { return 0; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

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

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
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

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastNonAlloc(new Ray(origin, direction), results, maxDistance, layerMask, queryTriggerInteraction);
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
