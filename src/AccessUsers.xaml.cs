using System.Windows;
using System.Windows.Controls;

using System.Data.SqlServerCe;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for AccessUsers.xaml
    /// </summary>
    public partial class AccessUsers : Page
    {
        /// <summary>
        /// Code-behind only loads the XAML; the page's behaviour is handled by
        /// AccessUsersViewModel.
        /// </summary>
        public AccessUsers()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Edits of the new user's fields clear their errors through the view model's commands; the
        /// view model empties a field before it sets a new error, so its own clearing keeps it.
        /// </summary>
        private void NewUsernameChanged(object sender, TextChangedEventArgs e)
        {
            (this.DataContext as AccessUsersViewModel).UsernameChange.Execute(null);
        }

        private void NewPasswordChanged(object sender, TextChangedEventArgs e)
        {
            (this.DataContext as AccessUsersViewModel).PasswordChange.Execute(null);
        }

        private void NewUserTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as AccessUsersViewModel).UserTypeChange.Execute(null);
        }
    }
}
