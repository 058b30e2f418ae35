/*
 * Password dialog: Enter in the box raises the submit button's click, and confirming with an empty
 * password shows a message and refocuses the box instead of closing. A true DialogResult tells the
 * caller that Password holds the entered text.
 */
using System.Windows;
using System.Windows.Input;
using App.Text;

namespace TelsaTo.WPF.Views;

/// <summary>
/// 简易密码输入窗口
/// </summary>
public partial class PasswordInputWindow : Window
{
    public string Password => PasswordEntry?.Password ?? StringTable.StringAt4();

    public PasswordInputWindow()
    {
        Icon = AppIcon.Source;
        InitializeComponent();
        Loaded += (s, e) => PasswordEntry.Focus();
    }

    private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Reuses the button's click handling through a routed Click event rather than repeating
        // its logic here.
        if (e.Key == Key.Enter)
            SubmitButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(PasswordEntry.Password))
        {
            MessageText.Text = StringTable.Text545();
            MessageText.Visibility = Visibility.Visible;
            PasswordEntry.Focus();
            return;
        }
        DialogResult = true;
        Close();
    }
}
