/*
 * Edits a wheel's prize list in a WPF grid. Rows load from the settings database into an
 * observable collection of PrizeRow objects bound to PrizeGrid. Button and cell handlers change
 * only those in-memory rows; nothing reaches the database until BtnSave_Click validates every row
 * and Save writes them back inside one transaction. Row position in the collection becomes each
 * saved row's sort order. Hotkeys are captured from key presses and stored as text, which the save
 * check parses back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using App.Text;
using Carousel;
using TelsaTo.WPF;

namespace TelsaTo.WPF.Views;

public partial class WheelPrizeSettingsWindow : Window
{
    /// <summary>
    /// Single source for the grid: every handler edits these rows, and Save writes them in
    /// collection order.
    /// </summary>
    private readonly ObservableCollection<PrizeRow> _rows = new ObservableCollection<PrizeRow>();

    public WheelPrizeSettingsWindow()
    {
        Icon = AppIcon.Source;
        InitializeComponent();
        // ItemsSource is bound before LoadFromDb fills the collection, so loaded rows appear
        // through collection change notifications.
        PrizeGrid.ItemsSource = _rows;
        LoadFromDb();
    }

    /// <summary>
    /// Editable prize row. Most setters raise PropertyChanged with a name taken from StringTable,
    /// so a bound cell refreshes only if that string matches the property name its binding uses; Id
    /// and SortOrder raise nothing.
    /// </summary>
    public class PrizeRow : System.ComponentModel.INotifyPropertyChanged
    {
        public int Id { get; set; }
        private string _name = StringTable.StringAt4();
        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(StringTable.StringAt130()); }
        }
        /// <summary>
        /// New rows start with probability 1, the same default LoadFromDb uses for a null column.
        /// </summary>
        private int _probability = 1;
        public int Probability
        {
            get => _probability;
            set { _probability = value; OnPropertyChanged(StringTable.LookupString814()); }
        }
        private string _hotkey = StringTable.StringAt4();
        public string Hotkey
        {
            get => _hotkey;
            set { _hotkey = value; OnPropertyChanged(StringTable.LookupString815()); }
        }
        private string _timeStart = StringTable.StringAt4();
        public string TimeStart
        {
            get => _timeStart;
            set { _timeStart = value; OnPropertyChanged(StringTable.LookupString816()); }
        }
        private string _timeEnd = StringTable.StringAt4();
        public string TimeEnd
        {
            get => _timeEnd;
            set { _timeEnd = value; OnPropertyChanged(StringTable.LookupString817()); }
        }
        private string _image = StringTable.StringAt4();

        public string Image
        {
            get => _image;
            set
            {
                _image = value;
                // The preview is rebuilt before Image is announced, so a listener of either change
                // already sees the matching ImageSource.
                LoadImageSource();
                OnPropertyChanged(StringTable.LookupString818());
            }
        }
        private ImageSource? _imageSource;
        public ImageSource? ImageSource
        {
            get => _imageSource;
            private set { _imageSource = value; OnPropertyChanged(StringTable.GetString1211()); }
        }

        private string _music = StringTable.StringAt4();
        public string Music
        {
            get => _music;
            set { _music = value; OnPropertyChanged(StringTable.LookupString819()); }
        }

        /// <summary>
        /// Builds the preview from the resolved path. Any failure, such as a missing file or an
        /// unreadable image, leaves ImageSource null instead of throwing.
        /// </summary>
        private void LoadImageSource()
        {
            try
            {
                var fullPath = PathResolver.ResolvePath(_image);
                if (!string.IsNullOrWhiteSpace(fullPath) && File.Exists(fullPath))
                {
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(fullPath);
                    // OnLoad reads the whole file during EndInit, so the file is not kept open
                    // afterwards.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    // Freezing makes the bitmap read-only and usable from any thread.
                    bmp.Freeze();
                    ImageSource = bmp;
                }
                else
                {
                    ImageSource = null;
                }
            }
            catch 
            {
                ImageSource = null;
            }
        }
        private int _stock;
        public int Stock
        {
            get => _stock;
            set { _stock = value; OnPropertyChanged(StringTable.LookupString820()); }
        }
        /// <summary>
        /// New rows start enabled; LoadFromDb also treats a null column as enabled.
        /// </summary>
        private bool _enabled = true;
        public bool Enabled
        {
            get => _enabled;
            set { _enabled = value; OnPropertyChanged(StringTable.LookupString821()); }
        }

        private bool _isEmpty;
        public bool IsEmpty
        {
            get => _isEmpty;
            set { _isEmpty = value; OnPropertyChanged(StringTable.LookupString822()); }
        }
        public int SortOrder { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Replaces the collection with the query result. Null columns fall back to defaults:
    /// probability 1, stock 0, sort order 0, enabled true and IsEmpty false. The Music and IsEmpty
    /// columns may be absent from the result altogether.
    /// </summary>
    private void LoadFromDb()
    {
        _rows.Clear();
        var dt = SettingsDatabase.Instance.QueryDataTable(StringTable.LookupString813(), null);
        foreach (System.Data.DataRow r in dt.Rows)
        {
            // Assigning Image inside this initializer runs LoadImageSource, so each loaded row
            // reads its picture file during loading.
            _rows.Add(new PrizeRow
            {
                Id = Convert.ToInt32(r[StringTable.StringAt129()]),
                Name = Convert.ToString(r[StringTable.StringAt130()]) ?? StringTable.StringAt4(),
                Probability = r[StringTable.LookupString814()] == DBNull.Value ? 1 : Convert.ToInt32(r[StringTable.LookupString814()]),
                Hotkey = Convert.ToString(r[StringTable.LookupString815()]) ?? StringTable.StringAt4(),
                TimeStart = Convert.ToString(r[StringTable.LookupString816()]) ?? StringTable.StringAt4(),
                TimeEnd = Convert.ToString(r[StringTable.LookupString817()]) ?? StringTable.StringAt4(),
                Image = Convert.ToString(r[StringTable.LookupString818()]) ?? StringTable.StringAt4(),
                Music = r.Table.Columns.Contains(StringTable.LookupString819()) ? (Convert.ToString(r[StringTable.LookupString819()]) ?? StringTable.StringAt4()) : StringTable.StringAt4(),
                Stock = r[StringTable.LookupString820()] == DBNull.Value ? 0 : Convert.ToInt32(r[StringTable.LookupString820()]),
                Enabled = r[StringTable.LookupString821()] == DBNull.Value || Convert.ToInt32(r[StringTable.LookupString821()]) != 0,
                IsEmpty = r.Table.Columns.Contains(StringTable.LookupString822()) && r[StringTable.LookupString822()] != DBNull.Value && Convert.ToInt32(r[StringTable.LookupString822()]) != 0,
                SortOrder = r[StringTable.StringAt134()] == DBNull.Value ? 0 : Convert.ToInt32(r[StringTable.StringAt134()])
            });
        }
    }

    /// <summary>
    /// Writes all rows in one transaction. A parameterless statement runs first, then one
    /// parameterised statement per kept row. Commit runs only after every row succeeds; if anything
    /// throws, the transaction is disposed without a commit and rolls back.
    /// </summary>
    private void Save()
    {
        var db = SettingsDatabase.Instance;
        using var conn = db.OpenConnection();
        using var tx = conn.BeginTransaction();

        db.ExecuteWithParams(conn, StringTable.LookupString906(), null);

        // Counts only written rows, so skipped rows leave no gap: rows A, blank, B are stored with
        // orders 0 and 1.
        int order = 0;
        foreach (var row in _rows)
        {
            // Blank-named rows are dropped unless they are marked empty, the same rule
            // BtnSave_Click checks.
            if (string.IsNullOrWhiteSpace(row.Name) && !row.IsEmpty) continue;
            // Empty rows are stored under a fixed name from StringTable, whatever their Name cell
            // holds.
            var prizeName = row.IsEmpty ? StringTable.LookupString848() : row.Name.Trim();
            // Probability and stock are clamped to at least 0. Text fields are trimmed, and null
            // is replaced by the StringTable.StringAt4 value.
            db.ExecuteWithParams(conn, StringTable.LookupString907(),
                new Dictionary<string, object>
                {
                    { StringTable.LookupString908(), prizeName },
                    { StringTable.LookupString909(), Math.Max(0, row.Probability) },
                    { StringTable.LookupString910(), row.Hotkey?.Trim() ?? StringTable.StringAt4() },
                    { StringTable.LookupString911(), row.TimeStart?.Trim() ?? StringTable.StringAt4() },
                    { StringTable.LookupString912(), row.TimeEnd?.Trim() ?? StringTable.StringAt4() },
                    { StringTable.LookupString913(), row.Image?.Trim() ?? StringTable.StringAt4() },
                    { StringTable.LookupString914(), row.Music?.Trim() ?? StringTable.StringAt4() },
                    { StringTable.LookupString915(), Math.Max(0, row.Stock) },
                    { StringTable.LookupString916(), row.Enabled ? 1 : 0 },
                    { StringTable.LookupString917(), row.IsEmpty ? 1 : 0 },
                    { StringTable.LookupString918(), order++ },
                });
        }
        tx.Commit();
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        // Appends a named, enabled row with probability 1 and zero stock, then scrolls so that new
        // last row is visible.
        _rows.Add(new PrizeRow { Name = StringTable.LookupString919(), Probability = 1, Stock = 0, Enabled = true, IsEmpty = false });
        PrizeGrid.ScrollIntoView(_rows.Last());
    }

    private void BtnRemove_Click(object sender, RoutedEventArgs e)
    {
        // Removes only the selected row and does nothing without a selection; the removal reaches
        // the database only on save.
        if (PrizeGrid.SelectedItem is PrizeRow row)
            _rows.Remove(row);
    }

    /// <summary>
    /// Moves the selected row one place by dir, -1 for up and +1 for down. Targets out of range are
    /// ignored: the first row with dir -1 gives newIdx -1 and returns.
    /// </summary>
    private void MoveRow(int dir)
    {
        if (PrizeGrid.SelectedItem is not PrizeRow row) return;
        int idx = _rows.IndexOf(row);
        int newIdx = idx + dir;
        if (newIdx < 0 || newIdx >= _rows.Count) return;
        _rows.Move(idx, newIdx);
        // Reselecting keeps the moved row selected, so repeated clicks keep moving the same row.
        PrizeGrid.SelectedItem = row;
    }

    private void BtnMoveUp_Click(object sender, RoutedEventArgs e) => MoveRow(-1);
    private void BtnMoveDown_Click(object sender, RoutedEventArgs e) => MoveRow(1);

    private void BtnAddEmpty_Click(object sender, RoutedEventArgs e)
    {
        MessageBox.Show(this, StringTable.LookupString920(),
            StringTable.LookupString921(), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void ProbHelp_Click(object sender, RoutedEventArgs e)
    {
        MessageBox.Show(this, StringTable.LookupString922(),
            StringTable.LookupString923(), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Captures a hotkey in the cell's text box instead of letting keys type text.
    /// </summary>
    private void Hotkey_KeyDown(object sender, KeyEventArgs e)
    {
        // A bare modifier press is swallowed, so the text waits for the key that completes the
        // combination.
        if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.LeftShift || e.Key == Key.RightShift)
        {
            e.Handled = true;
            return;
        }

        // Delete and Backspace clear the hotkey: the text is pushed into the row and the cell edit
        // is committed at once.
        if (e.Key == Key.Delete || e.Key == Key.Back)
        {
            e.Handled = true;
            if (sender is TextBox textBox)
            {
                textBox.Text = StringTable.StringAt4();
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                var parentGrid = FindParent<DataGrid>(textBox);
                parentGrid?.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true);
            }
            return;
        }

        // Escape and Tab are left unhandled, so the grid can cancel the edit or move focus as
        // usual.
        if (e.Key == Key.Escape || e.Key == Key.Tab)
        {
            return;
        }

        // Alt combinations and F10 arrive as Key.System, with the key itself in SystemKey.
        var combo = BuildHotkeyCombo(e.Key == Key.System ? e.SystemKey : e.Key, Keyboard.Modifiers);
        // Unsupported keys are swallowed and leave the current text unchanged.
        if (string.IsNullOrEmpty(combo))
        {
            e.Handled = true;
            return;
        }

        e.Handled = true;
        if (sender is TextBox tb)
        {
            tb.Text = combo;
            // UpdateSource writes the text into the row at once, then CommitEdit ends editing of
            // the cell.
            tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            var grid = FindParent<DataGrid>(tb);
            grid?.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true);
        }
    }

    /// <summary>
    /// Turns a key and a modifier state into hotkey text, or returns the StringTable.StringAt4
    /// value for any key outside the list. Digits D0 to D9 become their numeral by offset from D0,
    /// so D7 gives 7. Letters and F1 to F12 use the enum name. Numpad keys fall outside the list.
    /// </summary>
    internal static string BuildHotkeyCombo(Key key, ModifierKeys mods)
    {
        string? keyName = key switch
        {
            >= Key.D0 and <= Key.D9 => ((int)key - (int)Key.D0).ToString(),
            >= Key.A and <= Key.Z => key.ToString(),
            >= Key.F1 and <= Key.F12 => key.ToString(),
            Key.Space => StringTable.Text394(),
            Key.Enter => StringTable.Text478(),
            _ => null
        };
        if (keyName == null)
            return StringTable.StringAt4();

        var parts = new System.Collections.Generic.List<string>();
        // Modifiers come in the fixed order Control, Alt, Shift and are joined to the key by the
        // Text722 separator, which BtnSave_Click splits on; the Windows key is ignored.
        if ((mods & ModifierKeys.Control) != 0) parts.Add(StringTable.Text719());
        if ((mods & ModifierKeys.Alt) != 0) parts.Add(StringTable.Text720());
        if ((mods & ModifierKeys.Shift) != 0) parts.Add(StringTable.Text721());
        parts.Add(keyName);
        return string.Join(StringTable.Text722(), parts);
    }

    /// <summary>
    /// Walks up the visual tree from the child's parent and returns the nearest ancestor of type T,
    /// or null when there is none.
    /// </summary>
    private static T? FindParent<T>(DependencyObject child) where T : DependencyObject
    {
        var parent = VisualTreeHelper.GetParent(child);
        while (parent != null && !(parent is T))
            parent = VisualTreeHelper.GetParent(parent);
        return parent as T;
    }

    private void BtnPickImage_Click(object sender, RoutedEventArgs e)
    {
        // Takes the row from the clicked element's DataContext, so a button inside a grid row acts
        // on its own row; otherwise it falls back to the selected row.
        var row = (sender as FrameworkElement)?.DataContext as PrizeRow
                  ?? PrizeGrid.SelectedItem as PrizeRow;
        if (row == null)
        {
            MessageBox.Show(this, StringTable.LookupString924(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        var dlg = new OpenFileDialog
        {
            Filter = StringTable.LookupString925(),
            Title = StringTable.Text550()
        };
        if (dlg.ShowDialog(this) == true)
        {
            // The chosen file goes through PathResolver.ImportFile and its result is stored;
            // setting Image also refreshes the preview.
            row.Image = PathResolver.ImportFile(dlg.FileName, Tier.Standard);
        }
    }

    private void ClearImage_Click(object sender, RoutedEventArgs e)
    {
        var row = (sender as FrameworkElement)?.DataContext as PrizeRow
                  ?? PrizeGrid.SelectedItem as PrizeRow;
        // With no row found, the click does nothing and shows no message.
        if (row != null)
            row.Image = StringTable.StringAt4();
    }

    private void BtnPickMusic_Click(object sender, RoutedEventArgs e)
    {
        var row = (sender as FrameworkElement)?.DataContext as PrizeRow
                  ?? PrizeGrid.SelectedItem as PrizeRow;
        if (row == null)
        {
            MessageBox.Show(this, StringTable.LookupString926(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        var dlg = new OpenFileDialog
        {
            Filter = StringTable.LookupString927(),
            Title = StringTable.LookupString928()
        };
        if (dlg.ShowDialog(this) == true)
        {
            // Music is imported with Tier.Basic, while images use Tier.Standard.
            row.Music = PathResolver.ImportFile(dlg.FileName, Tier.Basic);
        }
    }

    private void ClearMusic_Click(object sender, RoutedEventArgs e)
    {
        var row = (sender as FrameworkElement)?.DataContext as PrizeRow
                  ?? PrizeGrid.SelectedItem as PrizeRow;
        if (row != null)
            row.Music = StringTable.StringAt4();
    }

    private void MusicCacheHelp_Click(object sender, RoutedEventArgs e)
    {
        MessageBox.Show(this, StringTable.LookupString929(),
            StringTable.LookupString930(), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Checks rows in collection order and stops at the first failure with a warning, so nothing is
    /// saved while any row is invalid. The checks run in this order: name, stock, probability,
    /// image file, music file, time window, hotkey.
    /// </summary>
    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        foreach (var row in _rows)
        {
            if (string.IsNullOrWhiteSpace(row.Name) && !row.IsEmpty)
            {
                MessageBox.Show(this, StringTable.LookupString931(),
                    StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (row.Stock < 0)
            {
                MessageBox.Show(this, StringTable.LookupString932(),
                    StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (row.Probability < 0)
            {
                MessageBox.Show(this, StringTable.LookupString933(),
                    StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Image and music paths must resolve to existing files; blank paths are allowed.
            if (!string.IsNullOrWhiteSpace(row.Image) && !File.Exists(PathResolver.ResolvePath(row.Image)))
            {
                MessageBox.Show(this, StringTable.LookupString934() + row.Name + StringTable.LookupString935() + row.Image,
                    StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (!string.IsNullOrWhiteSpace(row.Music) && !File.Exists(PathResolver.ResolvePath(row.Music)))
            {
                MessageBox.Show(this, StringTable.LookupString934() + row.Name + StringTable.LookupString936() + row.Music,
                    StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A time window is optional, but once either end is filled both ends must parse as
            // TimeOnly; a filled start with a blank end fails.
            if (!string.IsNullOrWhiteSpace(row.TimeStart) || !string.IsNullOrWhiteSpace(row.TimeEnd))
            {
                if (!TimeOnly.TryParse(row.TimeStart, out _) || !TimeOnly.TryParse(row.TimeEnd, out _))
                {
                    MessageBox.Show(this, StringTable.LookupString934() + row.Name + StringTable.LookupString937(),
                        StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            if (!string.IsNullOrWhiteSpace(row.Hotkey))
            {
                try
                {
                    // Only checks that the text parses. Any exception from the converters counts as
                    // an invalid hotkey. Modifiers and key are parsed apart, since a plain letter or
                    // digit, which the hotkey cell records, is no valid KeyGesture.
                    string hotkey = row.Hotkey.Trim();
                    // With no separator, cut is -1 and the whole text goes to KeyConverter. With
                    // the separator at index 0, the modifier part is skipped.
                    int cut = hotkey.LastIndexOf(StringTable.Text722(), StringComparison.Ordinal);
                    if (cut > 0) _ = new ModifierKeysConverter().ConvertFromString(hotkey[..cut]);
                    _ = new KeyConverter().ConvertFromString(hotkey[(cut + 1)..]);
                }
                catch
                {
                    MessageBox.Show(this, StringTable.LookupString934() + row.Name + StringTable.LookupString938(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
        }

        Save();
        // DialogResult can be set only on a window opened with ShowDialog; here it reports a
        // successful save to the caller.
        DialogResult = true;
        Close();
    }

}
