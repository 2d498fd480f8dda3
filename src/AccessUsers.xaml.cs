using System.Windows;
using System.Windows.Controls;

using System.Data.SqlServerCe;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for AccessUsers.xaml
    /// </summary>
    public partial class AccessUsers : Page
    {
        /// <summary>
        /// Code-behind only loads the XAML; the page's behaviour is handled by
        /// AccessUsersViewModel.
        /// </summary>
        public AccessUsers()
        {
            InitializeComponent();
        }
    }
}
