// Start: plays the mod loader's and the game's part, one command a line on standard input, and
// shows the LanteFen layout with one small panel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanteFen;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using VelteTix;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Printed for an unknown command, or for a known one whose arguments fail its when clause,
        /// since every such case falls through to default.
        /// </summary>
        private const string Usage = "usage: menu | click | lang CODE | fps | down X Y | drag X Y | up X Y | key NAME | type TEXT | wheel DY | screen";
        /// <summary>
        /// Null until a "menu" command opens one; the fps case, ShowGame and CheckBoxRow each check
        /// it first.
        /// </summary>
        private static SettingsMenu _menu;
        /// <summary>
        /// One panel for the whole run, so its toggles, text, clicks and scroll offset carry from
        /// one command to the next.
        /// </summary>
        private static readonly DemoPanel Panel = new DemoPanel();
        /// <summary>
        /// Last position given by down, drag or up; a wheel command carries no position, so its
        /// event reuses this one.
        /// </summary>
        private static Vector2 _pointer;

        private static void Main()
        {
            // Comme le chargeur : le plug-in est construit, puis chargé.
            new Plugin().Load();
            string line;
            // Reads until standard input ends; a blank line gives a null command, which falls to
            // the usage text.
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var show = Run(words.FirstOrDefault(), words.Skip(1).ToArray(), line.Trim());
                // The frame runs after the command, so any live behaviour's Update sees the change
                // (a new menu, a new language) before the state is printed.
                MonoBehaviour.RunFrame();
                // Null after an unknown command, so only the usage text is printed for it.
                show?.Invoke();
            }
        }

        // Runs one command and gives what to show after the frame: the game or the panel.
        private static Action Run(string command, string[] args, string line)
        {
            // Each argument is parsed with the invariant culture, so "1.5" reads the same under
            // any system culture; a word that is not a number becomes NaN, which the numeric cases
            // below reject.
            float[] n = args.Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : float.NaN).ToArray();
            switch (command)
            {
                case "menu" when args.Length == 0:
                    _menu = new GameObject("Settings").AddComponent<SettingsMenu>();
                    return ShowGame;
                case "click" when args.Length == 0:
                    // Le joueur coche ou décoche la case, comme le fait l'interface.
                    var box = CheckBoxRow()?.GetComponentInChildren<Toggle>(true);
                    // With no menu open or no row found, the click has no effect but the game is
                    // still shown.
                    if (box != null) box.isOn = !box.isOn;
                    return ShowGame;
                case "lang" when args.Length == 1:
                    // Lang.Pick reads the locale on every call, so text follows the new language
                    // from the next frame on.
                    LocalizationSettings.SelectedLocale = Locale.CreateLocale(args[0]);
                    return ShowGame;
                case "fps" when args.Length == 0:
                    // Does nothing before a "menu" command; otherwise the menu sets its row
                    // navigation again, which ShowGame then prints.
                    _menu?.ApplyFrameRate();
                    return ShowGame;
                // The when clause guards all three words: exactly two numbers. For example "drag
                // 150 20" sets the pointer to (150, 20) and passes a MouseDrag there.
                case "down" or "drag" or "up" when n.Length == 2 && !n.Any(float.IsNaN):
                    _pointer = new Vector2(n[0], n[1]);
                    var type = command == "down" ? EventType.MouseDown : command == "drag" ? EventType.MouseDrag : EventType.MouseUp;
                    // Each event runs a complete layout pass of the panel; no Repaint pass is sent
                    // between commands.
                    Panel.Pass(new Event { type = type, mousePosition = _pointer });
                    return Panel.Show;
                case "key" when args.Length == 1 && Enum.TryParse<KeyCode>(args[0], out var key):
                    Panel.Pass(new Event { type = EventType.KeyDown, keyCode = key });
                    return Panel.Show;
                case "type" when args.Length > 0:
                    // Takes the text after "type " from the trimmed line, inner spaces kept, and
                    // sends one KeyDown per character: "type a b" sends 'a', ' ' and 'b'.
                    foreach (char c in line.Substring(5)) Panel.Pass(new Event { type = EventType.KeyDown, character = c });
                    return Panel.Show;
                case "wheel" when n.Length == 1 && !float.IsNaN(n[0]):
                    // La molette agit là où se trouve le pointeur.
                    Panel.Pass(new Event { type = EventType.ScrollWheel, mousePosition = _pointer, delta = new Vector2(0f, n[0]) });
                    return Panel.Show;
                case "screen" when args.Length == 0:
                    // Lists the draw calls kept from the last panel pass, with rectangles in
                    // screen coordinates.
                    foreach (var (kind, r, text) in GUI.Drawn) Console.WriteLine($"  {kind,-5} x={r.x:0} y={r.y:0} w={r.width:0} h={r.height:0} {text}");
                    if (GUI.Drawn.Count == 0) Console.WriteLine("nothing drawn yet");
                    return Panel.Show;
                default:
                    Console.WriteLine(Usage);
                    return null;
            }
        }

        // Ce que voit le joueur : le mode de la fenêtre, la case, les lignes et la navigation.
        private static void ShowGame()
        {
            Console.WriteLine($"runInBackground: {Application.runInBackground}");
            if (_menu == null)
            {
                Console.WriteLine("no settings menu open");
                return;
            }
            // Rows sit at y 0, −50, −100 and so on, so ordering by descending y lists them top to
            // bottom wherever the added row was inserted among the children.
            var rows = Rows().OrderByDescending(r => r.anchoredPosition.y).ToList();
            var row = CheckBoxRow();
            Console.WriteLine(row == null
                ? "no check box"
                : $"check box: \"{Label(row)}\" {(row.GetComponentInChildren<Toggle>(true).isOn ? "[x]" : "[ ]")}");
            Console.WriteLine("rows: " + string.Join(" | ", rows.Select(r => $"{Label(r)} y={r.anchoredPosition.y:0}")));
            // Walks two steps down from VSync and two back up; with consistent links the last
            // label printed is VSync's again.
            var down = _menu.vsync.navigation.selectOnDown;
            var next = down?.navigation.selectOnDown;
            Console.WriteLine($"navigation: vsync ↓ {Label(down)} ↓ {Label(next)} ↑ {Label(next?.navigation.selectOnUp)} ↑ {Label(next?.navigation.selectOnUp?.navigation.selectOnUp)}");
        }

        // Les lignes du panneau du menu ouvert, et celle que le plug-in y a ajoutée.
        private static IEnumerable<RectTransform> Rows()
        {
            // The VSync toggle's parent is its row and the row's parent is the Video panel, so the
            // panel's children are the rows.
            var panel = _menu.vsync.transform.parent.parent;
            return Enumerable.Range(0, panel.childCount).Select(i => (RectTransform)panel.GetChild(i));
        }

        /// <summary>
        /// Finds the added row by its name rather than its index, so it is found wherever it was
        /// inserted.
        /// </summary>
        private static Transform CheckBoxRow() => _menu == null ? null : Rows().FirstOrDefault(r => r.name == "EVRIVIK Pause en arriere-plan");

        /// <summary>
        /// A toggle's label is its sibling, not its child, so for a Selectable the search starts at
        /// the row; any other component is searched from its own object, and null prints "-".
        /// </summary>
        private static string Label(Component c) => c == null ? "-" : (c is Selectable ? c.transform.parent : c.transform).GetComponentInChildren<TMP_Text>(true).text;
    }

    // L'exemple de la bibliothèque : un petit panneau mis en page avec EvrivikLayout.
    internal class DemoPanel
    {
        /// <summary>
        /// The same layout object serves every pass; each Pass starts it again with Begin.
        /// </summary>
        private readonly EvrivikLayout _layout = new EvrivikLayout();
        private bool _toggle, _toggleButton;
        /// <summary>
        /// _scroll is no input: each pass reads it back from the layout only to print the offset.
        /// </summary>
        private float _slider = 50f, _scroll;
        private string _text = "";
        /// <summary>
        /// _clicks counts presses on both buttons; _tool is the toolbar's selected index, 0 to 2.
        /// </summary>
        private int _clicks, _tool;

        public void Pass(Event e)
        {
            // Set before Begin so the controls below read this event.
            Event.current = e;
            var l = _layout;
            // A 300 by 600 panel at (10, 10) under owner key 1; control state such as focus and
            // drags is kept per key, as the tests rely on too.
            l.Begin(new Rect(10f, 10f, 300f, 600f), 1);
            l.Header("LanteFen", "Un panneau d'exemple");
            l.BeginBox();
            _toggle = l.Toggle(_toggle, "Option");
            _slider = l.Slider(_slider, 0f, 100f);
            _text = l.TextField(_text, 12);
            l.Space();
            l.BeginHorizontal();
            // 80 wide and 52 high; the column beside it takes the rest of the row.
            if (l.Button("Bouton", 80f, 52f)) _clicks++;
            l.BeginColumn();
            _tool = l.Toolbar(_tool, new[] { "Un", "Deux", "Trois" });
            _toggleButton = l.ToggleButton(_toggleButton, "Bascule");
            l.EndColumn();
            l.EndHorizontal();
            // Width −1 takes the rest of the line; the area is only measured, and the box is drawn
            // on it by hand.
            var area = l.Area(-1f, 60f);
            GUI.Box(area, "Zone");
            // local is the press position relative to the area's top-left corner.
            if (l.AreaClick(area, out var local, out int button)) Console.WriteLine($"area click: x={local.x:0} y={local.y:0} button {button}");
            l.EndBox();
            l.BeginScroll(100f);
            // Juste après BeginScroll, le haut du contenu est à -décalage.
            _scroll = -l.Bottom;
            // Ten labels are taller than the 100 px view, which gives the wheel room to scroll.
            for (int i = 1; i <= 10; i++) l.Label("Ligne " + i);
            if (l.Button("Fin de liste")) _clicks++;
            l.EndScroll();
            l.End();
        }

        /// <summary>
        /// IsTyping is static, read from the class rather than from this panel.
        /// </summary>
        public void Show() => Console.WriteLine($"toggle={_toggle} slider={_slider:0.#} text=\"{_text}\" clicks={_clicks} toolbar={_tool} toggleButton={_toggleButton} scroll={_scroll:0} typing={EvrivikLayout.IsTyping}");
    }
}
