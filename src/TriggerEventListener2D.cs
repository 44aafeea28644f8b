/*
 * Forwards 2D trigger enter and exit messages to optional handlers, each gated by an optional
 * condition. A null condition lets every collider through, and a false result drops the event.
 */
using UnityEngine;
using System;

public class TriggerEventListener2D : MonoBehaviour
{
	public Func<Collider2D,bool> enterCondition;
	public Func<Collider2D,bool> exitCondition;
	public Action<Collider2D> onTriggerEnter;
	public Action<Collider2D> onTriggerExit;

    protected virtual void OnTriggerEnter2D (Collider2D other)
    {
        if (enterCondition!=null&&!enterCondition(other))
        {
        	return;
        }
        
        if (onTriggerEnter!=null)
        {
        	onTriggerEnter(other);
        }
    }

    protected virtual void OnTriggerExit2D (Collider2D other)
    {
         if (exitCondition!=null&&!exitCondition(other))
        {
        	return;
        }
        
        if (onTriggerExit!=null)
        {
        	onTriggerExit(other);
        }
    }

}
