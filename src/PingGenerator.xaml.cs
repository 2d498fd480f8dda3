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
        /// Loads the page's XAML; the page has no logic here.
        /// </summary>
        public PingGenerator()
        {
            InitializeComponent();
        }
    }
}
