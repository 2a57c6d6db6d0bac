// Stand-in for the game's settings menu: a small video panel laid out by hand as the game's is
// (no LayoutGroup, each row at its own y), with explicit up/down navigation from row to row.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    public Toggle vsync;
    private readonly List<Toggle> _rows = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        _rows.Clear();
        var panel = new GameObject("Video", typeof(RectTransform));
        panel.transform.SetParent(transform);
        // Lignes de 40 px de haut, posées 50 px l'une sous l'autre.
        string[] names = { "Fullscreen", "VSync", "ShowFps", "Subtitles" };
        for (int i = 0; i < names.Length; i++)
        {
            var row = new GameObject(names[i], typeof(RectTransform));
            row.transform.SetParent(panel.transform);
            var rect = (RectTransform)row.transform;
            rect.anchoredPosition = new Vector2(0f, 0f - 50f * i);
            rect.rect = new Rect(0f, 0f, 400f, 40f);

            var toggle = new GameObject("Toggle", typeof(RectTransform));
            toggle.transform.SetParent(row.transform);
            _rows.Add(toggle.AddComponent<Toggle>());
            var label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(row.transform);
            label.AddComponent<TMP_Text>().text = names[i];
            label.AddComponent<LocalizeStringEvent>();
        }
        vsync = _rows[1];
        LinkRows();
    }

    // Applying the frame-rate setting sets the row-to-row navigation again.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyFrameRate() => LinkRows();

    private void LinkRows()
    {
        for (int i = 0; i < _rows.Count; i++)
            _rows[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i > 0 ? _rows[i - 1] : null,
                selectOnDown = i + 1 < _rows.Count ? _rows[i + 1] : null,
            };
    }
}
