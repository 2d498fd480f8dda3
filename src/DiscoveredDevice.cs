/*
 * Plain data holder for a found device, turned into table rows by DictionaryToDataTableConverter.
 * The constructor sets Device, IPAddress, InLibrary and Name, and all four remain publicly
 * settable.
 */
using System;

namespace HealthMonitor
{
    class DiscoveredDevice
    {
        public String Device { get; set; }
        public String IPAddress { get; set; }
        public bool InLibrary { get; set; }
        public String Name { get; set; }
        public DiscoveredDevice(String Device, String IPAddress, bool InLibrary, String Name)
        {
            this.Device = Device;
            this.IPAddress = IPAddress;
            this.InLibrary = InLibrary;
            this.Name = Name;
        }
    }
}
