using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for CustomNavigationMenu.xaml
    /// </summary>
    public partial class CustomNavigationMenu : UserControl
    {
        /// <summary>
        /// Every section property starts at its registered default until the owning view sets or
        /// binds it. The constructor assigns none of them.
        /// </summary>
        public CustomNavigationMenu()
        {
            // Loads the XAML and creates grdNavLinks. Named elements are null before this call, so
            // any setup that touches them belongs after it.
            InitializeComponent();
        }
        
        // the dependency property for Intro command
        public static readonly DependencyProperty IntroProperty =
        DependencyProperty.Register("Intro", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand Intro
        {
            // Returns null while no command has been assigned, so anything invoking Intro must
            // check for null first. Intro has no icon or notification flag, unlike the other
            // sections.
            get { return (ICommand)GetValue(IntroProperty); }
            // XAML attributes and bindings write the dependency property directly and never call
            // this setter. Logic added here would be skipped for bound values, so it belongs in a
            // property-changed callback in the metadata instead.
            set { SetValue(IntroProperty, value); }
        }

        // the dependency property for ManageUsers command
        public static readonly DependencyProperty ManageUsersProperty =
        DependencyProperty.Register("ManageUsers", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand ManageUsers
        {
            // Each section after Intro is a trio of command, icon and notification flag. A new
            // section needs all three registered, and each name string passed to Register must
            // equal its wrapper's name, since XAML and bindings find the property by that string.
            get { return (ICommand)GetValue(ManageUsersProperty); }
            set { SetValue(ManageUsersProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty ManageUsersIconProperty =
        DependencyProperty.Register("ManageUsersIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string ManageUsersIcon
        {
            // The icon is kept as a raw string with no conversion or validation here. It is null
            // until set, so whatever renders it must cope with a missing icon.
            get { return (string)GetValue(ManageUsersIconProperty); }
            set { SetValue(ManageUsersIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty ManageUsersNotificationTriggerProperty =
        DependencyProperty.Register("ManageUsersNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool ManageUsersNotificationTrigger
        {
            // This only stores the flag and nothing in this class reacts to it. Any badge or
            // highlight has to come from bindings or triggers on this property.
            get { return (bool)GetValue(ManageUsersNotificationTriggerProperty); }
            // Setting the value it already holds raises no change notification, so signalling the
            // same notification again takes a false-then-true toggle.
            set { SetValue(ManageUsersNotificationTriggerProperty, value); }
        }
        
        // the dependency property for DeviceLibrary command
        public static readonly DependencyProperty DeviceLibraryProperty =
        DependencyProperty.Register("DeviceLibrary", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand DeviceLibrary
        {
            // The cast cannot fail, because SetValue rejects a value that is not an ICommand with
            // an ArgumentException before it is stored.
            get { return (ICommand)GetValue(DeviceLibraryProperty); }
            // Assigning through this setter on an instance whose property has a one-way binding
            // replaces that binding with a local value.
            set { SetValue(DeviceLibraryProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty DeviceLibraryIconProperty =
        DependencyProperty.Register("DeviceLibraryIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string DeviceLibraryIcon
        {
            get { return (string)GetValue(DeviceLibraryIconProperty); }
            set { SetValue(DeviceLibraryIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty DeviceLibraryNotificationTriggerProperty =
        DependencyProperty.Register("DeviceLibraryNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool DeviceLibraryNotificationTrigger
        {
            get { return (bool)GetValue(DeviceLibraryNotificationTriggerProperty); }
            set { SetValue(DeviceLibraryNotificationTriggerProperty, value); }
        }
        
        // the dependency property for NetStat command
        public static readonly DependencyProperty NetStatProperty =
        DependencyProperty.Register("NetStat", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand NetStat
        {
            // Each Register call runs once, when the type is first initialised. A second
            // registration of the same name on this class throws ArgumentException there and
            // leaves the type unusable.
            get { return (ICommand)GetValue(NetStatProperty); }
            set { SetValue(NetStatProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty NetStatIconProperty =
        DependencyProperty.Register("NetStatIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string NetStatIcon
        {
            get { return (string)GetValue(NetStatIconProperty); }
            set { SetValue(NetStatIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty NetStatNotificationTriggerProperty =
        DependencyProperty.Register("NetStatNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool NetStatNotificationTrigger
        {
            get { return (bool)GetValue(NetStatNotificationTriggerProperty); }
            set { SetValue(NetStatNotificationTriggerProperty, value); }
        }
        
        // the dependency property for TestGenerator command
        public static readonly DependencyProperty TestGeneratorProperty =
        DependencyProperty.Register("TestGenerator", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand TestGenerator
        {
            get { return (ICommand)GetValue(TestGeneratorProperty); }
            set { SetValue(TestGeneratorProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty TestGeneratorIconProperty =
        DependencyProperty.Register("TestGeneratorIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string TestGeneratorIcon
        {
            get { return (string)GetValue(TestGeneratorIconProperty); }
            set { SetValue(TestGeneratorIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty TestGeneratorNotificationTriggerProperty =
        DependencyProperty.Register("TestGeneratorNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool TestGeneratorNotificationTrigger
        {
            get { return (bool)GetValue(TestGeneratorNotificationTriggerProperty); }
            set { SetValue(TestGeneratorNotificationTriggerProperty, value); }
        }
        
        // the dependency property for Mapping command
        public static readonly DependencyProperty MappingProperty =
        DependencyProperty.Register("Mapping", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand Mapping
        {
            get { return (ICommand)GetValue(MappingProperty); }
            set { SetValue(MappingProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty MappingIconProperty =
        DependencyProperty.Register("MappingIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string MappingIcon
        {
            get { return (string)GetValue(MappingIconProperty); }
            set { SetValue(MappingIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty MappingNotificationTriggerProperty =
        DependencyProperty.Register("MappingNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool MappingNotificationTrigger
        {
            get { return (bool)GetValue(MappingNotificationTriggerProperty); }
            set { SetValue(MappingNotificationTriggerProperty, value); }
        }
        
        // the dependency property for Network command
        public static readonly DependencyProperty NetworkProperty =
        DependencyProperty.Register("Network", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand Network
        {
            get { return (ICommand)GetValue(NetworkProperty); }
            set { SetValue(NetworkProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty NetworkIconProperty =
        DependencyProperty.Register("NetworkIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string NetworkIcon
        {
            get { return (string)GetValue(NetworkIconProperty); }
            set { SetValue(NetworkIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty NetworkNotificationTriggerProperty =
        DependencyProperty.Register("NetworkNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool NetworkNotificationTrigger
        {
            get { return (bool)GetValue(NetworkNotificationTriggerProperty); }
            set { SetValue(NetworkNotificationTriggerProperty, value); }
        }
        
        // the dependency property for Alerts command
        public static readonly DependencyProperty AlertsProperty =
        DependencyProperty.Register("Alerts", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand Alerts
        {
            get { return (ICommand)GetValue(AlertsProperty); }
            set { SetValue(AlertsProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty AlertsIconProperty =
        DependencyProperty.Register("AlertsIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string AlertsIcon
        {
            get { return (string)GetValue(AlertsIconProperty); }
            set { SetValue(AlertsIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty AlertsNotificationTriggerProperty =
        DependencyProperty.Register("AlertsNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool AlertsNotificationTrigger
        {
            get { return (bool)GetValue(AlertsNotificationTriggerProperty); }
            // Reading or writing any of these properties from a thread other than the one that
            // created the control throws InvalidOperationException. Set the flag through the
            // Dispatcher when the change comes from background work.
            set { SetValue(AlertsNotificationTriggerProperty, value); }
        }
        
        // the dependency property for EmailSettings command
        public static readonly DependencyProperty EmailSettingsProperty =
        DependencyProperty.Register("EmailSettings", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand EmailSettings
        {
            get { return (ICommand)GetValue(EmailSettingsProperty); }
            set { SetValue(EmailSettingsProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty EmailSettingsIconProperty =
        DependencyProperty.Register("EmailSettingsIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string EmailSettingsIcon
        {
            get { return (string)GetValue(EmailSettingsIconProperty); }
            set { SetValue(EmailSettingsIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty EmailSettingsNotificationTriggerProperty =
        DependencyProperty.Register("EmailSettingsNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool EmailSettingsNotificationTrigger
        {
            get { return (bool)GetValue(EmailSettingsNotificationTriggerProperty); }
            set { SetValue(EmailSettingsNotificationTriggerProperty, value); }
        }
        
        // the dependency property for LogSettings command
        public static readonly DependencyProperty LogSettingsProperty =
        DependencyProperty.Register("LogSettings", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand LogSettings
        {
            get { return (ICommand)GetValue(LogSettingsProperty); }
            set { SetValue(LogSettingsProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty LogSettingsIconProperty =
        DependencyProperty.Register("LogSettingsIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string LogSettingsIcon
        {
            get { return (string)GetValue(LogSettingsIconProperty); }
            set { SetValue(LogSettingsIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty LogSettingsNotificationTriggerProperty =
        DependencyProperty.Register("LogSettingsNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool LogSettingsNotificationTrigger
        {
            get { return (bool)GetValue(LogSettingsNotificationTriggerProperty); }
            set { SetValue(LogSettingsNotificationTriggerProperty, value); }
        }
        
        // the dependency property for SaveConfiguration command
        public static readonly DependencyProperty SaveConfigurationProperty =
        DependencyProperty.Register("SaveConfiguration", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand SaveConfiguration
        {
            get { return (ICommand)GetValue(SaveConfigurationProperty); }
            set { SetValue(SaveConfigurationProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty SaveConfigurationIconProperty =
        DependencyProperty.Register("SaveConfigurationIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string SaveConfigurationIcon
        {
            get { return (string)GetValue(SaveConfigurationIconProperty); }
            set { SetValue(SaveConfigurationIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty SaveConfigurationNotificationTriggerProperty =
        DependencyProperty.Register("SaveConfigurationNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool SaveConfigurationNotificationTrigger
        {
            get { return (bool)GetValue(SaveConfigurationNotificationTriggerProperty); }
            set { SetValue(SaveConfigurationNotificationTriggerProperty, value); }
        }
        
        // the dependency property for SignOut command
        public static readonly DependencyProperty SignOutProperty =
        DependencyProperty.Register("SignOut", typeof(ICommand), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // command implementation
        public ICommand SignOut
        {
            get { return (ICommand)GetValue(SignOutProperty); }
            set { SetValue(SignOutProperty, value); }
        }

		// the dependency property for custom Icon property
        public static readonly DependencyProperty SignOutIconProperty =
        DependencyProperty.Register("SignOutIcon", typeof(string), typeof(CustomNavigationMenu), new UIPropertyMetadata(null));
 
        // property wrapper
        public string SignOutIcon
        {
            get { return (string)GetValue(SignOutIconProperty); }
            set { SetValue(SignOutIconProperty, value); }
        }

        // the bool dependency property for Notification trigger
        public static readonly DependencyProperty SignOutNotificationTriggerProperty =
        DependencyProperty.Register("SignOutNotificationTrigger", typeof(bool), typeof(CustomNavigationMenu), new UIPropertyMetadata(false));

        // wrapper property for the bool 
        public bool SignOutNotificationTrigger
        {
            get { return (bool)GetValue(SignOutNotificationTriggerProperty); }
            set { SetValue(SignOutNotificationTriggerProperty, value); }
        }
    }
}
