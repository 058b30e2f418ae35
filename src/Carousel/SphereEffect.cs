/*
 * Animates lottery items as a rotating cube-shaped grid of colored tiles, then slows down and
 * reveals the winners as cards. Initialize reads the preset and creates a 30 ms timer, so it must
 * run before StartBatch. StartBatch picks the active items and starts the timer. On each tick,
 * Advance turns the grid and UpdateSphere projects density³ points, sorts them by depth and moves
 * the matching tiles. EnqueueWinners only sets a stopping flag: Advance damps the velocity until
 * it drops below a threshold, then ShowWinners replaces the tiles with a grid of winner cards.
 * Settings changes reload the preset live until Stop unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using App.Text;
using TelsaTo.WPF.Controls;

namespace Carousel
{
    /// <summary>
    /// 球体（3D 旋转滚动 + 降速定格）。
    /// </summary>
    public class SphereEffect : ILotteryEffect
    {
        /// <summary>
        /// The pulse swings the grid radius by up to 8% either way.
        /// </summary>
        private const double PulseAmplitude = 0.08;
        /// <summary>
        /// Starting angles in radians; both keep accumulating across batches because nothing resets
        /// them.
        /// </summary>
        private const double InitialRotationX = 0.25;
        private const double InitialRotationY = 0.35;
        /// <summary>
        /// Side of a winner card before the fit or winner scale is applied.
        /// </summary>
        private const double CardSize = 220.0;
        private const double CardGap = 14.0;

        private Canvas _canvas;
        private Mode _renderMode;
        private DispatcherTimer _timer;
        private bool _isSpinning;
        private bool _isStopping;
        private double _pulsePhase;

        /// <summary>
        /// Fraction of the canvas half-side used as the grid radius, clamped to 0.5..1.15 when the
        /// preset is read.
        /// </summary>
        private double _radiusRatio = 0.95;
        private List<LotteryItem> _poolItems = new List<LotteryItem>();
        private List<LotteryItem> _activeItems = new List<LotteryItem>();
        private double _rotationX = InitialRotationX;
        private double _rotationY = InitialRotationY;
        /// <summary>
        /// Radians added per tick; StartBatch resets both velocities to these base values times
        /// _speedFactor.
        /// </summary>
        private double _velocityX = 0.03;
        private double _velocityY = 0.05;
        /// <summary>
        /// Pool instances resolved by Id, with no Id appearing twice.
        /// </summary>
        private readonly List<LotteryItem> _winners = new List<LotteryItem>();
        private readonly Random _random = new Random();
        private Dictionary<string, string> _preset = new Dictionary<string, string>();
        private double _speedFactor = 1.0;
        /// <summary>
        /// Grid points per axis, clamped to 2..5, so a grid holds 8 to 125 tiles.
        /// </summary>
        private int _density = 3;
        /// <summary>
        /// Applied only when there is a single winner; otherwise cards use the fit scale.
        /// </summary>
        private double _winnerScale = 2.8;
        private int _revealDurationMs = 2200;
        private bool _pulseEnabled = true;
        private int _slowdownMs = 1500;
        /// <summary>
        /// Tiles are stored in the same i, j, k order in which UpdateSphere generates points, so a
        /// point's Index selects its tile.
        /// </summary>
        private readonly List<TileView> _tiles = new List<TileView>();
        /// <summary>
        /// Set whenever the item set or density may have changed; forces EnsureTiles to rebuild
        /// every tile.
        /// </summary>
        private bool _tilesDirty = true;

        public string EffectName => StringTable.LookupString1106();

        public Category EffectType => Category.Slot3;

        /// <summary>
        /// Zero or less puts all winners in one row.
        /// </summary>
        public int LayoutColumns { get; set; }

        public void Initialize(Canvas canvas, List<LotteryItem> poolItems, int lotteryCount)
        {
            _canvas = canvas;
            // A null pool becomes empty, so StartBatch and Advance return at once.
            _poolItems = poolItems ?? new List<LotteryItem>();
            _renderMode = RenderHelpers.GetRenderMode();
            _preset = PresetStore.LoadPreset((int)EffectType);
            _speedFactor = PresetStore.GetDouble(_preset, StringTable.LookupString1030(), 1.0);
            // The radius accepts a fraction or a percent: values up to 1.15 are used as they are,
            // and larger ones are divided by 100. For example 95 gives 0.95, 0.8 stays 0.8, 300
            // gives 3.0 which clamps to 1.15, and 20 gives 0.2 which clamps to 0.5.
            _radiusRatio = Math.Max(0.5, Math.Min(1.15,
                PresetStore.GetDouble(_preset, StringTable.LookupString1044(), 95.0) <= 1.15
                    ? PresetStore.GetDouble(_preset, StringTable.LookupString1044(), 95.0)
                    : PresetStore.GetDouble(_preset, StringTable.LookupString1044(), 95.0) / 100.0));
            _density = Math.Max(2, Math.Min(5, PresetStore.GetInt(_preset, StringTable.LookupString1047(), 3)));
            _winnerScale = PresetStore.GetDouble(_preset, StringTable.LookupString1040(), 2.8);
            _revealDurationMs = PresetStore.GetInt(_preset, StringTable.LookupString1035(), 2200);
            _pulseEnabled = PresetStore.GetBool(_preset, StringTable.LookupString1038(), true);
            _slowdownMs = PresetStore.GetInt(_preset, StringTable.LookupString1024(), 1500);
            _pulsePhase = 0.0;

            // The previous timer is stopped before it is replaced, so only the new one drives
            // Advance.
            _timer?.Stop();
            // The 30 ms interval also appears in the damping formula in Advance, which assumes
            // ticks of that length.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(30) };
            _timer.Tick += OnTick;

            // Removing the handler before adding it means calling Initialize again never
            // subscribes twice. Stop removes it again.
            FontSettings.Changed -= OnSettingsChanged;
            FontSettings.Changed += OnSettingsChanged;

            FitCanvas();
        }

        private void OnSettingsChanged()
        {
            try
            {
                _renderMode = RenderHelpers.GetRenderMode();
                _preset = PresetStore.LoadPreset((int)EffectType);
                _speedFactor = PresetStore.GetDouble(_preset, StringTable.LookupString1030(), 1.0);
                _radiusRatio = Math.Max(0.5, Math.Min(1.15,
                    PresetStore.GetDouble(_preset, StringTable.LookupString1044(), 95.0) <= 1.15
                        ? PresetStore.GetDouble(_preset, StringTable.LookupString1044(), 95.0)
                        : PresetStore.GetDouble(_preset, StringTable.LookupString1044(), 95.0) / 100.0));
                _density = Math.Max(2, Math.Min(5, PresetStore.GetInt(_preset, StringTable.LookupString1047(), 3)));
                _winnerScale = PresetStore.GetDouble(_preset, StringTable.LookupString1040(), 2.8);
                _revealDurationMs = PresetStore.GetInt(_preset, StringTable.LookupString1035(), 2200);
                _pulseEnabled = PresetStore.GetBool(_preset, StringTable.LookupString1038(), true);
                _slowdownMs = PresetStore.GetInt(_preset, StringTable.LookupString1024(), 1500);

                // Preset values are refreshed even before a canvas exists, but nothing is drawn
                // without one.
                if (_canvas == null) return;

                if (_isSpinning)
                {
                    // Resetting the velocities also restores full speed during a slowdown, so the
                    // deceleration starts over.
                    _velocityX = 0.03 * _speedFactor;
                    _velocityY = 0.05 * _speedFactor;
                    // Density may have changed, so the tiles are rebuilt at the new count and
                    // size.
                    _tilesDirty = true;
                    UpdateSphere();
                }
                else if (_winners.Count > 0)
                {
                    // Redraws the finished result without replaying the entrance animation.
                    ShowWinners(false);
                }
            }
            catch { }
        }

        public void LayoutCards()
        {
            FitCanvas();
        }

        // 画布按父容器（或窗口）短边取正方形，未保存位置时居中。
        private void FitCanvas()
        {
            if (_canvas == null) return;

            var parent = _canvas.Parent as FrameworkElement;
            double hostWidth = 0.0;
            double hostHeight = 0.0;
            // The parent is used only once it has been laid out; otherwise the window size is
            // used. If neither has a size yet, nothing changes.
            if (parent != null && parent.ActualWidth > 0 && parent.ActualHeight > 0)
            {
                hostWidth = parent.ActualWidth;
                hostHeight = parent.ActualHeight;
            }
            else
            {
                Window window = Window.GetWindow(_canvas);
                if (window != null && window.ActualWidth > 0 && window.ActualHeight > 0)
                {
                    hostWidth = window.ActualWidth;
                    hostHeight = window.ActualHeight;
                }
            }

            if (hostWidth <= 0 || hostHeight <= 0) return;

            // The side is 95% of the host's shorter side, clamped to 200..2000. A 1600×900 host
            // gives 855.
            double side = Math.Max(200.0, Math.Min(2000.0, Math.Min(hostWidth, hostHeight) * 0.95));
            // Width is NaN while unset. The half-unit tolerance means repeated calls at the same
            // host size do not rewrite these properties.
            if (double.IsNaN(_canvas.Width) || Math.Abs(_canvas.Width - side) > 0.5)
                _canvas.Width = side;
            if (double.IsNaN(_canvas.Height) || Math.Abs(_canvas.Height - side) > 0.5)
                _canvas.Height = side;

            var draggable = _canvas as DraggableCanvas;
            if (draggable != null && !string.IsNullOrEmpty(draggable.ScopeKey))
            {
                SettingsDatabase settings = SettingsDatabase.Instance;
                string savedLeft = settings.GetSetting(StringTable.Text673() + draggable.ScopeKey + StringTable.Text674(), StringTable.StringAt4());
                string savedTop = settings.GetSetting(StringTable.Text673() + draggable.ScopeKey + StringTable.Text675(), StringTable.StringAt4());
                // Centering applies only to a DraggableCanvas with a scope key and no complete
                // saved position. With the 1600×900 example it places the canvas at left 372.5 and
                // top 22.5. Other canvases keep their position.
                if (string.IsNullOrEmpty(savedLeft) || string.IsNullOrEmpty(savedTop))
                {
                    Canvas.SetLeft(_canvas, (hostWidth - side) / 2);
                    Canvas.SetTop(_canvas, (hostHeight - side) / 2);
                }
            }
        }

        public void StartBatch()
        {
            if (_poolItems.Count == 0) return;

            _isSpinning = true;
            _isStopping = false;

            // When the pool exceeds density³, a random subset is taken by ordering on random keys.
            // A smaller pool is repeated round-robin by EnsureTiles.
            var capacity = _density * _density * _density;
            _activeItems = _poolItems.Count > capacity
                ? _poolItems.OrderBy(item => _random.Next()).Take(capacity).ToList()
                : new List<LotteryItem>(_poolItems);
            // Clearing _isStopping and resetting the velocities lets a new batch begin after an
            // earlier one stopped.
            _tilesDirty = true;
            _velocityX = 0.03 * _speedFactor;
            _velocityY = 0.05 * _speedFactor;
            // _timer exists only after Initialize.
            _timer.Start();
        }

        public void EnqueueWinners(List<LotteryItem> winners)
        {
            _winners.Clear();
            if (winners != null)
            {
                foreach (var winner in winners)
                {
                    // Each winner is replaced by the pool instance with the same Id when one
                    // exists, so tiles and cards draw from the same objects. A duplicate Id is
                    // added once.
                    int index = _poolItems.FindIndex(item => item.Id == winner.Id);
                    LotteryItem selected = index >= 0 ? _poolItems[index] : winner;
                    if (selected != null && !_winners.Exists(item => item.Id == selected.Id))
                        _winners.Add(selected);
                }
            }
            // The reveal happens in Advance, so it needs a spin started by StartBatch. A null list
            // still stops the spin, and ShowWinners then leaves the canvas empty.
            _isStopping = true;
        }

        public void Stop()
        {
            // Unsubscribing first means a settings change cannot redraw the canvas after it has
            // been cleared.
            FontSettings.Changed -= OnSettingsChanged;
            _timer?.Stop();
            _canvas?.Children.Clear();
            _tiles.Clear();
            // The next UpdateSphere rebuilds every tile. _winners and _isSpinning keep their
            // values.
            _tilesDirty = true;
        }

        private void OnTick(object sender, EventArgs e)
        {
            Advance();
        }

        private void Advance()
        {
            if (!_isSpinning || _poolItems.Count == 0) return;

            if (_isStopping)
            {
                // 降速至停，停稳后展示中奖卡片
                double damping = Math.Pow(0.02, 30.0 / Math.Max(100, _slowdownMs));
                _velocityX *= damping;
                _velocityY *= damping;
                if (Math.Abs(_velocityX) < 0.0008 && Math.Abs(_velocityY) < 0.0008)
                {
                    // Clearing the spinning flag before the reveal sends later settings changes to
                    // the winners branch of OnSettingsChanged.
                    _isSpinning = false;
                    _timer.Stop();
                    ShowWinners(true);
                    return;
                }
            }

            _rotationX += _velocityX;
            _rotationY += _velocityY;
            if (_pulseEnabled)
                _pulsePhase += 0.03;

            UpdateSphere();
        }

        private void UpdateSphere()
        {
            double centerX = _canvas.ActualWidth / 2;
            double centerY = _canvas.ActualHeight / 2;
            double pulse = _pulseEnabled ? 1.0 + PulseAmplitude * Math.Sin(_pulsePhase * Math.PI / 2) : 1.0;
            // A 855-unit canvas at ratio 0.95 with no pulse gives a radius of about 406.
            double radius = Math.Min(centerX, centerY) * _radiusRatio * pulse;
            int density = _density;
            // The grid is a cube centered on the canvas. At density 3 with radius 300, step is 100
            // and each axis runs -100, 0, 100.
            double step = radius / density;
            double offset = (density - 1) * step / 2;

            // Tiles are built at the current step. Later frames only rescale them, so pulse and
            // resize do not trigger a rebuild.
            EnsureTiles(density * density * density, step);

            var points = new List<(double X, double Y, double Depth, int Index)>();
            for (int i = 0; i < density; i++)
            {
                for (int j = 0; j < density; j++)
                {
                    for (int k = 0; k < density; k++)
                    {
                        double x = i * step - offset;
                        double y = j * step - offset;
                        double z = k * step - offset;

                        // Rotation about Y, then about X. Projection is orthographic: x and y are
                        // used directly, and depth affects only scale, opacity and stacking.
                        double tx = x * Math.Cos(_rotationY) + z * Math.Sin(_rotationY);
                        double tz = -x * Math.Sin(_rotationY) + z * Math.Cos(_rotationY);
                        double ty = y * Math.Cos(_rotationX) - tz * Math.Sin(_rotationX);
                        // The rotated z is mapped to a depth where -offset gives 0 and +offset
                        // gives 1. Rotated corner points can reach roughly -0.37 to 1.37.
                        double depth = (y * Math.Sin(_rotationX) + tz * Math.Cos(_rotationX) + offset) / (2 * offset);

                        // Index records the generation order, which matches _tiles, so each point
                        // can still find its tile after sorting.
                        points.Add((centerX + tx, centerY + ty, depth, points.Count));
                    }
                }
            }

            // 由远及近排序，近处的块在上层
            points.Sort((a, b) => a.Depth.CompareTo(b.Depth));

            for (int order = 0; order < points.Count; order++)
            {
                var point = points[order];
                TileView tile = _tiles[point.Index];
                Panel.SetZIndex(tile.Element, order);
                // The drawn size is step·(0.62 + 0.45·depth), whatever size the tile was built at.
                // Depth 0 gives 0.62·step and depth 1 gives 1.07·step. Opacity runs from 0.55 to
                // 1.0 over the same range.
                double scaleFactor = step * (0.62 + point.Depth * 0.45) / tile.size;
                tile.scale.ScaleX = scaleFactor;
                tile.scale.ScaleY = scaleFactor;
                tile.Element.Opacity = 0.55 + point.Depth * 0.45;
                // Positioning uses the unscaled half size. Because RenderTransformOrigin is the
                // center, scaling keeps the tile centered on its point.
                Canvas.SetLeft(tile.Element, point.X - tile.halfSize);
                Canvas.SetTop(tile.Element, point.Y - tile.halfSize);
            }
        }

        private void EnsureTiles(int count, double size)
        {
            // A rebuild clears every canvas child, including any winner cards shown earlier.
            if (!_tilesDirty && _tiles.Count == count) return;

            _canvas.Children.Clear();
            _tiles.Clear();
            for (int i = 0; i < count; i++)
            {
                // Items repeat round-robin: with 27 tiles and 10 items, tile i shows item i % 10.
                LotteryItem item = _activeItems.Count > 0 ? _activeItems[i % _activeItems.Count] : null;
                if (item != null)
                    _tiles.Add(CreateTile(item, size));
            }
            _tilesDirty = false;
        }

        private TileView CreateTile(LotteryItem item, double size)
        {
            // The background uses the item's color at alpha 205 and the border uses it opaque.
            Color color = RenderHelpers.PaletteColor(item.Id);
            var border = new Border
            {
                Width = size,
                Height = size,
                Background = new SolidColorBrush(Color.FromArgb(205, color.R, color.G, color.B)),
                CornerRadius = new CornerRadius(size * 0.15),
                BorderBrush = new SolidColorBrush(Color.FromArgb(255, color.R, color.G, color.B)),
                BorderThickness = new Thickness(1),
                Opacity = 1.0
            };
            border.Child = CreateContent(item, size, false, 1.0);
            border.RenderTransformOrigin = new Point(0.5, 0.5);
            var scale = new ScaleTransform(1, 1);
            border.RenderTransform = scale;
            _canvas.Children.Add(border);

            return new TileView
            {
                Element = border,
                scale = scale,
                size = size,
                halfSize = size / 2
            };
        }

        private UIElement CreateContent(LotteryItem item, double size, bool large = false, double textScale = 1.0)
        {
            BitmapImage image = RenderHelpers.LoadImage(item.ImagePath);
            // Images are drawn only when the render mode is Mode.On and the file loads; otherwise
            // the item's name is shown as text.
            if (_renderMode == Mode.On && image != null)
            {
                if (large)
                {
                    // The image area is 6 units smaller than the card and clipped to a circle or
                    // rounded rectangle, following UseRoundPhotos.
                    double inner = Math.Max(4.0, size - 6.0);
                    var grid = new Grid
                    {
                        Width = inner,
                        Height = inner,
                        Clip = RenderHelpers.CreateShape(inner, inner)
                    };
                    grid.Children.Add(new Image { Source = image, Stretch = Stretch.UniformToFill });
                    // A vertical gradient over the bottom 34% fades from transparent to dark
                    // behind the caption.
                    grid.Children.Add(new Rectangle
                    {
                        Height = inner * 0.34,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Fill = new LinearGradientBrush(Colors.Transparent, Color.FromArgb(175, 0, 0, 0), 90.0)
                    });

                    // The caption font is 15% of the inner size, fitted to 90% of the width.
                    TextBlock caption = CreateFittedText(item.Name, inner * 0.15, Brushes.White, inner * 0.9);
                    caption.HorizontalAlignment = HorizontalAlignment.Center;
                    caption.VerticalAlignment = VerticalAlignment.Bottom;
                    caption.Margin = new Thickness(6, 0, 6, 8);
                    caption.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 4, ShadowDepth = 1.5, Opacity = 0.9 };
                    grid.Children.Add(caption);
                    return grid;
                }

                // On tiles, the image is 82% of the tile size times the FontSettings zoom ratio.
                double imageSize = size * 0.82 * FontSettings.GetZoomRatio();
                return new Image
                {
                    Width = imageSize,
                    Height = imageSize,
                    Source = image,
                    Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Clip = RenderHelpers.CreateShape(imageSize, imageSize)
                };
            }

            // Text takes 28% of the size, with a minimum of 7; a 100-unit tile gets 28.
            double fontSize = Math.Max(7.0, size * 0.28);
            FrameworkElement text;
            if (large)
            {
                text = CreateFittedText(item.Name, fontSize, Brushes.White, size * textScale * 0.9);
            }
            else
            {
                text = FontSettings.CreateTextBlock(item.Name, fontSize, Brushes.White, size * 0.9, FontWeights.Bold, TextAlignment.Center, 1.0, true);
                text.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 2, ShadowDepth = 1, Opacity = 0.5 };
            }
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            return text;
        }

        // 单行文字，超出宽度时按比例缩小字号
        private static TextBlock CreateFittedText(string text, double fontSize, Brush foreground, double maxWidth)
        {
            // The block is first measured with no width limit to get its natural width, then the
            // font shrinks by maxWidth−4 over that width, down to a minimum of 8. For example,
            // with a natural width of 300 and maxWidth 198 the ratio is 194/300, so a 30-unit font
            // becomes about 19.4. MaxWidth is lifted during that measure because it would
            // otherwise cap the result.
            TextBlock block = FontSettings.CreateTextBlock(text, fontSize, foreground, maxWidth, FontWeights.Bold, TextAlignment.Center, 1.0, true);
            block.TextTrimming = TextTrimming.None;
            block.TextWrapping = TextWrapping.NoWrap;
            block.MaxWidth = maxWidth;
            if (maxWidth > 8.0)
            {
                double savedMaxWidth = block.MaxWidth;
                block.MaxWidth = double.PositiveInfinity;
                block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double naturalWidth = block.DesiredSize.Width;
                block.MaxWidth = savedMaxWidth;
                if (naturalWidth > maxWidth)
                {
                    double ratio = (maxWidth - 4.0) / naturalWidth;
                    block.FontSize = Math.Max(8.0, block.FontSize * ratio);
                }
                block.Measure(new Size(maxWidth, double.PositiveInfinity));
            }
            return block;
        }

        // 定格：中奖卡片按网格居中排布，可选放大 + 旋转入场
        private void ShowWinners(bool animate = true)
        {
            // Clearing first means that zero winners leaves an empty canvas.
            _canvas.Children.Clear();
            if (_winners.Count == 0) return;

            int count = _winners.Count;
            var cards = new List<(FrameworkElement Element, double Width, double Height)>();
            for (int index = 0; index < count; index++)
            {
                Color color = RenderHelpers.PaletteColor(_winners[index].Id);
                var card = new Border
                {
                    Width = CardSize,
                    Height = CardSize,
                    Background = new SolidColorBrush(Color.FromArgb(210, color.R, color.G, color.B)),
                    CornerRadius = new CornerRadius(33),
                    BorderBrush = new SolidColorBrush(Colors.Gold),
                    BorderThickness = new Thickness(3),
                    Effect = new DropShadowEffect { Color = Colors.Gold, BlurRadius = 22, ShadowDepth = 0, Opacity = 0.85 }
                };
                // The text is fitted to the plain card width; a single winner's card is then
                // enlarged as a whole by _winnerScale below.
                card.Child = CreateContent(_winners[index], CardSize, true, 1.0);
                // The card's explicit size usually makes the desired size CardSize. The fallbacks
                // below also use CardSize if measuring yields nothing.
                card.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                double width = card.DesiredSize.Width;
                double height = card.DesiredSize.Height;
                if (double.IsNaN(width) || width <= 0) width = CardSize;
                if (double.IsNaN(height) || height <= 0) height = CardSize;
                cards.Add((card, width, height));
            }

            // Rows are rounded up: 7 winners in 3 columns need 3 rows.
            int columns = LayoutColumns > 0 ? Math.Min(LayoutColumns, count) : count;
            int rows = (count + columns - 1) / columns;
            var rowHeights = new double[rows];
            var columnWidths = new double[columns];
            for (int index = 0; index < count; index++)
            {
                int column = index % columns;
                int row = index / columns;
                // Each row takes the height of its tallest card and each column the width of its
                // widest.
                if (cards[index].Height > rowHeights[row]) rowHeights[row] = cards[index].Height;
                if (cards[index].Width > columnWidths[column]) columnWidths[column] = cards[index].Width;
            }

            double totalWidth = columnWidths.Sum() + CardGap * (columns - 1);
            double totalHeight = rowHeights.Sum() + CardGap * (rows - 1);
            double margin = 20.0;
            double availableWidth = Math.Max(50.0, _canvas.ActualWidth - margin * 2);
            double availableHeight = Math.Max(50.0, _canvas.ActualHeight - margin * 2);

            double fit = 1.0;
            // Fit only ever shrinks. Five cards in a row span 5·220 + 4·14 = 1156. On a 855
            // canvas, 815 units are available, so fit is about 0.705.
            if (totalWidth > availableWidth || totalHeight > availableHeight)
                fit = Math.Min(availableWidth / totalWidth, availableHeight / totalHeight);
            if (double.IsNaN(fit) || fit <= 0) fit = 1.0;

            // A single winner is enlarged by _winnerScale around its center, for example 220·2.8 =
            // 616. Its layout still uses fit, so the enlarged card may extend past the canvas.
            double cardScale = count <= 1 ? _winnerScale : fit;
            double originX = (_canvas.ActualWidth - totalWidth * fit) / 2;
            double originY = (_canvas.ActualHeight - totalHeight * fit) / 2;
            // Duration is at least 0.8 s. Stagger is one eighth of the reveal duration, capped at
            // 250 ms: 2200 ms gives 250 and 1200 ms gives 150.
            double durationSeconds = Math.Max(0.8, _revealDurationMs / 1000.0);
            double staggerMs = Math.Min(250.0, _revealDurationMs / 8.0);

            var rowOffsets = new double[rows];
            var columnOffsets = new double[columns];
            double offsetY = 0.0;
            // Offsets accumulate cell sizes plus gaps, already multiplied by fit.
            for (int row = 0; row < rows; row++)
            {
                rowOffsets[row] = offsetY;
                offsetY += (rowHeights[row] + CardGap) * fit;
            }
            double offsetX = 0.0;
            for (int column = 0; column < columns; column++)
            {
                columnOffsets[column] = offsetX;
                offsetX += (columnWidths[column] + CardGap) * fit;
            }

            for (int index = 0; index < count; index++)
            {
                var (element, width, height) = cards[index];
                int column = index % columns;
                int row = index / columns;
                double cellCenterX = originX + columnOffsets[column] + columnWidths[column] * fit / 2;
                double cellCenterY = originY + rowOffsets[row] + rowHeights[row] * fit / 2;

                var scale = new ScaleTransform(cardScale, cardScale);
                var rotate = new RotateTransform(0);
                element.RenderTransform = new TransformGroup { Children = new TransformCollection { scale, rotate } };
                element.RenderTransformOrigin = new Point(0.5, 0.5);
                // The card is placed by its unscaled size centered on its cell. The
                // render-transform scale then shrinks it about that center to fill the cell scaled
                // by fit.
                Canvas.SetLeft(element, cellCenterX - width / 2);
                Canvas.SetTop(element, cellCenterY - height / 2);
                _canvas.Children.Add(element);

                if (animate)
                {
                    TimeSpan delay = TimeSpan.FromMilliseconds(index * staggerMs);
                    // Until its delayed start each card waits in the animation's first state.
                    scale.ScaleX = scale.ScaleY = 0.1 * cardScale;
                    // The card starts -420°, more than one full turn, and ends upright at 0.
                    rotate.Angle = -420.0;
                    var grow = new DoubleAnimation
                    {
                        From = 0.1 * cardScale,
                        To = cardScale,
                        Duration = TimeSpan.FromSeconds(durationSeconds),
                        BeginTime = delay,
                        EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                    };
                    // The same animation drives both axes, so the card grows uniformly.
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);

                    var spin = new DoubleAnimation
                    {
                        From = -420.0,
                        To = 0.0,
                        Duration = TimeSpan.FromSeconds(durationSeconds),
                        BeginTime = delay,
                        EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                    };
                    rotate.BeginAnimation(RotateTransform.AngleProperty, spin);
                }
            }
        }

        /// <summary>
        /// Holds one tile's border, the ScaleTransform installed as its RenderTransform, and the
        /// size it was built at. UpdateSphere divides by that size to turn step into a scale
        /// factor.
        /// </summary>
        private class TileView
        {
            public Border Element;
            public double size;
            public double halfSize;
            public ScaleTransform scale = new ScaleTransform(1, 1);
        }
    }
}
