/*
 * For each collision event of the sibling ParticleSystem, spawns prefab at the intersection point
 * facing along the particle's velocity. It can also parent the spawned object to the hit
 * collider's transform so it follows that object.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ParticleSystem))]
public class SpawnOnParticleCollision : MonoBehaviour
{
    public System.Action<ParticleCollisionEvent> onParticleCollision=(c)=>{};

    public Transform prefab;

    ParticleSystem ps;
    List<ParticleCollisionEvent> evts=new List<ParticleCollisionEvent>();

    public bool setParentToTarget;

    void Awake ()
    {
    	ps=GetComponent<ParticleSystem>();
    }

    void OnParticleCollision (GameObject other)
    {
        // The event list is reused across calls, and only the returned number of entries belongs
        // to this collision.
        var evtCount=ps.GetCollisionEvents(other,evts);

        for (int i = 0; i < evtCount; i++) {
            var instanceTsm=prefab.Spawn(evts[i].intersection,Quaternion.LookRotation(evts[i].velocity));

            if (setParentToTarget)
            {
                instanceTsm.parent=evts[i].colliderComponent.transform;
            }
        }
    }
}
