using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// One device placed on a map.
    /// </summary>
    public class MapIcon : UserControl
    {
        public string IPAddress { get; set; }

        public bool IsIconFocused { get; set; }

        public bool IsExpanded { get; set; }

        public double PlacementX { get; set; }

        public double PlacementY { get; set; }

        public void UpdateSource(MapIcon icon)
        {
        }
    }
}
