// Stand-in for Unity's IMGUI (GUI, GUILayout, GUIStyle, GUIStyleState, GUISkin, GUIContent, GUILayoutOption, TextAnchor), used by debug menus: nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Only name, fontSize, alignment and the normal state are copied here; Unity's copy
        /// constructor copies every setting of the style.
        /// </summary>
        public GUIStyle(GUIStyle other) { if (other == null) return; name = other.name; fontSize = other.fontSize; alignment = other.alignment; normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor }; }
        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        /// <summary>No font is here: a rough size of 0.6 em per character and one line.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float em = fontSize > 0 ? fontSize : 12;
            return new Vector2((content?.text?.Length ?? 0) * em * 0.6f, em * 1.2f);
        }
        /// <summary>
        /// Makes a new default style that only carries the name, while Unity looks the name up in
        /// the current skin.
        /// </summary>
        public static implicit operator GUIStyle(string str) => new GUIStyle { name = str };
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        /// <summary>
        /// No control in this stub ever sets changed; it only holds what the caller assigns.
        /// </summary>
        public static bool changed { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin();
        public static bool Button(Rect position, string text) => false;
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static void Label(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// Returns the text unchanged, since nothing can be typed here; Unity returns the edited
        /// text.
        /// </summary>
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }
}
