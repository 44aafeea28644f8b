// Stand-in for the Unity engine: immediate-mode GUI (GUI.Label draws nothing), GUIStyle, GUIUtility.systemCopyBuffer.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public class GUIUtility
    {
        // The clipboard, kept in memory.
        public static string systemCopyBuffer { get; set; } = "";
    }
}
