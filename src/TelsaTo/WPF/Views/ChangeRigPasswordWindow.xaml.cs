/*
 * Lets the user set a new password: it checks the two password boxes, stores the value under the
 * "RigPassword" setting and closes with a true dialog result.
 */
using Carousel;
using System.Windows;

namespace TelsaTo.WPF.Views
{
    public partial class ChangeRigPasswordWindow : Window
    {
        public ChangeRigPasswordWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            // Focus is set in Loaded, once the window is shown, so the cursor starts in the
            // new-password box.
            Loaded += (s, e) => NewPasswordBox.Focus();
        }

        /// <summary>
        /// 确认修改
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // 校验：新密码不能为空
            if (string.IsNullOrEmpty(NewPasswordBox.Password))
            {
                MessageBox.Show("新密码不能为空！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                NewPasswordBox.Focus();
                return;
            }

            // 校验：两次密码一致
            if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
            {
                // Mismatch is checked before length, so entering "ab" and "abc" reports a mismatch
                // rather than a too-short password.
                MessageBox.Show("两次输入的密码不一致，请重新输入！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                ConfirmPasswordBox.Focus();
                return;
            }

            // 校验：密码长度至少4位
            if (NewPasswordBox.Password.Length < 4)
            {
                // Length counts characters, so "abc" (3) is rejected and "abcd" (4) is accepted.
                MessageBox.Show("密码长度至少为4位，请重新输入！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                NewPasswordBox.Focus();
                return;
            }

            // 保存密码
            SettingsDatabase.Instance.SetSetting("RigPassword", NewPasswordBox.Password);

            MessageBox.Show("开奖密码修改成功！", "修改成功", MessageBoxButton.OK, MessageBoxImage.Information);
            // The true result is set only after the setting has been saved, so a caller that sees
            // true can rely on the new password being stored.
            DialogResult = true;
            Close();
        }
    }
}
