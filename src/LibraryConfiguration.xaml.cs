using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// The device-type and icon settings page.
    /// </summary>
    public partial class LibraryConfiguration : Page
    {
        public LibraryConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// RemoveIconImage reads the icon's path from a ComboBoxItem, so the item of the icon chosen
        /// in the icon list is handed on; an icon chosen without the list open has no item yet, and
        /// one is made for it.
        /// </summary>
        private void RemoveIconImage_Click(object sender, RoutedEventArgs e)
        {
            LibraryConfigurationViewModel model = this.DataContext as LibraryConfigurationViewModel;
            ComboBoxItem item = IconImages.ItemContainerGenerator.ContainerFromItem(IconImages.SelectedItem) as ComboBoxItem;
            model.RemoveIconImagePress.Execute(item ?? new ComboBoxItem() { Content = IconImages.SelectedItem });
        }
    }
}
