// Stand-in for UnityEngine (the Unity engine): particle systems (settings are stored, no particles are simulated).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private bool m_Loop = true;
        private float m_Duration = 5f;
        private Mesh m_ShapeMesh;
        private bool m_VelocityEnabled;
        private MinMaxCurve m_VelocityX;
        private MinMaxCurve m_VelocityY;
        private MinMaxCurve m_VelocityZ;
        private bool m_ForceEnabled;
        private MinMaxCurve m_ForceX;
        private MinMaxCurve m_ForceY;
        private MinMaxCurve m_ForceZ;

        public ParticleSystem() { }

        public bool isPlaying { get { return m_Playing; } }

        public MainModule main { get { return new MainModule(this); } }

        public ShapeModule shape { get { return new ShapeModule(this); } }

        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public ForceOverLifetimeModule forceOverLifetime { get { return new ForceOverLifetimeModule(this); } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this })
            {
                system.m_Playing = true;
            }
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this })
            {
                system.m_Playing = false;
            }
        }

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

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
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

            public bool enabled { get { return m_System.m_ForceEnabled; } set { m_System.m_ForceEnabled = value; } }

            public MinMaxCurve x { get { return m_System.m_ForceX; } set { m_System.m_ForceX = value; } }

            public MinMaxCurve y { get { return m_System.m_ForceY; } set { m_System.m_ForceY = value; } }

            public MinMaxCurve z { get { return m_System.m_ForceZ; } set { m_System.m_ForceZ = value; } }
        }
    }
}
