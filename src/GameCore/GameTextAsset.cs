using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// A text file imported as an asset, for extensions that Unity does not import as TextAsset.
    /// </summary>
    public class GameTextAsset : ScriptableObject
    {
        public string text;
    }
}
