/*
 * Every frame, in the editor as well, turns each live particle of the sibling ParticleSystem to
 * face along its velocity. The buffer grows to the system's maxParticles and is never shrunk; only
 * the returned count of particles is rotated and written back.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(ParticleSystem))]
public class ParticleLookAtVelocity : MonoBehaviour
{
    private ParticleSystem ps;

    private ParticleSystem.Particle[] particles=new ParticleSystem.Particle[0];
    
    void Awake ()
    {
        ps=GetComponent<ParticleSystem>();
    }

    void Update ()
    {
        if (particles.Length<ps.main.maxParticles)
        {
            System.Array.Resize(ref particles,ps.main.maxParticles);
        }

        var count=ps.GetParticles(particles);

        for (int i = 0; i < count; i++) {
            particles[i].rotation3D=Quaternion.LookRotation(particles[i].velocity).eulerAngles;
        }

        ps.SetParticles(particles,count);
    }
}
