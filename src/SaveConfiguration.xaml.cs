/*
 * Code-behind for a WPF page; its constructor only runs InitializeComponent to build the page from
 * its markup.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for SaveConfiguration.xaml
    /// </summary>
    public partial class SaveConfiguration : Page
    {
        public SaveConfiguration()
        {
            this.InitializeComponent();
        }
    }
}
