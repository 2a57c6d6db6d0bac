/*
 * Lays out hand-drawn IMGUI controls by moving a cursor frame down a column or across a row and
 * handing each control the next rectangle. Begin sets the area. Rows, columns, boxes and scroll
 * zones push the current frame on one stack, so they must be closed in reverse order. Boxes,
 * sliders, text fields and scroll zones keep state between frames under keys built from the owner
 * and the call order, so the same calls in the same order find their stored values on the next
 * frame. Those values sit in static fields shared by every layout. Box and scroll sizes are
 * measured at the end of one frame and used on the next.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanteFen
{
    // Mise en page manuelle pour l'IMGUI : rangées, colonnes, encadrés et zones défilantes.
    internal class EvrivikLayout
    {
        /// <summary>
        /// Pixels left after every placed control, row, column and box.
        /// </summary>
        private const float GAP = 4f;

        /// <summary>
        /// X, Y and Width give the current area and its next free line; in a row, RowX is the next
        /// free x and RowHeight is the tallest item placed so far.
        /// </summary>
        private struct Frame { public float X, Y, Width; public bool Horizontal; public float RowX, RowHeight; }

        private Frame _f;
        /// <summary>
        /// Saved outer frames: every Begin pushes one and its matching End pops it, so calls must
        /// nest.
        /// </summary>
        private readonly Stack<Frame> _frames = new Stack<Frame>();
        /// <summary>
        /// Y where each open column started, used to measure how tall it grew.
        /// </summary>
        private readonly Stack<float> _columnTops = new Stack<float>();
        /// <summary>
        /// Key and outer top of each open box, for EndBox.
        /// </summary>
        private readonly Stack<(string key, float top)> _boxKeys = new Stack<(string key, float top)>();
        /// <summary>
        /// The owner keeps keys of different layouts apart in the shared static dictionaries; the
        /// counter numbers keyed controls in call order within one pass.
        /// </summary>
        private int _owner;
        private int _counter;

        public float Bottom => _f.Y;
        /// <summary>
        /// In a row this is the width still free right of RowX; otherwise it is the full frame
        /// width.
        /// </summary>
        public float Width => _f.Horizontal ? _f.Width - (_f.RowX - _f.X) : _f.Width;

        /// <summary>
        /// Restarts the counter at zero so keys repeat identically from one frame to the next.
        /// </summary>
        public void Begin(Rect area, int owner = 0)
        {
            _frames.Clear();
            _owner = owner;
            _counter = 0;
            _f = new Frame { X = area.x, Y = area.y, Width = area.width };
        }

        /// <summary>
        /// Closes only a single row left open; columns, boxes and scroll zones are not closed here.
        /// </summary>
        public void End()
        {
            if (_f.Horizontal) EndHorizontal();
        }

        // Clé stable d'un contrôle au sein de sa zone, pour conserver son état entre deux images.
        private string NextKey() => _owner + ":" + (_counter++);

        /// <summary>
        /// Reserves the next rectangle and advances the cursor. A negative width means fill: for a
        /// frame at X 10, width 200, after a 50-wide item RowX is 64, so the fill width is 200 - 54
        /// = 146.
        /// </summary>
        private Rect Next(float width, float height)
        {
            if (_f.Horizontal)
            {
                float w = width < 0 ? _f.Width - (_f.RowX - _f.X) : width;
                var r = new Rect(_f.RowX, _f.Y, w, height);
                _f.RowX += w + GAP;
                _f.RowHeight = System.Math.Max(_f.RowHeight, height);
                return r;
            }
            else
            {
                float w = width < 0 ? _f.Width : width;
                var r = new Rect(_f.X, _f.Y, w, height);
                _f.Y += height + GAP;
                return r;
            }
        }

        // Espace : horizontal dans une rangée, vertical sinon.
        public void Space(float height = 8f)
        {
            // Inside a row the amount is used as horizontal spacing despite the parameter name.
            if (_f.Horizontal) _f.RowX += height;
            else _f.Y += height;
        }

        /// <summary>
        /// Turns the current frame into a row starting at its left edge; Y stays put until the row
        /// ends.
        /// </summary>
        public void BeginHorizontal()
        {
            _frames.Push(_f);
            _f.Horizontal = true;
            _f.RowX = _f.X;
            _f.RowHeight = 0;
        }

        /// <summary>
        /// Moves the outer frame below the row by its tallest item plus GAP; an empty row still
        /// costs GAP.
        /// </summary>
        public void EndHorizontal()
        {
            float used = _f.RowHeight;
            _f = _frames.Pop();
            _f.Y += used + GAP;
        }

        // Colonne à largeur fixe au sein d'une rangée horizontale.
        public void BeginColumn(float width = -1f)
        {
            // Fill width is what remains in the row. The column is a new vertical frame at the
            // row's current x and belongs inside a row, since EndColumn advances RowX.
            float w = width < 0 ? _f.Width - (_f.RowX - _f.X) : width;
            _frames.Push(_f);
            _columnTops.Push(_f.Y);
            _f = new Frame { X = _f.RowX, Y = _f.Y, Width = w };
        }

        public void EndColumn()
        {
            // Used height includes the GAP after the column's last item. The row then moves right
            // by the column width plus GAP and grows to the column height if that is taller.
            float used = _f.Y - _columnTops.Pop();
            float w = _f.Width;
            _f = _frames.Pop();
            _f.RowX += w + GAP;
            _f.RowHeight = System.Math.Max(_f.RowHeight, used);
        }

        // Encadré d'une section : hauteur mesurée l'image d'avant, puis dessinée DERRIÈRE les
        // contrôles (GUI.Box avant leur contenu = dessiné dessous).
        public void BeginBox()
        {
            // The key is taken before the contents so it matches the height EndBox stored for this
            // box on the previous frame.
            string key = NextKey();
            BoxHeights.TryGetValue(key, out float measured);

            float pad = EvrivikGui.Themed ? 10 : 6, bottomPad = EvrivikGui.Themed ? 8 : 4;
            // On the first frame no height is stored yet, so the background only appears from the
            // next pass.
            if (measured > 0)
            {
                if (EvrivikGui.Themed) EvrivikGui.DrawSection(new Rect(_f.X, _f.Y, _f.Width, measured));
                else GUI.Box(new Rect(_f.X, _f.Y, _f.Width, measured), "");
            }

            _frames.Push(_f);
            // Contents are inset by pad on both sides and start bottomPad below the box top; the
            // saved top is the outer top.
            _f.X += pad;
            _f.Width -= 2 * pad;
            _f.Y += bottomPad;
            _boxKeys.Push((key, _f.Y - bottomPad));
        }

        public void EndBox()
        {
            var (key, top) = _boxKeys.Pop();
            // Avec le thème, 4 px de plus sous le contenu.
            float yEnd = _f.Y + (EvrivikGui.Themed ? 4 : 0);
            _f = _frames.Pop();
            // Height runs from the outer top to the content end plus 2. Unthemed example: top 100,
            // contents from 104 ending at Y 130, so the box is 32 high and the next item starts at
            // 136.
            BoxHeights[key] = yEnd - top + 2f;
            _f.Y = yEnd + 2f + GAP;
        }

        public void Label(string text, float width = -1f)
        {
            // A single line uses the fixed row height; text with a newline is measured.
            float h = text.Contains("\n") ? EvrivikGui.TextHeight(text) : EvrivikGui.Row;
            GUI.Label(Next(width, h), text, EvrivikGui.Label);
        }

        public void Header(string text, string hint = null)
        {
            // Fixed 28-pixel line with rich-text size and bold; the hint follows as a grey label
            // whose shade depends on the theme.
            GUI.Label(Next(-1, 28f), "<size=17><b>" + text + "</b></size>", EvrivikGui.Label);
            if (hint != null)
                Label($"<color=#{(EvrivikGui.Themed ? "AEB8C8" : "999999")}>{hint}</color>");
        }

        // Clic dans une zone : l'événement est consommé.
        private bool Clicked(Rect rect)
        {
            // Only a mouse press inside the rect counts, with any button and only while GUI is
            // enabled; it is noted with the owner before being consumed.
            if (!GUI.enabled) return false;
            var e = Event.current;
            if (e == null || e.type != EventType.MouseDown || !EvrivikGui.Contains(rect, e.mousePosition)) return false;
            EvrivikGui.NoteClick(_owner, e.mousePosition);
            EvrivikGui.Use(e);
            return true;
        }

        // Zone d'une rangée consacrée à un dessin du panneau. Renvoie la zone à l'écran.
        public Rect Area(float width, float height) => Next(width, height);

        // Clic dans une zone de dessin. Renvoie la position du clic RELATIVE à la zone.
        public bool AreaClick(Rect rect, out Vector2 local, out int button)
        {
            // These outputs stay zero and -1 when no click is reported.
            local = Vector2.zero;
            button = -1;
            var e = Event.current;
            if (!GUI.enabled || e == null || e.type != EventType.MouseDown || !EvrivikGui.Contains(rect, e.mousePosition))
                return false;
            // Example: rect at (50, 100) and a click at (60, 130) give local (10, 30).
            local = new Vector2(e.mousePosition.x - rect.x, e.mousePosition.y - rect.y);
            // If reading the button throws, the click counts as button 0.
            try { button = e.button; }
            catch (System.Exception) { button = 0; }
            EvrivikGui.NoteClick(_owner, e.mousePosition);
            EvrivikGui.Use(e);
            return true;
        }

        public bool Button(string text, float width = -1f, float height = 0f)
        {
            // Height 0 or less means the standard row height. The click is tested before drawing,
            // and the button is always drawn unpressed.
            if (height <= 0) height = EvrivikGui.Row;
            var r = Next(width, height);
            bool clicked = Clicked(r);
            EvrivikGui.DrawButton(r, text, false);
            return clicked;
        }

        public bool Toggle(bool value, string text, float width = -1f)
        {
            var r = Next(width, EvrivikGui.Row);
            // The flipped value is only returned; the caller must store it.
            if (Clicked(r)) value = !value;
            EvrivikGui.DrawCheck(r, text, value);
            return value;
        }

        public bool ToggleButton(bool value, string text, float width = -1f, float height = 0f)
        {
            if (height <= 0) height = EvrivikGui.Row;
            var r = Next(width, height);
            // Drawn as a button shown pressed while on.
            if (Clicked(r)) value = !value;
            EvrivikGui.DrawButton(r, text, value);
            return value;
        }

        // Rangée de boutons exclusifs : renvoie l'index choisi.
        public int Toolbar(int selected, string[] labels, float width = -1f, float height = 0f)
        {
            if (height <= 0) height = EvrivikGui.Row;
            float total = width < 0 ? Width : width;
            // Buttons share the width minus the gaps: 200 wide with 3 labels gives (200 - 8) / 3 =
            // 64 each.
            float each = (total - GAP * (labels.Length - 1)) / labels.Length;

            bool wasHorizontal = _f.Horizontal;
            // Outside a row the buttons get a temporary row, so they sit side by side and the
            // cursor ends below them.
            if (!wasHorizontal) BeginHorizontal();

            // With no click the given selection is returned unchanged.
            int result = selected;
            for (int i = 0; i < labels.Length; i++)
            {
                var r = Next(each, height);
                if (Clicked(r)) result = i;
                EvrivikGui.DrawButton(r, labels[i], i == result);
            }

            if (!wasHorizontal) EndHorizontal();
            return result;
        }

        /// <summary>
        /// Key of the slider being dragged and of the field holding keyboard focus; static, so at
        /// most one of each across all layouts.
        /// </summary>
        private static string _activeSlider;
        private static string _focusedField;

        public float Slider(float value, float min, float max, float width = -1f)
        {
            string key = NextKey();
            var r = Next(width, EvrivikGui.Row);
            // Un socle et une poignée rectangulaire.
            var track = new Rect(r.x, r.y + r.height / 2 - 3, r.width, 6);
            // An empty or inverted range pins the position to the start. The thumb travels over
            // the track width minus its 12 pixels: range 0-10, value 5, track 112 wide puts it 50
            // pixels in.
            float pos = max > min ? Mathf.Clamp01((value - min) / (max - min)) : 0f;
            var thumb = new Rect(track.x + pos * (track.width - 12), r.y + 2, 12, r.height - 4);
            if (EvrivikGui.Themed)
            {
                EvrivikGui.DrawField(track, false);
                EvrivikGui.DrawButton(thumb, "", _activeSlider == key);
            }
            else
            {
                GUI.Box(track, "");
                GUI.Box(thumb, "");
            }

            var e = Event.current;
            // A press anywhere on the row grabs the slider; a release anywhere lets it go.
            if (GUI.enabled && e.type == EventType.MouseDown && EvrivikGui.Contains(r, e.mousePosition))
            {
                _activeSlider = key;
                EvrivikGui.Use(e);
            }
            else if (e.type == EventType.MouseUp && _activeSlider == key)
            {
                _activeSlider = null;
                EvrivikGui.Use(e);
            }
            // While grabbed, drags and the grabbing press set the value from mouse x; Used is
            // accepted so the press still counts after being consumed. Example: track at x 100,
            // 200 wide, mouse at 150, range 0-10 gives 2.5.
            if (_activeSlider == key && (e.type == EventType.MouseDrag || e.type == EventType.MouseDown || e.type == EventType.Used))
            {
                float f = Mathf.Clamp01((e.mousePosition.x - track.x) / System.Math.Max(1f, track.width));
                value = min + f * (max - min);
            }
            return value;
        }

        // Champ de saisie cliquable, dessiné et alimenté au clavier à la main.
        public string TextField(string value, int maxLength, float width = -1f)
        {
            string key = NextKey();
            var r = Next(width, EvrivikGui.Row);
            bool focused = _focusedField == key;
            var e = Event.current;

            if (e.type == EventType.MouseDown)
            {
                // A press inside focuses the field; a press elsewhere drops focus without
                // consuming the event, so it can still reach other controls.
                if (GUI.enabled && EvrivikGui.Contains(r, e.mousePosition)) { _focusedField = key; focused = true; EvrivikGui.Use(e); }
                else if (focused) { _focusedField = null; focused = false; }
            }

            // Null is treated as empty text.
            value ??= "";
            if (focused && e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Backspace)
                {
                    if (value.Length > 0) value = value.Substring(0, value.Length - 1);
                    EvrivikGui.Use(e);
                }
                else if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter || e.keyCode == KeyCode.Escape)
                {
                    _focusedField = null;
                    EvrivikGui.Use(e);
                }
                else if (e.character != '\0' && !char.IsControl(e.character))
                {
                    // Printable characters are appended up to maxLength; extra ones are consumed
                    // and dropped.
                    if (value.Length < maxLength) value += e.character;
                    EvrivikGui.Use(e);
                }
            }

            // The caret shows during the first half of each second of real time.
            bool caret = focused && Time.realtimeSinceStartup % 1f < 0.5f;
            if (EvrivikGui.Themed) EvrivikGui.DrawField(r, focused);
            else GUI.Box(r, "");
            // Text is inset 6 pixels on each side.
            GUI.Label(new Rect(r.x + 6, r.y, r.width - 12, r.height), value + (caret ? "|" : ""), EvrivikGui.Label);
            return value;
        }

        /// <summary>
        /// True while any layout's text field holds focus.
        /// </summary>
        public static bool IsTyping => _focusedField != null;

        // Zone défilante : pas de barres natives, roulette personnalisée.
        private static readonly Dictionary<string, float> ScrollOffsets = new Dictionary<string, float>();
        /// <summary>
        /// Scroll offset, last measured content height and last measured box height per key, kept
        /// across frames and shared by all layouts.
        /// </summary>
        private static readonly Dictionary<string, float> ContentHeights = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> BoxHeights = new Dictionary<string, float>();
        /// <summary>
        /// Key and view height of each open scroll zone.
        /// </summary>
        private readonly Stack<(string key, float height)> _scrollKeys = new Stack<(string key, float height)>();

        public void BeginScroll(float height, string id = null)
        {
            // An explicit id gives a key that does not depend on call order.
            string key = id ?? NextKey();
            var view = Next(-1, height);
            ScrollOffsets.TryGetValue(key, out float scroll);
            // Content height is 0 until EndScroll has run once for this key, so the zone cannot
            // scroll on its first frame.
            ContentHeights.TryGetValue(key, out float content);

            var e = Event.current;
            if (e.type == EventType.ScrollWheel && EvrivikGui.Contains(view, e.mousePosition))
            {
                // The offset moves 20 pixels per unit of wheel delta, then is clamped to 0 through
                // content minus view height.
                scroll += e.delta.y * 20f;
                EvrivikGui.Use(e);
            }
            scroll = Mathf.Clamp(scroll, 0f, System.Math.Max(0f, content - height));
            ScrollOffsets[key] = scroll;

            if (content > height)
            {
                // Thumb length follows the visible share, at least 20: view 200 over content 400
                // gives 100, and at offset 100 of a possible 200 it sits 50 pixels down.
                float thumb = System.Math.Max(20f, height * height / content);
                float thumbY = view.y + (height - thumb) * (scroll / (content - height));
                GUI.Box(new Rect(view.x + view.width - 6f, thumbY, 6f, thumb), "", EvrivikGui.ScrollThumb);
            }

            // The group clips contents to the view, narrowed by 8 for the thumb; inside it
            // coordinates start at the group origin, so the frame starts at x 0 and y minus the
            // offset.
            GUI.BeginGroup(new Rect(view.x, view.y, view.width - 8f, height));
            _frames.Push(_f);
            _scrollKeys.Push((key, height));
            _f = new Frame { X = 0f, Y = -scroll, Width = view.width - 8f };
        }

        public void EndScroll()
        {
            var (key, height) = _scrollKeys.Pop();
            ScrollOffsets.TryGetValue(key, out float scroll);
            // The cursor started at minus the offset, so adding it back gives content height:
            // offset 30 with the cursor ending at 370 stores 400.
            ContentHeights[key] = _f.Y + scroll;
            // Group and frame are restored in reverse order of BeginScroll.
            GUI.EndGroup();
            _f = _frames.Pop();
        }
    }
}
