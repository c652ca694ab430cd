// Stand-in for the Unity engine's UnityEngine.AI (NavMeshAgent, NavMesh, NavMeshHit,
// NavMeshPathStatus) without a navigation mesh: the whole world is walkable; an agent with a
// destination moves its transform in a straight line toward it at its speed each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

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
    }

    /// <summary>The navigation mesh: every point is on it; paths are straight lines.</summary>
    public static class NavMesh
    {
        /// <summary>Always finds the source position itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit(sourcePosition, Vector3.up, 0f, areaMask == 0 ? 1 : areaMask, true);
            return true;
        }
    }

    /// <summary>
    /// A navigation agent: with a destination it walks its transform straight toward it at speed each frame
    /// (stopping within stoppingDistance), turning to face its travel direction.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_AngularSpeed = 120f;
        [SerializeField] private float m_StoppingDistance;

        [NonSerialized] private bool m_HasPath;
        [NonSerialized] private Vector3 m_Destination;
        [NonSerialized] private bool m_WasLive;

        // Engine callback: a disabled agent loses its path.
        private void OnDisable() { m_HasPath = false; }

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

        private bool Live { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

        private Vector3 Position { get { return transform != null ? transform.position : Vector3.zero; } }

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

        public void ResetPath()
        {
            m_HasPath = false;
        }

        /// <summary>Moves the agent to the position at once and drops its path.</summary>
        public bool Warp(Vector3 newPosition)
        {
            if (transform != null) transform.position = newPosition;
            m_HasPath = false;
            return true;
        }

        /// <summary>Moves the agent by the offset (the path is kept).</summary>
        public void Move(Vector3 offset)
        {
            if (!RequireLive("Move")) return;
            if (transform != null) transform.position = transform.position + offset;
        }

        private void Tick(float dt)
        {
            bool live = Live;
            if (!live)
            {
                if (m_WasLive) m_HasPath = false;
                m_WasLive = false;
                return;
            }
            m_WasLive = true;
            if (!m_HasPath) return;

            var pos = Position;
            var to = m_Destination - pos;
            float dist = to.magnitude;
            if (dist <= Math.Max(m_StoppingDistance, 1e-4f))
            {
                // Arrived: the path is used up.
                m_HasPath = false;
                return;
            }
            var dir = to / dist;
            float step = m_Speed * dt;
            float travel = Math.Min(step, dist - m_StoppingDistance);
            if (travel < 0f) travel = 0f;
            var next = pos + dir * travel;

            if (transform != null) transform.position = next;

            if (transform != null)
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
                m_HasPath = false;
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
