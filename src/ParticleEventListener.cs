/*
 * Turns each particle collision of the sibling ParticleSystem into one onParticleCollision call
 * per collision event.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleEventListener : MonoBehaviour
{
    public System.Action<ParticleCollisionEvent> onParticleCollision=(c)=>{};

    ParticleSystem ps;

    List<ParticleCollisionEvent> evts=new List<ParticleCollisionEvent>();

    void Awake ()
    {
    	ps=GetComponent<ParticleSystem>();
    }

    void OnParticleCollision (GameObject other)
    {
        // The reused list is filled with the events against other, and only the returned number of
        // entries is read.
        var evtCount=ps.GetCollisionEvents(other,evts);

        for (int i = 0; i < evtCount; i++) {
            onParticleCollision(evts[i]);
        }
    }
}
