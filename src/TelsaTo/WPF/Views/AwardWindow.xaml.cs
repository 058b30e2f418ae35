/*
 * Shows the stored draw results full-screen, either as one block of scrolling text or as a wall of
 * photo cells that builds only the rows near the view, with optional particle effects and looping
 * background music. The constructor loads settings and winners, and a 30 ms dispatcher timer then
 * drives either the text scroll or the wall scroll through TimerTick. A second 30 ms timer,
 * started by ToggleCrackers, moves and redraws the particles. DisplayAllResults,
 * DisplayLatestPrize, MovePrevious and MoveNext set the shared displayedWinners, currentIndex and
 * displayingPrizeName, then call UpdateDisplayContent, which draws the text or passes the work to
 * RenderWallMode. Menu and key handlers change this state and write parts of it back through
 * SettingsDatabase, and SaveState writes the rest, including on close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using NAudio.Wave;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using WpfColor = System.Windows.Media.Color;
using System.IO;
using App.Text;
using Carousel;

namespace TelsaTo.WPF.Views
{
    public partial class AwardWindow : Window
    {
        // 屏幕模式（1 = 扩展屏）
        private int screenMode;
        // 文字移动的 Y 坐标
        private int currentTextY;
        // 鼠标是否按下
        private bool isMouseDown;
        // 鼠标按下时的位置
        private Point mouseDownPoint;
        // 按下时文字的边距
        private double textMarginAtMouseDown;
        // 全部中奖记录
        private List<DrawWinner> allWinners = new List<DrawWinner>();
        // 当前显示的中奖者列表
        private List<DrawWinner> displayedWinners = new List<DrawWinner>();
        // 当前显示的奖项索引（-1 = 显示全部）
        private int currentIndex = -1;
        // 文字的水平位置（-1 = 居中）
        private int textOffsetX = -1;

        // 文字是否自动滚动
        private bool autoScroll = true;
        // Scrolling state before the pointer entered the text, given back when it leaves.
        private bool scrollBeforeHover = true;
        /// <summary>
        /// Units added per 30 ms tick to the text offset or to the wall offset; the speed menu
        /// keeps it between 1 and 20, while LoadConfig accepts any integer.
        /// </summary>
        private int titleScrollSpeed = 2;
        // 每行显示的中奖者数量
        private int displayPageSize = 1;
        /// <summary>
        /// Compared with the StringTable values in ToggleCrackers to pick the particle effect; the
        /// default is the value EffectFirework_Click sets.
        /// </summary>
        private string crackersType = StringTable.StringAt23();
        /// <summary>
        /// Resolved path of the music file; an empty value or a missing file means
        /// InitializeAudioPlayer plays nothing.
        /// </summary>
        private string musicPath = StringTable.StringAt4();
        /// <summary>
        /// Prize name used for the header in single-prize mode; DisplayAllResults clears it.
        /// </summary>
        private string displayingPrizeName = StringTable.StringAt4();
        /// <summary>
        /// When true, prize groups come in reverse order, both in the full list and in
        /// level-by-level navigation.
        /// </summary>
        private bool displaySortReverse;
        /// <summary>
        /// Chooses the photo wall over the scrolling text; only LoadConfig sets it.
        /// </summary>
        private bool isWallMode;
        /// <summary>
        /// Started in the constructor and stopped in OnClosed; each tick goes to TimerTick.
        /// </summary>
        private DispatcherTimer scrollTimer;
        /// <summary>
        /// Created stopped; only ToggleCrackers starts or stops it.
        /// </summary>
        private DispatcherTimer crackersTimer;

        // 音乐播放相关
        private IWavePlayer wavePlayer;
        /// <summary>
        /// Paired with wavePlayer: both are replaced together in InitializeAudioPlayer, and the
        /// stop handler rewinds this reader to loop the track.
        /// </summary>
        private AudioFileReader audioFileReader;

        // 烟花相关
        private List<WpfParticle> particles = new List<WpfParticle>();
        /// <summary>
        /// Shared by every particle generator and by the rocket spawn chance.
        /// </summary>
        private Random random = new Random();

        // ---------- 样式生效状态 ----------
        private bool shadowEnabled = true;
        /// <summary>
        /// Shadow values are copied into each DropShadowEffect made by ApplyStyleStates and
        /// GetShadowEffect.
        /// </summary>
        private WpfColor shadowColor = Colors.Black;
        private double shadowOpacity = 0.5;
        private double shadowDepth = 3.0;
        private double shadowBlur = 5.0;

        /// <summary>
        /// When true, the prize text, wall titles and wall labels use a linear gradient in place of
        /// the solid foreground.
        /// </summary>
        private bool gradientEnabled;
        private WpfColor gradientStart = Colors.White;
        private WpfColor gradientEnd = Colors.Gold;
        /// <summary>
        /// Angle in degrees passed to the LinearGradientBrush constructor.
        /// </summary>
        private int gradientAngle = 90;

        // ---------- 图片墙状态 ----------
        private Canvas wallCanvas = null;
        /// <summary>
        /// Current wall scroll distance; the canvas is translated up by this amount, and it wraps
        /// to 0 at the end of the content.
        /// </summary>
        private double wallOffset = 0;
        /// <summary>
        /// Sum of all wall row heights, set by RenderWallMode.
        /// </summary>
        private double wallContentHeight = 0;
        /// <summary>
        /// Window height less 60 top and 60 bottom padding, never below 200.
        /// </summary>
        private double wallViewportHeight = 0;
        /// <summary>
        /// True while the pointer is over a built wall cell; WallTick does not advance then.
        /// </summary>
        private bool wallHoverActive;
        /// <summary>
        /// Set only when the content is more than 20 units taller than the viewport; the mouse
        /// hover check and WallTick both test it.
        /// </summary>
        private bool wallCanScroll = false;
        /// <summary>
        /// Top Y of each row, index-aligned with wallRows and wallHeights; FindRow scans these to
        /// map an offset to a row.
        /// </summary>
        private double[] wallOffsets = Array.Empty<double>();
        private double[] wallHeights = Array.Empty<double>();
        /// <summary>
        /// Flat sequence of headers and candidates, built before RenderWallMode splits it into
        /// rows.
        /// </summary>
        private readonly List<WallItem> wallItems = new List<WallItem>();
        private readonly List<WallRow> wallRows = new List<WallRow>();
        /// <summary>
        /// Row containers now on the canvas; only rows near the viewport have one, and
        /// RefreshWallCells adds and removes them.
        /// </summary>
        private readonly List<WallCellHost> wallCellHosts = new List<WallCellHost>();
        /// <summary>
        /// Decoded, frozen bitmaps keyed by resolved path, kept across re-renders, so a later
        /// render with a different cell size reuses the first decode.
        /// </summary>
        private readonly Dictionary<string, BitmapImage> wallImageCache = new Dictionary<string, BitmapImage>();
        /// <summary>
        /// First visible row seen by the last WallTick; -1 after a render makes the next tick
        /// refresh the hosts.
        /// </summary>
        private int wallVisibleStart = -1;
        /// <summary>
        /// Cells per candidate row, taken from displayPageSize and never below 1.
        /// </summary>
        private int wallPerRow = 1;
        /// <summary>
        /// Side of the square avatar, clamped to 56..200 by RenderWallMode.
        /// </summary>
        private double wallCellSize;
        /// <summary>
        /// Height kept under each avatar for the name, 1.6 times the base font size.
        /// </summary>
        private double labelHeight;
        private double wallLabelFontSize;
        /// <summary>
        /// Horizontal gap between cells, also added to each candidate row's height as vertical
        /// spacing.
        /// </summary>
        private double wallCellGap = 30;
        /// <summary>
        /// Height of a header row, 1.8 times the base font size plus 24.
        /// </summary>
        private double wallRowGap;

        /// <summary>
        /// One wall entry: either a header with HeaderText, or a candidate with a name and an image
        /// path.
        /// </summary>
        private class WallItem
        {
            public bool IsHeader;
            public string HeaderText = StringTable.StringAt4();

            public string CandidateName = StringTable.StringAt4();
            public string ImagePath = StringTable.StringAt4();
        }

        /// <summary>
        /// Either a single header or up to wallPerRow candidate items, laid out as one horizontal
        /// band.
        /// </summary>
        private class WallRow
        {
            public bool IsHeader;
            public string HeaderText = StringTable.StringAt4();
            public List<WallItem> Items = new List<WallItem>();
        }

        // 可见行的宿主（动态创建/释放），宿主是画布的直接子元素
        private class WallCellHost
        {
            /// <summary>
            /// Index into wallRows; RefreshWallCells uses it to skip rows already built and to
            /// recycle rows out of range.
            /// </summary>
            public int RowIndex;
            /// <summary>
            /// Panel added straight to wallCanvas at the row's offset; removing it removes the
            /// whole row.
            /// </summary>
            public Panel Container;
            // 用于鼠标悬停检测的格子
            public readonly List<FrameworkElement> Elements = new List<FrameworkElement>();
        }

        /// <summary>
        /// The order matters: InitializeComponent must come before anything that touches prizeText,
        /// and LoadConfig sets isWallMode, page size and fonts before LoadResults renders.
        /// ApplyStyleStates then overrides the loaded colour when a gradient is on. Window_Loaded
        /// calls InitializeAudioPlayer again, which disposes this player and starts the track over.
        /// </summary>
        public AwardWindow(int screenMode = 0)
        {
            Icon = AppIcon.Source;
            this.screenMode = screenMode;
            InitializeComponent();
            // Placement runs before the settings load, so the window size is set before any
            // content is laid out.
            ApplyScreenMode();
            LoadConfig();
            LoadResults();
            InitScrollTimer();
            InitCrackersTimer();
            ApplyStyleStates();
            InitializeAudioPlayer();
        }

        /// <summary>
        /// 根据 screenMode 初始化窗口状态。
        /// </summary>
        private void ApplyScreenMode()
        {
            try
            {
                // Mode 1 puts a borderless window over the area right of the primary screen when
                // the virtual desktop is wider; for example, a primary width of 1920 and a virtual
                // size of 3840x1080 give Left 1920, Width 1920, Height 1080.
                if (screenMode == 1)
                {
                    double primaryWidth = SystemParameters.PrimaryScreenWidth;
                    double vw = SystemParameters.VirtualScreenWidth;
                    double vh = SystemParameters.VirtualScreenHeight;
                    if (vw > primaryWidth)
                    {
                        Left = primaryWidth;
                        Top = 0;
                        Width = vw - primaryWidth;
                        Height = vh;
                        WindowState = WindowState.Normal;
                        WindowStyle = WindowStyle.None;
                    }
                    else
                    {
                        // A desktop no wider than the primary screen has no extra area, so mode 1
                        // falls back to a maximized window.
                        WindowState = WindowState.Maximized;
                    }
                }
                else
                {
                    WindowState = WindowState.Maximized;
                }
            }
            catch
            {
                // Any failure while reading screen metrics or setting placement also leaves the
                // window maximized.
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Reads each setting with a default, and each numeric parse that fails falls back to the
        /// same value as the field initializer. Colours are stored as three parts split on '|' and
        /// are used only when exactly three parts are present.
        /// </summary>
        private void LoadConfig()
        {
            SettingsDatabase mgr = SettingsDatabase.Instance;
            isWallMode = mgr.GetSetting(StringTable.StringAt24(), StringTable.StringAt25()) == StringTable.StringAt26();
            // An unparsable or negative offset means the text is centred horizontally.
            textOffsetX = int.TryParse(mgr.GetSetting(StringTable.StringAt27(), StringTable.StringAt28()), out int pos) ? pos : -1;
            titleScrollSpeed = int.TryParse(mgr.GetSetting(StringTable.StringAt29(), StringTable.StringAt30()), out int spd) ? spd : 2;
            displayPageSize = int.TryParse(mgr.GetSetting(StringTable.StringAt31(), StringTable.StringAt26()), out int pp) ? pp : 1;
            crackersType = mgr.GetSetting(StringTable.StringAt32(), StringTable.StringAt23());
            // The stored value is a path that PathResolver turns into the absolute path the player
            // opens.
            musicPath = PathResolver.ResolvePath(mgr.GetSetting(StringTable.StringAt33(), StringTable.StringAt4()));
            shadowEnabled = mgr.GetSetting(StringTable.StringAt34(), StringTable.StringAt2()) == StringTable.StringAt2();
            shadowOpacity = double.TryParse(mgr.GetSetting(StringTable.StringAt35(), StringTable.StringAt36()), out double so) ? so : 0.5;
            shadowDepth = double.TryParse(mgr.GetSetting(StringTable.StringAt37(), StringTable.StringAt38()), out double sd) ? sd : 3.0;
            shadowBlur = double.TryParse(mgr.GetSetting(StringTable.StringAt39(), StringTable.StringAt40()), out double sb) ? sb : 5.0;
            // The shadow colour keeps its black default unless the stored value splits into
            // exactly three parts.
            string[] ssp = mgr.GetSetting(StringTable.StringAt41(), StringTable.StringAt42()).Split('|');
            if (ssp.Length == 3)
                shadowColor = WpfColor.FromRgb(Convert.ToByte(ssp[0]), Convert.ToByte(ssp[1]), Convert.ToByte(ssp[2]));
            gradientEnabled = mgr.GetSetting(StringTable.StringAt43(), StringTable.StringAt1()) == StringTable.StringAt2();
            gradientAngle = int.TryParse(mgr.GetSetting(StringTable.StringAt44(), StringTable.StringAt45()), out int sa) ? sa : 90;
            string[] gsp = mgr.GetSetting(StringTable.StringAt46(), StringTable.StringAt47()).Split('|');
            if (gsp.Length == 3)
                gradientStart = WpfColor.FromRgb(Convert.ToByte(gsp[0]), Convert.ToByte(gsp[1]), Convert.ToByte(gsp[2]));
            string[] gep = mgr.GetSetting(StringTable.StringAt48(), StringTable.StringAt49()).Split('|');
            if (gep.Length == 3)
                gradientEnd = WpfColor.FromRgb(Convert.ToByte(gep[0]), Convert.ToByte(gep[1]), Convert.ToByte(gep[2]));
            // The font setting holds family, size and bold flag; at least three parts are needed,
            // and extra parts are ignored.
            string[] fp = mgr.GetSetting(StringTable.StringAt50(), StringTable.StringAt51()).Split('|');
            if (fp.Length >= 3)
            {
                // Each property is set in turn, so a bad size keeps the family already applied but
                // skips size and weight, because the catch swallows the rest.
                try
                {
                    prizeText.FontFamily = new System.Windows.Media.FontFamily(fp[0]);
                    prizeText.FontSize = double.Parse(fp[1]);
                    // Bold only when the third part parses to exactly 1; any other integer gives
                    // normal weight.
                    prizeText.FontWeight = int.Parse(fp[2]) == 1 ? FontWeights.Bold : FontWeights.Normal;
                }
                catch { }
            }
            // The saved solid font colour; a value that does not convert keeps the XAML
            // foreground.
            string[] cp = mgr.GetSetting(StringTable.StringAt52(), StringTable.StringAt49()).Split('|');
            if (cp.Length == 3)
            {
                try
                {
                    prizeText.Foreground = new System.Windows.Media.SolidColorBrush(
                        WpfColor.FromRgb(Convert.ToByte(cp[0]), Convert.ToByte(cp[1]), Convert.ToByte(cp[2])));
                }
                catch { }
            }
            // The background image is applied only when the resolved file exists; a load failure
            // keeps the XAML background.
            string backgroundPath = PathResolver.ResolvePath(mgr.GetSetting(StringTable.StringAt53(), StringTable.StringAt4()));
            if (!string.IsNullOrEmpty(backgroundPath) && File.Exists(backgroundPath))
            {
                try
                {
                    Background = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(backgroundPath)));
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies the shadow and gradient flags onto prizeText. It must run again after any change
        /// to them or to the foreground, since a new solid colour would otherwise hide the
        /// gradient.
        /// </summary>
        private void ApplyStyleStates()
        {
            if (shadowEnabled)
            {
                // Direction 270 casts the shadow straight down.
                prizeText.Effect = new DropShadowEffect
                {
                    Color = shadowColor, Opacity = shadowOpacity,
                    ShadowDepth = shadowDepth, BlurRadius = shadowBlur, Direction = 270
                };
            }
            else
            {
                prizeText.Effect = null;
            }

            if (gradientEnabled)
            {
                // The gradient replaces the foreground brush only on screen; the saved solid
                // colour in settings is not touched.
                prizeText.Foreground = new LinearGradientBrush(gradientStart, gradientEnd, gradientAngle);
            }
            else if (prizeText.Foreground is LinearGradientBrush)
            {
                // A gradient turned off gives the text back its saved font colour.
                string[] fc = SettingsDatabase.Instance.GetSetting(StringTable.StringAt52(), StringTable.StringAt49()).Split('|');
                // A saved value with fewer than three parts throws inside the try, so the gradient
                // brush stays in place.
                try
                {
                    prizeText.Foreground = new SolidColorBrush(WpfColor.FromRgb(Convert.ToByte(fc[0]), Convert.ToByte(fc[1]), Convert.ToByte(fc[2])));
                }
                catch { }
            }
        }

        /// <summary>
        /// Loads every winner row in query order. GetOrderedWinners and GetPrizeLevelIds both
        /// depend on that order, so prize groups appear as the query returns them. Then it picks
        /// the starting view from the stored view mode.
        /// </summary>
        private void LoadResults()
        {
            SettingsDatabase mgr = SettingsDatabase.Instance;
            DataTable table = mgr.QueryDataTable(StringTable.StringAt54(), null);
            // Numeric columns go through Convert.ToInt32; the string columns fall back to the
            // StringTable value only when the cell is null.
            allWinners = table.AsEnumerable().Select(row => new DrawWinner
            {
                Id = Convert.ToInt32(row[StringTable.StringAt129()]),
                PrizeId = Convert.ToInt32(row[StringTable.Text758()]),
                CandidateId = Convert.ToInt32(row[StringTable.Text759()]),
                PrizeName = row[StringTable.Text760()]?.ToString() ?? StringTable.StringAt4(),
                CandidateName = row[StringTable.Text761()]?.ToString() ?? StringTable.StringAt4(),
                CandidateImage = row[StringTable.StringAt132()]?.ToString() ?? StringTable.StringAt4(),
                SequenceNumber = Convert.ToInt32(row[StringTable.Text763()]),
                WonAt = row[StringTable.Text765()]?.ToString() ?? StringTable.StringAt4()
            }).ToList();
            // SaveState writes StringAt58 here whenever a single prize is shown, so that value
            // reopens the window on the latest prize.
            string viewMode = mgr.GetSetting(StringTable.StringAt55(), StringTable.StringAt56());
            displaySortReverse = mgr.GetSetting(StringTable.StringAt57(), StringTable.StringAt1()) == StringTable.StringAt2();
            // Syncs the sort menu checks with the loaded flag; the method returns early if the
            // menu items do not exist yet.
            UpdateSortMenuChecks();
            // Single-prize mode needs at least one winner; with none, the all-results view shows
            // the empty placeholder.
            if (viewMode == StringTable.StringAt58() && allWinners.Count > 0)
            {
                DisplayLatestPrize();
                return;
            }
            DisplayAllResults();
        }

        /// <summary>
        /// 初始化滚动定时器。
        /// </summary>
        private void InitScrollTimer()
        {
            // At 30 ms the timer ticks about 33 times a second, so a speed of 2 moves about 66
            // units per second.
            scrollTimer = new DispatcherTimer();
            scrollTimer.Interval = TimeSpan.FromMilliseconds(30);
            scrollTimer.Tick += ScrollTimer_Tick;
            scrollTimer.Start();
        }

        /// <summary>
        /// 刷新显示内容。
        /// </summary>
        private void UpdateDisplayContent()
        {
            // In wall mode the text block is hidden and all drawing goes to RenderWallMode, which
            // also makes the wall host visible.
            if (isWallMode)
            {
                prizeText.Visibility = Visibility.Collapsed;
                RenderWallMode();
                return;
            }

            prizeText.Visibility = Visibility.Visible;
            // The wall cells are cleared when returning to text, so a wall from an earlier render
            // cannot stay behind the text.
            wallHost.Children.Clear();
            wallHost.Visibility = Visibility.Collapsed;

            if (displayedWinners.Count == 0)
            {
                prizeText.Text = StringTable.StringAt59();
                return;
            }

            List<string> lines = new List<string>();
            // Only single-prize mode gets a header line, and only when the prize name is not
            // empty.
            if (currentIndex >= 0 && !string.IsNullOrEmpty(displayingPrizeName))
            {
                lines.Add(StringTable.StringAt60() + displayingPrizeName + StringTable.StringAt61());
            }
            // Packs displayPageSize winners into each line. For example, 5 winners with a page
            // size of 2 give lines of 2, 2 and 1, and the last line gets a trailing separator,
            // because the separator is skipped only after the cell at index pageSize-1.
            int cardIdx = 0;
            while (cardIdx < displayedWinners.Count)
            {
                string row = StringTable.StringAt4();
                for (int c = 0; c < displayPageSize && cardIdx + c < displayedWinners.Count; c++)
                {
                    var w = displayedWinners[cardIdx + c];
                    string line;
                    // Single-prize lines show the sequence number and name; the all-results lines
                    // show the prize name and name.
                    if (currentIndex >= 0)
                    {
                        line = StringTable.StringAt62() + w.SequenceNumber + StringTable.StringAt63() + w.CandidateName;
                    }
                    else
                    {
                        line = w.PrizeName + StringTable.StringAt64() + w.CandidateName;
                    }
                    row += line;
                    if (c < displayPageSize - 1) row += StringTable.StringAt65();
                }
                lines.Add(row);
                cardIdx += displayPageSize;
            }
            prizeText.Text = string.Join(StringTable.StringAt66(), lines);
            // Resetting the scroll makes the next tick place the text top at mid-window again.
            currentTextY = 0;

            // A stored offset keeps the current top margin and sets only the left edge.
            if (textOffsetX >= 0)
            {
                prizeText.Margin = new Thickness(textOffsetX, prizeText.Margin.Top, 0, 0);
                return;
            }
            // Centring uses the text size from the last layout pass, before the new text is
            // measured; the next scroll tick recomputes X from the updated width.
            prizeText.Margin = new Thickness((ActualWidth - prizeText.ActualWidth) / 2, (ActualHeight - prizeText.ActualHeight) / 2, 0, 0);
        }

        // ==================== 滚动效果 ====================

        private void TimerTick()
        {
            // Wall mode ignores autoScroll here because WallTick checks it itself, along with
            // hover.
            if (isWallMode)
            {
                WallTick();
            }
            else if (autoScroll)
            {
                // The top margin is half the height minus currentTextY, so the text enters at
                // mid-window and moves up. For example, with a height of 1000, a text height of
                // 400 and a speed of 2, the margin runs from 500 to -400 over 450 ticks (13.5 s),
                // then jumps back.
                currentTextY += titleScrollSpeed;
                double bannerHeight = base.ActualHeight;
                double textH = prizeText.ActualHeight;
                double targetY = bannerHeight / 2 - currentTextY;
                // A fixed offset wins; otherwise X is re-centred on every tick, so width changes
                // take effect while scrolling.
                double textX = textOffsetX >= 0 ? textOffsetX : (base.ActualWidth - prizeText.ActualWidth) / 2;
                prizeText.Margin = new Thickness(textX, targetY, 0, 0);
                if (currentTextY >= bannerHeight / 2 + textH)
                    currentTextY = 0;
            }
        }

        /// <summary>
        /// 以图片墙方式显示中奖者。
        /// </summary>
        private void RenderWallMode()
        {
            // Rebuilds the whole wall from displayedWinners: it makes items, sizes cells, splits
            // rows, computes offsets, makes a fresh canvas, then builds only the visible rows.
            wallHost.Children.Clear();
            wallHost.Visibility = Visibility.Visible;
            if (displayedWinners.Count == 0)
                return;

            wallItems.Clear();

            // In all-results mode a header goes in wherever PrizeId differs from the previous
            // winner. The grouped order from GetOrderedWinners gives one header per run, and a
            // first winner whose PrizeId is -1 gets none.
            if (currentIndex < 0)
            {
                int prevPrize = -1;
                foreach (var w in displayedWinners)
                {
                    if (w.PrizeId != prevPrize)
                    {
                        wallItems.Add(new WallItem { IsHeader = true, HeaderText = StringTable.StringAt60() + w.PrizeName + StringTable.StringAt61() });
                        prevPrize = w.PrizeId;
                    }
                    wallItems.Add(new WallItem { CandidateName = w.CandidateName, ImagePath = w.CandidateImage });
                }
            }
            else
            {
                // Single-prize mode uses one header from displayingPrizeName, and only when that
                // name is set.
                if (!string.IsNullOrEmpty(displayingPrizeName))
                    wallItems.Add(new WallItem { IsHeader = true, HeaderText = StringTable.StringAt60() + displayingPrizeName + StringTable.StringAt61() });

                foreach (var w in displayedWinners)
                    wallItems.Add(new WallItem { CandidateName = w.CandidateName, ImagePath = w.CandidateImage });
            }

            // Before layout, ActualWidth and ActualHeight are 0, so the explicit size is used, or
            // else 1920x1080.
            double viewW = base.ActualWidth > 0 ? base.ActualWidth : (Width > 0 ? Width : 1920);
            double viewH = base.ActualHeight > 0 ? base.ActualHeight : (Height > 0 ? Height : 1080);
            wallPerRow = Math.Max(1, displayPageSize);
            const double topPadVal = 60, bottomPadVal = 60, hPadding = 70;
            wallCellGap = 30;
            wallViewportHeight = Math.Max(200, viewH - topPadVal - bottomPadVal);
            // Column width for each cell; for example, a width of 1920 with 3 per row gives (1920
            // - 140 - 60) / 3 = 573.3.
            double colWidth = (viewW - hPadding * 2 - wallCellGap * (wallPerRow - 1)) / wallPerRow;
            double baseFontSize = prizeText.FontSize > 0 ? prizeText.FontSize : 24;
            labelHeight = baseFontSize * 1.6;

            // 预估格子尺寸，使一屏能显示若干整行
            const double cellGap = 12;
            double cellMax = 200;
            double rowHeightMax = cellMax + labelHeight + wallCellGap + 12; // 以最大格子预估一行高度
            // One cell per row forces 3 rows per screen; otherwise the count fits the largest
            // possible row and is clamped to 2..5. For example, a viewport of 960 with label 38.4
            // gives a row max of 280.4 and floor(990 / 280.4) = 3.
            double rowsPerScreen = wallPerRow == 1 ? 3 : Math.Max(2, Math.Min(5, (int)Math.Floor((wallViewportHeight + wallCellGap) / rowHeightMax)));
            double perRowHeight = (wallViewportHeight - wallCellGap * (rowsPerScreen - 1)) / rowsPerScreen;
            // Continuing the example, perRowHeight = (960 - 60) / 3 = 300, so the cell is
            // min(561.3, 249.6) = 249.6, clamped to 200.
            wallCellSize = Math.Clamp(Math.Min(colWidth - cellGap, perRowHeight - labelHeight - cellGap), 56, cellMax);

            // 名字文字大小跟随格子宽度，但不超过全局文字
            wallLabelFontSize = Math.Max(13, Math.Min(baseFontSize, wallCellSize * 0.3));
            wallRowGap = baseFontSize * 1.8 + 24;

            // 按每行 N 个对象分行，标题单独成行
            wallRows.Clear();
            // A header closes any partial row and takes its own row, and candidates fill rows up
            // to wallPerRow; for example, a header and 4 names at 3 per row give a header row, a
            // row of 3 and a row of 1.
            var pendingRow = new WallRow();
            foreach (var it in wallItems)
            {
                if (it.IsHeader)
                {
                    if (pendingRow.Items.Count > 0) { wallRows.Add(pendingRow); pendingRow = new WallRow(); }
                    wallRows.Add(new WallRow { IsHeader = true, HeaderText = it.HeaderText });
                    continue;
                }
                if (pendingRow.Items.Count >= wallPerRow)
                {
                    wallRows.Add(pendingRow); pendingRow = new WallRow();
                }
                pendingRow.Items.Add(it);
            }
            if (pendingRow.Items.Count > 0) wallRows.Add(pendingRow);

            // 计算行高和偏移
            wallOffsets = new double[wallRows.Count];
            wallHeights = new double[wallRows.Count];
            double y = 0;
            for (int i = 0; i < wallRows.Count; i++)
            {
                wallHeights[i] = wallRows[i].IsHeader ? wallRowGap : (wallCellSize + labelHeight + wallCellGap);
                wallOffsets[i] = y;
                y += wallHeights[i];
            }
            wallContentHeight = y;
            // The 20-unit margin stops content that barely overflows from scrolling.
            wallCanScroll = wallContentHeight > wallViewportHeight + 20;

            // 创建内容画布
            if (wallCanvas != null) wallHost.Children.Remove(wallCanvas);
            // The canvas is at least viewport height, and sits 60 below the host top to match the
            // top padding.
            wallCanvas = new Canvas { Width = viewW, Height = Math.Max(wallViewportHeight, wallContentHeight) };
            wallHost.Children.Add(wallCanvas);
            Canvas.SetLeft(wallCanvas, 0);
            Canvas.SetTop(wallCanvas, topPadVal);
            wallCanvas.RenderTransform = new TranslateTransform(0, 0);
            // Scroll position and row hosts start fresh, since the old hosts belonged to the
            // removed canvas.
            wallOffset = 0;
            wallVisibleStart = -1;
            wallCellHosts.Clear();
            // The host list was just cleared, so this returns false and a re-render starts
            // unpaused.
            wallHoverActive = HitTestWallCell();

            RefreshWallCells();
        }

        /// <summary>
        /// 刷新可见范围（动态创建/移除宿主）。
        /// </summary>
        private void RefreshWallCells()
        {
            // Keeps built rows to a window around the first visible row and discards the others,
            // so long lists do not create every cell at once.
            if (wallCanvas == null || wallRows.Count == 0) return;

            int firstRow = FindRow(wallOffset);
            // Rows needed to cover the viewport at candidate row height, plus one; for example,
            // 960 / 268.4 rounds up to 4, so the result is 5.
            int visibleRows = (int)Math.Ceiling(wallViewportHeight / Math.Max(40, wallCellSize + labelHeight + wallCellGap)) + 1;
            // Two rows of margin on each side; from first row 0 this builds rows 0 through 6.
            int vs = Math.Max(0, firstRow - 2);
            int ve = Math.Min(wallRows.Count, firstRow + visibleRows + 2);

            // 回收可见范围外的宿主
            for (int i = wallCellHosts.Count - 1; i >= 0; i--)
            {
                if (wallCellHosts[i].RowIndex < vs || wallCellHosts[i].RowIndex >= ve)
                {
                    wallCanvas.Children.Remove(wallCellHosts[i].Container);
                    wallCellHosts.RemoveAt(i);
                }
            }

            // 创建新宿主
            for (int i = vs; i < ve; i++)
            {
                bool exists = false;
                foreach (var h in wallCellHosts)
                    if (h.RowIndex == i) { exists = true; break; }
                if (!exists) BuildWallRowCells(i);
            }
        }

        /// <summary>
        /// 构建一行格子。
        /// </summary>
        private void BuildWallRowCells(int rowIndex)
        {
            // The guard lets callers pass any index; an out-of-range row or a missing canvas
            // builds nothing.
            if (wallCanvas == null || rowIndex < 0 || rowIndex >= wallRows.Count) return;
            var row = wallRows[rowIndex];
            double cw = wallCanvas.Width;

            var host = new WallCellHost { RowIndex = rowIndex };

            if (row.IsHeader)
            {
                // 标题：水平居中
                var title = new TextBlock
                {
                    Text = row.HeaderText,
                    FontFamily = prizeText.FontFamily,
                    FontSize = prizeText.FontSize * 1.6,
                    FontWeight = FontWeights.Bold,
                    Foreground = gradientEnabled ? GetGradientBrush() : prizeText.Foreground,
                    IsHitTestVisible = false
                };
                if (shadowEnabled) title.Effect = GetShadowEffect();
                // Measuring with unlimited space gives DesiredSize, which is needed to centre the
                // title before layout runs.
                title.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                host.Container = new Canvas { Width = Math.Max(1, cw), Height = wallHeights[rowIndex] };
                host.Container.Children.Add(title);
                Canvas.SetLeft(title, Math.Max(0, (cw - title.DesiredSize.Width) / 2));
                Canvas.SetTop(title, 0);
            }
            else
            {
                // Every cell is built with IsHitTestVisible false, so hover is found by
                // HitTestWallCell's own bounds check and not by WPF hit testing.
                bool isRound = RenderHelpers.UseRoundPhotos();
                var rowCanvas = new Canvas { Width = cw, Height = wallHeights[rowIndex] };
                for (int c = 0; c < row.Items.Count; c++)
                {
                    var it = row.Items[c];

                    var cellStack = new Grid
                    {
                        Width = wallCellSize,
                        Height = wallCellSize + labelHeight + 4,
                        IsHitTestVisible = false
                    };

                    // 头像方框
                    var avatar = new Border
                    {
                        Width = wallCellSize, Height = wallCellSize,
                        CornerRadius = new CornerRadius(isRound ? wallCellSize / 2 : wallCellSize * 0.14),
                        BorderBrush = new SolidColorBrush(WpfColor.FromRgb(255, 215, 0)),
                        BorderThickness = new Thickness(3),
                        Background = ResolvePicture(it.ImagePath, wallCellSize),
                        VerticalAlignment = VerticalAlignment.Top,
                        IsHitTestVisible = false
                    };
                    // A missing or unreadable image leaves the background null, so a translucent
                    // dark fill stands in for the photo.
                    if (avatar.Background == null)
                        avatar.Background = new SolidColorBrush(WpfColor.FromArgb(90, 8, 16, 38));

                    // 名字
                    var label = new TextBlock
                    {
                        Text = it.CandidateName,
                        FontFamily = prizeText.FontFamily,
                        FontSize = wallLabelFontSize,
                        FontWeight = prizeText.FontWeight,
                        TextAlignment = TextAlignment.Center,
                        TextWrapping = TextWrapping.Wrap,
                        Width = wallCellSize,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        IsHitTestVisible = false
                    };
                    // Each element gets its own new gradient brush or effect, because
                    // GetGradientBrush and GetShadowEffect build a fresh instance on each call.
                    label.Foreground = gradientEnabled ? GetGradientBrush() : prizeText.Foreground;
                    if (shadowEnabled) label.Effect = GetShadowEffect();

                    cellStack.Children.Add(avatar);
                    cellStack.Children.Add(label);
                    rowCanvas.Children.Add(cellStack);
                    host.Elements.Add(cellStack);

                    // Each row is centred on its own count; for example, 3 cells of 200 with a gap
                    // of 30 span 660, and in a width of 1920 they start at 630, 860 and 1090.
                    double totalW = row.Items.Count * wallCellSize + (row.Items.Count - 1) * wallCellGap;
                    double startX = Math.Max(0, (cw - totalW) / 2);
                    Canvas.SetLeft(cellStack, startX + c * (wallCellSize + wallCellGap));
                    Canvas.SetTop(cellStack, 0);
                }
                host.Container = rowCanvas;
            }

            Canvas.SetLeft(host.Container, 0);
            // Each row sits at its precomputed offset inside the canvas, and scrolling moves the
            // whole canvas, not the rows.
            Canvas.SetTop(host.Container, wallOffsets[rowIndex]);
            wallCanvas.Children.Add(host.Container);
            wallCellHosts.Add(host);
        }

        /// <summary>
        /// 根据偏移量找到对应行。
        /// </summary>
        private int FindRow(double offset)
        {
            // Linear scan for the first row whose bottom is below the offset; past the end it
            // returns the last row, and with no rows it returns 0.
            for (int r = 0; r < wallRows.Count; r++)
            {
                if (offset < wallOffsets[r] + wallHeights[r])
                    return r;
            }
            return Math.Max(0, wallRows.Count - 1);
        }

        /// <summary>
        /// 图片墙滚动。
        /// </summary>
        private void WallTick()
        {
            // Nothing moves when the content fits, when scrolling is paused, or while the pointer
            // is over a cell.
            if (wallCanvas == null || !wallCanScroll) return;
            if (!autoScroll || wallHoverActive) return;

            wallOffset += titleScrollSpeed;
            // Wraps once the last row reaches the bottom; for example, content of 2000 in a
            // viewport of 960 wraps at 1040, about 15.6 s at a speed of 2.
            if (wallOffset >= wallContentHeight - wallViewportHeight)
                wallOffset = 0;

            wallCanvas.RenderTransform = new TranslateTransform(0, -wallOffset);
            int first = FindRow(wallOffset);
            // Rows are rebuilt only when the first visible row changes, not on every tick.
            if (first != wallVisibleStart)
            {
                wallVisibleStart = first;
                RefreshWallCells();
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Hover only matters while the wall can scroll, so it is not tracked otherwise.
            if (!isWallMode || !wallCanScroll) return;
            wallHoverActive = HitTestWallCell();
        }

        /// <summary>
        /// 光标是否在格子上。
        /// </summary>
        private bool HitTestWallCell()
        {
            // TranslatePoint includes the canvas translation, so the bounds follow the scrolled
            // position; before layout, the computed cell size stands in for zero ActualWidth or
            // ActualHeight.
            if (wallCellHosts.Count == 0) return false;
            Point p = Mouse.GetPosition(this);
            for (int hi = 0; hi < wallCellHosts.Count; hi++)
            {
                WallCellHost host = wallCellHosts[hi];
                foreach (FrameworkElement c in host.Elements)
                {
                    if (c == null) continue;
                    Point loc = c.TranslatePoint(new Point(0, 0), this);
                    double w = c.ActualWidth > 0 ? c.ActualWidth : wallCellSize;
                    double h = c.ActualHeight > 0 ? c.ActualHeight : (wallCellSize + labelHeight + 4);
                    if (p.X >= loc.X && p.X <= loc.X + w && p.Y >= loc.Y && p.Y <= loc.Y + h)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 加载头像图片，失败时返回 null。
        /// </summary>
        private Brush ResolvePicture(string spec, double targetSize)
        {
            // Returns null for an empty spec, a missing file or any load error, and
            // BuildWallRowCells then uses the fallback fill.
            if (string.IsNullOrEmpty(spec)) return null;
            try
            {
                string path = PathResolver.ResolvePath(spec);
                if (!File.Exists(path)) return null;
                if (!wallImageCache.TryGetValue(path, out BitmapImage bmp))
                {
                    bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(path);
                    // OnLoad reads the file fully at EndInit, and Freeze makes the bitmap
                    // read-only so one instance can back many brushes.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    // The decode width is the target size clamped to 64..512, to limit memory for
                    // large photos.
                    bmp.DecodePixelWidth = (int)Math.Min(512, Math.Max(64, targetSize));
                    bmp.EndInit();
                    bmp.Freeze();
                    wallImageCache[path] = bmp;
                }
                // UniformToFill fills the square and crops the longer side.
                return new ImageBrush(bmp) { Stretch = Stretch.UniformToFill };
            }
            catch { return null; }
        }

        private DropShadowEffect GetShadowEffect()
        {
            return new DropShadowEffect
            {
                Color = shadowColor, Opacity = shadowOpacity,
                ShadowDepth = shadowDepth, BlurRadius = shadowBlur, Direction = 270
            };
        }

        private System.Windows.Media.Brush GetGradientBrush()
        {
            return new LinearGradientBrush(gradientStart, gradientEnd, gradientAngle);
        }

        /// <summary>
        /// Distinct keeps first-appearance order, so prize levels follow the query order, reversed
        /// when the sort flag is set.
        /// </summary>
        private List<int> GetPrizeLevelIds()
        {
            List<int> ids = allWinners.Select(w => w.PrizeId).Distinct().ToList();
            if (displaySortReverse) ids.Reverse();
            return ids;
        }

        /// <summary>
        /// Groups consecutive runs of the same PrizeId and reverses whole groups, keeping the order
        /// inside each group. For example, A,A,B,A gives groups [A,A],[B],[A], which reverse to
        /// A,B,A,A.
        /// </summary>
        private List<DrawWinner> GetOrderedWinners()
        {
            List<List<DrawWinner>> groups = new List<List<DrawWinner>>();
            foreach (DrawWinner item in allWinners)
            {
                if (groups.Count == 0 || groups[groups.Count - 1][0].PrizeId != item.PrizeId)
                    groups.Add(new List<DrawWinner>());
                groups[groups.Count - 1].Add(item);
            }
            if (displaySortReverse) groups.Reverse();
            return groups.SelectMany(g => g).ToList();
        }

        private void DisplayAllResults()
        {
            // currentIndex of -1 marks the all-results mode that UpdateDisplayContent,
            // RenderWallMode, SaveState and navigation all test.
            currentIndex = -1;
            displayingPrizeName = StringTable.StringAt4();
            displayedWinners = GetOrderedWinners();
            UpdateDisplayContent();
        }

        private void DisplayLatestPrize()
        {
            if (allWinners.Count == 0) return;
            // Latest is found by ordinal string comparison of WonAt; on a tie, the stable sort
            // keeps the earliest row in query order.
            int latestPrizeId = allWinners.OrderByDescending(a => a.WonAt, StringComparer.Ordinal).First().PrizeId;
            List<int> prizeLevels = GetPrizeLevelIds();
            // The prize comes from allWinners, so IndexOf finds it in the level list, and later
            // navigation starts from there.
            currentIndex = prizeLevels.IndexOf(latestPrizeId);
            displayedWinners = allWinners.Where(w => w.PrizeId == latestPrizeId).ToList();
            displayingPrizeName = displayedWinners.FirstOrDefault()?.PrizeName ?? StringTable.StringAt4();
            UpdateDisplayContent();
        }

        private void MovePrevious()
        {
            // Navigation only works in single-prize mode; in all-results mode it does nothing.
            if (currentIndex < 0) return;
            List<int> prizeLevels = GetPrizeLevelIds();
            if (prizeLevels.Count == 0) return;
            currentIndex--;
            // Wraps around; with 3 levels, going back from index 0 lands on 2.
            if (currentIndex < 0) currentIndex = prizeLevels.Count - 1;
            displayedWinners = allWinners.Where(w => w.PrizeId == prizeLevels[currentIndex]).ToList();
            displayingPrizeName = displayedWinners.FirstOrDefault()?.PrizeName ?? StringTable.StringAt4();
            UpdateDisplayContent();
        }

        private void MoveNext()
        {
            if (currentIndex < 0) return;
            List<int> prizeLevels = GetPrizeLevelIds();
            if (prizeLevels.Count == 0) return;
            currentIndex++;
            // Wraps forward; with 3 levels, going on from index 2 lands on 0.
            if (currentIndex >= prizeLevels.Count) currentIndex = 0;
            displayedWinners = allWinners.Where(w => w.PrizeId == prizeLevels[currentIndex]).ToList();
            displayingPrizeName = displayedWinners.FirstOrDefault()?.PrizeName ?? StringTable.StringAt4();
            UpdateDisplayContent();
        }

        // ==================== 文字拖动 ====================

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag records the start point and margin and pauses scrolling; the pointer is
            // captured so moves and the release still reach the text after it leaves.
            isMouseDown = true;
            mouseDownPoint = e.GetPosition(this);
            textMarginAtMouseDown = prizeText.Margin.Left;
            prizeText.CaptureMouse();
            autoScroll = false;
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                Point currentPoint = e.GetPosition(this);
                // The drag moves the text only horizontally, by the pointer's X change from the
                // press.
                double newX = textMarginAtMouseDown + (currentPoint.X - mouseDownPoint.X);
                // Any non-negative offset turns off centring; dragging to a negative X, for
                // example -30, stores -30, which LoadConfig and UpdateDisplayContent treat as
                // centred.
                textOffsetX = (int)newX;
                prizeText.Margin = new Thickness(newX, prizeText.Margin.Top, 0, 0);
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isMouseDown)
            {
                isMouseDown = false;
                prizeText.ReleaseMouseCapture();
                // The offset is saved right away on release, not only through SaveState.
                SettingsDatabase.Instance.SetSetting(StringTable.StringAt27(), textOffsetX.ToString());
                autoScroll = scrollBeforeHover;
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering saves the current state, so the leave handler or the release can give it
            // back.
            scrollBeforeHover = autoScroll;
            autoScroll = false;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the text does not resume scrolling during a drag. The button release resumes
            // it. Both give back the state from before the hover, so a pause the user chose stays.
            if (!isMouseDown)
                autoScroll = scrollBeforeHover;
        }

        // ==================== 烟花 ====================

        /// <summary>
        /// 初始化烟花定时器。
        /// </summary>
        private void InitCrackersTimer()
        {
            // Created but not started; ToggleCrackers decides whether it runs.
            crackersTimer = new DispatcherTimer();
            crackersTimer.Interval = TimeSpan.FromMilliseconds(30);
            crackersTimer.Tick += TimerCrackersTick;
        }

        private void ToggleCrackers()
        {
            if (crackersTimer == null) return;

            // The rockets effect clears particles and starts the timer; rockets are then spawned
            // tick by tick in TimerCrackersTick and not here.
            if (crackersType == StringTable.StringAt67())
            {
                ClearParticles();
                crackersTimer.Start();
            }
            else if (crackersType == StringTable.StringAt23())
            {
                // Firework, snow, rain and matrix each spawn one fixed set of particles, which the
                // timer then moves.
                crackersTimer.Start();
                ShowFirework();
            }
            else if (crackersType == StringTable.StringAt68())
            {
                crackersTimer.Start();
                ShowSnow();
            }
            else if (crackersType == StringTable.StringAt69())
            {
                crackersTimer.Start();
                ShowRain();
            }
            else if (crackersType == StringTable.StringAt70())
            {
                crackersTimer.Start();
                ShowMatrix();
            }
            else
            {
                // Any other value, including the one EffectOff_Click sets unless it matches a
                // value above, stops the timer and clears the canvas.
                crackersTimer.Stop();
                ClearParticles();
            }
        }

        /// <summary>
        /// 清除所有粒子。
        /// </summary>
        private void ClearParticles()
        {
            particles.Clear();
            // particleCanvas is tested before use, so clearing works even when the XAML element is
            // absent.
            if (particleCanvas != null)
                particleCanvas.Children.Clear();
        }

        private void ShowFirework()
        {
            // 80 sparks at random positions drifting down at 1 to 3 units per tick; before layout,
            // Random.Next(0) returns 0, so they all start at the origin.
            ClearParticles();
            for (int i = 0; i < 80; i++)
            {
                particles.Add(new WpfParticle
                {
                    X = random.Next((int)base.ActualWidth),
                    Y = random.Next((int)base.ActualHeight),
                    VelocityX = random.NextDouble() * 2 - 1,
                    VelocityY = random.NextDouble() * 2 + 1,
                    Color = Color.FromRgb((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256)),
                    Size = random.Next(3, 8),
                    Type = ParticleType.Spark
                });
            }
        }

        private void ShowSnow()
        {
            // 60 white particles falling slowly with little sideways drift, wrapping at the window
            // edges in UpdateParticles.
            ClearParticles();
            for (int i = 0; i < 60; i++)
            {
                particles.Add(new WpfParticle
                {
                    X = random.Next((int)base.ActualWidth),
                    Y = random.Next((int)base.ActualHeight),
                    VelocityX = random.NextDouble() * 0.5 - 0.25,
                    VelocityY = random.NextDouble() * 2 + 0.5,
                    Color = Colors.White,
                    Size = random.Next(2, 6),
                    Type = ParticleType.Smoke
                });
            }
        }

        private void ShowRain()
        {
            // 30 particles start just below the bottom edge, with a negative vertical velocity of
            // 1 to 3 units per tick.
            ClearParticles();
            for (int i = 0; i < 30; i++)
            {
                particles.Add(new WpfParticle
                {
                    X = random.Next((int)base.ActualWidth),
                    Y = base.ActualHeight + random.Next(50),
                    VelocityX = random.NextDouble() * 1 - 0.5,
                    VelocityY = -(random.NextDouble() * 2 + 1),
                    Color = Color.FromRgb(200, 230, 255),
                    Size = random.Next(5, 15),
                    Type = ParticleType.Glow
                });
            }
        }

        private void ShowMatrix()
        {
            ClearParticles();
            // 50 green glyphs, each one random character from the Katakana block (upper bound
            // exclusive), falling at 3 to 8 units per tick.
            for (int i = 0; i < 50; i++)
            {
                particles.Add(new WpfParticle
                {
                    X = random.Next((int)base.ActualWidth),
                    Y = random.Next((int)base.ActualHeight),
                    VelocityX = 0,
                    VelocityY = random.NextDouble() * 5 + 3,
                    Color = Color.FromRgb(0, 255, 0),
                    Size = 12,
                    Type = ParticleType.Trail,
                    Text = ((char)random.Next(0x30A0, 0x30FF)).ToString()
                });
            }
        }

        // 烟花弹颜色
        private static readonly Color[] RocketColors = new[]
        {
            Color.FromRgb(255, 200, 60),
            Color.FromRgb(255, 215, 0),
            Color.FromRgb(255, 140, 30),
            Color.FromRgb(255, 90, 60),
            Color.FromRgb(255, 235, 180)
        };

        // 烟花弹：从底部飞向上半屏随机爆炸点
        private void ShowRockets()
        {
            // A window smaller than 50 in either dimension would give empty or inverted random
            // ranges, so no rocket is launched.
            if (base.ActualWidth < 50 || base.ActualHeight < 50) return;

            double startX = random.Next((int)(base.ActualWidth * 0.15), (int)(base.ActualWidth * 0.85));
            double startY = base.ActualHeight + 20;

            double targetX = random.Next((int)(base.ActualWidth * 0.2), (int)(base.ActualWidth * 0.8));
            double targetY = random.Next((int)(base.ActualHeight * 0.1), (int)(base.ActualHeight * 0.45));

            // The velocity is chosen to reach the target in framesToLive ticks (45..62); for
            // example, start (500,1100), target (700,300) and 50 frames give a velocity of (4,
            // -16).
            int framesToLive = 45 + random.Next(18);
            double vx = (targetX - startX) / framesToLive;
            double vy = (targetY - startY) / framesToLive;

            var rocket = new WpfParticle
            {
                X = startX, Y = startY,
                VelocityX = vx, VelocityY = vy,
                TargetX = targetX, TargetY = targetY,
                Color = RocketColors[random.Next(RocketColors.Length)],
                Size = 3.5,
                Life = framesToLive,
                MaxLife = framesToLive,
                Type = ParticleType.Dust,
                IsRocket = true
            };
            // The previous position starts equal to the current one, so the first tail has zero
            // length.
            rocket.PrevX = rocket.X;
            rocket.PrevY = rocket.Y;
            particles.Add(rocket);
        }

        /// <summary>
        /// 在指定位置炸开一朵烟花。
        /// </summary>
        private void Explode(double cx, double cy, Color color)
        {
            // 55 particles spaced evenly around a circle with ±0.075 rad jitter, speed 3.2..4.8,
            // and 85 ticks of life.
            int count = 55;
            for (int i = 0; i < count; i++)
            {
                double angle = i * (Math.PI * 2 / count) + (random.NextDouble() - 0.5) * 0.15;
                double speed = random.NextDouble() * 1.6 + 3.2;

                particles.Add(new WpfParticle
                {
                    X = cx, Y = cy,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Color = color,
                    Size = random.Next(2, 5),
                    Life = 85,
                    MaxLife = 85,
                    Type = ParticleType.Dust,
                    IsRocket = false
                });
            }
        }

        /// <summary>
        /// 粒子定时刷新。
        /// </summary>
        private void TimerCrackersTick(object sender, EventArgs e)
        {
            // In rockets mode there is an 18% chance per tick, about 6 launches a second, and no
            // launch once 350 particles exist.
            if (crackersType == StringTable.StringAt67() && random.Next(100) < 18 && particles.Count < 350)
                ShowRockets();
            UpdateParticles();
            DrawParticles();
        }

        private void UpdateParticles()
        {
            // Iterating backwards keeps RemoveAt from skipping entries; particles that Explode
            // adds go at the end, past i, so they first move on the next tick.
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.PrevX = p.X;
                p.PrevY = p.Y;

                if (p.Type == ParticleType.Dust)
                {
                    if (p.IsRocket)
                    {
                        // A rocket bursts when its life runs out or when it comes within 6 units
                        // of the target on both axes.
                        if (p.Life <= 0 || (Math.Abs(p.TargetX - p.X) < 6 && Math.Abs(p.TargetY - p.Y) < 6))
                        {
                            Explode(p.X, p.Y, p.Color);
                            particles.RemoveAt(i);
                            continue;
                        }
                        p.Life--;
                        p.X += p.VelocityX;
                        p.Y += p.VelocityY;
                    }
                    else
                    {
                        p.Life--;
                        // Gravity of 0.12 per tick bends the burst particles downward.
                        p.VelocityY += 0.12;
                        if (p.Life <= 0)
                        {
                            particles.RemoveAt(i);
                            continue;
                        }
                        p.X += p.VelocityX;
                        p.Y += p.VelocityY;
                    }
                    continue;
                }

                p.X += p.VelocityX;
                p.Y += p.VelocityY;

                // Non-dust particles wrap to the far side once they are 50 units past an edge.
                if (p.Y > base.ActualHeight + 50) p.Y = -10;
                if (p.Y < -50) p.Y = base.ActualHeight + 10;
                if (p.X > base.ActualWidth + 50) p.X = -10;
                if (p.X < -50) p.X = base.ActualWidth + 10;
            }
        }

        private void DrawParticles()
        {
            if (particleCanvas == null) return;
            // Every visual is rebuilt on every tick from the particle list; nothing persists
            // between frames.
            particleCanvas.Children.Clear();

            foreach (var p in particles)
            {
                if (p.Type == ParticleType.Trail)
                {
                    var tb = new TextBlock
                    {
                        Text = p.Text,
                        FontSize = p.Size,
                        Foreground = new SolidColorBrush(p.Color)
                    };
                    Canvas.SetLeft(tb, p.X);
                    Canvas.SetTop(tb, p.Y);
                    particleCanvas.Children.Add(tb);
                }
                else if (p.Type == ParticleType.Dust && p.IsRocket)
                {
                    var tail = new Line
                    {
                        X1 = p.PrevX, Y1 = p.PrevY,
                        X2 = p.X, Y2 = p.Y,
                        Stroke = new SolidColorBrush(p.Color),
                        StrokeThickness = 2,
                        Opacity = 0.7
                    };
                    particleCanvas.Children.Add(tail);

                    var head = new Ellipse
                    {
                        Width = p.Size + 2, Height = p.Size + 2,
                        Fill = new SolidColorBrush(p.Color)
                    };
                    Canvas.SetLeft(head, p.X - (p.Size + 2) / 2);
                    Canvas.SetTop(head, p.Y - (p.Size + 2) / 2);
                    particleCanvas.Children.Add(head);
                }
                else
                {
                    var ellipse = new Ellipse
                    {
                        Width = p.Size, Height = p.Size,
                        Fill = new SolidColorBrush(p.Color)
                    };

                    // Burst and rocket particles fade with remaining life but never below 12%
                    // opacity; other types stay opaque.
                    ellipse.Opacity = p.Type == ParticleType.Dust && p.MaxLife > 0
                        ? Math.Max(0.12, (double)p.Life / p.MaxLife)
                        : 1.0;

                    Canvas.SetLeft(ellipse, p.X - p.Size / 2);
                    Canvas.SetTop(ellipse, p.Y - p.Size / 2);
                    particleCanvas.Children.Add(ellipse);
                }
            }
        }

        // ==================== 菜单事件 ====================

        private void DisplayAll_Click(object sender, RoutedEventArgs e)
        {
            DisplayAllResults();
            // Saving records the chosen view mode, so the window reopens in it.
            SaveState();
        }

        private void CurrentPrize_Click(object sender, RoutedEventArgs e)
        {
            DisplayLatestPrize();
            SaveState();
        }

        private void UpdateSortMenuChecks()
        {
            if (ascendingMenuItem == null || descendingMenuItem == null) return;
            ascendingMenuItem.IsChecked = !displaySortReverse;
            descendingMenuItem.IsChecked = displaySortReverse;
        }

        private void SortAscending_Click(object sender, RoutedEventArgs e)
        {
            displaySortReverse = false;
            // The sort flag is saved here, and the view is redrawn in the view mode stored in
            // settings, not the in-memory one.
            SettingsDatabase.Instance.SetSetting(StringTable.StringAt57(), StringTable.StringAt1());
            UpdateSortMenuChecks();
            if (allWinners.Count > 0)
            {
                if (SettingsDatabase.Instance.GetSetting(StringTable.StringAt55(), StringTable.StringAt56()) == StringTable.StringAt58())
                    DisplayLatestPrize();
                else
                    DisplayAllResults();
            }
        }

        private void SortReverse_Click(object sender, RoutedEventArgs e)
        {
            displaySortReverse = true;
            SettingsDatabase.Instance.SetSetting(StringTable.StringAt57(), StringTable.StringAt2());
            UpdateSortMenuChecks();
            if (allWinners.Count > 0)
            {
                if (SettingsDatabase.Instance.GetSetting(StringTable.StringAt55(), StringTable.StringAt56()) == StringTable.StringAt58())
                    DisplayLatestPrize();
                else
                    DisplayAllResults();
            }
        }

        private void PrevPage_Click(object sender, RoutedEventArgs e)
        {
            MovePrevious();
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            MoveNext();
        }

        private void AutoScroll_Click(object sender, RoutedEventArgs e)
        {
            ToggleAutoScroll();
        }

        private void ToggleAutoScroll()
        {
            autoScroll = !autoScroll;
        }

        private void SpeedUp_Click(object sender, RoutedEventArgs e)
        {
            // Speed changes take effect on the next tick and are saved only by SaveState.
            titleScrollSpeed = Math.Min(20, titleScrollSpeed + 1);
        }

        private void SpeedDown_Click(object sender, RoutedEventArgs e)
        {
            titleScrollSpeed = Math.Max(1, titleScrollSpeed - 1);
        }

        /// <summary>
        /// 每行显示数量。
        /// </summary>
        private void PerPage1_Click(object sender, RoutedEventArgs e)
        {
            // The page size changes the text lines or the wall columns at once; it is saved only
            // by SaveState.
            displayPageSize = 1;
            UpdateDisplayContent();
        }

        private void PerPage2_Click(object sender, RoutedEventArgs e)
        {
            displayPageSize = 2;
            UpdateDisplayContent();
        }

        private void PerPage3_Click(object sender, RoutedEventArgs e)
        {
            displayPageSize = 3;
            UpdateDisplayContent();
        }

        private void PerPage4_Click(object sender, RoutedEventArgs e)
        {
            displayPageSize = 4;
            UpdateDisplayContent();
        }

        private void PerPage5_Click(object sender, RoutedEventArgs e)
        {
            displayPageSize = 5;
            UpdateDisplayContent();
        }

        // ==================== 样式 ====================

        /// <summary>
        /// 字体。
        /// </summary>
        private void Font_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (System.Windows.Forms.FontDialog dlg = new System.Windows.Forms.FontDialog())
                {
                    // The dialog starts from the saved family (or StringAt71), a size of at least
                    // 12, and the current weight.
                    string[] parts = SettingsDatabase.Instance.GetSetting(StringTable.StringAt50(), StringTable.StringAt51()).Split('|');
                    bool isBold = prizeText.FontWeight == FontWeights.Bold;
                    dlg.Font = new System.Drawing.Font(
                        parts.Length >= 1 && !string.IsNullOrEmpty(parts[0]) ? parts[0] : StringTable.StringAt71(),
                        (float)Math.Max(12, prizeText.FontSize), isBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
                    dlg.ShowColor = true;
                    string[] rgb = SettingsDatabase.Instance.GetSetting(StringTable.StringAt52(), StringTable.StringAt49()).Split('|');
                    // The dialog colour comes from the saved value when all three parts parse as
                    // bytes, otherwise gold (255,215,0).
                    if (rgb.Length == 3 && byte.TryParse(rgb[0], out byte fr) && byte.TryParse(rgb[1], out byte fg) && byte.TryParse(rgb[2], out byte fb))
                        dlg.Color = System.Drawing.Color.FromArgb(fr, fg, fb);
                    else
                        dlg.Color = System.Drawing.Color.FromArgb(255, 215, 0);
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Family, size and bold flag are saved together with the colour channels,
                        // for LoadConfig to read on the next open.
                        SettingsDatabase.Instance.SetSetting(StringTable.StringAt50(),
                            $"{dlg.Font.FontFamily.Name}{StringTable.StringAt72()}{dlg.Font.Size.ToString(StringTable.StringAt25())}{StringTable.StringAt72()}{(dlg.Font.Bold ? 1 : 0)}");
                        SettingsDatabase.Instance.SetSetting(StringTable.StringAt52(),
                            $"{dlg.Color.R}{StringTable.StringAt72()}{dlg.Color.G}{StringTable.StringAt72()}{dlg.Color.B}");
                        {
                            prizeText.FontFamily = new System.Windows.Media.FontFamily(dlg.Font.FontFamily.Name);
                            prizeText.FontSize = dlg.Font.Size;
                            prizeText.FontWeight = dlg.Font.Bold ? FontWeights.Bold : FontWeights.Normal;
                            prizeText.Foreground = new System.Windows.Media.SolidColorBrush(
                                WpfColor.FromRgb(dlg.Color.R, dlg.Color.G, dlg.Color.B));
                            // An enabled gradient stays on top of the new colour.
                            ApplyStyleStates();

                            // A redraw carries the new font into the wall titles and labels, which
                            // copy prizeText's font when they are built.
                            UpdateDisplayContent();
                        }
                    }
                }
            }
            catch { }
        }

        private void ShadowGradient_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts with the current values, so Cancel leaves everything as it was.
            var dialog = new ShadowGradientDialog
            {
                Owner = this,
                EnableShadow = shadowEnabled,
                ShadowColor = shadowColor,
                ShadowOpacity = shadowOpacity,
                ShadowDepth = shadowDepth,
                ShadowBlur = shadowBlur,
                EnableGradient = gradientEnabled,
                GradientStartColor = gradientStart,
                GradientEndColor = gradientEnd,
                GradientAngle = gradientAngle
            };

            if (dialog.ShowDialog() == true)
            {
                shadowEnabled = dialog.EnableShadow;
                shadowColor = dialog.ShadowColor;
                shadowOpacity = dialog.ShadowOpacity;
                shadowDepth = dialog.ShadowDepth;
                shadowBlur = dialog.ShadowBlur;
                gradientEnabled = dialog.EnableGradient;
                gradientStart = dialog.GradientStartColor;
                gradientEnd = dialog.GradientEndColor;
                gradientAngle = dialog.GradientAngle;

                ApplyStyleStates();
                UpdateDisplayContent();
                SaveState();
            }
        }

        private void ChangeBackground_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = StringTable.StringAt73(),
                Title = StringTable.StringAt74()
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // The chosen file is imported first, and only the returned relative path is
                    // saved; the shown image uses its resolved form.
                    string rel = PathResolver.ImportFile(dialog.FileName, Tier.Standard);
                    Background = new System.Windows.Media.ImageBrush(
                        new System.Windows.Media.Imaging.BitmapImage(new Uri(PathResolver.ResolvePath(rel))));
                    SettingsDatabase.Instance.SetSetting(StringTable.StringAt53(), rel);
                }
                catch { }
            }
        }

        /// <summary>
        /// 音乐。
        /// </summary>
        private void ChangeMusic_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = StringTable.StringAt75(),
                Title = StringTable.StringAt76()
            };

            if (dialog.ShowDialog() == true)
            {
                // The imported path is saved relative, and the player reopens on the resolved
                // path.
                string rel = PathResolver.ImportFile(dialog.FileName, Tier.Basic);
                musicPath = PathResolver.ResolvePath(rel);
                SettingsDatabase.Instance.SetSetting(StringTable.StringAt33(), rel);
                InitializeAudioPlayer();
            }
        }

        /// <summary>
        /// 特效。
        /// </summary>
        private void EffectOff_Click(object sender, RoutedEventArgs e)
        {
            SetCrackersType(StringTable.StringAt77());
        }

        private void EffectRockets_Click(object sender, RoutedEventArgs e)
        {
            SetCrackersType(StringTable.StringAt67());
        }

        private void EffectFirework_Click(object sender, RoutedEventArgs e)
        {
            SetCrackersType(StringTable.StringAt23());
        }

        private void EffectMatrix_Click(object sender, RoutedEventArgs e)
        {
            SetCrackersType(StringTable.StringAt70());
        }

        private void EffectSnow_Click(object sender, RoutedEventArgs e)
        {
            SetCrackersType(StringTable.StringAt68());
        }

        private void EffectRain_Click(object sender, RoutedEventArgs e)
        {
            SetCrackersType(StringTable.StringAt69());
        }

        /// <summary>
        /// The type is saved before it is applied, so the effect stays chosen across restarts.
        /// </summary>
        private void SetCrackersType(string type)
        {
            crackersType = type;
            SettingsDatabase.Instance.SetSetting(StringTable.StringAt32(), type);
            ToggleCrackers();
        }

        /// <summary>
        /// 初始化并循环播放背景音乐。
        /// </summary>
        private void InitializeAudioPlayer()
        {
            try
            {
                // The previous player and reader are released and cleared first, so the old track
                // stops before a new one opens and its late stop event finds nothing to rewind.
                if (wavePlayer != null)
                {
                    wavePlayer.Stop();
                    wavePlayer.Dispose();
                    wavePlayer = null;
                }
                if (audioFileReader != null)
                {
                    audioFileReader.Dispose();
                    audioFileReader = null;
                }
                // With no file the method returns after releasing the old player, so the music
                // stops.
                if (string.IsNullOrEmpty(musicPath) || !File.Exists(musicPath))
                    return;
                audioFileReader = new AudioFileReader(musicPath);
                wavePlayer = new WaveOutEvent();
                wavePlayer.Init(audioFileReader);
                // The stop handler is attached before Play, so each stop rewinds and replays the
                // track.
                wavePlayer.PlaybackStopped += AudioPlayer_PlaybackStopped;
                wavePlayer.Play();
            }
            catch { }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // G toggles scrolling, Up/W and Down/S move between prize levels, and Escape
                // closes the window.
                case Key.G:
                    ToggleAutoScroll();
                    return;
                case Key.Up:
                case Key.W:
                    MovePrevious();
                    return;
                case Key.Down:
                case Key.S:
                    MoveNext();
                    return;
                case Key.Escape:
                    Close();
                    return;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs again after layout, so the track restarts from the beginning.
            InitializeAudioPlayer();
            // Effects start here, after layout, so particle placement uses the real window size.
            ToggleCrackers();
            if (isWallMode)
            {
                // Rendering again with the real window size replaces the wall built in the
                // constructor with the fallback size.
                RenderWallMode();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the wall is rebuilt on resize; the text mode adjusts on the next scroll tick.
            if (isWallMode) RenderWallMode();
        }

        /// <summary>
        /// 保存状态和所有配置。
        /// </summary>
        private void SaveState()
        {
            SettingsDatabase mgr = SettingsDatabase.Instance;
            // The view mode is derived from currentIndex; font, colour, background, music and sort
            // are saved in their own handlers.
            mgr.SetSetting(StringTable.StringAt55(), currentIndex < 0 ? StringTable.StringAt56() : StringTable.StringAt58());
            mgr.SetSetting(StringTable.StringAt27(), textOffsetX.ToString());
            mgr.SetSetting(StringTable.StringAt29(), titleScrollSpeed.ToString());
            mgr.SetSetting(StringTable.StringAt31(), displayPageSize.ToString());
            mgr.SetSetting(StringTable.StringAt32(), crackersType);
            mgr.SetSetting(StringTable.StringAt34(), shadowEnabled.ToString().ToLower());
            mgr.SetSetting(StringTable.StringAt41(), $"{shadowColor.R}{StringTable.StringAt72()}{shadowColor.G}{StringTable.StringAt72()}{shadowColor.B}");
            mgr.SetSetting(StringTable.StringAt35(), shadowOpacity.ToString());
            mgr.SetSetting(StringTable.StringAt37(), shadowDepth.ToString());
            mgr.SetSetting(StringTable.StringAt39(), shadowBlur.ToString());
            mgr.SetSetting(StringTable.StringAt43(), gradientEnabled.ToString().ToLower());
            mgr.SetSetting(StringTable.StringAt46(), $"{gradientStart.R}{StringTable.StringAt72()}{gradientStart.G}{StringTable.StringAt72()}{gradientStart.B}");
            mgr.SetSetting(StringTable.StringAt48(), $"{gradientEnd.R}{StringTable.StringAt72()}{gradientEnd.G}{StringTable.StringAt72()}{gradientEnd.B}");
            mgr.SetSetting(StringTable.StringAt44(), gradientAngle.ToString());
        }

        // ==================== 关闭 ====================

        protected override void OnClosed(EventArgs e)
        {
            // Each step has its own try, so one failure does not skip releasing the rest or saving
            // state.
            try { scrollTimer?.Stop(); } catch { }
            try { crackersTimer?.Stop(); } catch { }
            try
            {
                if (wavePlayer != null)
                {
                    wavePlayer.Stop();
                    wavePlayer.Dispose();
                    wavePlayer = null;
                }
            }
            catch { }
            try
            {
                if (audioFileReader != null)
                {
                    audioFileReader.Dispose();
                    audioFileReader = null;
                }
            }
            catch { }
            // State is saved last, after timers and audio are stopped.
            SaveState();
            base.OnClosed(e);
        }

        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            TimerTick();
        }

        private void AudioPlayer_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (sender == wavePlayer && audioFileReader != null && wavePlayer != null)
            {
                // Rewinding and replaying on every stop makes the track loop. The null check stops
                // a restart once OnClosed has disposed and cleared both fields, and the sender
                // check ignores the stop of a player already replaced.
                audioFileReader.Position = 0;
                wavePlayer.Play();
            }
        }
    }
}
