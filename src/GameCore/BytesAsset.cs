using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// A binary file imported as an asset, for extensions that Unity does not import as TextAsset.
    /// </summary>
    public class BytesAsset : ScriptableObject
    {
        public byte[] bytes;
    }
}
