// Stand-in for the Unity engine: Font, TextMesh, TextAnchor.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleLeft = 3 }

    public class Font : Object
    {
        static Font s_Builtin;
        Material m_Material;

        internal static Font builtin { get { return s_Builtin ??= new Font { name = "Arial" }; } } // stand-in: the built-in font

        // A blank font atlas: a material with a blank texture.
        public Material material { get { return m_Material ??= new Material(Shader.Find("UI/Default Font")) { mainTexture = new Texture2D(32, 32) }; } }
    }

    public class TextMesh : Component
    {
        [SerializeField] Font m_Font;

        public string text = "";
        public Font font { get { return m_Font ??= Font.builtin; } }
    }
}
