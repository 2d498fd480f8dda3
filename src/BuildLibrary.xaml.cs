/*
 * Code-behind for a page that only builds its content from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    public partial class BuildLibrary : Page
    {
        public BuildLibrary()
        {
            InitializeComponent();
        }
    }
}
