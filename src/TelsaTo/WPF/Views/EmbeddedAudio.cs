using App.Text;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// The shared start and stop sound settings, which the number draw window falls back to when
    /// its own sound settings are empty.
    /// </summary>
    internal static class EmbeddedAudio
    {
        public static string NumberLotteryStart => StringTable.StringAt352();
        public static string NumberLotteryStop => StringTable.StringAt356();
    }
}
