/*
 * Backs the user-administration page: it loads the UserInfo table for display with passwords
 * masked, validates and inserts new users, and deletes a selected one. Username and Privilege
 * arrive through LoadViewModel from the page-change arguments and are passed back unchanged when
 * returning to ManageUsers. Each add or remove opens a DBUtil connection, runs its checks and
 * statement, then re-reads the whole table and replaces UserTable so the grid refreshes. The
 * page's field-edit commands clear the error flags and message that AddUserButtonPressed sets, so
 * the add path and the change handlers share that validation state.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using System.Data;
using System.Data.SqlServerCe;

using System.Windows.Input;
using System.Windows.Controls;

using System.Windows.Forms;

namespace HealthMonitor
{
    class AccessUsersViewModel : BaseViewModel
    {
        #region Fields

        private ICommand backButton;
        private ICommand addUserButtonPress;
        private Boolean canAddUserButtonPress;
        private String addUserErrorMessage;
        private Boolean isUsernameError;
        private Boolean isPasswordError;
        private Boolean isUserTypeError;

        private ICommand removeUserButtonPress;
        private Boolean canRemoveUserButtonPress;
        private String removeUserErrorMessage;

        /// <summary>
        /// Backing store for the grid; every refresh replaces the whole table rather than editing
        /// its rows.
        /// </summary>
        private DataTable userTable;

        private String newUsername;
        private String newPassword;
        /// <summary>
        /// 1 selects Admin and 2 selects Viewer; any other value, including the 0 it is reset to
        /// after a successful add, fails validation.
        /// </summary>
        private int newUserType;

        private ICommand usernameChange;
        private ICommand passwordChange;
        private ICommand userTypeChange;

        /// <summary>
        /// Holds the grid's current selection; removal expects a DataRowView and treats anything
        /// else, including null, as nothing selected.
        /// </summary>
        private Object selectedUser;

        #endregion //Fields

        #region Properties

        public ICommand BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }
        public ICommand AddUserButtonPress
        {
            get { return addUserButtonPress; }
            set { addUserButtonPress = value; }
        }
        public bool CanAddUserButtonPress
        {
            get { return canAddUserButtonPress; }
            set { canAddUserButtonPress = value; }
        }
        public String AddUserErrorMessage
        {
            get { return addUserErrorMessage; }
            set { SetField<string>(ref addUserErrorMessage, value, "AddUserErrorMessage"); }
        }
        public Boolean IsUsernameError
        {
            get { return isUsernameError; }
            set { SetField<Boolean>(ref isUsernameError, value, "IsUsernameError"); }
        }
        public Boolean IsPasswordError
        {
            get { return isPasswordError; }
            set { SetField<Boolean>(ref isPasswordError, value, "IsPasswordError"); }
        }
        public Boolean IsUserTypeError
        {
            get { return isUserTypeError; }
            set { SetField<Boolean>(ref isUserTypeError, value, "IsUserTypeError"); }
        }


        public ICommand RemoveUserButtonPress
        {
            get { return removeUserButtonPress; }
            set { removeUserButtonPress = value; }
        }
        public bool CanRemoveUserButtonPress
        {
            get { return canRemoveUserButtonPress; }
            set { canRemoveUserButtonPress = value; }
        }
        public String RemoveUserErrorMessage
        {
            get { return removeUserErrorMessage; }
            set { SetField<string>(ref removeUserErrorMessage, value, "RemoveUserErrorMessage"); }
        }

        public DataTable UserTable
        {
            get { return userTable; }
            set { SetField<DataTable>(ref userTable, value, "UserTable"); }
        }

        public String NewUsername
        {
            get { return newUsername; }
            set { SetField<String>(ref newUsername, value, "NewUsername"); }
        }
        public String NewPassword
        {
            get { return newPassword; }
            set { SetField<String>(ref newPassword, value, "NewPassword"); }
        }
        public int NewUserType
        {
            get { return newUserType; }
            set { SetField<int>(ref newUserType, value, "NewUserType"); }
        }

        public ICommand UsernameChange
        {
            get { return usernameChange; }
            set { usernameChange = value; }
        }
        public ICommand PasswordChange
        {
            get { return passwordChange; }
            set { passwordChange = value; }
        }
        public ICommand UserTypeChange
        {
            get { return userTypeChange; }
            set { userTypeChange = value; }
        }
        public Object SelectedUser
        {
            get { return selectedUser; }
            set { SetField<Object>(ref selectedUser, value, "SelectedUser"); }
        }

        #endregion//Properties

        #region Constructor

        /// <summary>
        /// Removal starts disabled and only LoadViewModel turns it on, for Admin privilege; adding
        /// starts enabled, and the three change commands can always run so that any edit can clear
        /// errors.
        /// </summary>
        public AccessUsersViewModel()
        {
            //Back button returns to the ManageUsers page
            BackButton = new RelayCommand(ChangePageBack, param => true);

            CanAddUserButtonPress = true;
            CanRemoveUserButtonPress = false;

            AddUserButtonPress = new RelayCommand(AddUserButtonPressed, param => CanAddUserButtonPress);
            RemoveUserButtonPress = new RelayCommand(RemoveUserButtonPressed, param => CanRemoveUserButtonPress);

            UsernameChange = new RelayCommand(UsernameIsChanging, param => true);
            PasswordChange = new RelayCommand(PasswordIsChanging, param => true);
            UserTypeChange = new RelayCommand(UserTypeIsChanging, param => true);
        }
        
        #endregion //Constructor

        #region Methods

        /// <summary>
        /// StringProperties must hold the username at index 0 and the privilege at index 1, or the
        /// indexing throws.
        /// </summary>
        public override void LoadViewModel(ChangePageEventArgs args)
        {
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];

            // Resets the add message and the username flag so a revisited page does not show a
            // stale error.
            AddUserErrorMessage = "";
            IsUsernameError = false;

            if(Privilege == "Admin")
            {
                CanRemoveUserButtonPress = true;
            }

            //Get the rows for the user table
            using (DBUtil dbUtil = new DBUtil())
            {
                dbUtil.Establish_DB_Connection();

                String sqlQuery = "SELECT Username, Password, UserType FROM UserInfo";
                dbUtil.Establish_DB_Command(sqlQuery);
                using (DataTable table = dbUtil.Get_DataTable())
                {
                    foreach(DataRow row in table.Rows)
                    {
                        // The stored value is a PBKDF2 hash; each cell is overwritten in memory
                        // with a fixed mask before binding, and no update is sent back to the
                        // database.
                        row["Password"] = "••••••••";
                    }

                    UserTable = table;
                }

                dbUtil.Close_DB_Connection();
            }

        }

        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            // Returns to ManageUsers with the same username and privilege, so the next page keeps
            // the signed-in identity.
            args.NextPage = typeof(ManageUsers);
            args.StringProperties = new string[] { Username, Privilege };
            this.OnChangePage(args);
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each setting one message and
        /// one flag: empty username, username pattern, empty password, password length, user type,
        /// then the user limit and a duplicate name in the database. The password is hashed and the
        /// row inserted only when all of them pass.
        /// </summary>
        public void AddUserButtonPressed(object param)
        {
            //Username, password and userType are all mandatory fields
            if(String.IsNullOrEmpty(NewUsername))
            {
                newUsername = "";
                NewPassword = "";
                AddUserErrorMessage = "Username field is empty";
                IsUsernameError = true;
            }
            else
            {
                // Allows 1 to 20 letters, digits, dots and underscores, with no dot or underscore
                // at the start, at the end or next to another: "john.doe" passes, while "_john",
                // "john_", "a..b" and a 21-character name fail.
                Regex regex = new Regex(@"^(?=.{1,20}$)(?![_.])(?!.*[_.]{2})[a-zA-Z0-9._]+(?<![_.])$");

                if (!regex.IsMatch(NewUsername))
                {
                    // The fields are emptied before the message and flag are set; setting the
                    // error first would let the page's change handlers wipe it straight away.
                    NewUsername = "";
                    NewPassword = "";
                    AddUserErrorMessage = "Username needs to be between 1 and 20 characters. Characters allowed are Letters, Numbers, . and _";
                    IsUsernameError = true;
                }    
                else if(String.IsNullOrEmpty(NewPassword))
                {
                    AddUserErrorMessage = "Password field is empty";
                    IsPasswordError = true;
                }
                else
                {
                    // The pattern is only a length lookahead, so any characters count: "abc12" (5)
                    // fails, "secret1" (7) passes, and 21 characters fail.
                    Regex pwdRegex = new Regex(@"^(?=.{6,20}$)");

                    if (!pwdRegex.IsMatch(NewPassword))
                    {
                        NewPassword = "";
                        AddUserErrorMessage = "Password must be between 6 and 20 characters long.";
                        IsPasswordError = true;
                    }
                    else if ((NewUserType != 1) && (NewUserType != 2))
                    {
                        // Reached when no type is chosen, for example while the selection is still
                        // at the reset value 0.
                        AddUserErrorMessage = "You must select a user type for new user.";
                        IsUserTypeError = true;
                    }
                    else
                    {
                        using (DBUtil dbUtil = new DBUtil())
                        {
                            dbUtil.Establish_DB_Connection();

                            //first check if user table size is less than 10
                            String sqlQuery = "SELECT COUNT(Username) from UserInfo";
                            dbUtil.Establish_DB_Command(sqlQuery);
                            using (DataTable table = dbUtil.Get_DataTable())
                            {
                                // COUNT returns one row with one cell; converting it through its
                                // string gives the current number of users.
                                int count = Convert.ToInt32(table.Rows[0][0].ToString());

                                // Limit of ten users: with 9 the add goes ahead and makes 10, with
                                // 10 it is refused. This return and the duplicate one below leave
                                // the typed fields in place for correction.
                                if (count >= 10 )
                                {
                                    AddUserErrorMessage = "Could not add user, maximum amount of users has been reached.";
                                    dbUtil.Close_DB_Connection();
                                    return;
                                }
                            }

                            //Now check if username is not already taken
                            sqlQuery = "SELECT * FROM UserInfo where Username = @username";
                            dbUtil.Establish_DB_Command(sqlQuery);
                            // The entered name is bound as a parameter, not spliced into the SQL
                            // text; any matching row means the name is taken.
                            dbUtil.CmdToExecute.Parameters.AddWithValue("@username", NewUsername);
                            using (DataTable table = dbUtil.Get_DataTable())
                            {
                                if (table.Rows.Count > 0)
                                {
                                    AddUserErrorMessage = "Username already exists, please enter a different name.";
                                    dbUtil.Close_DB_Connection();
                                    return;
                                }
                            }

                            //Hash password for new user and insert into UserInfo
                            String newPasswordHash = CryptographyUtils.CreatePBKDF2Hash(NewPassword);
                            String newUserTypeString = "";

                            // Validation above guarantees 1 or 2 here, so the else branch handles
                            // 2, Viewer.
                            if (NewUserType == 1)
                            {
                                newUserTypeString = "Admin";
                            }
                            else
                            {
                                newUserTypeString = "Viewer";
                            }
                            sqlQuery = "INSERT INTO UserInfo (Username, Password, UserType) VALUES (@username, @pwd, @userType)";
                            dbUtil.Establish_DB_Command(sqlQuery);
                            dbUtil.CmdToExecute.Parameters.AddWithValue("@username", NewUsername);
                            dbUtil.CmdToExecute.Parameters.AddWithValue("@pwd", newPasswordHash);
                            dbUtil.CmdToExecute.Parameters.AddWithValue("@userType", newUserTypeString);
                            // The insert runs before the re-query so the refreshed table includes
                            // the new user.
                            dbUtil.Execute_SQL();

                            //Update table on gui
                            sqlQuery = "SELECT Username, Password, UserType FROM UserInfo";
                            dbUtil.Establish_DB_Command(sqlQuery);
                            using (DataTable newTable = dbUtil.Get_DataTable())
                            {
                                foreach (DataRow row in newTable.Rows)
                                {
                                    row["Password"] = "••••••••";
                                }

                                UserTable = newTable;
                            }
                            dbUtil.Close_DB_Connection();
                        }

                        // The inputs are cleared only after a successful insert.
                        NewPassword = "";
                        NewUsername = "";
                        NewUserType = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the user selected in the grid. An admin cannot remove their own account and the
        /// last Admin row is kept, while Viewer rows are deleted without checks. Afterwards the
        /// table is re-read and rebound.
        /// </summary>
        public void RemoveUserButtonPressed(object param)
        {
            // Cleared first so that a message from an earlier attempt does not stay after a
            // successful delete.
            RemoveUserErrorMessage = "";

            //first check if anything is selected
            DataRowView drv = SelectedUser as DataRowView;

            if(drv == null)
            {
                // A missing selection is reported in a modal Windows Forms box rather than through
                // the message property.
                System.Windows.Forms.MessageBox.Show("You must select a user to delete", "Attention", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                DataRow row = drv.Row;

                // The casts assume the Username and UserType cells hold strings; a DBNull in
                // either would throw.
                String username = (String)row["Username"];
                String userType = (String)row["UserType"];
                String sqlQuery;

                using (DBUtil dbUtil = new DBUtil())
                {
                    dbUtil.Establish_DB_Connection();

                    //If its an admin, check if its the last admin and if we're removing ourselves from the table
                    if(userType == "Admin")
                    {
                        // Compared against the signed-in username received in LoadViewModel.
                        if(username == Username)
                        {
                            RemoveUserErrorMessage = "Cannot delete your own user";
                            return;
                        }

                        sqlQuery = "SELECT Username FROM UserInfo WHERE UserType='Admin'";
                        dbUtil.Establish_DB_Command(sqlQuery);
                        using (DataTable table = dbUtil.Get_DataTable())
                        {
                            // The selected admin is itself in this result, so a count of 1 means
                            // it is the only admin. With 2 admins the delete goes ahead and leaves
                            // 1.
                            if(table.Rows.Count <= 1)
                            {
                                RemoveUserErrorMessage = "Cannot delete the last admin user";
                                dbUtil.Close_DB_Connection();
                                return;
                            }
                        }
                    }

                    // Matches on username, so every row with that name is removed.
                    sqlQuery = "DELETE FROM UserInfo WHERE Username=@username";
                    dbUtil.Establish_DB_Command(sqlQuery);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@username", username);
                    dbUtil.Execute_SQL();

                    sqlQuery = "SELECT Username, Password, UserType FROM UserInfo";
                    dbUtil.Establish_DB_Command(sqlQuery);
                    using (DataTable table = dbUtil.Get_DataTable())
                    {
                        foreach (DataRow newRow in table.Rows)
                        {
                            newRow["Password"] = "••••••••";
                        }

                        UserTable = table;
                    }

                    dbUtil.Close_DB_Connection();
                }

            }
        }

        /// <summary>
        /// Editing the username clears both the username and password flags, because a username
        /// failure also empties the password field; the message is always cleared.
        /// </summary>
        public void UsernameIsChanging(object param)
        {
            IsUsernameError = false;
            IsPasswordError = false;

            AddUserErrorMessage = "";
        }
        /// <summary>
        /// Clears only while a password error is showing, so typing a password leaves a username or
        /// user-type message visible.
        /// </summary>
        public void PasswordIsChanging(object param)
        {
            if(IsPasswordError)
            {
                IsPasswordError = false;
                AddUserErrorMessage = "";
            }
        }
        /// <summary>
        /// Follows the same pattern for the user-type selector: other errors stay until their own
        /// field changes.
        /// </summary>
        public void UserTypeIsChanging(object param)
        {
            if (IsUserTypeError)
            {
                IsUserTypeError = false;
                AddUserErrorMessage = "";
            }
        }
        #endregion //Methods
    }
}
