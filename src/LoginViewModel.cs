using System.Data;
using System.Windows.Controls;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// View model for the sign-in page. Sign-out loads it with an empty user, which clears the name;
    /// the password it clears itself after each attempt.
    /// </summary>
    class LoginViewModel : BaseViewModel
    {
        public LoginViewModel()
        {
            SignIn = new RelayCommand(SignInPressed);
        }

        private ICommand signIn;
        public ICommand SignIn
        {
            get { return signIn; }
            set { signIn = value; }
        }

        private string loginErrorMessage;
        public string LoginErrorMessage
        {
            get { return loginErrorMessage; }
            set { SetField(ref loginErrorMessage, value); }
        }

        /// <summary>
        /// The parameter is the page's PasswordBox. On success the next page gets the user name
        /// and user type as stored.
        /// </summary>
        private void SignInPressed(object parameter)
        {
            // The cast throws if the command is bound to anything other than a PasswordBox.
            PasswordBox passwordBox = (PasswordBox)parameter;
            string password = passwordBox.Password;
            // The box is cleared before any check, so it is empty after every attempt, failed or
            // not.
            passwordBox.Clear();

            if (string.IsNullOrEmpty(Username) || password == "")
            {
                LoginErrorMessage = "Please enter your username and password.";
                return;
            }

            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                // The user name goes in as a parameter, never concatenated into the SQL text.
                db.Establish_DB_Command("SELECT Username, Password, UserType FROM UserInfo WHERE Username = @username");
                db.CmdToExecute.Parameters.AddWithValue("@username", Username);
                using (DataTable dbData = db.Get_DataTable())
                {
                    // The connection closes once the rows are in the table; everything after reads
                    // only the DataTable.
                    db.Close_DB_Connection();
                    // Exactly one row is required, so duplicate user names also fail. Unknown
                    // user, duplicates and a wrong password all give the same message. The stored
                    // hash is trimmed of surrounding whitespace before the check.
                    if (dbData.Rows.Count != 1 || !CryptographyUtils.validatePassword(password, dbData.Rows[0]["Password"].ToString().Trim()))
                    {
                        LoginErrorMessage = "Username or password is incorrect.";
                        return;
                    }

                    LoginErrorMessage = "";
                    ChangePageEventArgs e = new ChangePageEventArgs();
                    e.NextPage = typeof(Intro);
                    // Index 0 is the user name as stored, not as typed; index 1 is the user type.
                    e.StringProperties = new string[] { dbData.Rows[0]["Username"].ToString(), dbData.Rows[0]["UserType"].ToString() };
                    OnChangePage(e);
                }
            }
        }

        public void ChangePageToRegistration(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(RegistrationView);
            // Two empty strings keep the same two-value shape that sign-in passes on.
            e.StringProperties = new string[] { "", "" };
            OnChangePage(e);
        }
    }
}
