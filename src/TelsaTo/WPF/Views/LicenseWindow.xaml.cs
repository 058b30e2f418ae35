/*
 * Shows the registration window. It fills its labels from string-table entries passed through
 * XorCodec.DecodeText, shows the computed machine id for copying, and accepts a registration key
 * that it stores in the settings database. The constructor sets the texts, then the state, then
 * the background. RefreshUI runs again after each saved key, so the status line, the saved key and
 * the message area follow Licensing.IsRegistered. Whether the message area is visible depends only
 * on whether ErrorText holds text.
 */
using System;
using System.Windows;
using App.Text;
using Carousel;

namespace TelsaTo.WPF.Views
{
    public partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            ApplyTexts();
            RefreshUI();
            ApplyTheme();
        }

        private void ApplyTheme()
        {
            // Only the background colour depends on EnvironmentCheck.IsEnvironmentValid, and each
            // branch picks a fixed RGB shade.
            bool valid = EnvironmentCheck.IsEnvironmentValid();
            Background = valid
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(14, 24, 48))
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(13, 26, 54));
        }

        private void ApplyTexts()
        {
            Title = XorCodec.DecodeText(StringTable.StringAt218());
            HeaderText.Text = XorCodec.DecodeText(StringTable.StringAt219());
            KeyPromptLabel.Text = XorCodec.DecodeText(StringTable.StringAt220());
            CopyButton.Content = XorCodec.DecodeText(StringTable.StringAt221());
            ActivateButton.Content = XorCodec.DecodeText(StringTable.StringAt222());
            CloseButton.Content = XorCodec.DecodeText(StringTable.StringAt223());
            InfoText.Text = XorCodec.DecodeText(StringTable.StringAt224()) + XorCodec.DecodeText(StringTable.StringAt225());
            ContactText.Text = XorCodec.DecodeText(StringTable.StringAt226());
            ExtraText.Text = XorCodec.DecodeText(StringTable.StringAt227());
        }

        private void RefreshUI()
        {
            // 注册状态
            BuildCodeBox();
            if (Licensing.IsRegistered)
            {
                StatusText.Text = XorCodec.DecodeText(StringTable.StringAt228());
                // When registered, the stored key is loaded back into the input box. An empty
                // stored value leaves whatever the box already holds.
                string saved = SettingsDatabase.Instance.GetSetting(Licensing.LicenseConfigKey, StringTable.StringAt4());
                if (!string.IsNullOrEmpty(saved))
                    KeyInputBox.Text = saved;
                InfoText.Visibility = Visibility.Visible;
                ExtraText.Visibility = Visibility.Collapsed;
            }
            else
            {
                StatusText.Text = XorCodec.DecodeText(StringTable.StringAt229());
                InfoText.Visibility = Visibility.Visible;
                ExtraText.Visibility = Visibility.Visible;
            }

            // Runs on every refresh. A message set by btnRegister_Click before it calls RefreshUI
            // therefore stays visible, and an empty ErrorText is hidden.
            if (string.IsNullOrEmpty(ErrorText.Text))
            {
                ErrorText.Visibility = Visibility.Collapsed;
                return;
            }
            ErrorText.Visibility = Visibility.Visible;
        }

        private void BuildCodeBox()
        {
            MachineIdBox.Text = Licensing.ComputeMachineId();
        }

        private void btnCopyCode_Click(object sender, RoutedEventArgs e)
        {
            // Clipboard failures are ignored, and the copy button then has no visible effect.
            try { Clipboard.SetText(MachineIdBox.Text); }
            catch { }
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            string code = KeyInputBox.Text.Trim();
            if (string.IsNullOrEmpty(code))
            {
                ErrorText.Text = XorCodec.DecodeText(StringTable.StringAt230());
                ErrorText.Visibility = Visibility.Visible;
                return;
            }

            // Empty entries are dropped, so any run of dashes, spaces, tabs or line breaks counts
            // as one separator, and a key pasted across lines still splits into four groups. The
            // key is accepted only as groups of 12, 12, 12 and 103 characters. For example, three
            // 12-character groups followed by one of 100 are rejected with the StringAt231
            // message.
            string[] parts = code.Split(new[] { '-', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 4 || parts[0].Length != 12 || parts[1].Length != 12 || parts[2].Length != 12 || parts[3].Length != 103)
            {
                ErrorText.Text = XorCodec.DecodeText(StringTable.StringAt231());
                ErrorText.Visibility = Visibility.Visible;
                return;
            }

            // The groups are rejoined with StringAt232 whatever separators were typed, so the
            // stored form does not depend on how the key was pasted. Saving does not itself check
            // the key; RefreshUI then reads Licensing.IsRegistered to set the status.
            string normalized = parts[0] + StringTable.StringAt232() + parts[1] + StringTable.StringAt232() + parts[2] + StringTable.StringAt232() + parts[3];
            SettingsDatabase.Instance.SetSetting(Licensing.LicenseConfigKey, normalized);

            ErrorText.Text = XorCodec.DecodeText(StringTable.StringAt233());
            ErrorText.Visibility = Visibility.Visible;

            RefreshUI();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
