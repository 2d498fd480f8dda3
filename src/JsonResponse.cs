/*
 * Holds an error message and a license key as two settable strings.
 */
namespace HealthMonitor
{
    public class JsonResponse
    {
        public string Error { get; set; }
        public string LicenseKey { get; set; }
    }
}
