using App.Text;

namespace TelsaTo.WPF.Controls
{
    /// <summary>
    /// Texts of the small input dialogs, looked up by key. A key not listed is returned as is.
    /// </summary>
    internal static class Strings
    {
        /// <summary>Number formats for the dialogs' text boxes: one and three decimals.</summary>
        public static string F1 => StringTable.GetString1191();
        public static string F3 => StringTable.GetString1192();

        public static string T(string key) => key switch
        {
            "OK" => StringTable.GetString1193(),
            "CANCEL" => StringTable.GetString1194(),
            "ERROR" => StringTable.GetString1195(),
            "IMAGE_SIZE_TITLE" => StringTable.GetString1196(),
            "IMAGE_SCALE_PROMPT" => StringTable.GetString1197(),
            "IMAGE_SCALE_INVALID" => StringTable.GetString1198(),
            "IMAGE_WIDTH" => StringTable.GetString1199(),
            "IMAGE_HEIGHT" => StringTable.GetString1200(),
            "IMAGE_LINK_WH" => StringTable.GetString1201(),
            "IMAGE_SIZE_INVALID" => StringTable.GetString1202(),
            "SPACING_TITLE" => StringTable.GetString1203(),
            "SPACING_PROMPT" => StringTable.GetString1204(),
            "SPACING_COLUMN" => StringTable.GetString1205(),
            "SPACING_ROW" => StringTable.GetString1207(),
            "SPACING_INVALID" => StringTable.GetString1208(),
            "FONT_SCALE_TITLE" => StringTable.GetString1209(),
            "FONT_SCALE_PROMPT" => StringTable.GetString1210(),
            "FONT_SCALE_INVALID" => StringTable.GetString1227(),
            _ => key
        };

        /// <summary>The text of key with {0}, {1}… filled from args.</summary>
        public static string F(string key, params object[] args) => string.Format(T(key), args);
    }
}
