/*
 * Forwards Unity's 2D trigger and collision messages for this object to public delegates, so other
 * code can react by assigning or combining handlers instead of subclassing. Each delegate starts
 * as an empty lambda, so a message can be forwarded even when nothing has subscribed.
 */
using UnityEngine;
using System;

public class Collider2DEventListener : MonoBehaviour
{
    public Collider2D co { get; private set; }
    public System.Action<Collider2D> onTriggerEnter=(x)=>{};
    public System.Action<Collider2D> onTriggerStay=(x)=>{};
    public System.Action<Collider2D> onTriggerExit=(x)=>{};
    public System.Action<Collision2D> onCollisionEnter=(x)=>{};
    public System.Action<Collision2D> onCollisionStay=(x)=>{};
    public System.Action<Collision2D> onCollisionExit=(x)=>{};

    /// <summary>
    /// Caches this object's own Collider2D in co. A subclass that overrides Awake must call the
    /// base method to keep co filled.
    /// </summary>
    protected virtual void Awake ()
    {
    	co=GetComponent<Collider2D>();
    }

    protected virtual void OnTriggerEnter2D (Collider2D other)
    {
        onTriggerEnter(other);
    }

    protected virtual void OnTriggerStay2D (Collider2D other)
    {
        onTriggerStay(other);
    }

    protected virtual void OnTriggerExit2D (Collider2D other)
    {
        onTriggerExit(other);
    }

    protected virtual void OnCollisionEnter2D (Collision2D collision)
    {
        onCollisionEnter(collision);
    }

    protected virtual void OnCollisionStay2D (Collision2D collision)
    {
        onCollisionStay(collision);
    }

    protected virtual void OnCollisionExit2D (Collision2D collision)
    {
        onCollisionExit(collision);
    }
}
