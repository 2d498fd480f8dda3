/*
 * Handles exceptions that reach the dispatcher unhandled by showing their stack trace in a message
 * box and logging the message and stack trace through ApplicationViewModel.LogEvent.
 */
using System;
using System.Data;
using System.Windows;
using System.IO;
using System.Text;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
        private void App_DispatcherUnhandledException(object sender,
        System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            System.Windows.MessageBox.Show(e.Exception.StackTrace, "Error!", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            ApplicationViewModel.LogEvent(e.Exception.Message);
            ApplicationViewModel.LogEvent(e.Exception.StackTrace);
            // Marking the exception handled keeps WPF from shutting the application down after it.
            e.Handled = true;
        }
        private static void AddText(FileStream fs, string value)
        {
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }
    }
}
