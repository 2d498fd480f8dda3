using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for Mapping.xaml
    /// </summary>
    public partial class Mapping : Page
    {
        /// <summary>
        /// The map with its placed devices, the palette of unplaced ones and the map buttons.
        /// </summary>
        public Mapping()
        {
            InitializeComponent();
        }
    }
}
