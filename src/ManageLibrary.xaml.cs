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

        /// <summary>
        /// Hands a new device selection on to the view model, which rebuilds the port grid. The
        /// ComboBoxes in the grid raise the same event, so only the grid's own selection counts.
        /// </summary>
        private void DeviceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != sender)
                return;
            ManageLibraryViewModel model = this.DataContext as ManageLibraryViewModel;
            model.SelectedRowChanged.Execute(null);
        }
    }
}
