// Stand-in for Unity's UnityEngine.ParticleSystem (MainModule, EmissionModule, MinMaxCurve, Particle): settings and play state held; no particles are emitted.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private int maxParticlesValue = 1000;
        private bool emissionEnabled = true;
        private MinMaxCurve rate = 10f;
        private bool playing;
        private Particle[] particles = new Particle[0];

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        /// <summary>
        /// Play only marks the system as playing. Nothing is emitted or simulated, so GetParticles
        /// returns only what SetParticles stored.
        /// </summary>
        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, this.particles.Length);
            System.Array.Copy(this.particles, particles, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            this.particles = new Particle[System.Math.Max(0, System.Math.Min(size, particles.Length))];
            System.Array.Copy(particles, this.particles, this.particles.Length);
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public int maxParticles
            {
                get { return system.maxParticlesValue; }
                set { system.maxParticlesValue = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.rate; }
                set { system.rate = value; }
            }

            public float rateOverTimeMultiplier
            {
                get { return system.rate.constant; }
                set { system.rate = value; }
            }
        }

        public struct MinMaxCurve
        {
            internal float constant;

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve { constant = constant };
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }
    }
}
