/*
 * Runs a number draw in which each unit gets one number from its own configured range, and the
 * units are rolled and stopped one at a time until all of them hold a value. Every setting is read
 * from SettingsDatabase at the moment it is used, so properties such as DigitCount, SpeedMs and
 * the range getters always reflect the latest stored values. Control passes from StartRoll through
 * the RollingTick timer to StopRoll. StopRoll slows down over five ticks and hands off to
 * ConfirmStop, which stores the value, plays a scale pulse and finishes in OnStopSpinDone.
 * OnStopSpinDone records a history entry once every unit is filled. _currentNumbers is the shared
 * state, and _isRolling and _isStopping keep draws from overlapping. Results are kept in a
 * JSON-persisted history of 20 entries, shown both in a panel and in a scrolling ticker, while
 * NAudio plays a looping start clip, a one-shot stop clip and ambient music.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using App.Text;
using Carousel;
using NAudio.Wave;
using TelsaTo.WPF.Controls;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// 数字选号机：范围内高速滚动数字，单位可自定义。
    /// 自由配置背景、范围、速度、声效。
    /// </summary>
    public partial class NumberLotteryWindow : Window
    {
        private const string LabelKey = "NumberLottery_Label";
        private const string CountKey = "NumberLottery_Count";
        private const string OrderKey = "NumberLottery_Order";
        private const string SpeedKey = "NumberLottery_Speed";
        private const string EnableSoundKey = "NumberLottery_EnableSound";
        private const string FontNameKey = "NumberLottery_FontName";
        private const string FontSizeKey = "NumberLottery_FontSize";
        private const string FontColorKey = "NumberLottery_FontColor";
        private const string FontBoldKey = "NumberLottery_FontBold";
        /// <summary>
        /// The {0} placeholder is the unit index, so unit 2's bounds live under the keys
        /// NumberLottery_Range_2_Min and NumberLottery_Range_2_Max. Only unit 0 falls back to a
        /// shared range key when its own key is empty.
        /// </summary>
        private const string RangeMinFormat = "NumberLottery_Range_{0}_Min";
        private const string RangeMaxFormat = "NumberLottery_Range_{0}_Max";
        private const string ExcludeFourKey = "NumberLottery_ExcludeFour";
        private const string ExcludeListKey = "NumberLottery_ExcludeList";
        private const string Label2Key = "NumberLottery_Label2";
        private const string HintFontKey = "NumberLottery_HintFont";
        private const string HintFont2Key = "NumberLottery_HintFont2";
        private const string StartSoundKey = "NumberLottery_StartSound";
        private const string StopSoundKey = "NumberLottery_StopSound";
        private const string BackgroundKey = "NumberLottery_Background";
        private const string StartHotkeyKey = "NumberLottery_StartHotkey";
        private const string ShowSubtitleKey = "NumberLottery_ShowSubtitle";
        private const string DigitJumpKey = "NumberLottery_DigitJump";
        private const string ShowHistoryKey = "NumberLottery_ShowHistory";
        private const string HistoryKey = "NumberLottery_History";

        /// <summary>
        /// _rollTimer redraws the rolling unit, and _stopTimer runs the slow-down ticks after a
        /// stop request. _pulseTimer animates the glow of "?" placeholders, and _historyScrollTimer
        /// moves the ticker.
        /// </summary>
        private DispatcherTimer? _rollTimer;
        private DispatcherTimer? _stopTimer;
        private DispatcherTimer? _pulseTimer;
        private DispatcherTimer? _historyScrollTimer;
        /// <summary>
        /// _isRolling is set by StartRoll and _isStopping by StopRoll, and ConfirmStop clears both.
        /// While either flag is set, StartRoll refuses to begin, and StopRoll refuses to run twice.
        /// </summary>
        private bool _isRolling;
        private bool _isStopping;
        /// <summary>
        /// Index of the unit currently rolling or stopping, or -1 when no unit is active. GetRow
        /// returns an empty row for -1, so ticks aimed at it draw nothing.
        /// </summary>
        private int _stopIndex = -1;
        /// <summary>
        /// A value of 1 puts the window on the second screen when more than one screen exists; any
        /// other value uses the first screen.
        /// </summary>
        private int _monitorRole;
        /// <summary>
        /// Set once the deferred first layout has run. Before that, size changes do not trigger a
        /// relayout.
        /// </summary>
        private bool _initialized;
        private DispatcherTimer? _layoutDebounceTimer;
        /// <summary>
        /// The start clip currently playing. PlaySound replaces it and StopSoundPlayback releases
        /// it, and _loopSound tells its PlaybackStopped handler whether to rewind and replay.
        /// </summary>
        private IWavePlayer? _soundPlayer;
        private AudioFileReader? _soundReader;
        private bool _loopSound;
        /// <summary>
        /// Background music, paused when a roll starts. StopAmbient nulls these fields so the old
        /// player's PlaybackStopped handler no longer restarts it.
        /// </summary>
        private IWavePlayer? _ambientPlayer;
        private AudioFileReader? _ambientReader;

        /// <summary>
        /// One entry per unit, indexed like _digitBlocks. FirstUnstoppedIndex and OnStopSpinDone
        /// read it to decide which unit rolls next and whether the draw is complete.
        /// </summary>
        private readonly List<int> _currentNumbers = new();
        /// <summary>
        /// One list of TextBlocks per unit, with one block per digit of that unit's maximum. Each
        /// TextBlock's Parent is its Border, and the styling code reaches the frame through that
        /// link.
        /// </summary>
        private readonly List<List<TextBlock>> _digitBlocks = new();
        /// <summary>
        /// _history holds entries oldest first, capped at 20. _historyText is the ticker string
        /// with the newest entry first, and _historyCount is the number given to the latest entry.
        /// </summary>
        private readonly List<string> _history = new();
        private string _historyText = string.Empty;
        private int _historyCount;

        /// <summary>
        /// A counter shared by the placeholder pulse and the roll tick. The pulse uses it modulo 12
        /// and the roll jump uses it modulo 2.
        /// </summary>
        private int _spinTick;
        private Random _rnd = new();
        private bool _enableDigitJump = true;

        /// <summary>
        /// Order matters here. InitializeComponent must run before anything touches named elements,
        /// and InitDigitBlocks builds the blocks and restyles them after RestoreConfig has loaded
        /// the labels. RestoreHistory fills the ticker before StartHistoryTicker begins moving it.
        /// </summary>
        public NumberLotteryWindow(int monitorRole = 0)
        {
            this.Icon = AppIcon.Source;

            _monitorRole = monitorRole;
            InitializeComponent();
            ApplyWindowMode();
            RestoreConfig();
            InitContextMenu();
            InitDigitBlocks();
            RestoreHistory();
            StartHistoryTicker();
            this.Closed += RollWindow_Closed;
        }

        /// <summary>
        /// In window mode the size comes from settings, is held to at least 400x300 and defaults to
        /// 1280x800 when the text does not parse, and the window is centred on the chosen screen.
        /// Otherwise the window is borderless, covers the screen's bounds and is maximized. Any
        /// exception leaves the XAML defaults in place.
        /// </summary>
        private void ApplyWindowMode()
        {
            try
            {
                bool useWindow = SettingsDatabase.Instance.GetSetting(ConfigKeys.MonitorModeIndex, ConfigDefaults.MonitorModeFullScreen) == ConfigDefaults.MonitorModeWindow;
                var screens = System.Windows.Forms.Screen.AllScreens;
                // The second screen is used only when _monitorRole is 1 and a second screen
                // exists; every other case falls back to the first screen.
                System.Drawing.Rectangle area = _monitorRole == 1 && screens.Length > 1
                    ? screens[1].Bounds : screens[0].Bounds;
                if (useWindow)
                {
                    // A stored width of "300" becomes 400, and "abc" fails to parse and gives
                    // 1280.
                    double w = double.TryParse(SettingsDatabase.Instance.GetSetting(ConfigKeys.MonitorWindowWidth, ConfigDefaults.MonitorWindowWidthDefault), out var ww) ? Math.Max(400, ww) : 1280;
                    double h = double.TryParse(SettingsDatabase.Instance.GetSetting(ConfigKeys.MonitorWindowHeight, ConfigDefaults.MonitorWindowHeightDefault), out var wh) ? Math.Max(300, wh) : 800;
                    WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                    ResizeMode = System.Windows.ResizeMode.CanResize;
                    WindowState = System.Windows.WindowState.Normal;
                    Width = w; Height = h;
                    // Centring example: on a 1920-wide screen at x = 0 with w = 1280, Left = 0 +
                    // (1920 - 1280) / 2 = 320.
                    Left = area.Left + (area.Width - w) / 2;
                    Top = area.Top + (area.Height - h) / 2;
                }
                else
                {
                    WindowStyle = System.Windows.WindowStyle.None;
                    ResizeMode = System.Windows.ResizeMode.NoResize;
                    // Bounds are set before maximizing so the window is positioned on the chosen
                    // screen when it maximizes.
                    Left = area.Left; Top = area.Top; Width = area.Width; Height = area.Height;
                    WindowState = System.Windows.WindowState.Maximized;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads straight from the settings store on every call with no caching, so each property
        /// built on it costs one lookup per access.
        /// </summary>
        private string Cfg(string key, string fb) => SettingsDatabase.Instance.GetSetting(key, fb);

        private void RestoreConfig()
        {
            TitleText.Text = Cfg(LabelKey, "今日中奖数字");
            string subt = Cfg(Label2Key, ConfigDefaults.EmptyString);
            SubtitleText.Text = subt ?? string.Empty;
            // A blank or whitespace-only subtitle is collapsed rather than shown as an empty line.
            SubtitleText.Visibility = string.IsNullOrWhiteSpace(subt) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            ApplyFont(TitleText, HintFontKey);
            ApplyFont(SubtitleText, HintFont2Key);

            // A background set for this window wins. When none is set the general background is
            // used, the file must exist, and a failed load keeps the current image.
            string bg = PathResolver.ResolvePath(Cfg(BackgroundKey, ConfigDefaults.EmptyString));
            if (string.IsNullOrEmpty(bg))
            {
                bg = PathResolver.ResolvePath(Cfg(ConfigKeys.Background, ConfigDefaults.EmptyString));
            }
            if (!string.IsNullOrEmpty(bg) && System.IO.File.Exists(bg))
            {
                try { BackgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(bg)); } catch { }
            }

            // The two toggles use different defaults. The subtitle shows for any stored value
            // except ToggleOff, while the history shows only for ToggleOn.
            bool showSubtitle = Cfg(ShowSubtitleKey, ConfigDefaults.ToggleOn) != ConfigDefaults.ToggleOff;
            if (SubtitleBorder != null)
                SubtitleBorder.Visibility = showSubtitle ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            bool showHistory = Cfg(ShowHistoryKey, ConfigDefaults.ToggleOff) == ConfigDefaults.ToggleOn;
            if (HistoryHost != null)
                HistoryHost.Visibility = showHistory ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            _enableDigitJump = Cfg(DigitJumpKey, ConfigDefaults.ToggleOn) != ConfigDefaults.ToggleOff;

            // Applies the stored font, size and colour to whatever blocks DigitPanel holds at this
            // point.
            RestyleDigitBlocks();
        }

        /// <summary>
        /// Clamps the unit count to between 2 and 11. A stored "1" becomes 2, "20" becomes 11, and
        /// text that does not parse gives 4.
        /// </summary>
        private int DigitCount => Math.Max(2, Math.Min(11, int.TryParse(Cfg(CountKey, ConfigDefaults.DigitCountDefaultString), out int c) ? c : 4));

        private int GetRangeMin(int unitIndex)
        {
            string key = string.Format(RangeMinFormat, unitIndex);
            string val = SettingsDatabase.Instance.GetSetting(key, ConfigDefaults.EmptyString);
            // Only unit 0 reads the shared range key as a fallback; other units go straight to the
            // default of 1.
            if (string.IsNullOrEmpty(val) && unitIndex == 0) val = Cfg(ConfigKeys.NumberLottery_RangeMin, ConfigDefaults.EmptyString);
            return int.TryParse(val, out var v) ? v : 1;
        }
        private int GetRangeMax(int unitIndex)
        {
            string key = string.Format(RangeMaxFormat, unitIndex);
            string val = SettingsDatabase.Instance.GetSetting(key, ConfigDefaults.EmptyString);
            if (string.IsNullOrEmpty(val) && unitIndex == 0) val = Cfg(ConfigKeys.NumberLottery_RangeMax, ConfigDefaults.EmptyString);
            // The maximum is never below the minimum. With min 5 and a stored max of 3 the result
            // is 5, and a missing max gives 9 unless min is larger.
            return Math.Max(int.TryParse(val, out var v) ? v : 9, GetRangeMin(unitIndex));
        }

        /// <summary>
        /// Rebuilds the candidate pool from current settings on every call, and it is called on
        /// every roll tick. The work per tick therefore grows with the width of the range.
        /// </summary>
        private int RandomNumber(int unitIndex)
        {
            int min = GetRangeMin(unitIndex);
            int max = GetRangeMax(unitIndex);

            bool excludeFour = Cfg(ExcludeFourKey, ConfigDefaults.ToggleOff) == ConfigDefaults.ToggleOn;
            HashSet<int> exclude = new();
            // Splits on ASCII and full-width commas and semicolons, spaces and tabs, and skips
            // tokens that do not parse. For example, "1, 3，x" excludes 1 and 3.
            foreach (var e in Cfg(ExcludeListKey, ConfigDefaults.EmptyString)
                         .Split(new[] { ',', '，', ';', '；', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(e.Trim(), out int v)) exclude.Add(v);
            }

            var pool = new List<int>();
            for (int v = min; v <= max; v++)
            {
                // The check runs on the decimal text, so 4, 14, 40 and -4 are all dropped when the
                // option is on.
                if (excludeFour && v.ToString().Contains('4')) continue;
                if (exclude.Contains(v)) continue;
                pool.Add(v);
            }
            // When exclusions remove every value, the whole range is used instead, so the result
            // always lies within [min, max].
            if (pool.Count == 0)
            {
                for (int v = min; v <= max; v++) pool.Add(v);
            }
            // Random.Next(count) returns 0 to count-1, giving each remaining candidate an equal
            // chance.
            return pool[_rnd.Next(pool.Count)];
        }

        /// <summary>
        /// Only the OrderHighFirst value selects high-first; any other stored value means
        /// low-first.
        /// </summary>
        private bool HighFirst => Cfg(OrderKey, ConfigDefaults.OrderLowFirst) == ConfigDefaults.OrderHighFirst;
        /// <summary>
        /// The roll tick interval in milliseconds. The fast setting gives 45, normal gives 80, and
        /// any other value gives 130.
        /// </summary>
        private int SpeedMs => Cfg(SpeedKey, ConfigDefaults.SpeedNormal) switch
        {
            ConfigDefaults.SpeedFast => 45,
            ConfigDefaults.SpeedNormal => 80,
            _ => 130
        };
        private bool EnableSound => Cfg(EnableSoundKey, ConfigDefaults.ToggleOn) != ConfigDefaults.ToggleOff;

        /// <summary>
        /// Returns a new brush on each call, so each border owns its own instance. The cyan frame
        /// marks a unit that is idle or waiting.
        /// </summary>
        private static Brush CyanBrush()
        {
            var stops = new GradientStopCollection();
            stops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(0, 220, 255), 0));
            stops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(40, 90, 200), 1));
            return new System.Windows.Media.LinearGradientBrush(stops,
                new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));
        }

        /// <summary>
        /// The soft cyan glow for idle blocks. StopGlow below is the stronger amber glow placed on
        /// the unit that is rolling.
        /// </summary>
        private static DropShadowEffect CyanGlow()
        {
            return new DropShadowEffect
            {
                Color = System.Windows.Media.Color.FromRgb(0, 180, 255),
                BlurRadius = 16,
                ShadowDepth = 0,
                Opacity = 0.5
            };
        }

        private static DropShadowEffect StopGlow()
        {
            return new DropShadowEffect
            {
                Color = System.Windows.Media.Color.FromRgb(255, 200, 0),
                BlurRadius = 18,
                ShadowDepth = 0,
                Opacity = 0.75
            };
        }

        /// <summary>
        /// Resets the draw. Every unit goes back to unstopped, the roll and stop timers halt, and
        /// DigitPanel is rebuilt from the current count and ranges. Sounds are left untouched. The
        /// button returns to its start state, and the placeholder pulse restarts.
        /// </summary>
        private void InitDigitBlocks()
        {
            _currentNumbers.Clear();
            // int.MinValue marks every unit as not yet stopped, since a range may hold negative
            // values. The unit count comes from DigitCount, which is always 2 to 11.
            _currentNumbers.AddRange(Enumerable.Repeat(int.MinValue, DigitCount));
            _stopIndex = -1;
            _isRolling = false;
            _isStopping = false;
            _rollTimer?.Stop();
            _stopTimer?.Stop();

            DigitPanel.Children.Clear();
            _digitBlocks.Clear();

            // 动态计算数字块尺寸：根据实际数字总位数自适应
            int totalDigits = 0;
            // Sizing example: four units with max 99 total 8 digits and get 86 px blocks with
            // margin 8. Six units with max 999 total 18 digits and get 58 px blocks with margin 5.
            for (int i = 0; i < _currentNumbers.Count; i++) totalDigits += DigitWidth(i);
            int digitSize = totalDigits >= 16 ? 58 : totalDigits >= 10 ? 72 : 86;
            int digitMargin = totalDigits >= 16 ? 5 : 8;

            for (int i = 0; i < _currentNumbers.Count; i++)
            {
                var row = new List<TextBlock>();
                // DigitWidth reads the range from settings on each loop check, so a unit's block
                // count always matches the digit count of its current maximum.
                for (int d = 0; d < DigitWidth(i); d++)
                {
                    var border = new Border
                    {
                        Width = digitSize,
                        Height = digitSize,
                        Margin = new System.Windows.Thickness(digitMargin),
                        Background = new System.Windows.Media.LinearGradientBrush(
                            new GradientStopCollection
                            {
                                new GradientStop(System.Windows.Media.Color.FromArgb(215, 10, 22, 50), 0),
                                new GradientStop(System.Windows.Media.Color.FromArgb(190, 22, 44, 84), 1),
                            },
                            new System.Windows.Point(0, 0),
                            new System.Windows.Point(1, 1)),
                        CornerRadius = new System.Windows.CornerRadius(16),
                        BorderBrush = CyanBrush(),
                        BorderThickness = new System.Windows.Thickness(2),
                        Effect = CyanGlow()
                    };
                    var tb = new TextBlock
                    {
                        Text = "?",
                        FontSize = digitSize * 0.55,
                        FontWeight = System.Windows.FontWeights.Bold,
                        Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 220, 255)),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Effect = new DropShadowEffect
                        {
                            Color = System.Windows.Media.Color.FromRgb(0, 160, 255),
                            BlurRadius = 8,
                            ShadowDepth = 0,
                            Opacity = 0.85
                        }
                    };
                    // The TextBlock becomes the Border's child, which gives it the Parent link
                    // that the styling code uses later.
                    border.Child = tb;
                    DigitPanel.Children.Add(border);
                    row.Add(tb);
                }
                _digitBlocks.Add(row);
            }
            // Overrides the sizes and fonts set above with the stored font settings, resizing each
            // block from the font size.
            UpdateDigitBlocksForeground();
            StartButton.Content = "开始";
            StartButton.IsEnabled = true;
            StartPlaceholderPulse();
        }

        /// <summary>
        /// Stops the previous pulse timer before making a new one, so repeated InitDigitBlocks
        /// calls leave only one pulse running.
        /// </summary>
        private void StartPlaceholderPulse()
        {
            _pulseTimer?.Stop();
            _pulseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(260) };
            _pulseTimer.Tick += PlaceholderPulseTick;
            _pulseTimer.Start();
        }

        private void PlaceholderPulseTick(object? sender, EventArgs e)
        {
            // Twelve ticks of 260 ms make a cycle of about 3.1 s, and opacity swings between 0.35
            // and 0.55. At _spinTick % 12 = 3, the phase is π/2 and sin = 1, giving 0.55.
            double phase = _spinTick++ % 12 / 12.0 * Math.PI * 2;
            double opacity = 0.35 + 0.2 * (0.5 + 0.5 * Math.Sin(phase));
            foreach (var border in DigitPanel.Children.OfType<Border>())
            {
                // Units already rolled or stopped no longer show "?", so their amber glow is left
                // alone.
                if (border.Child is TextBlock tb && tb.Text == "?" && border.Effect is DropShadowEffect glow)
                    glow.Opacity = opacity;
            }
        }

        /// <summary>
        /// Counts the characters of the maximum's decimal text, so 9 gives 1, 100 gives 3, and a
        /// negative max of -5 gives 2 because the sign counts.
        /// </summary>
        private int DigitWidth(int index) => Math.Max(1, GetRangeMax(index).ToString().Length);

        /// <summary>
        /// An index out of range returns a fresh empty list, so callers iterate nothing instead of
        /// throwing.
        /// </summary>
        private List<TextBlock> GetRow(int unitIndex)
        {
            if (unitIndex < 0 || unitIndex >= _digitBlocks.Count) return new List<TextBlock>();
            return _digitBlocks[unitIndex];
        }

        private void SetUnitNumber(int unitIndex, int number)
        {
            var row = GetRow(unitIndex);
            if (row.Count == 0) return;
            // Pads with leading zeros to the row's width, so 7 in a three-digit row shows "007".
            // When the text is longer than the row, only its leading characters are drawn.
            string text = number.ToString().PadLeft(row.Count, '0');
            for (int d = 0; d < row.Count && d < text.Length; d++)
                row[d].Text = text[d].ToString();
        }

        /// <summary>
        /// Puts the unit back to its idle look: "?" text, no jump offset, and a cyan frame at scale
        /// 1.
        /// </summary>
        private void ResetUnitBlock(int unitIndex)
        {
            foreach (var tb in GetRow(unitIndex))
            {
                tb.Text = "?";
                tb.RenderTransform = null;
                if (tb.Parent is Border b)
                {
                    b.BorderBrush = CyanBrush();
                    b.Effect = CyanGlow();
                    b.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    b.RenderTransform = new System.Windows.Media.ScaleTransform(1, 1);
                }
            }
        }

        /// <summary>
        /// Indexes DigitPanel's children directly and returns the inner TextBlock of the Border at
        /// that position, or null when the index is out of range or the child is not a Border.
        /// </summary>
        private TextBlock? GetUnitBlock(int unitIndex)
        {
            if (unitIndex < 0 || unitIndex >= DigitPanel.Children.Count) return null;
            return (DigitPanel.Children[unitIndex] as Border)?.Child as TextBlock;
        }

        /// <summary>
        /// The colour is stored as "R|G|B", for example "255|0|0". A different part count or any
        /// part outside 0–255 falls back to the default cyan.
        /// </summary>
        private System.Windows.Media.Color GetFontColor()
        {
            string raw = Cfg(FontColorKey, ConfigDefaults.DefaultFontColorCyan);
            var parts = raw.Split('|');
            if (parts.Length != 3)
                return System.Windows.Media.Color.FromRgb(0, 220, 255);
            byte r, g, b;
            if (!byte.TryParse(parts[0], out r) || !byte.TryParse(parts[1], out g) || !byte.TryParse(parts[2], out b))
                return System.Windows.Media.Color.FromRgb(0, 220, 255);
            return System.Windows.Media.Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Block size is 1.7 times the font size, clamped between 40 and the per-block share of the
        /// available width. With font 44, a width of 1920 and 8 blocks: 74.8 is clamped to [40,
        /// 192] and cast to 74, and the margin is 8 because 74 is at least 60.
        /// </summary>
        private void UpdateDigitBlocksForeground()
        {
            if (DigitPanel == null) return;
            string fontName = Cfg(FontNameKey, ConfigDefaults.DefaultFontName);
            // The font size is at least 12, and 44 is used when the stored text does not parse.
            double fontSize = double.TryParse(Cfg(FontSizeKey, ConfigDefaults.DefaultFontSizeString), out var fs) ? Math.Max(12, fs) : 44;
            bool bold = Cfg(FontBoldKey, ConfigDefaults.ToggleOn) == ConfigDefaults.ToggleOn;
            var color = GetFontColor();
            int count = Math.Max(1, DigitPanel.Children.Count);
            // Uses at least 820 px of width even in a narrow window, which caps how small the
            // per-block share can get.
            double available = Math.Max(820, Width * 0.8);
            int blockSize = (int)Math.Clamp(fontSize * 1.7, 40, Math.Max(40, (int)(available / count)));
            int blockMargin = blockSize >= 60 ? 8 : 5;
            foreach (var border in DigitPanel.Children.OfType<Border>())
            {
                border.Width = blockSize;
                border.Height = blockSize;
                border.Margin = new System.Windows.Thickness(blockMargin);
                if (border.Child is TextBlock tb)
                {
                    tb.FontFamily = new System.Windows.Media.FontFamily(fontName);
                    tb.FontSize = fontSize;
                    tb.FontWeight = bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
                    // The default cyan is drawn as a light-to-white vertical gradient; any other
                    // colour becomes a solid brush.
                    if (color == System.Windows.Media.Color.FromRgb(0, 220, 255))
                    {
                        tb.Foreground = new System.Windows.Media.LinearGradientBrush(
                            new GradientStopCollection
                            {
                                new GradientStop(System.Windows.Media.Color.FromRgb(140, 235, 255), 0),
                                new GradientStop(System.Windows.Media.Colors.White, 1),
                            },
                            new System.Windows.Point(0, 0),
                            new System.Windows.Point(0, 1));
                    }
                    else
                    {
                        tb.Foreground = new System.Windows.Media.SolidColorBrush(color);
                    }
                    tb.Effect = new DropShadowEffect
                    {
                        Color = System.Windows.Media.Color.FromRgb(0, 160, 255),
                        BlurRadius = 8,
                        ShadowDepth = 0,
                        Opacity = 0.85
                    };
                }
            }
        }

        private void RestyleDigitBlocks()
        {
            if (DigitPanel == null) return;
            UpdateDigitBlocksForeground();
        }

        /// <summary>
        /// The ticker moves 3 px every 30 ms, about 100 px per second.
        /// </summary>
        private void StartHistoryTicker()
        {
            _historyScrollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(30) };
            _historyScrollTimer.Tick += HistoryTickerTick;
            _historyScrollTimer.Start();
        }

        private void HistoryTickerTick(object? sender, EventArgs e)
        {
            double left = Canvas.GetLeft(TickerText);
            // Canvas.Left reads NaN until it has been set, so the first tick starts from 10.
            if (double.IsNaN(left)) left = 10;
            left -= 3;
            // Once the text has fully left the left edge, it jumps back to the stage's right edge.
            if (left < -TickerText.ActualWidth) left = Stage.ActualWidth;
            Canvas.SetLeft(TickerText, left);
        }

        /// <summary>
        /// Prepends the new entry to the ticker text so the newest result comes first, and restarts
        /// the ticker at the right edge so the new result scrolls in.
        /// </summary>
        private void AddHistory(string result)
        {
            // Numbering continues from the count. After a restore that count is the newest retained
            // entry's number, so the next entry is numbered one higher.
            _historyCount++;
            string entry = $"{ConfigDefaults.HistoryEntryPrefix}{_historyCount}{ConfigDefaults.HistoryEntrySeparator}{result}";
            _historyText = ConfigDefaults.TickerItemPrefix + entry + ConfigDefaults.TickerItemSuffix + _historyText;
            TickerText.Text = _historyText;
            Canvas.SetLeft(TickerText, Stage.ActualWidth);
            _history.Add(entry);
            // The list keeps only the 20 newest entries by dropping from the front. _historyText
            // is not trimmed and keeps every entry added in this session.
            if (_history.Count > 20) _history.RemoveRange(0, _history.Count - 20);
            RenderHistory();
            // The whole list is written as JSON on each result. Save and log failures are
            // swallowed, so the draw still completes.
            SaveHistory();
            try { SettingsDatabase.Instance.LogEvent(ConfigDefaults.NumberLotteryLogCategory, entry); } catch { }
        }

        private void SaveHistory()
        {
            try
            {
                SettingsDatabase.Instance.SetSetting(HistoryKey, JsonSerializer.Serialize(_history));
            }
            catch { }
        }

        /// <summary>
        /// Any parse or deserialisation error is swallowed, leaving the history empty and the
        /// ticker as XAML set it.
        /// </summary>
        private void RestoreHistory()
        {
            try
            {
                string json = Cfg(HistoryKey, ConfigDefaults.EmptyString);
                if (string.IsNullOrWhiteSpace(json)) return;
                var saved = JsonSerializer.Deserialize<List<string>>(json);
                if (saved == null || saved.Count == 0) return;
                _history.Clear();
                _history.AddRange(saved);
                if (_history.Count > 20) _history.RemoveRange(0, _history.Count - 20);
                // Numbering goes on from the newest entry's number, which may exceed the 20 kept.
                string newest = _history[^1];
                int sep = newest.IndexOf(ConfigDefaults.HistoryEntrySeparator, StringComparison.Ordinal);
                // An entry is prefix + number + separator + result, so the text between the prefix
                // and the separator is the number. If the newest entry holds 57, the next
                // AddHistory uses 58. When no number can be read, the number of retained entries
                // is used instead.
                _historyCount = sep > ConfigDefaults.HistoryEntryPrefix.Length && int.TryParse(newest[ConfigDefaults.HistoryEntryPrefix.Length..sep], out int n) ? n : _history.Count;
                _historyText = ConfigDefaults.EmptyString;
                // Walks from newest to oldest so the ticker order matches the prepend order in
                // AddHistory.
                for (int i = _history.Count - 1; i >= 0; i--)
                    _historyText = _historyText + ConfigDefaults.TickerItemPrefix + _history[i] + ConfigDefaults.TickerItemSuffix;
                if (!string.IsNullOrEmpty(_historyText))
                {
                    TickerText.Text = _historyText;
                    Canvas.SetLeft(TickerText, Stage.ActualWidth);
                }
                RenderHistory();
            }
            catch { }
        }

        /// <summary>
        /// Resets the counter, so the next result is numbered 1, and persists the empty list.
        /// </summary>
        private void ClearHistory()
        {
            _historyText = ConfigDefaults.EmptyString;
            _historyCount = 0;
            TickerText.Text = ConfigDefaults.TickerEmptyText;
            Canvas.SetLeft(TickerText, Stage.ActualWidth);
            _history.Clear();
            RenderHistory();
            SaveHistory();
        }

        /// <summary>
        /// Rebuilds the panel from scratch with the newest entry at the top.
        /// </summary>
        private void RenderHistory()
        {
            if (HistoryPanel == null) return;
            HistoryPanel.Children.Clear();
            for (int i = _history.Count - 1; i >= 0; i--)
            {
                HistoryPanel.Children.Add(new TextBlock
                {
                    Text = _history[i],
                    FontSize = 13,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(230, 235, 245)),
                    Margin = new System.Windows.Thickness(10, 2, 6, 2)
                });
            }
        }

        /// <summary>
        /// Writes one line per entry, oldest first, in UTF-8. The message box reports success or
        /// the exception's message.
        /// </summary>
        private void ExportHistory()
        {
            if (_history.Count == 0)
            {
                MessageBox.Show(ConfigDefaults.NoHistoryMessage, ConfigDefaults.MessageCaptionInfo, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                Filter = ConfigDefaults.HistoryExportFilter,
                FileName = ConfigDefaults.HistoryExportFileName
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    File.WriteAllLines(dlg.FileName, _history, Encoding.UTF8);
                    MessageBox.Show(ConfigDefaults.HistoryExportedMessage + dlg.FileName, ConfigDefaults.MessageCaptionDone, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.StringAt266() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The window-level right-click menu. Named controls that carry their own menus get a
        /// separate close item in ApplyInitialLayout.
        /// </summary>
        private void InitContextMenu()
        {
            var menu = new System.Windows.Controls.ContextMenu();
            var miFont = new System.Windows.Controls.MenuItem { Header = ConfigDefaults.MenuFontLabel };
            miFont.Click += (s, e) => PickFont();
            menu.Items.Add(miFont);
            var miSettings = new System.Windows.Controls.MenuItem { Header = ConfigDefaults.MenuSettingsLabel };
            miSettings.Click += (s, e) => OpenSettingsWindow();
            menu.Items.Add(miSettings);
            menu.Items.Add(new System.Windows.Controls.Separator());
            var miHistory = new System.Windows.Controls.MenuItem { Header = ConfigDefaults.MenuToggleHistoryLabel };
            miHistory.Click += (s, e) => ToggleHistory();
            menu.Items.Add(miHistory);
            var miExport = new System.Windows.Controls.MenuItem { Header = ConfigDefaults.MenuExportHistoryLabel };
            miExport.Click += (s, e) => ExportHistory();
            menu.Items.Add(miExport);
            menu.Items.Add(new System.Windows.Controls.Separator());
            var miClose = new System.Windows.Controls.MenuItem { Header = ConfigDefaults.MenuCloseLabel };
            miClose.Click += (s, e) => Close();
            menu.Items.Add(miClose);
            ContextMenu = menu;
        }

        /// <summary>
        /// Flips the panel's visibility and stores the new state, so the next window starts the
        /// same way.
        /// </summary>
        private void ToggleHistory()
        {
            bool show = HistoryHost.Visibility != System.Windows.Visibility.Visible;
            HistoryHost.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            SettingsDatabase.Instance.SetSetting(ShowHistoryKey, show ? ConfigDefaults.ToggleOn : ConfigDefaults.ToggleOff);
        }

        /// <summary>
        /// The stored form is "family|size|bold|R|G|B". With fewer than six parts nothing changes.
        /// The size is applied only when it is positive, and the colour only when all three parts
        /// are bytes. An exception partway through keeps the properties already set.
        /// </summary>
        private void ApplyFont(TextBlock tb, string configKey)
        {
            string stored = Cfg(configKey, ConfigDefaults.EmptyString);
            if (string.IsNullOrWhiteSpace(stored)) return;
            var p = stored.Split('|');
            if (p.Length < 6) return;
            try
            {
                tb.FontFamily = new System.Windows.Media.FontFamily(p[0]);
                if (double.TryParse(p[1], out double sz) && sz > 0) tb.FontSize = sz;
                tb.FontWeight = p[2] == ConfigDefaults.ToggleOn ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
                if (byte.TryParse(p[3], out byte r) && byte.TryParse(p[4], out byte g) && byte.TryParse(p[5], out byte b))
                    tb.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
            }
            catch { }
        }

        /// <summary>
        /// Preloads the dialog with the stored font, size (at least 12), weight and colour. On OK
        /// it saves all four and restyles the blocks.
        /// </summary>
        private void PickFont()
        {
            try
            {
                using var dlg = new System.Windows.Forms.FontDialog();
                bool bold = Cfg(FontBoldKey, ConfigDefaults.ToggleOn) == ConfigDefaults.ToggleOn;
                dlg.Font = new System.Drawing.Font(
                    Cfg(FontNameKey, ConfigDefaults.DefaultFontName),
                    (float)Math.Max(12, double.TryParse(Cfg(FontSizeKey, ConfigDefaults.DefaultFontSizeString), out var fs) ? fs : 44),
                    bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
                dlg.ShowColor = true;
                var cc = GetFontColor();
                dlg.Color = System.Drawing.Color.FromArgb(cc.R, cc.G, cc.B);
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SettingsDatabase.Instance.SetSetting(FontNameKey, dlg.Font.FontFamily.Name);
                    SettingsDatabase.Instance.SetSetting(FontSizeKey, dlg.Font.Size.ToString(ConfigDefaults.InvariantRealFormat));
                    SettingsDatabase.Instance.SetSetting(FontBoldKey, dlg.Font.Bold
                        ? ConfigDefaults.ToggleOn : ConfigDefaults.ToggleOff);
                    SettingsDatabase.Instance.SetSetting(FontColorKey,
                        $"{dlg.Color.R}|{dlg.Color.G}|{dlg.Color.B}");
                    UpdateDigitBlocksForeground();
                }
            }
            catch { }
        }

        /// <summary>
        /// Persists every value from the dialog and applies the labels, background and visibility
        /// at once. It then rebuilds the blocks, which discards any units already stopped in the
        /// current draw.
        /// </summary>
        private void OpenSettingsWindow()
        {
            var dlg = new NumberLotterySettingsWindow { Owner = this, Target = this };
            if (dlg.ShowDialog() == true)
            {
                TitleText.Text = dlg.LabelText;
                SettingsDatabase.Instance.SetSetting(LabelKey, dlg.LabelText);
                SettingsDatabase.Instance.SetSetting(Label2Key, dlg.LabelText2);
                SubtitleText.Text = dlg.LabelText2;
                SubtitleText.Visibility = string.IsNullOrWhiteSpace(dlg.LabelText2) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                ApplyFont(TitleText, HintFontKey);
                ApplyFont(SubtitleText, HintFont2Key);

                // These values are written before InitDigitBlocks runs, because DigitCount and the
                // range getters read them back from the store.
                SettingsDatabase.Instance.SetSetting(CountKey, dlg.DigitCount.ToString());
                SettingsDatabase.Instance.SetSetting(OrderKey, dlg.HighFirst ? ConfigDefaults.OrderHighFirst : ConfigDefaults.OrderLowFirst);
                SettingsDatabase.Instance.SetSetting(SpeedKey, dlg.SpeedIndex.ToString());
                SettingsDatabase.Instance.SetSetting(EnableSoundKey, dlg.EnableSound ? ConfigDefaults.ToggleOn : ConfigDefaults.ToggleOff);
                SettingsDatabase.Instance.SetSetting(ExcludeFourKey, dlg.ExcludeFour ? ConfigDefaults.ToggleOn : ConfigDefaults.ToggleOff);
                SettingsDatabase.Instance.SetSetting(ExcludeListKey, dlg.ExcludeList);
                SettingsDatabase.Instance.SetSetting(StartHotkeyKey, dlg.StartHotkey);
                SettingsDatabase.Instance.SetSetting(ShowSubtitleKey, dlg.ShowSubtitle ? ConfigDefaults.ToggleOn : ConfigDefaults.ToggleOff);
                SettingsDatabase.Instance.SetSetting(ShowHistoryKey, dlg.ShowHistory ? ConfigDefaults.ToggleOn : ConfigDefaults.ToggleOff);
                SettingsDatabase.Instance.SetSetting(DigitJumpKey, dlg.DigitJump ? ConfigDefaults.ToggleOn : ConfigDefaults.ToggleOff);
                _enableDigitJump = dlg.DigitJump;

                // An empty dialog path falls back to the general background, and a path to a
                // missing file keeps the current image.
                string bgPath = PathResolver.ResolvePath(dlg.BackgroundPath);
                if (string.IsNullOrEmpty(bgPath))
                    bgPath = PathResolver.ResolvePath(Cfg(ConfigKeys.Background, ConfigDefaults.EmptyString));
                if (!string.IsNullOrEmpty(bgPath) && System.IO.File.Exists(bgPath))
                {
                    try { BackgroundImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(bgPath)); } catch { }
                }
                if (SubtitleBorder != null)
                    SubtitleBorder.Visibility = dlg.ShowSubtitle
                        ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (HistoryHost != null)
                    HistoryHost.Visibility = dlg.ShowHistory
                        ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // Ranges are written only for units 0 to DigitCount-1, so keys for higher indices
                // keep any older values.
                for (int i = 0; i < dlg.DigitCount; i++)
                {
                    SettingsDatabase.Instance.SetSetting(string.Format(RangeMinFormat, i), dlg.GetMinimum(i).ToString());
                    SettingsDatabase.Instance.SetSetting(string.Format(RangeMaxFormat, i), dlg.GetMaximum(i).ToString());
                }
                InitDigitBlocks();
            }
        }

        /// <summary>
        /// The button's click handler toggles the roll: it stops a running roll and otherwise
        /// starts one.
        /// </summary>
        private void OnStartRoll(object sender, RoutedEventArgs e)
        {
            if (_isRolling)
            {
                StopRoll();
                return;
            }
            StartRoll();
        }

        /// <summary>
        /// Rolls the next unstopped unit. If every unit already holds a value, it shows a message
        /// and does nothing. A call while rolling or stopping is ignored.
        /// </summary>
        private void StartRoll()
        {
            if (_isRolling || _isStopping) return;
            _stopIndex = FirstUnstoppedIndex();
            if (_stopIndex < 0)
            {
                MessageBox.Show("请先上移/下移数字。", ConfigDefaults.MessageCaptionInfo, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The start clip loops until ConfirmStop stops it. The ambient music is only paused,
            // not released.
            if (EnableSound) PlaySound(StartSoundKey, true, EmbeddedAudio.NumberLotteryStart);
            PauseAmbient();
            _isRolling = true;
            StartButton.Content = "停止";
            StartButton.IsEnabled = true;
            // Reset and Clear stay disabled until OnStopSpinDone, so the draw state cannot be
            // rebuilt mid-roll.
            ResetButton.IsEnabled = false;
            ClearButton.IsEnabled = false;
            // The active unit gets an amber frame, a stronger glow and a 1.07 scale to set it
            // apart from the others.
            ResetUnitBlock(_stopIndex);
            var fontBrush = new System.Windows.Media.SolidColorBrush(GetFontColor());
            foreach (var tb in GetRow(_stopIndex))
            {
                tb.Foreground = fontBrush;
                if (tb.Parent is Border b)
                {
                    b.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 200, 0));
                    b.Effect = StopGlow();
                    b.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    b.RenderTransform = new System.Windows.Media.ScaleTransform(1.07, 1.07);
                }
            }
            // A new timer is made on each start, using the speed read at this moment. StopRoll
            // stops it.
            _rollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SpeedMs) };
            _rollTimer.Tick += RollingTick;
            _rollTimer.Start();
        }

        /// <summary>
        /// Each tick shows a fresh random value in the active unit; the final value is only chosen
        /// in StopRoll.
        /// </summary>
        private void RollingTick(object? sender, EventArgs e)
        {
            SetUnitNumber(_stopIndex, RandomNumber(_stopIndex));
            if (_enableDigitJump)
            {
                // The rolling digits bob up by 7 px on alternate ticks of the counter shared with
                // the placeholder pulse.
                bool up = _spinTick++ % 2 == 0;
                foreach (var tb in GetRow(_stopIndex))
                    tb.RenderTransform = new System.Windows.Media.TranslateTransform(0, up ? -7 : 0);
            }
            else
            {
                // The counter still advances when the jump is off, so the pulse phase keeps
                // moving, and any leftover offset is cleared.
                _spinTick++;
                foreach (var tb in GetRow(_stopIndex))
                    tb.RenderTransform = null;
            }
        }

        /// <summary>
        /// The final value is drawn up front. The slow-down ticks show random filler, and
        /// ConfirmStop finally shows the value chosen here. A second call during slow-down returns
        /// at once because _isStopping is set.
        /// </summary>
        private void StopRoll()
        {
            if (!_isRolling || _isStopping) return;
            _isStopping = true;
            _rollTimer?.Stop();
            // Disabling the button blocks clicks during slow-down; the hotkey path reaches this
            // method and returns on the _isStopping guard.
            StartButton.IsEnabled = false;
            int idx = _stopIndex;
            int finalValue = RandomNumber(idx);

            // At normal speed the delays are 80, 128, 192, 272 and 384 ms. That gives five filler
            // numbers over 1056 ms before the result locks.
            double[] intervals =
            {
                SpeedMs,
                SpeedMs * 1.6,
                SpeedMs * 2.4,
                SpeedMs * 3.4,
                SpeedMs * 4.8,
            };
            int index = 0;
            _stopTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(intervals[0])
            };
            // The closure captures idx and finalValue, so the stop always lands on the unit that
            // was rolling when the stop was requested.
            _stopTimer.Tick += (_, _) =>
            {
                SetUnitNumber(idx, RandomNumber(idx));
                index++;
                if (index >= intervals.Length)
                {
                    _stopTimer.Stop();
                    ConfirmStop(idx, finalValue);
                    return;
                }
                _stopTimer.Interval = TimeSpan.FromMilliseconds(intervals[index]);
            };
            _stopTimer.Start();
        }

        private void ConfirmStop(int unitIndex, int value)
        {
            // Both flags clear before the pulse effect. From here StartRoll accepts the hotkey
            // again while the effect runs. Button states are restored only in OnStopSpinDone,
            // and only when no new roll has started by then.
            _isRolling = false;
            _isStopping = false;
            // Any value but int.MinValue marks the unit as stopped. FirstUnstoppedIndex and
            // OnStopSpinDone read this.
            _currentNumbers[unitIndex] = value;
            // Shows the chosen value, which may differ from the last filler number drawn by the
            // stop timer.
            SetUnitNumber(unitIndex, value);
            foreach (var tb in GetRow(unitIndex))
            {
                // The amber text and frame mark a unit whose value is final.
                tb.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 200, 0));
                tb.RenderTransform = null;
                if (tb.Parent is Border b)
                {
                    b.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 200, 0));
                    b.Effect = new DropShadowEffect
                    {
                        Color = System.Windows.Media.Color.FromRgb(255, 200, 0),
                        BlurRadius = 14,
                        ShadowDepth = 0,
                        Opacity = 0.55
                    };
                    b.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    b.RenderTransform = new System.Windows.Media.ScaleTransform(1, 1);
                }
            }
            if (EnableSound)
            {
                // The looping start clip is stopped first, so the stop clip plays alone.
                StopSoundPlayback();
                PlaySoundOnce(StopSoundKey, EmbeddedAudio.NumberLotteryStop);
            }
            PlaySpinEffect(unitIndex, OnStopSpinDone);
        }

        /// <summary>停止确认后的缩放提示效果（3 次往返，每步 110 ms）。</summary>
        private void PlaySpinEffect(int unitIndex, Action onDone)
        {
            var row = GetRow(unitIndex);
            // With no blocks for the unit, onDone runs immediately, so the draw still reaches its
            // completion step.
            if (row.Count == 0) { onDone?.Invoke(); return; }
            int spins = 3;           // 往返次数
            int count = 0;
            var spinTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(110) };
            spinTimer.Tick += (s, e) =>
            {
                // Odd ticks scale to 1.16 and even ticks to 0.97. Six ticks, about 660 ms, end on
                // 0.97 before the scale is reset to 1.
                double scale = (++count % 2 == 1) ? 1.16 : 0.97;
                foreach (var tb in row)
                {
                    if (tb.Parent is Border b)
                    {
                        b.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                        b.RenderTransform = new System.Windows.Media.ScaleTransform(scale, scale);
                    }
                }
                if (count >= spins * 2)
                {
                    spinTimer.Stop();
                    // 还原缩放
                    foreach (var tb in row)
                    {
                        if (tb.Parent is Border b)
                            b.RenderTransform = new System.Windows.Media.ScaleTransform(1, 1);
                    }
                    onDone?.Invoke();
                }
            };
            spinTimer.Start();
        }

        private void OnStopSpinDone()
        {
            // A roll started by the hotkey during the effect keeps the button states it set.
            if (_isRolling) return;
            // When the draw is complete, each value is padded to its unit width and joined. Widths
            // 2 and 2 with values 7 and 15 give "0715". The button then shows the done label and
            // stays disabled until Reset or Clear.
            if (_currentNumbers.All(n => n != int.MinValue))
            {
                var parts = new List<string>();
                for (int i = 0; i < _currentNumbers.Count; i++)
                    parts.Add(_currentNumbers[i].ToString().PadLeft(DigitWidth(i), '0'));
                AddHistory(string.Join(ConfigDefaults.EmptyString, parts));
                StartButton.Content = ConfigDefaults.NumberLotteryDoneLabel;
                StartButton.IsEnabled = false;
            }
            else
            {
                // Units remain, so the button returns to start for the next unit.
                StartButton.Content = "开始";
                StartButton.IsEnabled = true;
            }
            ResetButton.IsEnabled = true;
            ClearButton.IsEnabled = true;
        }

        /// <summary>
        /// High-first scans from index 0 upward, and low-first scans from the last unit down. With
        /// three units, low-first stops units 2, 1, 0 in that order. The result is -1 when every
        /// unit holds a value.
        /// </summary>
        private int FirstUnstoppedIndex()
        {
            if (HighFirst)
            {
                for (int i = 0; i < _currentNumbers.Count; i++)
                {
                    if (_currentNumbers[i] == int.MinValue) return i;
                }
                return -1;
            }
            for (int i = _currentNumbers.Count - 1; i >= 0; i--)
            {
                if (_currentNumbers[i] == int.MinValue) return i;
            }
            return -1;
        }

        /// <summary>
        /// Ignored while _isRolling is set, which includes the slow-down phase.
        /// </summary>
        private void OnReset(object sender, RoutedEventArgs e)
        {
            if (_isRolling) return;
            InitDigitBlocks();
        }

        /// <summary>
        /// Clears the history and then starts a fresh draw, rebuilding every unit as unstopped.
        /// </summary>
        private void OnClearHistory(object sender, RoutedEventArgs e)
        {
            if (_isRolling) return;
            ClearHistory();
            InitDigitBlocks();
        }

        /// <summary>
        /// Looks up the path under configKey first, then under the embedded key used as a second
        /// settings key. When no existing file is found, nothing plays. Any current clip is stopped
        /// before the new one starts. If Init or Play fails, both objects are disposed and the
        /// rethrow lands in the outer catch, so the fields stay null.
        /// </summary>
        private void PlaySound(string configKey, bool loop = false, string embeddedResourceKey = "")
        {
            string path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(configKey, ConfigDefaults.EmptyString));
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(embeddedResourceKey))
            {
                path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(embeddedResourceKey, ConfigDefaults.EmptyString));
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

            try
            {
                StopSoundPlayback();
                _loopSound = loop;
                var reader = new AudioFileReader(path);
                var player = new WaveOutEvent();
                player.PlaybackStopped += (s, e) =>
                {
                    // Only the current player restarts when looping. A player that has since been
                    // replaced, or one with looping turned off, disposes itself instead.
                    if (_loopSound && ReferenceEquals(_soundPlayer, player) && ReferenceEquals(_soundReader, reader))
                    {
                        try
                        {
                            reader.Position = 0;
                            player.Play();
                        }
                        catch { }
                        return;
                    }
                    try { player.Dispose(); } catch { }
                    try { reader.Dispose(); } catch { }
                };
                try { player.Init(reader); player.Play(); }
                catch { try { player.Dispose(); } catch { } try { reader.Dispose(); } catch { } throw; }
                // The fields are assigned only after playback has started, so a failed start never
                // becomes the current clip.
                _soundPlayer = player;
                _soundReader = reader;
            }
            catch { }
        }

        /// <summary>
        /// The one-shot clip is independent of _soundPlayer and disposes itself when it finishes;
        /// StopSoundPlayback and OnClosed do not touch it.
        /// </summary>
        private void PlaySoundOnce(string configKey, string embeddedResourceKey = "")
        {
            string path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(configKey, ConfigDefaults.EmptyString));
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(embeddedResourceKey))
            {
                path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(embeddedResourceKey, ConfigDefaults.EmptyString));
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

            try
            {
                var sreader = new AudioFileReader(path);
                var splayer = new WaveOutEvent();
                splayer.PlaybackStopped += (s, e) =>
                {
                    try { splayer.Dispose(); } catch { }
                    try { sreader.Dispose(); } catch { }
                };
                try { splayer.Init(sreader); splayer.Play(); }
                catch { try { splayer.Dispose(); } catch { } try { sreader.Dispose(); } catch { } throw; }
            }
            catch { }
        }

        /// <summary>
        /// _loopSound is cleared first so the PlaybackStopped raised by Stop does not rewind and
        /// replay the clip.
        /// </summary>
        private void StopSoundPlayback()
        {
            _loopSound = false;
            try
            {
                if (_soundPlayer != null)
                {
                    _soundPlayer.Stop();
                    _soundPlayer.Dispose();
                }
            }
            catch { }
            try { _soundReader?.Dispose(); } catch { }
            _soundPlayer = null;
            _soundReader = null;
        }

        /// <summary>
        /// Replaces any current music and plays the configured file. The file loops by rewinding
        /// whenever playback stops while it is still the current player. A missing file leaves no
        /// music playing.
        /// </summary>
        public void StartAmbient()
        {
            StopAmbient();
            try
            {
                string path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(ConfigKeys.NumberLottery_BackgroundMusic, ConfigDefaults.EmptyString));
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return;
                var reader = new AudioFileReader(path);
                var player = new WaveOutEvent();
                _ambientReader = reader;
                _ambientPlayer = player;
                player.Init(reader);
                player.PlaybackStopped += (s, e) =>
                {
                    // StopAmbient clears _ambientPlayer before stopping, which makes this check
                    // fail so a stopped player is not restarted.
                    if (ReferenceEquals(player, _ambientPlayer))
                    {
                        try { reader.Position = 0L; player.Play(); }
                        catch { }
                    }
                };
                player.Play();
            }
            catch { }
        }

        /// <summary>
        /// Pause keeps the player and its position.
        /// </summary>
        private void PauseAmbient()
        {
            try { _ambientPlayer?.Pause(); } catch { }
        }

        /// <summary>
        /// The fields are cleared before Stop so the loop handler sees a different current player
        /// and stays idle.
        /// </summary>
        public void StopAmbient()
        {
            IWavePlayer? p = _ambientPlayer;
            AudioFileReader? r = _ambientReader;
            _ambientPlayer = null;
            _ambientReader = null;
            try { if (p != null) p.Stop(); } catch { }
            try { if (p != null) p.Dispose(); } catch { }
            try { r?.Dispose(); } catch { }
        }

        /// <summary>
        /// Restarts the music from the beginning rather than continuing from the paused position,
        /// and only when no roll is running.
        /// </summary>
        public void ResumeAmbient()
        {
            StopAmbient();
            if (!_isRolling)
                StartAmbient();
        }

        private void RollWindow_Closed(object? sender, EventArgs e)
        {
            _pulseTimer?.Stop();
        }

        /// <summary>
        /// The layout pass is queued at Loaded priority so Stage has an ActualWidth to centre
        /// against. The ambient music starts right away.
        /// </summary>
        private void OnRollWindowLoaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(ApplyInitialLayout));
            StartAmbient();
        }

        /// <summary>
        /// Centres the title and subtitle when no stored position exists. The width falls back to
        /// 1920 for measuring, and the left edge is at least 20. With a 1920 stage and a 600 px
        /// title, Left is 660.
        /// </summary>
        private void ApplyInitialLayout()
        {
            try
            {
                if (string.IsNullOrEmpty(SettingsDatabase.Instance.GetSetting(ConfigKeys.NumberLottery_TitlePosX, ConfigDefaults.EmptyString)))
                {
                    TitleText.Measure(new System.Windows.Size(
                        Stage.ActualWidth > 0 ? Stage.ActualWidth : 1920, 200));
                    double w = TitleText.DesiredSize.Width;
                    if (w > 0) Canvas.SetLeft(TitleText, Math.Max(20, (Stage.ActualWidth - w) / 2));
                }
                if (string.IsNullOrEmpty(SettingsDatabase.Instance.GetSetting(ConfigKeys.NumberLottery_SubtitlePosX, ConfigDefaults.EmptyString)))
                {
                    SubtitleText.Measure(new System.Windows.Size(
                        Stage.ActualWidth > 0 ? Stage.ActualWidth : 1920, 200));
                    double sw = SubtitleText.DesiredSize.Width;
                    if (sw > 0) Canvas.SetLeft(SubtitleText, Math.Max(20, (Stage.ActualWidth - sw) / 2));
                }
                TitleText.LoadSettings();
                SubtitleText.LoadSettings();
                TickerText.LoadSettings();
                TitleHost.RestorePosition();
                CountHost.RestorePosition();
                HistoryHost.RestorePosition();

                // Set after the first pass so later size changes may run this method again through
                // the debounce timer.
                _initialized = true;
                var closeAction = new Action(CloseFromMenu);
                AddCloseMenuItem(TitleText.ContextMenu, closeAction);
                AddCloseMenuItem(SubtitleText.ContextMenu, closeAction);
                AddCloseMenuItem(TickerText.ContextMenu, closeAction);
            }
            catch { }
        }

        private void CloseFromMenu()
        {
            try { Close(); } catch { }
        }

        /// <summary>
        /// Adds a separator and a close item only when no item with that header exists yet.
        /// ApplyInitialLayout runs again after each resize, so this check keeps the item from being
        /// added repeatedly.
        /// </summary>
        private void AddCloseMenuItem(System.Windows.Controls.ContextMenu ctxMenu, Action onClose)
        {
            if (ctxMenu == null) return;
            foreach (var item in ctxMenu.Items)
            {
                if (item is System.Windows.Controls.MenuItem mi &&
                    string.Equals(mi.Header as string, ConfigDefaults.MenuCloseWindowLabel, StringComparison.Ordinal))
                    return;
            }
            ctxMenu.Items.Add(new System.Windows.Controls.Separator());
            var miClose = new System.Windows.Controls.MenuItem { Header = ConfigDefaults.MenuCloseWindowLabel };
            miClose.Click += (s, ev) => { try { onClose(); } catch { } };
            ctxMenu.Items.Add(miClose);
        }

        /// <summary>
        /// Each size change restarts a 200 ms timer, so the relayout runs once, 200 ms after the
        /// last change. Changes made before the first layout or during a roll are dropped.
        /// </summary>
        private void OnRollWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!_initialized || _isRolling) return;
            if (_layoutDebounceTimer == null)
            {
                _layoutDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
                _layoutDebounceTimer.Tick += DelayedRelayout;
            }
            _layoutDebounceTimer.Stop();
            _layoutDebounceTimer.Start();
        }

        private void DelayedRelayout(object? sender, EventArgs e)
        {
            _layoutDebounceTimer?.Stop();
            if (_initialized)
                ApplyInitialLayout();
        }

        /// <summary>
        /// Escape always closes the window. The start key comes from this window's setting, then
        /// the global start hotkey, and finally F2. The stop key is the global next hotkey,
        /// defaulting to F3. While rolling only the stop key acts; otherwise only the start key
        /// acts.
        /// </summary>
        private void OnRollWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                return;
            }
            try
            {
                string startKey = Cfg(StartHotkeyKey, ConfigDefaults.EmptyString);
                if (string.IsNullOrWhiteSpace(startKey)) startKey = Cfg(ConfigKeys.HotkeyStart, ConfigDefaults.HotkeyF2);
                string nextKey = Cfg(ConfigKeys.HotkeyNext, ConfigDefaults.HotkeyF3);
                // F10 arrives as Key.System, with the key itself in SystemKey.
                var pressed = e.Key == Key.System ? e.SystemKey : e.Key;

                if (_isRolling)
                {
                    if (KeyMatches(pressed, nextKey))
                    {
                        e.Handled = true;
                        StopRoll();
                    }
                }
                else
                {
                    if (KeyMatches(pressed, startKey))
                    {
                        e.Handled = true;
                        StartRoll();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Compares the key's enum name case-insensitively, so "f2" matches F2. A configured "5"
        /// matches the D5 key, and the Enter setting matches Return.
        /// </summary>
        private static bool KeyMatches(System.Windows.Input.Key key, string configured)
        {
            if (string.IsNullOrWhiteSpace(configured)) return false;
            string cfg = configured.Trim();
            // WPF reports Enter as Key.Return, whose name is "Return", and the digits as D0-D9, so
            // a configured Enter or digit needs these extra matches.
            return string.Equals(key.ToString(), cfg, StringComparison.OrdinalIgnoreCase)
                   || (string.Equals(cfg, ConfigDefaults.HotkeyEnter, StringComparison.OrdinalIgnoreCase) && key == System.Windows.Input.Key.Return)
                   || (key >= System.Windows.Input.Key.D0 && key <= System.Windows.Input.Key.D9 && cfg == (key - System.Windows.Input.Key.D0).ToString());
        }

        /// <summary>
        /// Timers and both players are released here. The pulse timer is stopped in the
        /// Closed handler.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // The roll, stop and ticker timers stop and both players are released before the base
            // close logic runs.
            _rollTimer?.Stop();
            _stopTimer?.Stop();
            _historyScrollTimer?.Stop();
            StopSoundPlayback();
            StopAmbient();
            base.OnClosed(e);
        }
    }
}
