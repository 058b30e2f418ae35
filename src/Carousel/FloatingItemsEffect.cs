/*
 * Draws a lottery animation on a WPF canvas in two phases: a starfield of coloured dots drifting
 * out from the centre, with up to 15 prize names or icons circling through it, and then a grid of
 * winners with gold particle bursts. Initialize caches preset values, seeds the stars and builds a
 * 16 ms DispatcherTimer. StartBatch enters pre-lottery mode and starts that timer. EnqueueWinners
 * fills the reveal queue and raises the transition flag, so later ticks slow the stars until all
 * have settled, then stop the timer and call ShowWinners. The dot and name visuals are kept in
 * lists and reused from frame to frame, and _layersDirty tells EnsureStarfieldLayers when to
 * rebuild them.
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
using TelsaTo.WPF.Controls;
using App.Text;

namespace Carousel
{
    public class FloatingItemsEffect : ILotteryEffect
    {
		/// <summary>
		/// Multiplied by the larger canvas side and the field scale to get the drawing radius. A
		/// 1000 px wide canvas at field scale 1 gives 600 px, and Timer_Tick adds another 100 px
		/// before it recycles a star.
		/// </summary>
		private const double DefaultMaxRadiusFactor = 0.6; // scale factor for starfield reach
        
        private Canvas _containerCanvas;
		private Mode _renderMode;
        /// <summary>
        /// Replaced on every Initialize. It ticks every 16 ms on the UI thread and drives
        /// Timer_Tick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _animationTimer;
        /// <summary>
        /// True from StartBatch until the reveal settles. Timer_Tick does nothing while it is
        /// false, and OnSettingsChanged uses it to choose between flagging the layers and re-laying
        /// out the winners.
        /// </summary>
        private bool _isPrelotteryMode;
        /// <summary>
        /// Set by EnqueueWinners. It switches Timer_Tick from recycling stars to slowing them, and
        /// cuts the growth of _time to a fifth.
        /// </summary>
        private bool _isTransitioningToReveal;
        /// <summary>
        /// Grows on every tick and is never reset. It drives how far out each name visual has moved
        /// along its spoke.
        /// </summary>
        private double _time;
        /// <summary>
        /// Index of the first prize shown when there are more than 15 prizes. It advances by one on
        /// every third frame and wraps at the prize count.
        /// </summary>
        private int _nameWindowStart;
        private int _frameCounter;
        /// <summary>
        /// Winners to display in queue order. Each one is the matching _prizes instance where the
        /// Ids match, and no Id appears twice.
        /// </summary>
        private List<LotteryItem> _revealQueue = new List<LotteryItem>();
        private List<LotteryItem> _prizes = new List<LotteryItem>();

        // 缓存的效果参数
        private Dictionary<string, string> cachedThemeParams = new Dictionary<string, string>();
        /// <summary>
        /// These defaults match the fallbacks that UpdateCachedParameters passes to PresetStore.
        /// The field scale is kept as a fraction, while the preset stores it as an integer percent.
        /// </summary>
        private int cachedStarCount = 80;
        private double cachedRotationSpeed = 1.0;
        private int cachedDotSize = 3;
        private double cachedPrelotteryTurns = 1.0;
        private double cachedSingleScale = 2.2;
        private int cachedSlowDownDuration = 1500;
        private double cachedFieldScale = 1.0;
        
        // 星海专属粒子参数
        private readonly Random _starRng = new Random();
        /// <summary>
        /// Each star is paired by index with _starDots, so star i is drawn by dot i.
        /// </summary>
        private readonly List<Particle> _stars = new List<Particle>();

		// 图层元素复用，避免每帧重建 UI 树
		private readonly List<System.Windows.Shapes.Ellipse> _starDots = new List<System.Windows.Shapes.Ellipse>();
		/// <summary>
		/// Entry i shows the prize at (i + _nameWindowStart) mod the prize count, or simply prize i
		/// when there are 15 prizes or fewer.
		/// </summary>
		private readonly List<ItemVisual> _starNameUIs = new List<ItemVisual>();
		/// <summary>
		/// Starts as true so that the first drawn frame builds the layers.
		/// </summary>
		private bool _layersDirty = true;

        /// <summary>
        /// CreateStarNameVisual sets either imageView or nameBlock, and visual refers to that same
        /// element. lastName lets UpdateStarsPositions skip re-measuring when the text has not
        /// changed. scale is the RenderTransform that is rewritten on each frame.
        /// </summary>
        private class ItemVisual
        {
            public FrameworkElement visual;
            public Image imageView;
            public TextBlock nameBlock;
            public string lastName;
            public double halfWidth;
            public double halfHeight;
            public ScaleTransform scale = new ScaleTransform(1, 1);
        }

		/// <summary>
		/// A star in polar form around the canvas centre. Angle is in radians, Distance is in
		/// pixels from the centre, Speed is the number of pixels added to Distance per tick, and
		/// Size is the base diameter before scaling by distance.
		/// </summary>
		private class Particle
        {
            public double Angle { get; set; }
            public double Speed { get; set; }
            public double Distance { get; set; }
            public double Size { get; set; }
            public Color Color { get; set; }
		}

		// 预冻结背景色刷，避免每个粒子都新建可变笔刷对象
		private static readonly RadialGradientBrush[] _dotBrushes = CreateDotBrushes();
		private static readonly SolidColorBrush _burstBrush = new SolidColorBrush(Colors.Gold);

		/// <summary>
		/// Builds one frozen brush per palette colour. Each brush stays opaque out to 55% of the
		/// radius and then fades to a transparent edge, which gives soft dots. Frozen brushes can
		/// be shared by every dot, and dot i uses brush i mod the palette length.
		/// </summary>
		private static RadialGradientBrush[] CreateDotBrushes()
		{
			var colors = RenderHelpers.palette;
			var brushes = new RadialGradientBrush[colors.Length];
			for (int i = 0; i < brushes.Length; i++)
			{
				var c = colors[i];
				var brush = new RadialGradientBrush
				{
					GradientOrigin = new Point(0.5, 0.5),
					Center = new Point(0.5, 0.5),
					RadiusX = 0.5,
					RadiusY = 0.5
				};
				brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, c.R, c.G, c.B), 0.0));
				brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, c.R, c.G, c.B), 0.55));
				brush.GradientStops.Add(new GradientStop(Color.FromArgb(0, c.R, c.G, c.B), 1.0));
				brush.Freeze();
				brushes[i] = brush;
			}
			return brushes;
		}

        /// <summary>
        /// When positive, caps the number of grid columns in ShowWinners. Zero or a negative value
        /// puts every winner in a single row.
        /// </summary>
        public int LayoutColumns { get; set; } = 0;

        #region ILotteryEffect Implementation

        // Metadata
        public string EffectName => StringTable.LookupString1108();

        // Type
        public Category EffectType => Category.Slot5;

        // Lifecycle
        public void Initialize(Canvas container, List<LotteryItem> prizes, int winnerCount)
        {
            // Parameters are reloaded before the stars are seeded so that count, speed and size
            // come from the current preset. A null prize list becomes an empty list, which makes
            // StartBatch return without starting the timer.
            _containerCanvas = container;
            _prizes = prizes ?? new List<LotteryItem>();
            _renderMode = RenderHelpers.GetRenderMode();
			UpdateCachedParameters();
            
            // Initialize stars
            _stars.Clear();
            // At least 10 stars are created. Speeds fall in 2 to 8 px per tick times the rotation
            // speed, distances in 0 to 200 px, and sizes in dotSize to dotSize + 5, with a minimum
            // of 1.
            int starCount = Math.Max(10, cachedStarCount);
            for (int i = 0; i < starCount; i++)
            {
                _stars.Add(new Particle
                {
                    Angle = _starRng.NextDouble() * Math.PI * 2,
                    Speed = (2 + _starRng.NextDouble() * 6) * cachedRotationSpeed,
                    Distance = _starRng.NextDouble() * 200,
                    Size = Math.Max(1, cachedDotSize + _starRng.Next(6)),
                    Color = RenderHelpers.palette[_starRng.Next(RenderHelpers.palette.Length)]
                });
            }

            // Stopping the previous timer before replacing it keeps a repeated Initialize from
            // leaving two timers calling Timer_Tick.
            _animationTimer?.Stop();
            _animationTimer = new System.Windows.Threading.DispatcherTimer();
            _animationTimer.Interval = TimeSpan.FromMilliseconds(16);
            _animationTimer.Tick += Timer_Tick;

			// Detaching before attaching leaves exactly one handler subscribed, however often
			// Initialize runs.
			FontSettings.Changed -= OnSettingsChanged;
			FontSettings.Changed += OnSettingsChanged;
            
            // This returns without sizing anything if neither the parent nor the window has a size
            // yet. LayoutCards runs it again later.
            UpdateCanvasLayout();
        }

        private void UpdateCachedParameters()
        {
            // The preset is looked up by the numeric value of EffectType. The field scale is read
            // as an integer percent, so 150 becomes 1.5.
            cachedThemeParams = PresetStore.LoadPreset((int)EffectType);
			
            cachedStarCount = PresetStore.GetInt(cachedThemeParams, StringTable.LookupString1058(), 80);
            cachedPrelotteryTurns = PresetStore.GetDouble(cachedThemeParams, StringTable.LookupString1064(), 1.0);
            cachedDotSize = PresetStore.GetInt(cachedThemeParams, StringTable.LookupString1060(), 3);
            cachedFieldScale = PresetStore.GetInt(cachedThemeParams, StringTable.LookupString1062(), 100) / 100.0;
            cachedRotationSpeed = PresetStore.GetDouble(cachedThemeParams, StringTable.LookupString1066(), 1.0);
            cachedSingleScale = PresetStore.GetDouble(cachedThemeParams, StringTable.LookupString1040(), 2.2);
            cachedSlowDownDuration = PresetStore.GetInt(cachedThemeParams, StringTable.LookupString1024(), 1500);
        }

        /// <summary>
        /// Runs when the font settings change. It refreshes the render mode and the cached values,
        /// then updates whichever phase is currently on screen.
        /// </summary>
        private void OnSettingsChanged()
        {
            try
            {
                _renderMode = RenderHelpers.GetRenderMode();

                // 重新读取参数并更新缓存
                UpdateCachedParameters();

                if (_containerCanvas == null) return;

                // 如果处于预抽奖模式，标记图层在下一帧重建
                if (_isPrelotteryMode)
                {
                    // A rebuild lets a changed render mode switch name visuals between icons and
                    // text. A changed star count has no effect until the next Initialize, because
                    // the dots follow _stars.
                    _layersDirty = true;
                    return;
                }

                // 已揭晓状态下重新布局
                if (_revealQueue.Count > 0)
                {
                    // Winners are laid out again for the new settings, without replaying the burst
                    // and scale-up animations.
                    ShowWinners(false);
                }
            }
            catch { /* Ignore errors */ }
        }

		public void StartBatch()
        {
            // With no prizes the timer is never started. StartBatch also needs Initialize to have
            // created _animationTimer first.
            if (_prizes.Count == 0) return;
            
            _isPrelotteryMode = true;
            _isTransitioningToReveal = false;
            _layersDirty = true;
            _animationTimer.Start();
        }

        public void EnqueueWinners(List<LotteryItem> prizes)
        {
            _revealQueue.Clear();
            if (prizes != null)
            {
				foreach (var item in prizes)
                {
                    // Each winner is replaced by the entry in _prizes with the same Id when one
                    // exists, and kept as given otherwise. A later winner whose Id is already
                    // queued is dropped.
                    int index = _prizes.FindIndex(p => p.Id == item.Id);
                    var matched = index >= 0 ? _prizes[index] : item;
                    if (matched != null && !_revealQueue.Exists(p => p.Id == matched.Id))
                        _revealQueue.Add(matched);
                }
            }            
            // This only raises the flag. The reveal happens on a later tick, so it needs the timer
            // running in pre-lottery mode.
            _isTransitioningToReveal = true;
        }

        public void Stop()
        {
			FontSettings.Changed -= OnSettingsChanged;
            _animationTimer?.Stop();
            _containerCanvas?.Children.Clear();
            
            // Marking the layers dirty makes the next StartBatch rebuild them, since the canvas
            // children were just cleared.
            _starDots.Clear();
            _starNameUIs.Clear();
            _layersDirty = true;
        }

        public void LayoutCards()
        {
            UpdateCanvasLayout();
        }

		private void UpdateCanvasLayout()
        {
            if (_containerCanvas == null) return;
            
			double widthVal = 0;
            double heightVal = 0;

			// 获取父容器的尺寸
			FrameworkElement parentGrid = _containerCanvas.Parent as FrameworkElement;

            // The parent's size is preferred, and the window's size is the fallback when the
            // parent has not been measured.
            if (parentGrid != null && parentGrid.ActualWidth > 0 && parentGrid.ActualHeight > 0) {
                widthVal = parentGrid.ActualWidth;
                heightVal = parentGrid.ActualHeight;
            } else {
                var window = Window.GetWindow(_containerCanvas);
                if (window != null && window.ActualWidth > 0 && window.ActualHeight > 0) {
                    widthVal = window.ActualWidth;
                    heightVal = window.ActualHeight;
                }
            }
			
            if (widthVal <= 0 || heightVal <= 0) return; // wait for valid layout

			// 让效果元素占据大部分舞台但留边距
            double canvasWidth = Math.Max(240, Math.Min(3000, widthVal * 0.95));
            // For example, a 1920×1080 parent gives a canvas of 1824×1026. The width is clamped to
            // 240–3000 and the height to 200–2000.
            double canvasHeight = Math.Max(200, Math.Min(2000, heightVal * 0.95));

			// Update the container canvas dimensions (避免不必要的赋值触发布局抖动)
			if (double.IsNaN(_containerCanvas.Width) || Math.Abs(_containerCanvas.Width - canvasWidth) > 0.5) {
                _containerCanvas.Width = canvasWidth;
            }
			if (double.IsNaN(_containerCanvas.Height) || Math.Abs(_containerCanvas.Height - canvasHeight) > 0.5) {
                _containerCanvas.Height = canvasHeight;
            }
            
            // The canvas is centred only when it is a draggable canvas with a scope key and no
            // saved X or Y position. In every other case its position is left as it is. For the
            // 1920×1080 example, the left offset is (1920 − 1824) / 2 = 48.
            DraggableCanvas draggableCanvas = _containerCanvas as DraggableCanvas;
            if (draggableCanvas != null && !string.IsNullOrEmpty(draggableCanvas.ScopeKey))
            {
                var s = SettingsDatabase.Instance;
                string posX = s.GetSetting(StringTable.Text673() + draggableCanvas.ScopeKey + StringTable.Text674(), StringTable.StringAt4());
                string posY = s.GetSetting(StringTable.Text673() + draggableCanvas.ScopeKey + StringTable.Text675(), StringTable.StringAt4());
                
                if (string.IsNullOrEmpty(posX) || string.IsNullOrEmpty(posY))
                {
                    Canvas.SetLeft(_containerCanvas, (widthVal - canvasWidth) / 2);
                    Canvas.SetTop(_containerCanvas, (heightVal - canvasHeight) / 2);
                }
            }
		}

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (!_isPrelotteryMode || _prizes.Count == 0) return;
            
            // 转换过渡中：逐帧减速，全部收敛后切入展示画面
            if (_isTransitioningToReveal)
            {
                // 以允许的转换时长达成收敛
                double retard = Math.Pow(0.001, 16.0 / Math.Max(200, cachedSlowDownDuration));
                foreach (var s in _stars) s.Speed *= retard;
                // Initialize always creates at least 10 stars, so this check never runs over an
                // empty list.
                bool settled = _stars.All(s => s.Speed < 0.08);

                if (settled) {
                    // Leave pre-lottery mode and stop the timer before building the grid.
                    // ShowWinners sets _layersDirty, so one more tick would make
                    // EnsureStarfieldLayers clear the canvas and wipe the revealed winners.
                    _isPrelotteryMode = false;
                    // The timer is stopped here, so this final branch runs only once per reveal.
                    _animationTimer.Stop();
                    ShowWinners(true);
                    return;
                }
            }
            
            // Stars travel 100 px past the drawing radius before they restart at the centre, so
            // they leave the visible field first.
            double maxDistance = Math.Max(_containerCanvas.ActualWidth, _containerCanvas.ActualHeight) * DefaultMaxRadiusFactor * cachedFieldScale + 100;
            
            foreach (var star in _stars)
            {
                star.Distance += star.Speed;
                
                // 只在预抽奖模式下让星星回到中心
				if (!_isTransitioningToReveal && star.Distance > maxDistance) {
                    star.Distance = 0;
                    star.Angle = _starRng.NextDouble() * Math.PI * 2; // 重新随机角度
					star.Speed = (2 + _starRng.NextDouble() * 6) * cachedRotationSpeed; // 重新随机速度
                }
            }
            
            // The name orbit keeps moving during the transition, at a fifth of its normal rate.
            _time += (_isTransitioningToReveal ? 0.2 : 1.0) * cachedPrelotteryTurns;
            UpdateStarsPositions();
        }

        private void UpdateStarsPositions()
        {
            // Rebuilds the dots and name visuals only when needed. After that, this method just
            // moves the existing elements.
            EnsureStarfieldLayers();

            double centerX = _containerCanvas.ActualWidth / 2;
            double centerY = _containerCanvas.ActualHeight / 2;
            double maxDistance = Math.Max(_containerCanvas.ActualWidth, _containerCanvas.ActualHeight) * DefaultMaxRadiusFactor * cachedFieldScale;

            // 仅更新每个点的位置与属性，不重建 UI
            for (int i = 0; i < _stars.Count && i < _starDots.Count; i++)
            {
                var star = _stars[i];
                var ellipse = _starDots[i];

                double x = centerX + star.Distance * Math.Cos(star.Angle);
                // Scaling the vertical offset by 0.7 flattens the field into an ellipse.
                double y = centerY + star.Distance * Math.Sin(star.Angle) * 0.7;

                // Dots grow with distance: 0.6× at the centre and 1.6× at 260 px.
                double sizeScale = 0.6 + (star.Distance / 260);
                double starSize = star.Size * sizeScale;
                ellipse.Width = starSize;
                ellipse.Height = starSize;
                // Opacity falls from 1.0 at the centre toward 0.6 and never drops below 0.6. For
                // example, with maxDistance at 600 and a star at 400 px, the opacity is 0.6 + 0.4
                // × 0.5 = 0.8.
                ellipse.Opacity = 0.6 + 0.4 * Math.Max(0, 1 - star.Distance / (maxDistance + 200));

                Canvas.SetLeft(ellipse, x - starSize / 2);
                Canvas.SetTop(ellipse, y - starSize / 2);
            }

            // 动态待抽奖项名称：在运行期间持续更新图片和文字
            int namedCount = Math.Min(_prizes.Count, 15);
            if (namedCount == 0) return;

            // 如果有超过 15 个项目，每隔 3 帧循环滚动索引
            if (_prizes.Count > 15)
            {
                // At 16 ms per tick, the name window advances about every 48 ms.
                _frameCounter++;
                if (_frameCounter >= 3)
                {
                    _frameCounter = 0;
                    _nameWindowStart = (_nameWindowStart + 1) % _prizes.Count;
                }
            }

            for (int i = 0; i < namedCount && i < _starNameUIs.Count; i++)
            {
                var nameUI = _starNameUIs[i];
                // For example, with 20 prizes, a window start of 18 and i = 3, this shows prize (3
                // + 18) % 20 = 1.
                int prizeIdx = _prizes.Count > 15 ? (i + _nameWindowStart) % _prizes.Count : i;
                var prize = _prizes[prizeIdx];

                // The text is measured again only when it changes, so halfWidth and halfHeight
                // stay correct for centring.
                if (nameUI.nameBlock != null && nameUI.lastName != prize.Name)
                {
                    nameUI.nameBlock.Text = prize.Name;
                    nameUI.lastName = prize.Name;
                    nameUI.nameBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    nameUI.halfWidth = nameUI.nameBlock.DesiredSize.Width / 2;
                    nameUI.halfHeight = nameUI.nameBlock.DesiredSize.Height / 2;
                }

                if (nameUI.imageView != null)
                {
                    // Source is reassigned only when LoadImage returns a different object from the
                    // one already shown.
                    BitmapImage bmp = RenderHelpers.LoadImage(prize.ImagePath);
                    if (nameUI.imageView.Source != bmp)
                    {
                        nameUI.imageView.Source = bmp;
                    }
                }

                // The names sit on evenly spaced spokes. With 15 names, each spoke is 24° from the
                // next.
                double angle = i * 2 * Math.PI / namedCount;
                
                // 半径保持在星海范围内循环
                double finalR = (i * 34 + _time * 6) % (maxDistance + 100);
                double cx = centerX + finalR * Math.Cos(angle);
                double cy = centerY + finalR * Math.Sin(angle) * 0.6;

                // 让其飞出时有透视缩放效果
                double pScale = 0.5 + (finalR / 220.0);
                nameUI.scale.ScaleX = pScale;
                nameUI.scale.ScaleY = pScale;

                // Centring uses the unscaled half sizes. The scale is applied around the element's
                // centre, so the visual stays centred on (cx, cy).
                Canvas.SetLeft(nameUI.visual, cx - nameUI.halfWidth);
                Canvas.SetTop(nameUI.visual, cy - nameUI.halfHeight);
            }
        }

        private void EnsureStarfieldLayers()
        {
			// One dot per star made in Initialize, so a star count changed during a draw takes
			// effect at the next Initialize.
			int starCount = _stars.Count;
            int namedCount = Math.Min(_prizes.Count, 15);

			// Rebuild only when flagged dirty or when the star count or name count no longer
			// matches. The name count must be computed here exactly as in UpdateStarsPositions,
			// or the layers are rebuilt on every frame.
			if (!_layersDirty && _starDots.Count == starCount && _starNameUIs.Count == namedCount)
                return;

            _containerCanvas.Children.Clear();
            _starDots.Clear();
            _starNameUIs.Clear();

			for (int idx = 0; idx < starCount; idx++)
            {
                var ellipse = new System.Windows.Shapes.Ellipse();
                // Dot fills cycle through the frozen brushes by index.
                ellipse.Fill = _dotBrushes[idx % _dotBrushes.Length];
                ellipse.Width = 4;
                ellipse.Height = 4;
                _containerCanvas.Children.Add(ellipse);
                _starDots.Add(ellipse);
            }

            for (int i = 0; i < namedCount; i++)
            {
                // Visuals are built from the first prizes. UpdateStarsPositions then swaps in text
                // and images as the name window moves.
                var nameUI = CreateStarNameVisual(_prizes[i], RenderHelpers.palette[i % RenderHelpers.palette.Length]);
                _containerCanvas.Children.Add(nameUI.visual);
                _starNameUIs.Add(nameUI);
            }

            _layersDirty = false;
        }

        private ItemVisual CreateStarNameVisual(LotteryItem prize, Color color)
        {
            var ui = new ItemVisual();
            BitmapImage bmp = RenderHelpers.LoadImage(prize.ImagePath);

            // 启用图片显示且有图片时显示圆形小图；否则显示带颜色的文字。
            if (_renderMode == Mode.On && bmp != null)
            {
                // Icons are 26 px times the font zoom ratio and are clipped by the helper shape.
                double iconSize = 26 * FontSettings.GetZoomRatio();
                var picture = new Image
                {
                    Width = iconSize,
                    Height = iconSize,
                    Source = bmp,
                    Stretch = Stretch.UniformToFill,
                    Clip = RenderHelpers.CreateShape(iconSize, iconSize),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                ui.visual = picture;
                ui.imageView = picture;
                ui.halfWidth = iconSize / 2;
                ui.halfHeight = iconSize / 2;
            }
            else
            {
                // Used when images are off or the prize has no image. This is 20 pt bold text with
                // a shadow in the same colour.
                var text = FontSettings.CreateTextBlock(prize.Name, 20, new SolidColorBrush(color), 0, FontWeights.Bold, TextAlignment.Center, 1.0, false);
                text.Effect = new DropShadowEffect { Color = color, BlurRadius = 6, ShadowDepth = 1, Opacity = 0.7 };
                text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                ui.visual = text;
                ui.nameBlock = text;
                ui.lastName = prize.Name;
                ui.halfWidth = text.DesiredSize.Width / 2;
                ui.halfHeight = text.DesiredSize.Height / 2;
            }
            // Centring the transform origin makes the per-frame scaling grow and shrink around the
            // element's middle.
            ui.visual.RenderTransformOrigin = new Point(0.5, 0.5);
            ui.visual.RenderTransform = ui.scale;
            return ui;
        }

        private void ShowWinners(bool shouldAnimateShine = true)
        {
            // Clearing removes the starfield dots as well. Setting dirty means that any later
            // starfield frame rebuilds them. With an empty queue, the canvas stays blank.
            _containerCanvas.Children.Clear();
            _layersDirty = true;

            if (_revealQueue.Count == 0) return;

            int totalItems = _revealQueue.Count;
            var itemData = new List<(UIElement item, double width, double height)>();

            for (int i = 0; i < totalItems; i++)
            {
                // Each winner is measured at its natural size. A size that is missing or zero
                // falls back to 220×120.
                var itemContainer = CreateWinnerItem(_revealQueue[i], 220);
                itemContainer.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double w = itemContainer.DesiredSize.Width;
                double h = itemContainer.DesiredSize.Height;
                if (double.IsNaN(w) || w <= 0) w = 220;
                if (double.IsNaN(h) || h <= 0) h = 120;
                itemData.Add((itemContainer, w, h));
            }

            // 网格布局防重叠
            int cols = LayoutColumns > 0 ? Math.Min(LayoutColumns, totalItems) : totalItems;
            int rows = (totalItems + cols - 1) / cols;

            // 计算每行每列所占用的最宽最高尺寸，从而为各个列和行分配完全不重叠的区间
            double[] rowHeights = new double[rows];
            double[] colWidths = new double[cols];
            for (int i = 0; i < totalItems; i++)
            {
                int c = i % cols;
                int r = i / cols;
                if (itemData[i].height > rowHeights[r]) rowHeights[r] = itemData[i].height;
                if (itemData[i].width > colWidths[c]) colWidths[c] = itemData[i].width;
            }

            // 计算整个矩阵的总尺寸
            double totalW = colWidths.Sum() + (14 * (cols - 1));
            double totalH = rowHeights.Sum() + (14 * (rows - 1));

            // 设定边距 20px
            double padding = 20;
            double availW = Math.Max(50, _containerCanvas.ActualWidth - padding * 2);
            double availH = Math.Max(50, _containerCanvas.ActualHeight - padding * 2);

            double scaleFactor = 1.0;
            // The grid is only ever shrunk to fit, never enlarged. For example, a 1200 px wide
            // grid in 960 px of available width gets 0.8.
            if (totalW > availW || totalH > availH)
            {
                scaleFactor = Math.Min(availW / totalW, availH / totalH);
            }
            if (double.IsNaN(scaleFactor) || scaleFactor <= 0) scaleFactor = 1.0;

            // A single winner is drawn at the preset single scale instead of the fit factor. The
            // transform origin is centred, so it still stays centred in its cell.
            double itemScale = (totalItems <= 1) ? cachedSingleScale : scaleFactor;

            // 重新以缩放后的尺寸计算几何中心布局
            double startX = (_containerCanvas.ActualWidth - totalW * scaleFactor) / 2;
            double startY = (_containerCanvas.ActualHeight - totalH * scaleFactor) / 2;

            double delayMsStep = 180;
            double[] scaledRowY = new double[rows];
            double[] scaledColX = new double[cols];
            double cumulativeY = 0;
            for (int r = 0; r < rows; r++)
            {
                scaledRowY[r] = cumulativeY;
                cumulativeY += (rowHeights[r] + 14) * scaleFactor;
            }
            double cumulativeX = 0;
            for (int c = 0; c < cols; c++)
            {
                scaledColX[c] = cumulativeX;
                cumulativeX += (colWidths[c] + 14) * scaleFactor;
            }

            // 将各个奖品依次摆放在整齐的网格单元格中央，绝对无重叠
            for (int i = 0; i < totalItems; i++)
            {
                var (itemContainer, width, height) = itemData[i];
                
                int col = i % cols;
                int row = i / cols;

                // 单元格正中心坐标
                double x = startX + scaledColX[col] + colWidths[col] * scaleFactor / 2;
                double y = startY + scaledRowY[row] + rowHeights[row] * scaleFactor / 2;

                // 应用透明度和缩放动画
                var scaleTransform = new ScaleTransform(itemScale, itemScale);
                itemContainer.RenderTransform = scaleTransform;
                itemContainer.RenderTransformOrigin = new Point(0.5, 0.5);
                
                Canvas.SetLeft(itemContainer, x - width / 2);
                Canvas.SetTop(itemContainer, y - height / 2);
                _containerCanvas.Children.Add(itemContainer);

                // ===== 星体喷射流光（炸开喷出，然后向四周飘散淡出）=====
                if (shouldAnimateShine)
                {
                    // Each winner emits 30 gold particles from its cell centre, flying in random
                    // directions.
                    int starCount = 30;
                    for (int s = 0; s < starCount; s++)
                    {
                        double angle = _starRng.NextDouble() * Math.PI * 2;
                        // 炸开飞向外部的范围 50 到 190
                        double distance = (50 + _starRng.NextDouble() * 140) * scaleFactor; 
                        double starSize = 4 + _starRng.Next(5);

                        var starEllipse = new System.Windows.Shapes.Ellipse
                        {
                            Width = starSize,
                            Height = starSize,
                            Fill = _burstBrush,
                            Effect = new DropShadowEffect { Color = Colors.Gold, BlurRadius = 8, ShadowDepth = 0, Opacity = 0.9 }
                        };

                        Canvas.SetLeft(starEllipse, x - starSize / 2);
                        Canvas.SetTop(starEllipse, y - starSize / 2);
                        _containerCanvas.Children.Add(starEllipse);

                        // 基于 TranslateTransform 的动画方法
                        var translate = new TranslateTransform();
                        starEllipse.RenderTransform = translate;

                        var starDuration = TimeSpan.FromSeconds(0.8 + _starRng.NextDouble() * 0.5);
                        // Winner i's burst starts i × 180 ms after the first, in the same order as
                        // the scale-up.
                        TimeSpan itemStartTime = TimeSpan.FromMilliseconds(i * delayMsStep);

                        // 飞行动画：由迸发飞向指定坐标
                        var animX = new DoubleAnimation(0, distance * Math.Cos(angle), starDuration)
                        {
                            BeginTime = itemStartTime,
                            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                        };
                        // Vertical travel is flattened by 0.7, matching the starfield's elliptical
                        // shape.
                        var animY = new DoubleAnimation(0, distance * 0.7 * Math.Sin(angle), starDuration)
                        {
                            BeginTime = itemStartTime,
                            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                        };

                        // 飞行同时淡出
                        var animOpacity = new DoubleAnimation(1, 0, starDuration)
                        {
                            BeginTime = itemStartTime
                        };

                        translate.BeginAnimation(TranslateTransform.XProperty, animX);
                        translate.BeginAnimation(TranslateTransform.YProperty, animY);
                        starEllipse.BeginAnimation(UIElement.OpacityProperty, animOpacity);
                    }
                }

                // 为每个抽出来的奖品设定逐一绽放展现（冲出时轻微缩放展露）
                if (shouldAnimateShine)
                {
                    // This uses the same delay as the burst, so each item and its particles begin
                    // together.
                    TimeSpan delayMs = TimeSpan.FromMilliseconds(i * delayMsStep);
                    // Until its delayed start each item waits at its starting scale.
                    scaleTransform.ScaleX = scaleTransform.ScaleY = 0.3 * itemScale;

                    var scaleUpAnim = new DoubleAnimation
                    {
                        From = 0.3 * itemScale,
                        To = itemScale,
                        Duration = TimeSpan.FromSeconds(1),
                        BeginTime = delayMs,
                        EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
                    };

                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleUpAnim);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleUpAnim);
                }
            }
        }

		// 单个奖项在揭晓时的呈现。
		// 开启图片显示且有图片时以更大的图片作为展示主角；否则(或无图片)使用高亮字。
		private UIElement CreateWinnerItem(LotteryItem prize, double itemWidth)
		{
			// The colour comes from the prize Id and is used only for the text-only shadow.
			Color color = RenderHelpers.PaletteColor(prize.Id);
			BitmapImage bmp = RenderHelpers.LoadImage(prize.ImagePath);
			// 按传入的卡片宽度估算缩放比例
			double uiScale = Math.Max(0.3, itemWidth / 220.0);
			if (_renderMode == Mode.On && bmp != null)
			{
				var panel = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center };
				// The image side is 143.5 px times the zoom ratio times uiScale. The name appears
				// below it in smaller gold text.
				double imageSize = 143.5 * FontSettings.GetZoomRatio() * uiScale;
				var picture = new Image
				{
					Width = imageSize,
					Height = imageSize,
					Source = bmp,
					Stretch = Stretch.UniformToFill,
					HorizontalAlignment = HorizontalAlignment.Center,
					Clip = RenderHelpers.CreateShape(imageSize, imageSize),
					Effect = new DropShadowEffect { Color = Colors.Gold, BlurRadius = 24, ShadowDepth = 0, Opacity = 0.9 }
				};
				var nameText = CreateItemLabel(prize.Name, 12 * uiScale, Brushes.Gold, itemWidth);
				nameText.HorizontalAlignment = HorizontalAlignment.Center;
				nameText.Margin = new Thickness(0, 8, 0, 0);
				nameText.Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 5, ShadowDepth = 2, Opacity = 0.6 };
				panel.Children.Add(picture);
				panel.Children.Add(nameText);
				return panel;
			}
			else
			{
				// Without an image, the name is shown as large gold text with a glow in the
				// prize's colour.
				var text = CreateItemLabel(prize.Name, 40 * uiScale, Brushes.Gold, itemWidth);
				text.Effect = new DropShadowEffect { Color = color, BlurRadius = 30, ShadowDepth = 0, Opacity = 0.95 };
				return text;
			}
		}

		// 高亮奖项标签：不换行、限制最大宽度、按卡片宽度自适应缩小字号，避免名称过长时文字超出显示区域。
		private static TextBlock CreateItemLabel(string text, double fontSize, Brush brush, double maxWidth)
		{
			// The label is measured with no width limit, and the font size is reduced in
			// proportion if the text would overflow. For example, with maxWidth 220 and a measured
			// width of 300, the ratio is 216 / 300 = 0.72, so a 40 pt font becomes 28.8 pt. The
			// font size never goes below 8.
			var label = FontSettings.CreateTextBlock(text, fontSize, brush, maxWidth, FontWeights.Bold, TextAlignment.Center, 1.0, true);
			label.TextTrimming = TextTrimming.None;
			label.TextWrapping = TextWrapping.NoWrap;
			label.MaxWidth = maxWidth;
			if (maxWidth > 8)
			{
				double originalMax = label.MaxWidth;
				label.MaxWidth = double.PositiveInfinity;
				label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				double desired = label.DesiredSize.Width;
				label.MaxWidth = originalMax;
				if (desired > maxWidth)
				{
					double ratio = (maxWidth - 4) / desired;
					label.FontSize = Math.Max(8, label.FontSize * ratio);
				}
				// The final measure uses the width limit, so DesiredSize reflects the reduced
				// font.
				label.Measure(new Size(maxWidth, double.PositiveInfinity));
			}
			return label;
		}

        #endregion
    }
}
