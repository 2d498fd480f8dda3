using System.Windows;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for Email.xaml
    /// </summary>
    public partial class Email : Page
    {
        /// <summary>
        /// Builds the page from its XAML; the handlers below only pass the password between the
        /// PasswordBox, which cannot be bound, and the view model.
        /// </summary>
        public Email()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the stored password, which LoadViewModel has just set, each time the page opens,
        /// and hands the box's text back, so a save with no password stored saves an empty one.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordInput.Password = (DataContext as EmailViewModel).EmailPassword ?? "";
            (DataContext as EmailViewModel).EmailPassword = PasswordInput.Password;
        }

        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as EmailViewModel).EmailPassword = PasswordInput.Password;
        }
    }
}
