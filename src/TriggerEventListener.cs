/*
 * Forwards 3D trigger enter and exit messages to assignable handlers, skipping any handler that
 * has been set to null.
 */
using UnityEngine;

public class TriggerEventListener : MonoBehaviour
{
	public TriggerEventHandler onTriggerEnter=(x)=>{};
	public TriggerEventHandler onTriggerExit=(x)=>{};
	
    protected virtual void OnTriggerEnter (Collider other)
    {
        if (onTriggerEnter!=null)
        {
        	onTriggerEnter(other);
        }
    }

    protected virtual void OnTriggerExit (Collider other)
    {
        if (onTriggerExit!=null)
        {
        	onTriggerExit(other);
        }
    }
}
