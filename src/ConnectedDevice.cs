namespace HealthMonitor
{
    /// <summary>
    /// This class is the backing class for the ConnectedDevice SQL Table. It represents any subdevice that is connected to the main device.
    /// </summary>
    public class ConnectedDevice
    {
        #region Properties
        public int ID { get; set; }

        public string ParentIP { get; set; }

        public string Name { get; set; }
        public string IPAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string DeviceType { get; set; }
        /// <summary>
        /// Nullable, so a row may have no port value.
        /// </summary>
        public int? MainPort { get; set; }

        /// <summary>
        /// PlacementX and PlacementY hold the device's position as whole numbers.
        /// </summary>
        public int PlacementX { get; set; }
        public int PlacementY { get; set; }
        #endregion

    }
}
