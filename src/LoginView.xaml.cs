using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// The sign-in page; MainWindow's first content.
    /// </summary>
    public partial class LoginView : Page
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
