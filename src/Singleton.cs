/*
 * Provides one lazily created instance per subclass type. In play mode, Instance reuses a cached
 * or scene instance, otherwise instantiates a Resources prefab named after the type, otherwise
 * adds the component to a new object. applicationIsQuitting sits on the non-generic base, so it is
 * shared by every singleton type and makes Instance return null once quitting starts.
 */
using UnityEngine;

public class Singleton : MonoBehaviour
{
    public static bool applicationIsQuitting { get; private set; }

    protected virtual void OnApplicationQuit ()
    {
        applicationIsQuitting=true;
    }
}

public class Singleton<T> : Singleton where T:Singleton<T>
{
	protected static T _instance;

	public static T Instance
	{
		get
		{
    	    if (!Application.isPlaying)
    	    {
    	        // Outside play mode this returns the loaded prefab asset itself, uncached, rather
    	        // than a scene instance.
    	        return Resources.Load<T>(typeof(T).Name);
    	    }

            if (applicationIsQuitting)
            {
                return null;
            }
            
			// Unity's null check also treats a destroyed instance as null, so a destroyed
			// singleton is looked up again.
			if (_instance==null)
			{
				_instance=FindObjectOfType(typeof(T)) as T;

				if (_instance==null)
				{
					var prefab=Resources.Load<T>(typeof(T).Name);

					if (prefab)
					{
						_instance=Instantiate(prefab);
					}
					else
					{
						var go=new GameObject();
						_instance=go.AddComponent<T>();
					}

					_instance.name=typeof(T).Name;

					if (!typeof(T).IsPublic)
					{
						_instance.gameObject.hideFlags=HideFlags.HideInHierarchy;
					}

					if (_instance.dontDestroyOnLoad)
					{
						DontDestroyOnLoad(_instance.gameObject);
					}
				}
			}
				
			return _instance;
		}
	}

	/// <summary>
	/// Subclasses can override this to return false so the instance is unloaded along with its
	/// scene.
	/// </summary>
	protected virtual bool dontDestroyOnLoad
	{
		get
		{
            return true;
		}
	}
}
