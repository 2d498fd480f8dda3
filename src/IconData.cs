using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace HealthMonitor
{
    /// <summary>
    /// Data behind one device icon on a map or in the topology view.
    /// </summary>
    public class IconData : INotifyPropertyChanged
    {
        /// <summary>
        /// Every setter raises this with its own property name, even when the new value equals the
        /// old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private ImageSource image;
        private string deviceName;
        private string ipAddress;
        private string deviceType;
        private string parentDevice;
        private string port;
        private string alerts;
        private bool isPlaced;
        private double placementX;
        private double placementY;
        private IconStatus deviceStatus;
        private ICommand clearIcon;

        /// <summary>
        /// Leaves every field at its default: null strings, image and command, false IsPlaced, zero
        /// coordinates and the default IconStatus.
        /// </summary>
        public IconData()
        {
        }

        /// <summary>
        /// zIndex is taken for the callers' sake; nothing reads it.
        /// </summary>
        public IconData(ImageSource image, string deviceName, string ipAddress, string deviceType, string parentDevice, string port,
            string alerts, bool isPlaced, double placementX, double placementY, int zIndex, IconStatus status)
        {
            // The constructor writes the fields directly, so no PropertyChanged fires while
            // building the object, and ClearIcon stays null.
            this.image = image;
            this.deviceName = deviceName;
            this.ipAddress = ipAddress;
            this.deviceType = deviceType;
            this.parentDevice = parentDevice;
            this.port = port;
            this.alerts = alerts;
            this.isPlaced = isPlaced;
            this.placementX = placementX;
            this.placementY = placementY;
            this.deviceStatus = status;
        }

        /// <summary>
        /// Each string passed to OnPropertyChanged must match its property name exactly, including
        /// "IPAddress", or bindings on that property will not refresh.
        /// </summary>
        public ImageSource Image { get { return image; } set { image = value; OnPropertyChanged("Image"); } }
        public string DeviceName { get { return deviceName; } set { deviceName = value; OnPropertyChanged("DeviceName"); } }
        public string IPAddress { get { return ipAddress; } set { ipAddress = value; OnPropertyChanged("IPAddress"); } }
        public string DeviceType { get { return deviceType; } set { deviceType = value; OnPropertyChanged("DeviceType"); } }
        public string ParentDevice { get { return parentDevice; } set { parentDevice = value; OnPropertyChanged("ParentDevice"); } }
        public string Port { get { return port; } set { port = value; OnPropertyChanged("Port"); } }
        public string Alerts { get { return alerts; } set { alerts = value; OnPropertyChanged("Alerts"); } }
        public bool IsPlaced { get { return isPlaced; } set { isPlaced = value; OnPropertyChanged("IsPlaced"); } }
        public double PlacementX { get { return placementX; } set { placementX = value; OnPropertyChanged("PlacementX"); } }
        public double PlacementY { get { return placementY; } set { placementY = value; OnPropertyChanged("PlacementY"); } }
        public IconStatus DeviceStatus { get { return deviceStatus; } set { deviceStatus = value; OnPropertyChanged("DeviceStatus"); } }
        public ICommand ClearIcon { get { return clearIcon; } set { clearIcon = value; OnPropertyChanged("ClearIcon"); } }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if
            // the last subscriber leaves in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
