/*
 * Manages a list of prize rows and a set of display, sound, logo and hotkey settings, all read and
 * written through SettingsDatabase.Instance. The constructor fills the two hotkey combos, loads
 * the prize rows into prizeList (which PrizeGrid shows), then copies each stored setting into its
 * control. SaveSettings_Click writes those controls back in one pass, clamping the numbers.
 * Adding, editing and deleting prizes each run one ExecuteUpdate with named parameters, log an
 * event and then reload the whole grid. Sound and logo paths are saved as soon as a file is picked
 * or cleared. The play buttons share one MediaPlayer field.
 */
using App.Text;
using Carousel;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// 奖项管理窗口
    /// </summary>
    public partial class PrizeWindow : Window
    {
        /// <summary>
        /// Holds at most one player at a time. StopPlayback stops it, closes it and sets it to
        /// null, and PlayFile_Click calls StopPlayback before it creates a new player. The field
        /// stays null until a sound is played.
        /// </summary>
        private MediaPlayer mediaPlayer;
        /// <summary>
        /// LoadPrizeData clears and refills this same instance. Its Count also supplies the sort
        /// value that AddPrize_Click passes for a new prize.
        /// </summary>
        private ObservableCollection<PrizeDisplay> prizeList = new ObservableCollection<PrizeDisplay>();

        public PrizeWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            // PlayFile_Click and ClearFile_Click read the setting key from the button's Tag.
            PlayButtonOne.Tag = ClearButtonOne.Tag = StringTable.StringAt352();
            PlayButtonTwo.Tag = ClearButtonTwo.Tag = StringTable.StringAt356();
            PlayButtonThree.Tag = ClearButtonThree.Tag = StringTable.Text433();
            // ClearButtonFour has no play partner. Its key is the logo setting, which
            // ClearFile_Click also uses as the signal to blank PreviewImage.
            ClearButtonFour.Tag = StringTable.StringAt291();
            // The key combos hold every display that SetHotkeyCombo and GetHotkeyValue map.
            foreach (var combo in new[] { PrimaryScopeCombo, SecondaryScopeCombo })
                foreach (var display in new[]
                {
                    StringTable.Text582(), StringTable.Text583(), StringTable.Text560(), StringTable.Text562(), StringTable.Text564(),
                    StringTable.Text566(), StringTable.Text568(), StringTable.Text570(), StringTable.Text572(), StringTable.Text574(),
                    StringTable.Text576(), StringTable.Text579(), StringTable.Text580(), StringTable.Text581(), StringTable.Text584(),
                    StringTable.Text585(), StringTable.Text586(), StringTable.Text587(), StringTable.Text588(), StringTable.Text589(),
                    StringTable.Text590(), StringTable.Text591(), StringTable.Text592(), StringTable.Text593(), StringTable.Text594(),
                    StringTable.Text595(), StringTable.Text596(), StringTable.Text597(), StringTable.Text598(), StringTable.Text599(),
                    StringTable.Text600()
                })
                    combo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = display });
            // This runs after the combos are filled because SetHotkeyCombo, called from
            // LoadSettings, looks for its display text among combo.Items. With empty combos it
            // would find nothing to select.
            LoadPrizeData();
            LoadSettings();

            // On close, the licensing state is refreshed first. When the app is registered but the
            // signature is not valid, StringAt2 is written into the StringAt369 setting, which is
            // the same key and value that LoadSettings reads to check Option1Check. Any exception
            // is swallowed so that the window still closes.
            Closing += (sender, e) =>
            {
                try
                {
                    Licensing.RefreshRegistered();
                    Licensing.RefreshSignature();
                    if (Licensing.IsRegistered && !Licensing.SignatureValid)
                    {
                        SettingsDatabase.Instance.SetSetting(
                            StringTable.StringAt369(),
                            StringTable.StringAt2());
                    }
                }
                catch { }
            };
        }

        #region 奖项数据加载

        /// <summary>
        /// Reads every row returned by the Text553 query, which takes no parameters. It rebuilds
        /// prizeList, rebinds the grid and updates the count label. Any exception, such as a
        /// failing query or a bad value, shows an error box instead of updating the grid.
        /// </summary>
        private void LoadPrizeData()
        {
            try
            {
                var dt = SettingsDatabase.Instance.QueryDataTable(StringTable.Text553(), null);

                prizeList.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // The StringAt212 value acts as a marker and is shown as Text548. Any other
                    // scope is shown with each StringAt215 replaced by Text547.
                    var drawScope = row[StringTable.StringAt298()]?.ToString() ?? StringTable.StringAt212();
                    // Convert.ToInt32 throws on a DBNull in any of the required integer columns,
                    // which ends the load in the catch. DisplayColumns and ScrollEffect are
                    // optional columns. When they are absent from the result, they default to 0
                    // and -1, and -1 is then what LabelTable.GetLabel receives.
                    prizeList.Add(new PrizeDisplay
                    {
                        Id = Convert.ToInt32(row[StringTable.StringAt129()]),
                        Name = row[StringTable.StringAt130()]?.ToString() ?? StringTable.StringAt4(),
                        WinnerCount = Convert.ToInt32(row[StringTable.StringAt294()]),
                        DrawPerRound = Convert.ToInt32(row[StringTable.StringAt295()]),
                        ScrollCount = Convert.ToInt32(row[StringTable.StringAt296()]),
                        DisplayColumns = row.Table.Columns.Contains(StringTable.StringAt297()) ? Convert.ToInt32(row[StringTable.StringAt297()]) : 0,
                        ScrollEffect = row.Table.Columns.Contains(StringTable.StringAt303()) ? Convert.ToInt32(row[StringTable.StringAt303()]) : -1,
                        ScrollEffectDisplay = LabelTable.GetLabel(row.Table.Columns.Contains(StringTable.StringAt303()) ? Convert.ToInt32(row[StringTable.StringAt303()]) : -1),
                        DrawScope = drawScope,
                        DrawScopeDisplay = drawScope == StringTable.StringAt212() ? StringTable.Text548() : drawScope.Replace(StringTable.StringAt215(), StringTable.Text547()),
                        PrizeDescription = row[StringTable.StringAt299()]?.ToString() ?? StringTable.StringAt4(),
                        PrizeImagePath = row[StringTable.StringAt300()]?.ToString() ?? StringTable.StringAt4(),
                        SortOrder = Convert.ToInt32(row[StringTable.StringAt134()])
                    });
                }

                // Setting the source to null first makes the grid rebind, even though the same
                // collection instance is assigned again.
                PrizeGrid.ItemsSource = null;
                PrizeGrid.ItemsSource = prizeList;
                // For example, five rows give StringAt136 + "5" + Text554.
                PrizeCountText.Text = StringTable.StringAt136() + prizeList.Count + StringTable.Text554();
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.Text555() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region 设置加载与保存

        /// <summary>
        /// Each GetSetting call passes a second argument for the case where the value is not
        /// stored. Where SaveSettings_Click has a fallback for unparsable input, that fallback
        /// matches this argument, so a reload shows what a save would have written.
        /// </summary>
        private void LoadSettings()
        {
            var db = SettingsDatabase.Instance;

            FirstSettingBox.Text = db.GetSetting(StringTable.StringAt287(), StringTable.StringAt84());
            SecondSettingBox.Text = db.GetSetting(StringTable.StringAt288(), StringTable.StringAt289());

            // A non-numeric value gives 0. Math.Min caps the value at the last item: with 3 items,
            // a stored 7 selects index 2. A negative stored number passes through and leaves
            // nothing selected.
            int modeValue = int.TryParse(db.GetSetting(StringTable.StringAt24(), StringTable.StringAt25()), out var v) ? v : 0;
            DisplayIndexCombo.SelectedIndex = Math.Min(modeValue, DisplayIndexCombo.Items.Count - 1);

            // The mode is read by text comparison. Only a value equal to StringAt26 selects index
            // 1, and anything else selects index 0.
            int displayMode = db.GetSetting(StringTable.StringAt282(), StringTable.StringAt25()) == StringTable.StringAt26() ? 1 : 0;
            DisplayModeCombo.SelectedIndex = Math.Min(displayMode, DisplayModeCombo.Items.Count - 1);
            // This is called explicitly so that the custom size panel matches the loaded mode.
            UpdateCustomSizePanel();

            WidthBox.Text = db.GetSetting(StringTable.StringAt283(), StringTable.StringAt284());
            HeightBox.Text = db.GetSetting(StringTable.StringAt285(), StringTable.StringAt286());

            // Each box is checked only when its stored value equals StringAt2 exactly. A missing
            // key falls back to StringAt1, so the box starts unchecked.
            Option1Check.IsChecked = db.GetSetting(StringTable.StringAt369(), StringTable.StringAt1()) == StringTable.StringAt2();
            Option2Check.IsChecked = db.GetSetting(StringTable.StringAt353(), StringTable.StringAt1()) == StringTable.StringAt2();
            Option3Check.IsChecked = db.GetSetting(StringTable.StringAt354(), StringTable.StringAt1()) == StringTable.StringAt2();
            Option4Check.IsChecked = db.GetSetting(StringTable.StringAt127(), StringTable.StringAt1()) == StringTable.StringAt2();
            Option5Check.IsChecked = db.GetSetting(StringTable.StringAt290(), StringTable.StringAt1()) == StringTable.StringAt2();
            Option8Check.IsChecked = db.GetSetting(StringTable.StringAt0(), StringTable.StringAt1()) == StringTable.StringAt2();
            SecretBox.Password = db.GetSetting(StringTable.StringAt3(), StringTable.StringAt4());

            // Both combos use Text394 as the value when none is stored. SetHotkeyCombo maps that
            // value to the Text583 item.
            SetHotkeyCombo(PrimaryScopeCombo, db.GetSetting(StringTable.Text393(), StringTable.Text394()));
            SetHotkeyCombo(SecondaryScopeCombo, db.GetSetting(StringTable.Text395(), StringTable.Text394()));

            Option6Check.IsChecked = db.GetSetting(StringTable.Text556(), StringTable.StringAt1()) == StringTable.StringAt2();
            NumberBoxOne.Text = db.GetSetting(StringTable.Text557(), StringTable.StringAt38());
            NumberBoxTwo.Text = db.GetSetting(StringTable.Text558(), StringTable.Text484());
            // Unlike the other options, this one falls back to StringAt2, so it starts checked
            // when nothing is stored.
            Option7Check.IsChecked = db.GetSetting(StringTable.Text559(), StringTable.StringAt2()) == StringTable.StringAt2();

            // 图片和音乐路径
            PathTextOne.Text = GetShortPath(db.GetSetting(StringTable.StringAt352(), StringTable.StringAt4()));
            PathTextTwo.Text = GetShortPath(db.GetSetting(StringTable.StringAt356(), StringTable.StringAt4()));
            PathTextThree.Text = GetShortPath(db.GetSetting(StringTable.Text433(), StringTable.StringAt4()));

            // 图片预览
            string logoPath = db.GetSetting(StringTable.StringAt291(), StringTable.StringAt4());
            PathTextFour.Text = GetShortPath(logoPath);
            // The full stored path goes to the preview. Only the label gets the shortened form.
            LoadImagePreview(logoPath);
        }

        /// <summary>
        /// Resolves the stored path through PathResolver and, when the file exists, decodes it for
        /// the preview. A missing file, an empty path or a decode error clears the preview instead.
        /// OnLoad caching reads the whole file during EndInit, so the file is not held open
        /// afterwards. Freeze makes the bitmap immutable.
        /// </summary>
        private void LoadImagePreview(string path)
        {
            if (PreviewImage == null) return;

            path = PathResolver.ResolvePath(path);
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                try
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(path);
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    // Decoding to 200 pixels wide, with the height scaled in proportion, keeps the
                    // preview bitmap small whatever the size of the source image.
                    bitmap.DecodePixelWidth = 200;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    PreviewImage.Source = bitmap;
                }
                catch
                {
                    PreviewImage.Source = null;
                }
            }
            else
            {
                PreviewImage.Source = null;
            }
        }

        private void SetHotkeyCombo(ComboBox combo, string hotkey)
        {
            // Maps a stored hotkey to the combo text that represents it. The first match wins.
            // A value not listed falls back to the Text582 display, which is the one paired with
            // Text478.
            var displayByValue = new (string Value, string Display)[]
            {
                (StringTable.Text478(), StringTable.Text582()),
                (StringTable.Text394(), StringTable.Text583()),
                (StringTable.Text560(), StringTable.Text560()),
                (StringTable.Text561(), StringTable.Text585()),
                (StringTable.Text562(), StringTable.Text562()),
                (StringTable.Text563(), StringTable.Text586()),
                (StringTable.Text564(), StringTable.Text564()),
                (StringTable.Text565(), StringTable.Text587()),
                (StringTable.Text566(), StringTable.Text566()),
                (StringTable.Text567(), StringTable.Text588()),
                (StringTable.Text568(), StringTable.Text568()),
                (StringTable.Text569(), StringTable.Text589()),
                (StringTable.Text570(), StringTable.Text570()),
                (StringTable.Text571(), StringTable.Text590()),
                (StringTable.Text572(), StringTable.Text572()),
                (StringTable.Text573(), StringTable.Text591()),
                (StringTable.Text574(), StringTable.Text574()),
                (StringTable.Text575(), StringTable.Text592()),
                (StringTable.Text576(), StringTable.Text576()),
                (StringTable.Text577(), StringTable.Text593()),
                (StringTable.Text578(), StringTable.Text584()),
                (StringTable.Text579(), StringTable.Text579()),
                (StringTable.Text580(), StringTable.Text580()),
                (StringTable.Text581(), StringTable.Text581()),
                ("A", StringTable.Text594()),
                ("B", StringTable.Text595()),
                ("C", StringTable.Text596()),
                ("D", StringTable.Text597()),
                ("E", StringTable.Text598()),
                ("S", StringTable.Text599()),
                ("W", StringTable.Text600())
            };

            string expectedDisplay = StringTable.Text582();
            // For example, a stored "A" stops at the ("A", Text594) entry. The == comparison is
            // ordinal and case-sensitive, so a stored "a" gets the fallback display.
            foreach (var (value, display) in displayByValue)
            {
                if (hotkey == value)
                {
                    expectedDisplay = display;
                    break;
                }
            }

            // Items are matched by their Content text. If the expected display is not among them,
            // index 0 is chosen, which is the Text582 item because the constructor adds it first.
            for (int i = 0; i < combo.Items.Count; i++)
            {
                if (combo.Items[i] is System.Windows.Controls.ComboBoxItem item && item.Content?.ToString() == expectedDisplay)
                {
                    combo.SelectedIndex = i;
                    return;
                }
            }
            combo.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads the selected item's text and returns the stored value paired with it. When nothing
        /// is selected, the text defaults to Text582, which maps to Text478.
        /// </summary>
        private string GetHotkeyValue(ComboBox combo)
        {
            string selected = (combo.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? StringTable.Text582();

            // This is the reverse of the table in SetHotkeyCombo. A hotkey added to one
            // table needs its pair in the other, or the choice will not reload as the same combo
            // item after a save.
            var valueByDisplay = new (string Display, string Value)[]
            {
                (StringTable.Text582(), StringTable.Text478()),
                (StringTable.Text583(), StringTable.Text394()),
                (StringTable.Text560(), StringTable.Text560()),
                (StringTable.Text562(), StringTable.Text562()),
                (StringTable.Text564(), StringTable.Text564()),
                (StringTable.Text566(), StringTable.Text566()),
                (StringTable.Text568(), StringTable.Text568()),
                (StringTable.Text570(), StringTable.Text570()),
                (StringTable.Text572(), StringTable.Text572()),
                (StringTable.Text574(), StringTable.Text574()),
                (StringTable.Text576(), StringTable.Text576()),
                (StringTable.Text579(), StringTable.Text579()),
                (StringTable.Text580(), StringTable.Text580()),
                (StringTable.Text581(), StringTable.Text581()),
                (StringTable.Text584(), StringTable.Text578()),
                (StringTable.Text585(), StringTable.Text561()),
                (StringTable.Text586(), StringTable.Text563()),
                (StringTable.Text587(), StringTable.Text565()),
                (StringTable.Text588(), StringTable.Text567()),
                (StringTable.Text589(), StringTable.Text569()),
                (StringTable.Text590(), StringTable.Text571()),
                (StringTable.Text591(), StringTable.Text573()),
                (StringTable.Text592(), StringTable.Text575()),
                (StringTable.Text593(), StringTable.Text577()),
                (StringTable.Text594(), StringTable.Text601()),
                (StringTable.Text595(), StringTable.Text602()),
                (StringTable.Text596(), StringTable.Text603()),
                (StringTable.Text597(), StringTable.Text604()),
                (StringTable.Text598(), StringTable.Text605()),
                (StringTable.Text599(), StringTable.Text606()),
                (StringTable.Text600(), StringTable.Text607())
            };

            foreach (var (display, value) in valueByDisplay)
            {
                if (selected == display)
                    return value;
            }
            // This is reached only for a display that is not in the table, and returns the same
            // value as the Text582 item.
            return StringTable.Text478();
        }

        /// <summary>
        /// Produces a label for a path. A null or empty path gives the Text494 placeholder. A path
        /// of up to 50 characters is returned unchanged. A longer path keeps only its last 47
        /// characters behind the Text608 prefix: an 80-character path keeps characters 33 to 79.
        /// </summary>
        private string GetShortPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return StringTable.Text494();
            if (path.Length <= 50)
                return path;
            return StringTable.Text608() + path.Substring(path.Length - 47);
        }

        #endregion

        #region 奖项管理

        /// <summary>
        /// Opens the editor with no prize and false. Only an OK result (true) inserts a row through
        /// Text609, logs the name and counts, and reloads the grid. A cancelled dialog changes
        /// nothing.
        /// </summary>
        private void AddPrize_Click(object sender, RoutedEventArgs e)
        {
            var editWindow = new PrizeEditWindow(null, false) { Owner = this };
            if (editWindow.ShowDialog() == true)
            {
                var db = SettingsDatabase.Instance;
                // The sort value is the number of prizes loaded before the insert, so with four
                // prizes in the list the new one gets 4.
                db.ExecuteUpdate(
                    StringTable.Text609(),
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        [StringTable.StringAt177()] = editWindow.PrizeName,
                        [StringTable.Text610()] = editWindow.WinnerCount,
                        [StringTable.Text611()] = editWindow.DrawPerRound,
                        [StringTable.Text612()] = editWindow.ScrollCount,
                        [StringTable.Text613()] = editWindow.DisplayColumns,
                        [StringTable.Text614()] = editWindow.ScrollEffect,
                        [StringTable.Text615()] = editWindow.DrawScope,
                        [StringTable.Text616()] = editWindow.PrizeDescription,
                        [StringTable.Text617()] = editWindow.PrizeImagePath,
                        [StringTable.StringAt180()] = prizeList.Count
                    });
                db.LogEvent(StringTable.Text618(), StringTable.Text619() + editWindow.PrizeName + StringTable.Text620() + editWindow.WinnerCount + StringTable.Text621()
                    + editWindow.DrawPerRound + StringTable.StringAt317());
                LoadPrizeData();
            }
        }

        /// <summary>
        /// Edits the selected grid row in the editor and updates that row by prize.Id. With no
        /// selection, a warning is shown instead.
        /// </summary>
        private void EditPrize_Click(object sender, RoutedEventArgs e)
        {
            if (PrizeGrid.SelectedItem is PrizeDisplay prize)
            {
                var editWindow = new PrizeEditWindow(prize, true) { Owner = this };
                if (editWindow.ShowDialog() == true)
                {
                    var db = SettingsDatabase.Instance;
                    db.ExecuteUpdate(
                        StringTable.Text622(),
                        new System.Collections.Generic.Dictionary<string, object>
                        {
                            [StringTable.StringAt175()] = prize.Id,
                            [StringTable.StringAt177()] = editWindow.PrizeName,
                            [StringTable.Text610()] = editWindow.WinnerCount,
                            [StringTable.Text611()] = editWindow.DrawPerRound,
                            [StringTable.Text612()] = editWindow.ScrollCount,
                            [StringTable.Text613()] = editWindow.DisplayColumns,
                            [StringTable.Text614()] = editWindow.ScrollEffect,
                            [StringTable.Text615()] = editWindow.DrawScope,
                            [StringTable.Text616()] = editWindow.PrizeDescription,
                            [StringTable.Text617()] = editWindow.PrizeImagePath
                        });
                    // The old name and counts come from the in-memory row object, and the new ones
                    // come from the dialog. Both are available here because the grid is reloaded
                    // only after this log call.
                    db.LogEvent(StringTable.Text623(), StringTable.Text624() + prize.Id + StringTable.Text625() + prize.Name + StringTable.Text620() + prize.WinnerCount + StringTable.Text621() + prize.DrawPerRound + StringTable.Text626() + StringTable.Text627() + editWindow.PrizeName + StringTable.Text620() + editWindow.WinnerCount + StringTable.Text621() + editWindow.DrawPerRound + StringTable.Text628());
                    LoadPrizeData();
                }
            }
            else
            {
                MessageBox.Show(StringTable.Text629(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void PrizeGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click reuses the edit path, so a double-click with no selected row shows
            // the same warning.
            EditPrize_Click(sender, e);
        }

        /// <summary>
        /// Deletes the selected prize by Id after a Yes answer. The log call reads the name and
        /// counts from the row object still held in memory, and the grid is then reloaded.
        /// </summary>
        private void DeletePrize_Click(object sender, RoutedEventArgs e)
        {
            if (PrizeGrid.SelectedItem is PrizeDisplay prize)
            {
                var result = MessageBox.Show(StringTable.Text630(), StringTable.StringAt142(), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    var db = SettingsDatabase.Instance;
                    db.ExecuteUpdate(StringTable.Text631(), new System.Collections.Generic.Dictionary<string, object> { [StringTable.StringAt175()] = prize.Id });
                    db.LogEvent(StringTable.Text632(), StringTable.Text633() + prize.Name + StringTable.Text620() + prize.WinnerCount + StringTable.Text621() + prize.DrawPerRound + StringTable.Text634() + prize.Id + StringTable.StringAt382());
                    LoadPrizeData();
                }
            }
            else
            {
                MessageBox.Show(StringTable.Text635(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        #region 文件选择与播放

        /// <summary>
        /// Each of the three browse handlers passes the same setting key that the constructor put
        /// on the matching play and clear buttons. This keeps browse, play and clear working on one
        /// setting.
        /// </summary>
        private void BrowseFileOne_Click(object sender, RoutedEventArgs e)
        {
            SelectSoundFile(StringTable.StringAt352(), PathTextOne);
        }

        private void BrowseFileTwo_Click(object sender, RoutedEventArgs e)
        {
            SelectSoundFile(StringTable.StringAt356(), PathTextTwo);
        }

        private void BrowseFileThree_Click(object sender, RoutedEventArgs e)
        {
            SelectSoundFile(StringTable.Text433(), PathTextThree);
        }

        /// <summary>
        /// Reads the setting key from the clicked button's Tag, resolves the stored path and plays
        /// it. An empty or missing file shows an information box and plays nothing. Errors from
        /// opening or playing are reported in an error box.
        /// </summary>
        private void PlayFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Button button) || !(button.Tag is string key))
                    return;

                string path = PathResolver.ResolvePath(SettingsDatabase.Instance.GetSetting(key, StringTable.StringAt4()));
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    MessageBox.Show(StringTable.Text508(), StringTable.Text509(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The previous player is stopped and closed first, so only one sound plays at a
                // time.
                StopPlayback();
                mediaPlayer = new MediaPlayer();
                mediaPlayer.Open(new Uri(path));
                // When the media ends, the player is stopped. It stays in the field until the next
                // StopPlayback.
                mediaPlayer.MediaEnded += (s, args) => ((MediaPlayer)s).Stop();
                mediaPlayer.Play();
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.Text636() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Stops playback first, since the sound being cleared may be the one playing. It then
        /// stores StringAt4 under the key from the button's Tag and resets the label that belongs
        /// to that key.
        /// </summary>
        private void ClearFile_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button) || !(button.Tag is string key))
                return;

            StopPlayback();
            SettingsDatabase.Instance.SetSetting(key, StringTable.StringAt4());

            // A key not in this chain gives null, and then no label is updated.
            TextBlock displayText = key == StringTable.StringAt352() ? PathTextOne
                : key == StringTable.StringAt356() ? PathTextTwo
                : key == StringTable.Text433() ? PathTextThree
                : key == StringTable.StringAt291() ? PathTextFour
                : null;
            if (displayText != null)
                displayText.Text = StringTable.Text494();

            // Only the logo key also blanks the image preview.
            if (key == StringTable.StringAt291() && PreviewImage != null)
                PreviewImage.Source = null;
        }

        /// <summary>
        /// Any error from Stop or Close is swallowed, so the field is always set back to null.
        /// </summary>
        private void StopPlayback()
        {
            try
            {
                mediaPlayer?.Stop();
                mediaPlayer?.Close();
            }
            catch { }
            mediaPlayer = null;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stops and closes the player so that a sound does not keep playing after the window
            // has closed.
            StopPlayback();
            base.OnClosed(e);
        }

        /// <summary>
        /// Lets the user pick a file and stores the imported path under settingKey right away,
        /// without waiting for SaveSettings_Click. Cancelling the dialog leaves the setting and the
        /// label unchanged.
        /// </summary>
        private void SelectSoundFile(string settingKey, TextBlock displayText)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = StringTable.StringAt75(),
                Title = StringTable.Text507()
            };

            if (dialog.ShowDialog() == true)
            {
                // The stored value is whatever ImportFile returns, not the picked file path.
                // Sound files use Tier.Basic, while the logo uses Tier.Standard.
                var relativePath = PathResolver.ImportFile(dialog.FileName, Tier.Basic);
                SettingsDatabase.Instance.SetSetting(settingKey, relativePath);
                // The label shows the stored (returned) path, shortened by GetShortPath.
                displayText.Text = GetShortPath(relativePath);
            }
        }

        /// <summary>
        /// Picks a logo image, imports it, stores the returned path under the logo key, and
        /// refreshes both the label and the preview. LoadImagePreview resolves the returned path
        /// again through PathResolver.
        /// </summary>
        private void SelectLogoImage_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = StringTable.StringAt73(),
                Title = StringTable.StringAt74()
            };

            if (dialog.ShowDialog() == true)
            {
                var relativePath = PathResolver.ImportFile(dialog.FileName, Tier.Standard);
                SettingsDatabase.Instance.SetSetting(StringTable.StringAt291(), relativePath);
                PathTextFour.Text = GetShortPath(relativePath);
                LoadImagePreview(relativePath);
            }
        }

        #endregion

        #region 显示模式切换与保存

        /// <summary>
        /// The custom size panel is visible only when the display mode index is 1. The null check
        /// covers calls made before CustomSizePanel is assigned.
        /// </summary>
        private void UpdateCustomSizePanel()
        {
            if (CustomSizePanel == null) return;
            CustomSizePanel.Visibility = (DisplayModeCombo.SelectedIndex == 1)
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DisplayModeCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateCustomSizePanel();
        }

        private void SizeBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void EffectParams_Click(object sender, RoutedEventArgs e)
        {
            // The dialog's result is not used.
            var win = new EffectParamsWindow();
            win.ShowDialog();
        }

        /// <summary>
        /// Writes every control on the settings page back to storage in one pass, then confirms
        /// with a message. Prizes, sounds and the logo are not part of this pass, because their own
        /// handlers have already saved them.
        /// </summary>
        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            var db = SettingsDatabase.Instance;

            db.SetSetting(StringTable.StringAt287(), FirstSettingBox.Text);
            db.SetSetting(StringTable.StringAt288(), SecondSettingBox.Text);
            db.SetSetting(StringTable.StringAt24(), DisplayIndexCombo.SelectedIndex.ToString());
            // The mode is stored as the index text, while LoadSettings selects index 1 only when
            // the stored value equals StringAt26.
            db.SetSetting(StringTable.StringAt282(), DisplayModeCombo.SelectedIndex.ToString());
            // A width that parses is raised to at least 400, and one that does not parse becomes
            // 1280. For example, "250" is stored as 400 and "abc" as 1280. The height works the
            // same way with a minimum of 300 and a fallback of 800.
            db.SetSetting(StringTable.StringAt283(), (int.TryParse(WidthBox.Text, out int w) ? Math.Max(400, w) : 1280).ToString());
            db.SetSetting(StringTable.StringAt285(), (int.TryParse(HeightBox.Text, out int h) ? Math.Max(300, h) : 800).ToString());
            // Each bool? becomes "true" or "false" in lowercase. An indeterminate (null) state is
            // stored as "false".
            db.SetSetting(StringTable.StringAt369(), (Option1Check.IsChecked ?? false).ToString().ToLower());
            db.SetSetting(StringTable.StringAt353(), (Option2Check.IsChecked ?? false).ToString().ToLower());
            db.SetSetting(StringTable.StringAt354(), (Option3Check.IsChecked ?? false).ToString().ToLower());
            db.SetSetting(StringTable.StringAt127(), (Option4Check.IsChecked ?? false).ToString().ToLower());
            db.SetSetting(StringTable.StringAt290(), (Option5Check.IsChecked ?? false).ToString().ToLower());
            db.SetSetting(StringTable.StringAt0(), (Option8Check.IsChecked ?? false).ToString().ToLower());
            db.SetSetting(StringTable.StringAt3(), SecretBox.Password);
            db.SetSetting(StringTable.Text393(), GetHotkeyValue(PrimaryScopeCombo));
            db.SetSetting(StringTable.Text395(), GetHotkeyValue(SecondaryScopeCombo));
            db.SetSetting(StringTable.Text556(), (Option6Check.IsChecked ?? false).ToString().ToLower());
            // Negative numbers are stored as 0. Text that does not parse stores the same value
            // that LoadSettings uses when the setting is missing.
            db.SetSetting(StringTable.Text557(), int.TryParse(NumberBoxOne.Text, out int sd) ? Math.Max(0, sd).ToString() : StringTable.StringAt38());
            db.SetSetting(StringTable.Text558(), int.TryParse(NumberBoxTwo.Text, out int rd) ? Math.Max(0, rd).ToString() : StringTable.Text484());
            db.SetSetting(StringTable.Text559(), (Option7Check.IsChecked ?? false).ToString().ToLower());

            MessageBox.Show(StringTable.Text637(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion
    }
}
