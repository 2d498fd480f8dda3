using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// The map with its placed icons, panned and zoomed as one.
    /// </summary>
    public class CustomMapPanningZoom : UserControl
    {
        public string FocusedIconIP { get; set; }

        public IEnumerable<MapIcon> PlacedIcons { get; set; }

        public ICommand SelectedIconChanged { get; set; }
    }
}
