/*
 * Drives the library menu's navigation. Each of four RelayCommands raises OnChangePage with a
 * target page type plus the user's name and privilege, so the next page receives them too.
 * LoadViewModel must run before any navigation, because it fills in name and privilege from the
 * incoming arguments. Its privilege check enables configuring only for admin, and leaves building
 * and managing enabled for every user. Each can-execute lambda reads its flag when it is
 * evaluated, not when the command is created.
 */
using System;
using System.Windows.Input;

namespace HealthMonitor
{
    class DeviceLibraryViewModel : BaseViewModel
    {
        private ICommand backButton;
        private ICommand configureLibrary;
        private bool canConfigureLibrary;
        private ICommand buildLibrary;
        private bool canBuildLibrary;
        private ICommand manageLibrary;
        private bool canManageLibrary;
        public DeviceLibraryViewModel() {
            // The back command can always execute.
            BackButton = new RelayCommand(ChangePageBack, (param) => true);

            // All three flags start enabled; LoadViewModel then narrows them for the logged-in
            // user.
            CanConfigureLibrary = true;
            ConfigureLibrary = new RelayCommand(ChangePageToConfigureLibrary, (param) => this.CanConfigureLibrary);

            CanBuildLibrary = true;
            BuildLibrary = new RelayCommand(ChangePageToBuildLibrary, (param) => this.CanBuildLibrary);

            CanManageLibrary = true;
            ManageLibrary = new RelayCommand(ChangePageToManageLibrary, (param) => this.CanManageLibrary);

        }

        public override void LoadViewModel(ChangePageEventArgs args)
        {
            // Expects name at index 0 and privilege at index 1; an array shorter than two throws
            // IndexOutOfRangeException.
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];

            // The comparison ignores case after lowering: "Admin" or "ADMIN" enables configuring,
            // while "user" disables it. A null privilege throws NullReferenceException here.
            if (Privilege.ToLower() != "admin")
            {
                CanConfigureLibrary = false;
                CanBuildLibrary = true;
                CanManageLibrary = true;
            }
            else
            {
                CanConfigureLibrary = true;
                CanBuildLibrary = true;
                CanManageLibrary = true;
            }
        }

        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            // Back returns to Intro, still passing name and privilege along.
            args.NextPage = typeof(Intro);
            args.StringProperties = new string[] { this.Username, Privilege };
            OnChangePage(args);
        }
        public void ChangePageToConfigureLibrary(object param)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(LibraryConfiguration);
            args.StringProperties = new string[] { this.Username, this.Privilege };
            OnChangePage(args);
        }
        public void ChangePageToBuildLibrary(object param)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(BuildLibrary);
            args.StringProperties = new string[] { this.Username, this.Privilege };
            OnChangePage(args);
        }
        public void ChangePageToManageLibrary(object param)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(ManageLibrary);
            args.StringProperties = new string[] { this.Username, this.Privilege };
            OnChangePage(args);
        }

        public ICommand BackButton { get => backButton; set => backButton = value; }
        public ICommand ConfigureLibrary { get => configureLibrary; set => configureLibrary = value; }
        /// <summary>
        /// These setters raise no property-change notice themselves.
        /// </summary>
        public bool CanConfigureLibrary { get => canConfigureLibrary; set => canConfigureLibrary = value; }
        public ICommand BuildLibrary { get => buildLibrary; set => buildLibrary = value; }
        public bool CanBuildLibrary { get => canBuildLibrary; set => canBuildLibrary = value; }
        public ICommand ManageLibrary { get => manageLibrary; set => manageLibrary = value; }
        public bool CanManageLibrary { get => canManageLibrary; set => canManageLibrary = value; }
    }
}
