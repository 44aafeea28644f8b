/*
 * Each frame, runs a linecast for every configured segment, given in local coordinates, and sets
 * detected when any of them hits something on layerMask.
 */
using UnityEngine;
using System.Collections.Generic;

public class LinecastDetector : MonoBehaviour
{
	[System.Serializable]
	public class Line
	{
		public Vector3 start;
		
		public Vector3 end;
	}

    Transform m_tsm;
    public Transform tsm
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
    
    public List<Line> lines=new List<Line>();
    
    public LayerMask layerMask=-1;
    
	public bool detected { get; private set; }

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

	void Update ()
	{
		// While detecting is off, Update returns before the reset, so detected keeps the value it
		// had when detection stopped.
		if (!detecting)
		{
			return;
		}
		
		detected=false;

		
		for (int i = 0; i < lines.Count; i++) {
			RaycastHit hit;
			if (Physics.Linecast(GetStart(lines[i]),GetEnd(lines[i]),out hit,layerMask))
			{
				detected=true;
			}
		}
	}

	Vector3 GetStart (Line line)
	{
		return tsm.TransformPoint(line.start);
	}

	Vector3 GetEnd (Line line)
	{
		return tsm.TransformPoint(line.end);
	}

	/// <summary>
	/// Draws each segment at its world position so it can be seen in the Scene view.
	/// </summary>
	void OnDrawGizmos()
	{
		for (int i = 0; i < lines.Count; i++) {
			Debug.DrawLine(GetStart(lines[i]),GetEnd(lines[i]));
		}
	}
}
