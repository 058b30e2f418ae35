/*
 * Edits the candidate list kept in the settings database: rows are loaded into an in-memory
 * collection, changed there by grid edits, adds, deletions, imports from text, spreadsheet and
 * image folders, number generation, shuffling, de-duplication and padding, and written back only
 * on save. Unsaved items carry Id -1, while stored rows keep positive ids, and the ids of removed
 * stored rows wait in a pending deletion list. Each mutating handler sets the modification flag,
 * then calls ApplyFilter and UpdateStatusText so the grid and status line follow the collection.
 * Saving runs deletions, inserts and updates in one transaction and reloads from the database,
 * which clears all pending state.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Carousel;
using ClosedXML.Excel;
using App.Text;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;

namespace TelsaTo.WPF.Views;

public partial class CandidateWindow : Window
{
    /// <summary>
    /// The working list the user edits; it is the only source for saves, and the grid shows either
    /// it or a filtered copy holding the same item objects.
    /// </summary>
    private readonly ObservableCollection<MediaItem> _candidates = new();
    /// <summary>
    /// Ids of stored rows removed since the last load or save; only positive ids are added, and
    /// duplicates are collapsed with Distinct at save time.
    /// </summary>
    private readonly List<int> _deletedIds = new();
    /// <summary>
    /// Name lookup for the Excel and image imports; those imports rebuild it from the working list
    /// first, because edits and deletions leave it stale.
    /// </summary>
    private readonly HashSet<string> _existingNames = new();
    /// <summary>
    /// Set by every change and cleared only by a load; it picks the status suffix and makes closing
    /// ask whether to save.
    /// </summary>
    private bool _hasModifications;
    /// <summary>
    /// True only inside LoadCandidates, so filter and edit handlers raised while the grid is
    /// rebound return early.
    /// </summary>
    private bool _isLoading;
    private bool _isSaving;
    /// <summary>
    /// Stays false until InitializeComponent returns, so handlers raised while the XAML is built
    /// return before the controls they use exist.
    /// </summary>
    private bool _isWindowReady;

    /// <summary>
    /// The order matters: the icon is set first, the ready flag is set after the controls exist,
    /// the group checkbox state is set before loading, and loading then applies the column
    /// visibility.
    /// </summary>
    public CandidateWindow()
    {
        Icon = AppIcon.Source;
        InitializeComponent();
        _isWindowReady = true;
        InitializeGroupColumnVisibility();
        LoadCandidates();
    }

    /// <summary>
    /// The checkbox is shown and checked only when the stored setting equals the expected value;
    /// any failure reading the setting is swallowed and the XAML defaults stay.
    /// </summary>
    private void InitializeGroupColumnVisibility()
    {
        try
        {
            // The second argument is the default returned when the setting is absent.
            var dbType = SettingsDatabase.Instance.GetSetting(StringTable.StringAt127(), StringTable.StringAt1());
            var showGroup = dbType == StringTable.StringAt2();
            GroupCheckBox.IsChecked = showGroup;
            GroupCheckBox.Visibility = showGroup ? Visibility.Visible : Visibility.Collapsed;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Replaces all in-memory state with the database contents, so unsaved items and pending
    /// deletions are discarded; a failure shows an error and leaves the lists as far as they were
    /// filled.
    /// </summary>
    private void LoadCandidates()
    {
        _isLoading = true;
        try
        {
            // Null is passed as the parameter set because the query takes no parameters.
            var table = SettingsDatabase.Instance.QueryDataTable(StringTable.StringAt128(), null);
            _candidates.Clear();
            _deletedIds.Clear();
            _existingNames.Clear();

            // A drawn flag is true only when the stored value is exactly 1; a null name, group or
            // image path becomes the default string instead of null.
            foreach (DataRow row in table.Rows)
            {
                var candidate = new MediaItem
                {
                    Id = Convert.ToInt32(row[StringTable.StringAt129()]),
                    Name = row[StringTable.StringAt130()]?.ToString() ?? StringTable.StringAt4(),
                    GroupName = row[StringTable.StringAt131()]?.ToString() ?? StringTable.StringAt4(),
                    ImagePath = row[StringTable.StringAt132()]?.ToString() ?? StringTable.StringAt4(),
                    IsDrawn = Convert.ToInt32(row[StringTable.StringAt133()]) == 1,
                    SortOrder = Convert.ToInt32(row[StringTable.StringAt134()])
                };
                _candidates.Add(candidate);
                _existingNames.Add(candidate.Name);
            }

            // Clearing ItemsSource first forces the grid to rebind even when the same collection
            // is assigned again.
            CandidateGrid.ItemsSource = null;
            CandidateGrid.ItemsSource = _candidates;
            _hasModifications = false;
            UpdateStatusText();
            UpdateGroupColumnVisibility();
        }
        catch (Exception ex)
        {
            MessageBox.Show(StringTable.StringAt135() + ex.Message, StringTable.StringAt14(),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// The count shown is the whole working list, not the filtered view, and the suffix depends on
    /// whether changes are pending.
    /// </summary>
    private void UpdateStatusText()
    {
        if (StatusText != null)
            StatusText.Text = _hasModifications
                ? $"{StringTable.StringAt136()}{_candidates.Count}{StringTable.StringAt138()}"
                : $"{StringTable.StringAt136()}{_candidates.Count}{StringTable.StringAt137()}";
    }

    /// <summary>
    /// The group column is visible only while the checkbox is checked, and it is collapsed when the
    /// checkbox is unchecked or indeterminate.
    /// </summary>
    private void UpdateGroupColumnVisibility()
    {
        if (CandidateGrid != null && GroupColumn != null)
        {
            GroupColumn.Visibility = GroupCheckBox.IsChecked == true
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isLoading || !_isWindowReady)
            return;
        ApplyFilter();
    }

    private void ChkMultiGroup_CheckedChanged(object sender, RoutedEventArgs e)
    {
        if (_isLoading || !_isWindowReady)
            return;
        UpdateGroupColumnVisibility();
        ApplyFilter();
    }

    /// <summary>
    /// Rebinds the grid to a new list on every call, even when the filter is empty, so items added
    /// to or removed from the working list appear only after this runs.
    /// </summary>
    private void ApplyFilter()
    {
        if (_isLoading || !_isWindowReady)
            return;

        // Surrounding spaces are ignored, and an empty or missing box means no filter.
        var filter = SearchTextBox?.Text?.Trim() ?? StringTable.StringAt4();
        IEnumerable<MediaItem> filtered = _candidates;

        // An item matches when the text appears in its name or its group name, using the default
        // case-sensitive comparison; for example the filter "A1" matches "A10" but not "a10".
        if (!string.IsNullOrEmpty(filter))
            filtered = filtered.Where(c =>
                c.Name.Contains(filter) || c.GroupName.Contains(filter));

        CandidateGrid.ItemsSource = null;
        CandidateGrid.ItemsSource = filtered.ToList();
    }

    /// <summary>
    /// Any cell edit marks the list modified, even if the value ends unchanged, because the edit
    /// goes straight into the shared item object.
    /// </summary>
    private void DataGridCandidates_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (!_isLoading && _isWindowReady)
        {
            _hasModifications = true;
            UpdateStatusText();
        }
    }

    /// <summary>
    /// The dialog is told whether group entry applies, and the new item takes the next index as its
    /// sort order, for example 5 when four items exist.
    /// </summary>
    private void BtnAddCandidate_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AddCandidateWindow(GroupCheckBox.IsChecked == true)
        {
            Owner = this
        };

        if (dialog.ShowDialog() == true)
        {
            // Id -1 marks the item as new, so the save inserts it instead of updating it.
            _candidates.Add(new MediaItem
            {
                Id = -1,
                Name = dialog.CandidateName,
                GroupName = dialog.GroupName,
                SortOrder = _candidates.Count
            });
            _hasModifications = true;
            ApplyFilter();
            UpdateStatusText();
        }
    }

    private void BtnDeleteSelected_Click(object sender, RoutedEventArgs e)
    {
        // Selected items come from the filtered view but are the same objects as in the working
        // list, so Remove finds them there.
        var selectedItems = CandidateGrid.SelectedItems.Cast<MediaItem>().ToList();
        if (selectedItems.Count == 0)
        {
            MessageBox.Show(StringTable.StringAt139(), StringTable.StringAt18(),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var result = MessageBox.Show(
            $"{StringTable.StringAt140()}{selectedItems.Count}{StringTable.StringAt141()}",
            StringTable.StringAt142(), MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (result == MessageBoxResult.Yes)
        {
            foreach (var candidate in selectedItems)
            {
                // Items never saved have no row, so only positive ids are queued for deletion.
                if (candidate.Id > 0) _deletedIds.Add(candidate.Id);
                _candidates.Remove(candidate);
            }

            _hasModifications = true;
            ApplyFilter();
            UpdateStatusText();
        }
    }

    /// <summary>
    /// Removes every item in the working list, not only the ones shown by the current filter.
    /// </summary>
    private void BtnDeleteAll_Click(object sender, RoutedEventArgs e)
    {
        if (_candidates.Count == 0)
        {
            MessageBox.Show(StringTable.StringAt143(), StringTable.StringAt18(),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var result = MessageBox.Show(
            $"{StringTable.StringAt144()}{_candidates.Count}{StringTable.StringAt145()}",
            StringTable.StringAt146(), MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result == MessageBoxResult.Yes)
        {
            // The ids are queued before the list is cleared, because clearing would lose them.
            foreach (var candidate in _candidates)
                if (candidate.Id > 0)
                    _deletedIds.Add(candidate.Id);

            _candidates.Clear();
            _hasModifications = true;
            ApplyFilter();
            UpdateStatusText();
        }
    }

    /// <summary>
    /// Reads one candidate name per line, skipping blank lines and names already in the list, and
    /// reports the count added even when it is zero.
    /// </summary>
    private void BtnImportTxt_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Filter = StringTable.StringAt147(),
            Title = StringTable.StringAt148()
        };

        if (dialog.ShowDialog() == true)
            try
            {
                // The file is read as UTF-8, and a read failure lands in the catch below with the
                // exception message.
                var lines = File.ReadAllLines(dialog.FileName, System.Text.Encoding.UTF8);
                var addedCount = 0;

                foreach (var line in lines)
                {
                    var name = line.Trim();
                    if (string.IsNullOrEmpty(name)) continue;
                    // The check runs against the growing list, so a name repeated within the file
                    // is added only once.
                    if (_candidates.Any(c => c.Name == name)) continue;

                    _candidates.Add(new MediaItem
                    {
                        Id = -1,
                        Name = name,
                        SortOrder = _candidates.Count
                    });
                    addedCount++;
                }

                if (addedCount > 0)
                {
                    _hasModifications = true;
                    ApplyFilter();
                    UpdateStatusText();
                }

                MessageBox.Show($"{StringTable.StringAt149()}{addedCount}{StringTable.StringAt150()}",
                    StringTable.StringAt151(), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.StringAt152() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
    }

    /// <summary>
    /// Errors from opening the workbook or reading cells are shown here, with the same message
    /// prefix as the text import.
    /// </summary>
    private void BtnImportExcel_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Filter = StringTable.StringAt153(),
            Title = StringTable.StringAt154()
        };

        if (dialog.ShowDialog() == true)
            try
            {
                ImportExcel(dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.StringAt152() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
    }

    /// <summary>
    /// Only the first worksheet is read, and the user picks the name column, the group column and
    /// the start row in a dialog that is given the sheet and its used column count.
    /// </summary>
    private void ImportExcel(string filePath)
    {
        var isMultiGroup = GroupCheckBox.IsChecked == true;

        using var workbook = new XLWorkbook(filePath);
        var worksheet = workbook.Worksheets.First();

        // RangeUsed returns null for a sheet with no used cells, so the import stops with a
        // warning.
        var usedRange = worksheet.RangeUsed();
        if (usedRange == null)
        {
            MessageBox.Show(StringTable.StringAt155(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var rowCount = usedRange.RowCount();
        var colCount = usedRange.ColumnCount();

        var colDialog = new ExcelColumnSelectionDialog(worksheet, colCount, isMultiGroup)
        {
            Owner = this
        };

        if (colDialog.ShowDialog() != true)
            return;

        var nameCol = colDialog.NameColumnIndex;
        var groupCol = colDialog.GroupColumnIndex;
        var startRow = colDialog.StartRow;

        // The lookup is rebuilt from the current list, and each accepted name is added to it, so
        // duplicates within the sheet are skipped as well.
        _existingNames.Clear();
        foreach (var c in _candidates)
        {
            _existingNames.Add(c.Name);
        }

        var addedCount = 0;
        // Rows run from the chosen start row up to the used range's row count, inclusive.
        for (var row = startRow; row <= rowCount; row++)
        {
            var name = worksheet.Cell(row, nameCol).GetString().Trim();
            var groupName = StringTable.StringAt4();
            // A group is read only in multi-group mode and only when the chosen group column index
            // is above 1; otherwise the default string is used.
            if (isMultiGroup && groupCol > 1)
                groupName = worksheet.Cell(row, groupCol).GetString().Trim();

            // Empty names, three fixed excluded values, and names already present are skipped.
            if (string.IsNullOrEmpty(name) || name == StringTable.StringAt156() || name == StringTable.StringAt157() ||
                name == StringTable.StringAt158() || _existingNames.Contains(name)) continue;

            _candidates.Add(new MediaItem
            {
                Id = -1,
                Name = name,
                GroupName = groupName,
                SortOrder = _candidates.Count
            });
            _existingNames.Add(name);
            addedCount++;
        }

        if (addedCount > 0)
        {
            _hasModifications = true;
            ApplyFilter();
            UpdateStatusText();
        }

        MessageBox.Show($"{StringTable.StringAt159()}{addedCount}{StringTable.StringAt150()}",
            StringTable.StringAt151(), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Each image in the chosen folder becomes a candidate named after its file name without
    /// extension, with an image path from PathResolver.
    /// </summary>
    private void BtnImportImages_Click(object sender, RoutedEventArgs e)
    {
        var folderDialog = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = StringTable.StringAt160()
        };

        if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            var imageExtensions = new[]
            {
                StringTable.StringAt161(), StringTable.StringAt162(), StringTable.StringAt163(),
                StringTable.StringAt164(), StringTable.StringAt165()
            };

            // Directory.GetFiles without a search option lists only the top folder, and the
            // extension is lowercased so ".PNG" and ".png" compare alike.
            var imageFiles = Directory.GetFiles(folderDialog.SelectedPath)
                .Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLower())).ToList();

            var addedCount = 0;
            // The lookup is rebuilt from the current list so names added by earlier steps count as
            // existing.
            _existingNames.Clear();
            foreach (var c in _candidates)
            {
                _existingNames.Add(c.Name);
            }

            foreach (var imgFile in imageFiles)
            {
                var name = Path.GetFileNameWithoutExtension(imgFile);
                if (_existingNames.Contains(name)) continue;

                // Only files whose name is new reach this call, so skipped files are never passed
                // to PathResolver.
                var imagePath = PathResolver.ImportFile(imgFile, Tier.Premium);
                _candidates.Add(new MediaItem
                {
                    Id = -1,
                    Name = name,
                    ImagePath = imagePath,
                    SortOrder = _candidates.Count
                });
                _existingNames.Add(name);
                addedCount++;
            }

            if (addedCount > 0)
            {
                _hasModifications = true;
                ApplyFilter();
                UpdateStatusText();
            }

            MessageBox.Show($"{StringTable.StringAt149()}{addedCount}{StringTable.StringAt166()}",
                StringTable.StringAt151(), MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Generates zero-padded number names over an inclusive range, skipping listed numbers, numbers
    /// containing an excluded digit, and names already present.
    /// </summary>
    private void BtnBatchGenerate_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new NumberGenerateWindow { Owner = this };
        if (dialog.ShowDialog() == true)
        {
            var addedCount = 0;
            for (var i = dialog.StartNumber; i <= dialog.EndNumber; i++)
            {
                if (dialog.ExcludeNumbers.Contains(i)) continue;
                // The digit test is textual: with excluded digit 4, the numbers 4, 14 and 40 to 49
                // are all skipped.
                if (dialog.ExcludeDigit.HasValue && i.ToString().Contains(dialog.ExcludeDigit.Value.ToString())) continue;

                // Padding width is the digit count of the end number; for a range of 1 to 120, 7
                // becomes "007" and 120 stays "120".
                var name = i.ToString().PadLeft(dialog.EndNumber.ToString().Length, '0');
                if (_candidates.Any(c => c.Name == name)) continue;

                _candidates.Add(new MediaItem
                {
                    Id = -1,
                    Name = name,
                    SortOrder = _candidates.Count
                });
                addedCount++;
            }

            if (addedCount > 0)
            {
                _hasModifications = true;
                ApplyFilter();
                UpdateStatusText();
            }

            MessageBox.Show($"{StringTable.StringAt167()}{addedCount}{StringTable.StringAt168()}",
                StringTable.StringAt169(), MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// The new order is written into each item's sort order as 0 to n-1, and the collection is
    /// refilled in that order.
    /// </summary>
    private void BtnShuffle_Click(object sender, RoutedEventArgs e)
    {
        var random = new Random();
        // Sorting by a random key per item gives a random permutation; Random is seeded anew each
        // click.
        var shuffled = _candidates.OrderBy(_ => random.Next()).ToList();
        for (var i = 0; i < shuffled.Count; i++) shuffled[i].SortOrder = i;

        _candidates.Clear();
        foreach (var item in shuffled) _candidates.Add(item);
        _hasModifications = true;
        ApplyFilter();
        UpdateStatusText();
    }

    /// <summary>
    /// Keeps the first item of each exact, case-sensitive name in list order and drops later ones.
    /// </summary>
    private void BtnRemoveDuplicates_Click(object sender, RoutedEventArgs e)
    {
        var countBefore = _candidates.Count;
        var uniqueCandidates = _candidates
            .GroupBy(c => c.Name)
            .Select(g => g.First())
            .ToList();

        // The stored rows dropped here are deleted by the next save, as in the delete handlers.
        foreach (var candidate in _candidates.Except(uniqueCandidates))
            if (candidate.Id > 0)
                _deletedIds.Add(candidate.Id);

        _candidates.Clear();
        foreach (var candidate in uniqueCandidates)
        {
            _candidates.Add(candidate);
        }

        var removedCount = countBefore - _candidates.Count;
        _hasModifications = true;
        ApplyFilter();
        UpdateStatusText();
        MessageBox.Show($"{StringTable.StringAt170()}{removedCount}{StringTable.StringAt171()}",
            StringTable.StringAt169(), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Pads every name on the right with ideographic spaces up to the longest name's length; for
    /// "Al" and "Bobby" the longest is 5, so "Al" gains three U+3000 characters and "Bobby" is
    /// unchanged.
    /// </summary>
    private void BtnRemoveEndSpaces_Click(object sender, RoutedEventArgs e)
    {
        if (_candidates.Count == 0) return;

        // An empty list returns early, because Max would throw on no items.
        var maxLength = _candidates.Max(c => c.Name.Length);
        foreach (var candidate in _candidates)
        {
            candidate.Name = candidate.Name.PadRight(maxLength, '\u3000');
        }

        _hasModifications = true;
        ApplyFilter();
        UpdateStatusText();
        MessageBox.Show($"{StringTable.StringAt172()}{maxLength}{StringTable.StringAt173()}",
            StringTable.StringAt169(), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// async void is used because an event handler cannot return a Task, so exceptions are handled
    /// inside SaveAsync.
    /// </summary>
    private async void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        await SaveAsync();
    }

    /// <summary>
    /// Saves off the UI thread while the editing buttons and the grid are locked, then reloads and
    /// reports the insert, update and delete counts.
    /// </summary>
    private async Task SaveAsync()
    {
        // The flag blocks a second save, async or synchronous, while one is running.
        if (_isSaving)
            return;

        _isSaving = true;

        // The grid's read-only state is remembered so the finally block restores it instead of
        // forcing it editable.
        var originalIsReadOnly = CandidateGrid.IsReadOnly;

        ButtonPanel.IsEnabled = false;
        SaveButton.IsEnabled = false;
        TextImportButton.IsEnabled = false;
        ExcelImportButton.IsEnabled = false;
        FolderImportButton.IsEnabled = false;
        CandidateGrid.IsReadOnly = true;

        Cursor = Cursors.Wait;
        StatusText.Text = StringTable.GetString1206();

        try
        {
            // Snapshots are taken on the UI thread, so the background work never touches the
            // observable collection or the pending list.
            var deletedIds = _deletedIds.Distinct().ToList();
            var candidates = _candidates.ToList();
            var dm = SettingsDatabase.Instance;

            // The await resumes on the UI thread, so the code after it can touch controls.
            var result = await Task.Run(() => SaveChangesToDatabase(dm, deletedIds, candidates));

            // Cleared only after the database work succeeds, so a failed save keeps the pending
            // deletions for a retry.
            _deletedIds.Clear();
            _hasModifications = false;

            // The reload replaces new items' -1 ids with the ids stored for them, so a second save
            // updates instead of inserting again.
            LoadCandidates();

            dm.LogEvent(StringTable.StringAt182(),
                $"{StringTable.StringAt183()}{result.Item1}{StringTable.StringAt184()}{result.Item2}{StringTable.StringAt185()}{result.Item3}{StringTable.StringAt186()}{candidates.Count}{StringTable.StringAt187()}");

            MessageBox.Show(
                $"{StringTable.StringAt188()}{result.Item1}{StringTable.StringAt184()}{result.Item2}{StringTable.StringAt185()}{result.Item3}{StringTable.StringAt189()}",
                StringTable.StringAt190(), MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(StringTable.StringAt191() + ex.Message, StringTable.StringAt14(),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // Controls are re-enabled on success and failure alike, and the status text reflects
            // whatever modification state remains.
            _isSaving = false;
            ButtonPanel.IsEnabled = true;
            SaveButton.IsEnabled = true;
            TextImportButton.IsEnabled = true;
            ExcelImportButton.IsEnabled = true;
            FolderImportButton.IsEnabled = true;
            CandidateGrid.IsReadOnly = originalIsReadOnly;
            Cursor = null;
            UpdateStatusText();
        }
    }

    /// <summary>
    /// Returns the counts as (inserted, updated, deleted), and the callers read them in that order
    /// as Item1, Item2 and Item3.
    /// </summary>
    private static (int, int, int) SaveChangesToDatabase(
        SettingsDatabase dm,
        List<int> deletedIds,
        List<MediaItem> candidates)
    {
        var deletedCount = 0;
        var insertedCount = 0;
        var updatedCount = 0;

        // The connection and the transaction are disposed on return or throw, and the transaction
        // is committed only at the end.
        using var conn = dm.OpenConnection();
        using var transaction = conn.BeginTransaction();

        // Deletions run first and are counted per id sent, whether or not a row matched.
        foreach (var id in deletedIds)
        {
            dm.ExecuteWithParams(conn, StringTable.StringAt174(),
                new Dictionary<string, object> { { StringTable.StringAt175(), id } });
            deletedCount++;
        }

        // Any item with an id of zero or less is inserted, and every other item is updated by id
        // with its current name, group, image path and sort order.
        foreach (var candidate in candidates)
        {
            if (candidate.Id <= 0)
            {
                dm.ExecuteWithParams(conn, StringTable.StringAt176(), new Dictionary<string, object>
                {
                    { StringTable.StringAt177(), candidate.Name },
                    { StringTable.StringAt178(), candidate.GroupName },
                    { StringTable.StringAt179(), candidate.ImagePath },
                    { StringTable.StringAt180(), candidate.SortOrder }
                });
                insertedCount++;
            }
            else
            {
                dm.ExecuteWithParams(conn, StringTable.StringAt181(), new Dictionary<string, object>
                {
                    { StringTable.StringAt175(), candidate.Id },
                    { StringTable.StringAt177(), candidate.Name },
                    { StringTable.StringAt178(), candidate.GroupName },
                    { StringTable.StringAt179(), candidate.ImagePath },
                    { StringTable.StringAt180(), candidate.SortOrder }
                });
                updatedCount++;
            }
        }

        // An exception in any statement skips this commit, so none of the batch is committed.
        transaction.Commit();
        return (insertedCount, updatedCount, deletedCount);
    }

    /// <summary>
    /// Synchronous form of SaveAsync for the closing path, which must know the result before it
    /// decides whether the window may close.
    /// </summary>
    private void SaveChanges()
    {
        if (_isSaving)
            return;

        _isSaving = true;

        try
        {
            var deletedIds = _deletedIds.Distinct().ToList();
            var candidates = _candidates.ToList();
            var dm = SettingsDatabase.Instance;

            // Runs on the UI thread, so the window does not respond until the transaction
            // finishes.
            var result = SaveChangesToDatabase(dm, deletedIds, candidates);

            _deletedIds.Clear();
            _hasModifications = false;

            LoadCandidates();

            dm.LogEvent(StringTable.StringAt182(),
                $"{StringTable.StringAt183()}{result.Item1}{StringTable.StringAt184()}{result.Item2}{StringTable.StringAt185()}{result.Item3}{StringTable.StringAt186()}{candidates.Count}{StringTable.StringAt187()}");

            MessageBox.Show(
                $"{StringTable.StringAt188()}{result.Item1}{StringTable.StringAt184()}{result.Item2}{StringTable.StringAt185()}{result.Item3}{StringTable.StringAt189()}",
                StringTable.StringAt190(), MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(StringTable.StringAt191() + ex.Message, StringTable.StringAt14(),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            _isSaving = false;
            UpdateStatusText();
        }
    }

    /// <summary>
    /// Asks only when changes are pending: Yes saves first, No closes and discards them, and Cancel
    /// keeps the window open.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        if (_hasModifications)
        {
            var result = MessageBox.Show(StringTable.StringAt192(), StringTable.StringAt193(), MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question);
            // SaveChanges clears the modification flag only on success, and the cancel decision
            // below depends on that.
            if (result == MessageBoxResult.Yes)
            {
                SaveChanges();
                // A save that failed, or could not run, leaves the changes pending and the
                // window open.
                e.Cancel = _hasModifications;
            }
            else if (result == MessageBoxResult.Cancel) e.Cancel = true;
        }

        base.OnClosing(e);
    }
}
