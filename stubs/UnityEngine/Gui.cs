// Stand-in for Unity's immediate-mode GUI, drawn as text: labels and boxes as their text, buttons,
// selection-grid items and text fields numbered in draw order. FrameRunner collects each frame's
// lines and delivers the clicks and the typing.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            richText = other.richText;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new();
        public GUIStyle box { get; } = new();
    }

    public sealed class GUILayoutOption { }

    public static class GUIUtility
    {
        /// <summary>The number of the text field that holds the keyboard, 0 for none; typing into a field gives it the keyboard.</summary>
        public static int keyboardControl { get; set; }
    }

    public enum EventType { MouseDown, Repaint }

    public sealed class Event
    {
        public static Event current { get; } = new();

        /// <summary>MouseDown in a frame with a click or typing, else Repaint.</summary>
        public EventType type => Canvas.Click != null || Canvas.Typed.Count > 0 ? EventType.MouseDown : EventType.Repaint;
    }

    public static class GUI
    {
        public static bool enabled { get; set; } = true;
        public static GUISkin skin { get; } = new();

        /// <summary>
        /// The Rect is ignored and only the text is written, whereas Unity draws at that position.
        /// </summary>
        public static void Label(Rect position, string text) => Canvas.Item(text);
        public static void Box(Rect position, string text) => Canvas.Item(text);
        public static bool Button(Rect position, string text) => Canvas.Button(text, false);
    }

    public static class GUILayout
    {
        /// <summary>
        /// The options carry no size here; Unity's options set the layout width or height.
        /// </summary>
        public static GUILayoutOption Width(float width) => new();
        public static GUILayoutOption Height(float height) => new();

        public static void BeginArea(Rect screenRect, GUIStyle style) => Canvas.Break();
        public static void EndArea() => Canvas.Flush();
        public static void BeginHorizontal(params GUILayoutOption[] options) => Canvas.Open(true);
        public static void EndHorizontal() => Canvas.Close();
        public static void BeginVertical(params GUILayoutOption[] options) => Canvas.Open(false);
        public static void EndVertical() => Canvas.Close();
        /// <summary>
        /// The position comes back unchanged, because nothing scrolls here; Unity returns the
        /// position after the user scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        /// <summary>
        /// Spacing adds nothing to the text, while Unity inserts empty space into the layout.
        /// </summary>
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) => Canvas.Item(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Canvas.Item(text);
        public static bool Button(string text, params GUILayoutOption[] options) => Canvas.Button(text, false);

        /// <summary>
        /// xCount is ignored, and each item is written as its own numbered button; Unity arranges
        /// the items in xCount columns and returns the clicked index.
        /// </summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            var result = selected;
            for (var i = 0; i < texts.Length; i++)
                if (Canvas.Button(texts[i], i == selected)) result = i;
            return result;
        }

        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            var n = ++Canvas.Controls;
            if (Canvas.Typed.TryGetValue(n, out var typed) && GUI.enabled)
            {
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
                GUIUtility.keyboardControl = n;
            }
            Canvas.Item($"[{n}] ✎ \"{text}\"");
            return text;
        }
    }

    /// <summary>The text that one frame's GUI calls write.</summary>
    internal static class Canvas
    {
        public static readonly StringBuilder Text = new();
        public static readonly List<string> Line = new();
        public static readonly Dictionary<int, string> Typed = new();
        /// <summary>Open layout groups, innermost last: true for a row, whose items share a line.</summary>
        private static readonly Stack<bool> Groups = new();
        public static int Controls;
        public static int? Click;

        public static void Begin()
        {
            Text.Clear();
            Line.Clear();
            Groups.Clear();
            Controls = 0;
        }

        public static void Open(bool row)
        {
            Flush();
            Groups.Push(row);
        }

        public static void Close()
        {
            Flush();
            if (Groups.Count > 0) Groups.Pop();
        }

        public static void Item(string text)
        {
            Line.Add(text);
            if (Groups.Count == 0 || !Groups.Peek()) Flush();
        }

        public static bool Button(string text, bool chosen)
        {
            var n = ++Controls;
            Item($"[{n}]{(chosen ? "●" : "")} {text}{(GUI.enabled ? "" : " (kapalı)")}");
            return GUI.enabled && Click == n;
        }

        public static void Flush()
        {
            if (Line.Count > 0) Text.AppendLine(string.Join("  ", Line.Select(l => l.TrimEnd('\n', '\r').Replace("\n", "\n  "))));
            Line.Clear();
        }

        public static void Break()
        {
            Flush();
            Groups.Clear();
            if (Text.Length > 0) Text.AppendLine();
        }
    }
}
