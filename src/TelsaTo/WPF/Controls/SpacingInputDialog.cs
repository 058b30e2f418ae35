/*
 * Collects column and row spacing in one modal window built in code: a prompt row, a row of two
 * labeled boxes seeded from the caller's values, and a row with OK and Cancel buttons. OK must
 * parse both boxes and find each value between 0 and 500 before it sets ColumnSpacing and
 * RowSpacing together and closes with a true result. If either check fails, a single warning is
 * shown, neither property changes, and the dialog stays open for another try.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Controls
{
    public class SpacingInputDialog : Window
    {
        private TextBox _txtColumn;
        private TextBox _txtRow;

        /// <summary>
        /// Both properties stay 0 until an accepted OK and are always assigned as a pair, so
        /// callers should read them only when ShowDialog returned true.
        /// </summary>
        public double ColumnSpacing { get; private set; }
        public double RowSpacing { get; private set; }

        public SpacingInputDialog(double currentColumn, double currentRow)
        {
            Title = Strings.T("SPACING_TITLE");
            Width = 380;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(245, 247, 250));

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(62) });

            var label = new TextBlock { Text = Strings.T("SPACING_PROMPT"), Margin = new Thickness(20, 14, 20, 0),
                Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50)) };
            Grid.SetRow(label, 0);

            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(20, 6, 20, 0) };
            var lblCol = new TextBlock { Text = Strings.T("SPACING_COLUMN"), Width = 70, VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50)) };
            // Formatting uses the current culture, the same culture OkClick parses with, so seeded
            // text such as 12.5 or 12,5 round-trips. Moving only one side to invariant culture
            // would break that in comma-decimal locales.
            _txtColumn = new TextBox { Width = 70, Height = 28, Text = currentColumn.ToString(Strings.F1), VerticalContentAlignment = VerticalAlignment.Center };
            var lblRow = new TextBlock { Text = Strings.T("SPACING_ROW"), Width = 70, Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50)) };
            _txtRow = new TextBox { Width = 70, Height = 28, Text = currentRow.ToString(Strings.F1), VerticalContentAlignment = VerticalAlignment.Center };
            panel.Children.Add(lblCol);
            panel.Children.Add(_txtColumn);
            panel.Children.Add(lblRow);
            panel.Children.Add(_txtRow);
            Grid.SetRow(panel, 1);

            var btnPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(20, 8, 20, 10) };
            var okBtn = new Button { Content = Strings.T("OK"), Width = 110, Height = 36, Margin = new Thickness(12, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(0, 140, 80)), Foreground = Brushes.White, BorderThickness = new Thickness(0) };
            okBtn.Click += OkClick;
            var cancelBtn = new Button { Content = Strings.T("CANCEL"), Width = 110, Height = 36, Margin = new Thickness(12, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(150, 150, 150)), Foreground = Brushes.White, BorderThickness = new Thickness(0) };
            cancelBtn.Click += CancelClick;
            btnPanel.Children.Add(okBtn);
            btnPanel.Children.Add(cancelBtn);
            Grid.SetRow(btnPanel, 2);

            grid.Children.Add(label);
            grid.Children.Add(panel);
            grid.Children.Add(btnPanel);
            Content = grid;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Short-circuiting means a failed column parse skips the row parse and goes straight
            // to the warning. Bounds are inclusive for each value: 0 and 500 pass, -1 or 500.5
            // fails, and a parsed NaN fails every comparison.
            if (double.TryParse(_txtColumn.Text, out double col) && double.TryParse(_txtRow.Text, out double row) &&
                col >= 0 && col <= 500 && row >= 0 && row <= 500)
            {
                ColumnSpacing = col;
                RowSpacing = row;
                // Setting DialogResult throws InvalidOperationException unless the window was
                // opened with ShowDialog.
                DialogResult = true;
                Close();
            }
            else MessageBox.Show(Strings.T("SPACING_INVALID"), Strings.T("ERROR"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Cancel sets neither property, so both spacings read 0 afterwards and the caller gets
        /// false from ShowDialog.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
    }
}
