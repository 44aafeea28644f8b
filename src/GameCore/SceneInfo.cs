/*
 * Holds a scene prefab path and the GameScene type to attach to it, and loads, reloads, unloads or
 * exits one live copy, whose component is kept in component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class SceneInfo : ObjInfo
    {
        public string resPath;
        public GameScene component;
        public Type sceneType;
        public Action onLoad;
        public Action loadNextScene;
        public float lastLoadTime;

        public Canvas canvas { get => component.FindChild<Canvas>("Canvas"); }

        public void Reload()
        {
            Unload();
            Load();
        }

        public void Unload()
        {
            // Unload, like Exit, does nothing before the first Load.
            if (component == null)
                return;

            component.Unload();
        }

        public GameScene Load()
        {
            var prefab = Res.GetPrefab(resPath);
            // The prefab is made inactive before cloning so the copy starts inactive, and the
            // added GameScene does not wake until sceneInfo is set and the copy is activated.
            prefab.SetActive(false);
            var newScene = prefab.CloneGameObjectAsChild(Util.app.transform, true);
            newScene.name = newScene.name.Replace("(Clone)", "");
            var component = newScene.gameObject.AddComponent(sceneType) as GameScene;
            component.sceneInfo = this;
            this.component = component;
            prefab.SetActive(true);
            newScene.SetActive(true);
            onLoad?.Invoke();
            lastLoadTime = Time.time;
            return component;
        }

        public async void Exit()
        {
            if (component == null)
                return; 
            component.Exit();
        }
    }
}
