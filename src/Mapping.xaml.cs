using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for Mapping.xaml
    /// </summary>
    public partial class Mapping : Page
    {
        /// <summary>
        /// Blank page; the layout holds only an empty grid.
        /// </summary>
        public Mapping()
        {
            InitializeComponent();
        }
    }
}
