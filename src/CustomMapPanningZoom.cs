using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// The map with its placed icons, panned and zoomed as one: the map image with a MapIconCanvas
    /// over it that holds a MapIcon for each placed device.
    /// </summary>
    public partial class CustomMapPanningZoom : UserControl
    {
        public static readonly DependencyProperty MapImageSourceProperty =
            DependencyProperty.Register("MapImageSource", typeof(string), typeof(CustomMapPanningZoom));

        /// <summary>
        /// Binds two-way by default, so a bound source receives the focused IP without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty FocusedIconIPProperty =
            DependencyProperty.Register("FocusedIconIP", typeof(string), typeof(CustomMapPanningZoom),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The handler runs only when a different collection is assigned; adding to the same
        /// collection does not rebuild the canvas.
        /// </summary>
        public static readonly DependencyProperty PlacedIconsProperty =
            DependencyProperty.Register("PlacedIcons", typeof(IEnumerable<MapIcon>), typeof(CustomMapPanningZoom),
                new PropertyMetadata(null, PlacedIconsChangedHandler));

        public static readonly DependencyProperty SelectedIconChangedProperty =
            DependencyProperty.Register("SelectedIconChanged", typeof(ICommand), typeof(CustomMapPanningZoom));

        public CustomMapPanningZoom()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since IconCanvas and MapImage exist only once the
            // XAML has loaded.
            IconCanvas.MapBackground = MapImage;
        }

        public string MapImageSource
        {
            get { return (string)GetValue(MapImageSourceProperty); }
            set { SetValue(MapImageSourceProperty, value); }
        }

        public string FocusedIconIP
        {
            get { return (string)GetValue(FocusedIconIPProperty); }
            set { SetValue(FocusedIconIPProperty, value); }
        }

        public IEnumerable<MapIcon> PlacedIcons
        {
            get { return (IEnumerable<MapIcon>)GetValue(PlacedIconsProperty); }
            set { SetValue(PlacedIconsProperty, value); }
        }

        public ICommand SelectedIconChanged
        {
            get { return (ICommand)GetValue(SelectedIconChangedProperty); }
            set { SetValue(SelectedIconChangedProperty, value); }
        }

        /// <summary>
        /// Puts the new icons on the canvas in place of the old ones; the focused device stays
        /// focused.
        /// </summary>
        private static void PlacedIconsChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CustomMapPanningZoom map = (CustomMapPanningZoom)sender;
            // Clearing first removes the old icons. It also lets the same icons be added again,
            // since an element can only have one parent. A null set leaves the canvas empty.
            map.IconCanvas.Children.Clear();
            if (map.PlacedIcons == null)
                return;

            foreach (MapIcon icon in map.PlacedIcons)
            {
                // An empty FocusedIconIP focuses nothing, even icons whose IPAddress is empty.
                // Every icon is reset, so only the match stays focused.
                icon.IsIconFocused = !string.IsNullOrEmpty(map.FocusedIconIP) && icon.IPAddress == map.FocusedIconIP;
                map.IconCanvas.Children.Add(icon);
            }
        }
    }
}
