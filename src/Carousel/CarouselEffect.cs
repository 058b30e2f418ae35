/*
 * Runs a slot-machine style draw on a WPF Canvas: one vertical reel of names, or photos with
 * names, per column, spinning until winners are given and then easing each reel onto one winner.
 * Initialize reads preset values, sizes the canvas, seeds a random offset and speed per column and
 * creates a 16 ms DispatcherTimer. It must run before StartBatch, EnqueueWinners or Stop.
 * StartBatch starts the timer, and each tick moves the column offsets and calls Render, which
 * repositions a pool of reusable CarouselItem elements built by EnsureReels. EnqueueWinners sets a
 * target offset per column; once every column reaches its target, BuildFinal replaces the reels
 * with static winner cards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using App.Text;

namespace Carousel
{
    /// <summary>
    /// A column's offset is a fractional person index: the person at floor(offset) modulo the list
    /// size sits at the centre band, and the fractional part shifts the reel upward between items.
    /// </summary>
    public class CarouselEffect : ILotteryEffect
    {
        private Canvas _canvas;
        /// <summary>
        /// Never null after Initialize, which swaps a null argument for an empty list; every modulo
        /// by its Count is guarded by an emptiness check first.
        /// </summary>
        private List<LotteryItem> _persons = new List<LotteryItem>();
        /// <summary>
        /// Mode.On selects photo-plus-name cards, Mode.NameOnly enables the name-width measurement,
        /// and any other value uses the name-only layout with no measured width.
        /// </summary>
        private Mode _itemStyle;
        private int _rowCount = 3;
        private int _imageSize = 140;
        private DispatcherTimer _timer;
        private int _columnCount = 3;
        /// <summary>
        /// Per-column offset in person indexes, growing without bound while spinning and wrapped
        /// only near the int range.
        /// </summary>
        private readonly List<double> _offsets = new List<double>();
        /// <summary>
        /// Items advanced per tick while spinning; the settling phase ignores it and only zeroes it
        /// on arrival.
        /// </summary>
        private readonly List<double> _velocities = new List<double>();
        /// <summary>
        /// Per-column stopping offset; NaN until EnqueueWinners sets it.
        /// </summary>
        private readonly List<double> _targetPos = new List<double>();
        /// <summary>
        /// Person indexes of the winners, deduplicated, one per column; BuildFinal and the font
        /// handler read it after the spin ends.
        /// </summary>
        private readonly List<int> _pendingSettleTargets = new List<int>();
        private bool _running;
        /// <summary>
        /// Stays true after the spin ends, which is what makes the final cards bold.
        /// </summary>
        private bool _settling;
        private readonly Random _rng = new Random();
        private double _itemHeight = 80d;
        /// <summary>
        /// Widest name in pixels at the centre font size plus 10%; stays 0 outside NameOnly mode.
        /// </summary>
        private double _maxNameWidth;
        /// <summary>
        /// Items shown above and below the centre; Render and EnsureReels use it as the half-span,
        /// giving 2 * _visibleCount + 1 pooled items per column.
        /// </summary>
        private int _visibleCount = 5;
        private int _configuredRowCount;
        /// <summary>
        /// Fraction of the remaining distance a settling column covers per tick.
        /// </summary>
        private double _scrollSettleRate = 0.08;
        private Dictionary<string, string> _style = new Dictionary<string, string>();
        private readonly List<Border> _reelBorders = new List<Border>();
        private Border _centerLine;
        private readonly List<CarouselItem> _reelItems = new List<CarouselItem>();
        /// <summary>
        /// Set whenever the layout or column count changes, so the next Render or EnsureReels
        /// discards the pool and rebuilds it.
        /// </summary>
        private bool _forceRedraw = true;
        private double _maxImageWidth = 200d;

        public string EffectName => StringTable.LookupString1104();
        public Category EffectType => Category.Carousel2;

        public void Initialize(Canvas canvas, List<LotteryItem> persons, int winnerCount)
        {
            _canvas = canvas;
            _persons = persons ?? new List<LotteryItem>();
            _itemStyle = RenderHelpers.GetRenderMode();
            _style = PresetStore.LoadPreset((int)EffectType);
            _imageSize = PresetStore.GetInt(_style, StringTable.LookupString1027(), 140);
            _configuredRowCount = PresetStore.GetInt(_style, StringTable.LookupString1016(), 0);
            // Clamped to at least 1 so each column always has a centre item.
            _visibleCount = Math.Max(1, PresetStore.GetInt(_style, StringTable.LookupString1018(), 5));
            // 减速到目标的时间（ms）
            int durationMillis = PresetStore.GetInt(_style, StringTable.LookupString1024(), 500);
            // With the default 500 ms the rate is 40 / 500 = 0.08. Inputs at or below 50 ms give
            // 0.8, and anything above 4000 ms hits the 0.01 floor.
            _scrollSettleRate = Math.Max(0.01, 40.0 / Math.Max(50, durationMillis));
            // Row count: use config if set, otherwise use winnerCount
            _rowCount = _configuredRowCount > 0
                ? Math.Max(1, Math.Min(_configuredRowCount, 8))
                : Math.Max(1, Math.Min(winnerCount <= 0 ? 3 : winnerCount, 12));
            // Reels are laid out as columns, so the clamped row count doubles as the column count:
            // with no preset value, 20 winners give 12 columns, and a preset value of 10 gives 8.
            _columnCount = _rowCount;

            double uiFontScale = FontSettings.GetZoomRatio();

            // Example: in photo mode at zoom 1 the height is 234, which leaves 208 for
            // _maxImageWidth, enough for the 200 px image. Either way the height never drops below
            // 80.
            double itemH = _itemStyle == Mode.On ? 200 * uiFontScale + 34 : FontSettings.ScaleFontSize(15) * 1.35 + 12;
            _itemHeight = Math.Max(80d, itemH);
            // Render, CreateReelItem and ApplyStyle cap every image side at this, which also
            // bounds the enlarged centre image (220 * zoom) to 208 at zoom 1.
            _maxImageWidth = _itemHeight - 26;

            // Must follow the mode lookup, because the width is measured only in NameOnly mode.
            CalcMaxNameWidth();

            if (_canvas != null)
            {
                // Dividing by 0.85 undoes the 0.85 factor in ItemWidth, and the 14 is the gap
                // between columns.
                double nameWidth = (_itemStyle == Mode.On
                    ? Math.Max(_imageSize, 200d * uiFontScale)
                    : Math.Max(Math.Max(60, _imageSize), _maxNameWidth + 24d)) / 0.85 + 14;
                // Example in photo mode at zoom 1 with 3 columns: each slot is 200 / 0.85 + 14 ≈
                // 249.3, so the width is 747.9 - 14 + 48 ≈ 781.9.
                _canvas.Width = (nameWidth * _columnCount) - 14 + 48;
                _canvas.Height = _visibleCount * _itemHeight + 56;
            }

            // Removing before adding keeps a single subscription when Initialize runs more than
            // once.
            FontSettings.Changed -= OnFontConfigChanged;
            FontSettings.Changed += OnFontConfigChanged;

            _offsets.Clear();
            _velocities.Clear();
            _targetPos.Clear();
            for (int i = 0; i < _columnCount; i++)
            {
                // Each column starts at a random whole person index.
                _offsets.Add(_persons.Count > 0 ? _rng.Next(_persons.Count) : 0.0);
                // The base speed of 2.5 to 5.5 items per tick is scaled by a preset multiplier
                // that defaults to 1.0.
                _velocities.Add((2.5 + _rng.NextDouble() * 3.0) * PresetStore.GetDouble(_style, StringTable.LookupString1021(), 1.0));
                _targetPos.Add(double.NaN);
            }

            // Ticks about every 16 ms; StartBatch and Stop rely on this timer, so Initialize must
            // come first.
            _timer?.Stop();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _timer.Tick += OnTimerTick;
        }

        /// <summary>
        /// Resumes or starts the free spin; EnqueueWinners later switches the same timer loop into
        /// settling.
        /// </summary>
        public void StartBatch()
        {
            // With nobody to show, the timer never starts and _running stays false.
            if (_persons.Count == 0) return;
            _running = true;
            _settling = false;
            // Forces EnsureReels to rebuild, because BuildFinal or Stop may have cleared the
            // canvas since the pool was made.
            _forceRedraw = true;
            _timer.Start();
        }

        /// <summary>
        /// Maps each winner to a person index and gives column i the target for winner i. The
        /// number of unique winners becomes the column count.
        /// </summary>
        public void EnqueueWinners(List<LotteryItem> selectedPersons)
        {
            _pendingSettleTargets.Clear();
            if (selectedPersons != null)
            {
                foreach (var person in selectedPersons)
                {
                    // Matching is by Id, not by reference or name.
                    int index = _persons.FindIndex(p => p.Id == person.Id);
                    // An Id that is not in the list is replaced by a random person, so a column
                    // still has something to land on.
                    if (index < 0 && _persons.Count > 0)
                    {
                        index = _rng.Next(_persons.Count);
                    }
                    // Duplicate indexes are dropped, so two unknown Ids that draw the same random
                    // index yield one column fewer.
                    if (index >= 0 && !_pendingSettleTargets.Contains(index))
                    {
                        _pendingSettleTargets.Add(index);
                    }
                }
            }
            // An empty result leaves the spin running with no target. This also covers an empty
            // person list, where FindIndex gives -1 and no random index is drawn, so count is
            // never 0 below.
            if (_pendingSettleTargets.Count == 0) return;

            // The column count can shrink below Initialize's value; unused list entries stay but
            // are never read.
            _columnCount = _pendingSettleTargets.Count;
            _forceRedraw = true;
            while (_offsets.Count < _columnCount)
            {
                _offsets.Add(_persons.Count > 0 ? _rng.Next(_persons.Count) : 0.0);
                _velocities.Add((2.5 + _rng.NextDouble() * 3.0) * PresetStore.GetDouble(_style, StringTable.LookupString1021(), 1.0));
            }
            while (_targetPos.Count < _columnCount) _targetPos.Add(double.NaN);

            int count = _persons.Count;
            double baseSpinRounds = 1.5;
            for (int i = 0; i < _columnCount; i++)
            {
                // Forces at least 1.5 full rounds of travel before landing.
                double targetBase = Math.Ceiling(_offsets[i] + baseSpinRounds * count);
                // The double modulo keeps the remainder non-negative even for a negative cast
                // value.
                int currentModRemainder = ((int)targetBase % count + count) % count;
                // Example with 10 people, offset 3.4 and winner 7: ceil(3.4 + 15) = 19, remainder
                // 9, add (7 - 9 + 10) % 10 = 8, giving target 27, and 27 % 10 = 7, so the reel
                // travels 23.6 items and stops on the winner.
                int desiredModRemainder = (_pendingSettleTargets[i] - currentModRemainder + count) % count;
                targetBase += desiredModRemainder;
                _targetPos[i] = targetBase;
                _velocities[i] = 4.0 + _rng.NextDouble() * 2.0;
            }
            // From the next tick, DoTick eases toward _targetPos instead of adding velocities.
            _settling = true;
        }

        /// <summary>
        /// Tears down the visuals and the font subscription but keeps the timer object, so
        /// Initialize need not run again before StartBatch.
        /// </summary>
        public void Stop()
        {
            FontSettings.Changed -= OnFontConfigChanged;
            _timer?.Stop();
            _canvas?.Children.Clear();
            _reelItems.Clear();
            _reelBorders.Clear();
            _centerLine = null;
            // The pool was just emptied, so the next Render has to rebuild it.
            _forceRedraw = true;
        }

        /// <summary>
        /// Measures every name as a bold TextBlock at the scaled centre size (22), because centred
        /// names grow and must still fit in their column.
        /// </summary>
        private void CalcMaxNameWidth()
        {
            _maxNameWidth = 0;
            if (_itemStyle != Mode.NameOnly) return;
            if (_persons.Count == 0) return;
            double fontSize = FontSettings.ScaleFontSize(22);
            foreach (var p in _persons)
            {
                if (string.IsNullOrEmpty(p.Name)) continue;
                var tmp = new TextBlock { Text = p.Name, FontSize = fontSize, FontWeight = FontWeights.Bold };
                tmp.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Adds 10% headroom to each measured width; empty names are skipped.
                if (tmp.DesiredSize.Width * 1.1 > _maxNameWidth)
                    _maxNameWidth = tmp.DesiredSize.Width * 1.1;
            }
        }

        /// <summary>
        /// Uses the laid-out ActualWidth, clamped to at least 1, and a column count of at least 1
        /// so the division never divides by zero.
        /// </summary>
        private double ColumnWidth => (Math.Max(1.0, _canvas.ActualWidth) / Math.Max(1, _columnCount));
        /// <summary>
        /// Example: ActualWidth 782 over 3 columns gives 260.7, and 85% is 221.6, but with
        /// _imageSize 140 the result is capped at 140.
        /// </summary>
        private double ItemWidth => Math.Min(ColumnWidth * 0.85, Math.Max(60, _imageSize));

        private void OnTimerTick(object sender, EventArgs e)
        {
            DoTick();
        }

        /// <summary>
        /// Advances the animation by one frame: an exponential ease toward the targets while
        /// settling, constant-speed spinning otherwise.
        /// </summary>
        private void DoTick()
        {
            // Also ignores ticks that arrive after the spin has finished.
            if (!_running || _persons.Count == 0) return;

            if (_settling)
            {
                bool allDone = true;
                for (int j = 0; j < _columnCount; j++)
                {
                    double remaining = _targetPos[j] - _offsets[j];
                    // Within 0.02 of the target, the column snaps exactly onto it, so frac becomes
                    // 0 and the winner is centred.
                    if (remaining <= 0.02)
                    {
                        _offsets[j] = _targetPos[j];
                        _velocities[j] = 0.0;
                    }
                    else
                    {
                        allDone = false;
                        // Each tick covers the rate times the remaining distance, with a minimum
                        // of 0.02 so the tail does not crawl. At rate 0.08 and 23.6 remaining, the
                        // first step is 1.888, and from 0.25 remaining on the floor step applies.
                        double step = Math.Max(remaining * _scrollSettleRate, 0.02);
                        // Never overshoots the target.
                        step = Math.Min(step, remaining);
                        _offsets[j] += step;
                    }
                }

                if (allDone)
                {
                    _running = false;
                    _timer.Stop();
                    // The final layout replaces the reels, so this path skips Render.
                    BuildFinal();
                    return;
                }
            }
            else
            {
                for (int j = 0; j < _columnCount; j++)
                {
                    _offsets[j] += _velocities[j];
                    // Subtracting a multiple of the person count leaves the shown person unchanged
                    // while keeping the offset small enough for the int cast in Render.
                    if (_offsets[j] > 2147473647.0) _offsets[j] -= _persons.Count * 1000;
                }
            }
            Render();
        }

        /// <summary>
        /// Rebuilds sizes from the current preset and font zoom. It does not recompute the column
        /// count or the settle rate, and it redraws whichever view is active.
        /// </summary>
        private void OnFontConfigChanged()
        {
            try
            {
                _itemStyle = RenderHelpers.GetRenderMode();
                _style = PresetStore.LoadPreset((int)EffectType);
                _imageSize = PresetStore.GetInt(_style, StringTable.LookupString1027(), 140);
                _configuredRowCount = PresetStore.GetInt(_style, StringTable.LookupString1016(), 0);
                _visibleCount = Math.Max(1, PresetStore.GetInt(_style, StringTable.LookupString1018(), 5));

                double uiFontScale = FontSettings.GetZoomRatio();

                // Recompute item height and measure from the new font scale
                double itemH = _itemStyle == Mode.On ? 200 * uiFontScale + 34 : FontSettings.ScaleFontSize(15) * 1.35 + 12;
                _itemHeight = Math.Max(80d, itemH);
                _maxImageWidth = _itemHeight - 26;
                CalcMaxNameWidth();

                // Font and size changes invalidate the pooled elements, so the next Render
                // rebuilds them.
                _forceRedraw = true;

                if (_canvas != null)
                {
                    double nameWidth = _itemStyle == Mode.On
                        ? Math.Max(_imageSize, 200d * uiFontScale)
                        : Math.Max(Math.Max(60, _imageSize), _maxNameWidth + 24d);
                    double totalItemWidth = nameWidth / 0.85 + 14;

                    _canvas.Width = (totalItemWidth * _columnCount) - 14 + 48;
                    _canvas.Height = _visibleCount * _itemHeight + 56;
                }

                if (_running)
                {
                    Render();
                }
                else if (_pendingSettleTargets.Count > 0)
                {
                    // After the spin ends, the static winner cards are rebuilt at the new size.
                    BuildFinal();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks the pool in the same order EnsureReels filled it (column by column, k from -half
        /// to +half), so itemIndex lines up with each slot.
        /// </summary>
        private void Render()
        {
            EnsureReels();

            double cy = _canvas.ActualHeight / 2.0;
            // Each column shows items from -_visibleCount to +_visibleCount around the centre.
            int half = _visibleCount;
            double itemCompWidth = _itemStyle == Mode.On
                ? Math.Max(ItemWidth, Math.Min(_maxImageWidth, 200 * FontSettings.GetZoomRatio()))
                : Math.Max(ItemWidth, _maxNameWidth + 24);

            double columnSpacing = itemCompWidth + 14;
            double totalWidth = columnSpacing * _columnCount - 14;
            // Centres the block of columns horizontally, never starting left of 0.
            double offsetX = Math.Max(0, (_canvas.ActualWidth - totalWidth) / 2);

            int count = _persons.Count;

            int itemIndex = 0;
            for (int j = 0; j < _columnCount; j++)
            {
                // Floor, not truncation, though offsets are never negative here.
                int baseIdx = (int)Math.Floor(_offsets[j]);
                double frac = _offsets[j] - baseIdx;
                double cx = offsetX + j * columnSpacing + itemCompWidth / 2.0;

                for (int k = -half; k <= half; k++)
                {
                    var item = _reelItems[itemIndex++];
                    // Wraps into 0..count-1 for negative sums: with 10 people, baseIdx 0 and k -2
                    // give 8.
                    int itemI = (((baseIdx + k) % count) + count) % count;
                    // As frac rises from 0 to 1, every item moves up one item height, which is
                    // what makes the reel scroll.
                    double y = cy + (k - frac) * _itemHeight;

                    // Items more than one item height outside the canvas are collapsed instead of
                    // drawn.
                    if (y < -_itemHeight || y > _canvas.ActualHeight + _itemHeight)
                    {
                        if (item.root.Visibility != Visibility.Collapsed) item.root.Visibility = Visibility.Collapsed;
                        continue;
                    }

                    if (item.root.Visibility != Visibility.Visible) item.root.Visibility = Visibility.Visible;
                    // Example with itemHeight 80 and frac 0.3: k = 0 is at cy - 24 and counts as
                    // centre, while k = 1 at cy + 56 does not.
                    bool isCenter = Math.Abs(y - cy) < _itemHeight / 2;
                    item.Update(_persons[itemI], isCenter, _settling, cx - itemCompWidth / 2.0, y, itemCompWidth);
                }
            }
        }

        /// <summary>
        /// Builds the column backgrounds, the centre band and the item pool once, then reuses them
        /// until _forceRedraw is set again.
        /// </summary>
        private void EnsureReels()
        {
            if (!_forceRedraw && _reelItems.Count > 0) return;

            // Children are added in this order (backgrounds, band, items) so the items draw on
            // top.
            _canvas.Children.Clear();
            _reelItems.Clear();
            _reelBorders.Clear();
            _centerLine = null;

            double cy = _canvas.ActualHeight / 2.0;
            int half = _visibleCount;

            double itemCompWidth = _itemStyle == Mode.On
                ? Math.Max(ItemWidth, Math.Min(_maxImageWidth, 200 * FontSettings.GetZoomRatio()))
                : Math.Max(ItemWidth, _maxNameWidth + 24);

            double columnSpacing = itemCompWidth + 14;
            double totalWidth = columnSpacing * _columnCount - 14;
            double offsetX = Math.Max(0, (_canvas.ActualWidth - totalWidth) / 2);

            for (int k = 0; k < _columnCount; k++)
            {
                double cx = offsetX + k * columnSpacing;
                // Here cx is the column's left edge, and the background is 8 px wider than the
                // item.
                var border = new Border
                {
                    Width = itemCompWidth + 8,
                    Height = _canvas.ActualHeight,
                    Background = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(50, 0, 180, 255)),
                    BorderThickness = new Thickness(0, 0, 1, 0),
                    CornerRadius = new CornerRadius(5)
                };
                Canvas.SetLeft(border, cx + 1);
                Canvas.SetTop(border, 0);
                _canvas.Children.Add(border);
                _reelBorders.Add(border);
            }

            // Marks the centre band, one item tall, that Render treats as the winning row.
            var centerLine = new Border
            {
                Width = _canvas.ActualWidth,
                Height = _itemHeight,
                Background = new SolidColorBrush(Color.FromArgb(30, 0, 200, 255)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(180, 0, 220, 255)),
                BorderThickness = new Thickness(0, 2, 0, 2)
            };
            Canvas.SetLeft(centerLine, 0);
            Canvas.SetTop(centerLine, cy - _itemHeight / 2);
            _canvas.Children.Add(centerLine);
            _centerLine = centerLine;

            for (int j = 0; j < _columnCount; j++)
            {
                double cx = offsetX + j * columnSpacing + itemCompWidth / 2.0;
                for (int k = -half; k <= half; k++)
                {
                    // Initial contents are placeholders; the first Render's Update overwrites
                    // name, image and position.
                    var reel = CreateReelItem(_persons.Count > 0 ? _persons[Math.Abs(k) % _persons.Count] : null, itemCompWidth);
                    if (reel == null) continue;
                    Canvas.SetLeft(reel.root, cx - itemCompWidth / 2.0);
                    Canvas.SetTop(reel.root, cy + k * _itemHeight - reel.itemHeight / 2.0);
                    _canvas.Children.Add(reel.root);
                    _reelItems.Add(reel);
                }
            }

            // Cleared only after the pool is complete, so a failure part way leaves the rebuild
            // pending.
            _forceRedraw = false;
        }

        /// <summary>
        /// Builds one pooled reel element in the non-centre style and keeps references to its parts
        /// so Update and ApplyStyle can restyle it in place.
        /// </summary>
        private CarouselItem CreateReelItem(LotteryItem person, double compWidth)
        {
            if (person == null) return null;
            var reel = new CarouselItem();

            if (_itemStyle == Mode.On)
            {
                var photoPanel = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Width = compWidth,
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                // Image side is 200 * zoom, at least 24 and at most _maxImageWidth.
                double imgSize = 200 * FontSettings.GetZoomRatio();
                imgSize = Math.Max(24d, Math.Min(imgSize, _maxImageWidth));

                var bmp = RenderHelpers.LoadImage(person.ImagePath);
                var image = new Image
                {
                    Width = imgSize,
                    Height = imgSize,
                    Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Clip = RenderHelpers.CreateShape(imgSize, imgSize)
                };
                if (bmp != null) image.Source = bmp;

                var imageContainer = new Grid { Width = imgSize, Height = imgSize };
                imageContainer.Children.Add(image);
                // The border overlays the clipped image in the same Grid cell; a radius of half
                // the side makes it a circle.
                var imageBorder = new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb(180, 255, 215, 130)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(RenderHelpers.UseRoundPhotos() ? imgSize / 2 : imgSize * 0.14),
                    IsHitTestVisible = false
                };
                imageContainer.Children.Add(imageBorder);

                var nameTb = FontSettings.CreateTextBlock(person.Name, 15, Brushes.White, compWidth * 0.95,
                    FontWeights.Normal, TextAlignment.Center, 1, true);
                nameTb.HorizontalAlignment = HorizontalAlignment.Center;
                nameTb.Margin = new Thickness(0, 3, 0, 0);
                nameTb.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 3, ShadowDepth = 2, Opacity = 0.35 };

                photoPanel.Children.Add(imageContainer);
                photoPanel.Children.Add(nameTb);

                reel.root = photoPanel;
                reel.image = image;
                reel.imageGrid = imageContainer;
                reel.imageBorder = imageBorder;
                reel.label = nameTb;
            }
            else
            {
                var nameTb = FontSettings.CreateTextBlock(person.Name, 15, Brushes.White, compWidth - 12,
                    FontWeights.Normal, TextAlignment.Center, 1, true);
                nameTb.HorizontalAlignment = HorizontalAlignment.Center;
                nameTb.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 3, ShadowDepth = 2, Opacity = 0.35 };
                reel.root = nameTb;
                reel.label = nameTb;
            }

            reel.currentName = person.Name;
            // Set to false, not null, so the first Update restyles only when the item starts in
            // the centre, since it was built in the non-centre style.
            reel.lastSelected = false;
            reel.maxImageWidth = _maxImageWidth;
            // The height is measured at the column width and kept at least 1; Update centres the
            // element vertically using it.
            reel.root.Measure(new Size(compWidth, double.PositiveInfinity));
            reel.itemHeight = Math.Max(1.0, reel.root.DesiredSize.Height);
            reel.hasExpandedHeight = false;
            return reel;
        }

        /// <summary>
        /// Builds a standalone element in either the centre or non-centre style; BuildFinal uses it
        /// with isCenter true for the winner cards.
        /// </summary>
        private UIElement CreateReelUIElement(LotteryItem person, bool isCenter, double compWidth)
        {
            double nameFontSize = isCenter ? 22 : 15;

            if (_itemStyle == Mode.On)
            {
                var photoPanel = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Width = compWidth,
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                // Centre images use 220 * zoom, still capped by _maxImageWidth.
                double imgSize = (isCenter ? 220d : 200d) * FontSettings.GetZoomRatio();
                imgSize = Math.Max(24d, Math.Min(imgSize, _maxImageWidth));
                var bmp = RenderHelpers.LoadImage(person.ImagePath);
                var image = new Image
                {
                    Width = imgSize,
                    Height = imgSize,
                    Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Clip = RenderHelpers.CreateShape(imgSize, imgSize)
                };
                if (bmp != null) image.Source = bmp;

                var imageContainer = new Grid { Width = imgSize, Height = imgSize };
                imageContainer.Children.Add(image);
                imageContainer.Children.Add(new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb((byte)(isCenter ? 255 : 180), 255, 215, 130)),
                    BorderThickness = new Thickness(isCenter ? 3 : 1),
                    CornerRadius = new CornerRadius(RenderHelpers.UseRoundPhotos() ? imgSize / 2 : imgSize * 0.14),
                    IsHitTestVisible = false
                });

                var fg = isCenter ? Brushes.Gold : Brushes.White;
                // Bold appears only when _settling is set at the time of the call.
                var weight = isCenter && _settling ? FontWeights.Bold : FontWeights.Normal;
                var nameTb = FontSettings.CreateTextBlock(person.Name, nameFontSize, fg, compWidth * 0.95,
                    weight, TextAlignment.Center, 1, true);
                nameTb.HorizontalAlignment = HorizontalAlignment.Center;
                nameTb.Margin = new Thickness(0, 3, 0, 0);
                nameTb.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = isCenter ? 5 : 3, ShadowDepth = 2, Opacity = isCenter ? 0.6 : 0.35 };

                photoPanel.Children.Add(imageContainer);
                photoPanel.Children.Add(nameTb);
                return photoPanel;
            }
            else
            {
                var fg = isCenter ? Brushes.Gold : Brushes.White;
                var weight = isCenter && _settling ? FontWeights.Bold : FontWeights.Normal;
                var nameTb = FontSettings.CreateTextBlock(person.Name, nameFontSize, fg, compWidth - 12,
                    weight, TextAlignment.Center, 1, true);
                nameTb.HorizontalAlignment = HorizontalAlignment.Center;
                nameTb.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = isCenter ? 5 : 3, ShadowDepth = 2, Opacity = isCenter ? 0.6 : 0.35 };
                return nameTb;
            }
        }

        /// <summary>
        /// Clears the reels and lays out one centre-styled card per winner, vertically centred on
        /// the canvas.
        /// </summary>
        private void BuildFinal()
        {
            _canvas.Children.Clear();
            // The pool's elements are no longer on the canvas, so any later Render must rebuild
            // it.
            _forceRedraw = true;
            double cy = _canvas.ActualHeight / 2.0;
            // A preset flag picks between the plain layout with the centre band and an enlarged,
            // animated card layout.
            bool backgroundStyle = PresetStore.GetBool(_style, StringTable.LookupString1011(), false);

            double itemCompWidth, columnSpacing;
            if (!backgroundStyle)
            {
                itemCompWidth = _itemStyle == Mode.On
                    ? Math.Max(ItemWidth, Math.Min(_maxImageWidth, 200 * FontSettings.GetZoomRatio()))
                    : Math.Max(ItemWidth, _maxNameWidth + 24);
                columnSpacing = itemCompWidth + 14;
                var centerLine = new Border
                {
                    Width = _canvas.ActualWidth,
                    Height = _itemHeight,
                    Background = new SolidColorBrush(Color.FromArgb(30, 0, 200, 255)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(180, 0, 220, 255)),
                    BorderThickness = new Thickness(0, 2, 0, 2)
                };
                Canvas.SetLeft(centerLine, 0);
                Canvas.SetTop(centerLine, cy - _itemHeight / 2);
                _canvas.Children.Add(centerLine);
            }
            else
            {
                // Example in photo mode at zoom 1 with ItemWidth 140 and _imageSize 140: min(161,
                // 168) = 161, raised to 220 by the zoom term.
                itemCompWidth = _itemStyle == Mode.On
                    ? Math.Max(Math.Min(ItemWidth * 1.15, Math.Max(80, _imageSize * 1.2)), 220 * FontSettings.GetZoomRatio())
                    : Math.Max(Math.Max(80, _imageSize * 1.2), _maxNameWidth + 24);
                // Continuing the example, the spacing is 220 * 1.35 + 22 = 319, which leaves room
                // for the 1.3x scale animation.
                columnSpacing = itemCompWidth * 1.35 + 22;
            }

            // The trailing gap is removed: 3 cards at spacing 319 give 957 - 22 = 935.
            double totalW = columnSpacing * _pendingSettleTargets.Count - (backgroundStyle ? 22 : 14);
            double extraW = totalW + 20;
            // Only grows the canvas, by 20 px beyond the cards.
            if (_canvas.ActualWidth < extraW) _canvas.Width = extraW;

            // Uses extraW too, because a new Width does not show in ActualWidth until the next
            // layout pass.
            double offsetX = Math.Max(0, (Math.Max(_canvas.ActualWidth, extraW) - totalW) / 2);

            for (int i = 0; i < _pendingSettleTargets.Count; i++)
            {
                double cx = offsetX + i * columnSpacing + itemCompWidth / 2.0;
                var elem = CreateReelUIElement(_persons[_pendingSettleTargets[i]], true, itemCompWidth);

                // Scales from 1.0 to 1.3 around the card's centre over 400 ms, easing out.
                if (backgroundStyle)
                {
                    var scale = new ScaleTransform(1.0, 1.0);
                    elem.RenderTransform = scale;
                    elem.RenderTransformOrigin = new Point(0.5, 0.5);
                    var anim = new DoubleAnimation { From = 1.0, To = 1.3, Duration = TimeSpan.FromMilliseconds(400), EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } };
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, anim);
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, anim);
                }

                // Measured at the column width to get the height used for vertical centring.
                elem.Measure(new Size(itemCompWidth, double.PositiveInfinity));
                double h = elem.DesiredSize.Height;
                Canvas.SetLeft(elem, cx - itemCompWidth / 2.0);
                Canvas.SetTop(elem, cy - h / 2);
                _canvas.Children.Add(elem);
            }
        }

        /// <summary>
        /// Pooled reel element: the root placed on the canvas plus the parts restyled in place,
        /// with cached name, state and heights to avoid rework on each frame.
        /// </summary>
        private class CarouselItem
        {
            public FrameworkElement root;
            public Image image;
            public Grid imageGrid;
            public Border imageBorder;
            public TextBlock label;
            public string currentName;
            /// <summary>
            /// Nullable so it can hold a "never styled" state, though CreateReelItem starts it at
            /// false.
            /// </summary>
            public bool? lastSelected;
            /// <summary>
            /// Non-centre height, used for vertical centring.
            /// </summary>
            public double itemHeight;
            /// <summary>
            /// Centre-state height, used only once hasExpandedHeight is set.
            /// </summary>
            public double expandedHeight;
            public bool hasExpandedHeight;
            public double maxImageWidth;

            /// <summary>
            /// Called every frame by Render: swaps in the person for this slot, restyles only on a
            /// change of centre state, and places the root so its middle sits at centerY.
            /// </summary>
            public void Update(LotteryItem person, bool isCenter, bool settling, double left, double centerY, double width)
            {
                if (label != null)
                {
                    // The text is set only when the name changes, which avoids layout work on most
                    // frames.
                    if (currentName != person.Name)
                    {
                        label.Text = person.Name;
                        currentName = person.Name;
                    }
                    double fontSize = FontSettings.ScaleFontSize(isCenter ? 22 : 15);
                    // Re-measures only when the scaled size actually changes, storing the result
                    // as the centre or normal height.
                    if (Math.Abs(label.FontSize - fontSize) > 0.01)
                    {
                        label.FontSize = fontSize;
                        label.Measure(new Size(width, double.PositiveInfinity));
                        if (isCenter)
                        {
                            expandedHeight = label.DesiredSize.Height;
                            hasExpandedHeight = true;
                        }
                        else
                        {
                            itemHeight = label.DesiredSize.Height;
                        }
                    }
                }

                if (image != null)
                {
                    var bmp = RenderHelpers.LoadImage(person.ImagePath);
                    // The assignment is skipped when the same object comes back from LoadImage.
                    if (image.Source != bmp) image.Source = bmp;
                }

                // Restyling is skipped unless the item entered or left the centre.
                if (lastSelected != isCenter)
                {
                    ApplyStyle(isCenter, settling, width);
                    lastSelected = isCenter;
                }

                Canvas.SetLeft(root, left);
                // Uses the centre height only once it has been measured; otherwise the normal
                // height.
                double height = isCenter && hasExpandedHeight ? expandedHeight : itemHeight;
                Canvas.SetTop(root, centerY - height / 2.0);
            }

            /// <summary>
            /// Switches fonts, colours, shadow and, in photo mode, image size and border between
            /// the centre and non-centre looks, then re-measures the height that state uses.
            /// </summary>
            public void ApplyStyle(bool isCenter, bool settling, double width)
            {
                // Bold only for the centre item while settling.
                bool bold = isCenter && settling;
                if (label != null)
                {
                    label.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
                    label.Foreground = isCenter ? Brushes.Gold : Brushes.White;
                    label.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = isCenter ? 5 : 3, ShadowDepth = 2, Opacity = isCenter ? 0.6 : 0.35 };
                    if (isCenter)
                    {
                        label.Measure(new Size(width, double.PositiveInfinity));
                        expandedHeight = label.DesiredSize.Height;
                        hasExpandedHeight = true;
                    }
                }

                if (image != null && imageBorder != null)
                {
                    // At zoom 1 in photo mode the centre image asks for 220 but is capped at
                    // maxImageWidth (208), and other items use 200.
                    double imgSize = (isCenter ? 220d : 200d) * FontSettings.GetZoomRatio();
                    imgSize = Math.Max(24d, Math.Min(imgSize, maxImageWidth));
                    image.Width = imgSize;
                    image.Height = imgSize;
                    image.Clip = RenderHelpers.CreateShape(imgSize, imgSize);
                    if (imageGrid != null)
                    {
                        imageGrid.Width = imgSize;
                        imageGrid.Height = imgSize;
                    }
                    imageBorder.BorderBrush = new SolidColorBrush(Color.FromArgb((byte)(isCenter ? 255 : 180), 255, 215, 130));
                    imageBorder.BorderThickness = new Thickness(isCenter ? 3 : 1);
                    imageBorder.CornerRadius = new CornerRadius(RenderHelpers.UseRoundPhotos() ? imgSize / 2 : imgSize * 0.14);
                    // In photo mode the whole card is measured, overwriting the label-only height
                    // measured above.
                    if (isCenter)
                    {
                        root.Measure(new Size(width, double.PositiveInfinity));
                        expandedHeight = root.DesiredSize.Height;
                        hasExpandedHeight = true;
                    }
                    else
                    {
                        // The whole item, picture and name, as leaving the centre shrinks both.
                        root.Measure(new Size(width, double.PositiveInfinity));
                        itemHeight = root.DesiredSize.Height;
                    }
                }
            }
        }
    }
}
