/*
 * Tests a plug-in that keeps a saved "pause in background" choice, applies it to
 * Application.runInBackground, and adds a toggle row to the settings menu. Each test points the
 * config at a fresh temporary folder and sends console output to a buffer, so saved values and log
 * lines can be read back. The tests cover loading, row placement, navigation links, a frame that
 * saves a click and follows the language, and logged failures.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using VelteTix;
using Xunit;

// The plug-in and the layout keep static state, as in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests : IDisposable
{
    private const string RowName = "EVRIVIK Pause en arriere-plan";
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter _log = new StringWriter();

    public PluginTests()
    {
        // A new folder per test means each Load starts with no saved file and falls back to the
        // default choice.
        BasePlugin.ConfigPath = _folder;
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        Console.SetOut(_log);
        Console.SetError(_log);
    }

    public void Dispose()
    {
        // Removes this GUID's patches, so the next test's Load does not patch the game a second
        // time.
        new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
        Directory.Delete(_folder, true);
    }

    private static SettingsMenu OpenMenu() => new GameObject("Settings").AddComponent<SettingsMenu>();

    /// <summary>
    /// The vsync toggle sits inside a row, and that row sits under the panel, so the panel is two
    /// parents up.
    /// </summary>
    private static Transform Panel(SettingsMenu menu) => menu.vsync.transform.parent.parent;

    private static float Y(Transform row) => ((RectTransform)row).anchoredPosition.y;

    /// <summary>
    /// Index 2 is the slot right after the vsync row at index 1, where the added row is expected.
    /// </summary>
    private static Toggle Box(SettingsMenu menu) => Panel(menu).GetChild(2).GetComponentInChildren<Toggle>(true);

    [Fact]
    public void Load_AppliesTheSavedChoice_AndASecondStartReadsIt()
    {
        new Plugin().Load();
        // With pause on by default, running in background is off.
        Assert.False(Application.runInBackground);
        Plugin.PauseInBackground.Value = false;

        // A second Load has to read the value set just before it, not the default.
        new Plugin().Load();
        Assert.True(Application.runInBackground);
        Assert.Contains("(pause en arrière-plan : non)", _log.ToString());
    }

    [Fact]
    public void Menu_GetsTheRowUnderVsync_OncePerMenu_WithRowsBelowMovedDown()
    {
        new Plugin().Load();
        var menu = OpenMenu();
        var panel = Panel(menu);
        // Calling Awake again on the same menu must not add a second row.
        menu.Awake();

        var row = panel.GetChild(2);
        Assert.Equal(RowName, row.name);
        Assert.Equal("Pause in background", row.GetComponentInChildren<TMP_Text>(true).text);
        Assert.True(row.GetComponentInChildren<Toggle>(true).isOn);
        Assert.Null(row.GetComponentInChildren<LocalizeStringEvent>(true));
        // Compared with the layout-group case below, the added row and every row after it sit 48
        // lower: -50 becomes -98, -100 becomes -148 and -150 becomes -198.
        Assert.Equal(new[] { 0f, -50f, -98f, -148f, -198f }, Enumerable.Range(0, 5).Select(i => Y(panel.GetChild(i))));
        Assert.Single(menu.gameObject.GetComponentsInChildren<Transform>(true), t => t.name == RowName);
        Assert.Equal(RowName, Panel(OpenMenu()).GetChild(2).name);
    }

    [Fact]
    public void Menu_WithALayoutGroup_IsNotShifted()
    {
        var menu = OpenMenu();
        Panel(menu).gameObject.AddComponent<LayoutGroup>();
        new Plugin().Load();
        SettingsRow.Build(menu);

        Assert.Equal(RowName, Panel(menu).GetChild(2).name);
        // The row is still inserted at index 2, but it shares vsync's -50 and the rows below keep
        // their places.
        Assert.Equal(new[] { 0f, -50f, -50f, -100f, -150f }, Enumerable.Range(0, 5).Select(i => Y(Panel(menu).GetChild(i))));
    }

    [Fact]
    public void Navigation_GoesThroughTheRow_AndIsLinkedAgainAfterFrameRate_NotTwice()
    {
        new Plugin().Load();
        var menu = OpenMenu();
        var box = Box(menu);
        var below = Panel(menu).GetChild(3).GetComponentInChildren<Toggle>(true);

        // Runs the checks with no relink, after ApplyFrameRate, and after a direct relink, so
        // repeated linking must give the same links.
        foreach (var relink in new Action[] { () => { }, menu.ApplyFrameRate, () => SettingsRow.FixNavigation(menu) })
        {
            relink();
            Assert.Same(box, menu.vsync.navigation.selectOnDown);
            Assert.Same(below, box.navigation.selectOnDown);
            Assert.Same(box, below.navigation.selectOnUp);
            Assert.Same(menu.vsync, box.navigation.selectOnUp);
        }
    }

    [Fact]
    public void Frame_SavesAClick_AndFollowsTheLanguage()
    {
        new Plugin().Load();
        var menu = OpenMenu();
        Box(menu).isOn = false;
        // The locale changes before the frame, so the label has to be refreshed during that frame.
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("fr-CA");
        MonoBehaviour.RunFrame();

        Assert.True(Application.runInBackground);
        Assert.Contains("PauseInBackground = False", File.ReadAllText(Path.Combine(_folder, Plugin.Guid + ".cfg")));
        Assert.Equal("Pause en arrière-plan", Panel(menu).GetChild(2).GetComponentInChildren<TMP_Text>(true).text);
    }

    [Fact]
    public void Failures_AreLoggedWithTheirLabel_AndTheGameGoesOn()
    {
        new Plugin().Load();
        // A null config entry makes both the menu hook and the per-frame code fail, and each
        // failure must be logged under its own label.
        Plugin.PauseInBackground = null;
        var menu = OpenMenu();
        MonoBehaviour.RunFrame();

        Assert.NotNull(menu.vsync);
        Assert.Contains("Pause en arrière-plan (réglages) : System.NullReferenceException", _log.ToString());
        Assert.Contains("Pause en arrière-plan : System.NullReferenceException", _log.ToString());
    }
}
