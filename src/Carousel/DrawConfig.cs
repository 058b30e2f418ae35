/*
 * Holds one prize's draw settings (winner count, draws per round, scroll and display options,
 * scope) together with its progress (current round, drawn count, completion) and its sort
 * position. Only Name, PrizeDescription and PrizeImagePath raise PropertyChanged. Every other
 * setter just stores the value, so listeners learn of those changes only by reading the property
 * again. The event names come from StringTable rather than nameof, so each must equal its
 * property's name for listeners that filter by name to react.
 */
using System.ComponentModel;
using App.Text;

namespace Carousel
{
    /// <summary>
    /// 奖项模型
    /// </summary>
    public class DrawConfig : INotifyPropertyChanged
    {
        private int _id;
        private string _name = StringTable.StringAt4();
        private string _description = StringTable.StringAt4();
        private string _imagePath = StringTable.StringAt4();
        /// <summary>
        /// Counts start at 1, so a new config draws one winner, one per round, with ScrollCount 1,
        /// until these are set otherwise.
        /// </summary>
        private int _winnerCount = 1;
        private int _drawPerRound = 1;
        private int _scrollCount = 1;
        /// <summary>
        /// ScrollEffect starts at -1 rather than 0; this class gives the value no meaning of its
        /// own and passes it through unchanged.
        /// </summary>
        private int _scrollEffect = -1;
        private string _drawScope = StringTable.StringAt212();

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(StringTable.StringAt130());
            }
        }

        public int WinnerCount
        {
            get => _winnerCount;
            set => _winnerCount = value;
        }

        public int DrawPerRound
        {
            get => _drawPerRound;
            set => _drawPerRound = value;
        }

        public int ScrollCount
        {
            get => _scrollCount;
            set => _scrollCount = value;
        }

        /// <summary>
        /// DisplayColumns starts at 0; like every other setter here, it accepts any int without a
        /// range check.
        /// </summary>
        private int _displayColumns = 0;
        public int DisplayColumns
        {
            get => _displayColumns;
            set => _displayColumns = value;
        }

        public int ScrollEffect
        {
            get => _scrollEffect;
            set => _scrollEffect = value;
        }

        public string DrawScope
        {
            get => _drawScope;
            set => _drawScope = value;
        }

        public string PrizeDescription
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(StringTable.StringAt299());
            }
        }

        public string PrizeImagePath
        {
            get => _imagePath;
            set
            {
                _imagePath = value;
                RaisePropertyChanged(StringTable.StringAt300());
            }
        }

        private int _currentRound = 0;
        public int CurrentRound
        {
            get => _currentRound;
            set => _currentRound = value;
        }

        private int _drawnCount = 0;
        public int DrawnCount
        {
            get => _drawnCount;
            set => _drawnCount = value;
        }

        private bool _isCompleted = false;
        public bool IsCompleted
        {
            get => _isCompleted;
            set => _isCompleted = value;
        }

        private int _sortOrder = 0;
        public int SortOrder
        {
            get => _sortOrder;
            set => _sortOrder = value;
        }

        // INotifyPropertyChanged 实现
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers, the null-conditional call does nothing; handlers run
            // synchronously on the thread that called the setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
