// Stand-in for the engine's immediate-mode GUI (UnityEngine): nothing is laid out or drawn.
// GUILayout.Label puts its text in Engine.Labels for the frame, and GUILayout.Button reports the
// click that the start handed in with Engine.ClickGUIButton.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public RectOffset margin = new RectOffset(0, 0, 0, 0);
        public float fixedWidth;
        public float fixedHeight;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public Font font;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            padding = other.padding;
            margin = other.margin;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            normal = new GUIStyleState { background = other.normal.background };
            hover = new GUIStyleState { background = other.hover.background };
            font = other.font;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color = new Color(1, 1, 1, 1);
        public static GUISkin skin = new GUISkin();
    }

    public class GUILayoutOption { }

    public static class GUILayout
    {
        /// <summary>
        /// Only in this stub, the area, style and all layout calls below lay nothing out, unlike
        /// Unity.
        /// </summary>
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }
        /// <summary>
        /// The scroll position comes back unchanged, whereas Unity returns it moved by the user's
        /// scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Engine.Labels.Add(text); }

        /// <summary>
        /// The first Button call after a click returns true, whatever its text, and clears the
        /// click; Unity returns true only for the button that was clicked.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            bool clicked = Engine.sGuiClick;
            Engine.sGuiClick = false;
            return clicked;
        }
    }
}
