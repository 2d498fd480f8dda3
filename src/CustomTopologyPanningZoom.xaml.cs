namespace HealthMonitor {
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// CustomTopologyPanningZoom
    /// </summary>
    public partial class CustomTopologyPanningZoom : System.Windows.Controls.UserControl {
        
        public CustomTopologyPanningZoom() {
            // Creates the ZoomBorder and the TopologyCanvas it pans and zooms from XAML. Named
            // elements are null before this call.
            InitializeComponent();
        }
    }
}
