using UnityEngine;

namespace LanteFen
{
    // Thème et dessin des panneaux d'EvrivikLayout : aplats sombres, texte clair.
    internal static class EvrivikGui
    {
        public const float Row = 24f;
        private const float LineHeight = 18f;
        private const string TextColor = "#E6EAF0";
        private static readonly Color Panel = new Color(0.11f, 0.13f, 0.16f), Raised = new Color(0.2f, 0.23f, 0.28f),
            Sunken = new Color(0.07f, 0.08f, 0.1f), Accent = new Color(0.27f, 0.5f, 0.85f);

        /// <summary>
        /// Off, the panel draws with the engine's default look.
        /// </summary>
        public static bool Themed = true;
        public static readonly GUIStyle Label = new GUIStyle { richText = true };
        public static readonly GUIStyle ScrollThumb = new GUIStyle();

        // Dernier clic pris par un panneau, pour le distinguer d'un clic destiné au jeu.
        internal static int LastClickOwner;
        internal static Vector2 LastClickPosition;

        public static float TextHeight(string text) => text.Split('\n').Length * LineHeight;

        // Left and top edges are inside, right and bottom edges outside.
        public static bool Contains(Rect r, Vector2 p) => p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;

        public static void Use(Event e) => e.Use();

        public static void NoteClick(int owner, Vector2 position)
        {
            LastClickOwner = owner;
            LastClickPosition = position;
        }

        public static void DrawSection(Rect r) => Fill(r, Panel, "");

        public static void DrawField(Rect r, bool focused) => Fill(r, focused ? Accent : Sunken, "");

        public static void DrawButton(Rect r, string text, bool on)
        {
            Fill(r, on ? Accent : Raised, "");
            if (text.Length > 0) GUI.Label(r, Paint(on ? "<b>" + text + "</b>" : text), Label);
        }

        public static void DrawCheck(Rect r, string text, bool on)
        {
            Fill(new Rect(r.x, r.y + 4, r.height - 8, r.height - 8), on ? Accent : Sunken, on ? "✓" : "");
            GUI.Label(new Rect(r.x + r.height, r.y, r.width - r.height, r.height), Paint(text), Label);
        }

        // Sans le thème, la boîte par défaut du moteur.
        private static void Fill(Rect r, Color color, string text)
        {
            if (Themed) GUI.backgroundColor = color;
            GUI.Box(r, text);
            GUI.backgroundColor = Color.white;
        }

        private static string Paint(string text) => Themed ? $"<color={TextColor}>{text}</color>" : text;
    }
}
