// Stand-in for Unity's TextAsset and AudioClip assets and the immediate-mode GUI (GUI, GUIStyle), which draws nothing.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset(string text) { m_Text = text ?? ""; }
        public string text { get { return m_Text; } }
    }

    public sealed class AudioClip : Object { }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    // Nothing is drawn: EngineLoop.Frame runs the OnGUI pass and keeps what it drew as text (drawn), for the host to
    // list; the host's input for the next pass is a press on the button with a text (press) or text typed into the
    // n-th text field (type).
    public static class GUI
    {
        public static Color contentColor { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();
        public static System.Collections.Generic.List<string> drawn { get; } = new System.Collections.Generic.List<string>();
        public static string press;
        public static readonly System.Collections.Generic.Dictionary<int, string> type = new System.Collections.Generic.Dictionary<int, string>();
        static int s_Field;
        internal static void BeginPass() { drawn.Clear(); s_Field = 0; }
        internal static void EndPass() { press = null; type.Clear(); }
        public static void Label(Rect position, string text) { drawn.Add("\"" + text + "\""); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) { drawn.Add(text + " [button]"); return text == press; }
        public static string TextField(Rect position, string text)
        {
            int n = s_Field++;
            if (type.TryGetValue(n, out var typed)) text = typed;
            drawn.Add("field" + n + " \"" + text + "\"");
            return text;
        }
    }
}
