/*
 * Code-behind for a WPF page that shows or hides a detail row when a toggle button is clicked and
 * passes trigger list selection changes to the view model. The toggle handler walks up the visual
 * tree from the button to the second enclosing Grid and sets the height of that grid's third row.
 */
namespace HealthMonitor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for AlertConfiguration.xaml
    /// </summary>
    public partial class AlertConfiguration : Page
    {
        public AlertConfiguration()
        {
            InitializeComponent();
        }
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (((ToggleButton)sender).IsChecked.Value)
            {
                Grid parent = (sender as DependencyObject).FindAncestor<Grid>();
                if(parent!=null)
                {
                    // Starting from the parent's visual parent makes the search skip the first
                    // Grid and land on the next Grid out.
                    Grid grandparent = VisualTreeHelper.GetParent(parent).FindAncestor<Grid>();
                    if(grandparent!=null)
                    {
                        // Index 2 is the third row, so the outer grid needs at least three row
                        // definitions.
                        grandparent.RowDefinitions[2].Height = new GridLength(100);
                    }
                }
            }
            else
            {
                Grid parent = (sender as DependencyObject).FindAncestor<Grid>();
                if (parent != null)
                {
                    Grid grandparent = VisualTreeHelper.GetParent(parent).FindAncestor<Grid>();
                    if (grandparent != null)
                    {
                        // A height of zero hides the row while keeping its content in the tree.
                        grandparent.RowDefinitions[2].Height = new GridLength(0);
                    }
                }
           }
       }

        /// <summary>
        /// Passes a new selection in the trigger list on to the view model, which shows its
        /// description.
        /// </summary>
        private void TriggerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as AlertConfigurationViewModel).SelectedTriggerChanged.Execute(null);
        }
    }
}
