using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// One device drawn on a TopologyCanvas.
    /// </summary>
    public class TopologyIcon : UserControl
    {
        public string DeviceName { get; set; }

        public IconStatus DeviceStatus { get; set; }
    }
}
