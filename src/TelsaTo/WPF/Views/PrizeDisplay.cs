/*
 * Plain settable data holder for one prize as a view lists it: counts, per-round size, scroll and
 * layout values, draw scope, description, image path and sort position, with text defaults.
 */
namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// 奖品显示项
    /// </summary>
    public class PrizeDisplay
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int WinnerCount { get; set; }
        public int DrawPerRound { get; set; }
        public int ScrollCount { get; set; }
        public int DisplayColumns { get; set; }
        /// <summary>
        /// The numeric effect and its display text are separate properties, so setting one leaves
        /// the other unchanged.
        /// </summary>
        public int ScrollEffect { get; set; } = -1;
        public string ScrollEffectDisplay { get; set; } = "渐变流光";
        public string DrawScope { get; set; } = "All";
        public string DrawScopeDisplay { get; set; } = "全员";
        public string PrizeDescription { get; set; } = "";
        public string PrizeImagePath { get; set; } = "";
        public int SortOrder { get; set; }
    }
}
