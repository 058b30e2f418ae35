/*
 * Dialog that collects a trimmed candidate name and, optionally, a group name. The caller reads
 * CandidateName and GroupName after ShowDialog returns true.
 */
using System;
using System.Windows;
using StringTable = App.Text.StringTable;

namespace TelsaTo.WPF.Views
{
    public partial class AddCandidateWindow : Window
    {
        /// <summary>
        /// A null text box or null text falls back to a table string.
        /// </summary>
        public string CandidateName => CandidateNameTextBox?.Text?.Trim() ?? StringTable.StringAt4();
        public string GroupName => GroupNameTextBox?.Text?.Trim() ?? StringTable.StringAt4();

        public AddCandidateWindow(bool showGroup)
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            // Shows the group panel and makes the window taller to fit it.
            if (showGroup)
            {
                GroupPanel.Visibility = Visibility.Visible;
                Height = 240;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // A whitespace-only name is rejected, which leaves the dialog open with DialogResult
            // unset.
            if (string.IsNullOrWhiteSpace(CandidateNameTextBox.Text))
            {
                MessageBox.Show(StringTable.StringAt17(), StringTable.StringAt18(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
            Close();
        }
    }
}
