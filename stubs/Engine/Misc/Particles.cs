// Stand-in for the Unity engine's UnityEngine.ParticleSystem, no rendering or simulation: a system keeps the
// settings the game reads and writes (the main module's duration and simulation speed, the color over lifetime).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>A color setting (here always a single color).</summary>
        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private Color m_Color;

            public MinMaxGradient(Color color) { m_Color = color; }
        }

        // ---- modules: views that read and write the system's settings ------------------------------

        public struct MainModule
        {
            private readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) { m_PS = ps; }

            public float duration { get { return m_PS.m_Duration; } set { m_PS.m_Duration = Math.Max(0.05f, value); } }
            public float simulationSpeed { get { return m_PS.m_SimulationSpeed; } set { m_PS.m_SimulationSpeed = Math.Max(0f, value); } }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_PS;
            internal ColorOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }

            public MinMaxGradient color { get { return m_PS.m_ColorOverLifetime; } set { m_PS.m_ColorOverLifetime = value; } }
        }

        // ---- settings (serialized, so Instantiate copies them) -------------------------------------

        [SerializeField] internal float m_Duration = 5f;
        [SerializeField] internal float m_SimulationSpeed = 1f;
        [SerializeField] internal MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));

        public MainModule main { get { return new MainModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }

        public void Play() { }

        public void Stop() { }
    }
}
