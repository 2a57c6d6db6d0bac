using UnityEngine.Localization.Settings;

namespace LanteFen
{
    internal static class Lang
    {
        // Lue à chaque appel : un changement de langue se voit à l'image suivante.
        public static string Pick(string french, string english) =>
            LocalizationSettings.SelectedLocale?.Identifier.Code?.Split('-')[0] == "fr" ? french : english;
    }
}
