/*
 * Draws up to 100 participants as photos or names spread over a rotating sphere, slows the sphere
 * down once winners are known, and then lays the winners out in an animated grid. Initialize must
 * run first: it loads the preset values, creates the 30 ms DispatcherTimer and subscribes to
 * display-setting changes. StartBatch then picks the visible participants and starts the timer.
 * Each tick advances the rotation angles and calls ArrangeSphereItems, which reuses the BallVisual
 * elements built by EnsureSphereItems and only moves, scales and reorders them. After
 * EnqueueWinners sets _hasWinners, the ticks decay both spin speeds until they are tiny, stop the
 * timer and hand over to ShowWinners, while OnDisplayStyleChanged reloads the same presets and
 * redraws whichever view is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using App.Text;

namespace Carousel
{
    /// <summary>
    /// 球体旋转动画效果：参与者头像或姓名分布在旋转的球面上，
    /// 开奖后减速停止并以网格方式展示中奖者。
    /// 球体大小、分布比例与动画时长由预设参数控制。
    /// </summary>
    public class BallSphereEffect : ILotteryEffect
    {
        public string EffectName => StringTable.LookupString1105();

        /// <summary>
        /// Its integer value is the key under which Initialize and OnDisplayStyleChanged load the
        /// preset.
        /// </summary>
        public Category EffectType => Category.Slot2;

        // 布局常量
        private const double IMAGE_SIZE = 70d;

        // 参数
        private Canvas _gridContainer;
        /// <summary>
        /// Read only when an element is created: Mode.On with an image that loads gives a photo
        /// element, and anything else gives a name text.
        /// </summary>
        private Mode _displayStyle;
        private System.Windows.Threading.DispatcherTimer _animationTimer;
        /// <summary>
        /// Current rotation angles in radians, advanced by the spin speeds on every tick; neither
        /// Initialize nor StartBatch resets them, so a new batch continues from the last
        /// orientation.
        /// </summary>
        private double _rotationX;
        private double _rotationY;
        /// <summary>
        /// Radians added per tick. StartBatch and OnDisplayStyleChanged set these to the base
        /// values times _speedFactor, and the slowdown multiplies them down towards zero.
        /// </summary>
        private double _spinSpeedX = 0.04;
        private double _spinSpeedY = 0.06;
        /// <summary>
        /// Drives only the breathing pulse of the radius; it grows by 0.03 per tick.
        /// </summary>
        private double _time = 0;
        private double _speedFactor = 1.0;
        /// <summary>
        /// Fraction of half the canvas side used as the sphere radius.
        /// </summary>
        private double _spreadScale = 0.62;
        private System.Collections.Generic.List<LotteryItem> _participants = new System.Collections.Generic.List<LotteryItem>();
        private readonly System.Collections.Generic.List<LotteryItem> _winners = new System.Collections.Generic.List<LotteryItem>();
        private readonly Random _random = new Random();
        /// <summary>
        /// True from StartBatch until the slowdown ends; it gates the ticks and decides what
        /// OnDisplayStyleChanged redraws.
        /// </summary>
        private bool _isAnimating = false;
        /// <summary>
        /// Once true, every tick decays the spin speeds; StartBatch clears it.
        /// </summary>
        private bool _hasWinners = false;
        private Dictionary<string, string> _parameters = new Dictionary<string, string>();
        /// <summary>
        /// Milliseconds; sets both the length and the stagger of the winners' entrance animation.
        /// </summary>
        private int _animationDuration = 2200;
        private bool _useBreathing = true;
        /// <summary>
        /// Enlargement used only when exactly one winner is shown.
        /// </summary>
        private double _zoomFactor = 2.8;
        /// <summary>
        /// Milliseconds over which the decay brings the spin speeds down to 2% of their value.
        /// </summary>
        private int _slowdownDuration = 1500;

        /// <summary>
        /// Zero or less puts all winners in one row; a positive value caps the columns, so 3
        /// columns for 5 winners gives two rows.
        /// </summary>
        public int LayoutColumns { get; set; } = 0;

        /// <summary>
        /// Subset shown on the sphere; entry i is drawn by _sphereItems[i].
        /// </summary>
        private List<LotteryItem> _renderPersons = new List<LotteryItem>();
        private readonly List<BallVisual> _sphereItems = new List<BallVisual>();
        /// <summary>
        /// Forces EnsureSphereItems to rebuild every element on the next arrangement, even if the
        /// count is unchanged.
        /// </summary>
        private bool _sphereItemsDirty = true;

        public void Initialize(Canvas gridContainer, List<LotteryItem> participants, int count)
        {
            _gridContainer = gridContainer;
            _participants = participants ?? new System.Collections.Generic.List<LotteryItem>();
            _displayStyle = RenderHelpers.GetRenderMode();
            // Each third argument repeats the field's initial value, e.g. 2200 for
            // _animationDuration.
            _parameters = PresetStore.LoadPreset((int)EffectType);
            _speedFactor = PresetStore.GetDouble(_parameters, StringTable.LookupString1030(), 1.0);
            _spreadScale = PresetStore.GetDouble(_parameters, StringTable.LookupString1032(), 0.62);
            _animationDuration = PresetStore.GetInt(_parameters, StringTable.LookupString1035(), 2200);
            _useBreathing = PresetStore.GetBool(_parameters, StringTable.LookupString1038(), true);
            _zoomFactor = PresetStore.GetDouble(_parameters, StringTable.LookupString1040(), 2.8);
            _slowdownDuration = PresetStore.GetInt(_parameters, StringTable.LookupString1024(), 1500);
            _time = 0;

            // Any earlier timer is stopped before being replaced so that it no longer ticks. The
            // 30 ms interval is the step that the 0.03 time increment and the 30.0 in the decay
            // formula assume.
            _animationTimer?.Stop();
            _animationTimer = new System.Windows.Threading.DispatcherTimer();
            _animationTimer.Interval = TimeSpan.FromMilliseconds(30);
            _animationTimer.Tick += OnAnimationTick;

            // Removing before adding keeps a single subscription when Initialize runs more than
            // once.
            FontSettings.Changed -= OnDisplayStyleChanged;
            FontSettings.Changed += OnDisplayStyleChanged;

            RefreshViewportLayout();
        }

        private void OnDisplayStyleChanged()
        {
            try
            {
                // Same preset reads as in Initialize, so a changed preset takes effect without
                // calling Initialize again.
                _displayStyle = RenderHelpers.GetRenderMode();
                _parameters = PresetStore.LoadPreset((int)EffectType);
                _speedFactor = PresetStore.GetDouble(_parameters, StringTable.LookupString1030(), 1.0);
                _spreadScale = PresetStore.GetDouble(_parameters, StringTable.LookupString1032(), 0.62);
                _animationDuration = PresetStore.GetInt(_parameters, StringTable.LookupString1035(), 2200);
                _useBreathing = PresetStore.GetBool(_parameters, StringTable.LookupString1038(), true);
                _zoomFactor = PresetStore.GetDouble(_parameters, StringTable.LookupString1040(), 2.8);
                _slowdownDuration = PresetStore.GetInt(_parameters, StringTable.LookupString1024(), 1500);
                if (_gridContainer == null) return;

                // While spinning, the speeds are set back to their base values times the new
                // factor (also in the middle of a slowdown). The items are rebuilt because mode
                // and zoom ratio are only read when an element is created.
                if (_isAnimating)
                {
                    _spinSpeedX = 0.04 * _speedFactor;
                    _spinSpeedY = 0.06 * _speedFactor;
                    _sphereItemsDirty = true;
                    ArrangeSphereItems();
                }
                else if (_winners.Count > 0)
                {
                    // After the sphere has stopped, the winner grid is rebuilt in place without
                    // the entrance animation.
                    ShowWinners(false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only resizes and, where allowed, recentres the canvas; the next arrangement reads the
        /// new actual size.
        /// </summary>
        public void LayoutCards()
        {
            RefreshViewportLayout();
        }

        /// <summary>
        /// 根据父容器（或窗口）尺寸更新正方形球体画布的大小。
        /// </summary>
        private void RefreshViewportLayout()
        {
            if (_gridContainer == null) return;

            // The parent's size is preferred; the window's size is used while the parent still
            // reports a zero ActualWidth or ActualHeight.
            var canvasParent = _gridContainer.Parent as FrameworkElement;
            double w = 0;
            double h = 0;

            if (canvasParent != null && canvasParent.ActualWidth > 0 && canvasParent.ActualHeight > 0)
            {
                w = canvasParent.ActualWidth;
                h = canvasParent.ActualHeight;
            }
            else
            {
                var window = System.Windows.Window.GetWindow(_gridContainer);
                if (window != null && window.ActualWidth > 0 &&
                    window.ActualHeight > 0)
                {
                    w = window.ActualWidth;
                    h = window.ActualHeight;
                }
            }

            // Nothing changes if neither source gives a positive size.
            if (w <= 0 || h <= 0) return;

            // The square side is 95% of the shorter side, clamped to 200..2000; a 1920×1080 parent
            // gives 1026.
            double size = Math.Max(200, Math.Min(2000, Math.Min(w, h) * 0.95));

            // The 0.5 tolerance skips rewriting a size that has not changed, and an unset (NaN)
            // Width or Height always receives the value.
            if (double.IsNaN(_gridContainer.Width) ||
                Math.Abs(_gridContainer.Width - size) > 0.5)
            {
                _gridContainer.Width = size;
            }
            if (double.IsNaN(_gridContainer.Height) ||
                Math.Abs(_gridContainer.Height - size) > 0.5)
            {
                _gridContainer.Height = size;
            }

            // 未保存过位置时居中显示
            var dcanvas = _gridContainer as TelsaTo.WPF.Controls.DraggableCanvas;
            // Only a DraggableCanvas with a ScopeKey is centred, and only when its saved left or
            // top setting is empty; for 1920×1080 and side 1026 that puts it at (447, 27).
            if (dcanvas != null && !string.IsNullOrEmpty(dcanvas.ScopeKey))
            {
                var cfg = SettingsDatabase.Instance;
                string savedLeft = cfg.GetSetting(StringTable.Text673() + dcanvas.ScopeKey + StringTable.Text674(), StringTable.StringAt4());
                string savedTop = cfg.GetSetting(StringTable.Text673() + dcanvas.ScopeKey + StringTable.Text675(), StringTable.StringAt4());

                if (string.IsNullOrEmpty(savedLeft) || string.IsNullOrEmpty(savedTop))
                {
                    Canvas.SetLeft(_gridContainer, (w - size) / 2);
                    Canvas.SetTop(_gridContainer, (h - size) / 2);
                }
            }
        }

        public void StartBatch()
        {
            // With no participants nothing starts and _isAnimating keeps its previous value.
            if (_participants.Count == 0) return;

            // Clearing _hasWinners lets a new batch spin at full speed until EnqueueWinners runs
            // again.
            _isAnimating = true;
            _hasWinners = false;

            // 只渲染随机抽取的 100 个可见项
            _renderPersons = _participants.Count > 100
                ? _participants.OrderBy(_ => _random.Next()).Take(100).ToList()
                : new System.Collections.Generic.List<LotteryItem>(_participants);
            // The shown subset may differ from the last batch, so every element is rebuilt.
            _sphereItemsDirty = true;

            // 初始转速（baseSpeed * speedFactor 作为各轴初速度）
            _spinSpeedX = 0.04 * _speedFactor;
            _spinSpeedY = 0.06 * _speedFactor;

            // Requires Initialize to have created the timer.
            _animationTimer.Start();
        }

        public void EnqueueWinners(List<LotteryItem> winners)
        {
            _winners.Clear();
            if (winners != null)
            {
                foreach (var person in winners)
                {
                    // Each winner is swapped for the participant object with the same Id when one
                    // exists, otherwise kept as given; later entries with an Id already taken are
                    // skipped.
                    var targetPerson = _participants.Find(item => item.Id == person.Id) ?? person;
                    if (targetPerson != null && !_winners.Exists(item => item.Id == targetPerson.Id))
                    {
                        _winners.Add(targetPerson);
                    }
                }
            }
            // Set even for a null or empty list: the sphere still slows and stops, and ShowWinners
            // then leaves the canvas empty.
            _hasWinners = true;
        }

        public void Stop()
        {
            // Tears down both views: detaches the settings handler, stops the ticks and removes
            // every element, and the dirty flag forces a rebuild on the next arrangement.
            FontSettings.Changed -= OnDisplayStyleChanged;
            _animationTimer?.Stop();
            _gridContainer?.Children.Clear();
            _sphereItems.Clear();
            _sphereItemsDirty = true;
        }

        private void OnAnimationTick(object sender, EventArgs e)
        {
            if (!_isAnimating || _participants.Count == 0) return;

            if (_hasWinners)
            {
                // 指数衰减
                double decay = Math.Pow(0.02, 30.0 / Math.Max(100, _slowdownDuration));
                _spinSpeedX *= decay;
                _spinSpeedY *= decay;

                // Both axes must fall below the threshold. At scale 1.0, X reaches 0.0008 (0.04 ×
                // 0.02) at about _slowdownDuration, but Y starts at 0.06 and needs about five more
                // ticks. So the stop comes slightly after the slowdown time.
                if (Math.Abs(_spinSpeedX) < 0.0008 && Math.Abs(_spinSpeedY) < 0.0008)
                {
                    // Cleared before ShowWinners so that a display-style change from now on redraws
                    // the winner grid instead of the sphere.
                    _isAnimating = false;
                    _animationTimer.Stop();
                    ShowWinners();
                    return;
                }
            }

            // At speed factor 1.0 the sphere turns 0.04 rad about X and 0.06 rad about Y per 30 ms
            // tick.
            _rotationX += _spinSpeedX;
            _rotationY += _spinSpeedY;
            // The breathing sine of _time·π/2 repeats every 4 units, which is about 133 ticks or 4
            // seconds.
            _time += 0.03;
            ArrangeSphereItems();
        }

        /// <summary>
        /// 排列 3D 球体上的项目：
        /// - 复用已创建的图像或文字元素；
        /// - 通过 Canvas 坐标和 ScaleTransform 呈现球体表面的透视效果。
        /// </summary>
        private void ArrangeSphereItems()
        {
            // The cap of 100 matches the subset size from StartBatch; EnsureSphereItems rebuilds
            // only when flagged or when the count has changed.
            int count = Math.Min(_renderPersons.Count, 100);
            EnsureSphereItems(count);

            double centerX = _gridContainer.ActualWidth / 2;
            double centerY = _gridContainer.ActualHeight / 2;
            // Radius is a share of half the shorter canvas side; at the default 0.62 on a 1026
            // canvas that is about 318.
            double radius = Math.Min(centerX, centerY) * _spreadScale;

            if (_useBreathing)
            {
                // Breathing swings the radius by up to 8% either way.
                radius = radius * (1.0 + 0.08 * Math.Sin(_time * Math.PI / 2));
            }

            // (x, y, depth, index)
            var positions = new System.Collections.Generic.List<(double x, double y, double z, int index)>();
            for (int i = 0; i < count; i++)
            {
                // phi takes count evenly spaced cosine values from near 1 to near -1, spreading
                // points evenly in height, while theta turns by a fixed step per index so that
                // consecutive points wind around the sphere.
                double phi = Math.Acos(1 - (2 * (i + 0.5)) / count);
                double theta = i * 2.39996323;

                double x = radius * Math.Cos(theta) * Math.Sin(phi);
                double y = radius * Math.Sin(theta) * Math.Sin(phi);
                double z = radius * Math.Cos(phi);

                // 绕 Y 轴
                double x1 = x * Math.Cos(_rotationY) + z * Math.Sin(_rotationY);
                // The point is rotated about Y first and then about X; adding radius shifts depth
                // from the range -r..r to 0..2r.
                double z1 = -x * Math.Sin(_rotationY) + z * Math.Cos(_rotationY);

                // 绕 X 轴
                double y1 = y * Math.Cos(_rotationX) - z1 * Math.Sin(_rotationX);
                double z2 = y * Math.Sin(_rotationX) + z1 * Math.Cos(_rotationX) + radius;

                // 投影到屏幕
                double screenX = centerX + x1;
                double screenY = centerY + y1;
                // 0 at the back of the sphere, 1 at the front.
                double depth01 = z2 / (2 * radius);

                // Because count never exceeds _renderPersons.Count this equals i, matching
                // _sphereItems[i].
                int personIndex = i % _renderPersons.Count;
                positions.Add((screenX, screenY, depth01, personIndex));
            }

            // 按深度排序：最后渲染的在上方
            positions.Sort((a, b) => a.z.CompareTo(b.z));

            for (int zIndex = 0; zIndex < positions.Count; zIndex++)
            {
                var item = positions[zIndex];
                var visual = _sphereItems[item.index];
                // The sorted position becomes the Z index, so nearer items are drawn over farther
                // ones.
                Panel.SetZIndex(visual.Element, zIndex);

                // Depth drives size and fade: at depth 1 the scale is 1.40 and the opacity 1.0, at
                // 0.5 they are 0.925 and 0.575, and at 0 they are 0.45 and 0.15.
                double scale = 0.45 + item.z * 0.95;
                visual.scaleTransform.ScaleX = scale;
                visual.scaleTransform.ScaleY = scale;
                visual.Element.Opacity = 0.15 + item.z * 0.85;

                // The half sizes are unscaled, but because the ScaleTransform pivots on the centre
                // the element stays centred on its projected point.
                Canvas.SetLeft(visual.Element, item.x - visual.halfWidth);
                Canvas.SetTop(visual.Element, item.y - visual.halfHeight);

                // 只有前半球的项目显示阴影效果
                if (item.z >= 0.5)
                {
                    // The stored effect is assigned or removed only when an item crosses the 0.5
                    // depth line, so steady ticks do not reassign it.
                    if (visual.Element.Effect == null)
                    {
                        visual.Element.Effect = visual.shadowEffect;
                    }
                }
                else if (visual.Element.Effect != null)
                {
                    visual.Element.Effect = null;
                }
            }
        }

        private void EnsureSphereItems(int count)
        {
            // A rebuild clears every child of the canvas, including any winner grid, and creates
            // one element per index of _renderPersons, in order.
            if (!_sphereItemsDirty && _sphereItems.Count == count) return;

            _gridContainer.Children.Clear();
            _sphereItems.Clear();
            for (int i = 0; i < count; i++)
            {
                _sphereItems.Add(CreateSphereItem(_renderPersons[i]));
            }
            _sphereItemsDirty = false;
        }

        private BallVisual CreateSphereItem(LotteryItem p)
        {
            // Palette colour keyed by Id: the glow colour for photos, the text brush for names.
            var color = RenderHelpers.PaletteColor(p.Id);
            var img = RenderHelpers.LoadImage(p.ImagePath);
            var scale = FontSettings.GetZoomRatio();

            UIElement element;
            double halfWidth;
            double halfHeight;
            Effect effect;

            // A photo is used only when the mode is On and the image loads; otherwise the name is
            // shown even in photo mode.
            if (_displayStyle == Mode.On && img != null)
            {
                // 70 times the font zoom ratio, e.g. 105 at a ratio of 1.5.
                double s = IMAGE_SIZE * scale;
                var image = new Image
                {
                    Width = s,
                    Height = s,
                    Source = img,
                    Stretch = Stretch.UniformToFill,
                    Clip = RenderHelpers.CreateShape(s, s)
                };
                var grid = new Grid
                {
                    Width = s,
                    Height = s
                };
                grid.Children.Add(image);
                // Outline over the clipped photo, with corner radius half the side for round
                // photos or 14% of it otherwise; it takes no hit tests.
                grid.Children.Add(new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb(180, 255, 215, 130)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(RenderHelpers.UseRoundPhotos() ? s / 2 : s * 0.14),
                    IsHitTestVisible = false
                });
                element = grid;
                halfWidth = s / 2;
                halfHeight = s / 2;
                effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = color,
                    BlurRadius = 6,
                    ShadowDepth = 0,
                    Opacity = 0.7
                };
            }
            else
            {
                var tb = FontSettings.CreateTextBlock(p.Name, 20, new SolidColorBrush(color), 0,
                    FontWeights.Bold, TextAlignment.Center, 1.0, false);
                // Measured with unlimited space to get the natural size used for centring; 40 and
                // 20 are used when the measurement gives zero.
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double w = tb.DesiredSize.Width > 0 ? tb.DesiredSize.Width : 40;
                double h = tb.DesiredSize.Height > 0 ? tb.DesiredSize.Height : 20;
                element = tb;
                halfWidth = w / 2;
                halfHeight = h / 2;
                effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = System.Windows.Media.Colors.Black,
                    BlurRadius = 3,
                    ShadowDepth = 4,
                    Opacity = 0.4
                };
            }

            // The transform is kept in BallVisual so ticks change ScaleX and ScaleY instead of
            // creating new transforms.
            element.RenderTransformOrigin = new Point(0.5, 0.5);
            var scaleTransform = new ScaleTransform(1.0, 1.0);
            element.RenderTransform = scaleTransform;

            _gridContainer.Children.Add(element);
            return new BallVisual
            {
                Element = element,
                scaleTransform = scaleTransform,
                halfWidth = halfWidth,
                halfHeight = halfHeight,
                shadowEffect = effect
            };
        }

        /// <summary>
        /// Per-item state reused on every tick: the element, its unscaled half size for centring,
        /// its front-side shadow and its scale transform.
        /// </summary>
        private class BallVisual
        {
            public UIElement Element;
            public double halfWidth;
            public double halfHeight;
            public Effect shadowEffect;
            public ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
        }

        private void ShowWinners(bool animate = true)
        {
            // Clears the sphere or an earlier grid first; with no winners the canvas stays empty.
            _gridContainer.Children.Clear();
            if (_winners.Count == 0) return;

            int wc = _winners.Count;

            // 测量每项实际占用尺寸
            var measured = new List<(UIElement element, double w, double h)>();
            for (int i = 0; i < wc; i++)
            {
                // Each winner element is built for width 220 and measured unconstrained; a NaN or
                // zero size falls back to 220 by 120.
                var element = CreatePodiumElement(_winners[i], 220);
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double w = element.DesiredSize.Width;
                double h = element.DesiredSize.Height;
                if (double.IsNaN(w) || w <= 0) w = 220;
                if (double.IsNaN(h) || h <= 0) h = 120;
                measured.Add((element, w, h));
            }

            // Example: 5 winners with LayoutColumns 3 give 3 columns and (5+2)/3 = 2 rows; with
            // LayoutColumns 0 all 5 share one row.
            int columns = LayoutColumns > 0 ? Math.Min(LayoutColumns, wc) : wc;
            int rows = (wc + columns - 1) / columns;

            var rowHeights = new double[rows];
            var colWidths = new double[columns];

            // Each column takes the width of its widest item and each row the height of its
            // tallest, so cells line up.
            for (int i = 0; i < wc; i++)
            {
                int col = i % columns;
                int row = i / columns;
                if (measured[i].h > rowHeights[row]) rowHeights[row] = measured[i].h;
                if (measured[i].w > colWidths[col]) colWidths[col] = measured[i].w;
            }

            double gap = 14;
            double totalWidth = colWidths.Sum() + gap * (columns - 1);
            double totalHeight = rowHeights.Sum() + gap * (rows - 1);
            double margin = 20;

            double availW = Math.Max(50, _gridContainer.ActualWidth - margin * 2);
            double availH = Math.Max(50, _gridContainer.ActualHeight - margin * 2);
            double scale = 1.0;
            // The grid only shrinks: when it exceeds the area inside the 20 px margins, the
            // tighter of the width and height ratios is used.
            if (totalWidth > availW || totalHeight > availH)
            {
                scale = Math.Min(availW / totalWidth, availH / totalHeight);
            }
            if (double.IsNaN(scale) || scale <= 0) scale = 1.0;

            // A single winner is enlarged by _zoomFactor instead of the fit scale; its position
            // still uses the fit scale, and the centred transform grows it about its cell centre.
            double itemScale = _winners.Count <= 1 ? _zoomFactor : scale;
            double startX = (_gridContainer.ActualWidth - totalWidth * scale) / 2;
            double startY = (_gridContainer.ActualHeight - totalHeight * scale) / 2;
            // With 2200 ms each entrance lasts 2.2 s (never under 0.8 s) and item i starts i×250
            // ms later, since 2200/8 = 275 is capped at 250.
            double animBase = Math.Max(0.8, _animationDuration / 1000.0);
            double stagger = Math.Min(250, _animationDuration / 8.0);

            // 预先计算每行/列累积偏移
            var rowOffsets = new double[rows];
            var colOffsets = new double[columns];
            double acc = 0;
            // Offsets accumulate in scaled units, each step adding a row height or column width
            // plus the 14 px gap.
            for (int r = 0; r < rows; r++)
            {
                rowOffsets[r] = acc;
                acc += (rowHeights[r] + gap) * scale;
            }
            acc = 0;
            for (int c = 0; c < columns; c++)
            {
                colOffsets[c] = acc;
                acc += (colWidths[c] + gap) * scale;
            }

            for (int i = 0; i < wc; i++)
            {
                var (element, w, h) = measured[i];
                int col = i % columns;
                int row = i / columns;

                // Cell centre; the element is placed around it by its unscaled size, and the
                // render transform scales about that same centre.
                double centerX = startX + colOffsets[col] + colWidths[col] * scale / 2;
                double centerY = startY + rowOffsets[row] + rowHeights[row] * scale / 2;

                var scaleT = new ScaleTransform(itemScale, itemScale);
                var rotTransform = new RotateTransform(0);
                element.RenderTransform = new TransformGroup
                {
                    Children = new TransformCollection { scaleT, rotTransform }
                };
                element.RenderTransformOrigin = new Point(0.5, 0.5);

                Canvas.SetLeft(element, centerX - w / 2);
                Canvas.SetTop(element, centerY - h / 2);
                _gridContainer.Children.Add(element);

                // With animate false the elements keep the final scale and an angle of 0.
                if (animate)
                {
                    var delay = TimeSpan.FromMilliseconds(i * stagger);
                    var dur = TimeSpan.FromSeconds(animBase);
                    // Until its delayed start each element waits in the animation's first state.
                    scaleT.ScaleX = scaleT.ScaleY = 0.4 * itemScale;
                    rotTransform.Angle = -420;
                    var scaleAnim = new DoubleAnimation
                    {
                        From = 0.4 * itemScale,
                        To = itemScale,
                        Duration = dur,
                        BeginTime = delay,
                        EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                    };
                    // One animation drives both axes so width and height grow together from 40% of
                    // the final scale.
                    scaleT.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
                    scaleT.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
                    var rotAnim = new DoubleAnimation
                    {
                        From = -420,
                        To = 0,
                        Duration = dur,
                        BeginTime = delay,
                        EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                    };
                    // Over the same duration the item turns from -420° back to upright, easing
                    // out.
                    rotTransform.BeginAnimation(RotateTransform.AngleProperty, rotAnim);
                }
            }
        }

        /// <summary>
        /// 创建展台元素：有头像时为带边框的头像加姓名，否则为发光的姓名文字。
        /// </summary>
        private UIElement CreatePodiumElement(LotteryItem p, double maxWidth)
        {
            var color = RenderHelpers.PaletteColor(p.Id);
            var img = RenderHelpers.LoadImage(p.ImagePath);
            // ShowWinners passes 220, which makes s exactly 1. Smaller values are floored at 0.3.
            double s = Math.Max(0.3, maxWidth / 220.0);

            // Photo branch: a photo of side 143.5 × zoom ratio × s with gold glow and a 3 px
            // border, and the name below at 12·s.
            if (_displayStyle == Mode.On && img != null)
            {
                var sp = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center };
                double size = 143.5 * FontSettings.GetZoomRatio() * s;
                var image = new Image
                {
                    Width = size,
                    Height = size,
                    Source = img,
                    Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Clip = RenderHelpers.CreateShape(size, size),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = System.Windows.Media.Colors.Gold,
                        BlurRadius = 24,
                        ShadowDepth = 0,
                        Opacity = 0.9
                    }
                };

                var grid = new Grid
                {
                    Width = size,
                    Height = size
                };

                grid.Children.Add(image);
                grid.Children.Add(new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 215, 130)),
                    BorderThickness = new Thickness(3),
                    CornerRadius = new CornerRadius(RenderHelpers.UseRoundPhotos() ? size / 2 : size * 0.14),
                    IsHitTestVisible = false
                });

                var textBlock = CreateWinnerTextBlock(p.Name, 12 * s,
                    System.Windows.Media.Brushes.Gold, maxWidth);
                textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                textBlock.Margin = new Thickness(0, 8, 0, 0);
                textBlock.Effect = new DropShadowEffect
                {
                    Color = System.Windows.Media.Colors.Black,
                    BlurRadius = 5,
                    ShadowDepth = 2,
                    Opacity = 0.6
                };

                sp.Children.Add(grid);
                sp.Children.Add(textBlock);
                return sp;
            }
            else
            {
                // Text branch: the name at 40·s in gold, glowing in the winner's palette colour.
                var textBlock = CreateWinnerTextBlock(p.Name, 40 * s,
                    System.Windows.Media.Brushes.Gold, maxWidth);
                textBlock.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = color,
                    BlurRadius = 30,
                    ShadowDepth = 0,
                    Opacity = 0.95
                };
                return textBlock;
            }
        }

        /// <summary>
        /// 为展台项文字生成 TextBlock：不换行 + maxWidth 限制 + 过长时按比例缩小字号。
        /// </summary>
        private static TextBlock CreateWinnerTextBlock(string text, double fontSize,
            Brush brush, double maxWidth)
        {
            var tb = FontSettings.CreateTextBlock(text, fontSize, brush, maxWidth,
                FontWeights.Bold, TextAlignment.Center, 1.0, true);
            tb.TextTrimming = TextTrimming.None;
            tb.TextWrapping = TextWrapping.NoWrap;
            tb.MaxWidth = maxWidth;

            // Widths of 8 or less skip fitting. Otherwise the natural width is measured with
            // MaxWidth lifted, and wider text shrinks in proportion with 4 px to spare, never
            // below 8: natural 300 at maxWidth 220 and font 40 gives 40 × 216/300 = 28.8.
            if (maxWidth > 8)
            {
                double originalMax = tb.MaxWidth;
                tb.MaxWidth = double.PositiveInfinity;
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double natural = tb.DesiredSize.Width;
                tb.MaxWidth = originalMax;
                if (natural > maxWidth)
                {
                    double fit = (maxWidth - 4) / natural;
                    tb.FontSize = Math.Max(8, tb.FontSize * fit);
                }
                // The final measure uses the real width limit, so DesiredSize matches what
                // ShowWinners reads.
                tb.Measure(new Size(maxWidth, double.PositiveInfinity));
            }
            return tb;
        }
    }
}
