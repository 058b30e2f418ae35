/*
 * Shows a dialog that lists voided prizes from a DataTable and lets the user pick one prize and a
 * redraw count. The constructor builds the whole layout in code. Each table row becomes both a
 * PrizeRedrawInfo in _voidedPrizes and a display string in the list box, so the two stay aligned
 * by index. Picking a prize copies its void count into the count box as a default. Confirming
 * checks the count, copies the chosen prize into the Selected* properties and sets DialogResult to
 * true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

namespace TelsaTo.WPF.Views
{
    using App = global::App;
    /// <summary>
    /// 补充开出奖项选择对话框
    /// </summary>
    public class RedrawPrizeDialog : Window
    {
        /// <summary>
        /// Only the OK handler assigns these four properties, so after a cancel they keep their
        /// initial values: 0, or the default name below.
        /// </summary>
        public int SelectedPrizeId { get; private set; }
        public int SelectedVoidCount { get; private set; }
        public int SelectedRedrawCount { get; private set; }
        public string SelectedPrizeName { get; private set; } = App.Text.StringTable.StringAt4();

        private ListBox _prizeListBox;
        private TextBox _countTextBox;
        /// <summary>
        /// Parallel to the list box items: list box index i always describes _voidedPrizes[i],
        /// which is how both handlers map a selection back to its prize.
        /// </summary>
        private List<PrizeRedrawInfo> _voidedPrizes = new List<PrizeRedrawInfo>();

        public RedrawPrizeDialog(System.Data.DataTable voidedPrizes)
        {
            Title = App.Text.StringTable.LookupString803();
            Width = 420;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(245, 247, 250));

            var mainGrid = new Grid { Margin = new System.Windows.Thickness(15) };
            // Row 0 takes all remaining height for the list; rows 1 and 2 size to the count panel
            // and the buttons.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _prizeListBox = new ListBox
            {
                FontSize = 14,
                Background = System.Windows.Media.Brushes.White
            };
            Grid.SetRow(_prizeListBox, 0);

            // Column names come from the string table. Convert.ToInt32 throws on a DBNull or
            // non-numeric id or count, which aborts the constructor.
            foreach (System.Data.DataRow row in voidedPrizes.Rows)
            {
                var info = new PrizeRedrawInfo
                {
                    PrizeId = Convert.ToInt32(row[App.Text.StringTable.StringAt129()]),
                    PrizeName = row[App.Text.StringTable.StringAt130()]?.ToString() ?? App.Text.StringTable.StringAt4(),
                    VoidCount = Convert.ToInt32(row[App.Text.StringTable.LookupString804()])
                };
                _voidedPrizes.Add(info);
                _prizeListBox.Items.Add($"{info.PrizeName}{App.Text.StringTable.LookupString805()}{info.VoidCount}{App.Text.StringTable.LookupString806()}");
            }

            // This preselection runs before the SelectionChanged handler is attached, so it does
            // not fill the count box; that is done separately further down.
            if (_prizeListBox.Items.Count > 0)
                _prizeListBox.SelectedIndex = 0;

            var countPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new System.Windows.Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(countPanel, 1);

            var countLabel = new TextBlock
            {
                Text = App.Text.StringTable.LookupString807(),
                FontSize = 14,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            _countTextBox = new TextBox
            {
                Width = 70,
                FontSize = 14,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            var tipLabel = new TextBlock
            {
                Text = App.Text.StringTable.LookupString808(),
                FontSize = 12,
                Foreground = System.Windows.Media.Brushes.Gray,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(8, 0, 0, 0)
            };

            countPanel.Children.Add(countLabel);
            countPanel.Children.Add(_countTextBox);
            countPanel.Children.Add(tipLabel);

            _prizeListBox.SelectionChanged += (s, e) =>
            {
                // The range check guards against SelectedIndex -1, which the list box reports when
                // the selection is cleared.
                if (_prizeListBox.SelectedIndex >= 0 && _prizeListBox.SelectedIndex < _voidedPrizes.Count)
                {
                    _countTextBox.Text = _voidedPrizes[_prizeListBox.SelectedIndex].VoidCount.ToString();
                }
            };

            if (_voidedPrizes.Count > 0)
            {
                _countTextBox.Text = _voidedPrizes[0].VoidCount.ToString();
            }

            var btnPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            Grid.SetRow(btnPanel, 2);

            var okBtn = new Button
            {
                Content = App.Text.StringTable.LookupString809(),
                Width = 100,
                Height = 35,
                Background = new SolidColorBrush(Color.FromRgb(0, 140, 80)),
                Foreground = System.Windows.Media.Brushes.White,
                Margin = new System.Windows.Thickness(10, 5, 0, 0)
            };
            okBtn.Click += (s, e) =>
            {
                // With an empty table nothing is selected, so OK silently does nothing and only
                // Cancel closes the dialog.
                if (_prizeListBox.SelectedIndex < 0 || _prizeListBox.SelectedIndex >= _voidedPrizes.Count)
                    return;

                // The count must parse as an integer of at least 1: "3" passes, while "0", "-2" or
                // "abc" show the warning and keep the dialog open.
                if (!int.TryParse(_countTextBox.Text, out int count) || count < 1)
                {
                    MessageBox.Show(App.Text.StringTable.LookupString810(), App.Text.StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                SelectedPrizeId = _voidedPrizes[_prizeListBox.SelectedIndex].PrizeId;
                // The prize's void count is reported unchanged next to the user's redraw count,
                // and the two can differ, e.g. void count 2 with redraw count 5.
                SelectedVoidCount = _voidedPrizes[_prizeListBox.SelectedIndex].VoidCount;
                SelectedRedrawCount = count;
                SelectedPrizeName = _voidedPrizes[_prizeListBox.SelectedIndex].PrizeName;
                // Setting DialogResult ends a ShowDialog call with true; it throws
                // InvalidOperationException if the window was opened with Show instead.
                DialogResult = true;
                Close();
            };

            // IsCancel makes Esc or this button close the dialog with DialogResult false, leaving
            // the Selected* properties untouched.
            var cancelBtn = new Button
            {
                Content = App.Text.StringTable.StringAt86(),
                Width = 80,
                Height = 35,
                Margin = new System.Windows.Thickness(10, 5, 0, 0),
                IsCancel = true
            };

            btnPanel.Children.Add(okBtn);
            btnPanel.Children.Add(cancelBtn);

            mainGrid.Children.Add(_prizeListBox);
            mainGrid.Children.Add(countPanel);
            mainGrid.Children.Add(btnPanel);

            Content = mainGrid;
        }
    }

    /// <summary>
    /// Holds one row of the voided-prize table: its id, display name and the count that was voided.
    /// </summary>
    public class PrizeRedrawInfo
    {
        public int PrizeId { get; set; }
        public string PrizeName { get; set; } = App.Text.StringTable.StringAt4();
        public int VoidCount { get; set; }
    }
}
