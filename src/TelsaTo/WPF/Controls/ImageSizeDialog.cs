/*
 * Asks for an image size in a fixed-size modal window, laid out in code as a width row, a height
 * row and a link checkbox, with OK and Cancel buttons below. The constructor fills both boxes from
 * the caller's values, with the link box checked. OK parses the width box as an integer. A value
 * from 20 to 500 is stored in ImageSize and closes the dialog with a true result; otherwise a
 * warning is shown and the dialog stays open. Cancel closes with a false result and leaves
 * ImageSize at 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Controls
{
    public class ImageSizeDialog : Window
    {
        private TextBox _sizeBox;
        private TextBox _txtHeight;
        private CheckBox _chkLink;
        public int ImageSize { get; private set; }

        public ImageSizeDialog(int currentSize, int currentHeight = -1)
        {
            // A negative height, including the default -1, makes the height box mirror the width:
            // a call with just 200 shows 200 in both boxes.
            if (currentHeight < 0) currentHeight = currentSize;

            Title = Strings.T("IMAGE_SIZE_TITLE");
            Width = 320;
            // A fixed height is used instead of SizeToContent. The rows total 180 (three of 40
            // plus one of 60), and the rest of the 240 goes to the title bar and borders that
            // Window.Height includes.
            Height = 240;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(245, 247, 250));

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

            var wPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(20, 10, 20, 0) };
            wPanel.Children.Add(new TextBlock { Text = Strings.T("IMAGE_WIDTH"), Width = 80, VerticalAlignment = VerticalAlignment.Center });
            // int.ToString uses the current culture, the same culture int.TryParse uses in
            // OkClick, so the seeded value parses back unchanged.
            _sizeBox = new TextBox { Width = 120, Height = 28, Text = currentSize.ToString() };
            wPanel.Children.Add(_sizeBox);
            Grid.SetRow(wPanel, 0);

            var hPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(20, 5, 20, 0) };
            hPanel.Children.Add(new TextBlock { Text = Strings.T("IMAGE_HEIGHT"), Width = 80, VerticalAlignment = VerticalAlignment.Center });
            _txtHeight = new TextBox { Width = 120, Height = 28, Text = currentHeight.ToString() };
            hPanel.Children.Add(_txtHeight);
            Grid.SetRow(hPanel, 1);

            _chkLink = new CheckBox { Content = Strings.T("IMAGE_LINK_WH"), IsChecked = true, Margin = new Thickness(20, 5, 0, 0) };
            Grid.SetRow(_chkLink, 2);

            var btnPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var ok = new Button { Content = Strings.T("OK"), Width = 80, Height = 30, Background = new SolidColorBrush(Color.FromRgb(0, 120, 180)), Foreground = Brushes.White, BorderThickness = new Thickness(0) };
            ok.Click += OkClick;
            var cancel = new Button { Content = Strings.T("CANCEL"), Width = 80, Height = 30, Background = new SolidColorBrush(Color.FromRgb(150, 150, 150)), Foreground = Brushes.White, BorderThickness = new Thickness(0), Margin = new Thickness(10, 0, 0, 0) };
            cancel.Click += CancelClick;
            btnPanel.Children.Add(ok);
            btnPanel.Children.Add(cancel);
            Grid.SetRow(btnPanel, 3);

            grid.Children.Add(wPanel);
            grid.Children.Add(hPanel);
            grid.Children.Add(_chkLink);
            grid.Children.Add(btnPanel);
            Content = grid;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // int.TryParse uses the current culture and integer style, so "200.5" or an empty box
            // fails. Bounds are inclusive: 20 and 500 pass, while 19 and 501 bring up the warning.
            if (int.TryParse(_sizeBox.Text, out int val) && val >= 20 && val <= 500)
            {
                ImageSize = val;
                // Setting DialogResult requires the window to have been opened with ShowDialog;
                // otherwise it throws InvalidOperationException.
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show(Strings.T("IMAGE_SIZE_INVALID"), Strings.T("ERROR"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
