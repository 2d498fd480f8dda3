using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HealthMonitor
{
    /// <summary>
    /// One device drawn on a TopologyCanvas: its icon framed in the colour of its status, and its
    /// name.
    /// </summary>
    public partial class TopologyIcon : UserControl
    {
        public static readonly DependencyProperty DeviceStatusProperty =
            DependencyProperty.Register("DeviceStatus", typeof(IconStatus), typeof(TopologyIcon));

        /// <summary>
        /// Takes name, status and image from the device's IconData; without an image of its own
        /// the icon of its device type is shown.
        /// </summary>
        public TopologyIcon(IconData source)
        {
            InitializeComponent();
            DeviceName = source.DeviceName;
            Image = source.Image ?? IconManager.GetImage(source.DeviceType);
            DeviceStatus = source.DeviceStatus;
            DataContext = this;
        }

        public string DeviceName { get; private set; }

        public ImageSource Image { get; private set; }

        public IconStatus DeviceStatus
        {
            get { return (IconStatus)GetValue(DeviceStatusProperty); }
            set { SetValue(DeviceStatusProperty, value); }
        }
    }
}
