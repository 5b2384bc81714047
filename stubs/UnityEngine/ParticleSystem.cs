// Stand-in for UnityEngine.ParticleSystem: keeps its particles, emission settings and simulation space; emits and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private List<Particle> particles = new List<Particle>();
        private bool emissionEnabled = true;
        private MinMaxCurve emissionRate = new MinMaxCurve(10f);

        public ParticleSystemSimulationSpace simulationSpace { get; set; }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public int particleCount
        {
            get { return particles.Count; }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Mathf.Min(particles.Length, this.particles.Count);
            this.particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            this.particles = new List<Particle>(particles);
            this.particles.RemoveRange(size, this.particles.Count - size);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
                constantMax = constant;
            }

            public float constant { get; set; }
            public float constantMax { get; set; }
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

            public MinMaxCurve rate
            {
                get { return system.emissionRate; }
                set { system.emissionRate = value; }
            }
        }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }
}
