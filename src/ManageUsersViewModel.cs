/*
 * Drives a user-management menu page with three navigation commands and a back command, each a
 * RelayCommand whose can-execute check reads a matching boolean flag. The constructor enables
 * every flag. LoadViewModel then takes the current username and privilege from the incoming page
 * arguments and turns off the access-users command unless the privilege is admin. Each command
 * handler forwards the same username and privilege, in the same order, to the next page through
 * OnChangePage, so the next page can load them by index just as this one does.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Windows.Input;

namespace HealthMonitor
{
    class ManageUsersViewModel : BaseViewModel
    {
        #region instance variables

        private ICommand accessUsers;
        /// <summary>
        /// The AccessUsers can-execute lambda reads this value each time it is evaluated, so the
        /// value set in LoadViewModel governs the command, not the constructor's.
        /// </summary>
        private bool canAccessUsers;

        private ICommand changeUsername;
        private bool canChangeUsername;

        private ICommand changePassword;
        private bool canChangePassword;

        private ICommand backButton;

        #endregion

        #region constructors

        public ManageUsersViewModel()
        {
            this.CanAccessUsers = true;
            this.AccessUsers = new RelayCommand(this.ChangePageToAccessUsers, param => this.CanAccessUsers);

            this.CanChangeUsername = true;
            this.ChangeUsername = new RelayCommand(this.ChangePageToChangeUsername, param => this.CanChangeUsername);

            this.CanChangePassword = true;
            this.ChangePassword = new RelayCommand(this.ChangePageToChangePassword, param => this.CanChangePassword);

            // Back has no flag, and its can-execute check always returns true.
            this.BackButton = new RelayCommand(this.ChangePageBack, param => true);
        }

        #endregion

        #region methods

        /// <summary>
        /// Loads the ViewModel with arguments passed in
        /// </summary>
        /// <param name="args">The arguments to load the ViewModel with</param>
        public override void LoadViewModel(ChangePageEventArgs args)
        {
            // Index 0 holds the username and index 1 the privilege, so the arguments must carry at
            // least two strings.
            this.Username = args.StringProperties[0];
            this.Privilege = args.StringProperties[1];

            // The privilege is lowercased before the comparison, so "Admin" or "ADMIN" also counts
            // as admin. Any other value, including an empty string, disables only AccessUsers.
            if (this.Privilege.ToLower() != "admin")
            {
                this.CanAccessUsers = false;
                this.CanChangeUsername = true;
                this.CanChangePassword = true;
            }
            else
            {
                this.CanAccessUsers = true;
                this.CanChangeUsername = true;
                this.CanChangePassword = true;
            }
        }

        #region Page transitions

        /// <summary>
        /// The command parameter is ignored, and the destination depends only on which method runs.
        /// </summary>
        public void ChangePageToAccessUsers(object parameter)
        {
            var pageArgs = new ChangePageEventArgs();
            pageArgs.NextPage = typeof(AccessUsers);
            // Username and privilege are passed in the order LoadViewModel reads them, index 0
            // then index 1.
            pageArgs.StringProperties = new string[] { this.Username, this.Privilege };

            this.OnChangePage(pageArgs);
        }

        public void ChangePageToChangeUsername(object parameter)
        {
            var pageArgs = new ChangePageEventArgs();
            pageArgs.NextPage = typeof(ChangeUsername);
            pageArgs.StringProperties = new string[] { this.Username, this.Privilege };

            this.OnChangePage(pageArgs);
        }

        // changes the page to the ChangePassword page
        public void ChangePageToChangePassword(object param)
        {
            var pageArgs = new ChangePageEventArgs();
            pageArgs.NextPage = typeof(ChangePassword);
            pageArgs.StringProperties = new string[] { this.Username, this.Privilege };

            this.OnChangePage(pageArgs);
        }

        // changes the page to the Intro page
        public void ChangePageBack(object param)
        {
            var pageArgs = new ChangePageEventArgs();
            pageArgs.NextPage = typeof(Intro);
            pageArgs.StringProperties = new string[] { this.Username, this.Privilege };

            this.OnChangePage(pageArgs);
        }
        #endregion

        #endregion

        #region properties

        public ICommand AccessUsers
        {
            get { return this.accessUsers; }
            set { this.accessUsers = value; }
        }

        public bool CanAccessUsers
        {
            get { return this.canAccessUsers; }
            set { this.canAccessUsers = value; }
        }

        public ICommand ChangeUsername
        {
            get { return this.changeUsername; }
            set { this.changeUsername = value; }
        }

        public bool CanChangeUsername
        {
            get { return this.canChangeUsername; }
            set { this.canChangeUsername = value; }
        }

        public ICommand ChangePassword
        {
            get { return this.changePassword; }
            set { this.changePassword = value; }
        }

        public bool CanChangePassword
        {
            get { return this.canChangePassword; }
            set { this.canChangePassword = value; }
        }

        public ICommand BackButton
        {
            get { return this.backButton; }
            set { this.backButton = value; }
        }

        #endregion
    }
}
