/*
 * Lets the user named in Username change their password. The page sends key and text input from
 * its password boxes to the view model, and the view model validates the entries, checks the old
 * password against the hash stored in UserInfo, and writes a hash of the new one. The
 * PasswordBoxes come in as a dictionary command parameter, so the view model reads and clears them
 * directly. Errors use one shared message plus two flags that mark the old or new side as at
 * fault, and typing in a box clears its side's flag. Username and Privilege arrive through
 * LoadViewModel and are handed back unchanged when returning to ManageUsers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;


namespace HealthMonitor
{
    public partial class ChangePassword : Page
    {
        public ChangePassword()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typing in a box (text input, or Backspace, Delete and Space, which raise none) clears its
        /// error through the view model's command. PasswordChanged is not used: the view model
        /// clears the boxes itself when it shows an error, and that would wipe the error at once.
        /// </summary>
        private void PasswordKeyInput(object sender, RoutedEventArgs e)
        {
            // Text input events are not KeyEventArgs, so they fall through to the clearing step.
            // Key events continue only for Back, Delete and Space.
            KeyEventArgs key = e as KeyEventArgs;
            if (key != null && key.Key != Key.Back && key.Key != Key.Delete && key.Key != Key.Space)
            {
                return;
            }

            ChangePasswordViewModel model = this.DataContext as ChangePasswordViewModel;
            // Any sender other than the old-password box counts as a new-password box, so the
            // confirm box clears the new-side error too.
            if (sender == this.OldPasswordInput)
            {
                model.OldPasswordIsChanged.Execute(null);
            }
            else
            {
                model.NewPasswordIsChanged.Execute(null);
            }
        }
    }

    class ChangePasswordViewModel : BaseViewModel
    {
        private System.Windows.Input.ICommand backButton;
        private System.Windows.Input.ICommand changePassword;

        /// <summary>
        /// Read by the ChangePassword command's can-execute predicate. The constructor sets it to
        /// true.
        /// </summary>
        private bool canChangePassword;

        private bool isOldPasswordError;
        private bool isNewPasswordError;
        /// <summary>
        /// Shared by both error sides, so only the latest message set is shown.
        /// </summary>
        private string passwordErrorMessage;

        private System.Windows.Input.ICommand oldPasswordIsChanged;
        private System.Windows.Input.ICommand newPasswordIsChanged;

        /// <summary>
        /// Set true only after a successful update. The next keystroke in any box resets it through
        /// the changing commands.
        /// </summary>
        private bool passwordSuccess;

        public ChangePasswordViewModel()
        {
            PasswordSuccess = false;

            BackButton = new RelayCommand(ChangePageBack, (param) => true);

            CanChangePassword = true;
            ChangePassword = new RelayCommand(ChangePasswordEvent, (param) => CanChangePassword);

            OldPasswordIsChanged = new RelayCommand(OldPasswordChanging, (param) => true);
            NewPasswordIsChanged = new RelayCommand(NewPasswordChanging, (param) => true);
        }

        /// <summary>
        /// StringProperties needs at least two entries, [0] user name and [1] privilege. Fewer
        /// throws IndexOutOfRangeException.
        /// </summary>
        public override void LoadViewModel(ChangePageEventArgs args)
        {
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];
        }

        public void ChangePageBack(Object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(ManageUsers);
            // Kept in the order LoadViewModel reads them.
            args.StringProperties = new[] { Username, Privilege };
            OnChangePage(args);
        }

        public void ChangePasswordEvent(Object parameter)
        {
            // The parameter must be a Dictionary<string,PasswordBox> with the keys OldPassword,
            // NewPassword and ConfirmNewPassword. Another type throws InvalidCastException and a
            // missing key throws KeyNotFoundException. Checks run in a fixed order, and the first
            // failure sets one error and stops, so the database is reached only when every local
            // check passes.
            Dictionary<string, PasswordBox> dict = (Dictionary<string,PasswordBox>)parameter;

            // An empty old password only raises the old-side error. The box is already empty, so
            // it is not cleared.
            if (dict["OldPassword"].Password == "")
            {
                IsOldPasswordError = true;
                PasswordErrorMessage = "Please enter your old password";

            }
            else
            {
                // The pattern is only a lookahead anchored at both ends, so it tests length alone:
                // 6 to 20 characters of any kind. For example, "abc" fails, "abc 12" passes and a
                // 21-character entry fails.
                Regex validPasswordRegex = new Regex(@"^(?=.{6,20}$)");

                // An old password outside that length is reported incorrect without any query, and
                // the old box is cleared.
                if (!validPasswordRegex.IsMatch(dict["OldPassword"].Password))
                {
                    IsOldPasswordError = true;
                    PasswordErrorMessage = "Old Password is incorrect";
                    dict["OldPassword"].Password = "";
                }
                else if ((dict["NewPassword"].Password == "") || (dict["ConfirmNewPassword"].Password == ""))
                {
                    // At least one new box is empty here, so neither is cleared.
                    IsNewPasswordError = true;
                    PasswordErrorMessage = "New Password fields cannot be blank";
                }
                else if (!validPasswordRegex.IsMatch(dict["NewPassword"].Password))
                {
                    IsNewPasswordError = true;
                    PasswordErrorMessage = "Password length must be between 6 and 20 characters";
                    dict["NewPassword"].Password = "";
                    dict["ConfirmNewPassword"].Password = "";
                }
                else if (!Equals(dict["NewPassword"].Password, dict["ConfirmNewPassword"].Password))
                {
                    // Equals(object, object) compares the strings by value, exactly and with case.
                    // For example, "Secret1" against "secret1" fails, and both new boxes are
                    // cleared.
                    dict["NewPassword"].Password = "";
                    dict["ConfirmNewPassword"].Password = "";
                    IsNewPasswordError = true;
                    PasswordErrorMessage = "New password fields do not match";
                }
                else
                {
                    //if everything done correctly, then change the password.
                    using (DBUtil db = new DBUtil())
                    {
                        String SQLStatement;

                        //first check if the password in database and password are the same
                        db.Establish_DB_Connection();
                       
                        // The user's row is found by name, and the name is passed as a parameter
                        // rather than placed in the SQL text.
                        SQLStatement = "SELECT * FROM UserInfo where Username = @username";
                        db.Establish_DB_Command(SQLStatement);
                        db.CmdToExecute.Parameters.AddWithValue("@username", Username);
                        using (DataTable dbData = db.Get_DataTable())
                        {
                            //this will execute if there is an error retrieving user information
                            if (dbData.Rows.Count != 1)
                            {
                                // Zero rows or more than one means the name does not pick out a
                                // single row. This is reported as an old-side error, and the
                                // connection is closed before returning.
                                IsOldPasswordError = true;
                                PasswordErrorMessage = "Error authenticating old password. Try again or refer to user manual for more information";
                                db.Close_DB_Connection();
                                return;
                            }

                            //if old password entered does not match password in database
                            if (!CryptographyUtils.validatePassword(dict["OldPassword"].Password, dbData.Rows[0]["Password"].ToString().Trim()))
                            {
                                // validatePassword gets the typed plain password and the stored
                                // value after trimming. On failure only the old box is cleared.
                                dict["OldPassword"].Password = "";
                                IsOldPasswordError = true;
                                PasswordErrorMessage = "Old password is incorrect";
                                db.Close_DB_Connection();
                                return;
                            }
                        }
                  
                        // This runs only after the old password was verified, so an equal new
                        // entry means the user retyped their current password.
                        if(Equals(dict["OldPassword"].Password,dict["NewPassword"].Password))
                        {
                            dict["NewPassword"].Password = "";
                            dict["ConfirmNewPassword"].Password = "";
                            IsNewPasswordError = true;
                            PasswordErrorMessage = "New password cannot be the same as old password";
                            db.Close_DB_Connection();
                            return;
                        }

                        //else start password change process
                        //update the user's row with the new password hash
                        SQLStatement = "UPDATE UserInfo SET Password=@newpassword WHERE Username=@username";
                        db.Establish_DB_Command(SQLStatement);

                        // Only the output of CreatePBKDF2Hash goes into the Password column. The
                        // typed text is not written.
                        db.CmdToExecute.Parameters.AddWithValue("@newpassword", CryptographyUtils.CreatePBKDF2Hash(dict["NewPassword"].Password));
                        db.CmdToExecute.Parameters.AddWithValue("@username", Username);

                        db.Execute_SQL();
                        db.Close_DB_Connection();
                    }

                    // On success all three boxes are emptied and PasswordSuccess is raised.
                    dict["OldPassword"].Password = "";
                    dict["NewPassword"].Password = "";
                    dict["ConfirmNewPassword"].Password = "";
                    PasswordSuccess = true;
                }


            }
        }

        public void OldPasswordChanging(Object parameter)
        {
            // The message is cleared only when the old side owns the error, so typing in the old
            // box leaves a new-side message in place.
            if (IsOldPasswordError)
            {
                IsOldPasswordError = false;
                PasswordErrorMessage = "";
            }
            PasswordSuccess = false;
        }

        public void NewPasswordChanging(Object parameter)
        {
            // Mirrors OldPasswordChanging for the new side, so a new-password keystroke keeps an
            // old-side message.
            if (IsNewPasswordError)
            {
                IsNewPasswordError = false;
                PasswordErrorMessage = "";
            }
            PasswordSuccess = false;
        }

        #region properties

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


        public System.Windows.Input.ICommand ChangePassword
        {
            get
            {
                return changePassword;
            }
           
            set
            {
                changePassword = value;
            }
        }

        public bool CanChangePassword
        {
            get
            {
                return canChangePassword;
            }

            set
            {
                canChangePassword = value;
            }
        }

        /// <summary>
        /// Error and success state go through SetField with the property name. The command
        /// properties assign their fields directly, since the constructor sets them.
        /// </summary>
        public bool IsOldPasswordError
        {
            get
            {
                return isOldPasswordError;
            }
            set
            {
                SetField(ref isOldPasswordError, value, "IsOldPasswordError");
            }
        }

        public bool IsNewPasswordError
        {
            get
            {
                return isNewPasswordError;
            }
            set
            {
                SetField(ref isNewPasswordError, value, "IsNewPasswordError");
            }
        }


        public string PasswordErrorMessage
        {
            get
            {
                return passwordErrorMessage;
            }
            set
            {
                SetField(ref passwordErrorMessage, value, "PasswordErrorMessage");
            }
        }

        public System.Windows.Input.ICommand OldPasswordIsChanged 
        {
            get
            {
                return oldPasswordIsChanged;
            }
            set
            {
                oldPasswordIsChanged = value;
            }
        }

        public System.Windows.Input.ICommand NewPasswordIsChanged
        {
            get
            {
                return newPasswordIsChanged;
            }
            set
            {
                newPasswordIsChanged = value;
            }
        }

        public bool PasswordSuccess
        {
            get
            {
                return passwordSuccess;
            }
            set
            {
                SetField(ref passwordSuccess, value, "PasswordSuccess");
            }
        }
        #endregion
    }
}
