/*
 * After the other updates each frame, moves this object to where a ray from the main camera
 * through the mouse hits a collider. The camera is looked up again each frame until one exists,
 * and the object stays put when nothing is hit.
 */
using UnityEngine;

public class SetPositionToMouseRayHit : MonoBehaviour 
{
	Transform tsm;

    Camera mainCam;

	void Awake ()
	{
		tsm=transform;
	}

	void LateUpdate () {
		RaycastHit hit;
        
        if (mainCam==null)
        {
            mainCam=Camera.main;
        }
        
        if (!mainCam)
        {
            return;
        }

		if (Physics.Raycast(mainCam.ScreenPointToRay(Input.mousePosition),out hit))
		{
			tsm.position=hit.point;
		}
	}
}
