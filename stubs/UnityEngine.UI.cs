// Stand-ins for the engine's UI parts (UnityEngine.UI), its text (TMPro) and its localisation
// (UnityEngine.Localization): the state that the plug-in reads and writes, nothing drawn.
using UnityEngine.Localization;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public Navigation navigation { get; set; }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }

        public void SetIsOnWithoutNotify(bool value) => isOn = value;
    }

    public struct Navigation
    {
        public enum Mode { Automatic, Explicit }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
    }

    public class LayoutGroup : MonoBehaviour { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour { }
}

namespace UnityEngine.Localization
{
    public class Locale
    {
        public LocaleIdentifier Identifier { get; set; }

        public static Locale CreateLocale(string code) => new Locale { Identifier = new LocaleIdentifier { Code = code } };
    }

    public struct LocaleIdentifier
    {
        public string Code { get; set; }
    }
}

namespace UnityEngine.Localization.Settings
{
    // La langue choisie dans le jeu.
    public static class LocalizationSettings
    {
        public static Locale SelectedLocale { get; set; } = Locale.CreateLocale("en");
    }
}
