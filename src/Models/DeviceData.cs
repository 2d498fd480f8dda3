/*
 * Plain property bag pairing a device name with a parent IP and port number.
 */
namespace HealthMonitor.Models
{
    class DeviceData
    {
        public string ParentIp { get; set; }
        public int PortNumber { get; set; }
        public string DeviceName { get; set; }
        public bool Overwrite { get; set; }
    }

}
