using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Windows.Threading;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for PingGenerator.xaml
    /// </summary>
    public partial class PingGenerator : Page
    {
        /// <summary>
        /// Loads the page's XAML; the handlers below only pass events on to the view model.
        /// </summary>
        public PingGenerator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the device selection on to the view model, which looks up the device's address.
        /// </summary>
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PingGeneratorViewModel model = this.DataContext as PingGeneratorViewModel;
            model.SelectedDeviceChanged.Execute(null);
        }

        /// <summary>
        /// Passes the test list's selection on to the view model's SelectedTestChanged command.
        /// </summary>
        private void TestList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PingGeneratorViewModel model = this.DataContext as PingGeneratorViewModel;
            model.SelectedTestChanged.Execute(null);
        }
    }
}
