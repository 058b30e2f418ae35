using App.Text;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// Settings keys that the number draw window shares with the other windows. Each one is the
    /// table entry the other windows read and write, so both sides name the same setting.
    /// </summary>
    internal static class ConfigKeys
    {
        public static string MonitorModeIndex => StringTable.StringAt282();
        public static string MonitorWindowWidth => StringTable.StringAt283();
        public static string MonitorWindowHeight => StringTable.StringAt285();
        public static string Background => StringTable.StringAt291();
        public static string HotkeyStart => StringTable.Text393();
        public static string HotkeyNext => StringTable.Text395();
        public static string NumberLottery_RangeMin => StringTable.Text504();
        public static string NumberLottery_RangeMax => StringTable.Text505();
        public static string NumberLottery_BackgroundMusic => StringTable.Text496();
        // The X position keys that DraggableTextBlock writes for the ElementName set in the XAML.
        public static string NumberLottery_TitlePosX => StringTable.Text673() + "NumberLotteryTitle" + StringTable.Text674();
        public static string NumberLottery_SubtitlePosX => StringTable.Text673() + "NumberLotterySubtitle" + StringTable.Text674();
    }
}
