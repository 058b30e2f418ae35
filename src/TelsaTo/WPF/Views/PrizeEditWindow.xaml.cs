/*
 * Modal editor for one prize. The constructor fills the scroll-effect list from the Category enum
 * and, when editing, copies an existing PrizeDisplay into the controls. After a true DialogResult,
 * the caller reads the values back through the read-only properties. Numeric fields are re-parsed
 * on each read and fall back to defaults when the text isn't an integer. The image path and draw
 * scope are kept in fields because the file dialog and GroupSelectWindow set them, not a text box.
 */
using System.Windows;
using App.Text;
using Carousel;

namespace TelsaTo.WPF.Views;

/// <summary>
/// 奖项编辑窗口
/// </summary>
public partial class PrizeEditWindow : Window
{
    private string _imagePath = StringTable.StringAt4();
    private string _drawScope = StringTable.StringAt212(); // 默认全部

    public string PrizeName => NameTextBox?.Text?.Trim() ?? StringTable.StringAt4();
    /// <summary>
    /// Non-integer or blank text gives 1 (for example "abc" gives 1), while any integer, including
    /// 0 or a negative, is returned as typed.
    /// </summary>
    public int WinnerCount => int.TryParse(WinnersTextBox?.Text, out var v) ? v : 1;
    public int DrawPerRound => int.TryParse(DrawPerRoundTextBox?.Text, out var v) ? v : 1;
    public int ScrollCount => int.TryParse(ScrollCountTextBox?.Text, out var v) ? v : 3;
    public int DisplayColumns => int.TryParse(DisplayColumnsTextBox?.Text, out var v) ? v : 0;
    /// <summary>
    /// SelectedIndex is -1 when nothing is selected, and Max turns that into 0, the first effect.
    /// </summary>
    public int ScrollEffect => System.Math.Max(0, ScrollEffectComboBox.SelectedIndex);
    public string DrawScope => _drawScope;
    public string PrizeDescription => DescriptionTextBox?.Text?.Trim() ?? StringTable.StringAt4();
    public string PrizeImagePath => _imagePath;

    public PrizeEditWindow(PrizeDisplay? existing, bool isEdit)
    {
        Icon = AppIcon.Source;
        InitializeComponent();
        // ScrollEffect returns the combo index, so the item order here follows the order in which
        // GetValues yields the Category values.
        foreach (Category effect in System.Enum.GetValues(typeof(Category)))
            ScrollEffectComboBox.Items.Add(LabelTable.GetLabel((int)effect));
        ApplySubFunctionVisibility();

        if (isEdit && existing != null)
        {
            NameTextBox.Text = existing.Name;
            WinnersTextBox.Text = existing.WinnerCount.ToString();
            DrawPerRoundTextBox.Text = existing.DrawPerRound.ToString();
            ScrollCountTextBox.Text = existing.ScrollCount.ToString();
            DisplayColumnsTextBox.Text = existing.DisplayColumns.ToString();
            // Clamps the stored effect into the list's range: with 4 items, a stored 7 selects
            // index 3 and -2 selects 0.
            ScrollEffectComboBox.SelectedIndex = System.Math.Max(0,
                System.Math.Min(existing.ScrollEffect, ScrollEffectComboBox.Items.Count - 1));
            DescriptionTextBox.Text = existing.PrizeDescription;
            _imagePath = existing.PrizeImagePath;
            // A missing scope is normalized to StringAt212(), the same value the field starts with
            // and the one UpdateScopeText shows as the all case.
            _drawScope = string.IsNullOrEmpty(existing.DrawScope) ? StringTable.StringAt212() : existing.DrawScope;
            UpdateScopeText();
            // 加载图片
            var path = PathResolver.ResolvePath(_imagePath);
            // The preview is attempted only when the resolved path names an existing file.
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                try { ImagePreview.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(path)); }
                catch { /* 图片加载失败不影响编辑 */ }
            }
        }
    }

    private void ApplySubFunctionVisibility()
    {
        // The section is shown only when the setting keyed by StringAt127() (defaulting to
        // StringAt1()) equals StringAt2().
        bool isAuth = SettingsDatabase.Instance.GetSetting(StringTable.StringAt127(), StringTable.StringAt1()) == StringTable.StringAt2();
        SignInInviteSection.Visibility = isAuth ? Visibility.Visible : Visibility.Collapsed;
        UpdateScopeText();
    }

    // ===== 抽奖范围 =====

    private void SelectScopeBtn_Click(object sender, RoutedEventArgs e)
    {
        var win = new Views.GroupSelectWindow(_drawScope) { Owner = this };
        if (win.ShowDialog() == true)
        {
            _drawScope = win.DrawScope;
            UpdateScopeText();
        }
    }

    private void UpdateScopeText()
    {
        // Guards against a call made before InitializeComponent has created the text box.
        if (ScopeTextBox == null) return;
        // Rejoins the comma-separated scope with Text547() and drops empty entries, so "A,,B"
        // shows A and B with one separator.
        ScopeTextBox.Text = (_drawScope == StringTable.StringAt212() || string.IsNullOrEmpty(_drawScope))
            ? StringTable.Text548()
            : string.Join(StringTable.Text547(), _drawScope.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
    }

    private void UploadImageBtn_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = StringTable.Text549(),
            Title = StringTable.Text550()
        };
        if (dialog.ShowDialog() == true)
        {
            // Keeps the path that ImportFile returns rather than the picked file's path, and
            // resolves it again for the preview.
            _imagePath = PathResolver.ImportFile(dialog.FileName, Tier.Standard);
            try { ImagePreview.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(PathResolver.ResolvePath(_imagePath))); }
            catch { }
        }
    }

    private void ClearImageBtn_Click(object sender, RoutedEventArgs e)
    {
        _imagePath = StringTable.StringAt4();
        ImagePreview.Source = null;
    }

    private void SaveBtn_Click(object sender, RoutedEventArgs e)
    {
        // Only the name is validated; a whitespace-only name counts as empty, and PrizeName later
        // trims the text.
        if (string.IsNullOrWhiteSpace(NameTextBox.Text))
        {
            System.Windows.MessageBox.Show(StringTable.Text551(), StringTable.StringAt18(),
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }
        DialogResult = true;
        Close();
    }
}
