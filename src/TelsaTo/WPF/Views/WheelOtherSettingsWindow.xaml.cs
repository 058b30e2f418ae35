/*
 * A settings window for the wheel lottery that reads its values from the SettingsDatabase
 * singleton, shows them in controls, and writes them back. Some changes are saved at once. The
 * toggles, and the picking or clearing of a background file, audio files or fonts, each write
 * their own key and then notify the Target window. The duration, text fields, choice, sliders and
 * mode are written only by the OK button. Audio previews share one player and reader pair held in
 * fields, which is released before each new preview and when the window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Carousel;
using Microsoft.Win32;
using NAudio.Wave;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// WheelOtherSettingsWindow.xaml 的交互逻辑
    /// 转盘抽奖 - 更多设置 独立窗口
    /// </summary>
    public partial class WheelOtherSettingsWindow : Window
    {
        /// <summary>
        /// The one preview player. PlaySelectedAudio creates it, and CleanupAudio or
        /// OnPlaybackStopped releases it; OnPlaybackStopped compares against this field to ignore
        /// stale players.
        /// </summary>
        private IWavePlayer _audioPlayer;
        /// <summary>
        /// Reader feeding _audioPlayer. It is created and released together with the player.
        /// </summary>
        private AudioFileReader _audioReader;
        /// <summary>
        /// Window that is told about changes so it can refresh; every call on it is
        /// null-conditional, so this window also works with no target set.
        /// </summary>
        private WheelLotteryWindow _target;

        /// <summary>
        /// Assigned by the caller after construction, so nothing in the constructor can reach the
        /// target.
        /// </summary>
        public WheelLotteryWindow Target
        {
            get => _target;
            set => _target = value;
        }

        public WheelOtherSettingsWindow()
        {
            // The constructor sets control values before it wires any handler. This way the loaded
            // values do not fire the Save methods, which would write them straight back and notify
            // Target.
            this.Icon = AppIcon.Source;
            InitializeComponent();

            // 初始化界面
            InitializeChoices();
            // This must run after InitializeComponent, which creates the named controls it fills.
            LoadSettings();

            // Each toggle saves on both Checked and Unchecked, so either direction writes its key
            // at once instead of waiting for OK.
            FirstToggle.Checked += (s, e) => SaveFirstToggle();
            FirstToggle.Unchecked += (s, e) => SaveFirstToggle();
            SecondToggle.Checked += (s, e) => SaveSecondToggle();
            SecondToggle.Unchecked += (s, e) => SaveSecondToggle();
            ThirdToggle.Checked += (s, e) => SaveThirdToggle();
            ThirdToggle.Unchecked += (s, e) => SaveThirdToggle();

            // The value is truncated, not rounded, before the suffix is added: 87.6 shows as "87".
            // LoadSettings sets these labels itself, because this handler is attached only after
            // it runs.
            FirstSlider.ValueChanged += (s, e) =>
                FirstSliderLabel.Text = ((int)FirstSlider.Value).ToString() + StringTable.StringAt248();
            SecondSlider.ValueChanged += (s, e) =>
                SecondSliderLabel.Text = ((int)SecondSlider.Value).ToString() + StringTable.StringAt248();

            // Only Checked is handled. In a radio group, checking one option unchecks the others,
            // so one event is enough to recompute the rows.
            RadioOption1.Checked += (s, e) => UpdateRowVisibility();
            RadioOption2.Checked += (s, e) => UpdateRowVisibility();
            RadioOption3.Checked += (s, e) => UpdateRowVisibility();

            ThirdSlider.ValueChanged += (s, e) =>
                ThirdSliderLabel.Text = ((int)ThirdSlider.Value).ToString() + StringTable.LookupString899();

            FourthToggle.Checked += (s, e) => SaveFourthToggle();
            FourthToggle.Unchecked += (s, e) => SaveFourthToggle();
            FifthToggle.Checked += (s, e) => SaveFifthToggle();
            FifthToggle.Unchecked += (s, e) => SaveFifthToggle();
        }

        #region 初始化界面

        /// <summary>
        /// This fills 50 entries in a fixed order: 2 fixed texts, 12 numbered texts (1 to 12), the
        /// digits 0 to 9, then the letters A to Z. LoadSettings later sets the ComboBox Text, so a
        /// stored value that matches none of these still shows.
        /// </summary>
        private void InitializeChoices()
        {
            ChoiceComboBox.Items.Add(StringTable.Text394());
            ChoiceComboBox.Items.Add(StringTable.Text478());
            for (int i = 1; i <= 12; i++)
            {
                ChoiceComboBox.Items.Add(StringTable.Text479() + i.ToString());
            }
            for (int i = 0; i <= 9; i++)
            {
                ChoiceComboBox.Items.Add(i.ToString());
            }
            for (char c = 'A'; c <= 'Z'; c++)
            {
                ChoiceComboBox.Items.Add(c.ToString());
            }
        }

        /// <summary>
        /// One slider row shows for the chosen mode. Option 1 shows the first row, option 3 the
        /// third, and anything else shows the second. So when no option is checked, for example
        /// when the stored mode matches none, the second row is the one left visible.
        /// </summary>
        private void UpdateRowVisibility()
        {
            bool first = RadioOption1.IsChecked.GetValueOrDefault();
            bool third = RadioOption3.IsChecked.GetValueOrDefault();
            FrameworkElement[] firstRow = { FirstRowLabel, FirstSlider, FirstSliderLabel };
            FrameworkElement[] secondRow = { SecondRowLabel, SecondSlider, SecondSliderLabel };
            FrameworkElement[] thirdRow = { ThirdRowLabel, ThirdSlider, ThirdSliderLabel };
            foreach (FrameworkElement element in firstRow)
            {
                element.Visibility = first ? Visibility.Visible : Visibility.Collapsed;
            }
            foreach (FrameworkElement element in secondRow)
            {
                element.Visibility = !first && !third ? Visibility.Visible : Visibility.Collapsed;
            }
            foreach (FrameworkElement element in thirdRow)
            {
                element.Visibility = third ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region 即时保存开关

        /// <summary>
        /// Each toggle writes StringAt2 when checked and StringAt1 when not. LoadSettings reads
        /// them back against these same two values.
        /// </summary>
        private void SaveFirstToggle()
        {
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString869(),
                FirstToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            // Each toggle notifies a different Target method. The fourth and fifth both call
            // ApplyLayoutMode.
            Target?.OnConfigChanged();
        }

        private void SaveSecondToggle()
        {
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString855(),
                SecondToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            Target?.RefreshHistoryView();
        }

        private void SaveThirdToggle()
        {
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString870(),
                ThirdToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            Target?.ReapplyConfiguration();
        }

        private void SaveFourthToggle()
        {
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString844(),
                FourthToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            Target?.ApplyLayoutMode();
        }

        private void SaveFifthToggle()
        {
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString839(),
                FifthToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            Target?.ApplyLayoutMode();
        }

        #endregion

        #region 加载设置

        private void LoadSettings()
        {
            // A value that fails to parse becomes 10, and a parsed one is clamped to 1..30. For
            // example, 45 becomes 30 and 0.5 becomes 1. OK_Button_Click enforces the same range.
            double duration = double.TryParse(
                SettingsDatabase.Instance.GetSetting(StringTable.LookupString884(), StringTable.LookupString885()),
                out double parsedDuration) ? Math.Clamp(parsedDuration, 1d, 30d) : 10d;
            DurationTextBox.Text = duration.ToString(StringTable.LookupString898());
            // There are two reading rules. With "!= StringAt1", the switch is on unless the value
            // is stored as StringAt1, which covers this one and the second, third and fifth
            // toggles. With "== StringAt2", the first and fourth toggles are on only when the
            // stored value equals StringAt2.
            DurationToggle.IsChecked = SettingsDatabase.Instance.GetSetting(StringTable.LookupString886(), StringTable.StringAt2()) != StringTable.StringAt1();

            FirstToggle.IsChecked = SettingsDatabase.Instance.GetSetting(StringTable.LookupString869(), StringTable.StringAt4()) == StringTable.StringAt2();
            SecondToggle.IsChecked = SettingsDatabase.Instance.GetSetting(StringTable.LookupString855(), StringTable.StringAt2()) != StringTable.StringAt1();
            ThirdToggle.IsChecked = SettingsDatabase.Instance.GetSetting(StringTable.LookupString870(), StringTable.StringAt2()) != StringTable.StringAt1();
            FourthToggle.IsChecked = SettingsDatabase.Instance.GetSetting(StringTable.LookupString844(), StringTable.StringAt1()) == StringTable.StringAt2();
            FifthToggle.IsChecked = SettingsDatabase.Instance.GetSetting(StringTable.LookupString839(), StringTable.StringAt2()) != StringTable.StringAt1();

            FirstTextBox.Text = SettingsDatabase.Instance.GetSetting(StringTable.LookupString871(), StringTable.StringAt4());
            SecondTextBox.Text = SettingsDatabase.Instance.GetSetting(StringTable.LookupString872(), StringTable.StringAt4());
            ChoiceComboBox.Text = SettingsDatabase.Instance.GetSetting(StringTable.LookupString887(), StringTable.StringAt4());

            // Each slider value is parsed, clamped, and written to both slider and label. The
            // first slider is clamped to 50..150, so 180 becomes 150, and unparsable text gives
            // 100. The second uses 50..200 with 100, and the third uses 1..24 with 9.
            int firstValue = int.TryParse(
                SettingsDatabase.Instance.GetSetting(StringTable.LookupString837(), StringTable.LookupString838()),
                out int parsedFirst) ? Math.Clamp(parsedFirst, 50, 150) : 100;
            FirstSlider.Value = firstValue;
            FirstSliderLabel.Text = firstValue.ToString() + StringTable.StringAt248();

            int secondValue = int.TryParse(
                SettingsDatabase.Instance.GetSetting(StringTable.LookupString846(), StringTable.LookupString838()),
                out int parsedSecond) ? Math.Clamp(parsedSecond, 50, 200) : 100;
            SecondSlider.Value = secondValue;
            SecondSliderLabel.Text = secondValue.ToString() + StringTable.StringAt248();

            int thirdValue = int.TryParse(
                SettingsDatabase.Instance.GetSetting(StringTable.LookupString847(), StringTable.Text501()),
                out int parsedThird) ? Math.Clamp(parsedThird, 1, 24) : 9;
            ThirdSlider.Value = thirdValue;
            ThirdSliderLabel.Text = thirdValue.ToString() + StringTable.LookupString899();

            // Each radio button is checked by exact comparison with its mode value. A stored mode
            // matching none of the three leaves all three unchecked. UpdateRowVisibility is called
            // directly afterwards, because the radio handlers are not attached yet.
            string mode = SettingsDatabase.Instance.GetSetting(StringTable.LookupString865(), StringTable.LookupString866());
            RadioOption1.IsChecked = mode == StringTable.LookupString866();
            RadioOption2.IsChecked = mode == StringTable.LookupString867();
            RadioOption3.IsChecked = mode == StringTable.LookupString868();
            UpdateRowVisibility();

            // The primary key is read first, and the StringAt291 key is used only when the primary
            // value is empty. Picking or clearing a sound file writes only the primary key, so a
            // value under the fallback key shows again after a clear.
            string backgroundFile = SettingsDatabase.Instance.GetSetting(StringTable.LookupString812(), StringTable.StringAt4());
            if (string.IsNullOrEmpty(backgroundFile))
            {
                backgroundFile = SettingsDatabase.Instance.GetSetting(StringTable.StringAt291(), StringTable.StringAt4());
            }
            // Only the file name is shown, not the stored path; an empty value shows the Text494
            // placeholder.
            SoundFileLabel.Text = string.IsNullOrEmpty(backgroundFile) ? StringTable.Text494() : Path.GetFileName(backgroundFile);

            LoadAudioSettings();
        }

        /// <summary>
        /// It is called after every pick or clear, to refresh all three path labels from the
        /// database.
        /// </summary>
        private void LoadAudioSettings()
        {
            // The first two audio keys use the same primary-then-fallback lookup as the background
            // file. The third key, read in UpdateAmbientAudioLabel, has no fallback.
            string firstAudio = SettingsDatabase.Instance.GetSetting(StringTable.LookupString889(), StringTable.StringAt4());
            if (string.IsNullOrEmpty(firstAudio))
            {
                firstAudio = SettingsDatabase.Instance.GetSetting(StringTable.StringAt352(), StringTable.StringAt4());
            }
            FirstPathLabel.Text = string.IsNullOrEmpty(firstAudio) ? StringTable.Text495() : Path.GetFileName(firstAudio);

            string secondAudio = SettingsDatabase.Instance.GetSetting(StringTable.LookupString888(), StringTable.StringAt4());
            if (string.IsNullOrEmpty(secondAudio))
            {
                secondAudio = SettingsDatabase.Instance.GetSetting(StringTable.StringAt356(), StringTable.StringAt4());
            }
            SecondPathLabel.Text = string.IsNullOrEmpty(secondAudio) ? StringTable.Text495() : Path.GetFileName(secondAudio);

            UpdateAmbientAudioLabel();
        }

        private void UpdateAmbientAudioLabel()
        {
            string audioFile = SettingsDatabase.Instance.GetSetting(StringTable.LookupString890(), StringTable.StringAt4());
            ThirdPathLabel.Text = string.IsNullOrEmpty(audioFile) ? StringTable.Text495() : Path.GetFileName(audioFile);
        }

        #endregion

        #region 更多设置

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // An invalid duration shows a warning and returns before anything is written, so none
            // of the fields below are saved either.
            if (!double.TryParse(DurationTextBox.Text.Trim(), out double duration) || duration < 1d || duration > 30d)
            {
                MessageBox.Show(StringTable.LookupString900(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Fields without immediate saving are persisted only here. The toggles are written
            // again with their current state, which the Save methods already stored.
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString884(), duration.ToString(StringTable.LookupString898()));
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString886(), DurationToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString869(), FirstToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString855(), SecondToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString870(), ThirdToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString844(), FourthToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString839(), FifthToggle.IsChecked.GetValueOrDefault() ? StringTable.StringAt2() : StringTable.StringAt1());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString871(), (FirstTextBox.Text ?? StringTable.StringAt4()).Trim());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString872(), (SecondTextBox.Text ?? StringTable.StringAt4()).Trim());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString887(), (ChoiceComboBox.Text ?? StringTable.StringAt4()).Trim());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString837(), ((int)FirstSlider.Value).ToString());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString846(), ((int)SecondSlider.Value).ToString());
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString847(), ((int)ThirdSlider.Value).ToString());
            // If neither option 1 nor option 2 is checked, the LookupString868 value is saved. A
            // mode that loaded with no option checked is therefore stored as that value on OK.
            string mode = RadioOption1.IsChecked.GetValueOrDefault()
                ? StringTable.LookupString866()
                : RadioOption2.IsChecked.GetValueOrDefault() ? StringTable.LookupString867() : StringTable.LookupString868();
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString865(), mode);
            Target?.ApplyLayoutMode();

            // In WPF, setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        private void PickSoundFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = StringTable.StringAt73(),
                Title = StringTable.LookupString901()
            };
            if (dialog.ShowDialog(this).GetValueOrDefault())
            {
                // The stored value is whatever ImportFile returns, with Tier.Standard here against
                // Tier.Basic for audio. The label shows that returned path's file name, not the
                // one the user picked.
                string storedPath = PathResolver.ImportFile(dialog.FileName, Tier.Standard);
                SettingsDatabase.Instance.SetSetting(StringTable.LookupString812(), storedPath);
                SoundFileLabel.Text = Path.GetFileName(storedPath);
                Target?.ReloadBackground();
            }
        }

        /// <summary>
        /// This writes StringAt4 to the primary key only and shows the same placeholder that
        /// LoadSettings uses for an empty value.
        /// </summary>
        private void ClearSoundFile_Click(object sender, RoutedEventArgs e)
        {
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString812(), StringTable.StringAt4());
            SoundFileLabel.Text = StringTable.Text494();
            Target?.ReloadBackground();
        }

        private void ResetHistory_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes returns before the database or Target is touched.
            if (MessageBox.Show(this, StringTable.LookupString902(), StringTable.LookupString903(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                // An exception from this update is swallowed, and Target.ResetHistory is still
                // called afterwards.
                SettingsDatabase.Instance.ExecuteUpdate(StringTable.LookupString836(), null);
            }
            catch { }
            Target?.ResetHistory();
        }

        #endregion

        #region 音频设置

        /// <summary>
        /// Nothing changes when the dialog is cancelled. After a pick, LoadAudioSettings refreshes
        /// all three labels, including the ambient one.
        /// </summary>
        private void PickAudioFile(string settingKey)
        {
            var dialog = new OpenFileDialog
            {
                Filter = StringTable.StringAt75(),
                Title = StringTable.Text507()
            };
            if (dialog.ShowDialog(this).GetValueOrDefault())
            {
                SettingsDatabase.Instance.SetSetting(settingKey, PathResolver.ImportFile(dialog.FileName, Tier.Basic));
                LoadAudioSettings();
            }
        }

        private void PickFirstAudio_Click(object sender, RoutedEventArgs e)
        {
            PickAudioFile(StringTable.LookupString889());
        }

        private void PickSecondAudio_Click(object sender, RoutedEventArgs e)
        {
            PickAudioFile(StringTable.LookupString888());
        }

        /// <summary>
        /// The stored value goes through ResolvePath before the existence check. A missing or empty
        /// path shows an information message, and no player is created.
        /// </summary>
        private void PlaySelectedAudio(string settingKey)
        {
            string path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(settingKey, StringTable.StringAt4()));
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                MessageBox.Show(this, StringTable.Text508(), StringTable.Text509(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            try
            {
                // Any earlier preview is stopped and released first, so at most one preview plays
                // and the fields always refer to the newest one.
                CleanupAudio();
                _audioReader = new AudioFileReader(path);
                _audioPlayer = new WaveOutEvent();
                _audioPlayer.Init(_audioReader);
                // The handler is attached before Play, so even a very short file reaches
                // OnPlaybackStopped. An exception anywhere in this block is swallowed, and
                // whatever fields were already set stay for the next CleanupAudio.
                _audioPlayer.PlaybackStopped += OnPlaybackStopped;
                _audioPlayer.Play();
            }
            catch { }
        }

        private void PlayFirstAudio_Click(object sender, RoutedEventArgs e)
        {
            PlaySelectedAudio(StringTable.LookupString889());
        }

        private void PlaySecondAudio_Click(object sender, RoutedEventArgs e)
        {
            PlaySelectedAudio(StringTable.LookupString888());
        }

        /// <summary>
        /// Writing StringAt4 makes the label fall back to the Text495 placeholder when no fallback
        /// key supplies a value.
        /// </summary>
        private void ClearAudio(string settingKey)
        {
            SettingsDatabase.Instance.SetSetting(settingKey, StringTable.StringAt4());
            LoadAudioSettings();
        }

        private void ClearFirstAudio_Click(object sender, RoutedEventArgs e)
        {
            ClearAudio(StringTable.LookupString889());
        }

        private void ClearSecondAudio_Click(object sender, RoutedEventArgs e)
        {
            ClearAudio(StringTable.LookupString888());
        }

        /// <summary>
        /// PickAudioFile gives no result back, so RestartAmbient runs whether or not a file was
        /// chosen.
        /// </summary>
        private void PickAmbientAudio_Click(object sender, RoutedEventArgs e)
        {
            PickAudioFile(StringTable.LookupString890());
            Target?.RestartAmbient();
        }

        private void PlayAmbientAudio_Click(object sender, RoutedEventArgs e)
        {
            PlaySelectedAudio(StringTable.LookupString890());
        }

        private void ClearAmbientAudio_Click(object sender, RoutedEventArgs e)
        {
            ClearAudio(StringTable.LookupString890());
            Target?.RestartAmbient();
        }

        /// <summary>
        /// Disposes both objects but leaves the fields set. The next CleanupAudio disposes them
        /// again, each inside its own try block. The stop of a player already replaced by a newer
        /// preview is ignored, so it cannot release the newer one.
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            // A player replaced by CleanupAudio is no longer equal to the field, because the field
            // was nulled or reassigned. A stop it raises later therefore returns here.
            if (sender != _audioPlayer) return;
            try
            {
                _audioReader?.Dispose();
                _audioPlayer?.Dispose();
            }
            catch { }
        }

        #endregion

        #region 字体设置

        /// <summary>
        /// The value stored under settingKey is parsed, or defaultValue when none is stored, so the
        /// dialog opens at the current font and colour. A size that fails to parse falls back to 16.
        /// Bold is set only when the third part equals the bold marker. If the dialog is cancelled
        /// or anything throws, nothing is saved.
        /// </summary>
        private void PickFont(string settingKey, string defaultValue)
        {
            // The split keeps empty entries, so positions stay fixed: family, size, bold marker,
            // then red, green and blue at indexes 3 to 5.
            string[] parts = SettingsDatabase.Instance.GetSetting(settingKey, defaultValue).Split('|', StringSplitOptions.None);
            string fontFamily = parts.Length != 0 ? parts[0] : StringTable.StringAt71();
            float fontSize = parts.Length > 1 && float.TryParse(parts[1], out float parsedSize) ? parsedSize : 16f;
            bool isBold = parts.Length > 2 && parts[2] == StringTable.LookupString877();
            try
            {
                using (var fontDialog = new System.Windows.Forms.FontDialog())
                {
                    fontDialog.Font = new System.Drawing.Font(fontFamily, fontSize,
                        isBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
                    fontDialog.ShowColor = true;
                    // The colour is applied only when all six parts exist and each of the last
                    // three parses as a byte. For example, "...|255|128|0" gives RGB(255,128,0); a
                    // value such as 300 fails the parse and leaves the dialog's default colour.
                    if (parts.Length > 5 && byte.TryParse(parts[3], out byte red) && byte.TryParse(parts[4], out byte green) && byte.TryParse(parts[5], out byte blue))
                        fontDialog.Color = System.Drawing.Color.FromArgb(red, green, blue);
                    if (fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string separator = StringTable.StringAt72();
                        // This builds the same six-part order that the reader expects. Size uses
                        // the StringAt25 format, and bold uses LookupString877 or LookupString904.
                        string value = $"{fontDialog.Font.FontFamily.Name}{separator}" +
                                       $"{fontDialog.Font.Size.ToString(StringTable.StringAt25())}{separator}" +
                                       $"{(fontDialog.Font.Bold ? StringTable.LookupString877() : StringTable.LookupString904())}{separator}" +
                                       $"{fontDialog.Color.R}{separator}{fontDialog.Color.G}{separator}{fontDialog.Color.B}";
                        // Only the font settings key is written here. Unlike the toggles and file
                        // pickers, no Target method is called.
                        SettingsDatabase.Instance.SetSetting(settingKey, value);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Each font button passes its own key and the default used when nothing is stored yet.
        /// </summary>
        private void FirstFont_Click(object sender, RoutedEventArgs e)
        {
            PickFont(StringTable.LookupString873(), StringTable.LookupString874());
        }

        private void SecondFont_Click(object sender, RoutedEventArgs e)
        {
            PickFont(StringTable.LookupString875(), StringTable.LookupString876());
        }

        #endregion

        #region 音频生命周期（Window Closed时释放）

        /// <summary>
        /// Stop comes before Dispose so playback ends before its reader is released. Each call has
        /// its own try, so a failure in one still lets the others run.
        /// </summary>
        private void CleanupAudio()
        {
            try
            {
                _audioPlayer?.Stop();
            }
            catch { }
            try
            {
                _audioReader?.Dispose();
            }
            catch { }
            try
            {
                _audioPlayer?.Dispose();
            }
            catch { }
            // The fields are nulled last. Any PlaybackStopped raised by the Stop above then no
            // longer matches _audioPlayer, and OnPlaybackStopped ignores it.
            _audioReader = null;
            _audioPlayer = null;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Releases the output device and file of a preview that may still be playing when the
            // window closes.
            CleanupAudio();
            base.OnClosed(e);
        }

        #endregion
    }
}
