// Stand-in for the Unity engine: scenes (no scene files: loading a name makes an empty scene of that name).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal class SceneData // stand-in
    {
        internal string name;
        internal List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name { get { return data != null ? data.name : null; } }
        public GameObject[] GetRootGameObjects() { return data != null ? data.roots.ToArray() : new GameObject[0]; }

    }

    public static class SceneManager
    {
        internal static List<SceneData> scenes = new List<SceneData>();
        internal static SceneData active, dontDestroy;

        internal static SceneData ActiveSceneData // stand-in
        {
            get {
                if (active == null) { active = new SceneData { name = "Main" }; scenes.Add(active); }
                return active;
            }
        }

        internal static SceneData DontDestroyScene // stand-in
        {
            get { return dontDestroy ?? (dontDestroy = new SceneData { name = "DontDestroyOnLoad" }); }
        }

        internal static void Reset() // stand-in
        {
            scenes.Clear();
            active = null;
            dontDestroy = null;
        }

        public static int sceneCount { get { return ActiveSceneData != null ? scenes.Count : 0; } }
        public static Scene GetActiveScene() { return new Scene(ActiveSceneData); }
        public static Scene GetSceneAt(int index) { return new Scene(scenes[index]); }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in scenes) if (s.name == name) return new Scene(s);
            return new Scene(null);
        }

        static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            SceneData s = new SceneData { name = sceneName };
            if (mode == LoadSceneMode.Single) {
                foreach (SceneData old in scenes) foreach (GameObject g in old.roots) Object.Destroy(g);
                scenes.Clear();
                active = s;
            }
            scenes.Add(s);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            foreach (GameObject g in sourceScene.GetRootGameObjects()) g.MoveToScene(destinationScene.data);
            scenes.Remove(sourceScene.data);
            if (active == sourceScene.data) active = destinationScene.data;
        }
    }
}
