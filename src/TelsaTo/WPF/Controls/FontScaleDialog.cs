/*
 * Shows a small modal prompt that edits one scale factor, built entirely in code: a label row
 * above an input row that holds the text box and the OK and Cancel buttons, seeded with the
 * caller's value. OK parses the text under invariant culture. Only a value from 0.1 to 10.0 is
 * stored in Scale and closes the dialog with a true result; anything else shows a warning and
 * leaves the dialog open. Callers should read Scale only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Controls
{
    public class FontScaleDialog : Window
    {
        private TextBox _scaleBox;
        /// <summary>
        /// Starts at 1.0 and changes only on an accepted OK, so after Cancel or closing the window
        /// it reads 1.0 rather than the value passed in.
        /// </summary>
        public double Scale { get; private set; } = 1.0;

        public FontScaleDialog(double current)
        {
            Title = Strings.T("FONT_SCALE_TITLE");
            Width = 340;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(245, 247, 250));

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(62) });

            var label = new TextBlock { Text = Strings.T("FONT_SCALE_PROMPT"), Margin = new Thickness(20, 16, 20, 0),
                Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50)) };
            Grid.SetRow(label, 0);

            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(20, 6, 20, 10) };
            // Formatting with invariant culture matches the parse in OkClick, so the seeded text
            // round-trips even where the current culture uses a comma as decimal separator.
            _scaleBox = new TextBox { Width = 90, Height = 30, Text = current.ToString(Strings.F3, System.Globalization.CultureInfo.InvariantCulture), VerticalContentAlignment = VerticalAlignment.Center };
            var okBtn = new Button { Content = Strings.T("OK"), Width = 90, Height = 34, Margin = new Thickness(12, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(0, 140, 80)), Foreground = Brushes.White, BorderThickness = new Thickness(0) };
            okBtn.Click += OkClick;
            var cancelBtn = new Button { Content = Strings.T("CANCEL"), Width = 90, Height = 34, Margin = new Thickness(12, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(150, 150, 150)), Foreground = Brushes.White, BorderThickness = new Thickness(0) };
            cancelBtn.Click += CancelClick;

            panel.Children.Add(_scaleBox);
            panel.Children.Add(okBtn);
            panel.Children.Add(cancelBtn);
            Grid.SetRow(panel, 1);

            grid.Children.Add(label);
            grid.Children.Add(panel);
            Content = grid;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Both bounds are inclusive: 0.1 and 10.0 pass, 10.01 fails. A parsed NaN fails both
            // comparisons and is rejected. Float style allows a sign, an exponent and surrounding
            // spaces, but no thousands separators.
            if (double.TryParse(_scaleBox.Text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double val) && val >= 0.1 && val <= 10.0)
            {
                Scale = val;
                // Setting DialogResult is valid only when the window was opened with ShowDialog;
                // after a plain Show it throws InvalidOperationException.
                DialogResult = true;
                Close();
            }
            else MessageBox.Show(Strings.T("FONT_SCALE_INVALID"), Strings.T("ERROR"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void CancelClick(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
    }
}
