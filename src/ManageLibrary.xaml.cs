using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;

namespace HealthMonitor
{
    public partial class ManageLibrary : Page
    {
        public ManageLibrary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the request handled stops the page from scrolling whenever a ComboBox gets focus
        /// or opens.
        /// </summary>
        private void ComboBox_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
    }
}
