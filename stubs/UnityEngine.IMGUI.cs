// Stand-in for the engine's immediate-mode GUI: its events and draw calls. The renderer is not
// rebuilt: nothing is drawn, but the calls of the last pass are kept (kind, rect, text), so that
// what would be on screen can be printed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { Repaint, MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Used }

    public enum KeyCode { None, Backspace, Return, KeypadEnter, Escape }

    public class Event
    {
        private static Event _current;
        private Vector2 _mouse;

        // Un nouvel événement ouvre une nouvelle passe.
        public static Event current
        {
            get => _current;
            set
            {
                _current = value;
                GUI.Drawn.Clear();
            }
        }

        public EventType type { get; set; }
        public int button { get; set; }
        public Vector2 delta { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }

        // Inside a group the position is relative to the group's corner.
        public Vector2 mousePosition
        {
            get => new Vector2(_mouse.x - GUI.Origin.x, _mouse.y - GUI.Origin.y);
            set => _mouse = new Vector2(value.x + GUI.Origin.x, value.y + GUI.Origin.y);
        }

        public void Use() => type = EventType.Used;
    }

    public class GUIStyle
    {
        public bool richText { get; set; }
    }

    public static class GUI
    {
        // Draw calls of the last pass, in screen coordinates.
        public static readonly List<(string Kind, Rect Rect, string Text)> Drawn = new();
        private static readonly Stack<Rect> Groups = new();

        public static bool enabled { get; set; } = true;
        public static Color backgroundColor { get; set; } = Color.white;

        internal static Vector2 Origin => Groups.Count == 0 ? Vector2.zero : new Vector2(Groups.Peek().x, Groups.Peek().y);

        public static void Label(Rect position, string text, GUIStyle style) => Draw("Label", position, text);

        public static void Box(Rect position, string text) => Draw("Box", position, text);

        public static void Box(Rect position, string text, GUIStyle style) => Draw("Box", position, text);

        public static void BeginGroup(Rect position) =>
            Groups.Push(new Rect(position.x + Origin.x, position.y + Origin.y, position.width, position.height));

        public static void EndGroup() => Groups.Pop();

        private static void Draw(string kind, Rect r, string text)
        {
            // A group clips what lies wholly outside it.
            if (Groups.Count > 0 && (r.y + r.height <= 0 || r.y >= Groups.Peek().height)) return;
            Drawn.Add((kind, new Rect(r.x + Origin.x, r.y + Origin.y, r.width, r.height), text));
        }
    }
}
