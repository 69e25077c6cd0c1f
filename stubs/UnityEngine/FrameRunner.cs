// Stand-in for Unity's player loop, driven by the example and the tests: set the input, run one
// frame of a given length, read back that frame's GUI text, list the world, clear everything.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class FrameRunner
    {
        internal static readonly List<GameObject> Objects = new();
        private static readonly HashSet<Object> Doomed = new();

        /// <summary>Keys held down, by name: w a s d e p esc shift.</summary>
        public static readonly HashSet<string> Held = new();
        /// <summary>Keys (and "lmb") pressed in the next frame only.</summary>
        public static readonly HashSet<string> Pressed = new();
        public static Vector2 MouseDelta;
        /// <summary>Debug lines written so far, newest last.</summary>
        public static readonly List<string> Log = new();
        public static bool Echo;

        /// <summary>The GUI text of the last frame.</summary>
        public static string Screen { get; private set; } = string.Empty;

        /// <summary>Button, grid item or field N (as numbered on the screen) is clicked in the next frame.</summary>
        public static void Click(int n) => Canvas.Click = n;

        /// <summary>Text field N returns this text in the next frame; the GUI keeps it from then on.</summary>
        public static void Type(int n, string text) => Canvas.Typed[n] = text;

        internal static IEnumerable<Component> LiveComponents() =>
            Objects.Where(o => !o.Dead).SelectMany(o => o.Components).Where(c => !c.Dead);

        internal static void Write(object message)
        {
            Log.Add(message?.ToString());
            if (Echo) Console.WriteLine(message);
        }

        internal static void Message(Component c, string name)
        {
            if (c is MonoBehaviour) Messages.Find(c.GetType(), name)?.Invoke(c, null);
        }

        /// <summary>Runs one frame: Update, LateUpdate, OnGUI on every live behaviour, then the destructions.</summary>
        public static string Frame(float seconds)
        {
            Time.deltaTime = seconds;
            foreach (var name in new[] { "Update", "LateUpdate" })
                foreach (var c in LiveComponents().ToList())
                    if (!c.Dead) Message(c, name);
            Canvas.Begin();
            foreach (var c in LiveComponents().ToList())
            {
                GUI.enabled = true;
                if (!c.Dead) Message(c, "OnGUI");
                Canvas.Flush();
            }
            Screen = Canvas.Text.ToString();
            Canvas.Click = null;
            Canvas.Typed.Clear();
            Pressed.Clear();
            MouseDelta = Vector2.zero;
            DestroyMarked();
            return Screen;
        }

        internal static void MarkDestroyed(Object obj)
        {
            if (obj is null || obj.Dead) return;
            Doomed.Add(obj);
            if (obj is GameObject go)
                foreach (var child in go.transform.Children) MarkDestroyed(child.gameObject);
        }

        private static void DestroyMarked()
        {
            while (Doomed.Count > 0)
            {
                var batch = Doomed.ToList();
                Doomed.Clear();
                foreach (var obj in batch) Kill(obj);
            }
        }

        private static void Kill(Object obj)
        {
            if (obj.Dead) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToList()) Kill(child.gameObject);
                foreach (var c in go.Components.ToList()) Kill(c);
                go.transform.SetParent(null, false);
                go.Dead = true;
                Objects.Remove(go);
                return;
            }
            var component = (Component)obj;
            Message(component, "OnDisable");
            Message(component, "OnDestroy");
            component.Dead = true;
            component.gameObject.Components.Remove(component);
        }

        /// <summary>Each live object: name, world position and, where it has one, its TextMesh text.</summary>
        public static string World()
        {
            var b = new StringBuilder();
            foreach (var go in Objects.Where(o => !o.Dead))
            {
                var text = go.GetComponent<TextMesh>()?.text;
                b.AppendLine($"{go.name} {go.transform.position}" + (string.IsNullOrEmpty(text) ? "" : $" \"{text}\""));
            }
            return b.ToString();
        }

        /// <summary>Destroys everything at once (OnDisable, OnDestroy) and forgets the input.</summary>
        public static void Clear()
        {
            Doomed.Clear();
            foreach (var go in Objects.ToList()) Kill(go);
            Objects.Clear();
            Doomed.Clear();
            Held.Clear();
            Pressed.Clear();
            Log.Clear();
            Canvas.Typed.Clear();
            Canvas.Click = null;
            GUIUtility.keyboardControl = 0;
            MouseDelta = Vector2.zero;
            Screen = string.Empty;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
