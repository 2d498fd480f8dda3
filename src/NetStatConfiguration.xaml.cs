/*
 * Code-behind that only loads the filter configuration page's markup.
 */
namespace HealthMonitor
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class NetStatConfiguration : Page
    {
        public NetStatConfiguration()
        {
            this.InitializeComponent();
        }
    }
}
