using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for Email.xaml
    /// </summary>
    public partial class Email : Page
    {
        /// <summary>
        /// Builds the page from its XAML; this page's code holds no other logic.
        /// </summary>
        public Email()
        {
            InitializeComponent();
        }
    }
}
