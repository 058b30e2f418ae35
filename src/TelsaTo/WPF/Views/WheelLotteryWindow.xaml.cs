/*
 * Shows a prize wheel, draws a prize and turns the wheel or its pointer onto that prize's segment,
 * then records the result. The constructor sizes the window, loads the prizes and background, and
 * calls ApplyLayoutMode, which runs OnConfigChanged, RefreshHistoryView (which fills _historyNames
 * from the stored results) and DrawWheel. The Start button, the start key or a prize hotkey calls
 * StartOrStop, which sets _target and either calls Land at once or runs an endless spin that Land
 * ends on the next start press. Land's animation ends in OnLanded, which stores the result,
 * reloads the history that stock limits count against, and clears _spinning. The two loop sounds
 * live in field pairs that PlayLoop fills and StopPlayer empties, and the ambient loop is paused
 * for each spin.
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
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Path = System.Windows.Shapes.Path;
using App.Text;
using Carousel;
using NAudio.Wave;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// 转盘抽奖：每个奖品一格，按概率（或奖品快捷键）选中后转到该格。
    /// WheelOtherSettingsWindow 保存设置后通过 Target 调用这里的公开方法。
    /// </summary>
    public partial class WheelLotteryWindow : Window
    {
        /// <summary>
        /// Segment i takes Palette[i % 6], so colours repeat every six segments; with seven prizes
        /// the first and last segments, which touch, are both the first colour.
        /// </summary>
        private static readonly Color[] Palette =
        {
            Color.FromRgb(231, 76, 60), Color.FromRgb(241, 196, 15), Color.FromRgb(46, 204, 113),
            Color.FromRgb(52, 152, 219), Color.FromRgb(155, 89, 182), Color.FromRgb(230, 126, 34)
        };

        /// <summary>
        /// 1 picks the second screen when there is one; any other value, or 1 with a single screen,
        /// uses the first screen.
        /// </summary>
        private readonly int _screenIndex;
        /// <summary>
        /// The list order is the segment order: index i here is segment i in DrawWheel and the
        /// index Land turns to, which is why the prizes menu item refuses to reload it during a
        /// spin.
        /// </summary>
        private List<WheelPrizeSettingsWindow.PrizeRow> _prizes = new List<WheelPrizeSettingsWindow.PrizeRow>();
        /// <summary>
        /// Prize names of the recorded results, oldest first. Stock left is counted from it.
        /// </summary>
        private readonly List<string> _historyNames = new List<string>();
        /// <summary>
        /// Set by StartOrStop before a spin begins and read by Land for its segment and by OnLanded
        /// for the result; it stays set after the spin.
        /// </summary>
        private WheelPrizeSettingsWindow.PrizeRow? _target;
        /// <summary>
        /// True from the start of a spin until OnLanded; while true, StartOrStop starts nothing
        /// new, prize hotkeys and prize editing are ignored and ApplyLayoutMode does not redraw.
        /// </summary>
        private bool _spinning;
        /// <summary>
        /// True only while the wheel turns without end, waiting for the next start press; Land
        /// clears it.
        /// </summary>
        private bool _freeSpin;
        /// <summary>
        /// Spin loop sound; PlayLoop's restart handler compares a player against this field and
        /// _ambientPlayer.
        /// </summary>
        private IWavePlayer? _spinPlayer;
        private AudioFileReader? _spinReader;
        /// <summary>
        /// Ambient loop, started when the window loads and by RestartAmbient, paused during each
        /// spin.
        /// </summary>
        private IWavePlayer? _ambientPlayer;
        private AudioFileReader? _ambientReader;

        /// <summary>
        /// Licensing is refreshed first because LoadPrizes reads MaxWheelPrizes and the watermark
        /// reads IsRegistered; InitializeComponent comes before every step that touches the XAML
        /// elements, and LoadPrizes before ApplyLayoutMode so DrawWheel has segments to draw.
        /// </summary>
        public WheelLotteryWindow(int screenIndex)
        {
            Icon = AppIcon.Source;
            _screenIndex = screenIndex;
            Licensing.RefreshRegistered();
            Licensing.RefreshWheelLimit();
            InitializeComponent();
            UpdateWindowSize();
            LoadPrizes();
            ReloadBackground();
            ApplyLayoutMode();
            Watermark.ShowWatermark = !Licensing.IsRegistered;
            InitContextMenu();
        }

        private static string Cfg(string key, string defaultValue) => SettingsDatabase.Instance.GetSetting(key, defaultValue);

        /// <summary>
        /// Sounds are on unless the setting equals StringAt1; a missing setting reads as StringAt2
        /// and so counts as on.
        /// </summary>
        private static bool SoundsOn => Cfg(StringTable.LookupString870(), StringTable.StringAt2()) != StringTable.StringAt1();

        private void UpdateWindowSize()
        {
            try
            {
                // Only the value StringAt26 gives a sized, resizable window; the default
                // StringAt25 or any other value gives a borderless maximized one.
                bool fixedSize = Cfg(StringTable.StringAt282(), StringTable.StringAt25()) == StringTable.StringAt26();
                var screens = System.Windows.Forms.Screen.AllScreens;
                System.Drawing.Rectangle bounds = _screenIndex == 1 && screens.Length > 1 ? screens[1].Bounds : screens[0].Bounds;
                if (fixedSize)
                {
                    // A stored width below 400 is raised to 400 and a height below 300 to 300;
                    // unparsable values give 1280 by 800. On a 1920-wide screen a 1280 width puts
                    // Left at bounds.Left + 320.
                    double width = double.TryParse(Cfg(StringTable.StringAt283(), StringTable.StringAt284()), out double w) ? Math.Max(400, w) : 1280;
                    double height = double.TryParse(Cfg(StringTable.StringAt285(), StringTable.StringAt286()), out double h) ? Math.Max(300, h) : 800;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    ResizeMode = ResizeMode.CanResize;
                    WindowState = WindowState.Normal;
                    Width = width;
                    Height = height;
                    Left = bounds.Left + (bounds.Width - width) / 2;
                    Top = bounds.Top + (bounds.Height - height) / 2;
                }
                else
                {
                    // The window is placed on the chosen screen's bounds before being maximized,
                    // so it maximizes on that screen.
                    WindowStyle = WindowStyle.None;
                    ResizeMode = ResizeMode.NoResize;
                    Left = bounds.Left;
                    Top = bounds.Top;
                    Width = bounds.Width;
                    Height = bounds.Height;
                    WindowState = WindowState.Maximized;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the prizes in SortOrder, at most Licensing.MaxWheelPrizes of them.
        /// </summary>
        private void LoadPrizes()
        {
            var table = SettingsDatabase.Instance.QueryDataTable(StringTable.LookupString823(),
                new Dictionary<string, object> { { StringTable.LookupString824(), Licensing.MaxWheelPrizes } });
            // For null columns Probability becomes 1, Stock 0 (no limit), Enabled true and IsEmpty
            // false; null text columns become empty strings.
            _prizes = table.Rows.Cast<DataRow>().Select(r => new WheelPrizeSettingsWindow.PrizeRow
            {
                Name = Convert.ToString(r[StringTable.StringAt130()]) ?? StringTable.StringAt4(),
                Probability = r[StringTable.LookupString814()] == DBNull.Value ? 1 : Convert.ToInt32(r[StringTable.LookupString814()]),
                Hotkey = Convert.ToString(r[StringTable.LookupString815()]) ?? StringTable.StringAt4(),
                TimeStart = Convert.ToString(r[StringTable.LookupString816()]) ?? StringTable.StringAt4(),
                TimeEnd = Convert.ToString(r[StringTable.LookupString817()]) ?? StringTable.StringAt4(),
                Image = Convert.ToString(r[StringTable.LookupString818()]) ?? StringTable.StringAt4(),
                Music = Convert.ToString(r[StringTable.LookupString819()]) ?? StringTable.StringAt4(),
                Stock = r[StringTable.LookupString820()] == DBNull.Value ? 0 : Convert.ToInt32(r[StringTable.LookupString820()]),
                Enabled = r[StringTable.LookupString821()] == DBNull.Value || Convert.ToInt32(r[StringTable.LookupString821()]) != 0,
                IsEmpty = r[StringTable.LookupString822()] != DBNull.Value && Convert.ToInt32(r[StringTable.LookupString822()]) != 0
            }).ToList();
        }

        private void LoadHistory()
        {
            // Rebuilt from the database each time, so it matches exactly the stored results that
            // CanWin counts for stock.
            _historyNames.Clear();
            var table = SettingsDatabase.Instance.QueryDataTable(StringTable.LookupString826(), null);
            foreach (DataRow r in table.Rows)
                _historyNames.Add(Convert.ToString(r[StringTable.StringAt130()]) ?? StringTable.StringAt4());
            RenderHistory(table);
        }

        private void RenderHistory(DataTable table)
        {
            // Rows are added last to first, so the newest stored result is at the top; the first
            // column is shown in grey before the name.
            HistoryPanel.Children.Clear();
            // Newest first.
            for (int i = table.Rows.Count - 1; i >= 0; i--)
            {
                var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10, 2, 6, 2) };
                line.Children.Add(new TextBlock { Text = Convert.ToString(table.Rows[i][StringTable.LookupString843()]), Foreground = Brushes.LightGray, Margin = new Thickness(0, 0, 8, 0) });
                line.Children.Add(new TextBlock { Text = Convert.ToString(table.Rows[i][StringTable.StringAt130()]), Foreground = Brushes.White });
                HistoryPanel.Children.Add(line);
            }
        }

        /// <summary>
        /// A prize can win when it is enabled, the time is inside its window (an empty window is
        /// always open) and its stock is not used up. Stock 0 means no limit; otherwise the recorded
        /// results of the prize count against it, so clearing the history refills it.
        /// </summary>
        private bool CanWin(WheelPrizeSettingsWindow.PrizeRow p)
        {
            if (!p.Enabled) return false;
            // A time window applies only when both times parse; if either is empty or invalid the
            // prize has no time limit. IsBetween wraps past midnight, so 22:00 to 02:00 includes
            // 01:00, and it includes the start but not the end.
            if (TimeOnly.TryParse(p.TimeStart, out var start) && TimeOnly.TryParse(p.TimeEnd, out var end)
                && !TimeOnly.FromDateTime(DateTime.Now).IsBetween(start, end)) return false;
            // Stock 2 with the name recorded twice gives 2 < 2, false, so the prize is out.
            // Results are counted by name, so prizes that share a name share one count.
            return p.Stock == 0 || _historyNames.Count(n => n == p.Name) < p.Stock;
        }

        /// <summary>
        /// Weighted by Probability among the prizes that can win; when every weight is 0 each of
        /// them is equally likely. Null when none can win.
        /// </summary>
        private WheelPrizeSettingsWindow.PrizeRow? PickPrize()
        {
            var pool = _prizes.Where(CanWin).ToList();
            if (pool.Count == 0) return null;
            // Negative probabilities count as 0. Weights 1, 3 and 0 give total 4: roll 0 returns
            // the first prize, rolls 1 to 3 the second, and the third is never picked.
            int total = pool.Sum(p => Math.Max(0, p.Probability));
            if (total == 0) return pool[RandomNumberGenerator.GetInt32(pool.Count)];
            int roll = RandomNumberGenerator.GetInt32(total);
            foreach (var p in pool)
            {
                roll -= Math.Max(0, p.Probability);
                if (roll < 0) return p;
            }
            // The loop always returns first, because roll is below total; this line only gives the
            // method a return on every path.
            return pool[^1];
        }

        #region Called by WheelOtherSettingsWindow

        /// <summary>
        /// Titles, their fonts and whether the start button is hidden.
        /// </summary>
        public void OnConfigChanged()
        {
            string title = Cfg(StringTable.LookupString871(), StringTable.StringAt4());
            // An empty or blank title setting shows the default LookupString827.
            TitleText.Text = string.IsNullOrWhiteSpace(title) ? StringTable.LookupString827() : title;
            SubtitleText.Text = Cfg(StringTable.LookupString872(), StringTable.StringAt4());
            SubtitleText.Visibility = string.IsNullOrWhiteSpace(SubtitleText.Text) ? Visibility.Collapsed : Visibility.Visible;
            ApplyFont(TitleText, StringTable.LookupString873(), StringTable.LookupString874());
            ApplyFont(SubtitleText, StringTable.LookupString875(), StringTable.LookupString876());
            bool hideButton = Cfg(StringTable.LookupString869(), StringTable.StringAt4()) == StringTable.StringAt2();
            // Hidden rather than Collapsed keeps the button's space in the layout, so the rest of
            // the window does not move.
            StartButton.Visibility = hideButton ? Visibility.Hidden : Visibility.Visible;
            // During a spin the button keeps the text StartOrStop or OnLanded set.
            if (!_spinning) StartButton.Content = StringTable.LookupString828();
        }

        public void RefreshHistoryView()
        {
            bool show = Cfg(StringTable.LookupString855(), StringTable.StringAt2()) != StringTable.StringAt1();
            // The history is reloaded even when hidden, since CanWin counts stock from
            // _historyNames.
            HistoryHost.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            LoadHistory();
        }

        public void ReapplyConfiguration()
        {
            ApplyLayoutMode();
            ReloadBackground();
            RestartAmbient();
        }

        /// <summary>
        /// Everything the settings' OK button saves: texts, history, the layout mode with its
        /// slider and the two segment toggles. Mode 1 turns the wheel, mode 2 the pointer, both
        /// at their slider's size; mode 3 turns the wheel the slider's number of laps.
        /// </summary>
        public void ApplyLayoutMode()
        {
            OnConfigChanged();
            RefreshHistoryView();
            string mode = Mode;
            // A stored 180 in the wheel-turning mode is clamped to 150 and gives a 1.5 scale; an
            // unparsable value gives 100. Any other mode, including the laps mode, draws at scale
            // 1.
            double scale = mode == StringTable.LookupString866() ? SliderValue(StringTable.LookupString837(), StringTable.LookupString838(), 50, 150, 100)
                : mode == StringTable.LookupString867() ? SliderValue(StringTable.LookupString846(), StringTable.LookupString838(), 50, 200, 100) : 100;
            WheelScale.ScaleX = WheelScale.ScaleY = scale / 100;
            // Redrawing mid-spin would stop the animations and reset both angles to 0.
            if (!_spinning) DrawWheel();
        }

        public void ReloadBackground()
        {
            // The wheel's own background setting comes first and the shared StringAt291 background
            // second.
            string path = PathResolver.ResolvePath(Cfg(StringTable.LookupString812(), StringTable.StringAt4()));
            if (string.IsNullOrEmpty(path))
                path = PathResolver.ResolvePath(Cfg(StringTable.StringAt291(), StringTable.StringAt4()));
            // Cleared first so a removed or missing file leaves no picture; a file that fails to
            // load is skipped the same way.
            BackgroundImage.Source = null;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            try { BackgroundImage.Source = new BitmapImage(new Uri(path)); } catch { }
        }

        /// <summary>
        /// The caller has already cleared the stored results.
        /// </summary>
        public void ResetHistory()
        {
            LoadHistory();
            ResultText.Text = StringTable.StringAt4();
        }

        public void RestartAmbient()
        {
            StopPlayer(ref _ambientPlayer, ref _ambientReader);
            // The ambient sound has no fallback setting, unlike the spin and stop sounds.
            if (SoundsOn) (_ambientPlayer, _ambientReader) = PlayLoop(StringTable.LookupString890(), StringTable.StringAt4());
        }

        #endregion

        private static int SliderValue(string key, string defaultValue, int min, int max, int fallback)
            => int.TryParse(Cfg(key, defaultValue), out int v) ? Math.Clamp(v, min, max) : fallback;

        /// <summary>
        /// Defaults to LookupString866, the mode ApplyLayoutMode treats as turning the wheel.
        /// </summary>
        private string Mode => Cfg(StringTable.LookupString865(), StringTable.LookupString866());

        /// <summary>
        /// One equal segment per prize, clockwise from the top, with its name (fifth toggle) and
        /// its image (fourth toggle).
        /// </summary>
        private void DrawWheel()
        {
            WheelCanvas.Children.Clear();
            // Removing the animation is needed before the angles are set to 0, since a running or
            // held animation overrides the local value.
            WheelRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            PointerRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            WheelRotate.Angle = PointerRotate.Angle = 0;
            bool showNames = Cfg(StringTable.LookupString839(), StringTable.StringAt2()) != StringTable.StringAt1();
            bool showImages = Cfg(StringTable.LookupString844(), StringTable.StringAt1()) == StringTable.StringAt2();
            const double r = 480;
            int n = _prizes.Count;
            for (int i = 0; i < n; i++)
            {
                // Angles run clockwise from the top. With 4 prizes the sweep is 90, segment 1 runs
                // from 90 to 180 degrees and its label and image sit at 135; with no prizes
                // nothing is drawn.
                double sweep = 360.0 / n, mid = (i + 0.5) * sweep;
                var geometry = new PathGeometry();
                var figure = new PathFigure { StartPoint = new Point(500, 500), IsClosed = true };
                figure.Segments.Add(new LineSegment(PointAt(i * sweep, r), true));
                // A single prize gets a full circle, since an arc whose start and end coincide
                // draws nothing; sweep exceeds 180 only in that case.
                figure.Segments.Add(new ArcSegment(PointAt((i + 1) * sweep, r), new Size(r, r), 0, sweep > 180, SweepDirection.Clockwise, true));
                geometry.Figures.Add(figure);
                WheelCanvas.Children.Add(new Path
                {
                    Data = n == 1 ? new EllipseGeometry(new Point(500, 500), r, r) : geometry,
                    Fill = new SolidColorBrush(Palette[i % Palette.Length]),
                    Stroke = Brushes.White,
                    StrokeThickness = 4
                });
                if (showNames)
                    AddRadial(new TextBlock { Text = _prizes[i].Name, FontSize = 40, FontWeight = FontWeights.Bold, Foreground = Brushes.White, TextAlignment = TextAlignment.Center }, 300, 60, r * 0.8, mid);
                if (showImages && _prizes[i].ImageSource != null)
                    AddRadial(new Image { Source = _prizes[i].ImageSource, Stretch = Stretch.Uniform }, 120, 120, r * 0.5, mid);
            }
        }

        private static Point PointAt(double angle, double radius)
        {
            // The wheel centre is (500, 500) on the canvas; angle 0 points up and angle 90 with
            // radius 480 gives (980, 500).
            double rad = angle * Math.PI / 180;
            return new Point(500 + radius * Math.Sin(rad), 500 - radius * Math.Cos(rad));
        }

        /// <summary>
        /// Places the element centred at distance from the wheel centre, turned to angle.
        /// </summary>
        private void AddRadial(FrameworkElement element, double width, double height, double distance, double angle)
        {
            element.Width = width;
            element.Height = height;
            // The element is first placed straight above the centre and then turned about the
            // wheel centre. A 300 by 60 name at distance 384 gets top 86 and pivot y 414, which is
            // 500 in canvas units.
            double top = 500 - distance - height / 2;
            Canvas.SetLeft(element, 500 - width / 2);
            Canvas.SetTop(element, top);
            element.RenderTransform = new RotateTransform(angle, width / 2, 500 - top);
            WheelCanvas.Children.Add(element);
        }

        private void StartButton_Click(object sender, RoutedEventArgs e) => StartOrStop(null);

        /// <summary>
        /// Starts a spin towards the given prize, or towards one drawn by probability. With the
        /// duration toggle on the wheel stops by itself after the duration; with it off it turns
        /// until Start is pressed again.
        /// </summary>
        private void StartOrStop(WheelPrizeSettingsWindow.PrizeRow? chosen)
        {
            if (_spinning)
            {
                // A press during an endless spin lands it over 3 seconds; a press during a timed
                // spin does nothing.
                if (_freeSpin) Land(3);
                return;
            }
            // A prize from a hotkey is used as given; otherwise one is drawn, and null means no
            // prize can win.
            _target = chosen ?? PickPrize();
            if (_target == null)
            {
                MessageBox.Show(this, StringTable.LookupString832(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            _spinning = true;
            ResultText.Text = StringTable.StringAt4();
            // Paused rather than stopped so OnLanded can resume it where it was.
            _ambientPlayer?.Pause();
            // The spin sound falls back to the shared StringAt352 start sound setting.
            if (SoundsOn) (_spinPlayer, _spinReader) = PlayLoop(StringTable.LookupString889(), StringTable.StringAt352());
            // The duration is clamped to 1 through 30 seconds, so "45" gives 30; an unparsable
            // value gives 10.
            double seconds = double.TryParse(Cfg(StringTable.LookupString884(), StringTable.LookupString885()), out double d) ? Math.Clamp(d, 1d, 30d) : 10d;
            // The duration toggle is on unless it equals StringAt1; when on, the spin lands over
            // the whole duration at once.
            if (Cfg(StringTable.LookupString886(), StringTable.StringAt2()) != StringTable.StringAt1())
            {
                Land(seconds);
                return;
            }
            _freeSpin = true;
            StartButton.Content = StringTable.LookupString831();
            var rotate = Mode == StringTable.LookupString867() ? PointerRotate : WheelRotate;
            // The current angle modulo 360 starts one full turn per second from where the wheel
            // rests.
            double from = rotate.Angle % 360;
            rotate.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(from, from + 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        /// <summary>
        /// Slows down over the given seconds onto a random point of the target's segment.
        /// </summary>
        private void Land(double seconds)
        {
            _freeSpin = false;
            // The button stays disabled until OnLanded, so only the start key reaches StartOrStop
            // during a landing, where _freeSpin is already false and nothing happens.
            StartButton.IsEnabled = false;
            int n = _prizes.Count, index = _prizes.IndexOf(_target!);
            double sweep = 360.0 / n;
            // The stop point falls between 20% and 80% of the segment, never on a border. With 4
            // prizes, index 2 and a random 500, it is 2.5 times 90, 225 degrees.
            double onSegment = (index + 0.2 + 0.6 * RandomNumberGenerator.GetInt32(1000) / 1000.0) * sweep;
            bool pointerTurns = Mode == StringTable.LookupString867();
            var rotate = pointerTurns ? PointerRotate : WheelRotate;
            // The wheel turns the segment up to the fixed pointer; the pointer turns to the segment.
            double final = pointerTurns ? onSegment : 360 - onSegment;
            // The laps mode takes its slider, 1 to 24, default 9; other modes turn one lap per
            // second rounded, at least 1, so a 3-second landing turns 3 laps.
            int laps = Mode == StringTable.LookupString868()
                ? SliderValue(StringTable.LookupString847(), StringTable.Text501(), 1, 24, 9)
                : Math.Max(1, (int)Math.Round(seconds));
            double from = rotate.Angle % 360;
            // From 100 to final 135 with 10 laps: the remainder is 35, so to is 3735, which is 135
            // modulo 360. From 200 the remainder is 295 and to is 4095, again 135; the double
            // modulo keeps it positive.
            double to = from + laps * 360 + ((final - from) % 360 + 360) % 360;
            // Cubic ease-out turns fast at first and slows to a stop on the target.
            var animation = new DoubleAnimation(from, to, TimeSpan.FromSeconds(seconds)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
            // The clock runs on after Escape closes the window; a closed window records nothing.
            animation.Completed += (s, e) => { if (IsVisible) OnLanded(); };
            rotate.BeginAnimation(RotateTransform.AngleProperty, animation);
        }

        /// <summary>
        /// Records the result, shows it and plays the stop sound and the prize's music.
        /// </summary>
        private void OnLanded()
        {
            // StartOrStop spins only with a target set, so it is not null here.
            var prize = _target!;
            StopPlayer(ref _spinPlayer, ref _spinReader);
            if (SoundsOn)
            {
                // The stop sound falls back to the shared StringAt356 setting; it and the prize's
                // music play at the same time, untracked.
                PlayOnce(SoundPath(StringTable.LookupString888(), StringTable.StringAt356()));
                PlayOnce(PathResolver.ResolvePath(prize.Music));
            }
            try
            {
                // A failed write is swallowed; the result is still shown but, as the history is
                // reloaded from the database, it does not count against stock.
                SettingsDatabase.Instance.ExecuteUpdate(StringTable.LookupString825(), new Dictionary<string, object>
                {
                    { StringTable.LookupString908(), prize.Name },
                    { StringTable.LookupString845(), DateTime.Now.ToString(StringTable.StringAt10()) }
                });
                SettingsDatabase.Instance.LogEvent(StringTable.LookupString833(), prize.Name);
            }
            catch { }
            // An empty prize shows only its name; others get the LookupString840 prefix.
            ResultText.Text = prize.IsEmpty ? prize.Name : StringTable.LookupString840() + prize.Name;
            // Reloading here makes the next CanWin count this result against the prize's stock.
            RefreshHistoryView();
            _spinning = false;
            StartButton.IsEnabled = true;
            StartButton.Content = StringTable.LookupString828();
            _ambientPlayer?.Play();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                return;
            }
            string startKey = Cfg(StringTable.LookupString887(), StringTable.StringAt4()).Trim();
            // An empty start key setting falls back to Text394.
            if (startKey.Length == 0) startKey = StringTable.Text394();
            // F10 arrives as Key.System. A held modifier leaves the key to the prizes' hotkeys.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // The start key matches by key name, by Enter when the setting equals Text478, or as a
            // single digit on either the top row or the keypad: "5" matches D5 or NumPad5, since
            // the digit keys are consecutive in the Key enum.
            if (Keyboard.Modifiers == ModifierKeys.None && (string.Equals(key.ToString(), startKey, StringComparison.OrdinalIgnoreCase)
                || (key == Key.Return && string.Equals(startKey, StringTable.Text478(), StringComparison.OrdinalIgnoreCase))
                || (startKey.Length == 1 && char.IsDigit(startKey[0]) && (key == Key.D0 + (startKey[0] - '0') || key == Key.NumPad0 + (startKey[0] - '0')))))
            {
                e.Handled = true;
                StartOrStop(null);
                return;
            }
            // Prize hotkeys do nothing during a spin.
            if (_spinning) return;
            // A prize's own hotkey, in the form the prize settings capture, spins to that prize.
            string combo = WheelPrizeSettingsWindow.BuildHotkeyCombo(key, Keyboard.Modifiers);
            // Only a prize that can win matches, so a used-up prize's hotkey does nothing, or
            // selects a later prize with the same combination that can win.
            var prize = combo.Length == 0 ? null
                : _prizes.FirstOrDefault(p => string.Equals(p.Hotkey, combo, StringComparison.OrdinalIgnoreCase) && CanWin(p));
            if (prize == null) return;
            e.Handled = true;
            StartOrStop(prize);
        }

        private void InitContextMenu()
        {
            var menu = new ContextMenu();
            var prizes = new MenuItem { Header = StringTable.LookupString834() };
            prizes.Click += (s, e) =>
            {
                // Cancelling the prize settings changes nothing; after OK the list is reloaded and
                // the wheel redrawn, without the other settings being reapplied.
                if (_spinning) return;
                if (new WheelPrizeSettingsWindow { Owner = this }.ShowDialog() != true) return;
                LoadPrizes();
                DrawWheel();
            };
            menu.Items.Add(prizes);
            var more = new MenuItem { Header = StringTable.LookupString835() };
            // Target lets the other settings window call the public methods above.
            more.Click += (s, e) => new WheelOtherSettingsWindow { Owner = this, Target = this }.ShowDialog();
            menu.Items.Add(more);
            menu.Items.Add(new Separator());
            var close = new MenuItem { Header = StringTable.Text435() };
            close.Click += (s, e) => Close();
            menu.Items.Add(close);
            ContextMenu = menu;
        }

        private void ApplyFont(TextBlock block, string key, string defaultValue)
        {
            // family|size|bold marker|R|G|B, as WheelOtherSettingsWindow.PickFont saves it.
            var parts = Cfg(key, defaultValue).Split('|');
            try
            {
                // An empty family keeps the current font; the size applies only when positive, and
                // the colour only when all three parts parse as 0 to 255. An exception stops the
                // remaining steps but keeps those already applied.
                if (parts[0].Length > 0) block.FontFamily = new FontFamily(parts[0]);
                if (parts.Length > 1 && double.TryParse(parts[1], out double size) && size > 0) block.FontSize = size;
                if (parts.Length > 2) block.FontWeight = parts[2] == StringTable.LookupString877() ? FontWeights.Bold : FontWeights.Normal;
                if (parts.Length > 5 && byte.TryParse(parts[3], out byte red) && byte.TryParse(parts[4], out byte green) && byte.TryParse(parts[5], out byte blue))
                    block.Foreground = new SolidColorBrush(Color.FromRgb(red, green, blue));
            }
            catch { }
        }

        private static string SoundPath(string key, string fallbackKey)
        {
            string path = PathResolver.ResolvePath(Cfg(key, StringTable.StringAt4()));
            // An empty fallbackKey means no fallback, so an empty own setting returns empty.
            return string.IsNullOrEmpty(path) && fallbackKey.Length > 0 ? PathResolver.ResolvePath(Cfg(fallbackKey, StringTable.StringAt4())) : path;
        }

        /// <summary>
        /// Loops while the player is still held in _spinPlayer or _ambientPlayer; StopPlayer
        /// clears the field before stopping, so a stopped player does not restart.
        /// </summary>
        private (IWavePlayer?, AudioFileReader?) PlayLoop(string key, string fallbackKey)
        {
            string path = SoundPath(key, fallbackKey);
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return (null, null);
            try
            {
                var reader = new AudioFileReader(path);
                var player = new WaveOutEvent();
                player.PlaybackStopped += (s, e) =>
                {
                    // The fields are read when playback stops, so a player StopPlayer has already
                    // taken out of its field is not restarted.
                    if (ReferenceEquals(player, _spinPlayer) || ReferenceEquals(player, _ambientPlayer))
                    {
                        try { reader.Position = 0; player.Play(); } catch { }
                    }
                };
                player.Init(reader);
                player.Play();
                return (player, reader);
            }
            catch { return (null, null); }
        }

        private static void StopPlayer(ref IWavePlayer? player, ref AudioFileReader? reader)
        {
            var p = player;
            var r = reader;
            player = null;
            reader = null;
            // The player is stopped and disposed before its reader, since it reads from that
            // reader.
            try { p?.Stop(); } catch { }
            try { p?.Dispose(); } catch { }
            try { r?.Dispose(); } catch { }
        }

        /// <summary>
        /// Plays once, untracked, and disposes itself when it ends.
        /// </summary>
        private static void PlayOnce(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            try
            {
                var reader = new AudioFileReader(path);
                var player = new WaveOutEvent();
                // Disposing in PlaybackStopped frees the player and file when the sound ends, as
                // nothing else holds them.
                player.PlaybackStopped += (s, e) =>
                {
                    try { player.Dispose(); } catch { }
                    try { reader.Dispose(); } catch { }
                };
                player.Init(reader);
                player.Play();
            }
            catch { }
        }

        /// <summary>
        /// The ambient loop starts only once the window has loaded; RestartAmbient stops any
        /// earlier one first.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) => RestartAmbient();

        protected override void OnClosed(EventArgs e)
        {
            // Both fields are cleared as they stop, so neither loop restarts after closing;
            // one-shot sounds play to their end.
            StopPlayer(ref _spinPlayer, ref _spinReader);
            StopPlayer(ref _ambientPlayer, ref _ambientReader);
            base.OnClosed(e);
        }
    }
}
