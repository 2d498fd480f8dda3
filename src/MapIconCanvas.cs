using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// The canvas that holds the icons placed on a map, laid over the map's image.
    /// </summary>
    public class MapIconCanvas : Canvas
    {
        /// <summary>
        /// The map image the placements are measured from.
        /// </summary>
        public UIElement MapBackground { get; set; }

        /// <summary>
        /// Turns a point on this canvas into the same point on the map image, so placements are
        /// stored as places on the map whatever the pan and zoom.
        /// </summary>
        public Point PositionWithRespectToBackground(Point position)
        {
            if (MapBackground == null)
                return position;

            return TranslatePoint(position, MapBackground);
        }
    }
}
