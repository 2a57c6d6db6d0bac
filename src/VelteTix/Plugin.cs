/*
 * Adds a pause-in-background checkbox to the game's settings menu and keeps
 * Application.runInBackground in step with it. On load the plugin binds a config entry, applies
 * it, installs the Harmony patches of its assembly and attaches a behaviour whose per-frame Update
 * polls the checkbox. A postfix on SettingsMenu.Awake clones the vsync row into a new labelled row
 * and links it into explicit navigation below vsync. A postfix on ApplyFrameRate relinks that
 * navigation. The toggle, its label and the last menu handled live in static fields shared by
 * these steps.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Utils;
using HarmonyLib;
using LanteFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelteTix
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BasePlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id.
        /// </summary>
        public const string Guid = "evrivik.pausebackground";
        public const string Name = "EVRIVIK Pause en arrière-plan";
        public const string Version = "1.0.0";

        internal static BepInEx.Logging.ManualLogSource Logger;
        internal static ConfigEntry<bool> PauseInBackground;

        public override void Load()
        {
            Logger = Log;
            PauseInBackground = Config.Bind("Fenetre", "PauseInBackground", true,
                "true : le jeu s'arrête quand sa fenêtre n'a plus le focus (Alt+Tab). " +
                "false : il continue de tourner. Réglable dans le menu des réglages du jeu.");
            // Applied at load, so the setting holds without the settings menu ever being opened.
            Apply();
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            AddComponent<PauseBackgroundBehaviour>();
            Log.LogInfo($"{Name} {Version} chargé (pause en arrière-plan : {(PauseInBackground.Value ? "oui" : "non")})");
        }

        /// <summary>
        /// Inverse of the option: pausing in background means runInBackground is false.
        /// </summary>
        internal static void Apply() => Application.runInBackground = !PauseInBackground.Value;

        /// <summary>
        /// Computed on every read, so it follows what Lang.Pick returns at that moment.
        /// </summary>
        internal static string Label => Lang.Pick("Pause en arrière-plan", "Pause in background");
    }

    // L'option dans le menu réglages : une case à cocher ajoutée sous la synchronisation verticale.
    internal static class SettingsRow
    {
        /// <summary>
        /// Static so the per-frame Update and FixNavigation reach the latest row built.
        /// </summary>
        internal static Toggle Toggle;
        private static TMP_Text _label;
        /// <summary>
        /// Native pointer of the menu that already has the row; a repeat Awake on it is ignored,
        /// while a new menu instance gets its own row.
        /// </summary>
        private static IntPtr _menu;

        // Le menu est (re)construit par le jeu : on ajoute notre ligne à chaque construction.
        public static void Build(SettingsMenu menu)
        {
            var anchor = menu.vsync;
            if (anchor == null || _menu == menu.Pointer) return;
            _menu = menu.Pointer;

            // L'ancre peut être dans un contenant d'une seule ligne : on clone le contenant entier.
            var row = anchor.transform;
            // A parent with at most four children, some text among them, is taken to be the row's
            // container and cloned instead.
            if (row.parent != null &&
                row.parent.childCount <= 4 &&
                row.parent.GetComponentInChildren<TMP_Text>(true) != null)
                row = row.parent;

            var parent = row.parent;
            LogHierarchy(row, parent);
            var clone = UnityEngine.Object.Instantiate(row.gameObject, parent);
            clone.name = "EVRIVIK Pause en arriere-plan";
            // The clone goes directly after the original among its siblings.
            clone.transform.SetSiblingIndex(row.GetSiblingIndex() + 1);

            // Localisation components copied with the clone are removed so they cannot replace the
            // new label text.
            foreach (var localized in clone.GetComponentsInChildren<UnityEngine.Localization.Components.LocalizeStringEvent>(true))
                UnityEngine.Object.Destroy(localized);

            _label = clone.GetComponentInChildren<TMP_Text>(true);
            if (_label != null) _label.text = Plugin.Label;
            Toggle = clone.GetComponentInChildren<Toggle>(true);
            // Set without notification so any onValueChanged listeners copied from the vsync row
            // do not fire.
            if (Toggle != null) Toggle.SetIsOnWithoutNotify(Plugin.PauseInBackground.Value);

            // Pas de mise en page automatique : on pousse la ligne à sa place, sous la ligne
            // d'origine, et les suivantes vers le bas.
            if (parent.GetComponent<LayoutGroup>() == null) ShiftBelow(row, clone.transform, parent);
            FixNavigation(menu);
            Plugin.Logger.LogInfo("Ligne « Pause en arrière-plan » ajoutée aux réglages");
        }

        private static void ShiftBelow(Transform row, Transform clone, Transform container)
        {
            var rt = row.GetComponent<RectTransform>();
            var rtClone = clone.GetComponent<RectTransform>();
            if (rt == null || rtClone == null) return;
            // Later rows move down by the row height plus 8. Example: row at y -120, 40 high: step
            // 48, a sibling at -170 moves to -218, and the clone lands at -168.
            float step = rt.rect.height + 8f;
            float limit = rt.anchoredPosition.y;

            for (int i = 0; i < container.childCount; i++)
            {
                var child = container.GetChild(i);
                var rect = child.GetComponent<RectTransform>();
                // Siblings within 1 pixel of the row's y count as the same line and stay in place.
                bool below = rect != null && child != row && child != clone &&
                             rect.anchoredPosition.y < limit - 1f;
                if (below)
                    rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y - step);
            }

            // La clonée se glisse pile à la place des lignes déplacées.
            rtClone.anchoredPosition = new Vector2(rt.anchoredPosition.x, limit - step);
        }

        public static void FixNavigation(SettingsMenu menu)
        {
            if (Toggle == null || menu.vsync == null) return;
            // Navigation is a struct, so each copy is changed and assigned back.
            var after = menu.vsync.navigation;
            var below = after.selectOnDown;
            // Already linked: returning here lets the method run again after every ApplyFrameRate.
            if (below == Toggle) return;

            var nav = Toggle.navigation;
            // The toggle goes between vsync and whatever vsync led down to before, and both
            // neighbours are pointed at it.
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = menu.vsync;
            nav.selectOnDown = below;
            Toggle.navigation = nav;

            after.selectOnDown = Toggle;
            menu.vsync.navigation = after;
            if (below != null)
            {
                var prev = below.navigation;
                prev.selectOnUp = Toggle;
                below.navigation = prev;
            }
        }

        // Lu chaque image : applique l'état de la case et rafraîchit le libellé.
        public static void Update()
        {
            if (Toggle == null) return;
            // The checkbox drives the config entry; the window setting is reapplied only on a
            // change.
            if (Toggle.isOn != Plugin.PauseInBackground.Value)
            {
                Plugin.PauseInBackground.Value = Toggle.isOn;
                Plugin.Apply();
            }
            // Text is rewritten only when it differs.
            if (_label != null && _label.text != Plugin.Label) _label.text = Plugin.Label;
        }

        private static void LogHierarchy(Transform row, Transform container)
        {
            // Logs the row, its container, whether that has a LayoutGroup, and each child's index,
            // name, y and height, to show where the row went.
            var sb = new System.Text.StringBuilder(
                $"Réglages : ligne « {row.name} » dans « {container?.name} » (mise en page auto : {container?.GetComponent<LayoutGroup>() != null}) :");
            if (container != null)
                for (int i = 0; i < container.childCount; i++)
                {
                    var child = container.GetChild(i);
                    var rect = child.GetComponent<RectTransform>();
                    sb.Append($"\n  {i} {child.name}" + (rect != null ? $" y={rect.anchoredPosition.y:0} h={rect.rect.height:0}" : ""));
                }
            Plugin.Logger.LogInfo(sb.ToString());
        }
    }

    [HarmonyPatch(typeof(SettingsMenu), nameof(SettingsMenu.Awake))]
    internal static class SettingsAwakePatch
    {
        /// <summary>
        /// Runs after each SettingsMenu.Awake, through Safe.Run under a named label.
        /// </summary>
        private static void Postfix(SettingsMenu __instance)
            => Safe.Run("Pause en arrière-plan (réglages)", () => SettingsRow.Build(__instance));
    }

    // Après ApplyFrameRate : rattache de nouveau la ligne à la navigation.
    [HarmonyPatch(typeof(SettingsMenu), nameof(SettingsMenu.ApplyFrameRate))]
    internal static class FrameRatePatch
    {
        private static void Postfix(SettingsMenu __instance)
            => Safe.Run("Pause en arrière-plan (navigation)", () => SettingsRow.FixNavigation(__instance));
    }

    internal class PauseBackgroundBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Constructor taking the native pointer, needed for IL2CPP interop to wrap the component.
        /// </summary>
        public PauseBackgroundBehaviour(IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Polls the settings row every frame.
        /// </summary>
        void Update() => Safe.Run("Pause en arrière-plan", SettingsRow.Update);
    }
}
