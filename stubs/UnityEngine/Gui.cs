// Stand-in for the engine's immediate-mode GUI. There is no layout and no rendering: what a Repaint
// pass draws is kept as lines in PlayerLoop.Drawn, and the host presses buttons by their text.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, Layout, Repaint, Used }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public Vector2 mousePosition;
        public int button;
        public void Use() { type = EventType.Used; }
    }

    public enum FontStyle { Normal, Bold }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public class Texture2D
    {
        public static readonly Texture2D whiteTexture = new Texture2D();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static readonly Stack<Vector2> groups = new Stack<Vector2>();

        public static GUISkin skin;
        public static Color color = new Color(1f, 1f, 1f);
        public static Matrix4x4 matrix;
        public static bool enabled = true;

        internal static void Draw(string line)
        {
            if (Event.current.type == EventType.Repaint) PlayerLoop.Drawn.Add(line);
        }

        /// <summary>
        /// This stub draws and records nothing, unlike Unity, which paints a box.
        /// </summary>
        public static void Box(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text) { Draw(text); }
        public static void DrawTexture(Rect position, Texture2D image) { Draw("texture " + position.width.ToString("0") + " wide " + color); }
        /// <summary>
        /// This stub does nothing, whereas in Unity this area lets the player drag the window.
        /// </summary>
        public static void DragWindow(Rect position) { }

        // A group shifts the mouse into its own coordinates until it ends.
        public static void BeginGroup(Rect position)
        {
            var offset = new Vector2(position.x, position.y);
            groups.Push(offset);
            Event.current.mousePosition -= offset;
        }

        public static void EndGroup() { Event.current.mousePosition += groups.Pop(); }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// This stub leaves GUI.matrix unchanged, unlike Unity, which rotates it around the pivot.
        /// </summary>
        public static void RotateAroundPivot(float angle, Vector2 pivot) { }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// This stub always places the rect at 0,0, whereas Unity's layout places it after what the
        /// group already holds.
        /// </summary>
        public static Rect GetRect(float width, float height) { return new Rect(0f, 0f, width, height); }
    }

    public static class GUILayout
    {
        internal static string pressed;

        /// <summary>Host side: the button with this text returns true once in the next frame.</summary>
        public static void Press(string text) { pressed = text; }

        public static Rect Window(int id, Rect rect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Draw("== " + text + " ==");
            func(id);
            return rect;
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Draw(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Draw(text); }
        public static void Space(float pixels) { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }

        public static bool Button(string text)
        {
            GUI.Draw("[" + text + "]" + (GUI.enabled ? "" : " (disabled)"));
            if (!GUI.enabled || text != pressed) return false;
            pressed = null;
            return true;
        }
    }
}
