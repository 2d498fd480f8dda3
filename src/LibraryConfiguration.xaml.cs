using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// The device-type and icon settings page.
    /// </summary>
    public partial class LibraryConfiguration : Page
    {
        public LibraryConfiguration()
        {
            InitializeComponent();
        }
    }
}
