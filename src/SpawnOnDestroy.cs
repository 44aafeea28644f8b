/*
 * When this object is destroyed, spawns target at its last position and rotation. It skips this
 * while the application quits, using a quitting flag of its own.
 */
using UnityEngine;

public class SpawnOnDestroy : MonoBehaviour
{
	public Component target;
	
	void OnDestroy ()
	{
		if (!applicationIsQuitting)
		{
			target.Spawn(transform.position,transform.rotation);
		}
	}

	protected static bool applicationIsQuitting;
	
	protected virtual void OnApplicationQuit ()
	{
		applicationIsQuitting=true;
	}
}
