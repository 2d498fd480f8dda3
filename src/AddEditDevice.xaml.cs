/*
 * Code-behind for the device add/edit page: it only loads its XAML, and its checkbox-checked
 * handler has an empty body.
 */
using System.Windows;
using System.Windows.Controls;

using System.Data.SqlServerCe;

using Microsoft.Win32;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for AddEditDevice.xaml
    /// </summary>
    public partial class AddEditDevice : Page
    {
        public AddEditDevice()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
