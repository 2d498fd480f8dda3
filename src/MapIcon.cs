using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// One device placed on a map, shown from its IconData at the IconData's placement. It is
    /// dragged by DraggableExtender, which also focuses it, and a click expands its details with
    /// the clear command.
    /// </summary>
    public partial class MapIcon : UserControl
    {
        public static readonly DependencyProperty IsIconFocusedProperty =
            DependencyProperty.Register("IsIconFocused", typeof(bool), typeof(MapIcon));

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(MapIcon));

        private IconData source;

        public MapIcon(IconData source)
        {
            InitializeComponent();
            this.source = source;
            DataContext = source;
            PlacementX = source.PlacementX;
            PlacementY = source.PlacementY;
            Canvas.SetLeft(this, PlacementX);
            Canvas.SetTop(this, PlacementY);
            DraggableExtender.SetCanDrag(this, true);
        }

        public string IPAddress
        {
            get { return source.IPAddress; }
        }

        public bool IsIconFocused
        {
            get { return (bool)GetValue(IsIconFocusedProperty); }
            set { SetValue(IsIconFocusedProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Placement relative to the map background, set when the icon is dropped.
        /// </summary>
        public double PlacementX { get; set; }

        public double PlacementY { get; set; }

        /// <summary>
        /// Hands the given icon's placement back to the IconData this icon shows, which the map's
        /// save writes to the database.
        /// </summary>
        public void UpdateSource(MapIcon icon)
        {
            source.PlacementX = icon.PlacementX;
            source.PlacementY = icon.PlacementY;
        }
    }
}
