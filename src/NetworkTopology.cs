using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data.SqlServerCe;
using System.Management;
using System.Net.NetworkInformation;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for NetworkTopology.xaml
    /// </summary>
    public partial class NetworkTopology : Page
    {
        /// <summary>
        /// The device list and the topology of the device chosen in it.
        /// </summary>
        public NetworkTopology()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands a new choice in the device list on to the view model, which draws that device.
        /// </summary>
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NetworkTopologyViewModel model = this.DataContext as NetworkTopologyViewModel;
            model.SelectedDeviceChanged.Execute(((ListBox)sender).SelectedItem);
        }
    }
}
