using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// A border whose child can be panned and zoomed.
    /// </summary>
    public class ZoomBorder : Border
    {
    }
}
