/*
 * Builds an endless strip of prefab segments. While an object tagged Player stays in this trigger,
 * the repeater steps forward along direction, places a new segment there, raises onRepeat and
 * destroys the oldest queued segment once more than maxSegmentCount exist. Init runs once: either
 * Create calls it at once and Start then finds it done, or Start calls it with the serialized
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class Repeater : MonoBehaviour
{
	public event Action<Transform> onRepeat=(instance)=>{};
	
	[SerializeField]
	Transform m_prefab;

	public Transform prefab
	{
		get { return m_prefab; }
		set { m_prefab = value; }
	}

	[SerializeField]
	Vector2 m_direction=Vector2.right;

	public Vector2 direction
	{
		get { return m_direction; }
		set { m_direction = value; }
	}
	
	public Vector2 center;

	public Vector2 size=new Vector2(10,10);

	public int maxSegmentCount=5;
	
	Queue<Transform> instances=new Queue<Transform>();

	Transform m_tsm;

	Transform tsm
	{
		get
		{
			if (m_tsm!=null)
			{
				return m_tsm;
			}
			
			return m_tsm=GetComponent<Transform>();
		}
	}

	BoxCollider2D m_trigger;

	BoxCollider2D trigger
	{
		get
		{
			return GetTrigger();
		}
	}

	BoxCollider2D GetTrigger ()
	{
		if (m_trigger==null)
		{
			m_trigger=gameObject.GetComponent<BoxCollider2D>();
			// The collider is forced to be a trigger so the player passes through it and
			// OnTriggerStay2D fires.
			m_trigger.isTrigger=true;
		}

		return m_trigger;
	}

	public static Repeater Create (Transform prefab,Vector2 direction,Vector2 center,Vector2 size)
	{
		var repeater=new GameObject(typeof(Repeater).Name).AddComponent<Repeater>();
		repeater.Init(prefab,direction,center,size);
		return repeater;
	}

	void Start ()
	{
		Init(prefab,direction,center,size);
	}

	Vector2 lastSize;
	
	bool inited;
	
	void Init (Transform prefab, Vector2 direction, Vector2 center, Vector2 size)
	{
		if (inited)
		{
			return;
		}

		this.direction=direction;
		this.prefab=prefab;
		this.center=center;
		this.size=size;
		this.lastSize=size;
		GetTrigger();
		InstantiatePrefab();
		inited=true;
	}

	void OnTriggerStay2D (Collider2D co)
	{
		if (!inited)
		{
			return;
		}
		if (co.tag=="Player")
		{
			var instance=MoveNext();
			
			onRepeat(instance);

			if (instances.Count>maxSegmentCount)
			{
				Destroy(instances.Dequeue().gameObject);
			}
		}
	}

	/// <summary>
	/// The new size takes effect at the next MoveNext. lastSize still holds the previous size, so
	/// that step bridges the two.
	/// </summary>
	public void SetPrefab (Transform prefab,Vector2 size)
	{
		this.prefab=prefab;
		this.size=size;
	}

	public Transform MoveNext()
	{
		// The step is half the previous segment plus half the new one along direction, in local
		// space. With lastSize (10,10), size (4,4) and direction right, the repeater moves 7 local
		// units to the right.
		tsm.position=tsm.TransformPoint(Vector3.Scale(direction,(lastSize/2+size/2)));
		
		var instanceTsm=InstantiatePrefab();

		lastSize=size;

		return instanceTsm;
	}

	Transform InstantiatePrefab()
	{
		var instance=Instantiate(prefab,transform.position,transform.rotation);
		// Segments go under the repeater's parent rather than the repeater, so moving the repeater
		// forward leaves them in place.
		instance.parent=transform.parent;

		instances.Enqueue(instance);

		return instance;
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color=Color.white*0.5f;
		Gizmos.DrawWireCube(transform.TransformPoint(center),size);
	}
}
