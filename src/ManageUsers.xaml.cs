/*
 * WPF page whose constructor only loads its XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;


namespace HealthMonitor
{
    public partial class ManageUsers : Page
    {
        public ManageUsers()
        {
            InitializeComponent();
        }
    }
}
