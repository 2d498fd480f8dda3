using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Data.SqlServerCe;
using System.Net.NetworkInformation;


namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for Log.xaml
    /// </summary>
    public partial class Log : Page
    {
        /// <summary>
        /// Only loads the XAML; the page's behaviour comes from the view model bound to it.
        /// </summary>
        public Log()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the list's selection change on to the view model's SelectionChanged command.
        /// </summary>
        private void LogList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LogViewModel model = this.DataContext as LogViewModel;
            model.SelectionChanged.Execute(null);
        }
    }

    /// <summary>
    /// Interaction logic for LogConfiguration.xaml
    /// </summary>
    public partial class LogConfiguration : Page
    {
        /// <summary>
        /// Only loads the XAML; filters and sorting are handled by LogConfigurationViewModel.
        /// </summary>
        public LogConfiguration()
        {
            InitializeComponent();
        }
    }
}
