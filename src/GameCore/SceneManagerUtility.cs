/*
 * Loads a scene additively, gathers its root objects under one new GameObject named after the
 * scene, and merges the scene into the active one. Optionally it caches that object by scene name,
 * so it is built only once and kept across scene loads. The public Coroutine methods only start
 * the IEnumerator versions on the given MonoBehaviour, and singletonLookup is the cache they
 * share.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using Debug = UnityEngine.Debug;

namespace GameCore
{
	public static class SceneManagerUtility
	{
		static Dictionary<string, GameObject> singletonLookup = new Dictionary<string, GameObject>();

		/// <summary>
		/// 讀取場景成為一個物件，
		/// 其parent底下則是場景的root物件清單
		/// </summary>
		public static Coroutine LoadSceneAsGameObject(MonoBehaviour coroutineHandler, string name, System.Action<GameObject> rootCallback = null)
		{
			return coroutineHandler.StartCoroutine(LoadSceneAsGameObject(name, rootCallback));
		}

		/// <summary>
		/// 讀取場景成為一個Singleton物件
		/// 會退化成不會重讀 / 產生新的物件
		/// </summary>
		public static Coroutine LoadSceneAsSingleton(MonoBehaviour coroutineHandler, string name, Action<GameObject> rootCallback = null)
		{
			return coroutineHandler.StartCoroutine(LoadSceneAsSingleton(name, rootCallback));
		}

		public static void UnloadSingletonScene(string name)
		{
			if (singletonLookup.ContainsKey(name))
			{
				// The entry stays, but a destroyed object tests false in LoadSceneAsSingleton, so
				// the next request loads the scene again.
				GameObject.Destroy(singletonLookup[name]);
			}
		}

		/// <summary>
		/// 迭代當下的場景
		/// </summary>
		public static IEnumerable<Scene> GetAllScenes()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				yield return SceneManager.GetSceneAt(i);
			}
		}



		public static IEnumerator LoadSceneAsGameObject(string name, Action<GameObject> rootCallback = null)
		{
			yield return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
			Scene scene = SceneManager.GetSceneByName(name);
			// The holder is created in the active scene, and the callback runs before MergeScenes
			// moves the loaded scene's contents into the active scene.
			GameObject obj = new GameObject(name);
			foreach (GameObject gameObject in scene.GetRootGameObjects())
			{
				gameObject.transform.SetParent(obj.transform);
			}
			if (rootCallback != null)
			{
				rootCallback(obj);
			}
			SceneManager.MergeScenes(scene, SceneManager.GetActiveScene());


		}

		public static IEnumerator LoadSceneAsSingleton(string name, Action<GameObject> rootCallback = null)
		{
			GameObject singleton = null;
			// A name that was never loaded leaves singleton null, which takes the same load path
			// as a destroyed entry.
			singletonLookup.TryGetValue(name, out singleton);
			if (!singleton)
			{
				yield return LoadSceneAsGameObject(name, x =>
				{
					singleton = x;
				});
				// A request for the same scene that finished loading first keeps its copy; this one goes.
				GameObject loaded = null;
				if (singletonLookup.TryGetValue(name, out loaded) && loaded)
				{
					GameObject.Destroy(singleton);
					singleton = loaded;
				}
				GameObject.DontDestroyOnLoad(singleton);
			}
			singletonLookup[name] = singleton;
			if (rootCallback != null)
			{
				rootCallback(singleton);
			}
		}

	}
}
