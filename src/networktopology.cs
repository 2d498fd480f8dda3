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
        /// The page is empty for now; the topology view will go in its grid.
        /// </summary>
        public NetworkTopology()
        {
            InitializeComponent();
        }
    }
}
