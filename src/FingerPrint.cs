using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace HealthMonitor
{
    /// <summary>
    /// A 32-byte value that stays the same on one machine: the SHA-256 hash of the built-in
    /// network adapter's MAC address or, where there is none, of the machine's GUID.
    /// </summary>
    static class FingerPrint
    {
        public static byte[] Value()
        {
            byte[] mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .OrderBy(n => n.Id)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(a => a.Length == 6);

            if (mac == null)
            {
                object guid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", "");
                mac = Encoding.UTF8.GetBytes((guid ?? "").ToString());
            }

            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(mac);
            }
        }
    }
}
