/*
 * Collects a number range and exclusion rules from the user and exposes them as properties that
 * the caller reads after the dialog returns true. Validation happens only in BtnConfirm_Click; on
 * invalid input the window stays open and nothing is stored.
 */
using App.Text;
using System;
using System.Collections.Generic;
using System.Windows;

namespace TelsaTo.WPF.Views
{
    public partial class NumberGenerateWindow : Window
    {
        public int StartNumber { get; private set; }
        public int EndNumber { get; private set; }
        public HashSet<int> ExcludeNumbers { get; private set; } = new HashSet<int>();
        public int? ExcludeDigit { get; private set; }

        public NumberGenerateWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(startNumberBox.Text, out int start) || !int.TryParse(endNumberBox.Text, out int end))
            {
                System.Windows.MessageBox.Show(StringTable.Text471(), StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

                // Equal bounds pass and give a one-number range; only a start greater than the end
                // is rejected.
                if (start > end)
            {
                System.Windows.MessageBox.Show(StringTable.Text472(), StringTable.StringAt14(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            StartNumber = start;
            EndNumber = end;

            // 排除号码
            if (!string.IsNullOrWhiteSpace(excludeNumbersBox.Text))
            {
                // Parts that do not parse are skipped silently, and the HashSet collapses repeats;
                // for example, "3, 7,x,7" yields {3, 7}.
                var parts = excludeNumbersBox.Text.Split(',');
                foreach (var part in parts)
                {
                    if (int.TryParse(part.Trim(), out int num))
                    {
                        ExcludeNumbers.Add(num);
                    }
                }
            }

            // 排除包含 4
            if (excludeDigitCheckBox.IsChecked == true)
            {
                // When the box is unchecked, ExcludeDigit stays null.
                ExcludeDigit = 4;
            }

            DialogResult = true;
            Close();
        }
    }
}
