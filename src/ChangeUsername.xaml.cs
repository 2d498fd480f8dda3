/*
 * Renames the user held in Username. The page forwards every edit of the new-name box to the view
 * model, which validates the name, checks UserInfo for a row that already has it, and then updates
 * the user's row. UsernameErrorMessage and IsUsernameError hold the single current error, and
 * UsernameIsChanged clears them on any edit. After a rename Username holds the new name, so going
 * back passes it to ManageUsers with Privilege.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace HealthMonitor
{
    public partial class ChangeUsername : Page
    {
        public ChangeUsername()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Edits of the new name clear the error through UsernameIsChanged; the view model empties
        /// the field before it sets a new error, so its own clearing keeps it.
        /// </summary>
        private void NewUsernameChanged(object sender, TextChangedEventArgs e)
        {
            (this.DataContext as ChangeUsernameViewModel).UsernameIsChanged.Execute(null);
        }
    }


    class ChangeUsernameViewModel : BaseViewModel
    {
        /*
         * COMMANDS
         * -------------
         */
        private System.Windows.Input.ICommand backButton;
        private System.Windows.Input.ICommand changeUsername;
        private System.Windows.Input.ICommand usernameIsChanged;

        //New username
        private string newUsername;
        private string usernameErrorMessage;
        private bool isUsernameError;

        /*
         * CONSTRUCTOR
         * -------------
         */
        public ChangeUsernameViewModel()
        {

            BackButton = new RelayCommand(ChangePageBack, (param) => true);
            ChangeUsername = new RelayCommand(ChangeUsernamePressed, (param) => true);

            UsernameIsChanged = new RelayCommand(UsernameIsChanging, (param) => true);
        }

        /*
         * Virtual method from BaseViewModel
         * ---------------------------------
         */
        public override void LoadViewModel(ChangePageEventArgs args)
        {
            // StringProperties needs [0] user name and [1] privilege, the same layout
            // ChangePageBack sends.
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];

            // Each load starts with an empty new name and no message.
            NewUsername = "";
            UsernameErrorMessage = "";
        }



        /*
         * COMMANDS
         * --------------------
         */
        public void ChangeUsernamePressed(Object param)
        {
            
            // A null or empty name stops here, before the pattern and the database are reached.
            if (String.IsNullOrEmpty(NewUsername))
            {
                newUsername = "";
                UsernameErrorMessage = "Username field is empty";
                IsUsernameError = true;
                return;
            }
                

            // The pattern allows 1 to 20 letters, digits, dots and underscores, with no dot or
            // underscore first, last, or two in a row. For example, "john.doe" and "j_d2" pass,
            // while "_john", "john." and "john._doe" fail.
            Regex validUsernameRegex = new Regex(@"^(?=.{1,20}$)(?![_.])(?!.*[_.]{2})[a-zA-Z0-9._]+(?<![_.])$");
            if (!validUsernameRegex.IsMatch(NewUsername))
            {
                NewUsername = "";
                UsernameErrorMessage = "Username needs to be between 1 and 20 characters. Characters allowed are Letters, Numbers, . and _";
                IsUsernameError = true;
                return;
            }

            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();

                String SQLStatement = "SELECT * FROM UserInfo where Username = @username";
                db.Establish_DB_Command(SQLStatement);
                // Any existing row with the new name counts as taken, including the user's own.
                // For example, Username "alice" with NewUsername "alice" finds a row and is
                // refused.
                db.CmdToExecute.Parameters.AddWithValue("@username", NewUsername);

                using (DataTable dbData = db.Get_DataTable())
                {
                    if (dbData.Rows.Count > 0)
                    {
                        // Unlike a format error, the taken name stays in the box so it can be
                        // edited.
                        UsernameErrorMessage = "Username already exists, please enter a different name.";
                        IsUsernameError = true;

                        db.Close_DB_Connection();

                        return;
                    }
                }


                // The row matched by the current name gets the new one, with both names bound as
                // parameters.
                SQLStatement = "UPDATE UserInfo SET Username = @newusername WHERE Username = @oldusername";

                db.Establish_DB_Command(SQLStatement);

                db.CmdToExecute.Parameters.AddWithValue("@newusername", NewUsername);
                db.CmdToExecute.Parameters.AddWithValue("@oldusername", Username);
                db.Execute_SQL();
                db.Close_DB_Connection();
            }

            // Username follows the rename so later renames and ChangePageBack use the new name.
            Username = NewUsername;
            NewUsername = "";
            
        }


        public void UsernameIsChanging(Object param)
        {
            // Both values are cleared on every edit, whether or not an error is showing.
            IsUsernameError = false;
            UsernameErrorMessage = "";
        }

        public void ChangePageBack(Object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage =  typeof(ManageUsers);
            args.StringProperties = new[] { Username, Privilege };
            OnChangePage(args);
        }

        /*
         * PROPERTIES
         * ----------------
         */
        //COMMANDS
        public System.Windows.Input.ICommand BackButton
        {
            get
            {
                return backButton;
            }
            set
            {
                backButton = value;
            }
        }

        public System.Windows.Input.ICommand ChangeUsername
        {
            get
            {
                return changeUsername;
            }

            set
            {
                changeUsername = value;
            }
        }

        public System.Windows.Input.ICommand UsernameIsChanged
        {
            get
            {
                return usernameIsChanged;
            }
            set
            {
                usernameIsChanged = value;
            }
        }

        //FORM PROPERTIES
        public string NewUsername
        {
            get
            {
                return newUsername;
            }
            set
            {
                SetField(ref newUsername, value, "NewUsername");
            }
        }

        public string UsernameErrorMessage
        {
            get
            {
                return usernameErrorMessage;
            }
            set
            {
                SetField(ref usernameErrorMessage, value, "UsernameErrorMessage");
            }
        }
        public bool IsUsernameError
        {
            get
            {
                return isUsernameError;
            }
            set
            {
                SetField(ref isUsernameError, value, "IsUsernameError");
            }
        }
    }
}
