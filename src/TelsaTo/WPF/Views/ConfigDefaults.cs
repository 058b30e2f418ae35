using App.Text;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// Default and stored values of the number draw window. A value the other windows also read or
    /// write is the same table entry; the rest belong to this window alone.
    /// </summary>
    internal static class ConfigDefaults
    {
        public static string EmptyString => StringTable.StringAt4();
        public static string ToggleOn => StringTable.StringAt2();
        public static string ToggleOff => StringTable.StringAt1();
        public static string MonitorModeFullScreen => StringTable.StringAt25();
        public static string MonitorModeWindow => StringTable.StringAt26();
        public static string MonitorWindowWidthDefault => StringTable.StringAt284();
        public static string MonitorWindowHeightDefault => StringTable.StringAt286();
        public static string DigitCountDefaultString => StringTable.Text484();
        // NumberLotterySettingsWindow reads the order as StringAt25 by default and as high first
        // when it equals StringAt26.
        public static string OrderLowFirst => StringTable.StringAt25();
        public static string OrderHighFirst => StringTable.StringAt26();
        // The speed is the settings window's combo index: 0 slow, 1 normal, 2 fast.
        public const string SpeedFast = "2";
        public const string SpeedNormal = "1";
        public static string DefaultFontName => StringTable.StringAt71();
        public const string DefaultFontSizeString = "44";
        public const string DefaultFontColorCyan = "0|220|255";
        public static string InvariantRealFormat => StringTable.StringAt25();
        public static string HotkeyF2 => StringTable.Text562();
        public static string HotkeyF3 => StringTable.Text564();
        public static string HotkeyEnter => StringTable.Text431();

        public const string HistoryEntryPrefix = "第";
        public const string HistoryEntrySeparator = "次：";
        public const string TickerItemPrefix = "【";
        public const string TickerItemSuffix = "】    ";
        public const string TickerEmptyText = "暂无摇号记录";
        public const string NumberLotteryLogCategory = "数字摇号";
        public const string NumberLotteryDoneLabel = "已完成";
        public const string NoHistoryMessage = "暂无可导出的摇号记录。";
        public const string MessageCaptionInfo = "提示";
        public const string MessageCaptionDone = "完成";
        public const string HistoryExportFilter = "文本文件 (*.txt)|*.txt";
        public const string HistoryExportFileName = "摇号记录.txt";
        public const string HistoryExportedMessage = "摇号记录已导出到：";
        public const string MenuFontLabel = "数字字体…";
        public const string MenuSettingsLabel = "摇号设置…";
        public const string MenuToggleHistoryLabel = "显示/隐藏历史记录";
        public const string MenuExportHistoryLabel = "导出历史记录…";
        public const string MenuCloseLabel = "关闭";
        // Added to the text labels' own menus; choosing it closes the window.
        public const string MenuCloseWindowLabel = "关闭摇号窗口";
    }
}
