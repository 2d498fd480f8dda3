/*
 * Code-behind for the ONVIF discovery page; it only loads the XAML.
 */
using System.Windows.Controls;

namespace HealthMonitor
{
    public partial class OnvifDiscovery : Page
    {
        public OnvifDiscovery()
        {
            InitializeComponent();
        }
    }
}
