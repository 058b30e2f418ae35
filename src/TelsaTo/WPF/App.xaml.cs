/*
 * Starts the application by initializing the shared settings database and hooking a handler for
 * unhandled UI-thread exceptions. When a stored setting equals a table string, startup is gated
 * behind up to three password dialogs, checked against another stored setting. The exception
 * handler appends the exception to a log file in the base directory and shows its message instead
 * of letting the application crash.
 */
using System;
using System.IO;
using System.Windows;
using TelsaTo.WPF.Views;
using StringTable = App.Text.StringTable;

namespace TelsaTo.WPF
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Carousel.SettingsDatabase.Instance.Initialize();

            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // Explicit shutdown keeps the application alive while the password dialogs open and
            // close. Under the default mode, closing the first dialog, the only window, would end
            // the application before the main window exists.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            try
            {
                var passwordSetting = Carousel.SettingsDatabase.Instance.GetSetting(StringTable.StringAt0(), StringTable.StringAt1());
                if (passwordSetting == StringTable.StringAt2())
                {
                    var password = Carousel.SettingsDatabase.Instance.GetSetting(StringTable.StringAt3(), StringTable.StringAt4());
                    var authenticated = false;

                    // Three attempts are allowed. A cancelled or closed dialog exits at once, and
                    // a match breaks out of the loop. A miss on attempts 0 and 1 shows a warning,
                    // while a miss on the third attempt falls through to the failure message
                    // below.
                    for (var i = 0; i < 3; i++)
                    {
                        var w = new PasswordInputWindow();
                        _ = w.ShowDialog();

                        if (w.DialogResult != true)
                        {
                            Environment.Exit(0);
                            return;
                        }

                        if (w.Password == password)
                        {
                            authenticated = true;
                            break;
                        }

                        if (i < 2)
                        {
                            _ = MessageBox.Show(StringTable.StringAt5(), StringTable.StringAt6(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }

                    if (!authenticated)
                    {
                        _ = MessageBox.Show(StringTable.StringAt7(), StringTable.StringAt6(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        Environment.Exit(0);
                        return;
                    }
                }
            }
            finally
            {
                // The finally block restores closing-by-last-window before the main window opens,
                // including when an exception escapes the check.
                ShutdownMode = ShutdownMode.OnLastWindowClose;
            }

            base.OnStartup(e);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // A failure to write the log is swallowed, so the error box is still shown.
            try
            {
                var logPath = Path.Combine(System.AppContext.BaseDirectory, StringTable.StringAt8());
                File.AppendAllText(logPath, $"{StringTable.StringAt9()}{DateTime.Now.ToString(StringTable.StringAt10())}{StringTable.StringAt11()}{e.Exception}{StringTable.StringAt12()}");
            }
            catch
            {
                // ignore logging failure
            }

            _ = MessageBox.Show(StringTable.StringAt13() + e.Exception.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception as handled keeps the application running after the error box.
            e.Handled = true;
        }
    }
}
