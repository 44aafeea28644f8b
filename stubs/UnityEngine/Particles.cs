// Stand-in for the Unity engine: ParticleSystem with its modules, Particle, ParticleCollisionEvent, MinMaxCurve; nothing is emitted or drawn, settings and set particles are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        Particle[] particles = new Particle[0];
        int maxParticles = 1000;
        MinMaxCurve rateOverTime = 10f;

        public float time { get; set; }

        /// <summary>Writes go through to its system, as Unity's module structs do.</summary>
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public Color32 startColor { get; set; }
            public float remainingLifetime { get; set; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>Restarts at time t (nothing is simulated).</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) => time = restart ? t : time + t;

        public int GetParticles(Particle[] particles)
        {
            var n = System.Math.Min(particles.Length, this.particles.Length);
            System.Array.Copy(this.particles, particles, n);
            return n;
        }

        /// <summary>
        /// Particles past main.maxParticles are dropped, and the rest are never moved or aged, so
        /// GetParticles gives them back unchanged, unlike Unity, which simulates them every frame.
        /// </summary>
        public void SetParticles(Particle[] particles, int size)
        {
            this.particles = new Particle[System.Math.Min(size, maxParticles)];
            System.Array.Copy(particles, this.particles, this.particles.Length);
        }

        /// <summary>No collisions happen.</summary>
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        public Vector3 velocity { get; internal set; }
        public Component colliderComponent { get; internal set; }
    }
}
