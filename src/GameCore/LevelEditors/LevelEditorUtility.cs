/*
 * Instantiates a component prefab from the level editor's Resources folder under the given parent
 * and strips the "(Clone)" suffix from its name; a missing resource yields null.
 */
using GameCore;
using UnityEngine;

namespace GameCore.LevelEditors
{
    using static GameJsonUtility;
    using static UIUtility;

    public static class LevelEditorUtility
    {
        public static T CreateChildFromLevelEditorRes<T>(this Component obj, string resPath) where T : Component
        {
            var g = Resources.Load<T>($"{LevelEditor.resRootPath}/{resPath}")?.InstantiateEx(obj?.transform);
            if (!g) return null;
            g.name = g.name.Replace("(Clone)", "");
            return g;
        }
    }
}
