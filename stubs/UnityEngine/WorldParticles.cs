// Stand-in for UnityEngine (the Unity engine): particle systems (settings are stored, no particles are simulated).
namespace UnityEngine
{
    /// <summary>
    /// Each module struct is a fresh view over this system's fields, so a setter on a copy still
    /// changes the system, as in Unity. Play does nothing, and a MinMaxCurve holds only a constant,
    /// while Unity's also holds curves, ranges and a mode.
    /// </summary>
    public class ParticleSystem : Component
    {
        private bool m_Loop = true;
        private Mesh m_ShapeMesh;
        private bool m_VelocityEnabled;
        private MinMaxCurve m_VelocityX;
        private MinMaxCurve m_VelocityY;
        private MinMaxCurve m_VelocityZ;
        private MinMaxCurve m_ForceY;

        public ParticleSystem() { }

        public MainModule main { get { return new MainModule(this); } }

        public ShapeModule shape { get { return new ShapeModule(this); } }

        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public ForceOverLifetimeModule forceOverLifetime { get { return new ForceOverLifetimeModule(this); } }

        public void Play() { }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MainModule
        {
            private ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
        }

        public struct ShapeModule
        {
            private ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public Mesh mesh { get { return m_System.m_ShapeMesh; } set { m_System.m_ShapeMesh = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            private ParticleSystem m_System;

            internal VelocityOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_VelocityEnabled; } set { m_System.m_VelocityEnabled = value; } }

            public MinMaxCurve x { get { return m_System.m_VelocityX; } set { m_System.m_VelocityX = value; } }

            public MinMaxCurve y { get { return m_System.m_VelocityY; } set { m_System.m_VelocityY = value; } }

            public MinMaxCurve z { get { return m_System.m_VelocityZ; } set { m_System.m_VelocityZ = value; } }
        }

        public struct ForceOverLifetimeModule
        {
            private ParticleSystem m_System;

            internal ForceOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve y { get { return m_System.m_ForceY; } set { m_System.m_ForceY = value; } }
        }
    }
}
