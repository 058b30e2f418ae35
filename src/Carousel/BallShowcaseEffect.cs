/*
 * Animates a lottery draw on a WPF Canvas: coloured dots and up to 16 participant visuals climb a
 * narrowing spiral, and the draw ends with the winners shown in a centred grid with pop-in and
 * gold-ring animations. Initialize must run first, because it stores the canvas, loads the preset
 * values and creates the 30 ms timer that StartBatch starts. Each tick advances two offsets and
 * repositions every visual. EnqueueWinners sets the winners and requests a stop, after which each
 * tick decays both velocities until the spiral halts and ShowWinners replaces it. The
 * _layoutCacheInvalidated flag is shared by these paths and tells EnsureParticleLayers to rebuild
 * the cached dots and slots on the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using App.Text;
using TelsaTo.WPF.Controls;

namespace Carousel
{
    /// <summary>
    /// 螺旋滚动加动画效果
    /// </summary>
    public class BallShowcaseEffect : ILotteryEffect
    {
        /// <summary>
        /// Margin kept on each side of the canvas when ShowWinners fits the winner grid.
        /// </summary>
        private const double SidePadding = 20.0;
        /// <summary>
        /// Side length in pixels of a spiral slot image before the FontSettings zoom ratio is
        /// applied.
        /// </summary>
        private const double ImageBaseSize = 70.0;
        /// <summary>
        /// Gap between winner grid columns and between rows, scaled along with the grid.
        /// </summary>
        private const double SpacingBetweenItems = 14.0;

        /// <summary>
        /// Column count for the winner grid; 0 or less puts all winners in one row, and a value
        /// above the winner count is capped to that count.
        /// </summary>
        public int LayoutColumns { get; set; } = 0;

        private Canvas _canvas;
        private Mode _renderMode;
        private DispatcherTimer _movingTimer;
        /// <summary>
        /// Angle offset added to every spiral position, advanced by baseVelocity on each tick and
        /// never reset, since only its cosine is used.
        /// </summary>
        private double _baseOffset;
        /// <summary>
        /// Vertical phase offset; only its fractional part matters after the modulo in the update
        /// methods, so it may keep growing across batches.
        /// </summary>
        private double _riseOffset;
        private bool _isRunning;
        /// <summary>
        /// Set by EnqueueWinners; while true, each tick decays both velocities until the spiral
        /// stops.
        /// </summary>
        private bool _stopRequested;
        /// <summary>
        /// Rotates which participants the 16 slots show; it advances once per frame.
        /// </summary>
        private int _curveShift;

        private List<LotteryItem> participants = new List<LotteryItem>();
        /// <summary>
        /// Per-tick speeds that StartBatch resets to these bases times _speed, and that decay
        /// toward zero once a stop is requested.
        /// </summary>
        private double baseVelocity = 0.1;
        private double riseVelocity = 0.012;
        private readonly List<LotteryItem> _winners = new List<LotteryItem>();
        private Dictionary<string, string> _raw = new Dictionary<string, string>();
        private double _speed = 1.0;
        private int _particleCount = 42;
        private double _sizeScale = 1.0;
        /// <summary>
        /// Scale given to the winner when exactly one is shown, used in place of the fit scale.
        /// </summary>
        private double AutoScaleMax = 2.2;
        private int _slowdownDuration = 1500;
        private readonly List<Ellipse> _particleDots = new List<Ellipse>();
        private readonly List<BallVisual> _slotVisuals = new List<BallVisual>();
        /// <summary>
        /// When true, EnsureParticleLayers rebuilds every dot and slot visual on the next frame.
        /// </summary>
        private bool _layoutCacheInvalidated = true;

        public string EffectName => StringTable.LookupString1107();
        public Category EffectType => Category.Slot4;

        /// <summary>
        /// Participants that are null become an empty list, so the later Count checks hold.
        /// StartBatch depends on the timer that is created here.
        /// </summary>
        public void Initialize(Canvas canvas, List<LotteryItem> participants, int winnerCount)
        {
            _canvas = canvas;
            this.participants = participants ?? new List<LotteryItem>();
            _renderMode = RenderHelpers.GetRenderMode();
            
            InitializeAll();
            
            // Stops any timer left over from an earlier call before it is replaced.
            _movingTimer?.Stop();
            _movingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(30) };
            _movingTimer.Tick += OnMovingTimerTick;

            // Removing the handler before adding it keeps a single subscription when Initialize
            // runs more than once.
            FontSettings.Changed -= FontSettings_Changed;
            FontSettings.Changed += FontSettings_Changed;

            FitCanvas();
        }

        /// <summary>
        /// Reloads the tunables from the preset stored for this effect's category, and each one
        /// falls back to its default when it is missing. The size scale is stored as a percentage,
        /// so a stored 100 gives 1.0 and 150 gives 1.5.
        /// </summary>
        private void InitializeAll()
        {
            _raw = PresetStore.LoadPreset((int)EffectType);
            _speed = PresetStore.GetDouble(_raw, StringTable.LookupString1030(), 1.0);
            _particleCount = PresetStore.GetInt(_raw, StringTable.LookupString1051(), 42);
            _sizeScale = PresetStore.GetDouble(_raw, StringTable.LookupString1054(), 100.0) / 100.0;
            AutoScaleMax = PresetStore.GetDouble(_raw, StringTable.LookupString1040(), 2.2);
            _slowdownDuration = PresetStore.GetInt(_raw, StringTable.LookupString1024(), 1500);
        }

        /// <summary>
        /// After a font change, re-reads the render mode and presets. While the spiral runs, it
        /// only marks the cache so the next frame rebuilds the visuals with the new settings. When
        /// the spiral is stopped and winners are on screen, it redraws them without animation.
        /// Exceptions are swallowed so they don't reach the event source.
        /// </summary>
        private void FontSettings_Changed()
        {
            try
            {
                _renderMode = RenderHelpers.GetRenderMode();
                InitializeAll();
                if (_canvas == null) return;
                
                if (_isRunning)
                {
                    _layoutCacheInvalidated = true;
                    return;
                }
                
                if (_winners.Count > 0)
                    ShowWinners(false);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Returns at once when there are no participants. Otherwise it clears any earlier stop
        /// request, forces a rebuild of the visuals and rescales both velocities by the preset
        /// speed; a speed of 2 gives 0.2 and 0.024. The offsets are kept, so a new batch continues
        /// from where the spiral stopped.
        /// </summary>
        public void StartBatch()
        {
            if (participants.Count == 0)
                return;

            _isRunning = true;
            _stopRequested = false;
            _layoutCacheInvalidated = true;
            baseVelocity = 0.1 * _speed;
            riseVelocity = 0.012 * _speed;
            _movingTimer.Start();
        }

        /// <summary>
        /// Replaces the winner list with the participant that has the same Id, or with the given
        /// item when no participant matches. A duplicate Id keeps only its first entry. The spiral
        /// keeps moving, and the stop request makes the following ticks slow it down. A null list
        /// still requests a stop, and that ends with an empty canvas.
        /// </summary>
        public void EnqueueWinners(List<LotteryItem> selected)
        {
            _winners.Clear();
            if (selected != null)
            {
                foreach (var sel in selected)
                {
                    var match = participants.Find(p => p.Id == sel.Id) ?? sel;
                    if (match != null && !_winners.Exists(p => p.Id == match.Id))
                        _winners.Add(match);
                }
            }
            _stopRequested = true;
        }

        /// <summary>
        /// Unsubscribes from font changes, stops the timer and drops every visual. The font handler
        /// stays detached until Initialize runs again.
        /// </summary>
        public void Stop()
        {
            FontSettings.Changed -= FontSettings_Changed;
            _movingTimer?.Stop();
            _canvas?.Children.Clear();
            _particleDots.Clear();
            _slotVisuals.Clear();
            _layoutCacheInvalidated = true;
        }

        public void LayoutCards()
        {
            FitCanvas();
        }

        /// <summary>
        /// Sizes the canvas to 95% of its host, clamped to 240–3000 wide and 200–2000 high; a
        /// 1920×1080 host gives 1824×1026. It uses the window size when the parent has no size yet,
        /// and it leaves the canvas unchanged when neither has a size.
        /// </summary>
        private void FitCanvas()
        {
            if (_canvas == null)
                return;

            // 获取父容器（宿主层）的尺寸
            var host = _canvas.Parent as FrameworkElement;
            double hostW = 0;
            double hostH = 0;
            if (host != null && host.ActualWidth > 0 && host.ActualHeight > 0)
            {
                hostW = host.ActualWidth;
                hostH = host.ActualHeight;
            }
            else
            {
                var window = Window.GetWindow(_canvas);
                if (window != null && window.ActualWidth > 0 && window.ActualHeight > 0)
                {
                    hostW = window.ActualWidth;
                    hostH = window.ActualHeight;
                }
            }

            if (hostW <= 0 || hostH <= 0) return;

            // 公式：基准 95%
            double tw = Math.Max(240, Math.Min(3000, hostW * 0.95));
            double th = Math.Max(200, Math.Min(2000, hostH * 0.95));

            // Assigns a size only when it changes by more than half a pixel, so rounding noise
            // doesn't trigger a new layout pass.
            if (double.IsNaN(_canvas.Width) || Math.Abs(_canvas.Width - tw) > 0.5) _canvas.Width = tw;
            if (double.IsNaN(_canvas.Height) || Math.Abs(_canvas.Height - th) > 0.5) _canvas.Height = th;

            // 未保存位置时居中（左右相等距离）
            if (_canvas is DraggableCanvas dc && !string.IsNullOrEmpty(dc.ScopeKey))
            {
                var db = SettingsDatabase.Instance;
                string x = db.GetSetting(StringTable.Text673() + dc.ScopeKey + StringTable.Text674(), StringTable.StringAt4());
                string y = db.GetSetting(StringTable.Text673() + dc.ScopeKey + StringTable.Text675(), StringTable.StringAt4());
                if (string.IsNullOrEmpty(x) || string.IsNullOrEmpty(y))
                {
                    Canvas.SetLeft(_canvas, (hostW - tw) / 2);
                    Canvas.SetTop(_canvas, (hostH - th) / 2);
                }
            }
        }

        /// <summary>
        /// Returns without work once the spiral has stopped or there is nothing to show. Otherwise
        /// it decays the speeds if a stop was requested, advances both offsets and redraws.
        /// </summary>
        private void OnMovingTimerTick(object? sender, EventArgs e)
        {
            if (!_isRunning || participants.Count == 0)
                return;

            if (_stopRequested)
            {
                // Per-tick factor chosen so that after _slowdownDuration ms of 30 ms ticks both
                // speeds would be 0.001 of their value. For 1500 ms that is 50 ticks of about
                // 0.871 each. The 200 ms floor keeps the slowdown from being shorter than about
                // seven ticks.
                double decay = Math.Pow(0.001, 30.0 / Math.Max(200, _slowdownDuration));
                baseVelocity *= decay;
                riseVelocity *= decay;

                // The spiral stops only when both speeds are below 0.0009. At speed 1 with a 1500
                // ms slowdown, baseVelocity needs 0.1 × 0.871ⁿ < 0.0009, which takes 35 ticks, or
                // about 1050 ms, and riseVelocity passes its limit sooner.
                if (Math.Abs(baseVelocity) < 0.0009 && Math.Abs(riseVelocity) < 0.0009)
                {
                    // Clearing _isRunning makes any tick still queued return at once, so the
                    // spiral is not redrawn over the winners.
                    _isRunning = false;
                    _movingTimer.Stop();
                    ShowWinners();
                    return;
                }
            }

            _baseOffset += baseVelocity;
            _riseOffset += riseVelocity;

            UpdateScrollPosition();
        }

        /// <summary>
        /// Rebuilds the visuals if needed, then derives the spiral geometry from the canvas size.
        /// The climb spans 46% of the height above and below the centre, and the radius is the
        /// smaller of 42% of the width and 46% of the height, both times _sizeScale. A 1000×600
        /// canvas at scale 1 gives yTop 24, yBottom 576 and baseAmp 252.
        /// </summary>
        private void UpdateScrollPosition()
        {
            EnsureParticleLayers();

            // ActualWidth and ActualHeight are 0 before the canvas has been laid out, which
            // collapses every visual onto one point until layout runs.
            double w = _canvas.ActualWidth;
            double h = _canvas.ActualHeight;
            double cx = w / 2.0;
            double periodH = h * 0.46 * _sizeScale;
            double yTop = (h / 2.0) - periodH;
            double yBottom = (h / 2.0) + periodH;
            double baseAmp = Math.Min(w * 0.42, h * 0.46) * _sizeScale;

            UpdateParticles(cx, yTop, yBottom, baseAmp);
            UpdateScrollSlots(cx, yTop, yBottom, baseAmp);
        }

        private void UpdateParticles(double cx, double yTop, double yBottom, double baseAmp)
        {
            // Uses the same minimum of four as EnsureParticleLayers. The loop is also bounded by
            // the list size, because a font change can reload a different count before the
            // rebuild.
            int pc = Math.Max(4, _particleCount);
            for (int i = 0; i < pc && i < _particleDots.Count; i++)
            {
                // Particles are spread evenly over one cycle by i/pc and all advance by
                // _riseOffset. Phase 0 is the bottom and phase near 1 the top, after which a
                // particle wraps back to the bottom.
                double phase = ((double)i / pc + _riseOffset) % 1.0;

                double yP = yBottom - phase * (yBottom - yTop);
                // The radius narrows to 28% of baseAmp at the top, which forms a cone. The angle
                // makes three full turns per climb, and odd particles are offset by π, so the two
                // halves form a double helix.
                double curveAmp = baseAmp * (1.0 - 0.72 * phase);
                double curveAngle = phase * Math.PI * 6.0 + _baseOffset + (i % 2 == 0 ? 0 : Math.PI);
                double xP = cx + curveAmp * Math.Cos(curveAngle);

                // The diameter shrinks from 22 at the bottom to 8 at the top and the opacity falls
                // from 0.95 to 0.6, so dots look farther away as they rise.
                double diameter = 8 + 14 * (1.0 - phase);
                var ellipse = _particleDots[i];
                ellipse.Width = diameter;
                ellipse.Height = diameter;
                ellipse.Opacity = 0.6 + 0.35 * (1.0 - phase);
                Canvas.SetLeft(ellipse, xP - diameter / 2);
                Canvas.SetTop(ellipse, yP - diameter / 2);
            }
        }

        /// <summary>
        /// Slots climb 1.4 times as fast as the dots and make 2.5 turns, narrowing to 30% of 0.85 ×
        /// baseAmp. Each slot's start angle is spread by 0.7 rad. The scale grows from 0.55 at the
        /// bottom to 1.8 at the top, and the opacity follows sin(πphase), so a slot fades in at the
        /// bottom, is fully visible mid-climb and fades out at the top.
        /// </summary>
        private void UpdateScrollSlots(double cx, double yTop, double yBottom, double baseAmp)
        {
            int slotCount = Math.Min(participants.Count, 16);
            if (slotCount == 0)
                return;

            // Because the shift advances each frame, every slot moves to the next participant on
            // every tick; with one participant it stays 0.
            _curveShift = (_curveShift + 1) % Math.Max(1, participants.Count);

            for (int i = 0; i < slotCount && i < _slotVisuals.Count; i++)
            {
                double phase = ((double)i / slotCount + _riseOffset * 1.4) % 1.0;

                double y = yBottom - phase * (yBottom - yTop);
                double amp = baseAmp * 0.85 * (1.0 - 0.7 * phase);
                double angle = phase * Math.PI * 5.0 + _baseOffset * 1.6 + i * 0.7;
                double x = cx + amp * Math.Cos(angle);

                double scale = 0.55 + phase * 1.25;
                double opacity = Math.Sin(phase * Math.PI);

                // With 20 participants, 16 slots and a shift of 7, slot 15 shows participant (15 +
                // 7) % 20 = 2.
                int partIndex = (i + _curveShift) % participants.Count;
                var p = participants[partIndex];

                var cached = _slotVisuals[i];

                // The text is replaced and remeasured only when the name differs from the one last
                // shown, which keeps the measuring off most frames.
                if (cached.label != null && cached.labelText != p.Name)
                {
                    cached.label.Text = p.Name;
                    cached.labelText = p.Name;
                    cached.label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    cached.halfWidth = cached.label.DesiredSize.Width / 2.0;
                    cached.halfHeight = cached.label.DesiredSize.Height / 2.0;
                }

                if (cached.image != null)
                {
                    // The image is looked up each frame, and Source is reassigned only when the
                    // returned reference differs from the current one.
                    var bitmap = RenderHelpers.LoadImage(p.ImagePath);
                    if (cached.image.Source != bitmap)
                    {
                        cached.image.Source = bitmap;
                    }
                }

                cached.scale.ScaleX = scale;
                cached.scale.ScaleY = scale;
                cached.Element.Opacity = opacity;

                // The half sizes belong to the unscaled element, and the scale transform's origin
                // is its centre, so the visual stays centred on (x, y) at any scale.
                Canvas.SetLeft(cached.Element, x - cached.halfWidth);
                Canvas.SetTop(cached.Element, y - cached.halfHeight);
            }
        }

        private void EnsureParticleLayers()
        {
            // 构建指示粒子，数量等于设置中的 _particleCount
            // 检查粒子数量，粒子最少生成四个
            int particles = Math.Max(4, _particleCount);
            int slotCount = Math.Min(participants.Count, 16);
            // Skips the rebuild when the cache is valid and both counts still match; a change in
            // participant count or particle count forces a rebuild.
            if (!_layoutCacheInvalidated && _particleDots.Count == particles && _slotVisuals.Count == slotCount) return;

            // Clearing the whole canvas also removes any winner visuals left by ShowWinners.
            _canvas.Children.Clear();
            _particleDots.Clear();
            _slotVisuals.Clear();

            for (int i = 0; i < particles; i++)
            {
                var ellipse = new System.Windows.Shapes.Ellipse
                {
                    Fill = _dotBrushes[i % _dotBrushes.Length],
                    Width = 12,
                    Height = 12
                };
                _canvas.Children.Add(ellipse);
                _particleDots.Add(ellipse);
            }

            // additional slot elements (limit to avoid extra load)
            for (int i = 0; i < slotCount; i++)
            {
                // The element type is fixed here from the render mode and the image of the
                // participant at this index. A slot built as text only ever changes its name, and
                // one built as an image only ever changes its picture.
                var cached = BuildSlotVisual(participants[i], RenderHelpers.palette[i % RenderHelpers.palette.Length]);
                _canvas.Children.Add(cached.Element);
                _slotVisuals.Add(cached);
            }

            _layoutCacheInvalidated = false;
        }

        /// <summary>
        /// Builds a clipped image with a coloured shadow when the render mode is On and the image
        /// loads, and a bold 20 px name otherwise. It records half sizes for centring and attaches
        /// the visual's ScaleTransform so UpdateScrollSlots can resize it.
        /// </summary>
        private BallVisual BuildSlotVisual(LotteryItem p, Color color)
        {
            var cached = new BallVisual();
            var bitmap = RenderHelpers.LoadImage(p.ImagePath);

            if (_renderMode == Mode.On && bitmap != null)
            {
                double size = ImageBaseSize * FontSettings.GetZoomRatio();
                var image = new Image
                {
                    Width = size,
                    Height = size,
                    Source = bitmap,
                    Stretch = Stretch.UniformToFill,
                    Clip = RenderHelpers.CreateShape(size, size),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Effect = new DropShadowEffect { Color = color, BlurRadius = 8, ShadowDepth = 2, Opacity = 0.85 }
                };
                cached.Element = image;
                cached.image = image;
                cached.halfWidth = size / 2.0;
                cached.halfHeight = size / 2.0;
            }
            else
            {
                var nameText = FontSettings.CreateTextBlock(p.Name, 20, new SolidColorBrush(color), 0, FontWeights.Bold, TextAlignment.Center, 1.0, false);
                nameText.Effect = new DropShadowEffect { Color = color, BlurRadius = 8, ShadowDepth = 2, Opacity = 0.85 };
                nameText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                cached.Element = nameText;
                cached.label = nameText;
                cached.labelText = p.Name;
                cached.halfWidth = nameText.DesiredSize.Width / 2.0;
                cached.halfHeight = nameText.DesiredSize.Height / 2.0;
            }

            cached.Element.RenderTransformOrigin = new Point(0.5, 0.5);
            cached.Element.RenderTransform = cached.scale;
            return cached;
        }

        /// <summary>
        /// Clears the canvas and marks the cache stale, so the next frame rebuilds the spiral. Each
        /// winner is measured and placed in a grid cell, the grid is shrunk to fit the canvas and
        /// centred, and when doAnimate is set the winners pop in one after another with two
        /// expanding gold rings each.
        /// </summary>
        private void ShowWinners(bool doAnimate = true)
        {
            _canvas.Children.Clear();
            _layoutCacheInvalidated = true;

            if (_winners.Count == 0)
                return;

            int count = _winners.Count;
            var entries = new List<(UIElement el, double w, double h)>();
            for (int i = 0; i < count; i++)
            {
                var p = _winners[i];
                var el = BuildWinnerElement(p, 220);
                el.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var sz = el.DesiredSize;
                double w = sz.Width;
                double h = sz.Height;
                // Falls back to a 220×120 cell when an element reports no usable size.
                if (double.IsNaN(w) || w <= 0) w = 220;
                if (double.IsNaN(h) || h <= 0) h = 120;
                entries.Add((el, w, h));
            }

            // 依据设置中的 layout 确定列数
            int cols = LayoutColumns > 0 ? Math.Min(LayoutColumns, count) : count; // 1..count
            // Ceiling division: 5 winners in 3 columns give 2 rows.
            int rows = (count + cols - 1) / cols;

            double[] rowHeights = new double[rows];
            double[] colWidths = new double[cols];
            for (int i = 0; i < count; i++)
            {
                int col = i % cols;
                int row = i / cols;
                var (_, w, h) = entries[i];
                // Each row takes the height of its tallest entry and each column the width of its
                // widest.
                if (h > rowHeights[row]) rowHeights[row] = h;
                if (w > colWidths[col]) colWidths[col] = w;
            }

            double totalW = colWidths.Sum() + (cols - 1) * SpacingBetweenItems;
            double totalH = rowHeights.Sum() + (rows - 1) * SpacingBetweenItems;

            double availW = Math.Max(50, _canvas.ActualWidth - (SidePadding * 2));
            double availH = Math.Max(50, _canvas.ActualHeight - (SidePadding * 2));

            double scaleFit = 1.0;
            // Only shrinks and never enlarges; a grid 1200 wide in 760 of free width, with a
            // height that fits, gets 760 / 1200 ≈ 0.633.
            if (totalW > availW || totalH > availH)
            {
                scaleFit = Math.Min(availW / totalW, availH / totalH);
            }
            if (double.IsNaN(scaleFit) || scaleFit <= 0) scaleFit = 1.0;

            // A single winner is drawn at AutoScaleMax whatever the fit. Its cell position still
            // uses scaleFit, and the centred transform grows the element around the cell's centre.
            double baseScale = count <= 1 ? AutoScaleMax : scaleFit;

            double startX = (_canvas.ActualWidth - totalW * scaleFit) / 2.0;
            double startY = (_canvas.ActualHeight - totalH * scaleFit) / 2.0;

            double stagger = 180; // ms

            double[] rowYs = new double[rows];
            double[] colXs = new double[cols];
            double accY = 0;
            for (int r = 0; r < rows; r++)
            {
                rowYs[r] = accY;
                accY += (rowHeights[r] + SpacingBetweenItems) * scaleFit;
            }
            double accX = 0;
            for (int c = 0; c < cols; c++)
            {
                colXs[c] = accX;
                accX += (colWidths[c] + SpacingBetweenItems) * scaleFit;
            }

            for (int idx = 0; idx < count; idx++)
            {
                var (el, w, h) = entries[idx];
                int col = idx % cols;
                int row = idx / cols;
                // The target is the centre of the element's scaled cell. The element is placed by
                // its unscaled size, and its centred transform does the scaling.
                double targetCenterX = startX + colXs[col] + colWidths[col] * scaleFit / 2.0;
                double targetCenterY = startY + rowYs[row] + rowHeights[row] * scaleFit / 2.0;

                var scale = new ScaleTransform(baseScale, baseScale);
                el.RenderTransform = scale;
                el.RenderTransformOrigin = new Point(0.5, 0.5);

                Canvas.SetLeft(el, targetCenterX - (w / 2.0));
                Canvas.SetTop(el, targetCenterY - (h / 2.0));
                _canvas.Children.Add(el);

                // The ring diameter is the larger of 120 and 1.15 times the scaled element's
                // larger side.
                double glowRadius = Math.Max(120, Math.Max(w, h) * baseScale * 1.15);

                // Each winner gets two rings, the second starting 450 ms after the first, and
                // winners start 180 ms apart; winner index 3's second ring starts at 3 × 180 + 450
                // = 990 ms.
                for (int g = 0; g < 2; g++)
                {
                    var glow = new Ellipse
                    {
                        Width = glowRadius,
                        Height = glowRadius,
                        Stroke = new SolidColorBrush(Colors.Gold),
                        StrokeThickness = 3,
                        Effect = new DropShadowEffect { Color = Colors.Gold, BlurRadius = 25, ShadowDepth = 0, Opacity = 0.9 }
                    };
                    Canvas.SetLeft(glow, targetCenterX - (glowRadius / 2.0));
                    Canvas.SetTop(glow, targetCenterY - (glowRadius / 2.0));
                    _canvas.Children.Add(glow);

                    var gs = new ScaleTransform(0.6, 0.6);
                    glow.RenderTransformOrigin = new Point(0.5, 0.5);
                    glow.RenderTransform = gs;

                    var beginOffset = TimeSpan.FromMilliseconds(idx * stagger + g * 450);

                    if (doAnimate)
                    {
                        gs.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0.6, 1.25, TimeSpan.FromMilliseconds(900)) { BeginTime = beginOffset });
                        gs.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0.6, 1.25, TimeSpan.FromMilliseconds(900)) { BeginTime = beginOffset });
                        glow.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.9, 0, TimeSpan.FromMilliseconds(900)) { BeginTime = beginOffset });
                    }
                    else
                    {
                        // Without animation the rings are left in their end state: full size and
                        // invisible.
                        gs.ScaleX = gs.ScaleY = 1.25;
                        glow.Opacity = 0;
                    }
                }

                if (doAnimate)
                {
                    var begin = TimeSpan.FromMilliseconds(idx * stagger);
                    // Pops in from 40% of the final size with a slight overshoot, and waits at
                    // 40% until its delayed start.
                    scale.ScaleX = scale.ScaleY = 0.4 * baseScale;
                    var scaleAnim = new DoubleAnimation { From = 0.4 * baseScale, To = baseScale, Duration = TimeSpan.FromMilliseconds(700), BeginTime = begin, EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 } };
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
                }
            }
        }

        /// <summary>
        /// Returns the image with the name below it when the render mode is On and the image loads,
        /// and large gold name text otherwise. The Id-based palette colour is used only for the
        /// text-only glow. imageScale is maxW / 220 with a floor of 0.3; with the 220 that
        /// ShowWinners passes it is 1, giving a 143.5 px image times the zoom ratio and 12 px or 40
        /// px text.
        /// </summary>
        private FrameworkElement BuildWinnerElement(LotteryItem p, double maxW)
        {
            var color = RenderHelpers.PaletteColor(p.Id);
            var bitmap = RenderHelpers.LoadImage(p.ImagePath);
            double imageScale = Math.Max(0.3, maxW / 220.0);

            if (_renderMode == Mode.On && bitmap != null)
            {
                var panel = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center };
                double size = 143.50 * FontSettings.GetZoomRatio() * imageScale;
                var image = new Image
                {
                    Width = size,
                    Height = size,
                    Source = bitmap,
                    Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Clip = RenderHelpers.CreateShape(size, size),
                    Effect = new DropShadowEffect { Color = Colors.Gold, BlurRadius = 24, ShadowDepth = 0, Opacity = 0.9 }
                };
                var nameText = CreateWinnerTextBlock(p.Name, 12 * imageScale, Brushes.Gold, maxW);
                nameText.HorizontalAlignment = HorizontalAlignment.Center;
                nameText.Margin = new Thickness(0, 8, 0, 0);
                nameText.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 5, ShadowDepth = 2, Opacity = 0.6 };
                panel.Children.Add(image);
                panel.Children.Add(nameText);
                return panel;
            }

            var tb = CreateWinnerTextBlock(p.Name, (40 * imageScale), Brushes.Gold, maxW);
            tb.Effect = new DropShadowEffect { Color = color, BlurRadius = 30, ShadowDepth = 0, Opacity = 0.95 };
            return tb;
        }

        /// <summary>
        /// Makes bold, centred, unwrapped text. If its natural width exceeds maxWidth, the font
        /// shrinks in proportion, leaving 4 px of margin, with a floor of 8. For example, 40 px
        /// text measuring 300 wide against 220 becomes 40 × 216 / 300 = 28.8 px.
        /// </summary>
        private static TextBlock CreateWinnerTextBlock(string text, double size, Brush fg, double maxWidth)
        {
            var tb = FontSettings.CreateTextBlock(
                text,
                size,
                fg,
                maxWidth,
                FontWeights.Bold,
                TextAlignment.Center,
                1.0,
                true);

            tb.TextTrimming = TextTrimming.None;
            tb.TextWrapping = TextWrapping.NoWrap;
            tb.MaxWidth = maxWidth;

            if (maxWidth > 8)
            {
                // MaxWidth is lifted for this measure so DesiredSize reports the full
                // unconstrained width, and then it is restored.
                var origMax = tb.MaxWidth; tb.MaxWidth = double.PositiveInfinity;
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var desired = tb.DesiredSize.Width; tb.MaxWidth = origMax;
                if (desired > maxWidth)
                {
                    var factor = (maxWidth - 4) / desired;
                    tb.FontSize = Math.Max(8, tb.FontSize * factor);
                }
                // The final measure against maxWidth leaves a DesiredSize that ShowWinners can
                // read directly.
                tb.Measure(new Size(maxWidth, double.PositiveInfinity));
            }

            return tb;
        }

        /// <summary>
        /// One brush per palette colour, created once and shared by every instance; freezing makes
        /// the brushes read-only, which allows that sharing.
        /// </summary>
        private static readonly RadialGradientBrush[] _dotBrushes = CreateDotBrushes();

        /// <summary>
        /// Each dot is opaque at alpha 235 out to 80% of its radius and then fades to fully
        /// transparent at the edge, which gives it a soft rim.
        /// </summary>
        private static RadialGradientBrush[] CreateDotBrushes()
        {
            var result = new RadialGradientBrush[RenderHelpers.palette.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var color = RenderHelpers.palette[i];
                var brush = new RadialGradientBrush();
                brush.GradientOrigin = new Point(0.5, 0.5);
                brush.Center = new Point(0.5, 0.5);
                brush.RadiusX = 0.5;
                brush.RadiusY = 0.5;
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(235, color.R, color.G, color.B), 0.0));
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(235, color.R, color.G, color.B), 0.8));
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 1.0));
                brush.Freeze();
                result[i] = brush;
            }

            return result;
        }

        /// <summary>
        /// Cached state of one spiral slot. Exactly one of image or label is set and matches
        /// Element; labelText holds the last name shown, and scale is the element's render
        /// transform.
        /// </summary>
        private class BallVisual
        {
            public FrameworkElement Element;
            public Image image;
            public TextBlock label;
            public string labelText;
            public double halfWidth;
            public double halfHeight;
            public ScaleTransform scale = new ScaleTransform(1.0, 1.0);
        }
    }
}
