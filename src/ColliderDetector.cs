/*
 * Each frame, box-casts along every configured segment, given in the object's local space, and
 * sets detected when a hit surface faces within the allowed cone around a local normal direction.
 * detected is cleared at the start of every Update, so it reflects only the current frame and
 * stays false while detecting is off.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColliderDetector : MonoBehaviour
{
	[System.Serializable]
	public class Settings
	{
		public Vector3 start;
		public Vector3 end=Vector2.one;
		
		public NormalRange hitNormalRange;
		
		public Vector3 size=Vector2.one;
	}

	[System.Serializable]
	public class NormalRange
	{
		public Vector3 direction=Vector3.up;
		
		public float angle=90;

		public float dot
		{
			get
			{
				// The threshold is the cosine of the angle. An angle of 0 gives 1 and needs an exact
				// match, 90 gives 0, and 180 gives -1.
				return Mathf.Cos(angle*Mathf.Deg2Rad);
			}
		}
	}

    public LayerMask layerMask=-1;
    
	public List<Settings> settings=new List<Settings>();
	
	public bool detected { get; protected set; }

	bool m_detecting=true;
	public bool detecting
	{
		get
		{
			return m_detecting;
		}
		set
		{
			m_detecting=value;
		}
	}

	public RaycastHit hit { get; private set; }

	void Update ()
	{
		detected=false;
		
		if (!detecting)
		{
			return;
		}

		for (int i = 0; i < settings.Count; i++) {
			var s=settings[i];
			var origin=transform.TransformPoint(s.start);
			var halfExtents=s.size;
			var direction=transform.TransformDirection(s.hitNormalRange.direction);
			var diff=transform.TransformPoint(s.end)-origin;

			RaycastHit tempHit;
			// The box is turned by the object's rotation and cast from start toward end over
			// exactly the distance between them.
			if (Physics.BoxCast(origin,halfExtents,diff,out tempHit,transform.rotation,diff.magnitude,layerMask))
			{
				// With direction up and angle 90, a floor normal scores 1 and a vertical wall
				// scores 0, so both pass; a ceiling scores -1 and fails.
				if (Vector3.Dot(tempHit.normal,direction)>=s.hitNormalRange.dot)
				{
					detected=true;
					// Later entries in settings overwrite hit, so when several match, hit holds
					// the last one.
					hit=tempHit;
				}
			}
		}
	}
}
