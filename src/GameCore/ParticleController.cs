/*
 * Base for particle scripts that rewrite live particles. Each LateUpdate copies them out of this
 * object's ParticleSystem, passes them to UpdateParticles for subclasses to edit, and writes them
 * back.
 */
using UnityEngine;
using static GameCore.LocalizationExtension;

namespace GameCore
{
    public class ParticleController : Entity
    {
        protected ParticleSystem ps;
        protected ParticleSystem.Particle[] particles;

        protected override void Awake()
        {
            base.Awake();
            ps = GetComponent<ParticleSystem>();
        }

        protected virtual void LateUpdate()
        {
            // The buffer only grows, tracking maxParticles so GetParticles can return every live
            // particle.
            if (particles == null) particles = new ParticleSystem.Particle[ps.main.maxParticles];
            if (particles.Length < ps.main.maxParticles) System.Array.Resize(ref particles, ps.main.maxParticles);

            var count = ps.GetParticles(particles);
            UpdateParticles(particles, count);

            ps.SetParticles(particles, count);
        }

        protected virtual void UpdateParticles(ParticleSystem.Particle[] particles, int particleCount)
        {
        }
    }
}
