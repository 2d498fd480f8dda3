using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// The registration page for a serial number and licence key.
    /// </summary>
    public partial class RegistrationView : Page
    {
        public RegistrationView()
        {
            InitializeComponent();
        }
    }
}
