/*
 * Settings dialog for the number lottery. On construction it loads stored values from
 * SettingsDatabase into its controls. Callers read the current control values through the
 * read-only properties after the dialog returns true. Background and sound choices are written to
 * the store as soon as they are picked or cleared, while all other fields stay in the controls.
 * The per-row range boxes are rebuilt whenever the digit count changes, and minBoxes/maxBoxes keep
 * them in row order. Sound preview holds at most one NAudio reader and output pair at a time.
 */
using App.Text;
using Carousel;
using Microsoft.Win32;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Views
{
    public partial class NumberLotterySettingsWindow : Window
    {
        public string LabelText => LabelTextBox.Text.Trim();
        public string LabelText2 => LabelTextBox2.Text.Trim();
        /// <summary>
        /// Index 0 maps to 2 digits, matching the 2..11 items added by FillDigitCountItems, so
        /// index 3 gives 5. An unselected combo box (-1) is clamped to index 0 and gives 2.
        /// </summary>
        public int DigitCount => 2 + Math.Max(0, DigitCountComboBox.SelectedIndex);
        public bool HighFirst => HighFirstRadio.IsChecked == true;
        public int SpeedIndex => Math.Max(0, SpeedComboBox.SelectedIndex);
        public bool EnableSound => EnableSoundCheck.IsChecked == true;
        public bool ExcludeFour => ExcludeFourCheck.IsChecked == true;
        public string ExcludeList => ExcludeListTextBox.Text.Trim();
        /// <summary>
        /// These three read the store directly because the choose and clear handlers write these
        /// keys immediately. Unlike the labels, they do not consult the fallback keys.
        /// </summary>
        public string BackgroundPath => SettingsDatabase.Instance.GetSetting(StringTable.Text474(), StringTable.StringAt4());
        public string StartSoundPath => SettingsDatabase.Instance.GetSetting(StringTable.Text475(), StringTable.StringAt4());
        public string StopSoundPath => SettingsDatabase.Instance.GetSetting(StringTable.Text476(), StringTable.StringAt4());
        /// <summary>
        /// The ?? guards against a null Text before Trim runs.
        /// </summary>
        public string StartHotkey => (StartHotkeyComboBox.Text ?? StringTable.StringAt4()).Trim();
        public bool ShowSubtitle => ShowSubtitleCheck.IsChecked == true;
        public bool ShowHistory => ShowHistoryCheck.IsChecked == true;
        public bool DigitJump => DigitJumpCheck.IsChecked == true;
        /// <summary>
        /// Optional lottery window. The extra-sound handlers call ResumeAmbient on it after a
        /// change, and nothing is called when it is null.
        /// </summary>
        public NumberLotteryWindow? Target { get; set; }
        /// <summary>
        /// Returns 1 when the row is out of range or its text does not parse as an int.
        /// </summary>
        public int GetMinimum(int row)
        {
            if (row >= 0 && row < minBoxes.Count && int.TryParse(minBoxes[row].Text, out var val)) return val;
            return 1;
        }

        /// <summary>
        /// A parsed maximum is raised to GetMinimum(row), so min "5" and max "3" gives 5. The
        /// fallback of 9, used for a bad row or unparsable text, is returned without that
        /// comparison.
        /// </summary>
        public int GetMaximum(int row)
        {
            if (row >= 0 && row < maxBoxes.Count && int.TryParse(maxBoxes[row].Text, out var val)) return Math.Max(val, GetMinimum(row));
            return 9;
        }

        /// <summary>
        /// Parallel lists where index i is row i. BuildNumberRows clears and refills both together,
        /// so their counts always match the rows on screen.
        /// </summary>
        private List<TextBox> minBoxes = new List<TextBox>();
        private List<TextBox> maxBoxes = new List<TextBox>();

        /// <summary>
        /// InitializeComponent must run before the fill methods, and both combo boxes must be
        /// filled before LoadSettings sets SelectedIndex and Text on them.
        /// </summary>
        public NumberLotterySettingsWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            FillDigitCountItems();
            FillHotkeyItems();
            LoadSettings();
        }

        private void FillDigitCountItems()
        {
            DigitCountComboBox.Items.Clear();
            // Adds ten items for counts 2 through 11, so an item's index is always the count minus
            // 2.
            for (int i = 2; i <= 11; i++)
                DigitCountComboBox.Items.Add($"{i}{StringTable.Text477()}");
        }

        /// <summary>
        /// Adds two fixed entries, then twelve numbered entries built from a prefix, then digits
        /// 0-9 and letters A-Z, for 50 items in all.
        /// </summary>
        private void FillHotkeyItems()
        {
            StartHotkeyComboBox.Items.Add(StringTable.Text394());
            StartHotkeyComboBox.Items.Add(StringTable.Text478());
            for (int i = 1; i <= 12; i++) StartHotkeyComboBox.Items.Add(StringTable.Text479() + i);
            for (int i = 0; i <= 9; i++) StartHotkeyComboBox.Items.Add(i.ToString());
            for (char c = 'A'; c <= 'Z'; c++) StartHotkeyComboBox.Items.Add(c.ToString());
        }

        private void LoadSettings()
        {
            var s = SettingsDatabase.Instance;
            var label = s.GetSetting(StringTable.Text480(), StringTable.Text481());
            // The designer's label is kept unless the stored value has visible text.
            if (!string.IsNullOrWhiteSpace(label)) LabelTextBox.Text = label!;
            var l2 = s.GetSetting(StringTable.Text482(), StringTable.StringAt4());
            if (l2 != null) LabelTextBox2.Text = l2;
            // Parses the stored count, uses 4 when parsing fails, then clamps to 2..11. A stored
            // "15" becomes 11, which is index 9. Setting SelectedIndex can raise SelectionChanged,
            // which rebuilds the rows.
            var cnt = Math.Max(2, Math.Min(11, int.TryParse(s.GetSetting(StringTable.Text483(), StringTable.Text484()), out var c) ? c : 4));
            DigitCountComboBox.SelectedIndex = cnt - 2;
            HighFirstRadio.IsChecked = (s.GetSetting(StringTable.Text485(), StringTable.StringAt25()) == StringTable.StringAt26());
            // Both radios are set explicitly so exactly one ends up checked.
            LowFirstRadio.IsChecked = !(HighFirstRadio.IsChecked ?? false);
            var sp = int.TryParse(s.GetSetting(StringTable.Text486(), StringTable.StringAt26()), out var spIdx) ? spIdx : 1;
            // An unparsable speed becomes 1, and the result is clamped to the three indices 0..2.
            SpeedComboBox.SelectedIndex = Math.Max(0, Math.Min(2, sp));
            // EnableSound, ShowSubtitle and DigitJump are on unless the stored value equals one
            // specific token. ExcludeFour and ShowHistory are on only when the stored value equals
            // another token.
            EnableSoundCheck.IsChecked = (s.GetSetting(StringTable.Text487(), StringTable.StringAt2()) != StringTable.StringAt1());
            ExcludeFourCheck.IsChecked = (s.GetSetting(StringTable.Text488(), StringTable.StringAt1()) == StringTable.StringAt2());
            ExcludeListTextBox.Text = s.GetSetting(StringTable.Text489(), StringTable.StringAt4());
            ShowSubtitleCheck.IsChecked = (s.GetSetting(StringTable.Text490(), StringTable.StringAt2()) != StringTable.StringAt1());
            ShowHistoryCheck.IsChecked = (s.GetSetting(StringTable.Text491(), StringTable.StringAt1()) == StringTable.StringAt2());
            DigitJumpCheck.IsChecked = (s.GetSetting(StringTable.Text492(), StringTable.StringAt2()) != StringTable.StringAt1());
            StartHotkeyComboBox.Text = s.GetSetting(StringTable.Text493(), StringTable.StringAt4());

            var bg = s.GetSetting(StringTable.Text474(), StringTable.StringAt4());
            // The label falls back to a second key when the primary one is empty. The
            // BackgroundPath property does not use that fallback.
            if (string.IsNullOrEmpty(bg)) bg = s.GetSetting(StringTable.StringAt291(), StringTable.StringAt4());
            BackgroundFileText.Text = string.IsNullOrEmpty(bg) ? StringTable.Text494() : Path.GetFileName(bg);

            RefreshSoundLabels();
            // BuildNumberRows clears the panel and both lists first, so it can run here even if
            // the selection change has already built rows.
            BuildNumberRows(cnt);
        }

        /// <summary>
        /// Each label shows only the file name. It tries the primary key, then an alternate key,
        /// then shows placeholder text when both are empty.
        /// </summary>
        private void RefreshSoundLabels()
        {
            var startSound = SettingsDatabase.Instance.GetSetting(StringTable.Text475(), StringTable.StringAt4());
            if (string.IsNullOrEmpty(startSound)) startSound = SettingsDatabase.Instance.GetSetting(StringTable.StringAt352(), StringTable.StringAt4());
            StartSoundFileText.Text = string.IsNullOrEmpty(startSound) ? StringTable.Text495() : Path.GetFileName(startSound);
            var stopSound = SettingsDatabase.Instance.GetSetting(StringTable.Text476(), StringTable.StringAt4());
            if (string.IsNullOrEmpty(stopSound)) stopSound = SettingsDatabase.Instance.GetSetting(StringTable.StringAt356(), StringTable.StringAt4());
            StopSoundFileText.Text = string.IsNullOrEmpty(stopSound) ? StringTable.Text495() : Path.GetFileName(stopSound);
            RefreshExtraSoundLabel();
        }

        private void RefreshExtraSoundLabel()
        {
            var p = SettingsDatabase.Instance.GetSetting(StringTable.Text496(), StringTable.StringAt4());
            ExtraSoundFileText.Text = string.IsNullOrEmpty(p) ? StringTable.Text495() : Path.GetFileName(p);
        }

        /// <summary>
        /// Each row is a horizontal panel: a caption, a dash, the minimum box, a separator and the
        /// maximum box. Stored values override the default texts from StringTable, and the keys are
        /// formatted with the zero-based row index.
        /// </summary>
        private void BuildNumberRows(int count)
        {
            NumberRowsPanel.Children.Clear();
            minBoxes.Clear(); maxBoxes.Clear();
            for (int i = 0; i < count; i++)
            {
                var sp = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
                var tb = new TextBlock { Text = $"{StringTable.Text497()}{i + 1}{StringTable.Text498()}", Width = 70, VerticalAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(Color.FromArgb(255, 40, 45, 50)) };
                var dash = new TextBlock { Text = StringTable.Text499(), VerticalAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(Color.FromArgb(255, 40, 45, 50)) };
                var start = new TextBox { Height = 24, Text = StringTable.StringAt26(), VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
                var sep = new TextBlock { Text = StringTable.Text500(), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(Color.FromArgb(255, 40, 45, 50)) };
                var end = new TextBox { Height = 24, Text = StringTable.Text501(), VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
                var key1 = string.Format(StringTable.Text502(), i);
                var key2 = string.Format(StringTable.Text503(), i);
                var v1 = SettingsDatabase.Instance.GetSetting(key1, StringTable.StringAt4());
                var v2 = SettingsDatabase.Instance.GetSetting(key2, StringTable.StringAt4());
                // Only row 0 falls back to two separate unindexed keys when its indexed keys are
                // empty.
                if (string.IsNullOrEmpty(v1) && i == 0) v1 = SettingsDatabase.Instance.GetSetting(StringTable.Text504(), StringTable.StringAt4());
                if (string.IsNullOrEmpty(v2) && i == 0) v2 = SettingsDatabase.Instance.GetSetting(StringTable.Text505(), StringTable.StringAt4());
                if (!string.IsNullOrEmpty(v1)) start.Text = v1!;
                if (!string.IsNullOrEmpty(v2)) end.Text = v2!;
                // Each handler captures its own box. A rebuild drops the old boxes along with
                // their handlers.
                start.TextChanged += (_, _) => FitWidth(start);
                end.TextChanged += (_, _) => FitWidth(end);
                FitWidth(start); FitWidth(end);
                sp.Children.Add(tb);
                sp.Children.Add(dash);
                sp.Children.Add(start);
                sp.Children.Add(sep);
                sp.Children.Add(end);
                NumberRowsPanel.Children.Add(sp);
                minBoxes.Add(start); maxBoxes.Add(end);
            }
        }

        /// <summary>
        /// Measures the text in the box's own font at its current DPI and adds 18 for padding, with
        /// a floor of 48. Text measuring 20 wide gets 48, and text measuring 60 gets 78. Any
        /// exception falls back to 48.
        /// </summary>
        private static void FitWidth(TextBox box)
        {
            try
            {
                var ft = new FormattedText(box.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(box.FontFamily, box.FontStyle, box.FontWeight, box.FontStretch), box.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(box).PixelsPerDip);
                box.Width = Math.Max(48, ft.Width + 18);
            }
            catch { box.Width = 48; }
        }

        private void DigitCountComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the rebuild when the panel field is not yet set or nothing is selected.
            if (NumberRowsPanel == null || DigitCountComboBox.SelectedIndex < 0) return;
            // Rows are rebuilt from stored values, so unsaved edits in the existing boxes are
            // replaced.
            BuildNumberRows(DigitCount);
        }

        private void OnChooseBackgroundClick(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog { Filter = StringTable.StringAt73(), Title = StringTable.Text506() };
            if (ofd.ShowDialog(this) == true)
            {
                // The path returned by ImportFile, not the picked file, is what gets stored and
                // shown.
                var p = PathResolver.ImportFile(ofd.FileName, Tier.Standard);
                SettingsDatabase.Instance.SetSetting(StringTable.Text474(), p);
                BackgroundFileText.Text = Path.GetFileName(p);
            }
        }

        private void OnClearBackgroundClick(object sender, RoutedEventArgs e)
        {
            SettingsDatabase.Instance.SetSetting(StringTable.Text474(), StringTable.StringAt4());
            BackgroundFileText.Text = StringTable.Text494();
        }

        /// <summary>
        /// Cancelling the dialog leaves the setting untouched. A chosen file is imported with
        /// Tier.Basic and stored immediately, then all sound labels are refreshed.
        /// </summary>
        private void ChooseSound(string settingKey)
        {
            var ofd = new OpenFileDialog { Filter = StringTable.StringAt75(), Title = StringTable.Text507() };
            if (ofd.ShowDialog(this) == true)
            {
                SettingsDatabase.Instance.SetSetting(settingKey, PathResolver.ImportFile(ofd.FileName, Tier.Basic));
                RefreshSoundLabels();
            }
        }

        private void OnChooseStartSoundClick(object sender, RoutedEventArgs e) => ChooseSound(StringTable.Text475());
        private void OnChooseStopSoundClick(object sender, RoutedEventArgs e) => ChooseSound(StringTable.Text476());

        private void PreviewSound(string settingKey)
        {
            // The stored value is resolved first. When it comes back empty, the start and stop
            // keys fall back to the same alternate keys that the labels use.
            var v = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(settingKey, StringTable.StringAt4()));
            if (string.IsNullOrEmpty(v))
            {
                var fb = settingKey == StringTable.Text475() ? StringTable.StringAt352()
                    : settingKey == StringTable.Text476() ? StringTable.StringAt356()
                    : StringTable.StringAt4();
                // The fallback key is used only when it is non-empty, so for other keys a missing
                // value goes straight to the message.
                if (!string.IsNullOrEmpty(fb)) v = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(fb, StringTable.StringAt4()));
            }
            // A missing or nonexistent file shows an information message instead of playing.
            if (string.IsNullOrEmpty(v) || !File.Exists(v)) { System.Windows.MessageBox.Show(this, StringTable.Text508(), StringTable.Text509(), MessageBoxButton.OK, MessageBoxImage.Information); return; }
            try {
                // Stops and releases any running preview first, so only one sound plays at a time.
                // Errors while opening or playing are swallowed.
                StopPreview();
                previewReader = new AudioFileReader(v);
                previewOutput = new WaveOutEvent();
                previewOutput.Init(previewReader);
                // The handler cleans up the pair once playback ends on its own.
                previewOutput.PlaybackStopped += OnPreviewStopped;
                previewOutput.Play();
            } catch { }
        }

        private void OnPreviewStartSoundClick(object sender, RoutedEventArgs e) => PreviewSound(StringTable.Text475());
        private void OnPreviewStopSoundClick(object sender, RoutedEventArgs e) => PreviewSound(StringTable.Text476());

        private void ClearSound(string settingKey)
        {
            SettingsDatabase.Instance.SetSetting(settingKey, StringTable.StringAt4());
            RefreshSoundLabels();
        }

        private void OnClearStartSoundClick(object sender, RoutedEventArgs e) => ClearSound(StringTable.Text475());
        private void OnClearStopSoundClick(object sender, RoutedEventArgs e) => ClearSound(StringTable.Text476());

        /// <summary>
        /// After the extra sound changes, the target window is asked to resume its ambient
        /// playback.
        /// </summary>
        private void OnChooseExtraSoundClick(object sender, RoutedEventArgs e) { ChooseSound(StringTable.Text496()); Target?.ResumeAmbient(); }
        private void OnPreviewExtraSoundClick(object sender, RoutedEventArgs e) => PreviewSound(StringTable.Text496());
        private void OnClearExtraSoundClick(object sender, RoutedEventArgs e) { ClearSound(StringTable.Text496()); Target?.ResumeAmbient(); }

        /// <summary>
        /// Stops before disposing. Each step has its own try so one failure does not skip the rest.
        /// Nulling the fields makes OnPreviewStopped ignore late events from the old output.
        /// </summary>
        private void StopPreview()
        {
            try { previewOutput?.Stop(); } catch { }
            try { previewReader?.Dispose(); } catch { }
            try { previewOutput?.Dispose(); } catch { }
            previewReader = null; previewOutput = null;
        }

        private AudioFileReader? previewReader;
        private WaveOutEvent? previewOutput;

        /// <summary>
        /// Validates in order: the label must be non-blank, then every row's min and max must parse
        /// with max at least min, then the exclude list must hold non-negative integers. Nothing is
        /// saved here; callers read the properties after DialogResult becomes true.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LabelTextBox.Text)) { System.Windows.MessageBox.Show(StringTable.Text510(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // Because rows are rebuilt on every count change, minBoxes holds exactly DigitCount
            // entries for this loop.
            for (int i = 0; i < DigitCount; i++)
            {
                if (!int.TryParse(minBoxes[i].Text, out var min) || !int.TryParse(maxBoxes[i].Text, out var max) || max < min)
                {
                    System.Windows.MessageBox.Show($"{StringTable.Text497()}{i + 1}{StringTable.Text511()}", StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // Splits on ASCII and full-width commas and semicolons, spaces and tabs, dropping
            // empty pieces. "3,,7" passes, while "4, 13；-1" fails on -1.
            foreach (var t in ExcludeListTextBox.Text.Split(new[] { ',', '，', ';', '；', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!int.TryParse(t.Trim(), out var n) || n < 0) { System.Windows.MessageBox.Show(StringTable.Text512(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            }
            DialogResult = true;
            Close();
        }

        private void OnPreviewStopped(object? sender, StoppedEventArgs e)
        {
            // Events from an output that has already been replaced or stopped are ignored.
            if (!ReferenceEquals(sender, previewOutput)) return;
            // The fields stay assigned after disposal, and a later StopPreview disposes them again
            // inside its try blocks.
            try { previewReader?.Dispose(); previewOutput?.Dispose(); } catch { }
        }

    }
}
