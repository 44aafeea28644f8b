/*
 * Reparents this object at Start. A null parent moves it to the scene root.
 */
using UnityEngine;

public class SetParentOnStart : MonoBehaviour
{
	public Transform parent;
	
	void Start ()
	{
		transform.parent=parent;
	}

}
