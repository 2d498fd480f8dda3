using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace HealthMonitor
{
    public partial class MapSelect : Page
    {
        public MapSelect()
        {
            // Builds the page from MapSelect.xaml, which declares no content, so the page starts
            // empty.
            InitializeComponent();
        }
    }
}
