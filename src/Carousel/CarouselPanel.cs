/*
 * Draws every lottery item as a tile in a centred grid on a WPF canvas and animates gold
 * highlights over it. The highlights first hop at random, then walk one or more cursors toward
 * chosen winners while slowing down, and finally show enlarged winner cards. Initialize must run
 * first: it reads the preset and display settings, creates the tick timer and stacks three
 * canvases on the host (grid, highlights, reveal). StartBatch shuffles the items, builds the grid
 * and starts the timer. Each tick calls Step, which moves the highlights and redraws the highlight
 * layer. EnqueueWinners plans the stopping walk, and when it ends ScheduleReveal arms a one-shot
 * timer that lays out the winner cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using App.Text;

namespace Carousel
{
    /// <summary>
    /// Runs in three phases. Scrolling without stopping moves one random highlight. Scrolling while
    /// stopping moves the planned cursors. After scrolling ends, the tiles in _winnerIndexes stay
    /// highlighted.
    /// </summary>
    public class CarouselPanel : ILotteryEffect
    {
        /// <summary>
        /// Brushes are frozen so that one read-only instance can be shared by every tile and every
        /// panel instance.
        /// </summary>
        private static readonly Brush EvenRowBrush = Frozen(new LinearGradientBrush(Color.FromRgb(181, 58, 58), Color.FromRgb(122, 29, 29), 45));
        private static readonly Brush OddRowBrush = Frozen(new LinearGradientBrush(Color.FromRgb(201, 74, 70), Color.FromRgb(143, 40, 36), 45));
        private static readonly Brush CellBorderBrush = Frozen(new SolidColorBrush(Color.FromArgb(150, 255, 215, 130)));
        private static readonly Brush ActiveBrush = Frozen(new LinearGradientBrush(Color.FromArgb(150, 255, 232, 130), Color.FromArgb(110, 255, 176, 32), 45));
        private static readonly Brush WinnerBrush = Frozen(new LinearGradientBrush(Color.FromArgb(255, 255, 233, 160), Color.FromArgb(255, 232, 163, 61), 45));
        private static readonly Brush WinnerTextBrush = Frozen(new SolidColorBrush(Color.FromRgb(122, 59, 0)));
        private static readonly Brush GoldBrush = Frozen(new SolidColorBrush(Colors.Gold));
        /// <summary>
        /// Returns the same object it was given after freezing it, so it can wrap a brush inside a
        /// field initializer.
        /// </summary>
        private static T Frozen<T>(T value) where T : Freezable
        {
            value.Freeze();
            return value;
        }
        /// <summary>
        /// The layers are stacked in the order Initialize adds them: idle grid at the bottom,
        /// moving highlights above it, winner reveal on top. None of them takes mouse input.
        /// </summary>
        private Canvas _host;
        private Canvas _gridLayer;
        private Canvas _highlightLayer;
        private Canvas _revealLayer;
        /// <summary>
        /// Holds the caller's list itself, not a copy, so Shuffle reorders the caller's list in
        /// place.
        /// </summary>
        private List<LotteryItem> _items = new List<LotteryItem>();
        private Mode _mode;
        private DispatcherTimer _timer;
        private DispatcherTimer _revealTimer;
        /// <summary>
        /// Index of the single hopping highlight while no winners are queued; EnqueueWinners also
        /// uses it as the first cursor's start.
        /// </summary>
        private int _currentIndex;
        private bool _isScrolling;
        private readonly List<LotteryItem> _winners = new List<LotteryItem>();
        /// <summary>
        /// Grid indexes drawn in the winner style. It is cleared at batch start and filled only
        /// when the stopping walk runs out of steps.
        /// </summary>
        private readonly HashSet<int> _winnerIndexes = new HashSet<int>();
        private readonly Random _random = new Random();
        private readonly DateTime _startTime = DateTime.Now;
        /// <summary>
        /// The cursor lists run in parallel, indexed by cursor k, and EnqueueWinners rebuilds all
        /// four together. _delays counts the ticks a cursor spends hopping at random before it
        /// starts walking toward its target.
        /// </summary>
        private readonly List<int> _cursors = new List<int>();
        private readonly List<int> _targets = new List<int>();
        private readonly List<int> _directions = new List<int>();
        private readonly List<int> _delays = new List<int>();
        private bool _isStopping;
        /// <summary>
        /// Counts down the ticks left in the stopping phase. _totalSteps keeps the starting count
        /// for the easing progress. Both start at the largest cursor distance, which is at least 1,
        /// so the division in Step never divides by zero.
        /// </summary>
        private int _stepsLeft;
        private Dictionary<string, string> _preset = new Dictionary<string, string>();
        /// <summary>
        /// Zero means ComputeLayout picks the column count itself. ReadColumns keeps the value
        /// within 0..20.
        /// </summary>
        private int _columns;
        private double _scale = 1.0;
        private int _intervalMs = 70;
        private int _revealDelayMs = 1000;
        private bool _showReveal = true;
        private bool _shuffle = true;
        private bool _showNames = true;
        private int _totalSteps = 1;
        private Rectangle _winnerOverlay;
        /// <summary>
        /// A radial glow, gold and partly opaque at the centre and fully transparent at the edge,
        /// frozen and shared by all reveal ellipses.
        /// </summary>
        private static RadialGradientBrush CreateGlowBrush()
        {
            var bg = new RadialGradientBrush();
            bg.GradientStops.Add(new GradientStop(Color.FromArgb(150, 255, 215, 0), 0.0));
            bg.GradientStops.Add(new GradientStop(Color.FromArgb(60, 255, 180, 40), 0.55));
            bg.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 180, 40), 1.0));
            bg.Freeze();
            return bg;
        }
        private static readonly Brush GlowBrush = CreateGlowBrush();
        private void OnTick(object sender, EventArgs e)
        {
            Step();
        }
        public string EffectName => StringTable.LookupString1109();
        public Category EffectType => Category.Slot6;
        public bool IsScrolling => _isScrolling;
        /// <summary>
        /// A null list becomes an empty one, so later code can test only Count. Removing the
        /// handler before adding it keeps a single subscription when Initialize runs again. Each
        /// stored setting falls back to the same default as its field.
        /// </summary>
        public void Initialize(Canvas host, List<LotteryItem> items, int index)
        {
            _host = host;
            _items = items ?? new List<LotteryItem>();
            _mode = RenderHelpers.GetRenderMode();
            _preset = PresetStore.LoadPreset((int)EffectType);
            _columns = ReadColumns();
            _scale = ReadScale();
            _intervalMs = PresetStore.GetInt(_preset, StringTable.LookupString1068(), 70);
            _revealDelayMs = PresetStore.GetInt(_preset, StringTable.LookupString1070(), 1000);
            _showReveal = PresetStore.GetBool(_preset, StringTable.LookupString1011(), true);
            _shuffle = PresetStore.GetBool(_preset, StringTable.LookupString1073(), true);
            _showNames = PresetStore.GetBool(_preset, StringTable.LookupString1075(), true);
            FontSettings.Changed -= OnFontSettingsChanged;
            FontSettings.Changed += OnFontSettingsChanged;
            // The tick interval is never below 20 ms. A timer from an earlier Initialize stops first.
            _timer?.Stop();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(20, _intervalMs)) };
            _timer.Tick += OnTick;
            _gridLayer = new Canvas { IsHitTestVisible = false };
            _highlightLayer = new Canvas { IsHitTestVisible = false };
            _revealLayer = new Canvas { IsHitTestVisible = false };
            _host.Children.Add(_gridLayer);
            _host.Children.Add(_highlightLayer);
            _host.Children.Add(_revealLayer);
        }
        /// <summary>
        /// Does nothing when there are no items. Otherwise it clears the marks, cursors and pending
        /// reveal left by the previous batch. It shuffles before BuildGrid so the tiles are drawn
        /// in the new order, then starts random hopping from a random tile.
        /// </summary>
        public void StartBatch()
        {
            if (_items.Count == 0) return;
            _isScrolling = true;
            _isStopping = false;
            _winnerIndexes.Clear();
            _cursors.Clear();
            _revealTimer?.Stop();
            _revealLayer.Children.Clear();
            if (_shuffle) Shuffle();
            _currentIndex = _random.Next(_items.Count);
            _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(20, _intervalMs));
            _timer.Start();
            BuildGrid();
            DrawHighlights();
        }
        /// <summary>
        /// Fisher–Yates shuffle: walking from the end, each slot swaps with a random slot at or
        /// before it. With three items, slot 2 swaps with 0..2, then slot 1 swaps with 0..1.
        /// </summary>
        private void Shuffle()
        {
            for (var last = _items.Count - 1; last > 0; last--)
            {
                var swap = _random.Next(last + 1);
                var temp = _items[last];
                _items[last] = _items[swap];
                _items[swap] = temp;
            }
        }
        /// <summary>
        /// Each requested winner is resolved to the item in _items with the same Id, or kept as
        /// given if there is none. Nulls and duplicate Ids are dropped. If nothing remains, one
        /// random item wins. Winners whose Id is not in the grid still appear in the reveal but get
        /// no cursor.
        /// </summary>
        public void EnqueueWinners(List<LotteryItem> winners)
        {
            if (_items.Count == 0) return;
            _winners.Clear();
            _winnerIndexes.Clear();
            if (winners != null)
            {
                foreach (var winner in winners)
                {
                    var index = _items.FindIndex(x => x.Id == winner.Id);
                    var resolved = index >= 0 ? _items[index] : winner;
                    if (resolved != null && !_winners.Exists(x => x.Id == resolved.Id)) _winners.Add(resolved);
                }
            }
            if (_winners.Count == 0) _winners.Add(_items[_random.Next(_items.Count)]);
            var targetIndexes = new List<int>();
            foreach (var candidate in _winners)
            {
                var index = _items.FindIndex(x => x.Id == candidate.Id);
                if (index >= 0 && !targetIndexes.Contains(index)) targetIndexes.Add(index);
            }
            // Both target and start indexes are distinct positions in _items, so there are never
            // more targets than items, and the loop below can always find enough free start tiles.
            if (targetIndexes.Count == 0) return;
            var count = targetIndexes.Count;
            // The first cursor continues from where the random highlight is now. Every other
            // cursor starts on a distinct random tile.
            var startIndexes = new List<int> { _currentIndex };
            while (startIndexes.Count < count)
            {
                var next = _random.Next(_items.Count);
                if (!startIndexes.Contains(next)) startIndexes.Add(next);
            }
            _cursors.Clear();
            _targets.Clear();
            _directions.Clear();
            _delays.Clear();
            int maxDistance = 1;
            var distances = new List<int>();
            // maxDistance starts at 1, so even when every cursor already sits on its target the
            // stopping phase lasts at least one tick.
            for (var k = 0; k < count; k++)
            {
                var distance = Math.Abs(targetIndexes[k] - startIndexes[k]);
                distances.Add(distance);
                if (distance > maxDistance) maxDistance = distance;
            }
            _totalSteps = maxDistance;
            _stepsLeft = maxDistance;
            // A cursor's delay is the longest distance minus its own. For example, with distances
            // 5 and 2, the first cursor walks straight away and the second hops at random for 3
            // ticks before walking.
            for (var k = 0; k < count; k++)
            {
                _cursors.Add(startIndexes[k]);
                _targets.Add(targetIndexes[k]);
                _directions.Add(targetIndexes[k] >= startIndexes[k] ? 1 : -1);
                _delays.Add(maxDistance - distances[k]);
            }
            // Step reads this flag on the next tick and switches to cursor mode. The timer started
            // by StartBatch keeps running.
            _isStopping = true;
        }
        /// <summary>
        /// Clears every child of the host, including the three layers. Initialize has to run again
        /// to attach new layers and subscribe again.
        /// </summary>
        public void Stop()
        {
            FontSettings.Changed -= OnFontSettingsChanged;
            _timer?.Stop();
            _revealTimer?.Stop();
            _host?.Children.Clear();
        }
        /// <summary>
        /// Re-reads columns and scale and redraws, just as a font settings change does.
        /// </summary>
        public void LayoutCards()
        {
            OnFontSettingsChanged();
        }
        /// <summary>
        /// The setting key joins a fixed prefix with the current FontSettings scope. A missing,
        /// non-numeric or failing read gives 0, which means automatic columns.
        /// </summary>
        private static int ReadColumns()
        {
            try
            {
                var val = SettingsDatabase.Instance.GetSetting(StringTable.GetString1226() + FontSettings.Scope, StringTable.StringAt25());
                if (int.TryParse(val, out var num)) return Math.Clamp(num, 0, 20);
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// The scale is clamped to 0.5..2.0, and any failure gives 1.0.
        /// </summary>
        private static double ReadScale()
        {
            try
            {
                var val = SettingsDatabase.Instance.GetSetting(StringTable.LookupString1101() + FontSettings.Scope, StringTable.LookupString1023());
                if (double.TryParse(val, out var num))
                {
                    return Math.Max(0.5, Math.Min(2.0, num));
                }
            }
            catch { }
            return 1.0;
        }
        /// <summary>
        /// Settings are re-read even before Initialize, but nothing is drawn until the layers
        /// exist. UpdateLayout runs first so that ComputeLayout sees current ActualWidth and
        /// ActualHeight. Errors while redrawing are swallowed.
        /// </summary>
        private void OnFontSettingsChanged()
        {
            _columns = ReadColumns();
            _scale = ReadScale();
            if (_host == null || _gridLayer == null) return;
            try
            {
                _host.UpdateLayout();
                BuildGrid();
                DrawHighlights();
            }
            catch { }
        }
        /// <summary>
        /// With automatic columns, the count is round(sqrt(n × width / height)), clamped to 4..8
        /// and then to at most n. For example, 30 items on 1200×600 gives round(7.75) = 8 columns
        /// and ceil(30/8) = 4 rows. The cell is then min(1200/8, 600/4) = 150. Width and height are
        /// floored at 120, so the sizes stay finite before the first layout.
        /// </summary>
        private void ComputeLayout(out int columns, out int rows, out double cellSize, out double offsetX, out double offsetY)
        {
            columns = _columns > 0 ? _columns : (int)Math.Max(4, Math.Min(8, Math.Round(Math.Sqrt(_items.Count * Math.Max(_host.ActualWidth, 1) / Math.Max(_host.ActualHeight, 1)))));
            columns = Math.Max(1, Math.Min(columns, Math.Max(1, _items.Count)));
            rows = (int)Math.Ceiling((double)_items.Count / columns);
            double w = Math.Max(120, _host.ActualWidth);
            double h = Math.Max(120, _host.ActualHeight);
            cellSize = Math.Min(w / columns, h / rows);
            // When not in Mode.On, the cell is scaled by the letter-spacing setting; otherwise by
            // the stored scale. Values within 0.001 of 1 are ignored.
            if (_mode != Mode.On)
            {
                var scale = FontSettings.GetLetterSpacing();
                if (Math.Abs(scale - 1.0) > 0.001)
                {
                    cellSize *= scale;
                }
            }
            else
            {
                double savedScale = Math.Max(0.5, Math.Min(2.0, _scale));
                if (Math.Abs(savedScale - 1.0) > 0.001)
                {
                    cellSize *= savedScale;
                }
            }
            // The offsets centre the grid and go negative when scaling makes it larger than the
            // host.
            offsetX = (w - (columns * cellSize)) / 2.0;
            offsetY = (h - (rows * cellSize)) / 2.0;
        }
        /// <summary>
        /// Runs once per timer tick and does nothing after scrolling ends.
        /// </summary>
        private void Step()
        {
            if (!_isScrolling || _items.Count == 0) return;
            if (_isStopping)
            {
                var next = new List<int>(_cursors.Count);
                for (var k = 0; k < _cursors.Count; k++)
                {
                    int position;
                    // A delayed cursor hops to a random tile not already chosen this tick.
                    // Otherwise it moves one index toward its target and stays there once it
                    // arrives.
                    if (_delays[k] > 0)
                    {
                        _delays[k]--;
                        position = PickFreeIndex(next);
                    }
                    else
                    {
                        position = _cursors[k] == _targets[k] ? _targets[k] : _cursors[k] + Math.Sign(_targets[k] - _cursors[k]);
                    }
                    next.Add(position);
                }
                // A cursor that lands on a tile an earlier cursor already took this tick stays
                // where it was.
                for (var k = 0; k < next.Count; k++)
                {
                    if (next.Take(k).Contains(next[k])) next[k] = _cursors[k];
                }
                for (var k = 0; k < next.Count; k++)
                {
                    _cursors[k] = next[k];
                }
                // The interval grows as 55 + 200 × progress² ms. With 10 total steps, the first
                // tick gives 57 ms and the ninth gives 217 ms.
                _stepsLeft--;
                var progress = 1.0 - (double)_stepsLeft / _totalSteps;
                var interval = 55.0 + (200.0 * EaseIn(progress));
                _timer.Interval = TimeSpan.FromMilliseconds(interval);
                // When the steps run out, every target becomes a winner, whether or not its cursor
                // is on it, and the reveal is scheduled.
                if (_stepsLeft <= 0)
                {
                    _isScrolling = false;
                    _timer.Stop();
                    foreach (var target in _targets) _winnerIndexes.Add(target);
                    _cursors.Clear();
                    DrawHighlights();
                    ScheduleReveal();
                    return;
                }
            }
            else
            {
                var next = _currentIndex;
                // With more than one item, the highlight never stays on the same tile two ticks in
                // a row.
                if (_items.Count > 1) while (next == _currentIndex) next = _random.Next(_items.Count);
                _currentIndex = next;
            }
            DrawHighlights();
        }
        /// <summary>
        /// Tries up to 16 random tiles that are not taken and then accepts any tile. Step's
        /// collision pass handles a repeat.
        /// </summary>
        private int PickFreeIndex(List<int> taken)
        {
            for (var attempt = 0; attempt < 16; attempt++)
            {
                var index = _random.Next(_items.Count);
                if (!taken.Contains(index)) return index;
            }
            return _random.Next(_items.Count);
        }
        /// <summary>
        /// Quadratic ease-in: 0.5 becomes 0.25, so the slowdown is strongest near the end.
        /// </summary>
        private static double EaseIn(double value)
        {
            return value * value;
        }
        /// <summary>
        /// Item i goes to column i % columns and row i / columns. With 8 columns, index 19 lands at
        /// column 3, row 2. Each tile has a 4 px gap on every side, so it is cellSize − 8 wide and
        /// its content cellSize − 16.
        /// </summary>
        private void BuildGrid()
        {
            _gridLayer.Children.Clear();
            ComputeLayout(out var columns, out var rows, out var cellSize, out var offsetX, out var offsetY);
            for (var index = 0; index < _items.Count; index++)
            {
                var column = index % columns;
                var row = index / columns;
                var cell = new Border
                {
                    Width = cellSize - 8,
                    Height = cellSize - 8,
                    Background = row % 2 == 0 ? EvenRowBrush : OddRowBrush,
                    CornerRadius = new CornerRadius(9),
                    BorderBrush = CellBorderBrush,
                    BorderThickness = new Thickness(1),
                    Child = BuildCardContent(_items[index], TileState.Idle, cellSize - 16, cellSize - 16)
                };
                Canvas.SetLeft(cell, offsetX + column * cellSize + 4);
                Canvas.SetTop(cell, offsetY + row * cellSize + 4);
                _gridLayer.Children.Add(cell);
            }
            _winnerOverlay = null;
        }
        /// <summary>
        /// Idle is a plain grid tile, Active the moving highlight, Winner a settled winner.
        /// </summary>
        private enum TileState
        {
            Idle,
            Active,
            Winner
        }
        /// <summary>
        /// Rebuilds the whole highlight layer on each call, using the same layout maths as
        /// BuildGrid so the cards sit exactly over their tiles.
        /// </summary>
        private void DrawHighlights()
        {
            _highlightLayer.Children.Clear();
            if (_items.Count == 0) return;
            ComputeLayout(out var columns, out var rows, out var cellSize, out var offsetX, out var offsetY);
            // pulse moves between 0 and 1 with a period of about 817 ms (2π × 130). It is sampled
            // only when this method runs, so the glow changes once per tick.
            var pulse = 0.5 + (0.5 * Math.Sin((DateTime.Now - _startTime).TotalMilliseconds / 130.0));
            var indexes = new List<int>();
            // Distinct keeps two cursors on the same tile from drawing two stacked cards.
            if (_isScrolling) indexes.AddRange(_isStopping ? _cursors : new List<int> { _currentIndex });
            else indexes.AddRange(_winnerIndexes);
            foreach (var index in indexes.Distinct())
            {
                var column = index % columns;
                var row = index / columns;
                var state = _winnerIndexes.Contains(index) ? TileState.Winner : TileState.Active;
                var background = state == TileState.Winner ? WinnerBrush : ActiveBrush;
                var card = new Border
                {
                    Width = cellSize - 8,
                    Height = cellSize - 8,
                    Background = background,
                    CornerRadius = new CornerRadius(9),
                    BorderBrush = GoldBrush,
                    BorderThickness = new Thickness(state == TileState.Winner ? 3 : 2.5),
                    Effect = new DropShadowEffect
                    {
                        Color = Colors.Gold,
                        BlurRadius = state == TileState.Winner ? (14 + (8 * pulse)) : (16 + (8 * pulse)),
                        ShadowDepth = 0,
                        Opacity = state == TileState.Winner ? (0.85 + (0.15 * pulse)) : (0.7 + (0.3 * pulse))
                    }
                };
                // Scales about the centre so the card grows in place: winners by 1.08–1.11, active
                // cards by 1.04–1.07.
                card.RenderTransformOrigin = new Point(0.5, 0.5);
                var scale = state == TileState.Winner ? 1.08 : 1.04;
                card.RenderTransform = new ScaleTransform(scale + (0.03 * pulse), scale + (0.03 * pulse));
                card.Child = BuildCardContent(_items[index], state, cellSize - 16, cellSize - 16);
                Canvas.SetLeft(card, offsetX + column * cellSize + 4);
                Canvas.SetTop(card, offsetY + row * cellSize + 4);
                _highlightLayer.Children.Add(card);
            }
            if (_winnerOverlay != null)
            {
                var showOverlay = !_isScrolling && _winnerIndexes.Count > 0;
                _winnerOverlay.Visibility = showOverlay ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Uses the picture layout only in Mode.On and only when the image loads; otherwise it
        /// shows the name alone. The base font is 16% of the height, clamped to 10..26. For
        /// example, a height of 134 gives 21.4, and highlighting multiplies it by 1.35 to 28.9.
        /// </summary>
        private UIElement BuildCardContent(LotteryItem item, TileState state, double width, double height)
        {
            var isHighlighted = state != TileState.Idle;
            if (!isHighlighted)
            {
                RenderHelpers.PaletteColor(item.Id);
            }
            var image = RenderHelpers.LoadImage(item.ImagePath);
            var baseFont = Math.Max(10, Math.Min(26, height * 0.16));
            var highlightFont = baseFont * 1.35;
            if (_mode == Mode.On && image != null)
            {
                var boxWidth = Math.Max(8, width);
                var boxHeight = Math.Max(8, height);
                var grid = new Grid
                {
                    Width = boxWidth,
                    Height = boxHeight,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                var picture = new Image
                {
                    Width = boxWidth,
                    Height = boxHeight,
                    Source = image,
                    Stretch = Stretch.UniformToFill,
                    Clip = RenderHelpers.CreateShape(boxWidth, boxHeight)
                };
                grid.Children.Add(picture);
                // The dark gradient covers the bottom 42% of the picture so that the caption stays
                // readable.
                if (_showNames)
                {
                    var shade = new Rectangle
                    {
                        Height = boxHeight * 0.42,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Fill = Frozen(new LinearGradientBrush(Color.FromArgb(0, 0, 0, 0), Color.FromArgb(150, 0, 0, 0), 90)),
                        IsHitTestVisible = false
                    };
                    grid.Children.Add(shade);
                    var caption = CreateFittedText(item.Name, isHighlighted ? highlightFont : baseFont, new SolidColorBrush(isHighlighted ? Colors.Gold : Color.FromRgb(255, 200, 60)), boxWidth - 12, state == TileState.Idle);
                    caption.VerticalAlignment = VerticalAlignment.Bottom;
                    caption.Margin = new Thickness(6, 0, 6, 5);
                    caption.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 2, ShadowDepth = 1, Opacity = 0.8 };
                    grid.Children.Add(caption);
                }
                return grid;
            }
            else
            {
                // Text colour follows the state: dark brown for winners, gold for active cards and
                // amber for idle tiles.
                var text = FontSettings.CreateTextBlock(item.Name, isHighlighted ? highlightFont : baseFont, new SolidColorBrush(state == TileState.Winner ? Color.FromRgb(122, 59, 0) : (isHighlighted ? Colors.Gold : Color.FromRgb(255, 200, 60))), width * 0.96, isHighlighted ? FontWeights.Bold : FontWeights.SemiBold, TextAlignment.Center, 1, state == TileState.Idle);
                text.VerticalAlignment = VerticalAlignment.Center;
                text.Effect = isHighlighted
                        ? new DropShadowEffect { Color = Colors.Gold, BlurRadius = 8, ShadowDepth = 0, Opacity = 0.8 }
                        : new DropShadowEffect { Color = Colors.Black, BlurRadius = 3, ShadowDepth = 1, Opacity = 0.45 };
                return text;
            }
        }
        /// <summary>
        /// Builds a single-line, non-wrapping caption and measures it with FormattedText. If it is
        /// too wide, the font shrinks in proportion, down to 8. For example, text 174 wide at size
        /// 20 with maxWidth 120 becomes 20 × 116/174 ≈ 13.3. If measuring fails, the original size
        /// is kept.
        /// </summary>
        private static TextBlock CreateFittedText(string text, double fontSize, Brush foreground, double maxWidth, bool applyColor = false)
        {
            maxWidth = Math.Max(8, maxWidth);
            var tb = FontSettings.CreateTextBlock(text, fontSize, foreground, maxWidth, FontWeights.Bold, TextAlignment.Center, 1, applyColor);
            tb.TextTrimming = TextTrimming.None;
            tb.TextWrapping = TextWrapping.NoWrap;
            tb.MaxWidth = maxWidth;
            if (maxWidth > 8)
            {
                try
                {
                    var ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch), tb.FontSize, Brushes.Black, System.Windows.Media.VisualTreeHelper.GetDpi(tb).PixelsPerDip);
                    if (ft.Width > maxWidth - 4)
                    {
                        tb.FontSize = Math.Max(8, tb.FontSize * ((maxWidth - 4) / ft.Width));
                    }
                }
                catch { }
            }
            return tb;
        }
        /// <summary>
        /// Does nothing without winners or when the reveal is turned off.
        /// </summary>
        private void ScheduleReveal()
        {
            if (_winners.Count == 0) return;
            if (!_showReveal) return;
            // This one-shot timer waits at least 100 ms and stops itself on its first tick. A new
            // batch or Stop stops it before then.
            var revealTimer = _revealTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(100, _revealDelayMs)) };
            // The handler stops the captured local timer, so it still stops the right timer after
            // _revealTimer is replaced.
            revealTimer.Tick += delegate
            {
                revealTimer.Stop();
                _revealLayer.Children.Clear();
                var count = _winners.Count;
                var elements = new List<(UIElement elem, double w, double h)>();
                for (int index = 0; index < count; index++)
                {
                    // Each card is measured without limits. A zero or NaN size falls back to
                    // 260×180.
                    var el = BuildRevealElement(_winners[index]);
                    el.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    double w = el.DesiredSize.Width;
                    double h = el.DesiredSize.Height;
                    if (double.IsNaN(w) || w <= 0) w = 260;
                    if (double.IsNaN(h) || h <= 0) h = 180;
                    elements.Add((el, w, h));
                }
                // One winner is enlarged 1.9×, several 1.35×, with 24 px between cards. For
                // example, three cards 300 wide make 3 × 405 + 48 = 1263. On a 1000-wide host the
                // limit is 960, so the factor is 0.76 and the final scale about 1.03. The factor
                // never goes below 0.2.
                double baseScale = count == 1 ? 1.9 : 1.35;
                double fullWidth = 0;
                foreach (var item in elements) fullWidth += item.w * baseScale;
                fullWidth += 24 * (count - 1);
                double maxWidth = Math.Max(50, _host.ActualWidth - 40);
                double scaleFactor = 1.0;
                if (fullWidth > maxWidth)
                {
                    scaleFactor = Math.Max(0.2, maxWidth / fullWidth);
                }
                double finalScale = baseScale * scaleFactor;
                // left centres the scaled row horizontally. Every card is centred vertically on
                // the host.
                double left = (_host.ActualWidth - (fullWidth * scaleFactor)) / 2.0;
                double centerY = _host.ActualHeight / 2.0;
                double offset = 0;
                for (int index = 0; index < count; index++)
                {
                    var item = elements[index];
                    var elem = item.elem;
                    double w = item.w;
                    double h = item.h;
                    // cx is the card's scaled centre. The card is placed by its unscaled size
                    // around cx and scaled about its own centre, so its visible centre lands on
                    // cx.
                    double cx = left + offset + (w * finalScale / 2.0);
                    offset += (w * finalScale) + (24 * scaleFactor);
                    if (_showReveal)
                    {
                        // The glow is at least 240 across and 5% wider than the larger scaled side
                        // of the card.
                        double glowSize = Math.Max(240, Math.Max(w, h) * finalScale) * 1.05;
                        var glow = new System.Windows.Shapes.Ellipse
                        {
                            Width = glowSize,
                            Height = glowSize,
                            Fill = GlowBrush,
                            IsHitTestVisible = false
                        };
                        Canvas.SetLeft(glow, cx - glowSize / 2);
                        Canvas.SetTop(glow, centerY - glowSize / 2);
                        _revealLayer.Children.Add(glow);
                    }
                    var transform = new ScaleTransform(_showReveal ? 0.5 * finalScale : finalScale, _showReveal ? 0.5 * finalScale : finalScale);
                    elem.RenderTransform = transform;
                    elem.RenderTransformOrigin = new Point(0.5, 0.5);
                    Canvas.SetLeft(elem, cx - w / 2.0);
                    Canvas.SetTop(elem, centerY - h / 2.0);
                    _revealLayer.Children.Add(elem);
                    if (_showReveal)
                    {
                        // Each card grows from half to full size over 650 ms with a slight
                        // overshoot. Each card starts 180 ms after the one before it.
                        var anim = new DoubleAnimation { From = 0.5 * finalScale, To = finalScale, Duration = TimeSpan.FromMilliseconds(650), BeginTime = TimeSpan.FromMilliseconds(index * 180), EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.35 } };
                        transform.BeginAnimation(ScaleTransform.ScaleXProperty, anim);
                        transform.BeginAnimation(ScaleTransform.ScaleYProperty, anim);
                    }
                }
            };
            revealTimer.Start();
        }
        /// <summary>
        /// In Mode.On with a loaded image, shows a clipped photo 130 × the clamped scale (195 at
        /// scale 1.5) with a 32-size name below. Otherwise it shows only the name at size 56 with a
        /// gold glow.
        /// </summary>
        private UIElement BuildRevealElement(LotteryItem item)
        {
            var image = RenderHelpers.LoadImage(item.ImagePath);
            if (_mode == Mode.On && image != null)
            {
                var panel = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center };
                double size = 130 * Math.Max(0.5, Math.Min(2.0, _scale));
                var photo = new Image
                {
                    Width = size,
                    Height = size,
                    Source = image,
                    Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Clip = RenderHelpers.CreateShape(size, size),
                    Effect = new DropShadowEffect { Color = Colors.Gold, BlurRadius = 26, ShadowDepth = 0, Opacity = 0.9 }
                };
                var nameTb = FontSettings.CreateTextBlock(item.Name, 32, Brushes.Gold, 250, null, TextAlignment.Center, 1, true);
                nameTb.HorizontalAlignment = HorizontalAlignment.Center;
                nameTb.Margin = new Thickness(0, 10, 0, 0);
                nameTb.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 5, ShadowDepth = 2, Opacity = 0.7 };
                panel.Children.Add(photo);
                panel.Children.Add(nameTb);
                return panel;
            }
            else
            {
                var text = FontSettings.CreateTextBlock(item.Name, 56, Brushes.Gold, 300, null, TextAlignment.Center, 1, true);
                text.Effect = new DropShadowEffect { Color = Colors.Gold, BlurRadius = 30, ShadowDepth = 0, Opacity = 0.95 };
                return text;
            }
        }
    }
}
