/*
 * Serves as the main control window. On construction it fills the screen selector, restores the
 * saved choice and starts a clock that updates every second; after that, each button opens another
 * window, most of them given the selected screen index. Settings, counts and event logs go through
 * the shared SettingsDatabase.Instance. The _isInitializing flag ties the constructor to the
 * selection handler so that only user changes are persisted. Every button handler catches
 * exceptions and shows them in a message box, so a failure does not propagate out of the handler,
 * and closing the window stops the clock and logs an event.
 */
using App.Text;
using Carousel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using TelsaTo.WPF.Views;

namespace TelsaTo.WPF.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in StartClock and stopped in OnClosed; a DispatcherTimer ticks on the UI thread,
        /// so the tick handler can write to clockLabel directly.
        /// </summary>
        private DispatcherTimer _clockTimer;
        /// <summary>
        /// True while the constructor runs; CmbAwardType_SelectionChanged reads it to tell setup
        /// changes from user changes.
        /// </summary>
        private bool _isInitializing = true;

        public MainWindow()
        {
            Icon = AppIcon.Source;
            // Must run before InitScreenChoices, which uses screenComboBox and therefore needs the
            // controls built from the markup.
            InitializeComponent();
            InitScreenChoices();
            licenseButton.ToolTip = XorCodec.DecodeText(StringTable.Text437());
            Licensing.RefreshRegistered();
            StartClock();
            // Cleared only after InitScreenChoices has set the index. From here on, every user change
            // in the combo box is persisted.
            _isInitializing = false;
        }

        #region 时钟

        private void StartClock()
        {
            _clockTimer = new DispatcherTimer();
            // A DispatcherTimer does not tick when Start is called, so the label keeps its markup
            // value for about the first second.
            _clockTimer.Interval = TimeSpan.FromSeconds(1);
            _clockTimer.Tick += ClockTimer_Tick;
            _clockTimer.Start();
        }

        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            clockLabel.Text = DateTime.Now.ToString(StringTable.Text438());
        }

        #endregion

        #region 设置

        /// <summary>
        /// Item 0 is always added and item 1 only when more than one monitor is detected, so the
        /// valid indices are either 0 alone or 0 and 1.
        /// </summary>
        private void InitScreenChoices()
        {
            screenComboBox.Items.Clear();
            screenComboBox.Items.Add(StringTable.Text439());

            // 检测多屏
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                screenComboBox.Items.Add(StringTable.Text440());
            }

            // This default stays in place when no value is saved, when the saved value fails to
            // parse, or when it is out of range.
            screenComboBox.SelectedIndex = 0;

            // 从数据库加载上次选择的索引
            int savedIndex;
            // A saved index is accepted only if it parses and is below Items.Count; for example, a
            // saved 1 on a single-monitor machine gives 1 < 1, which is false, so the selection
            // stays at 0.
            if (int.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.Text441(), StringTable.StringAt25()), out savedIndex) && savedIndex < screenComboBox.Items.Count)
            {
                screenComboBox.SelectedIndex = savedIndex;
            }
        }

        /// <summary>
        /// The SelectedIndex &gt;= 0 guard keeps a cleared selection (index -1) from overwriting
        /// the stored value.
        /// </summary>
        private void CmbAwardType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skips the writes triggered by InitScreenChoices itself.
            if (_isInitializing) return;

            // 保存选择到数据库
            if (screenComboBox.SelectedIndex >= 0)
            {
                // Stored as text; InitScreenChoices reads it back with int.TryParse.
                SettingsDatabase.Instance.SetSetting(StringTable.Text441(), screenComboBox.SelectedIndex.ToString());
            }
        }

        #endregion

        #region 按钮事件 - 导入人员
        private void BtnImportCandidates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 打开独立的人员导入窗口
                var win = new CandidateWindow { Owner = this };
                // ShowDialog blocks this window until the import window closes, and Owner keeps
                // the import window above this one.
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                // The string-table prefix is followed by the exception message; every handler
                // below reports errors the same way.
                System.Windows.MessageBox.Show(StringTable.Text444() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BtnImportPrizes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 打开独立的奖项导入窗口
                var win = new PrizeWindow { Owner = this };
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text445() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

        #region 按钮事件 - 抽奖流程
        /// <summary>
        /// The drawing window opens only when the count query returns a non-zero value. An empty
        /// result makes Rows[0] throw, and a DBNull value makes Convert.ToInt32 throw; both cases
        /// end up in the catch below.
        /// </summary>
        private void BtnStartLottery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 检查是否有未中奖人员
                var countResult = SettingsDatabase.Instance.QueryDataTable(StringTable.Text446(), null);
                int unAwardedCount = Convert.ToInt32(countResult.Rows[0][StringTable.StringAt251()]);
                
                if (unAwardedCount == 0)
                {
                    System.Windows.MessageBox.Show(StringTable.Text447(), StringTable.StringAt18(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
                
                var win = new LotteryWindow(screenComboBox.SelectedIndex) { };
                // Show is modeless and no Owner is set, so this window stays usable while the
                // drawing window, which receives the selected screen index, is open.
                win.Show();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text448() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BtnResetLottery_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is changed unless the user answers Yes in the warning box.
            if (System.Windows.MessageBox.Show(StringTable.Text449(), StringTable.Text450(), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
            {
                try
                {
                    var db = SettingsDatabase.Instance;

                    // 1. 清空抽奖数据
                    db.ExecuteUpdate(StringTable.Text451(), null);
                    db.ExecuteUpdate(StringTable.Text452(), null);
                    db.ExecuteUpdate(StringTable.Text453(), null);
                    db.ExecuteUpdate(StringTable.Text454(), null);

                    // 2. 恢复默认设置
                    db.SetSetting(StringTable.StringAt364(), StringTable.StringAt1());

                    // 3. 记录日志
                    db.LogEvent(StringTable.Text455(), StringTable.Text456());

                    // 4. 打开新抽奖窗口
                    var lotteryWin = new LotteryWindow(screenComboBox.SelectedIndex);
                    lotteryWin.Show();
                }
                catch (Exception ex)
                {
                    // 写入日志
                    try
                    {
                        // The path is built from AppContext.BaseDirectory, and AppendAllText
                        // creates the file if it is missing. The empty catch keeps a failed write
                        // from hiding the message box below.
                        string logPath = Path.Combine(System.AppContext.BaseDirectory, StringTable.Text457());
                        File.AppendAllText(logPath, StringTable.StringAt9() + DateTime.Now.ToString(StringTable.StringAt10()) + StringTable.Text458() + ex + StringTable.StringAt12());
                    }
                    catch { }
                    
                    // 显示错误窗口
                    System.Windows.MessageBox.Show(StringTable.Text459() + ex.Message + StringTable.StringAt12() + ex.StackTrace, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        private void BtnVoidPrize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new VoidPrizeWindow { Owner = this };
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text460() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BtnGrantAward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Like the lottery window, this one is opened modeless, without an Owner, and
                // receives the screen index.
                var win = new AwardWindow(screenComboBox.SelectedIndex);
                win.Show();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text461() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BtnViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new ResultWindow { Owner = this };
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text462() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BtnViewLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var logWin = new LogViewerWindow { Owner = this };
                logWin.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text463() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

        #region 按钮事件 - 摇号抽取相关
        private void BtnStartNumberLottery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This window is modal but, unlike the dialogs above, has no Owner; the wheel
                // handler below works the same way.
                var win = new NumberLotteryWindow(screenComboBox.SelectedIndex);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text464() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BtnStartWheelLottery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new WheelLotteryWindow(screenComboBox.SelectedIndex);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text465() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

        #region 按钮事件 - 授权
        private void BtnShowLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new LicenseWindow { Owner = this };
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text466() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

        #region 按钮事件 - 帮助
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new HelpWindow { Owner = this };
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(StringTable.Text467() + ex.Message, StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

        protected override void OnClosed(EventArgs e)
        {
            // The null-conditional operator is needed because the timer is assigned only in
            // StartClock; stopping it ends the ticks that write to clockLabel.
            _clockTimer?.Stop();
            
            // 记录日志
            try
            {
                // Logging failures are swallowed so that base.OnClosed still runs.
                SettingsDatabase.Instance.LogEvent(StringTable.Text468(), StringTable.Text469());
            }
            catch { }
            
            base.OnClosed(e);
        }
    }
}
