// Stand-in for the Unity engine's UnityEngine.AI (NavMeshAgent, NavMesh, NavMeshHit, NavMeshPath,
// NavMeshPathStatus, ObstacleAvoidanceType) without a navigation mesh: the whole world is walkable; an agent with a
// destination moves its transform in a straight line toward it at its speed each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2,
        GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4
    }

    public struct NavMeshHit
    {
        private Vector3 m_Position;
        private Vector3 m_Normal;
        private float m_Distance;
        private int m_Mask;
        private bool m_Hit;

        internal NavMeshHit(Vector3 position, Vector3 normal, float distance, int mask, bool hit)
        {
            m_Position = position; m_Normal = normal; m_Distance = distance; m_Mask = mask; m_Hit = hit;
        }

        public Vector3 position { get { return m_Position; } set { m_Position = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public int mask { get { return m_Mask; } set { m_Mask = value; } }
        public bool hit { get { return m_Hit; } set { m_Hit = value; } }
    }

    /// <summary>A path: its corners and status.</summary>
    public class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        internal NavMeshPathStatus m_Status = NavMeshPathStatus.PathInvalid;

        public NavMeshPath() { }

        public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
        public NavMeshPathStatus status { get { return m_Status; } }

        public int GetCornersNonAlloc(Vector3[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(results.Length, m_Corners.Length);
            Array.Copy(m_Corners, results, n);
            return n;
        }

        public void ClearCorners() { m_Corners = new Vector3[0]; m_Status = NavMeshPathStatus.PathInvalid; }

        internal void Set(Vector3 from, Vector3 to)
        {
            m_Corners = new[] { from, to };
            m_Status = NavMeshPathStatus.PathComplete;
        }
    }

    /// <summary>The navigation mesh: every point is on it; paths are straight lines.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Always finds the source position itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit(sourcePosition, Vector3.up, 0f, areaMask == 0 ? 1 : areaMask, true);
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null) return false;
            path.Set(sourcePosition, targetPosition);
            return true;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit(targetPosition, Vector3.up, Vector3.Distance(sourcePosition, targetPosition), areaMask, false);
            return false;
        }

        public static int GetAreaFromName(string areaName)
        {
            switch (areaName)
            {
                case "Walkable": return 0;
                case "Not Walkable": return 1;
                case "Jump": return 2;
                default: return -1;
            }
        }
    }

    /// <summary>
    /// A navigation agent: with a destination it walks its transform straight toward it at speed each frame
    /// (stopping within stoppingDistance), turning to face its travel direction when updateRotation.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_AngularSpeed = 120f;
        [SerializeField] private float m_Acceleration = 8f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private bool m_AutoBraking = true;
        [SerializeField] private bool m_AutoRepath = true;
        [SerializeField] private bool m_AutoTraverseOffMeshLink = true;
        [SerializeField] private float m_BaseOffset;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_AreaMask = -1;
        [SerializeField] private int m_AvoidancePriority = 50;
        [SerializeField] private ObstacleAvoidanceType m_ObstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        [SerializeField] private int m_AgentTypeID;

        [NonSerialized] private bool m_UpdatePosition = true;
        [NonSerialized] private bool m_UpdateRotation = true;
        [NonSerialized] private bool m_IsStopped;
        [NonSerialized] private bool m_HasPath;
        [NonSerialized] private Vector3 m_Destination;
        [NonSerialized] private Vector3 m_Velocity;
        [NonSerialized] private Vector3 m_NextPosition;
        [NonSerialized] private bool m_NextSet;
        [NonSerialized] private bool m_WasLive;

        // Engine callback: a disabled agent loses its path.
        private void OnDisable() { m_HasPath = false; m_Velocity = Vector3.zero; }

        private static readonly List<NavMeshAgent> s_All = new List<NavMeshAgent>();
        private static bool s_Hooked;

        public NavMeshAgent()
        {
            lock (s_All)
            {
                s_All.Add(this);
                if (!s_Hooked) { s_Hooked = true; EngineLoop.OnFrame += TickAll; }
            }
        }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public float angularSpeed { get { return m_AngularSpeed; } set { m_AngularSpeed = value; } }
        public float acceleration { get { return m_Acceleration; } set { m_Acceleration = value; } }
        public float stoppingDistance { get { return m_StoppingDistance; } set { m_StoppingDistance = value; } }
        public bool autoBraking { get { return m_AutoBraking; } set { m_AutoBraking = value; } }
        public bool autoRepath { get { return m_AutoRepath; } set { m_AutoRepath = value; } }
        public bool autoTraverseOffMeshLink { get { return m_AutoTraverseOffMeshLink; } set { m_AutoTraverseOffMeshLink = value; } }
        public float baseOffset { get { return m_BaseOffset; } set { m_BaseOffset = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int areaMask { get { return m_AreaMask; } set { m_AreaMask = value; } }
        public int avoidancePriority { get { return m_AvoidancePriority; } set { m_AvoidancePriority = value; } }
        public ObstacleAvoidanceType obstacleAvoidanceType { get { return m_ObstacleAvoidanceType; } set { m_ObstacleAvoidanceType = value; } }
        public int agentTypeID { get { return m_AgentTypeID; } set { m_AgentTypeID = value; } }
        public bool updatePosition { get { return m_UpdatePosition; } set { m_UpdatePosition = value; if (value) m_NextSet = false; } }
        public bool updateRotation { get { return m_UpdateRotation; } set { m_UpdateRotation = value; } }
        public bool updateUpAxis { get; set; } = true;

        private bool Live { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>True while the agent is enabled and active (the whole world is walkable).</summary>
        public bool isOnNavMesh { get { return Live; } }
        public bool isOnOffMeshLink { get { return false; } }
        public bool pathPending { get { return false; } }
        public bool hasPath { get { return m_HasPath && Live; } }
        public bool isPathStale { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

        public bool isStopped
        {
            get { return m_IsStopped; }
            set { m_IsStopped = value; if (value) m_Velocity = Vector3.zero; }
        }

        private Vector3 Position
        {
            get
            {
                if (!m_UpdatePosition && m_NextSet) return m_NextPosition;
                return transform != null ? transform.position : Vector3.zero;
            }
        }

        public Vector3 nextPosition
        {
            get { return Position; }
            set { m_NextPosition = value; m_NextSet = true; if (m_UpdatePosition && transform != null) transform.position = value; }
        }

        public Vector3 destination
        {
            get { return m_HasPath ? m_Destination : Position; }
            set { SetDestination(value); }
        }

        public Vector3 steeringTarget { get { return m_HasPath ? m_Destination : Position; } }

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public Vector3 desiredVelocity
        {
            get
            {
                if (!m_HasPath || m_IsStopped) return Vector3.zero;
                return (m_Destination - Position).normalized * m_Speed;
            }
        }

        /// <summary>Straight-line distance to the destination while there is a path, else 0.</summary>
        public float remainingDistance { get { return m_HasPath ? Vector3.Distance(Position, m_Destination) : 0f; } }

        public NavMeshPath path
        {
            get
            {
                var p = new NavMeshPath();
                if (m_HasPath) p.Set(Position, m_Destination);
                return p;
            }
            set { if (value != null && value.m_Corners.Length > 0) SetDestination(value.m_Corners[value.m_Corners.Length - 1]); }
        }

        private bool RequireLive(string method)
        {
            if (Live) return true;
            Debug.LogError("\"" + method + "\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        public bool SetDestination(Vector3 target)
        {
            if (!RequireLive("SetDestination")) return false;
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.m_Corners.Length == 0) return false;
            return SetDestination(path.m_Corners[path.m_Corners.Length - 1]);
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (!RequireLive("CalculatePath") || path == null) return false;
            path.Set(Position, targetPosition);
            return true;
        }

        public void ResetPath()
        {
            m_HasPath = false;
            m_Velocity = Vector3.zero;
        }

        /// <summary>Moves the agent to the position at once and drops its path.</summary>
        public bool Warp(Vector3 newPosition)
        {
            if (transform != null) transform.position = newPosition;
            m_NextPosition = newPosition;
            m_NextSet = false;
            m_HasPath = false;
            m_Velocity = Vector3.zero;
            return true;
        }

        /// <summary>Moves the agent by the offset (the path is kept).</summary>
        public void Move(Vector3 offset)
        {
            if (!RequireLive("Move")) return;
            if (m_UpdatePosition && transform != null) transform.position = transform.position + offset;
            else { m_NextPosition = Position + offset; m_NextSet = true; }
        }

        public void Stop() { isStopped = true; }
        public void Resume() { isStopped = false; }
        public void CompleteOffMeshLink() { }
        public void ActivateCurrentOffMeshLink(bool activated) { }

        public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit)
        {
            var p = Position;
            if (m_HasPath)
            {
                var d = m_Destination - p;
                float len = d.magnitude;
                p = len <= maxDistance ? m_Destination : p + d / len * maxDistance;
            }
            hit = new NavMeshHit(p, Vector3.up, 0f, 1, false);
            return false;
        }

        private void Tick(float dt)
        {
            bool live = Live;
            if (!live)
            {
                if (m_WasLive) { m_HasPath = false; m_Velocity = Vector3.zero; }
                m_WasLive = false;
                return;
            }
            m_WasLive = true;
            if (!m_HasPath || m_IsStopped) { m_Velocity = Vector3.zero; return; }

            var pos = Position;
            var to = m_Destination - pos;
            float dist = to.magnitude;
            if (dist <= Math.Max(m_StoppingDistance, 1e-4f))
            {
                // Arrived: the path is used up.
                m_HasPath = false;
                m_Velocity = Vector3.zero;
                return;
            }
            var dir = to / dist;
            float step = m_Speed * dt;
            float travel = Math.Min(step, dist - m_StoppingDistance);
            if (travel < 0f) travel = 0f;
            var next = pos + dir * travel;
            m_Velocity = dt > 0f ? dir * (travel / dt) : Vector3.zero;

            if (m_UpdatePosition) { if (transform != null) transform.position = next; m_NextSet = false; }
            else { m_NextPosition = next; m_NextSet = true; }

            if (m_UpdateRotation && transform != null)
            {
                var flat = new Vector3(dir.x, 0f, dir.z);
                if (flat.sqrMagnitude > 1e-8f)
                {
                    var look = Quaternion.LookRotation(flat);
                    transform.rotation = m_AngularSpeed > 0f
                        ? Quaternion.RotateTowards(transform.rotation, look, m_AngularSpeed * dt)
                        : look;
                }
            }

            if (Vector3.Distance(next, m_Destination) <= Math.Max(m_StoppingDistance, 1e-4f))
            {
                m_HasPath = false;
                m_Velocity = Vector3.zero;
            }
        }

        private static void TickAll()
        {
            NavMeshAgent[] all;
            lock (s_All)
            {
                s_All.RemoveAll(a => a == null);
                all = s_All.ToArray();
            }
            float dt = Time.deltaTime;
            foreach (var a in all)
            {
                try { a.Tick(dt); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
