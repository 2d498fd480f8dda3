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
            // Builds the page from MapSelect.xaml: the shown image with its name and the buttons
            // that browse, load, remove and select images.
            InitializeComponent();
        }
    }
}
