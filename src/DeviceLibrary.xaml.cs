/*
 * Code-behind for a page that just builds itself from XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace HealthMonitor
{
    public partial class DeviceLibrary : Page
    {
        public DeviceLibrary()
        {
            InitializeComponent();
        }
    }
}
