/*
 * Drives EvrivikLayout by hand, one simulated event per layout pass, and checks where controls are
 * placed, in what order they are drawn and how they react to presses, drags, keys and the wheel.
 * The Pass helper sets Event.current, builds a new layout and begins it on a 200 by 400 panel at
 * the origin under the test's own owner key; the controls are then called in order. State that
 * lasts between passes, such as focus, a drag or a scroll offset, carries over only between passes
 * of the same key, so one test's state never reaches another.
 */
using LanteFen;
using UnityEngine;
using Xunit;

public class LayoutTests
{
    // Chaque test a son propre panneau : l'état des contrôles est gardé par clé de panneau.
    private static int _lastOwner = 100;
    /// <summary>
    /// xUnit builds one instance per test, so each test gets a new key, and all of them lie above
    /// the example panel's key 1.
    /// </summary>
    private readonly int _owner = ++_lastOwner;

    private EvrivikLayout Pass(EventType type, float x = 0f, float y = 0f, KeyCode key = KeyCode.None, char character = '\0', float wheel = 0f)
    {
        Event.current = new Event { type = type, mousePosition = new Vector2(x, y), keyCode = key, character = character, delta = new Vector2(0f, wheel) };
        // A new layout per event is enough: the tests show focus, drag and scroll lasting across
        // passes, so that state lives outside the layout object.
        var layout = new EvrivikLayout();
        layout.Begin(new Rect(0f, 0f, 200f, 400f), _owner);
        return layout;
    }

    [Fact]
    public void Flow_StacksRowsColumnsAndSpaces()
    {
        var l = Pass(EventType.Repaint);
        l.Label("a");
        l.Space();
        // The label and the space together bring the next line down to y 36.
        Assert.Equal(36f, l.Bottom);
        l.BeginHorizontal();
        Assert.Equal(new Rect(0f, 36f, 50f, 10f), l.Area(50f, 10f));
        // Inside the row, Width is what is left after the 50 px area and a 4 px gap: 200 − 50 − 4
        // = 146.
        Assert.Equal(146f, l.Width);
        l.BeginColumn(60f);
        l.Area(-1f, 30f);
        // The 60 px column starts at 50 + 4 = 54, and its second 30 px area sits under the first
        // at 36 + 30 + 4 = 70.
        Assert.Equal(new Rect(54f, 70f, 60f, 30f), l.Area(-1f, 30f));
        l.EndColumn();
        // After the column the row goes on at 54 + 60 + 4 = 118 with the remaining 200 − 118 = 82.
        Assert.Equal(new Rect(118f, 36f, 82f, 5f), l.Area(-1f, 5f));
        l.EndHorizontal();
        // The row ends under its tallest part, the column, which ends at 70 + 30 = 100.
        Assert.Equal(108f, l.Bottom);
    }

    [Fact]
    public void Box_IsMeasuredOnOnePass_AndDrawnBehindItsContentOnTheNext()
    {
        for (int pass = 0; pass < 2; pass++)
        {
            var l = Pass(EventType.Repaint);
            l.BeginBox();
            l.Label("a");
            l.EndBox();
            Assert.Equal(46f, l.Bottom);
        }
        // Each new event clears the list, so only the second pass's calls remain: the 42 px box
        // comes first, and the next line starts 4 px under it, at 46.
        Assert.Equal(("Box", new Rect(0f, 0f, 200f, 42f), ""), GUI.Drawn[0]);
        Assert.Equal("Label", GUI.Drawn[1].Kind);
    }

    // Button, toggle, toggle button, toolbar and drawing area, one under the other.
    private (bool, bool, bool, int, Vector2?) Click(float x, float y)
    {
        var l = Pass(EventType.MouseDown, x, y);
        bool button = l.Button("b"), toggle = l.Toggle(false, "t"), toggleButton = l.ToggleButton(false, "tb");
        int tool = l.Toolbar(0, new[] { "0", "1", "2" });
        bool area = l.AreaClick(l.Area(-1f, 40f), out var local, out _);
        return (button, toggle, toggleButton, tool, area ? local : null);
    }

