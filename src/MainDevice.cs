/*
 * Carries one device's data as plain settable properties with no logic: ID, name, address,
 * credentials, type, map ID and X/Y placement.
 */
namespace HealthMonitor
{
    public class MainDevice
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string IPAddress { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string DeviceType { get; set; }

        public int MapId { get; set; }

        public int PlacementX { get; set; }
        public int PlacementY { get; set; }
    }
}
