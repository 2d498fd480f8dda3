using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// The home page a signed-in user lands on.
    /// </summary>
    public partial class Intro : Page
    {
        public Intro()
        {
            InitializeComponent();
        }
    }
}