    [Fact]
    public void Clicks_ReachTheControlUnderThePress_Once_AndNotWhileDisabled()
    {
        // Each press lands on one control only: y 5 hits the button, 30 the toggle, 60 the toggle
        // button.
        Assert.Equal((true, false, false, 0, (Vector2?)null), Click(5f, 5f));
        Assert.Equal((false, true, false, 0, (Vector2?)null), Click(5f, 30f));
        Assert.Equal((false, false, true, 0, (Vector2?)null), Click(5f, 60f));
        // x 150 on the 200 px toolbar falls in the third of its three segments, index 2.
        Assert.Equal((false, false, false, 2, (Vector2?)null), Click(150f, 90f));
        // The area starts at y 112, so a press at (10, 120) is (10, 8) inside it.
        Assert.Equal((false, false, false, 0, new Vector2(10f, 8f)), Click(10f, 120f));

        var l = Pass(EventType.MouseDown, 5f, 5f);
        Assert.True(l.Button("b"));
        // The button used the press, so a later control covering the same point gets nothing.
        Assert.False(l.AreaClick(new Rect(0f, 0f, 200f, 400f), out _, out _));

        // GUI.enabled is static and shared by every test, hence the finally that turns it back on.
        GUI.enabled = false;
        try { Assert.Equal((false, false, false, 0, (Vector2?)null), Click(5f, 5f)); }
        finally { GUI.enabled = true; }
    }

    [Fact]
    public void Slider_FollowsThePointerFromPressToRelease()
    {
        float Slide(EventType type, float x, float value) => Pass(type, x, 10f).Slider(value, 0f, 100f);

        // The track spans the full 200 px: a press at x 50 gives 50 / 200 × 100 = 25.
        Assert.Equal(25f, Slide(EventType.MouseDown, 50f, 0f));
        // A drag past the right end clamps to 100.
        Assert.Equal(100f, Slide(EventType.MouseDrag, 500f, 25f));
        Assert.Equal(100f, Slide(EventType.MouseUp, 500f, 100f));
        // After the release the same drag no longer moves the value.
        Assert.Equal(100f, Slide(EventType.MouseDrag, 50f, 100f));

        GUI.enabled = false;
        try { Assert.Equal(0f, Slide(EventType.MouseDown, 50f, 0f)); }
        finally { GUI.enabled = true; }
    }

    [Fact]
    public void TextField_TakesTypingWhileFocused_UpToItsMaximum()
    {
        string Field(string value, EventType type, float y = 5f, KeyCode key = KeyCode.None, char c = '\0') =>
            Pass(type, 5f, y, key, c).TextField(value, 3);

        // A press 5 px down lands on the field, focuses it and turns IsTyping on.
        var text = Field("", EventType.MouseDown);
        Assert.True(EvrivikLayout.IsTyping);
        foreach (char c in "abcd") text = Field(text, EventType.KeyDown, c: c);
        // The maximum of 3 drops the fourth character.
        Assert.Equal("abc", text);
        Assert.Equal("ab", Field(text, EventType.KeyDown, key: KeyCode.Backspace));
        // Return ends typing, so the 'x' that follows is not taken.
        Field("ab", EventType.KeyDown, key: KeyCode.Return);
        Assert.False(EvrivikLayout.IsTyping);
        Assert.Equal("ab", Field("ab", EventType.KeyDown, c: 'x'));

        Field("ab", EventType.MouseDown);
        // A press at y 300, outside the field, takes its focus away.
        Field("ab", EventType.MouseDown, 300f);
        Assert.False(EvrivikLayout.IsTyping);

        GUI.enabled = false;
        try { Field("ab", EventType.MouseDown); }
        finally { GUI.enabled = true; }
        // A press while disabled does not focus the field.
        Assert.False(EvrivikLayout.IsTyping);
    }

    [Fact]
    public void Scroll_WheelIsClampedToTheContent_AndClicksLandAtTheScrolledPlace()
    {
        float Scroll(EventType type, float y, float wheel, out bool clicked)
        {
            var l = Pass(type, 10f, y, wheel: wheel);
            l.Label("au-dessus");
            l.BeginScroll(100f);
            // Read just after BeginScroll, where the content's top sits at minus the offset.
            float offset = -l.Bottom;
            for (int i = 0; i < 10; i++) l.Label("ligne");
            clicked = l.Button("fin");
            l.EndScroll();
            return offset;
        }

        Assert.Equal(0f, Scroll(EventType.Repaint, 0f, 0f, out _));
        // y 30 is inside the view, just under the 28 px label; three wheel units move the offset
        // by 60, 20 px each.
        Assert.Equal(60f, Scroll(EventType.ScrollWheel, 30f, 3f, out _));
        // The button sits at 280 in the content, under a 28 px label, scrolled up by 60.
        Assert.Equal(60f, Scroll(EventType.MouseDown, 28f + 280f - 60f + 5f, 0f, out bool clicked));
        Assert.True(clicked);
        // A wheel of 100 would go far past the end; the offset stops at 208, where the content's
        // end meets the bottom of the 100 px view.
        Assert.Equal(208f, Scroll(EventType.ScrollWheel, 30f, 100f, out _));
    }
}
