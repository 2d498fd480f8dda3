/*
 * Serves as a shared view-model base for pages that move between one another. Each navigation
 * entry point is an ICommand built in the constructor from a lambda that calls a ChangePageTo
 * method, paired with a matching Can flag that a second lambda reads. A ChangePageTo method packs
 * a target page type and the current Username and Privilege into ChangePageEventArgs and raises
 * ChangePage. LoadViewModel reads that same two-entry layout back into Username and Privilege.
 * Bindable state such as icons, notification triggers, Username and Privilege goes through
 * SetField, which raises PropertyChanged only when the value really changes, and BaseDispose, also
 * run by the finalizer, clears the commands, icons and both events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings can observe the properties routed through
    /// SetField; the command and Can properties use plain fields and raise nothing.
    /// </summary>
    class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This nested delegate named EventHandler hides System.EventHandler inside this class, so
        /// ChangePage and OnChangePage use this two-argument signature carrying
        /// ChangePageEventArgs.
        /// </summary>
        public delegate void EventHandler(object sender, ChangePageEventArgs p);
        /// <summary>
        /// Raised by the ChangePageTo methods through OnChangePage; until code outside this class
        /// subscribes, navigation requests reach no one.
        /// </summary>
        public event EventHandler ChangePage;

        /// <summary>
        /// Each navigation command is built the same way: its Can flag is set to true first, then a
        /// RelayCommand is made whose first lambda ignores the command parameter and calls a
        /// ChangePageTo method with null, and whose second lambda reads the Can flag when it runs,
        /// so later changes to the flag are seen without rebuilding the command.
        /// </summary>
        public BaseViewModel()
        {
            CanIntro = true;
            Intro = new RelayCommand((param) => this.ChangePageToIntro(null), param => this.CanIntro);
            
            CanManageUsers = true;
            ManageUsers = new RelayCommand((param) => this.ChangePageToManageUsers(null), param => this.CanManageUsers);
            // The icon field starts null, so this assignment does change it, but PropertyChanged
            // has no subscriber during construction and nothing is delivered; the trigger
            // assignment below equals the bool default, so SetField returns early.
            ManageUsersIcon = "";
            ManageUsersNotificationTrigger = false;

            CanDeviceLibrary = true;
            DeviceLibrary = new RelayCommand((param) => this.ChangePageToDeviceLibrary(null), param => this.CanDeviceLibrary);
            DeviceLibraryIcon = "";
            DeviceLibraryNotificationTrigger = false;

            CanNetStat = true;
            NetStat = new RelayCommand((param) => this.ChangePageToNetStat(null), param => this.CanNetStat);
            NetStatIcon = "";
            NetStatNotificationTrigger = false;

            CanTestGenerator = true;
            // The TestGenerator command routes to the PingGenerator page; the property name and
            // the target type differ.
            TestGenerator = new RelayCommand((param) => this.ChangePageToPingGenerator(null), param => this.CanTestGenerator);
            TestGeneratorIcon = "";
            TestGeneratorNotificationTrigger = false;

            CanMapping = true;
            Mapping = new RelayCommand((param) => this.ChangePageToMapping(null), param => this.CanMapping);
            MappingIcon = "";
            MappingNotificationTrigger = false;

            CanNetwork = true;
            Network = new RelayCommand((param) => this.ChangePageToNetworkTopology(null), param => this.CanNetwork);
            NetworkIcon = "";
            NetworkNotificationTrigger = false;

            CanAlerts = true;
            Alerts = new RelayCommand((param) => this.ChangePageToAlerts(null), param => this.CanAlerts);
            AlertsIcon = "";
            AlertsNotificationTrigger = false;

            CanEmailSettings = true;
            EmailSettings = new RelayCommand((param) => this.ChangePageToEmail(null), param => this.CanEmailSettings);
            EmailSettingsIcon = "";
            EmailSettingsNotificationTrigger = false;

            CanLogSettings = true;
            LogSettings = new RelayCommand((param) => this.ChangePageToLog(null), param => this.CanLogSettings);
            LogSettingsIcon = "";
            LogSettingsNotificationTrigger = false;

            CanSaveConfiguration = true;
            SaveConfiguration = new RelayCommand((param) => this.ChangePageToSaveConfiguration(null), param => this.CanSaveConfiguration);
            SaveConfigurationIcon = "";
            SaveConfigurationNotificationTrigger = false;

            CanSignOut = true;
            // The sign-out target sends two empty strings instead of the current Username and
            // Privilege.
            SignOut = new RelayCommand((param) => this.ChangePageToSignOut(null), param => this.CanSignOut);
            SignOutIcon = "";
            SignOutNotificationTrigger = false;

            // A second command for the Alerts page with its own flag, so it can be disabled
            // without affecting the Alerts command; it has no icon or trigger pair.
            CanManageAlertsButton = true;
            ManageAlertsButton = new RelayCommand((param) => this.ChangePageToAlerts(null), param => this.CanManageAlertsButton);

            // ChangePage is already null on a new instance; this makes the starting state
            // explicit.
            ChangePage = null;
        }

        /// <summary>
        /// Drops the commands, icons and both event invocation lists so this view model no longer
        /// holds its handlers. Icons are cleared before PropertyChanged is emptied, so each icon
        /// that was not null still notifies current subscribers once with its new null value. Can
        /// flags, triggers, Username and Privilege are left as they are, and after this call the
        /// command properties return null.
        /// </summary>
        public void BaseDispose()
        {
            Intro = null;

            ManageUsers = null;
            ManageUsersIcon = null;

            DeviceLibrary = null;
            DeviceLibraryIcon = null;

            NetStat = null;
            NetStatIcon = null;

            TestGenerator = null;
            TestGeneratorIcon = null;

            Mapping = null;
            MappingIcon = null;

            Network = null;
            NetworkIcon = null;

            Alerts = null;
            AlertsIcon = null;

            EmailSettings = null;
            EmailSettingsIcon = null;

            LogSettings = null;
            LogSettingsIcon = null;

            SaveConfiguration = null;
            SaveConfigurationIcon = null;

            SignOut = null;
            SignOutIcon = null;

            ManageAlertsButton = null;

            // With ChangePage emptied, later ChangePageTo calls still build their args but deliver
            // them to no one.
            ChangePage = null;

            // Cleared last so that the icon changes above are still published to subscribers.
            PropertyChanged = null;
        }


        /// <summary>
        /// Runs BaseDispose when the garbage collector finalizes the instance, on the finalizer
        /// thread. A second run after an explicit BaseDispose only reassigns nulls, and SetField
        /// skips the icons because they are already null.
        /// </summary>
        ~BaseViewModel()
        {
            BaseDispose();
        }


        /// <summary>
        /// The delegate is copied into a local before the null check so an unsubscribe on another
        /// thread between the check and the call cannot leave a null to invoke. The method is
        /// virtual so a derived view model can intercept navigation; with no subscriber the args
        /// are dropped.
        /// </summary>
        protected virtual void OnChangePage(ChangePageEventArgs e)
        {
            EventHandler handler = ChangePage;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Expects StringProperties in the order the ChangePageTo methods build it: index 0 is the
        /// user name and index 1 the privilege. A null args or null array leaves both values
        /// unchanged, and an array with fewer than two entries throws IndexOutOfRangeException. For
        /// example, {"u1","p1"} sets Username to u1 and Privilege to p1. An override that skips
        /// this base call leaves the pair unset.
        /// </summary>
        public virtual void LoadViewModel(ChangePageEventArgs args)
        {
            if (args != null && args.StringProperties != null)
            {
                // Both assignments go through SetField, so PropertyChanged fires only for an
                // incoming value that differs from the current one.
                Username = args.StringProperties[0];
                Privilege = args.StringProperties[1];
            }
        }

        #region Binding Variables

        /// <summary>
        /// Copied into the args of each ChangePageTo method except sign-out and evaluation
        /// registration, which is how the user name travels from page to page.
        /// </summary>
        private string username;
        public string Username
        {
            get { return username; }
            set { SetField<string>(ref username, value, "Username"); }
        }

        /// <summary>
        /// Carried alongside Username in index 1 of StringProperties on every navigation that keeps
        /// the current user.
        /// </summary>
        private string privilege;

        public string Privilege
        {
            get { return privilege; }
            set { SetField<string>(ref privilege, value, "Privilege"); }
        }

        #endregion


        #region INotify
        /// <summary>
        /// Emptied by BaseDispose; until then it holds every binding subscriber.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the same local-copy pattern as OnChangePage and builds a new args object for each
        /// raise. It is virtual, so a derived class can add side effects to every change
        /// notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default, which gives ordinal value equality for
        /// string and plain equality for bool. Equal values return false and raise nothing;
        /// otherwise the value is stored and PropertyChanged is raised with propertyName. Callers
        /// here pass the name explicitly, and when it is omitted CallerMemberName supplies the
        /// calling member's name. Example: setting NetStatIcon to the string it already holds
        /// returns false, while a different string returns true and raises one NetStatIcon event.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion

        #region ChangePageFunction
        /// <summary>
        /// The ChangePageTo methods share this shape: a new args object per call, NextPage set to a
        /// page type, StringProperties set to a new two-element array, and then OnChangePage. The
        /// parameter is not read, and the commands pass null.
        /// </summary>
        public void ChangePageToIntro(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(Intro);
            // A snapshot taken at call time: changing Username afterwards does not alter args that
            // were already raised.
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToManageUsers(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(ManageUsers);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToDeviceLibrary(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(DeviceLibraryView);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToNetStat(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(NetStat);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToPingGenerator(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(PingGenerator);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToMapping(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(Mapping);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToNetworkTopology(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(NetworkTopology);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToAlerts(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            // Target of both the Alerts and the ManageAlertsButton commands.
            e.NextPage = typeof(Alerts);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToEmail(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(Email);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToLog(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(Log);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        public void ChangePageToSaveConfiguration(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(SaveConfiguration);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }
        /// <summary>
        /// Goes to LoginView with two empty strings, so a LoadViewModel that receives these args
        /// overwrites Username and Privilege instead of carrying the signed-in values over.
        /// </summary>
        public void ChangePageToSignOut(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(LoginView);
            e.StringProperties = new string[] { "", "" };
            OnChangePage(e);
        }
        /// <summary>
        /// Sends the same empty pair as sign-out, so the receiving page starts without the current
        /// user's name or privilege.
        /// </summary>
        public void ChangePageToEvaluationRegistration(object parameter)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(EvaluationRegistrationView);
            e.StringProperties = new string[] { "", "" };
            OnChangePage(e);
        }
        #endregion

        #region RelayCommand
        /// <summary>
        /// The command properties have plain setters that raise no PropertyChanged, so a binding is
        /// not told when a command object is replaced after it has bound.
        /// </summary>
        private ICommand intro;

        public ICommand Intro
        {
            get { return intro; }
            set { intro = value; }
        }

        private bool canIntro;

        /// <summary>
        /// Can flags are plain fields: setting one raises no event, and the command sees the new
        /// value only the next time its predicate lambda is evaluated.
        /// </summary>
        public bool CanIntro
        {
            get { return canIntro; }
            set { canIntro = value; }
        }


        private ICommand manageUsers;

        public ICommand ManageUsers
        {
            get { return manageUsers; }
            set { manageUsers = value; }
        }

        private bool canManageUsers;

        public bool CanManageUsers
        {
            get { return canManageUsers; }
            set { canManageUsers = value; }
        }

        private string manageUsersIcon;

        /// <summary>
        /// Icon and notification trigger properties go through SetField, so the view is told when
        /// they change, and setting the same value twice raises only once.
        /// </summary>
        public string ManageUsersIcon
        {
            get { return manageUsersIcon; }
            set { SetField<string>(ref manageUsersIcon, value, "ManageUsersIcon"); }
        }

        private bool manageUsersNotificationTrigger;

        /// <summary>
        /// Starts false in the constructor; it raises a change only when it actually flips.
        /// </summary>
        public bool ManageUsersNotificationTrigger
        {
            get { return manageUsersNotificationTrigger; }
            set { SetField<bool>(ref manageUsersNotificationTrigger, value, "ManageUsersNotificationTrigger"); }
        }

        private ICommand deviceLibrary;

        public ICommand DeviceLibrary
        {
            get { return deviceLibrary; }
            set { deviceLibrary = value; }
        }

        private bool canDeviceLibrary;

        public bool CanDeviceLibrary
        {
            get { return canDeviceLibrary; }
            set { canDeviceLibrary = value; }
        }

        private string deviceLibraryIcon;

        public string DeviceLibraryIcon
        {
            get { return deviceLibraryIcon; }
            set { SetField<string>(ref deviceLibraryIcon, value, "DeviceLibraryIcon"); }
        }

        private bool deviceLibraryNotificationTrigger;

        public bool DeviceLibraryNotificationTrigger
        {
            get { return deviceLibraryNotificationTrigger; }
            set { SetField<bool>(ref deviceLibraryNotificationTrigger, value, "DeviceLibraryNotificationTrigger"); }
        }

        private ICommand netStat;

        public ICommand NetStat
        {
            get { return netStat; }
            set { netStat = value; }
        }

        private bool canNetStat;

        public bool CanNetStat
        {
            get { return canNetStat; }
            set { canNetStat = value; }
        }

        private string netStatIcon;

        public string NetStatIcon
        {
            get { return netStatIcon; }
            set { SetField<string>(ref netStatIcon, value, "NetStatIcon"); }
        }

        private bool netStatNotificationTrigger;

        public bool NetStatNotificationTrigger
        {
            get { return netStatNotificationTrigger; }
            set { SetField<bool>(ref netStatNotificationTrigger, value, "NetStatNotificationTrigger"); }
        }

        private ICommand testGenerator;

        public ICommand TestGenerator
        {
            get { return testGenerator; }
            set { testGenerator = value; }
        }

        private bool canTestGenerator;

        public bool CanTestGenerator
        {
            get { return canTestGenerator; }
            set { canTestGenerator = value; }
        }

        private string testGeneratorIcon;

        public string TestGeneratorIcon
        {
            get { return testGeneratorIcon; }
            set { SetField<string>(ref testGeneratorIcon, value, "TestGeneratorIcon"); }
        }

        private bool testGeneratorNotificationTrigger;

        public bool TestGeneratorNotificationTrigger
        {
            get { return testGeneratorNotificationTrigger; }
            set { SetField<bool>(ref testGeneratorNotificationTrigger, value, "TestGeneratorNotificationTrigger"); }
        }

        private ICommand mapping;

        public ICommand Mapping
        {
            get { return mapping; }
            set { mapping = value; }
        }

        private bool canMapping;

        public bool CanMapping
        {
            get { return canMapping; }
            set { canMapping = value; }
        }

        private string mappingIcon;

        public string MappingIcon
        {
            get { return mappingIcon; }
            set { SetField<string>(ref mappingIcon, value, "MappingIcon"); }
        }

        private bool mappingNotificationTrigger;

        public bool MappingNotificationTrigger
        {
            get { return mappingNotificationTrigger; }
            set { SetField<bool>(ref mappingNotificationTrigger, value, "MappingNotificationTrigger"); }
        }

        private ICommand network;

        public ICommand Network
        {
            get { return network; }
            set { network = value; }
        }

        private bool canNetwork;

        public bool CanNetwork
        {
            get { return canNetwork; }
            set { canNetwork = value; }
        }

        private string networkIcon;

        public string NetworkIcon
        {
            get { return networkIcon; }
            set { SetField<string>(ref networkIcon, value, "NetworkIcon"); }
        }

        private bool networkNotificationTrigger;

        public bool NetworkNotificationTrigger
        {
            get { return networkNotificationTrigger; }
            set { SetField<bool>(ref networkNotificationTrigger, value, "NetworkNotificationTrigger"); }
        }

        private ICommand alerts;

        public ICommand Alerts
        {
            get { return alerts; }
            set { alerts = value; }
        }

        private bool canAlerts;

        public bool CanAlerts
        {
            get { return canAlerts; }
            set { canAlerts = value; }
        }

        private string alertsIcon;

        public string AlertsIcon
        {
            get { return alertsIcon; }
            set { SetField<string>(ref alertsIcon, value, "AlertsIcon"); }
        }

        private bool alertsNotificationTrigger;

        public bool AlertsNotificationTrigger
        {
            get { return alertsNotificationTrigger; }
            set { SetField<bool>(ref alertsNotificationTrigger, value, "AlertsNotificationTrigger"); }
        }

        private ICommand emailSettings;

        public ICommand EmailSettings
        {
            get { return emailSettings; }
            set { emailSettings = value; }
        }

        private bool canEmailSettings;

        public bool CanEmailSettings
        {
            get { return canEmailSettings; }
            set { canEmailSettings = value; }
        }

        private string emailSettingsIcon;

        public string EmailSettingsIcon
        {
            get { return emailSettingsIcon; }
            set { SetField<string>(ref emailSettingsIcon, value, "EmailSettingsIcon"); }
        }

        private bool emailSettingsNotificationTrigger;

        public bool EmailSettingsNotificationTrigger
        {
            get { return emailSettingsNotificationTrigger; }
            set { SetField<bool>(ref emailSettingsNotificationTrigger, value, "EmailSettingsNotificationTrigger"); }
        }

        private ICommand logSettings;

        public ICommand LogSettings
        {
            get { return logSettings; }
            set { logSettings = value; }
        }

        private bool canLogSettings;

        public bool CanLogSettings
        {
            get { return canLogSettings; }
            set { canLogSettings = value; }
        }

        private string logSettingsIcon;

        public string LogSettingsIcon
        {
            get { return logSettingsIcon; }
            set { SetField<string>(ref logSettingsIcon, value, "LogSettingsIcon"); }
        }

        private bool logSettingsNotificationTrigger;

        public bool LogSettingsNotificationTrigger
        {
            get { return logSettingsNotificationTrigger; }
            set { SetField<bool>(ref logSettingsNotificationTrigger, value, "LogSettingsNotificationTrigger"); }
        }

        private ICommand signOut;

        public ICommand SignOut
        {
            get { return signOut; }
            set { signOut = value; }
        }

        private bool canSignOut;

        public bool CanSignOut
        {
            get { return canSignOut; }
            set { canSignOut = value; }
        }

        private string signOutIcon;

        public string SignOutIcon
        {
            get { return signOutIcon; }
            set { SetField<string>(ref signOutIcon, value, "SignOutIcon"); }
        }

        private bool signOutNotificationTrigger;

        public bool SignOutNotificationTrigger
        {
            get { return signOutNotificationTrigger; }
            set { SetField<bool>(ref signOutNotificationTrigger, value, "SignOutNotificationTrigger"); }
        }

        private ICommand manageAlertsButton;

        /// <summary>
        /// Routes to ChangePageToAlerts, the same target as Alerts, but has no icon or trigger
        /// properties.
        /// </summary>
        public ICommand ManageAlertsButton
        {
            get { return manageAlertsButton; }
            set { manageAlertsButton = value; }
        }

        private bool canManageAlertsButton;

        public bool CanManageAlertsButton
        {
            get { return canManageAlertsButton; }
            set { canManageAlertsButton = value; }
        }

        private ICommand saveConfiguration;

        public ICommand SaveConfiguration
        {
            get { return saveConfiguration; }
            set { saveConfiguration = value; }
        }

        private bool canSaveConfiguration;

        public bool CanSaveConfiguration
        {
            get { return canSaveConfiguration; }
            set { canSaveConfiguration = value; }
        }

        private string saveConfigurationIcon;

        public string SaveConfigurationIcon
        {
            get { return saveConfigurationIcon; }
            // Here the type argument is inferred from the ref field, unlike the explicit string
            // and bool arguments used elsewhere; the behavior is the same.
            set { SetField(ref saveConfigurationIcon, value, "SaveConfigurationIcon"); }
        }

        private bool saveConfigurationNotificationTrigger;

        public bool SaveConfigurationNotificationTrigger
        {
            get { return saveConfigurationNotificationTrigger; }
            set { SetField(ref saveConfigurationNotificationTrigger, value, "SaveConfigurationNotificationTrigger"); }
        }

        #endregion
    }
}
