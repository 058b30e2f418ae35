/*
 * Runs one prize draw on one screen, from loading its settings to saving the winners. The
 * constructor reads the draw row and its undrawn candidates from SettingsDatabase. StartDraw
 * builds the configured scroll effect, FinishDraw picks the winners and writes them in one
 * transaction, and then the window goes back to Idle for the next batch. A DrawState field and a
 * 300 ms debounce keep clicks, keys, the countdown and the effect's batch-completed callback from
 * overlapping. Once a prize is used up, the window moves on to the next prize by sort order. Saved
 * layout positions are applied after load, after each debounced resize and after each prize
 * switch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using App.Text;
using Carousel;
using Microsoft.Data.Sqlite;
using NAudio.Wave;
using TelsaTo.WPF.Controls;

namespace TelsaTo.WPF.Views
{
    public partial class LotteryWindow : Window
    {
        /// <summary>
        /// Minimum gap between two accepted Draw or Next actions. StartDraw and FinishDraw share
        /// _lastDrawActionTime, so a Next pressed within 300 ms of Draw is ignored unless the
        /// caller passes force.
        /// </summary>
        private const int ActionDebounceMs = 300;

        private int _screenIndex;
        private bool _isNewDraw;
        private int _newDrawId = -1;
        private int _newDrawCount;
        private int _resumeDrawId = -1;
        private bool _newDrawFinished;
        private DrawConfig? _currentDraw;
        /// <summary>
        /// Null until IsSignatureMismatch first runs. After that it holds the cached result for the
        /// lifetime of the window.
        /// </summary>
        private bool? _signatureMismatch;
        private Mode _mode;
        private Category _category;
        private List<MediaItem> _allCandidates = new List<MediaItem>();
        private List<MediaItem> _pendingWinners = new List<MediaItem>();
        private List<LotteryItem> _nameItems = new List<LotteryItem>();
        /// <summary>
        /// Picks the info text layout. StringAt280 is the initial and per-prize value, StartDraw
        /// and DrawNextWinner set StringAt311, FinishDraw sets StringAt312, and StringAt313 marks a
        /// prize that is used up.
        /// </summary>
        private string _drawMode = StringTable.StringAt280();
        private DateTime _lastDrawActionTime = DateTime.MinValue;
        private int _currentBatchCount = 1; // 本轮实际抽取人数
        private DispatcherTimer? _tickerTimer;
        private DispatcherTimer? _countdownTimer;
        private DispatcherTimer? _resizeDebounceTimer;
        private bool _sizeHandlerReady;
        private int _countdownSeconds;
        private NAudio.Wave.IWavePlayer? _backgroundPlayer;
        private AudioFileReader? _backgroundReader;
        private NAudio.Wave.IWavePlayer? _musicPlayer;
        private AudioFileReader? _musicReader;
        private bool _musicLooping;
        /// <summary>
        /// Life cycle of one batch: Idle, then Drawing while StartDraw builds the effect, then
        /// Ready while the effect runs and Next is enabled, then Finishing while winners are
        /// written, then Idle again. Any failure sends it straight back to Idle.
        /// </summary>
        private enum DrawState { Idle, Drawing, Ready, Finishing }
        private DrawState _drawState = DrawState.Idle;
        /// <summary>
        /// Set when no draw row or no candidate could be loaded. Only Window_Loaded reads it, so a
        /// failure during the constructor closes the window, while a later failure only disables
        /// drawing.
        /// </summary>
        private bool _dataLoadFailed;
        /// <summary>
        /// The hide-buttons setting (StringAt290). It wins over the buttons' own saved visibility,
        /// so it is applied again after every restore of their positions.
        /// </summary>
        private bool _hideButtons;
        /// <summary>
        /// The running animation. StartDraw replaces it for each batch, and resize, reload and
        /// close all stop it or lay it out again.
        /// </summary>
        private ILotteryEffect? _effect;

        /// <summary>
        /// Opens the normal (not new-draw) flow with no resume id. LoadData then takes the draw
        /// from its default query.
        /// </summary>
        public LotteryWindow(int screenIndex) : this(screenIndex, false, -1, 0, -1) { }

        /// <summary>
        /// newDrawId and newDrawCount are used only when isNewDraw is true. A resumeDrawId above
        /// zero picks a specific draw in normal mode.
        /// </summary>
        public LotteryWindow(int screenIndex, bool isNewDraw, int newDrawId, int newDrawCount, int resumeDrawId = -1)
        {
            Icon = AppIcon.Source;
            _screenIndex = screenIndex;
            _isNewDraw = isNewDraw;
            _newDrawId = newDrawId;
            _newDrawCount = newDrawCount;
            _resumeDrawId = resumeDrawId;

            // Licence state is refreshed before any control exists, so the watermark flag and the
            // MaxCandidates cap used by LoadCandidatesForDraw are current.
            Licensing.RefreshRegistered();
            Licensing.RefreshCandidateLimit();
            InitializeComponent();
            DrawButton.Click += DrawButton_Click;
            NextButton.Click += NextButton_Click;
            LoadDisplayStyles();
            UpdateWindowSize();
            // Hooked before LoadData, so canvas resizes caused by SetupDrawCanvas already go to
            // the effect's LayoutCards. No effect exists yet at that point, so the call does
            // nothing.
            DrawCanvas.SizeChanged += DrawCanvas_SizeChanged;
            // LoadData sets up the canvas and the prize text only when it finds a draw row.
            // LoadCandidatesForDraw still runs on failure and filters by scope only when
            // _currentDraw is set.
            LoadData();
            LoadCandidatesForDraw();
            StartTickerTimer();
            Watermark.ShowWatermark = !Licensing.IsRegistered;

            // The quick-add item is appended after a separator, but only when the XAML gave
            // DrawButton a context menu.
            if (DrawButton.ContextMenu != null)
            {
                DrawButton.ContextMenu.Items.Add(new Separator());
                var quickAddMenu = new MenuItem { Header = StringTable.StringAt281() };
                quickAddMenu.Click += QuickAddPrizeMenu_Click;
                DrawButton.ContextMenu.Items.Add(quickAddMenu);
            }
        }

        private void UpdateWindowSize()
        {
            try
            {
                // The setting is compared to the StringAt26 value. Any other value, or a missing
                // setting returning its default, selects full-screen borderless mode.
                bool fixedSize = SettingsDatabase.Instance.GetSetting(StringTable.StringAt282(), StringTable.StringAt25()) == StringTable.StringAt26();

                var screens = System.Windows.Forms.Screen.AllScreens;
                // Screen index 1 uses the second entry of AllScreens when one exists. Every other
                // index, and a single-screen system, falls back to the first entry.
                System.Drawing.Rectangle screenBounds = _screenIndex == 1 && screens.Length > 1 ? screens[1].Bounds : screens[0].Bounds;

                if (fixedSize)
                {
                    // 固定窗口大小模式
                    double width = double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.StringAt283(), StringTable.StringAt284()), out double w) ? Math.Max(400, w) : 1280;
                    // Unparsable settings fall back to 1280 by 800. Parsed values are floored at
                    // 400 by 300, so a saved 200 width becomes 400.
                    double height = double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.StringAt285(), StringTable.StringAt286()), out double h) ? Math.Max(300, h) : 800;

                    WindowStyle = WindowStyle.SingleBorderWindow;
                    ResizeMode = ResizeMode.CanResize;
                    WindowState = WindowState.Normal;
                    Width = width;
                    Height = height;

                    // 居中显示
                    Left = screenBounds.Left + (screenBounds.Width - width) / 2;
                    // Centres the fixed window on the chosen screen. For example, a 1920-wide
                    // screen at Left 0 with a 1280-wide window gives Left = (1920 - 1280) / 2 =
                    // 320.
                    Top = screenBounds.Top + (screenBounds.Height - height) / 2;
                }
                else
                {
                    // 全屏无边框模式
                    WindowStyle = WindowStyle.None;
                    // Bounds are set before WindowState becomes Maximized, so the window is
                    // maximized on the chosen screen and not on the one it opened on.
                    ResizeMode = ResizeMode.NoResize;
                    Left = screenBounds.Left;
                    Top = screenBounds.Top;
                    Width = screenBounds.Width;
                    Height = screenBounds.Height;
                    WindowState = WindowState.Maximized;
                }
            }
            catch { }
        }

        /// <summary>加载显示样式设置（从数据库）</summary>
        private void LoadDisplayStyles()
        {
            var setting = SettingsDatabase.Instance;

            TitleBlock.Text = setting.GetSetting(StringTable.StringAt287(), StringTable.StringAt84());
            SubtitleBlock.Text = setting.GetSetting(StringTable.StringAt288(), StringTable.StringAt289());
            // Falls back to the enum default when the setting is not an integer or names no
            // defined Mode member.
            _mode = int.TryParse(setting.GetSetting(StringTable.StringAt24(), StringTable.StringAt25()), out int mode) && Enum.IsDefined(typeof(Mode), mode) ? (Mode)mode : default;

            // The setting is compared to StringAt2. Collapsing the buttons here also turns off
            // their keyboard shortcuts, because Window_KeyDown requires the buttons to be visible.
            _hideButtons = setting.GetSetting(StringTable.StringAt290(), StringTable.StringAt1()) == StringTable.StringAt2();
            DrawButton.Visibility = _hideButtons ? Visibility.Collapsed : Visibility.Visible;
            NextButton.Visibility = _hideButtons ? Visibility.Collapsed : Visibility.Visible;

            // The image path goes through PathResolver first. A missing file or an image that
            // fails to decode leaves the XAML background in place.
            string backgroundPath = PathResolver.ResolvePath(setting.GetSetting(StringTable.StringAt291(), StringTable.StringAt4()));
            if (!string.IsNullOrEmpty(backgroundPath) && File.Exists(backgroundPath))
            {
                try
                {
                    BackgroundImage.Source = new BitmapImage(new Uri(backgroundPath));
                }
                catch { }
            }
        }

        /// <summary>滚动中奖名单</summary>
        private void StartTickerTimer()
        {
            // At 30 ms per tick and 3 px per step, the ticker moves about 100 px per second.
            _tickerTimer = new DispatcherTimer();
            _tickerTimer.Interval = TimeSpan.FromMilliseconds(30);
            _tickerTimer.Tick += TickerTimer_Tick;
            _tickerTimer.Start();
        }

        private void TickerTimer_Tick(object? sender, EventArgs e)
        {
            double left = Canvas.GetLeft(WinnerTickerBlock);
            // Canvas.Left stays NaN until something sets it, so the first tick starts from 10.
            if (double.IsNaN(left)) left = 10;
            left -= 3;
            // Once the right edge has passed the left border, for example left < -600 for a
            // 600-wide text, the ticker jumps back to the stage's right edge.
            if (left < -WinnerTickerBlock.ActualWidth) left = StageCanvas.ActualWidth;
            Canvas.SetLeft(WinnerTickerBlock, left);
        }

        private void LoadData()
        {
            var setting = SettingsDatabase.Instance;
            DataTable result;

            // Three sources of the draw row: the default query with no parameters, the resume id,
            // or the new-draw id. The last two use the same query with one id parameter.
            if (!_isNewDraw)
            {
                if (_resumeDrawId <= 0)
                {
                    result = setting.QueryDataTable(StringTable.StringAt292(), null);
                }
                else
                {
                    result = setting.QueryDataTable(StringTable.StringAt293(), new Dictionary<string, object> { { StringTable.StringAt175(), _resumeDrawId } });
                }
            }
            else
            {
                result = setting.QueryDataTable(StringTable.StringAt293(), new Dictionary<string, object> { { StringTable.StringAt175(), _newDrawId } });
            }

            // Only the first row is used. A found row also sets up the canvas and binds the prize,
            // so the caller does not do those steps again.
            if (result.Rows.Count > 0)
            {
                _currentDraw = ReadDrawConfig(result.Rows[0], true);
                SetupDrawCanvas();
                BindCurrentPrize();
                return;
            }

            // The message differs for new-draw mode. In both cases the failure flag makes
            // Window_Loaded close the window.
            MessageBox.Show(_isNewDraw ? StringTable.StringAt305() : StringTable.StringAt304(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Information);
            _dataLoadFailed = true;
        }

        /// <summary>
        /// Builds a DrawConfig from a draw row. A missing DisplayColumns column gives 0 and a
        /// missing ScrollEffect column gives -1, which makes SetupDrawCanvas fall back to
        /// GetEffectStyle. Null text cells fall back to StringAt4, or to StringAt212 for the scope.
        /// </summary>
        private static DrawConfig ReadDrawConfig(DataRow row, bool includeProgress)
        {
            var config = new DrawConfig
            {
                Id = Convert.ToInt32(row[StringTable.StringAt129()]),
                Name = row[StringTable.StringAt130()]?.ToString() ?? StringTable.StringAt4(),
                WinnerCount = Convert.ToInt32(row[StringTable.StringAt294()]),
                DrawPerRound = Convert.ToInt32(row[StringTable.StringAt295()]),
                ScrollCount = Convert.ToInt32(row[StringTable.StringAt296()]),
                DisplayColumns = row.Table.Columns.Contains(StringTable.StringAt297()) ? Convert.ToInt32(row[StringTable.StringAt297()]) : 0,
                DrawScope = row[StringTable.StringAt298()]?.ToString() ?? StringTable.StringAt212(),
                PrizeDescription = row[StringTable.StringAt299()]?.ToString() ?? StringTable.StringAt4(),
                PrizeImagePath = PathResolver.ResolvePath(row[StringTable.StringAt300()]?.ToString() ?? StringTable.StringAt4()),
                ScrollEffect = row.Table.Columns.Contains(StringTable.StringAt303()) ? Convert.ToInt32(row[StringTable.StringAt303()]) : -1,
                SortOrder = Convert.ToInt32(row[StringTable.StringAt134()])
            };
            // Progress columns are read only when asked. LoadNextPrize passes false, so a newly
            // loaded prize keeps the DrawConfig defaults for round and drawn count.
            if (includeProgress)
            {
                config.CurrentRound = Convert.ToInt32(row[StringTable.StringAt301()]);
                config.DrawnCount = Convert.ToInt32(row[StringTable.StringAt302()]);
            }
            return config;
        }

        /// <summary>
        /// 加载候选人：按抽奖范围筛选，只保留未中奖人员
        /// </summary>
        private void LoadCandidatesForDraw()
        {
            var setting = SettingsDatabase.Instance;

            // The base query is extended in the order base, optional scope clause, then the
            // StringAt308 tail, so the scope clause always sits in the middle.
            string sql = StringTable.StringAt306();
            // The scope filter applies only when a draw is loaded, its scope differs from the
            // StringAt212 value, and the StringAt127 setting equals StringAt2.
            if (_currentDraw != null && _currentDraw.DrawScope != StringTable.StringAt212() && setting.GetSetting(StringTable.StringAt127(), StringTable.StringAt1()) == StringTable.StringAt2())
            {
                // Splits the comma list, trims it and drops blank entries. Each value is wrapped
                // in the Text755 delimiter, and any Text755 inside the value is replaced with
                // Text756 before it is wrapped.
                var scopeParams = _currentDraw.DrawScope.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .Where(s => s.Length > 0)
                    .Select(s => StringTable.Text755() + s.Replace(StringTable.Text755(), StringTable.Text756()) + StringTable.Text755());
                if (scopeParams.Any())
                {
                    // An empty scope list after trimming adds no clause, so every candidate stays
                    // eligible.
                    sql = sql + StringTable.StringAt307() + string.Join(StringTable.StringAt215(), scopeParams) + StringTable.StringAt107();
                }
            }
            sql += StringTable.StringAt308();

            // Each row becomes a MediaItem. The drawn column counts as drawn only when it equals
            // 1.
            var candidates = setting.QueryDataTable(sql, null)
                .AsEnumerable()
                .Select(row => new MediaItem
                {
                    Id = Convert.ToInt32(row[StringTable.StringAt129()]),
                    Name = row[StringTable.StringAt130()]?.ToString() ?? StringTable.StringAt4(),
                    GroupName = row[StringTable.StringAt131()]?.ToString() ?? StringTable.StringAt4(),
                    ImagePath = row[StringTable.StringAt132()]?.ToString() ?? StringTable.StringAt4(),
                    IsDrawn = Convert.ToInt32(row[StringTable.StringAt133()]) == 1
                })
                .ToList();

            // 控制最大候选人数
            int maxCandidates = Licensing.MaxCandidates;
            // The cap applies before drawn people are removed. For example, with a cap of 50, 60
            // rows, and 20 drawn among the first 50, only 30 candidates remain.
            if (maxCandidates != int.MaxValue && candidates.Count > maxCandidates)
                candidates = candidates.Take(maxCandidates).ToList();

            // Only undrawn people enter the pool. DrawWinner later flags winners here in memory so
            // they drop out of later batches.
            _allCandidates = candidates.Where(p => !p.IsDrawn).ToList();

            // With nobody left, the window shows a warning. The flag closes the window only when
            // this happens before it has loaded.
            if (_allCandidates.Count == 0)
            {
                MessageBox.Show(StringTable.StringAt309(), StringTable.StringAt310(), MessageBoxButton.OK, MessageBoxImage.Warning);
                _dataLoadFailed = true;
            }
        }

        private void BindCurrentPrize()
        {
            if (_currentDraw == null) return;
            PrizeNameBlock.Text = _currentDraw.Name;
            // The ElementName includes the draw id, so each prize's image control has its own
            // name.
            PrizeImage.ElementName = $"gradient_pic{_currentDraw.Id}.jpeg";
            PrizeDescriptionBlock.Text = _currentDraw.PrizeDescription;
            // Cleared first, so a prize without a valid image never shows the previous prize's
            // picture.
            PrizeImage.Source = null;
            if (!string.IsNullOrEmpty(_currentDraw.PrizeImagePath) && File.Exists(_currentDraw.PrizeImagePath))
            {
                try
                {
                    PrizeImage.Source = new BitmapImage(new Uri(_currentDraw.PrizeImagePath));
                    PrizeImage.Visibility = Visibility.Visible;
                }
                catch { }
            }
            // In normal mode the batch is the per-round size capped by what is left. For example,
            // DrawPerRound 5, WinnerCount 12 and DrawnCount 10 give min(5, 2) = 2. A negative
            // remainder is clamped to 0.
            _currentBatchCount = _isNewDraw
                ? _newDrawCount
                : Math.Max(0, Math.Min(_currentDraw.DrawPerRound, _currentDraw.WinnerCount - _currentDraw.DrawnCount));
            // Each newly bound prize starts in the initial display mode.
            _drawMode = StringTable.StringAt280();
            DisplayCurrentDrawInfo();
        }

        private void DisplayCurrentDrawInfo()
        {
            if (_currentDraw == null) return;

            // New-draw mode shows no round totals, only the batch size and the number already
            // drawn for this prize.
            if (_isNewDraw)
            {
                int drawnInPrize = _currentDraw.DrawnCount;
                int newCount = Math.Max(0, _currentBatchCount);
                // Once winners are pending, their count replaces the planned batch size in the
                // text.
                int pendingCount = _pendingWinners != null && _pendingWinners.Count > 0 ? _pendingWinners.Count : newCount;
                string prizeInfo;
                if (_drawMode == StringTable.StringAt311())
                {
                    prizeInfo = StringTable.StringAt314() + _currentDraw.Name + StringTable.StringAt315() + newCount + StringTable.StringAt316() + drawnInPrize + StringTable.StringAt317();
                }
                else if (_drawMode == StringTable.StringAt312() || _drawMode == StringTable.StringAt313())
                {
                    prizeInfo = StringTable.StringAt318() + _currentDraw.Name + StringTable.StringAt319() + pendingCount + StringTable.StringAt316() + drawnInPrize + StringTable.StringAt317();
                }
                else
                {
                    prizeInfo = StringTable.StringAt320() + _currentDraw.Name + StringTable.StringAt315() + newCount + StringTable.StringAt316() + drawnInPrize + StringTable.StringAt317();
                }
                DrawInfoBlock.Text = prizeInfo;
                RefreshWinnerTicker();
                return;
            }

            // A DrawPerRound below 1 counts as 1. WinnerCount 12 with 5 per round gives ceil(12 /
            // 5) = 3 rounds, and the total is never below 1.
            int perRound = Math.Max(1, _currentDraw.DrawPerRound);
            int totalRounds = Math.Max(1, (int)Math.Ceiling((double)_currentDraw.WinnerCount / perRound));
            int drawn = _currentDraw.DrawnCount;
            int winnerCount = _currentDraw.WinnerCount;
            bool isCompleted = drawn >= winnerCount;

            string displayPrizeInfo;
            // The completed view also shows the next prize by sort order. When no next prize
            // exists, the StringAt327 text is shown instead.
            if (_drawMode == StringTable.StringAt313() || isCompleted)
            {
                int currentRnd = Math.Max(1, _currentDraw.CurrentRound);
                displayPrizeInfo = StringTable.StringAt321() + _currentDraw.Name + StringTable.StringAt322() + winnerCount + StringTable.StringAt323() + currentRnd + StringTable.StringAt324() + totalRounds + StringTable.StringAt325() + drawn + StringTable.StringAt326() + winnerCount + StringTable.StringAt317();
                string? nextPrize = GetNextPrizeText();
                displayPrizeInfo += nextPrize != null ? StringTable.StringAt328() + nextPrize : StringTable.StringAt327();
            }
            else if (_drawMode == StringTable.StringAt312())
            {
                int currentRnd = Math.Max(1, _currentDraw.CurrentRound);
                // After a batch, the number shown is the size of the winner list just drawn.
                int batchCount = _pendingWinners != null ? _pendingWinners.Count : _currentBatchCount;
                displayPrizeInfo = StringTable.StringAt329() + _currentDraw.Name + StringTable.StringAt319() + batchCount + StringTable.StringAt323() + currentRnd + StringTable.StringAt324() + totalRounds + StringTable.StringAt325() + drawn + StringTable.StringAt326() + winnerCount + StringTable.StringAt317();
                // Previews the following batch. With 12 winners, 10 drawn and 5 per round, it is
                // min(5, 2) = 2, and nothing is added once the remainder is 0.
                int nextBatch = Math.Min(perRound, winnerCount - drawn);
                if (nextBatch > 0)
                {
                    displayPrizeInfo += StringTable.StringAt330() + _currentDraw.Name + StringTable.StringAt319() + nextBatch + StringTable.StringAt331();
                }
            }
            else
            {
                // The round about to be drawn is CurrentRound + 1, capped at the total. For
                // example, round 3 of 3 stays 3.
                int nextRnd = Math.Min(_currentDraw.CurrentRound + 1, totalRounds);
                // When the batch size is 0, the text falls back to what the next round would draw.
                int remaining = _currentBatchCount > 0 ? _currentBatchCount : Math.Min(perRound, winnerCount - drawn);
                displayPrizeInfo = _drawMode + StringTable.StringAt332() + _currentDraw.Name + StringTable.StringAt333() + remaining + StringTable.StringAt323() + nextRnd + StringTable.StringAt324() + totalRounds + StringTable.StringAt325() + drawn + StringTable.StringAt326() + winnerCount + StringTable.StringAt317();
                // While drawing, the text also shows how many of the batch have been revealed so
                // far.
                if (_drawMode == StringTable.StringAt311() && _pendingWinners != null && _pendingWinners.Count > 0)
                {
                    displayPrizeInfo += StringTable.StringAt334() + _pendingWinners.Count + StringTable.StringAt335() + remaining + StringTable.StringAt336();
                }
            }

            DrawInfoBlock.Text = displayPrizeInfo;
            RefreshWinnerTicker();
        }

        private string? GetNextPrizeText()
        {
            // Asks for the prize that follows the current one, using its sort order and id.
            // Returns null when there is none, which DisplayCurrentDrawInfo shows as the
            // end-of-list text.
            var table = SettingsDatabase.Instance.QueryDataTable(StringTable.StringAt337(), new Dictionary<string, object> { { StringTable.StringAt338(), _currentDraw!.SortOrder }, { StringTable.StringAt339(), _currentDraw.Id } });
            if (table.Rows.Count == 0) return null;
            var row = table.Rows[0];
            return row[StringTable.StringAt130()] + StringTable.StringAt319() + Convert.ToInt32(row[StringTable.StringAt295()]) + StringTable.StringAt331();
        }

        private void RefreshWinnerTicker()
        {
            if (_currentDraw == null) return;
            // The draw id is joined into the query text. Each winner name goes through NameMasker
            // before it is shown.
            var winners = SettingsDatabase.Instance.QueryDataTable(StringTable.StringAt340() + _currentDraw.Id + StringTable.StringAt341(), null);
            string allNames = StringTable.StringAt342();
            foreach (DataRow r in winners.Rows)
            {
                allNames = allNames + NameMasker.MaskName(r[StringTable.StringAt130()]?.ToString()) + StringTable.StringAt343();
            }
            // With no winners yet, the ticker shows the title. Setting Left to the stage width
            // restarts the scroll from the right edge.
            WinnerTickerBlock.Text = winners.Rows.Count == 0 ? TitleBlock.Text : allNames;
            Canvas.SetLeft(WinnerTickerBlock, StageCanvas.ActualWidth);
        }

        private void SetupDrawCanvas()
        {
            if (_currentDraw == null) return;

            // A stored ScrollEffect of 0 or more wins. Otherwise GetEffectStyle, which returns 0,
            // is used. A number outside Category maps to Slot0.
            int effect = _currentDraw.ScrollEffect >= 0 ? _currentDraw.ScrollEffect : GetEffectStyle();
            _category = Enum.IsDefined(typeof(Category), effect) ? (Category)effect : Category.Slot0;

            // The scope key combines the draw id and the effect number, so each pairing of prize
            // and effect keeps its own font and size settings. MigrateScope runs before SetScope
            // selects the combined scope.
            string baseScope = StringTable.StringAt344() + _currentDraw.Id;
            string effectScope = baseScope + StringTable.StringAt345() + effect;
            FontSettings.MigrateScope(baseScope, effectScope);
            DrawCanvas.StorageScope = effectScope;
            DrawCanvas.EffectType = _category;
            // Spacing options are offered only for Slot0. The column menu prefix is set only for
            // Slot6 and Slot7.
            DrawCanvas.ShowSpacingMenu = _category == Category.Slot0;
            DrawCanvas.ColumnsMenuPrefix = _category == Category.Slot6 ? StringTable.StringAt347()
                : _category == Category.Slot7 ? StringTable.StringAt346()
                : StringTable.StringAt4();
            // These seven categories size the canvas themselves. Every other category uses the
            // saved canvas size.
            DrawCanvas.AutoSizeCanvas = _category == Category.Slot2 || _category == Category.Slot3 || _category == Category.Slot4 || _category == Category.Slot5 || _category == Category.Slot6 || _category == Category.Slot7 || _category == Category.Carousel2;
            DrawCanvas.IsFillEffect = _category == Category.Slot6 || _category == Category.Slot7;
            FontSettings.SetScope(effectScope);

            // Before layout ActualWidth is 0, so the width falls back to 1280. The height is
            // always 400 in base-resolution units.
            DrawCanvas.DefaultWidth = StageCanvas.ActualWidth > 0 ? StageCanvas.ActualWidth : 1280;
            DrawCanvas.DefaultHeight = 400;
            // Of the auto-sized categories, only Slot6 and Slot7 fit to the parent here. LoadSize
            // runs in every case afterwards.
            if (DrawCanvas.AutoSizeCanvas)
            {
                if (_category == Category.Slot6 || _category == Category.Slot7)
                    DrawCanvas.FitToParent();
            }
            DrawCanvas.LoadSize();
        }

        /// <summary>
        /// Fallback effect number when a draw stores none.
        /// </summary>
        private int GetEffectStyle() => 0;

        // ==================== 待抽人员准备 ====================

        private void PrepareNameItems()
        {
            // Rebuilds the items the effect scrolls through from the current undrawn pool. It runs
            // for every batch, so people drawn in earlier batches no longer appear.
            _nameItems = _allCandidates.Select(p => new LotteryItem
            {
                Id = p.Id,
                Name = NameMasker.MaskName(p.Name),
                ImagePath = p.ImagePath
            }).ToList();
        }

        // ==================== 抽奖逻辑 ====================

        private void DrawButton_Click(object sender, RoutedEventArgs e)
        {
            StartDraw(false);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            FinishDraw(false);
        }

        private void QuickAddPrizeMenu_Click(object sender, RoutedEventArgs e)
        {
            OpenQuickAddPrize();
        }

        private void OpenQuickAddPrize()
        {
            // Adding a prize while a batch is running would reload the draw under the effect, so
            // the dialog opens only in the Idle state.
            if (_drawState != DrawState.Idle)
            {
                MessageBox.Show(StringTable.StringAt348(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // -1 is passed when no draw is loaded.
            var dialog = new QuickAddPrizeWindow(_currentDraw?.Id ?? -1) { Owner = this };
            if (dialog.ShowDialog() != true) return;
            // The window reloads only when the dialog returns true. The message then depends on
            // whether the dialog reports an appended prize id.
            ReloadAfterPrizeAdded();
            MessageBox.Show(dialog.AppendedPrizeId > 0 ? StringTable.StringAt350() : StringTable.StringAt349(), StringTable.StringAt351(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Reloads after a prize is added: the draw row, the candidates, the canvas and the text.
        /// It then stops the effect, clears the canvas and re-enables Draw, leaving a clean Idle
        /// screen.
        /// </summary>
        private void ReloadAfterPrizeAdded()
        {
            _drawState = DrawState.Idle;
            LoadData();
            // LoadData keeps the old _currentDraw when its query finds no row, so this returns
            // only when no draw was ever loaded.
            if (_currentDraw == null) return;
            LoadCandidatesForDraw();
            SetupDrawCanvas();
            BindCurrentPrize();
            DisplayCurrentDrawInfo();
            _effect?.Stop();
            ApplyAllSavedPositions();
            DrawCanvas.Children.Clear();
            NextButton.IsEnabled = false;
            DrawButton.IsEnabled = true;
        }

        private void StartDraw(bool force = false)
        {
            // Draw is accepted only from Idle. Clicks during Drawing, Ready or Finishing are
            // dropped.
            if (_drawState != DrawState.Idle) return;
            if (!force && (DateTime.Now - _lastDrawActionTime).TotalMilliseconds < ActionDebounceMs) return;
            // The time is recorded before the null check, so even a rejected attempt starts a new
            // 300 ms window.
            _lastDrawActionTime = DateTime.Now;
            if (_currentDraw == null) return;

            // In new-draw mode, the first Draw after a finished batch asks the database how many
            // new winners are still pending for this prize.
            if (_isNewDraw && _newDrawFinished)
            {
                // A positive count keeps new-draw mode running with that batch size. Zero, or a
                // failed query, switches the window to normal drawing.
                int nextCount = GetPendingNewDrawCount(SettingsDatabase.Instance, _currentDraw.Id);
                if (nextCount > 0)
                {
                    _newDrawFinished = false;
                    _newDrawCount = nextCount;
                }
                else
                {
                    // SwitchToNormalDraw loads the default draw. When that prize is already
                    // complete, the window moves on instead of starting a batch.
                    if (!SwitchToNormalDraw()) return;
                    if (_currentDraw.DrawnCount >= _currentDraw.WinnerCount)
                    {
                        HandlePrizeCompleted();
                        return;
                    }
                }
            }

            // Normal mode does not draw beyond WinnerCount. A full prize either moves to the next
            // one or offers the award window.
            if (_currentDraw.DrawnCount >= _currentDraw.WinnerCount && !_isNewDraw)
            {
                HandlePrizeCompleted();
                return;
            }

            // Drawing blocks further StartDraw calls until the effect is ready. The catch below
            // returns the state to Idle on any failure.
            _drawState = DrawState.Drawing;
            try
            {
                _pendingWinners = new List<MediaItem>();
                // Unlike BindCurrentPrize, this is not clamped at 0. The full-prize check above
                // keeps the remainder positive in normal mode.
                _currentBatchCount = _isNewDraw ? _newDrawCount : Math.Min(_currentDraw.DrawPerRound, _currentDraw.WinnerCount - _currentDraw.DrawnCount);
                _drawMode = StringTable.StringAt311();
                DisplayCurrentDrawInfo();
                DrawButton.IsEnabled = false;
                // Background music stops before the looping draw sound starts, so the two players
                // never play at the same time.
                StopBackgroundMusic();
                PlayMusic(StringTable.StringAt352(), true);
                PrepareNameItems();
                _effect?.Stop();
                // Any previous effect is stopped first. A fresh effect is created from the
                // category on every batch.
                _effect = HandlerFactory.Create(_category);

                int scrollCount = _currentDraw.ScrollCount;
                int available = _allCandidates.Count(p => !p.IsDrawn);
                // The scroll count is capped at the number of undrawn candidates but kept at least
                // 1. For example, a ScrollCount of 30 with 8 people left scrolls 8.
                if (scrollCount > available) scrollCount = Math.Max(1, available);

                // Numbering starts at the next winner number, for example 11 after 10 drawn, when
                // the StringAt353 setting is on. Otherwise 0 is passed.
                if (_category == Category.Slot0 && _effect is RevealEffect revealEffect)
                {
                    revealEffect.DisplayColumns = _currentDraw.DisplayColumns;
                    bool showNumbers = SettingsDatabase.Instance.GetSetting(StringTable.StringAt353(), StringTable.StringAt1()) == StringTable.StringAt2();
                    revealEffect.WinnerNumberStart = showNumbers ? Math.Max(1, _currentDraw.DrawnCount + 1) : 0;
                }

                // Column counts for these four effect types are assigned after Initialize.
                _effect.Initialize(DrawCanvas, _nameItems, scrollCount);

                if (_effect is BallSphereEffect ballSphere)
                    ballSphere.LayoutColumns = _currentDraw.DisplayColumns;
                else if (_effect is SphereEffect sphere)
                    sphere.LayoutColumns = _currentDraw.DisplayColumns;
                else if (_effect is BallShowcaseEffect showcase)
                    showcase.LayoutColumns = _currentDraw.DisplayColumns;
                else if (_effect is FloatingItemsEffect floating)
                    floating.LayoutColumns = _currentDraw.DisplayColumns;

                // A RevealBoard pulls winners itself, one at a time, through DrawNextWinner. When
                // its batch is done it calls OnBatchCompleted, which finishes the draw without a
                // Next press.
                if (_effect is RevealBoard board)
                {
                    board.BatchSize = _currentBatchCount;
                    board.WinnerProvider = DrawNextWinner;
                    board.BatchCompleted = OnBatchCompleted;
                }

                // The batch starts before the optional countdown. The countdown later calls
                // FinishDraw, so the effect is already running when it fires.
                _effect.StartBatch();

                if (SettingsDatabase.Instance.GetSetting(StringTable.StringAt354(), StringTable.StringAt1()) == StringTable.StringAt2())
                {
                    StartCountdown();
                }

                // Next is enabled only once the effect is fully set up, and the state becomes
                // Ready together with it.
                NextButton.IsEnabled = true;
                _drawState = DrawState.Ready;
            }
            catch (Exception ex)
            {
                // On any setup error, Draw is enabled again and Next is disabled, so the user can
                // retry from Idle.
                _drawState = DrawState.Idle;
                DrawButton.IsEnabled = true;
                NextButton.IsEnabled = false;
                MessageBox.Show(StringTable.StringAt355() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FinishDraw(bool force = false)
        {
            // Finishing is only possible from Ready. A second Next, a countdown expiry and a
            // batch-completed callback all compete for this one transition.
            if (_drawState != DrawState.Ready) return;
            if (!force && (DateTime.Now - _lastDrawActionTime).TotalMilliseconds < ActionDebounceMs) return;
            _lastDrawActionTime = DateTime.Now;
            // Finishing is set before any work, so a re-entrant call during the writes is
            // rejected.
            _drawState = DrawState.Finishing;

            try
            {
                _drawMode = StringTable.StringAt312();
                NextButton.IsEnabled = false;
                StopMusic();
                PlayMusicOnce(StringTable.StringAt356(), StringTable.StringAt4());
                StopCountdown();

                var batchList = new List<MediaItem>();
                // Saved before the writes so the catch below can roll the in-memory progress back
                // to match the database rollback.
                int drawnBefore = _currentDraw!.DrawnCount, roundBefore = _currentDraw.CurrentRound;
                var undrawnBefore = _allCandidates.Where(p => !p.IsDrawn).ToList();
                using (SqliteConnection conn = SettingsDatabase.Instance.OpenConnection())
                {
                    using (SqliteTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // Tops the pending list up to the batch size. With a batch of 5 where
                            // the board already revealed 2 through DrawNextWinner, only 3 more are
                            // drawn here, and batchList holds only those 3.
                            while (_pendingWinners.Count < _currentBatchCount)
                            {
                                MediaItem? winner = DrawWinner(conn);
                                if (winner == null) break;
                                _pendingWinners.Add(winner);
                                batchList.Add(winner);
                            }
                            // The round counter advances only in normal mode, after all winners of
                            // the round were written with CurrentRound + 1.
                            if (!_isNewDraw)
                            {
                                _currentDraw!.CurrentRound++;
                            }
                            // The finished flag is 1 once DrawnCount reaches WinnerCount. For
                            // example, 12 of 12 gives 1 and 11 of 12 gives 0.
                            SettingsDatabase.Instance.ExecuteWithParams(conn, StringTable.StringAt357(), new Dictionary<string, object>
                            {
                                { StringTable.StringAt358(), _currentDraw!.CurrentRound },
                                { StringTable.StringAt359(), _currentDraw.DrawnCount },
                                { StringTable.StringAt360(), _currentDraw.DrawnCount >= _currentDraw.WinnerCount ? 1 : 0 },
                                { StringTable.StringAt175(), _currentDraw.Id }
                            });
                            // The winner rows, log entries and progress written through conn
                            // commit together. If any write throws, they roll back together, the
                            // count, round and drawn flags go back to their values before the
                            // batch, and the outer catch returns the state to Idle with a message.
                            transaction.Commit();
                        }
                        catch
                        {
                            // A failed rollback is ignored. Winners revealed earlier through
                            // DrawNextWinner were written without this connection and keep their
                            // rows and flags.
                            try { transaction.Rollback(); } catch { }
                            _currentDraw.DrawnCount = drawnBefore;
                            _currentDraw.CurrentRound = roundBefore;
                            foreach (var p in undrawnBefore) p.IsDrawn = false;
                            throw;
                        }
                    }
                }

                // Only winners drawn in this call are handed to the effect. Those already revealed
                // by a RevealBoard are on screen.
                var winnerItems = batchList.Select(p => new LotteryItem
                {
                    Id = p.Id,
                    Name = NameMasker.MaskName(p.Name),
                    ImagePath = p.ImagePath
                }).ToList();

                if (_effect is RevealEffect revealEffect)
                {
                    bool showNumbers = SettingsDatabase.Instance.GetSetting(StringTable.StringAt353(), StringTable.StringAt1()) == StringTable.StringAt2();
                    // The first number of the batch is the current count minus all pending
                    // winners, plus 1. For example, 13 drawn with 3 pending starts at 11.
                    revealEffect.WinnerNumberStart = showNumbers ? Math.Max(1, _currentDraw.DrawnCount - _pendingWinners.Count + 1) : 0;
                }
                _effect?.EnqueueWinners(winnerItems);

                PrizeImage.Visibility = Visibility.Visible;
                PrizeDescriptionBlock.Visibility = Visibility.Visible;
                // The completed mode is chosen when the prize is used up. DisplayCurrentDrawInfo
                // then shows the next prize.
                _drawMode = _currentDraw.DrawnCount >= _currentDraw.WinnerCount ? StringTable.StringAt313() : StringTable.StringAt312();
                DisplayCurrentDrawInfo();
                RefreshWinnerTicker();
                _drawState = DrawState.Idle;
                DrawButton.IsEnabled = true;
                // In new-draw mode this makes the next StartDraw ask the database for more pending
                // winners.
                if (_isNewDraw)
                {
                    _newDrawFinished = true;
                }
            }
            catch (Exception ex)
            {
                _drawState = DrawState.Idle;
                DrawButton.IsEnabled = true;
                NextButton.IsEnabled = false;
                MessageBox.Show(StringTable.StringAt355() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>开始自动停止倒计时</summary>
        private void StartCountdown()
        {
            // The countdown runs from 10 seconds. Each tick lowers it by one, and the draw
            // finishes when it reaches zero.
            _countdownSeconds = 10;
            CountdownBlock.Text = _countdownSeconds.ToString();
            CountdownBlock.Visibility = Visibility.Visible;
            _countdownTimer = new DispatcherTimer();
            _countdownTimer.Interval = TimeSpan.FromSeconds(1);
            _countdownTimer.Tick += CountdownTimer_Tick;
            _countdownTimer.Start();
        }

        private void StopCountdown()
        {
            _countdownTimer?.Stop();
            CountdownBlock.Visibility = Visibility.Collapsed;
        }

        private void CountdownTimer_Tick(object? sender, EventArgs e)
        {
            // The visible values run 10 down to 1. On the tenth tick the value reaches 0, the
            // countdown hides and FinishDraw runs.
            _countdownSeconds--;
            if (_countdownSeconds > 0)
            {
                CountdownBlock.Text = _countdownSeconds.ToString();
                return;
            }
            // FinishDraw is called without force, but ten seconds have passed since StartDraw, so
            // the debounce does not block it.
            StopCountdown();
            FinishDraw(false);
        }

        private bool IsSignatureMismatch()
        {
            // The signature is checked once. Every later winner in this window reuses the cached
            // answer.
            if (!_signatureMismatch.HasValue)
            {
                Licensing.RefreshSignature();
                _signatureMismatch = Licensing.IsRegistered && !Licensing.SignatureValid;
            }
            return _signatureMismatch.Value;
        }

        /// <summary>
        /// Picks one winner and writes the result. With a connection, every write and the log go
        /// through that connection, and so into the caller's transaction. With null, each write
        /// runs on its own through ExecuteUpdate.
        /// </summary>
        private MediaItem? DrawWinner(SqliteConnection? connection = null)
        {
            if (_currentDraw == null) return null;

            var db = SettingsDatabase.Instance;
            // When repeats are allowed, winners are never flagged drawn, so the same person can
            // win again.
            bool allowRepeat = db.GetSetting(StringTable.StringAt369(), StringTable.StringAt1()) == StringTable.StringAt2();

            // People already picked in the current batch are excluded as well, so one batch never
            // repeats a name while others are left.
            var pool = _allCandidates.Where(p => !p.IsDrawn && !_pendingWinners.Contains(p)).ToList();
            if (pool.Count == 0)
            {
                // An empty pool either ends the draw with null or, when repeats are allowed,
                // reopens the whole candidate list, including this batch's winners.
                if (allowRepeat)
                    pool = _allCandidates.ToList();
                else
                    return null;
            }
            if (pool.Count == 0) return null;

            // The index is drawn uniformly from the pool with the cryptographic
            // RandomNumberGenerator.
            MediaItem winner = pool[RandomNumberGenerator.GetInt32(pool.Count)];

            // The winner is flagged drawn only when repeats are off and no signature mismatch was
            // found. In the other cases the person stays in the pool.
            if (!allowRepeat && !IsSignatureMismatch())
            {
                winner.IsDrawn = true;
            }
            // The drawn count goes up for every winner, whether repeats are allowed or not.
            _currentDraw.DrawnCount++;
            // New-draw mode fills the lowest free winner number for the prize. Normal mode uses
            // the running count, so the 11th winner is number 11.
            int winnerNo = _isNewDraw ? GetNextWinnerNumber(db, _currentDraw.Id, connection) : _currentDraw.DrawnCount;

            // The round is stored as CurrentRound + 1 in normal mode, because FinishDraw raises
            // CurrentRound only after the whole batch.
            ExecuteWrite(db, connection, StringTable.StringAt370(), new Dictionary<string, object>
            {
                { StringTable.StringAt371(), _currentDraw.Id },
                { StringTable.StringAt359(), winner.Id },
                { StringTable.StringAt358(), _isNewDraw ? _currentDraw.CurrentRound : _currentDraw.CurrentRound + 1 },
                { StringTable.StringAt372(), winnerNo },
                { StringTable.StringAt373(), DateTime.Now.ToString(StringTable.StringAt10()) }
            });
            // New-draw mode runs one extra write for the prize per winner.
            if (_isNewDraw)
            {
                ExecuteWrite(db, connection, StringTable.StringAt374(), new Dictionary<string, object> { { StringTable.StringAt371(), _currentDraw.Id } });
            }
            // The person's row is updated only when the in-memory drawn flag was set above, so
            // memory and database agree.
            if (!allowRepeat && !IsSignatureMismatch())
            {
                ExecuteWrite(db, connection, StringTable.StringAt375(), new Dictionary<string, object> { { StringTable.StringAt175(), winner.Id } });
            }

            // The event type and message text differ between normal and new-draw mode. The normal
            // message adds the group in brackets when one is set.
            string eventType = _isNewDraw ? StringTable.StringAt377() : StringTable.StringAt376();
            string message;
            if (!_isNewDraw)
            {
                message = _currentDraw.Name + StringTable.StringAt378() + (_currentDraw.CurrentRound + 1) + StringTable.StringAt379() + _currentDraw.DrawnCount + StringTable.StringAt380() + winner.Name
                    + (string.IsNullOrWhiteSpace(winner.GroupName) ? StringTable.StringAt4() : StringTable.StringAt381() + winner.GroupName + StringTable.StringAt382());
            }
            else
            {
                message = _currentDraw.Name + StringTable.StringAt383() + winnerNo + StringTable.StringAt380() + winner.Name;
            }

            // The log uses the same connection when one is given, so the log entry commits or
            // rolls back with the winner row.
            if (connection != null)
                db.LogEventOn(connection, eventType, message);
            else
                db.LogEvent(eventType, message);
            return winner;
        }

        /// <summary>
        /// Sends one write either through the open connection or through ExecuteUpdate. The
        /// caller's connection decides whether the write joins a transaction.
        /// </summary>
        private static void ExecuteWrite(SettingsDatabase db, SqliteConnection? connection, string sql, Dictionary<string, object>? parameters = null)
        {
            if (connection != null)
            {
                db.ExecuteWithParams(connection, sql, parameters);
                return;
            }
            db.ExecuteUpdate(sql, parameters);
        }

        /// <summary>取当前奖项下最小的未使用中奖序号</summary>
        private int GetNextWinnerNumber(SettingsDatabase db, int prizeId, SqliteConnection? conn = null)
        {
            try
            {
                // Reads the used numbers through the transaction's connection when one is given,
                // so numbers written earlier in the same batch count as used.
                DataTable table = conn == null
                    ? db.QueryDataTable(StringTable.StringAt384() + prizeId, null)
                    : db.QueryTable(conn, StringTable.StringAt384() + prizeId, null);
                var used = new HashSet<int>(table.AsEnumerable().Select(row => Convert.ToInt32(row[StringTable.Text763()])));
                // Finds the smallest positive number not yet used. For example, used {1, 2, 4}
                // gives 3, and an empty set gives 1.
                int next = 1;
                while (used.Contains(next)) next++;
                return next;
            }
            catch
            {
                // Any failure falls back to 1.
                return 1;
            }
        }

        /// <summary>
        /// Callback for a RevealBoard. It adds one winner per call outside any transaction. It
        /// returns null once the batch is full, when the state is no longer Ready, or when nobody
        /// is left.
        /// </summary>
        private LotteryItem? DrawNextWinner()
        {
            if (_drawState != DrawState.Ready) return null;
            if (_pendingWinners.Count >= _currentBatchCount) return null;

            // Null means no connection, so each of these writes commits on its own straight away.
            MediaItem? winner = DrawWinner(null);
            if (winner == null)
            {
                MessageBox.Show(StringTable.StringAt385(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            _pendingWinners.Add(winner);
            // The text and ticker update after every single reveal, not only at the end of the
            // batch.
            _drawMode = StringTable.StringAt311();
            DisplayCurrentDrawInfo();
            RefreshWinnerTicker();
            return new LotteryItem { Id = winner.Id, Name = NameMasker.MaskName(winner.Name), ImagePath = winner.ImagePath };
        }

        /// <summary>
        /// Reads the number of new winners still wanted for the prize. No row, or any error, counts
        /// as 0, which ends new-draw mode.
        /// </summary>
        private int GetPendingNewDrawCount(SettingsDatabase db, int prizeId)
        {
            try
            {
                DataTable table = db.QueryDataTable(StringTable.Text386() + prizeId + StringTable.Text387(), null);
                return table.Rows.Count > 0 ? Convert.ToInt32(table.Rows[0][StringTable.StringAt251()]) : 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Leaves new-draw mode for good in this window and loads the default draw with all of its
        /// setup. It returns false and disables Draw when no draw row exists.
        /// </summary>
        private bool SwitchToNormalDraw()
        {
            _isNewDraw = false;
            _newDrawId = -1;
            _newDrawCount = 0;
            _newDrawFinished = false;
            _drawState = DrawState.Idle;

            // Uses the same query as the constructor's default load.
            DataTable table = SettingsDatabase.Instance.QueryDataTable(StringTable.StringAt292(), null);
            if (table.Rows.Count == 0)
            {
                _dataLoadFailed = true;
                DrawButton.IsEnabled = false;
                MessageBox.Show(StringTable.Text388(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            // Progress columns are read here, so the normal round and drawn counts pick up where
            // they were saved.
            _currentDraw = ReadDrawConfig(table.Rows[0], true);
            LoadCandidatesForDraw();
            SetupDrawCanvas();
            BindCurrentPrize();
            _effect?.Stop();
            ApplyAllSavedPositions();
            DrawCanvas.Children.Clear();
            return true;
        }

        /// <summary>
        /// Called when the current prize is full. Moves to the next prize by sort order and starts
        /// it straight away, or, when none is left, offers to open the award window.
        /// </summary>
        private void HandlePrizeCompleted()
        {
            var table = SettingsDatabase.Instance.QueryDataTable(StringTable.Text389(), new Dictionary<string, object> { { StringTable.StringAt338(), _currentDraw!.SortOrder }, { StringTable.StringAt339(), _currentDraw.Id } });
            // Reads a count from the first row. A positive count means at least one later prize
            // exists.
            if (Convert.ToInt32(table.Rows[0][StringTable.StringAt251()]) > 0)
            {
                LoadNextPrize();
                // Forced because StartDraw has just set _lastDrawActionTime. Without force, the
                // debounce would drop this immediate start.
                StartDraw(true);
                return;
            }
            // The award window opens only when the user answers Yes.
            if (MessageBox.Show(StringTable.Text390(), StringTable.Text391(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                new AwardWindow(_screenIndex).Show();
            }
        }

        /// <summary>
        /// Loads the prize after the current one and resets the canvas and effect for it. With no
        /// next prize, Draw is disabled and the window stays on the finished prize.
        /// </summary>
        private void LoadNextPrize()
        {
            DataTable table = SettingsDatabase.Instance.QueryDataTable(StringTable.StringAt337(), new Dictionary<string, object> { { StringTable.StringAt338(), _currentDraw!.SortOrder }, { StringTable.StringAt339(), _currentDraw.Id } });
            if (table.Rows.Count > 0)
            {
                // Progress is not read here, so the new prize starts from the DrawConfig defaults
                // for round and drawn count.
                _currentDraw = ReadDrawConfig(table.Rows[0], false);
                LoadCandidatesForDraw();
                SetupDrawCanvas();
                BindCurrentPrize();
                _effect?.Stop();
                ApplyAllSavedPositions();
                DrawCanvas.Children.Clear();
                _drawState = DrawState.Idle;
                return;
            }
            DrawButton.IsEnabled = false;
            _drawState = DrawState.Idle;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            var setting = SettingsDatabase.Instance;
            // Both keys are read on every key press, so a changed setting takes effect without
            // reopening the window.
            string drawKey = setting.GetSetting(StringTable.Text393(), StringTable.Text394());
            string nextKey = setting.GetSetting(StringTable.Text395(), StringTable.Text394());
            // F10 arrives as Key.System, with the key itself in SystemKey.
            var pressed = e.Key == Key.System ? e.SystemKey : e.Key;

            // A key triggers an action only while its button is enabled and visible, so the state
            // rules and the hide-buttons setting apply to keys too.
            if (pressed == ParseActionKey(drawKey) && DrawButton.IsEnabled && DrawButton.Visibility == Visibility.Visible)
            {
                StartDraw(false);
                return;
            }
            if (pressed == ParseActionKey(nextKey) && NextButton.IsEnabled && NextButton.Visibility == Visibility.Visible)
            {
                FinishDraw(false);
                return;
            }
            // S and F7 are checked after the configured keys. If the draw key is set to S, S draws
            // instead of opening the award window.
            if (e.Key == Key.S || e.Key == Key.F7)
            {
                new AwardWindow(_screenIndex).Show();
                return;
            }
            if (e.Key == Key.F4)
            {
                OpenQuickAddPrize();
                return;
            }
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>将设置中的按键名称转换为按键</summary>
        private Key ParseActionKey(string keyName)
        {
            // Matching ignores case. The two names checked first map to Enter and Space.
            string key = keyName.ToLower();
            if (key == StringTable.Text431()) return Key.Enter;
            if (key == StringTable.Text432()) return Key.Space;

            string[] functionKeys =
            {
                StringTable.Text399(), StringTable.Text401(), StringTable.Text403(), StringTable.Text405(), StringTable.Text407(),
                StringTable.Text409(), StringTable.Text411(), StringTable.Text413(), StringTable.Text415(), StringTable.Text418(), StringTable.Text419(), StringTable.Text420()
            };
            int index = Array.IndexOf(functionKeys, key);
            // Relies on F1 to F12 being consecutive in the Key enum. The name at index 0 gives F1
            // and the one at index 11 gives F12.
            if (index >= 0) return Key.F1 + index;

            string[] digitKeys =
            {
                StringTable.Text417(), StringTable.Text400(), StringTable.Text402(), StringTable.Text404(), StringTable.Text406(),
                StringTable.Text408(), StringTable.Text410(), StringTable.Text412(), StringTable.Text414(), StringTable.Text416()
            };
            index = Array.IndexOf(digitKeys, key);
            // The same index mapping for D0 to D9. The first name in this list gives D0.
            if (index >= 0) return Key.D0 + index;

            switch (key)
            {
                case "a": return Key.A;
                case "b": return Key.B;
                case "c": return Key.C;
                case "d": return Key.D;
                case "e": return Key.E;
                case "s": return Key.S;
                case "w": return Key.W;
            }
            // Any other name maps to Enter.
            return Key.Enter;
        }

        /// <summary>播放音效，可循环</summary>
        private void PlayMusic(string settingKey, bool loop = false)
        {
            // A missing setting or a missing file plays nothing and leaves the current sound
            // running.
            string musicPath = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(settingKey, StringTable.StringAt4()));
            if (string.IsNullOrEmpty(musicPath) || !File.Exists(musicPath)) return;

            try
            {
                StopMusic();
                _musicLooping = loop;
                var reader = new AudioFileReader(musicPath);
                var player = new WaveOutEvent();
                player.PlaybackStopped += (s, args) =>
                {
                    // The loop restarts only while this player and reader are still the current
                    // ones and looping is on. A replaced or stopped player disposes itself instead
                    // of coming back.
                    if (_musicLooping && _musicPlayer == player && _musicReader == reader)
                    {
                        try
                        {
                            reader.Position = 0;
                            player.Play();
                        }
                        catch { }
                    }
                    else
                    {
                        // StopMusic may already have disposed these, so failures here are ignored.
                        try { player.Dispose(); } catch { }
                        try { reader.Dispose(); } catch { }
                    }
                };
                player.Init(reader);
                player.Play();
                _musicPlayer = player;
                _musicReader = reader;
            }
            catch { }
        }

        /// <summary>播放一次性音效</summary>
        private void PlayMusicOnce(string settingKey, string fallbackKey = "")
        {
            // The fallback key is tried only when the first setting resolves to empty. FinishDraw
            // passes StringAt4 as the fallback key.
            string path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(settingKey, StringTable.StringAt4()));
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(fallbackKey))
            {
                path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(fallbackKey, StringTable.StringAt4()));
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

            try
            {
                var reader = new AudioFileReader(path);
                var player = new WaveOutEvent();
                // A one-shot sound keeps no field. Its player and reader are freed when playback
                // stops.
                player.PlaybackStopped += (s, args) =>
                {
                    try { player.Dispose(); } catch { }
                    try { reader.Dispose(); } catch { }
                };
                player.Init(reader);
                player.Play();
            }
            catch { }
        }

        /// <summary>停止音效</summary>
        private void StopMusic()
        {
            // Looping is switched off before Stop, so the PlaybackStopped handler does not restart
            // the sound it is stopping.
            _musicLooping = false;
            try
            {
                _musicPlayer?.Stop();
                _musicPlayer?.Dispose();
            }
            catch { }
            try
            {
                _musicReader?.Dispose();
            }
            catch { }

            _musicPlayer = null;
            _musicReader = null;
        }

        /// <summary>循环播放背景音乐</summary>
        private void PlayBackgroundMusic()
        {
            // Only one background track plays at a time, because StopBackgroundMusic runs before a
            // new reader is opened.
            string path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(StringTable.Text433(), StringTable.StringAt4()));
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

            try
            {
                StopBackgroundMusic();
                _backgroundReader = new AudioFileReader(path);
                _backgroundPlayer = new WaveOutEvent();
                _backgroundPlayer.Init(_backgroundReader);
                // Loops the track by rewinding on each stop.
                _backgroundPlayer.PlaybackStopped += BackgroundPlayer_PlaybackStopped;
                _backgroundPlayer.Play();
            }
            catch { }
        }

        private void BackgroundPlayer_PlaybackStopped(object? sender, StoppedEventArgs e)
        {
            // After StopBackgroundMusic has cleared the fields, a late stop event finds them null
            // and does not restart the music.
            if (_backgroundReader != null && _backgroundPlayer != null)
            {
                _backgroundReader.Position = 0;
                _backgroundPlayer.Play();
            }
        }

        /// <summary>停止背景音乐</summary>
        private void StopBackgroundMusic()
        {
            // The player and the reader are disposed separately, so a failure in one still lets
            // the other be freed and both fields be cleared.
            try
            {
                if (_backgroundPlayer != null)
                {
                    _backgroundPlayer.Stop();
                    _backgroundPlayer.Dispose();
                }
            }
            catch { }
            try { if (_backgroundReader != null) _backgroundReader.Dispose(); } catch { }
            _backgroundPlayer = null;
            _backgroundReader = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A load failure in the constructor closes the window here. The constructor cannot
            // close a window that is not shown yet.
            if (_dataLoadFailed) { Close(); return; }
            PlayBackgroundMusic();
            // Queued at Loaded priority so it runs after the pending layout. Saved positions then
            // see real ActualWidth values.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(OnLayoutLoaded));
        }

        private void OnLayoutLoaded()
        {
            ApplyAllSavedPositions();
            // Window resizes are handled only after the first layout, so an early SizeChanged
            // cannot apply positions to a window that has not been laid out.
            _sizeHandlerReady = true;
        }

        private void LotteryWindow_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            // Resizes during a batch are ignored, so the running effect is not laid out again
            // mid-draw.
            if (!_sizeHandlerReady || _drawState != DrawState.Idle) return;
            if (_resizeDebounceTimer == null)
            {
                _resizeDebounceTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(200)
                };
                _resizeDebounceTimer.Tick += ProcessWindowSizeChanged;
            }

            // Restarting the 200 ms timer on every event means positions are applied once, 200 ms
            // after the last resize.
            _resizeDebounceTimer.Stop();
            _resizeDebounceTimer.Start();
        }

        private void ProcessWindowSizeChanged(object? sender, EventArgs e)
        {
            // The debounce timer fires only once per burst of resizes.
            _resizeDebounceTimer?.Stop();
            if (_sizeHandlerReady)
            {
                ApplyAllSavedPositions();
            }
        }

        private void DrawCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every canvas size change lays the current effect's cards out again.
            _effect?.LayoutCards();
        }

        private void OnBatchCompleted()
        {
            if (_drawState != DrawState.Ready) return;
            // Deferred so FinishDraw runs after the board's callback returns. Force skips the
            // debounce, which could otherwise drop a completion that comes soon after the last
            // action.
            Dispatcher.BeginInvoke(new Action(() => FinishDraw(true)));
        }

        private void ApplyAllSavedPositions()
        {
            Action closeAction = CloseWindowSafely;
            // AddCloseMenuItem checks the menu headers first, so calling this method again after a
            // reload or resize adds no duplicate Close items.
            AddCloseMenuItem(TitleBlock.ContextMenu, closeAction);
            AddCloseMenuItem(SubtitleBlock.ContextMenu, closeAction);
            AddCloseMenuItem(PrizeNameBlock.ContextMenu, closeAction);
            AddCloseMenuItem(PrizeDescriptionBlock.ContextMenu, closeAction);
            AddCloseMenuItem(DrawInfoBlock.ContextMenu, closeAction);
            AddCloseMenuItem(PrizeImage.ContextMenu, closeAction);
            AddCloseMenuItem(WinnerTickerBlock.ContextMenu, closeAction);

            try
            {
                TitleBlock.LoadSettings();
                SubtitleBlock.LoadSettings();
                PrizeNameBlock.LoadSettings();
                PrizeDescriptionBlock.LoadSettings();
                DrawInfoBlock.LoadSettings();
                PrizeImage.RestoreState();
                DrawButton.RestorePosition();
                NextButton.RestorePosition();
                // Restoring positions can show the buttons again, so the hide setting is applied
                // after them.
                if (_hideButtons) DrawButton.Visibility = NextButton.Visibility = Visibility.Collapsed;
                // The canvas default width is the stage's laid-out width here. The 1280 fallback
                // in SetupDrawCanvas is not used.
                DrawCanvas.DefaultWidth = StageCanvas.ActualWidth;
                DrawCanvas.DefaultHeight = 400;
                // Auto-sized canvases lay their cards out again, and only Slot6 fits to the parent
                // at this point. Other canvases use their saved size.
                if (DrawCanvas.AutoSizeCanvas)
                {
                    if (_category == Category.Slot6)
                        DrawCanvas.FitToParent();
                    _effect?.LayoutCards();
                }
                else
                {
                    DrawCanvas.LoadSize();
                }
                DrawCanvas.RestorePosition();
                WinnerTickerBlock.LoadSettings();

                // Every draggable control gets the same reset-all action, so resetting any one of
                // them moves all of them back to their default places.
                Action restoreAll = RestoreControlsToDefaultPositions;
                TitleBlock.RestoreAllHandler = restoreAll;
                SubtitleBlock.RestoreAllHandler = restoreAll;
                PrizeNameBlock.RestoreAllHandler = restoreAll;
                PrizeDescriptionBlock.RestoreAllHandler = restoreAll;
                DrawInfoBlock.RestoreAllHandler = restoreAll;
                PrizeImage.RestoreAllHandler = restoreAll;
                DrawButton.RestoreAllHandler = restoreAll;
                NextButton.RestoreAllHandler = restoreAll;
                WinnerTickerBlock.RestoreAllHandler = restoreAll;
            }
            catch { }
        }

        private void RestoreControlsToDefaultPositions()
        {
            try
            {
                // Falls back to 1920 before layout. The right margin scales from 100 px at 1920,
                // so a 1280 stage gives about 66.7.
                double width = StageCanvas.ActualWidth > 0 ? StageCanvas.ActualWidth : 1920;
                double rightMargin = 100 * (width / 1920.0);

                ApplyCenterHorizontal(TitleBlock, width);
                ApplyCenterHorizontal(SubtitleBlock, width);

                ApplyRightAlign(PrizeNameBlock, width, rightMargin);
                ApplyRightAlign(PrizeImage, width, rightMargin);
                ApplyRightAlign(PrizeDescriptionBlock, width, rightMargin);

                ApplyCenterHorizontal(DrawInfoBlock, width);

                // The gap scales from 20 px at 1920, the same way as the right margin.
                ApplyCenteredPairHorizontal(DrawButton, NextButton, width, 20 * (width / 1920.0));
                if (_hideButtons) DrawButton.Visibility = NextButton.Visibility = Visibility.Collapsed;

                // The ticker is measured at its desired width and centred. Its left edge is never
                // placed below 0.
                if (WinnerTickerBlock.Parent is Canvas tickerCanvas && tickerCanvas.ActualWidth > 0)
                {
                    WinnerTickerBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    double tickerWidth = WinnerTickerBlock.DesiredSize.Width;
                    Canvas.SetLeft(WinnerTickerBlock, Math.Max(0, (tickerCanvas.ActualWidth - tickerWidth) / 2));
                }
                WinnerTickerBlock.ShowElement();
            }
            catch { }
        }

        private static double GetRenderWidth(FrameworkElement element)
        {
            // Uses the laid-out width when there is one. Otherwise the element is measured with
            // unlimited space and its desired width is used.
            double w = element.ActualWidth;
            if (w > 0) return w;
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return element.DesiredSize.Width;
        }

        /// <summary>核心策略：水平居中</summary>
        private void ApplyCenterHorizontal(FrameworkElement element, double width)
        {
            // Centres only elements placed directly on a Canvas, and never places the left edge
            // below 0. For example, a 600-wide title on a 1920 stage gets Left 660.
            double ew = GetRenderWidth(element);
            if (element.Parent is Canvas)
                Canvas.SetLeft(element, Math.Max(0, (width - ew) / 2));

            if (element is DraggableTextBlock tb)
            {
                tb.ShowElement();
            }
            else if (element is DraggableImage img)
            {
                img.Show();
            }
            else if (element is DraggableButton btn)
            {
                btn.Show();
            }
        }

        /// <summary>核心策略：右对齐，按实际宽度计算坐标</summary>
        private void ApplyRightAlign(FrameworkElement element, double width, double rightMargin)
        {
            // The left edge is the stage width minus the element width minus the margin, floored
            // at 0. For example, 1920 - 400 - 100 gives 1420.
            double ew = GetRenderWidth(element);
            if (element.Parent is Canvas)
            {
                Canvas.SetLeft(element, Math.Max(0, width - ew - rightMargin));
            }

            if (element is DraggableTextBlock tb)
            {
                tb.ShowElement();
            }
            else if (element is DraggableImage img)
            {
                img.Show();
            }
            else if (element is DraggableButton btn)
            {
                btn.Show();
            }
        }

        /// <summary>核心策略：按钮组水平居中（按实际宽度计算每个按钮的坐标）</summary>
        private void ApplyCenteredPairHorizontal(DraggableButton left, DraggableButton right, double width, double gap)
        {
            double leftW = GetRenderWidth(left);
            double rightW = GetRenderWidth(right);
            double totalW = leftW + gap + rightW;
            // The pair is centred as one block. Two 200-wide buttons with a gap of 20 on a 1920
            // stage give a block of 420, so the left button sits at 750 and the right one at 970.
            double leftStart = Math.Max(0, (width - totalW) / 2);

            if (left.Parent is Canvas)
                Canvas.SetLeft(left, leftStart);
            if (right.Parent is Canvas)
                Canvas.SetLeft(right, leftStart + leftW + gap);

            left.Show();
            right.Show();
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Audio, timers and the effect stop before the progress is saved, so nothing keeps
            // playing or ticking while the window closes.
            StopBackgroundMusic();
            StopMusic();
            _tickerTimer?.Stop();
            _countdownTimer?.Stop();
            _effect?.Stop();
            // Saves the in-memory round and drawn count for the current draw, so the next load
            // resumes from these values.
            if (_currentDraw != null)
            {
                SettingsDatabase.Instance.ExecuteUpdate(StringTable.Text434(), new Dictionary<string, object>
                {
                    { StringTable.StringAt358(), _currentDraw.CurrentRound },
                    { StringTable.StringAt359(), _currentDraw.DrawnCount },
                    { StringTable.StringAt175(), _currentDraw.Id }
                });
            }
        }

        private void AddCloseMenuItem(ContextMenu? menu, Action action)
        {
            // A null menu is skipped. An existing item with the same header, compared ordinally,
            // stops the method before anything is added.
            if (menu == null) return;
            foreach (var item in menu.Items)
            {
                if (item is MenuItem menuItem && string.Equals(menuItem.Header as string, StringTable.Text435(), StringComparison.Ordinal)) return;
            }
            menu.Items.Add(new Separator());
            var closeItem = new MenuItem { Header = StringTable.Text435() };
            // The click goes through InvokeMenuAction, which ignores any exception from the
            // action.
            closeItem.Click += (s2, e2) => { InvokeMenuAction(action); };
            menu.Items.Add(closeItem);
        }

        private void InvokeMenuAction(Action action)
        {
            try
            {
                action();
            }
            catch { }
        }

        private void CloseWindowSafely()
        {
            try
            {
                Close();
            }
            catch { }
        }
    }
}
