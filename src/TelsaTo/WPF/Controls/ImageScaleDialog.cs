/*
 * Prompts for an image scale factor in a modal window built in code, with a caller-supplied title
 * and prompt in the fullest constructor. The two shorter constructors chain to it with a maximum
 * of 2.0, and the first also supplies localized title and prompt text. OK accepts only an
 * invariant-culture number from 0.5 up to the stored maximum, writes it to Scale and closes with a
 * true result. Otherwise a warning that is given the maximum appears and the dialog stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Controls
{
    public class ImageScaleDialog : Window
    {
        private TextBox _scaleBox;
        private readonly double _maxScale;
        /// <summary>
        /// Stays 0 until an accepted OK, so it is meaningful only when ShowDialog returned true.
        /// </summary>
        public double Scale { get; private set; }

        public ImageScaleDialog(double current) : this(current, Strings.T("IMAGE_SIZE_TITLE"), Strings.T("IMAGE_SCALE_PROMPT"), 2.0)
        {
        }

        public ImageScaleDialog(double current, string title, string prompt) : this(current, title, prompt, 2.0)
        {
        }

        public ImageScaleDialog(double current, string title, string prompt, double maxScale)
        {
            // Clamps the maximum to at least 0.5, the fixed lower bound in OkClick, so the
            // accepted range is never empty: a maxScale of 0.3 becomes 0.5, and then only 0.5
            // itself passes.
            _maxScale = Math.Max(0.5, maxScale);
            Title = title;
            Width = 340;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(245, 247, 250));

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(62) });

            var label = new TextBlock { Text = prompt, Margin = new Thickness(20, 16, 20, 0),
                Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50)) };
            Grid.SetRow(label, 0);

            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(20, 6, 20, 10) };
            // Invariant-culture formatting matches the invariant parse in OkClick, so the seeded
            // text parses back in any locale.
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
            // Both bounds are inclusive. With the default maximum, 2.0 passes and 2.01 fails, and
            // a parsed NaN is rejected because every comparison with it is false.
            if (double.TryParse(_scaleBox.Text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double val) && val >= 0.5 && val <= _maxScale)
            {
                Scale = val;
                DialogResult = true;
                Close();
            }
            else MessageBox.Show(Strings.F("IMAGE_SCALE_INVALID", _maxScale), Strings.T("ERROR"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Cancel sets no value, so Scale stays 0 and DialogResult reports false to the ShowDialog
        /// caller.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
    }
}
