using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// The canvas that holds the icons placed on a map.
    /// </summary>
    public class MapIconCanvas : Canvas
    {
        public Point PositionWithRespectToBackground(Point position)
        {
            return position;
        }
    }
}
