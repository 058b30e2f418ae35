/*
 * Runs a lottery reveal on a WPF Canvas in two phases. While running, a DispatcherTimer repeatedly
 * picks a random batch of candidates and writes them into a fixed set of reusable grid slots. When
 * winners arrive, the timer stops and the winners are laid out as new elements, optionally with a
 * pop-in scale animation. Both phases share LayoutGrid, which measures every name, sizes columns
 * and rows, can grow the canvas up to the work area, then fills slots or creates elements.
 * Initialize must run before StartBatch, and FontSettings.Changed reloads spacing, image scale and
 * column count until Stop unhooks it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using App.Text;

namespace Carousel
{
    /// <summary>
    /// 揭晓效果：候选名在网格中随机跳动，停止后在网格中展示中奖者
    /// </summary>
    public class RevealEffect : ILotteryEffect
    {
        #region 属性
        /// <summary>
        /// 开始序号
        /// </summary>
        public int WinnerNumberStart { get; set; } = 0;
        /// <summary>
        /// 效果名称
        /// </summary>
        public string EffectName => StringTable.Text639();

        /// <summary>
        /// 效果类型
        /// </summary>
        public Category EffectType => Category.Slot0;
        #endregion

        #region 字段
        /// <summary>
        /// Set by Initialize; the methods that use `_canvas!` assume Initialize has already run.
        /// </summary>
        private Canvas? _canvas;
        private List<LotteryItem> _candidates = new List<LotteryItem>();
        private Mode _themeMode;
        /// <summary>
        /// Number of candidates shown at once while running. Initialize clamps it to 1..10 and uses
        /// 3 when the winner count is zero or negative, so 0 gives 3 and 25 gives 10.
        /// </summary>
        private int _slotCount = 3;
        /// <summary>
        /// Zero means one row with as many columns as items; LayoutGrid then uses the item count,
        /// and a positive value is capped at that count.
        /// </summary>
        private int _columns;
        private bool _showPopIn = true;
        private int _popInDurationMs = 450;
        /// <summary>
        /// Gaps are stored unscaled; LayoutGrid multiplies them by the image scale in the photo
        /// theme or by the font ratio in the text theme.
        /// </summary>
        private double _columnGap;
        private double _rowGap;
        private double _imageScale = 1.0;
        /// <summary>
        /// Kept after the reveal so a configuration change can redraw the winners with the new
        /// style.
        /// </summary>
        private List<LotteryItem> _winnerPersons = new List<LotteryItem>();
        private Dictionary<string, string> _effectConfig = new Dictionary<string, string>();
        private DispatcherTimer? _stepTimer;
        /// <summary>
        /// True between StartBatch and EnqueueWinners; StepCandidates does nothing while it is
        /// false, so a late tick cannot redraw the grid.
        /// </summary>
        private bool _isRunning;

        private readonly Random _random = new Random();
        /// <summary>
        /// Last candidate index per slot, with -1 meaning none yet; it lets each slot avoid showing
        /// the same candidate twice in a row.
        /// </summary>
        private readonly List<int> _currentIndexes = new List<int>();

        // 已创建的"候选看板"元素列表（每轮只创建一次，抽奖时就地改内容）
        private readonly List<RevealSlot> _dashboardVisuals = new List<RevealSlot>();
        /// <summary>
        /// Forces EnsureDashboard to recreate the slots on the next step even when the count is
        /// unchanged.
        /// </summary>
        private bool _dashboardDirty = true;
        #endregion

        #region ILotteryEffect
        /// <summary>
        /// 显示列数（0 表示与当前人数相同）
        /// </summary>
        public int DisplayColumns { get; set; } = 0;

        /// <summary>
        /// 初始化效果
        /// </summary>
        public void Initialize(Canvas canvas, List<LotteryItem> candidates, int winnerCount)
        {
            _canvas = canvas;
            // A null list becomes empty, so StartBatch returns without starting the timer.
            _candidates = candidates ?? new List<LotteryItem>();
            _themeMode = RenderHelpers.GetRenderMode();
            _slotCount = Math.Max(1, Math.Min(winnerCount <= 0 ? 3 : winnerCount, 10));
            // A negative DisplayColumns is treated as 0; LoadDisplayColumns may then replace the
            // value with a stored one.
            _columns = Math.Max(0, this.DisplayColumns);

            LoadDisplayColumns();

            // The preset is keyed by the numeric value of the effect type.
            _effectConfig = PresetStore.LoadPreset((int)EffectType);
            _showPopIn = PresetStore.GetBool(_effectConfig, StringTable.LookupString1011(), true);
            _popInDurationMs = PresetStore.GetInt(_effectConfig, StringTable.LookupString1013(), 450);

            // Both loaders reset their values to defaults before reading, so a failed read leaves
            // defaults rather than stale values.
            LoadConfig();
            LoadSpacing();

            // Removing the handler before adding it keeps a repeated `Initialize` from attaching
            // it twice, which would rebuild the grid twice per change. `Stop` removes it again.
            FontSettings.Changed -= OnConfigurationChanged;
            FontSettings.Changed += OnConfigurationChanged;

            // Stopping the previous timer before replacing it keeps an earlier Initialize from
            // leaving a timer that still ticks.
            _stepTimer?.Stop();
            // Step interval comes from the preset, 70 ms by default.
            _stepTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(PresetStore.GetInt(_effectConfig, StringTable.LookupString1008(), 70))
            };
            _stepTimer.Tick += OnStepTick;
        }

        /// <summary>
        /// 开始跳动（候选名内容持续更换）
        /// </summary>
        public void StartBatch()
        {
            // With no candidates nothing is shown and the timer stays stopped.
            if (_candidates.Count == 0) return;

            _isRunning = true;
            // Cleared so every slot starts at -1 and its first pick may be any candidate.
            _currentIndexes.Clear();
            // The `!` relies on Initialize having created the timer.
            _stepTimer!.Start();
            StepCandidates(); // 立即刷新一次
        }

        /// <summary>
        /// 停止跳动并显示中奖者
        /// </summary>
        public void EnqueueWinners(List<LotteryItem> selected)
        {
            // The timer is stopped and the flag cleared before drawing, so a tick already queued
            // finds `_isRunning` false and cannot overwrite the winners.
            _stepTimer?.Stop();
            _isRunning = false;

            var winners = new List<LotteryItem>();
            if (selected != null)
            {
                foreach (var winner in selected)
                {
                    // Prefers the candidate with the same Id, so the shown name and image come
                    // from the candidate list; an unknown Id falls back to the passed item.
                    var candidate = _candidates.Find(x => x.Id == winner.Id) ?? winner;
                    // Duplicates by Id are dropped, so a selection of A, A, B shows two winners.
                    if (candidate != null && !winners.Exists(x => x.Id == candidate.Id))
                        winners.Add(candidate);
                }
            }
            _winnerPersons = winners;

            // A null or empty selection leaves a cleared canvas.
            ShowChosenWinners(winners);
        }

        /// <summary>
        /// 清理效果
        /// </summary>
        public void Stop()
        {
            _stepTimer?.Stop();
            // Canvas and slot list are cleared together and marked dirty so the next run rebuilds
            // slots instead of positioning ones no longer on the canvas.
            _canvas?.Children.Clear();
            _dashboardVisuals.Clear();
            _dashboardDirty = true;
            _currentIndexes.Clear();
            FontSettings.Changed -= OnConfigurationChanged;
        }
        #endregion

        #region 配置加载
        /// <summary>
        /// Handler for FontSettings.Changed: reloads the three settings and redraws whichever phase
        /// is showing; any exception is swallowed so a bad setting cannot break the display.
        /// </summary>
        private void OnConfigurationChanged()
        {
            try
            {
                LoadConfig();
                LoadSpacing();
                LoadDisplayColumns();
                if (_isRunning)
                {
                    // 抽奖中：重建看板并刷新跳动
                    _dashboardDirty = true;
                    StepCandidates();
                }
                else if (_winnerPersons.Count > 0)
                {
                    // 已出奖：按新样式重建中奖展示
                    ShowChosenWinners(_winnerPersons);
                }
            }
            catch { }
        }

        /// <summary>
        /// 加载图片缩放配置
        /// </summary>
        private void LoadConfig()
        {
            // Default 1.0 is kept when the setting is missing, unparsable or the read throws.
            _imageScale = 1.0;
            try
            {
                string scaleStr = SettingsDatabase.Instance.GetSetting(StringTable.LookupString1101() + FontSettings.Scope, StringTable.LookupString1023());
                // Clamped to 0.5 at the low end and to FontSettings.GetMaxZoom at the high end, so
                // a stored 0.2 becomes 0.5.
                if (double.TryParse(scaleStr, out double scale))
                    _imageScale = Math.Max(0.5, Math.Min(FontSettings.GetMaxZoom(), scale));
            }
            catch { }
        }

        /// <summary>
        /// 加载列间距与行间距（逗号分隔）
        /// </summary>
        private void LoadSpacing()
        {
            _columnGap = 0.0;
            _rowGap = 0.0;
            try
            {
                // The setting holds "columnGap,rowGap": "12,8" gives 12 and 8, while "12" gives a
                // column gap of 12 and a row gap of 0. A failed TryParse writes 0, and an
                // exception from the read or split leaves both gaps at 0.
                string[] parts = SettingsDatabase.Instance.GetSetting(StringTable.GetString1155() + FontSettings.Scope, StringTable.GetString1156()).Split(',');
                if (parts.Length != 0)
                    double.TryParse(parts[0], out _columnGap);
                if (parts.Length > 1)
                    double.TryParse(parts[1], out _rowGap);
                // Negative stored gaps are clamped to 0.
                _columnGap = Math.Max(0.0, _columnGap);
                _rowGap = Math.Max(0.0, _rowGap);
            }
            catch { }
        }

        /// <summary>
        /// 读取"每人显示列数"配置
        /// </summary>
        private void LoadDisplayColumns()
        {
            try
            {
                // The prize number is parsed out of the current scope, with a fallback string when
                // the scope is null.
                int num = ExtractPrizeNumber(FontSettings.Scope ?? StringTable.StringAt4());
                // Without a prize number the current `_columns` value is kept.
                if (num <= 0) return;
                var db = SettingsDatabase.Instance;
                DataTable dt = db.QueryDataTable(StringTable.GetString1224(),
                    new Dictionary<string, object> { { StringTable.StringAt339(), num } });
                // Only a non-null value in the first row is used, and a negative value is clamped
                // to 0.
                if (dt.Rows.Count > 0 && dt.Rows[0][StringTable.StringAt297()] != DBNull.Value)
                    _columns = Math.Max(0, Convert.ToInt32(dt.Rows[0][StringTable.StringAt297()]));
            }
            catch { }
        }

        /// <summary>
        /// Finds the first ordinal occurrence of the marker and parses the digits immediately after
        /// it, so "12x" following the marker yields 12. An empty scope, a missing marker, no
        /// digits, or a number too large for int all return -1.
        /// </summary>
        private static int ExtractPrizeNumber(string scope)
        {
            if (string.IsNullOrEmpty(scope)) return -1;
            int idx = scope.IndexOf(StringTable.StringAt344(), StringComparison.Ordinal);
            if (idx < 0) return -1;
            int start = idx + StringTable.StringAt344().Length;
            int end = start;
            while (end < scope.Length && char.IsDigit(scope[end])) end++;
            return (end > start && int.TryParse(scope.Substring(start, end - start), out var v)) ? v : -1;
        }
        #endregion

        #region 计时器回调
        private void OnStepTick(object? sender, EventArgs e)
        {
            StepCandidates();
        }

        private void StepCandidates()
        {
            // Also guards ticks arriving after EnqueueWinners or before StartBatch.
            if (!_isRunning || _candidates.Count == 0) return;

            // Pads the index list to the slot count with -1; extra entries beyond the count are
            // simply not read.
            while (_currentIndexes.Count < _slotCount)
                _currentIndexes.Add(-1);

            // 固定同时展示的候选人数量，每轮随机抽一批
            var candidateList = new List<LotteryItem>(_slotCount);
            // Each slot only avoids its own previous candidate, so two slots may show the same
            // person at once; with 2 candidates and 3 slots this always happens.
            for (int i = 0; i < _slotCount; i++)
            {
                int idx = GetNextRandomIndex(_currentIndexes[i]);
                _currentIndexes[i] = idx;
                candidateList.Add(_candidates[idx]);
            }
            // reuseItems makes LayoutGrid update the existing slots in place instead of adding new
            // elements on every tick.
            LayoutGrid(candidateList, showWinner: false, out _, reuseItems: true);
        }
        #endregion

        #region 取值工具
        /// <summary>
        /// 根据名字长度计算字号系数（短名较大，长名较小）
        /// </summary>
        private double GetNameFontScale(string? name)
        {
            // Null or empty names count as length 0. Examples: 3 characters give 1.00, 4 give
            // 0.85, 6 give 0.72, 8 give 0.60.
            int len = string.IsNullOrEmpty(name) ? 0 : name.Length;
            if (len <= 3) return 1.00;
            if (len <= 5) return 0.85;
            if (len <= 7) return 0.72;
            return 0.60;
        }

        /// <summary>
        /// 抽取下一个候选下标，与上一个不同（总人数大于1时）
        /// </summary>
        private int GetNextRandomIndex(int previous)
        {
            // With one candidate the loop below could never find a different index, so 0 is
            // returned directly. Callers guarantee at least one candidate.
            if (_candidates.Count == 1) return 0;
            int next;
            do
            {
                // Redraws until the result differs from the previous one; a previous of -1 accepts
                // the first draw.
                next = _random.Next(_candidates.Count);
            } while (next == previous);
            return next;
        }
        #endregion

        #region 展示
        /// <summary>
        /// 最终中奖上墙
        /// </summary>
        private void ShowChosenWinners(List<LotteryItem> winners)
        {
            _canvas!.Children.Clear();
            if (winners == null || winners.Count == 0) return;

            // showWinner true with reuse false creates new elements and adds them to the cleared
            // canvas.
            List<UIElement> elements = LayoutGrid(winners, true, out _, false);
            if (!_showPopIn) return;

            foreach (UIElement element in elements)
            {
                // Centre origin makes each element grow from its cell centre rather than its
                // top-left corner.
                element.RenderTransformOrigin = new Point(0.5, 0.5);
                // Scales from 0.7 to 1.25 with a slight overshoot; with the default fill behaviour
                // the element keeps the final 1.25 scale. Duration is at least 100 ms, so a
                // configured 50 becomes 100.
                var scaleAnim = new DoubleAnimation { From = 0.7, To = 1.25, Duration = TimeSpan.FromMilliseconds(Math.Max(100, _popInDurationMs)), EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.4 } };
                // Starting the transform at 0.7 matches the animation's From value, so no
                // full-size frame appears first.
                var scaleTransform = new ScaleTransform(0.7, 0.7);
                element.RenderTransform = scaleTransform;
                // The same animation drives both axes for a uniform scale.
                scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
                scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
            }
        }

        /// <summary>
        /// 将候选名以网格布局排布在画布中央
        /// </summary>
        private List<UIElement> LayoutGrid(List<LotteryItem> persons, bool showWinner, out double columnWidth, bool reuseItems = false)
        {
            var elements = new List<UIElement>();
            // At least 1 so the column and row arithmetic never divides by zero; an empty list
            // still produces no elements.
            int count = Math.Max(1, persons.Count);
            if (reuseItems && !showWinner)
                EnsureDashboard(count);

            // Minimum 300 by 200 gives a usable size before the canvas has been rendered and its
            // actual size is still 0.
            double canvasWidth = Math.Max(_canvas!.ActualWidth, 300);
            // Example: 7 items with `_columns` 3 gives 3 columns and (7+2)/3 = 3 rows; with
            // `_columns` 0 it gives 7 columns in 1 row.
            int columns = _columns > 0 ? Math.Min(_columns, count) : count;
            int rows = (count + columns - 1) / columns;
            double canvasHeight = Math.Max(_canvas.ActualHeight, 200);
            double columnGap = Math.Max(0, _columnGap);
            double rowGap = Math.Max(0, _rowGap);
            double maxItemWidth = 0;
            double maxItemHeight = 0;
            // The photo theme uses larger text for winners; the text theme uses 28, the same base
            // as CreateTextCandidateElement, so measurement matches the element drawn.
            double fontSize = _themeMode == Mode.On ? (showWinner ? 46 : 36) : 28;
            double paddingX = _themeMode == Mode.On ? 12 : 30;
            double paddingY = _themeMode == Mode.On ? 12 : 18;

            if (_themeMode == Mode.On)
            {
                columnGap *= _imageScale;
                rowGap *= _imageScale;
            }
            else
            {
                // Font ratio is floored at 0.1 so gaps and padding never collapse to zero.
                double ratio = Math.Max(0.1, FontSettings.FontRatio);
                columnGap *= ratio;
                rowGap *= ratio;
                paddingX *= ratio;
                paddingY *= ratio;
            }

            // 照片主题：按行数扩展画布高度（不超过工作区）
            if (_themeMode == Mode.On)
            {
                // Each row needs image plus 80 for text. Example: 2 rows, scale 1, running, row
                // gap 10 gives 2*360+10+20 = 750. The height is capped at the larger of the work
                // area and the current height, and the canvas only ever grows.
                double imageSize = (showWinner ? 300 : 280) * _imageScale;
                double neededHeight = rows * (imageSize + 80) + rowGap * (rows - 1) + 20;
                double maxHeight = Math.Max(SystemParameters.WorkArea.Height, canvasHeight);
                neededHeight = Math.Min(neededHeight, maxHeight);
                if (neededHeight > canvasHeight)
                {
                    canvasHeight = neededHeight;
                    _canvas.Height = neededHeight;
                }
            }

            // Row height drives image sizing; with one row it is the whole canvas. Example: height
            // 750, gap 10, 2 rows gives (750-10)/2 = 370.
            double rowHeight = canvasHeight;
            if (_themeMode == Mode.On && rows > 1)
                rowHeight = Math.Max(60, (canvasHeight - rowGap * (rows - 1)) / rows);

            // With WinnerNumberStart above 0 each name is prefixed by its position number, so a
            // start of 5 numbers items 5, 6, 7.
            var texts = new List<string>(persons.Count);
            for (int i = 0; i < persons.Count; i++)
            {
                texts.Add(WinnerNumberStart > 0
                    ? (WinnerNumberStart + i).ToString(StringTable.GetString1222()) + StringTable.GetString1225() + persons[i].Name
                    : persons[i].Name);
            }

            // 测量最大单元尺寸
            for (int i = 0; i < persons.Count; i++)
            {
                LotteryItem person = persons[i];
                double scale = GetNameFontScale(person.Name);
                TextBlock probe = FontSettings.CreateTextBlock(texts[i], fontSize * scale, Brushes.White, 0, null, TextAlignment.Center, 1, true);
                // Measuring with infinite space gives the natural size of the text so the widest
                // and tallest item set the cell size.
                probe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double textWidth = probe.DesiredSize.Width;
                double textHeight = probe.DesiredSize.Height;
                double itemWidth = textWidth;
                double itemHeight = textHeight;
                if (_themeMode == Mode.On)
                {
                    // Image size is also limited by what remains of the row after the text and 20
                    // of spacing, floored at 60.
                    double imageSize = Math.Min((showWinner ? 300 : 280) * _imageScale, Math.Max(60, rowHeight - textHeight - 20));
                    itemWidth = Math.Max(imageSize, textWidth);
                    itemHeight = imageSize + textHeight + 10;
                }
                maxItemWidth = Math.Max(maxItemWidth, itemWidth);
                maxItemHeight = Math.Max(maxItemHeight, itemHeight);
            }

            // 文字主题：按列数扩展画布宽度（不超过工作区）
            if (_themeMode != Mode.On)
            {
                // Text theme widens the canvas to fit. Example: widest item 100, padding 30, 3
                // columns, gap 10 gives 130*3+20+20 = 430, capped at the larger of the work area
                // width and the current width.
                double neededWidth = (maxItemWidth + paddingX) * columns + columnGap * (columns - 1) + 20;
                double maxWidth = Math.Max(SystemParameters.WorkArea.Width, canvasWidth);
                neededWidth = Math.Min(neededWidth, maxWidth);
                if (neededWidth > canvasWidth)
                {
                    canvasWidth = neededWidth;
                    _canvas.Width = neededWidth;
                }
            }

            // Columns start at widest item plus padding. If the grid is too wide they shrink
            // equally, floored at 60: canvas 400, 3 columns of 150, gap 10 gives 470, so each
            // becomes (400-20)/3 ≈ 126.7.
            columnWidth = Math.Min(maxItemWidth + paddingX, canvasWidth);
            double gridWidth = columnWidth * columns + columnGap * (columns - 1);
            if (gridWidth > canvasWidth)
            {
                columnWidth = Math.Max(60, (canvasWidth - columnGap * (columns - 1)) / columns);
                gridWidth = columnWidth * columns + columnGap * (columns - 1);
            }
            double offsetX = (canvasWidth - gridWidth) / 2;

            // Cell height follows the same shrink rule as columns, with a floor of 40.
            double cellHeight = Math.Min(maxItemHeight + paddingY, canvasHeight);
            double gridHeight = cellHeight * rows + rowGap * (rows - 1);
            if (gridHeight > canvasHeight)
            {
                cellHeight = Math.Max(40, (canvasHeight - rowGap * (rows - 1)) / rows);
                gridHeight = cellHeight * rows + rowGap * (rows - 1);
            }
            double offsetY = (canvasHeight - gridHeight) / 2;

            for (int i = 0; i < persons.Count; i++)
            {
                // Row-major order: with 3 columns item 4 lands in column 1, row 1; cx and cy are
                // cell centres.
                int col = i % columns;
                int row = i / columns;
                double cx = offsetX + col * (columnWidth + columnGap) + columnWidth / 2;
                double cy = offsetY + row * (cellHeight + rowGap) + cellHeight / 2;
                if (reuseItems && !showWinner)
                {
                    // EnsureDashboard created max(1, persons.Count) slots above, so index i is
                    // always present.
                    RevealSlot slot = _dashboardVisuals[i];
                    FillSlot(slot, persons[i], texts[i], columnWidth, cellHeight, rowHeight, canvasHeight);
                    PlaceSlot(slot, cx, cy, columnWidth, cellHeight);
                    elements.Add(slot.Visual);
                }
                else
                {
                    // New elements go straight onto the canvas; ShowChosenWinners clears it
                    // beforehand.
                    UIElement element = CreateCandidateElement(persons[i], texts[i], columnWidth, rowHeight, canvasHeight, showWinner);
                    RelayoutNameCellAt(element, cx, cy, columnWidth, cellHeight);
                    _canvas.Children.Add(element);
                    elements.Add(element);
                }
            }
            return elements;
        }

        /// <summary>
        /// 把元素摆放到格子中心
        /// </summary>
        private void RelayoutNameCellAt(UIElement element, double cx, double cy, double cw, double ch)
        {
            // Photo cells use 92% of the column width and the full cell height; text cells use the
            // column minus 8, floored at 60.
            double w = _themeMode == Mode.On ? cw * 0.92 : Math.Max(60, cw - 8);
            if (element is FrameworkElement fe)
            {
                fe.Width = w;
                if (_themeMode == Mode.On)
                    fe.Height = ch;
            }
            // Measuring at the final width gives the wrapped height, which centres the element
            // vertically.
            element.Measure(new Size(w, double.PositiveInfinity));
            double h = element.DesiredSize.Height;
            Canvas.SetLeft(element, cx - w / 2.0);
            Canvas.SetTop(element, cy - h / 2.0);
        }

        /// <summary>
        /// 创建候选名元素（纯文字 / 头像+文字）
        /// </summary>
        private UIElement CreateCandidateElement(LotteryItem candidate, string displayText, double columnWidth, double rowHeight, double canvasHeight, bool isWinner)
        {
            // Text width leaves 16 of margin here, more than the 8 used when placing, floored at
            // 60.
            double width = _themeMode == Mode.On ? columnWidth * 0.92 : Math.Max(60, columnWidth - 16);
            if (_themeMode == Mode.On)
                return CreatePhotoCandidateElement(candidate, displayText, isWinner, width, rowHeight);
            return CreateTextCandidateElement(candidate, displayText, isWinner, width);
        }

        /// <summary>
        /// 文字主题：候选姓名
        /// </summary>
        private UIElement CreateTextCandidateElement(LotteryItem candidate, string displayText, bool isWinner, double width)
        {
            // Winners are gold with a centred gold glow and no bold weight passed; others are
            // white bold with an offset dark shadow.
            Brush nameBrush = isWinner ? Brushes.Gold : Brushes.White;
            double scale = GetNameFontScale(candidate.Name);
            TextBlock textBlock;
            if (!isWinner)
                textBlock = FontSettings.CreateTextBlock(displayText, 28 * scale, nameBrush, width, FontWeights.Bold, TextAlignment.Center, 1, true);
            else
                textBlock = FontSettings.CreateTextBlock(displayText, 28 * scale, nameBrush, width, null, TextAlignment.Center, 1, true);
            textBlock.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = isWinner ? Colors.Gold : Colors.Black,
                BlurRadius = isWinner ? 28 : 8,
                ShadowDepth = isWinner ? 0 : 3,
                Opacity = isWinner ? 0.95 : 0.7
            };
            return textBlock;
        }

        /// <summary>
        /// 照片主题：候选头像 + 姓名
        /// </summary>
        private UIElement CreatePhotoCandidateElement(LotteryItem candidate, string displayText, bool isWinner, double columnWidth, double rowHeight)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // This value caps the image diameter, taken from the size setting and the row height
            // minus 60.
            double maxDiameter = Math.Min((isWinner ? 300 : 280) * _imageScale, Math.Max(60, rowHeight - 60));
            // The width passed in is already 92% of the column; the target is floored at 40.
            double targetDiameter = Math.Max(40, columnWidth);
            double imageDiameter = Math.Min(maxDiameter, targetDiameter);

            // The image source is set only when loading returns a bitmap, so a null result leaves
            // the image empty.
            BitmapImage image = RenderHelpers.LoadImage(candidate.ImagePath);
            var img = new Image
            {
                Width = imageDiameter,
                Height = imageDiameter,
                Stretch = Stretch.UniformToFill,
                HorizontalAlignment = HorizontalAlignment.Center,
                Clip = RenderHelpers.CreateShape(imageDiameter, imageDiameter),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = isWinner ? Colors.Gold : Colors.Black,
                    BlurRadius = isWinner ? 26 : 8,
                    ShadowDepth = isWinner ? 0 : 3,
                    Opacity = isWinner ? 0.9 : 0.6
                }
            };
            if (image != null) img.Source = image;

            // The grid stacks the frame over the image at the same size, so the border outlines
            // the photo.
            var imageHost = new Grid { Width = imageDiameter, Height = imageDiameter };
            imageHost.Children.Add(img);
            // Round photos use half the diameter as corner radius, giving a circle; otherwise 14%
            // rounds the corners. The frame ignores hit testing.
            var frame = new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromArgb(230, 255, 215, 130)),
                BorderThickness = new Thickness(isWinner ? 3 : 2),
                CornerRadius = new CornerRadius(RenderHelpers.UseRoundPhotos() ? imageDiameter / 2 : imageDiameter * 0.14),
                IsHitTestVisible = false
            };
            imageHost.Children.Add(frame);

            Brush nameBrush = isWinner ? Brushes.Gold : Brushes.White;
            double scale = GetNameFontScale(candidate.Name);
            FrameworkElement textBlock = isWinner
                ? FontSettings.CreateTextBlock(displayText, 30 * scale, nameBrush, columnWidth, null, TextAlignment.Center, 1, true)
                : FontSettings.CreateTextBlock(displayText, 24 * scale, nameBrush, columnWidth, FontWeights.Bold, TextAlignment.Center, 1, true);
            textBlock.Margin = new Thickness(0, 10, 0, 0);
            if (textBlock != null) textBlock.HorizontalAlignment = HorizontalAlignment.Center;

            panel.Children.Add(imageHost);
            panel.Children.Add(textBlock);
            return panel;
        }
        #endregion

        #region 候选板单元（可复用，内容在抽奖中就地更换）

        /// <summary>
        /// 数量变化或配置变化时重建看板单元
        /// </summary>
        private void EnsureDashboard(int count)
        {
            // Rebuilds only when dirty or the count changed; a rebuild clears the whole canvas,
            // not just old slots.
            if (!_dashboardDirty && _dashboardVisuals.Count == count) return;
            _canvas!.Children.Clear();
            _dashboardVisuals.Clear();
            for (int i = 0; i < count; i++)
            {
                RevealSlot slot = CreateSlot();
                _canvas.Children.Add(slot.Visual);
                _dashboardVisuals.Add(slot);
            }
            _dashboardDirty = false;
        }

        /// <summary>
        /// 创建一个看板单元（照片主题：头像+姓名；文字主题：姓名）
        /// </summary>
        private RevealSlot CreateSlot()
        {
            // A slot is built once and filled on every tick by FillSlot.
            var slot = new RevealSlot();
            if (_themeMode == Mode.On)
            {
                var panel = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The image has no size yet; the first FillSlot sets it because LastSize starts at
                // -1.
                var img = new Image
                {
                    Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Colors.Black, BlurRadius = 8, ShadowDepth = 3, Opacity = 0.6 }
                };
                var imageHost = new Grid();
                imageHost.Children.Add(img);
                var frame = new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb(230, 255, 215, 130)),
                    BorderThickness = new Thickness(2),
                    IsHitTestVisible = false
                };
                imageHost.Children.Add(frame);
                // Placeholder text and width are replaced on the first FillSlot.
                TextBlock textBlock = FontSettings.CreateTextBlock(StringTable.StringAt4(), 24, Brushes.White, 200, FontWeights.Bold, TextAlignment.Center, 1, true);
                textBlock.Margin = new Thickness(0, 10, 0, 0);
                textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                panel.Children.Add(imageHost);
                panel.Children.Add(textBlock);
                slot.Visual = panel;
                slot.Photo = img;
                slot.Frame = frame;
                slot.Label = textBlock;
            }
            else
            {
                // Text-theme slots have no Photo or Frame, so FillSlot only updates the label.
                TextBlock textBlock = FontSettings.CreateTextBlock(StringTable.StringAt4(), 28, Brushes.White, 200, FontWeights.Bold, TextAlignment.Center, 1, true);
                textBlock.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Colors.Black, BlurRadius = 8, ShadowDepth = 3, Opacity = 0.7
                };
                slot.Visual = textBlock;
                slot.Label = textBlock;
            }
            return slot;
        }

        /// <summary>
        /// 就地更换看板单元的内容（文字、字号、头像）
        /// </summary>
        private void FillSlot(RevealSlot slot, LotteryItem person, string displayText, double cw, double ch, double rowHeight, double canvasHeight)
        {
            double scale = GetNameFontScale(person.Name);
            if (slot.Label != null)
            {
                // Text is reassigned only when it changed, sparing a relayout each tick for
                // unchanged names.
                if (slot.LastText != displayText)
                {
                    slot.Label.Text = displayText;
                    slot.LastText = displayText;
                }
                double maxWidth = _themeMode == Mode.On ? cw * 0.92 : Math.Max(60, cw - 16);
                // Base size 24 or 28 by theme, times the name-length factor, passed through
                // FontSettings.ScaleFontSize.
                slot.Label.FontSize = FontSettings.ScaleFontSize((_themeMode == Mode.On ? 24 : 28) * scale);
                // MaxWidth is floored at 40 so a very narrow cell still leaves room for text.
                slot.Label.MaxWidth = Math.Max(40, maxWidth);
            }
            if (slot.Photo != null && slot.Frame != null)
            {
                BitmapImage image = RenderHelpers.LoadImage(person.ImagePath);
                // The source is replaced only when the loaded bitmap differs from the current one.
                if (slot.Photo.Source != image)
                    slot.Photo.Source = image;
                // Unlike CreatePhotoCandidateElement, this limit uses the cell height minus 60 and
                // the fixed running size 280.
                double limit = Math.Min(280 * _imageScale, Math.Max(60, ch - 60));
                double target = Math.Max(40, cw * 0.92);
                double imageDiameter = Math.Min(limit, target);
                // The 0.5 tolerance skips rebuilding the clip and corner radius for negligible
                // size changes; LastSize -1 forces the first update.
                if (Math.Abs(slot.LastSize - imageDiameter) > 0.5)
                {
                    slot.Photo.Width = imageDiameter;
                    slot.Photo.Height = imageDiameter;
                    slot.Photo.Clip = RenderHelpers.CreateShape(imageDiameter, imageDiameter);
                    slot.Frame.CornerRadius = new CornerRadius(RenderHelpers.UseRoundPhotos() ? imageDiameter / 2 : imageDiameter * 0.14);
                    slot.LastSize = imageDiameter;
                }
            }
        }

        /// <summary>
        /// 把看板单元摆放到格子中心
        /// </summary>
        private void PlaceSlot(RevealSlot slot, double cx, double cy, double cw, double ch)
        {
            // Same sizing and centring rules as RelayoutNameCellAt, applied to a reused slot.
            double w = _themeMode == Mode.On ? cw * 0.92 : Math.Max(60, cw - 8);
            FrameworkElement element = slot.Visual;
            element.Width = w;
            if (_themeMode == Mode.On)
                element.Height = ch;
            element.Measure(new Size(w, double.PositiveInfinity));
            double h = element.DesiredSize.Height;
            Canvas.SetLeft(slot.Visual, cx - w / 2.0);
            Canvas.SetTop(slot.Visual, cy - h / 2.0);
        }

        /// <summary>
        /// One reusable grid cell: its root visual, the parts FillSlot updates, and the last text
        /// and image size applied, which let FillSlot skip unchanged updates.
        /// </summary>
        private class RevealSlot
        {
            public FrameworkElement Visual = null!;
            public Image? Photo;
            public Border? Frame;
            public TextBlock? Label;
            public string? LastText;
            /// <summary>
            /// -1 never matches a real diameter, so the first fill always sizes the photo.
            /// </summary>
            public double LastSize = -1;
        }
        #endregion
    }
}
