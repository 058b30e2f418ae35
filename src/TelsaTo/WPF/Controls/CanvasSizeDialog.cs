/*
 * Collects a canvas width and height from the user in a window built entirely in code. The
 * constructor lays out a three-row grid: a range hint, two prefilled text boxes, and three
 * buttons. Each button's handler sets DialogResult and closes the window. Afterwards the caller
 * reads ResetRequested if reset was chosen, and otherwise CanvasWidth and CanvasHeight, which hold
 * values only after a confirm that passes validation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Controls;

/// <summary>
/// 画布大小设置对话框
/// </summary>
public class CanvasSizeDialog : Window
{
    /// <summary>
    /// These are assigned only in OKButton_Click, so after a reset or cancel both stay at zero.
    /// Callers should check DialogResult and ResetRequested before using them.
    /// </summary>
    public double CanvasWidth { get; private set; }
    public double CanvasHeight { get; private set; }
    public bool ResetRequested { get; private set; }

    private System.Windows.Controls.TextBox _widthBox;
    private System.Windows.Controls.TextBox _heightBox;

    public CanvasSizeDialog(double currentWidth, double currentHeight)
    {
        Title = "画布大小设置";
        Width = 400;
        // Only the width is fixed. The height is taken from the content, whose three fixed rows
        // add up to 58 + 58 + 62 = 178 pixels.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        Background = new SolidColorBrush(Color.FromRgb(245, 247, 250));

        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(62) });

        var label = new TextBlock
        {
            Text = "输入画布大小（像素）\nX 轴范围: 200 - 4000  |  Y 轴范围: 100 - 2000",
            Margin = new Thickness(20, 14, 20, 0),
            Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50))
        };
        Grid.SetRow(label, 0);

        var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(20, 6, 20, 0) };

        sp.Children.Add(new TextBlock { Text = "X 轴:", Width = 60, VerticalAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50)) });
        // F0 shows the incoming size rounded to a whole number. For example, 1280.6 displays as
        // 1281, so confirming the untouched text can return a value up to half a pixel away from
        // the current one.
        _widthBox = new System.Windows.Controls.TextBox { Width = 90, Height = 28, Text = currentWidth.ToString("F0"), VerticalContentAlignment = VerticalAlignment.Center };
        sp.Children.Add(_widthBox);
        sp.Children.Add(new TextBlock { Text = "  Y 轴:", Width = 60, Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50)) });
        _heightBox = new System.Windows.Controls.TextBox { Width = 90, Height = 28, Text = currentHeight.ToString("F0"), VerticalContentAlignment = VerticalAlignment.Center };
        sp.Children.Add(_heightBox);
        Grid.SetRow(sp, 1);

        var okBtn = new System.Windows.Controls.Button
        {
            Content = "确定",
            Width = 100,
            Height = 36,
            Margin = new Thickness(12, 0, 0, 0),
            Background = new SolidColorBrush(Color.FromRgb(0, 140, 80)),
            Foreground = System.Windows.Media.Brushes.White,
            BorderThickness = new Thickness(0)
        };
        okBtn.Click += OKButton_Click;

        var resetBtn = new System.Windows.Controls.Button
        {
            Content = "重置",
            Width = 100,
            Height = 36,
            Margin = new Thickness(12, 0, 0, 0),
            Background = new SolidColorBrush(Color.FromRgb(120, 120, 120)),
            Foreground = System.Windows.Media.Brushes.White,
            BorderThickness = new Thickness(0)
        };
        resetBtn.Click += ResetButton_Click;

        var cancelBtn = new System.Windows.Controls.Button
        {
            Content = "取消",
            Width = 100,
            Height = 36,
            Margin = new Thickness(12, 0, 0, 0),
            Background = new SolidColorBrush(Color.FromRgb(150, 150, 150)),
            Foreground = System.Windows.Media.Brushes.White,
            BorderThickness = new Thickness(0)
        };
        cancelBtn.Click += CancelButton_Click;

        var btnPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(20, 8, 20, 10) };
        btnPanel.Children.Add(okBtn);
        btnPanel.Children.Add(resetBtn);
        btnPanel.Children.Add(cancelBtn);
        Grid.SetRow(btnPanel, 2);

        grid.Children.Add(label);
        grid.Children.Add(sp);
        grid.Children.Add(btnPanel);
        Content = grid;
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        double w, h;
        // Both boxes must parse and both values must lie in the inclusive ranges the hint states.
        // For example, 200 x 100 and 4000 x 2000 pass, while 4001 or 99.9 leads to the warning and
        // leaves the dialog open for another try.
        if (double.TryParse(_widthBox.Text, out w) && double.TryParse(_heightBox.Text, out h)
            && w >= 200 && w <= 4000 && h >= 100 && h <= 2000)
        {
            CanvasWidth = w;
            CanvasHeight = h;
            DialogResult = true;
            Close();
        }
        else
        {
            System.Windows.MessageBox.Show("请输入有效的数值，X 轴范围: 200 - 4000，Y 轴范围: 100 - 2000。",
                "输入错误", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void ResetButton_Click(object sender, RoutedEventArgs e)
    {
        // A reset also reports DialogResult true, so this flag is the only thing that tells it
        // apart from a confirm. The size properties are not touched here.
        ResetRequested = true;
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
