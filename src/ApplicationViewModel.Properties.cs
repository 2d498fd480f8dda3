/*
 * Holds the application's shared state as properties: logs, live packet lists and their sorted
 * copies, alerts and triggers, filters, free-run ping settings and email settings. It also holds
 * four helpers. SendEmail mails an alert to each configured recipient over SMTP and passes
 * failures to LogEvent, which appends timestamped entries to an error log file. SaveLog writes the
 * Log entries to a file picked in a SaveFileDialog, as text or as CSV. LogOut looks up the view
 * model of the page named by currentPage in PageCollection and asks it to sign out. Setters for
 * observable collections also subscribe to the new collection, so that changes to its items
 * re-raise the property's change notice.
 */
using System;

using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Forms;
using System.Text;
using HealthMonitor.Properties;
using System.Windows;
using System.Net.Mail;

namespace HealthMonitor
{
    internal partial class ApplicationViewModel : BaseViewModel
    {
        /// <summary>
        /// SaveLog reads this list through a copy, so entries added while a save runs do not
        /// disturb its loop.
        /// </summary>
        internal List<LogObject> Log
        {
            get => log;
            set => log = value;
        }

        internal List<LogObject> SortedLog
        {
            get => sortedLog;
            set => sortedLog = value;
        }

        // Email

        public void SendEmail(string AlertDescription)
        {
            // A failure in building addresses or sending is written to the error log. A failure
            // on one recipient is logged and the loop goes on to the next recipient.
            try
            {
                // The configured address is used as both the address and the display name. A
                // malformed address throws here, before any recipient is tried, and the outer
                // catch logs it.
                var fromAddress = new MailAddress(this.EmailConfig.Address, this.EmailConfig.Address);

                // The password is paired with the sender address in the NetworkCredential below,
                // so the server must accept the full address as the login name.
                var fromPassword = this.EmailConfig.Password;
                var subject = this.EmailConfig.Subject;

                // One client is built and reused for every recipient, and disposed with its
                // connection afterwards. The configured address is both the sender and the login
                // user name.
                using (var smtp = new SmtpClient
                {
                    Host = this.EmailConfig.SmtpServer,
                    Port = this.EmailConfig.Port,

                    EnableSsl = this.EmailConfig.IsSSL,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(fromAddress.Address, fromPassword)
                })
                {
                    // If EmailConfig or its Recipients is null, the NullReferenceException reaches
                    // the outer catch and is logged as a single failure.
                    foreach (string recipient in this.EmailConfig.Recipients)
                    {
                        try
                        {
                            // A malformed recipient throws here and is logged by the inner catch,
                            // so the remaining recipients still get the alert.
                            var toAddress = new MailAddress(recipient, recipient);

                            // The body is the alert text, then "\r\n\n", then the configured body.
                            // For example, "Device down" with body "Check site" gives "Device
                            // down\r\n\nCheck site". Each message is disposed right after its
                            // send.
                            using (var message = new MailMessage(fromAddress, toAddress)
                            {
                                Subject = subject,
                                Body = AlertDescription + "\r\n\n" + this.EmailConfig.Body
                            })
                            {
                                // The sends run one after another on the calling thread, so the
                                // call blocks until every recipient has been tried.
                                smtp.Send(message);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The recipient is named in the entry, so a partial failure shows
                            // which addresses missed the alert.
                            LogEvent("Alert email to " + recipient + " not sent: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This path catches failures that happen before or outside the per-recipient loop,
                // such as a bad sender address or a null EmailConfig.
                LogEvent("Alert email not sent: " + ex.Message);
            }
        }

        // Save Log

        public void SaveLog(SaveFileDialog saveFile)
        {
            // OpenFile opens the file chosen in the dialog, and the cast expects a FileStream. The
            // using block disposes the stream even if a write throws, and disposing after the
            // explicit Close does nothing further.
            using (FileStream fs = (FileStream)saveFile.OpenFile())
            {
                // Save Log as TXT file

                if (saveFile.FilterIndex == 1)
                {
                    // The loop walks a snapshot of Log taken here. Entries added to Log during the
                    // write are left out and do not break this enumeration.
                    foreach (LogObject logObject in new List<LogObject>(this.Log))
                    {
                        // Each entry ends with CRLF. Encoding.UTF8.GetBytes emits no byte-order
                        // mark, so the file is plain UTF-8 with no preamble.
                        string txtEntry = logObject.GetTextEntry + "\r\n";
                        byte[] txtBytes = Encoding.UTF8.GetBytes(txtEntry);
                        fs.Write(txtBytes, 0, txtBytes.Length);
                    }

                    fs.Close();
                }

                // Save Log as CSV File
                else
                {
                    // This is the same snapshot-and-write loop as the text branch, but it uses
                    // each entry's CSV form.
                    foreach (LogObject logObject in new List<LogObject>(this.Log))
                    {
                        // CSV rows also end with CRLF and are encoded as UTF-8 with no preamble.
                        // No header row is written.
                        string csvEntry = logObject.GetCSVEntry + "\r\n";
                        byte[] csvBytes = Encoding.UTF8.GetBytes(csvEntry);
                        fs.Write(csvBytes, 0, csvBytes.Length);
                    }

                    fs.Close();
                }
            }
        }

        /// <summary>
        /// LogOut finds the current page by its Name string, casts that page's DataContext to its
        /// view model type and calls ChangePageToSignOut(null). The case strings must match the
        /// page names exactly; a name with no case does nothing. The matching page in
        /// PageCollection must be set, and its DataContext must be of the cast type, or the call
        /// throws.
        /// </summary>
        public void LogOut()
        {
            switch (currentPage.Name)
            {
                // The registration page is matched only so it is left alone, with no sign-out.
                case "RegistrationView":
                    break;
                case "Intro":
                    ((IntroViewModel) this.PageCollection.IntroView.DataContext).ChangePageToSignOut(null);
                    break;
                case "ManageUsers":
                    ((ManageUsersViewModel) this.PageCollection.ManageUsers.DataContext).ChangePageToSignOut(null);
                    break;
                case "AccessUsers":
                    ((AccessUsersViewModel) this.PageCollection.AccessUsersView.DataContext).ChangePageToSignOut(null);
                    break;
                case "ChangeUsername":
                    ((ChangeUsernameViewModel) this.PageCollection.ChangeUsernameView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "ChangePassword":
                    ((ChangePasswordViewModel) this.PageCollection.ChangePassword.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "DeviceLibraryView":
                    ((DeviceLibraryViewModel) this.PageCollection.DeviceLibraryView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "BuildLibrary":
                    ((BuildLibraryViewModel) this.PageCollection.BuildLibraryView.DataContext).ChangePageToSignOut(null);
                    break;
                case "ManageLibrary":
                    ((ManageLibraryViewModel) this.PageCollection.ManageLibraryView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "LibraryConfiguration":
                    ((LibraryConfigurationViewModel) this.PageCollection.LibraryConfigurationView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "AddEditDevice":
                    ((AddEditDeviceViewModel) this.PageCollection.AddEditDeviceView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "OnvifDiscovery":
                    ((OnvifDiscoveryViewModel) this.PageCollection.OnvifDiscoveryView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "PingGenerator":
                    ((PingGeneratorViewModel) this.PageCollection.PingGeneratorView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "NetStat":
                    ((NetStatViewModel) this.PageCollection.NetStatView.DataContext).ChangePageToSignOut(null);
                    break;
                case "NetStatConfiguration":
                    ((NetStatConfigurationViewModel) this.PageCollection.NetStatConfiguration.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "Mapping":
                    ((MappingViewModel) this.PageCollection.MappingView.DataContext).ChangePageToSignOut(null);
                    break;
                case "MapSelect":
                    ((MapSelectViewModel) this.PageCollection.MapSelectView.DataContext).ChangePageToSignOut(null);
                    break;
                case "NetworkTopology":
                    ((NetworkTopologyViewModel) this.PageCollection.NetworkTopologyView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "Alerts":
                    ((AlertsViewModel) this.PageCollection.AlertsView.DataContext).ChangePageToSignOut(null);
                    break;
                case "AlertConfiguration":
                    ((AlertConfigurationViewModel) this.PageCollection.AlertConfigurationView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                case "Email":
                    ((EmailViewModel) this.PageCollection.EmailView.DataContext).ChangePageToSignOut(null);
                    break;
                case "Log":
                    ((LogViewModel) this.PageCollection.LogView.DataContext).ChangePageToSignOut(null);
                    break;
                case "LogConfiguration":
                    ((LogConfigurationViewModel) this.PageCollection.LogConfigurationView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
                // The login page gets the same sign-out call as every other listed page.
                case "LoginView":
                    ((LoginViewModel) this.PageCollection.LoginView.DataContext).ChangePageToSignOut(null);
                    break;
                case "SaveConfiguration":
                    ((SaveConfigurationViewModel) this.PageCollection.SaveConfigurationView.DataContext)
                        .ChangePageToSignOut(null);
                    break;
            }
        }

        // Error Logging
        public static void LogEvent(string MessageToLog)
        {
            // The path is made by plain concatenation, so the setting needs a trailing separator.
            // "C:\Data\" gives "C:\Data\ErrorLog.txt", while "C:\Data" gives
            // "C:\DataErrorLog.txt". A null setting leaves just "ErrorLog.txt", which resolves
            // against the working directory.
            var writePath = Settings.Default["NetObserverPath"] + "ErrorLog.txt";

            // Append creates the error log on first use and adds each entry at its end.
            using (FileStream fs = File.Open(writePath, FileMode.Append))
            {
                // DateTime.Now is formatted with the current culture. The trailing "\n\n" leaves a
                // blank line between entries.
                AddText(fs, "Date and Time: " + DateTime.Now + " " + MessageToLog + "\n\n");
                // File.Open here has no catch, so an error opening or writing the log goes up to
                // the caller, including SendEmail's catch blocks.
                fs.Close();
            }
        }

        public MainWindow MainNavWindow
        {
            get
            {
                return this.mainNavWindow;
            }
            set
            {
                this.mainNavWindow = value;
            }
        }

        public UdpClient Client
        {
            get
            {
                return client;

            }
            set
            {
                client = value;
            }
        }

        // SNMP Accessor Functions
        public List<snmp> SNMPList
        {
            get => snmpList;
            set => snmpList = value;
        }

        // Alert Accessor Functions

        public List<AlertTrigger> ActiveTriggers
        {
            get => activeTriggers;
            set => activeTriggers = value;
        }

        /// <summary>
        /// After SetField, the setter subscribes to whatever pingTests holds, so adding or removing
        /// ping tests raises a change notice for PingTests itself. Unlike the free-run collections,
        /// it does not check for null.
        /// </summary>
        public ObservableCollection<PingTest> PingTests
        {
            get => pingTests;
            set
            {
                SetField(ref pingTests, value, nameof(this.PingTests));
                pingTests.CollectionChanged += (sender, args) => { this.OnPropertyChanged(nameof(this.PingTests)); };
            }
        }

        public List<Alert> PendingAlerts
        {
            get => pendingAlerts;
            set => pendingAlerts = value;
        }

        public List<Alert> ClearedAlerts
        {
            get => clearedAlerts;
            set => clearedAlerts = value;
        }

        public List<AlertTrigger> InactiveTriggers
        {
            get => inactiveTriggers;
            set => inactiveTriggers = value;
        }

        public Dictionary<string, string> DeviceMap
        {
            get => deviceMap;
            set => deviceMap = value;
        }

        // Public accessor functions for live input packets

        public List<all> AllList
        {
            get => allList;
            set => allList = value;
        }

        public List<tcp> TcpList
        {
            get => tcpList;
            set => tcpList = value;
        }

        public List<udp> UdpList
        {
            get => udpList;
            set => udpList = value;
        }

        public List<syslog> SyslogList
        {
            get => syslogList;
            set => syslogList = value;
        }

        /// <summary>
        /// The alert count is held as a string and goes through SetField like the other bound
        /// values.
        /// </summary>
        public string PendingAlertCount
        {
            get => pendingAlertCount;
            set => SetField(ref pendingAlertCount, value, nameof(this.PendingAlertCount));
        }

        /// <summary>
        /// This flag and PushAlertConsole are changed through SetField, unlike the plain list
        /// properties nearby.
        /// </summary>
        public bool IsPendingAlerts
        {
            get => isPendingAlerts;
            set => SetField(ref isPendingAlerts, value, nameof(this.IsPendingAlerts));
        }

        public bool PushAlertConsole
        {
            get => pushAlertConsole;
            set => SetField(ref pushAlertConsole, value, nameof(this.PushAlertConsole));
        }

        /// <summary>
        /// NetStatFilters and NetStatSorting are stored as given. This class does not apply them.
        /// </summary>
        public List<Filter> NetStatFilters
        {
            get => netStatFilters;
            set => netStatFilters = value;
        }

        public SortConfig NetStatSorting
        {
            get => netStatSorting;
            set => netStatSorting = value;
        }




        /// <summary>
        /// The sorted lists are separate references from AllList and the other live lists. Setting
        /// one does not change the other.
        /// </summary>
        public List<all> SortedAllList
        {
            get => sortedAllList;
            set => sortedAllList = value;
        }

        public List<snmp> SortedSnmpList
        {
            get => sortedSnmpList;
            set => sortedSnmpList = value;
        }

        public List<tcp> SortedTcpList
        {
            get => sortedTcpList;
            set => sortedTcpList = value;
        }

        public List<udp> SortedUdpList
        {
            get => sortedUdpList;
            set => sortedUdpList = value;
        }

        public List<syslog> SortedSyslogList
        {
            get => sortedSyslogList;
            set => sortedSyslogList = value;
        }

        public List<Filter> LogFilters
        {
            get => logFilters;
            set => logFilters = value;
        }

        public SortConfig LogSorting
        {
            get => logSorting;
            set => logSorting = value;
        }

        /// <summary>
        /// The emulate commands are stored as given. This class does not create them or run them.
        /// </summary>
        public ICommand EmulateSNMP
        {
            get { return emulateSNMP; }
            set { emulateSNMP = value; }
        }

        public ICommand EmulateTCP
        {
            get { return emulateTCP; }
            set { emulateTCP = value; }
        }

        public ICommand EmulateUDP
        {
            get { return emulateUDP; }
            set { emulateUDP = value; }
        }

        public ICommand EmulateSyslog
        {
            get { return emulateSyslog; }
            set { emulateSyslog = value; }
        }

        // Public Free Run Accessors
        public ObservableCollection<FreeRunPingObject> FakePingList
        {
            get => fakePingList;
            // A null value is stored but skips the subscription, so the list can be cleared to
            // null without an exception.
            set
            {
                SetField(ref fakePingList, value, nameof(this.FakePingList));

                // Each non-null collection assigned here gets a handler, so changes to its items
                // re-raise FakePingList.
                if (value != null)
                {
                    fakePingList.CollectionChanged += (sender, args) =>
                    {
                        this.OnPropertyChanged(nameof(this.FakePingList));
                    };
                }
            }
        }

        public string FreeRunSelectedDevice
        {
            get => freeRunSelectedDevice;
            set => SetField(ref freeRunSelectedDevice, value, nameof(this.FreeRunSelectedDevice));
        }

        public string FreeRunIP
        {
            get => freeRunIP;
            set => SetField(ref freeRunIP, value, nameof(this.FreeRunIP));
        }

        /// <summary>
        /// Follows the same null-guarded pattern as FakePingList: only a non-null collection is
        /// subscribed.
        /// </summary>
        public ObservableCollection<string> FreeRunDeviceList
        {
            get => freeRunDeviceList;
            set
            {
                SetField(ref freeRunDeviceList, value, nameof(this.FreeRunDeviceList));

                if (value != null)
                {
                    freeRunDeviceList.CollectionChanged += (sender, args) =>
                    {
                        this.OnPropertyChanged(nameof(this.FreeRunDeviceList));
                    };
                }
            }
        }


        /// <summary>
        /// SendEmail reads Address, Password, Subject, SmtpServer, Port, IsSSL, Recipients and Body
        /// from this object. If it is null, SendEmail logs the failure rather than throwing.
        /// </summary>
        public EmailConfig EmailConfig
        {
            get => emailConfig;
            set => emailConfig = value;
        }

        /// <summary>
        /// Follows the same null-guarded pattern, so additions to the event list re-raise
        /// FreeRunEvents.
        /// </summary>
        public ObservableCollection<string> FreeRunEvents
        {
            get => freeRunEvents;
            set
            {
                SetField(ref freeRunEvents, value, nameof(this.FreeRunEvents));

                if (value != null)
                {
                    freeRunEvents.CollectionChanged += (sender, args) =>
                    {
                        this.OnPropertyChanged(nameof(this.FreeRunEvents));
                    };
                }
            }
        }

        public string SelectedFreeRunEvent
        {
            get => selectedFreeRunEvent;
            set => SetField(ref selectedFreeRunEvent, value, nameof(this.SelectedFreeRunEvent));
        }

    }

    // The FreeRunPingObject holds a device name and whether that device
    // should answer a ping during a free run session.
    public class FreeRunPingObject
    {
        private string deviceName;

        private bool respond;

        /// <summary>
        /// A new entry starts with an empty name and Respond set to true, so a device answers pings
        /// until it is set otherwise.
        /// </summary>
        public FreeRunPingObject()
        {
            DeviceName = "";
            Respond = true;
        }

        public bool Respond
        {
            get => respond;
            set => respond = value;
        }

        public string DeviceName
        {
            get => deviceName;
            set => deviceName = value;
        }
    }

    /// <summary>
    /// Holds one instance of each page view. LogOut reaches page view models through the
    /// DataContext of these instances, so each page that can be current needs to be assigned here
    /// first.
    /// </summary>
    public class PageCollection
    {
        private RegistrationView registrationView;
        Intro introView;
        ManageUsers manageUsers;
        AccessUsers accessUsersView;
        ChangeUsername changeUsernameView;
        ChangePassword changePassword;
        DeviceLibraryView deviceLibraryView;
        BuildLibrary buildLibraryView;
        ManageLibrary manageLibraryView;
        LibraryConfiguration libraryConfigurationView;
        AddEditDevice addEditDeviceView;
        OnvifDiscovery onvifDiscoveryView;
        PingGenerator pingGeneratorView;
        NetStat netStatView;
        NetStatConfiguration netStatConfiguration;
        Mapping mappingView;
        MapSelect mapSelectView;
        NetworkTopology networkTopologyView;
        Alerts alertsView;
        AlertConfiguration alertConfigurationView;
        Email emailView;
        Log logView;
        LogConfiguration logConfigurationView;
        SaveConfiguration saveConfigurationView;
        private LoginView loginView;
        private EvaluationRegistrationView evaluationRegistrationView;

        /// <summary>
        /// Every page reference starts as null and is set later through its property.
        /// </summary>
        public PageCollection()
        {

        }

        public RegistrationView RegistrationView
        {
            get => registrationView;
            set => registrationView = value;
        }

        public Intro IntroView
        {
            get => introView;
            set => introView = value;
        }


        public ManageUsers ManageUsers
        {
            get => manageUsers;
            set => manageUsers = value;
        }

        public AccessUsers AccessUsersView
        {
            get => accessUsersView;
            set => accessUsersView = value;
        }

        public ChangeUsername ChangeUsernameView
        {
            get => changeUsernameView;
            set => changeUsernameView = value;
        }

        public ChangePassword ChangePassword
        {
            get => changePassword;
            set => changePassword = value;
        }

        public DeviceLibraryView DeviceLibraryView
        {
            get => deviceLibraryView;
            set => deviceLibraryView = value;
        }

        public BuildLibrary BuildLibraryView
        {
            get => buildLibraryView;
            set => buildLibraryView = value;
        }

        public ManageLibrary ManageLibraryView
        {
            get => manageLibraryView;
            set => manageLibraryView = value;
        }

        public LibraryConfiguration LibraryConfigurationView
        {
            get => libraryConfigurationView;
            set => libraryConfigurationView = value;
        }

        public AddEditDevice AddEditDeviceView
        {
            get => addEditDeviceView;
            set => addEditDeviceView = value;
        }

        public OnvifDiscovery OnvifDiscoveryView
        {
            get => onvifDiscoveryView;
            set => onvifDiscoveryView = value;
        }

        public PingGenerator PingGeneratorView
        {
            get => pingGeneratorView;
            set => pingGeneratorView = value;
        }

        public NetStat NetStatView
        {
            get => netStatView;
            set => netStatView = value;
        }

        public NetStatConfiguration NetStatConfiguration
        {
            get => netStatConfiguration;
            set => netStatConfiguration = value;
        }

        public Mapping MappingView
        {
            get => mappingView;
            set => mappingView = value;
        }

        public MapSelect MapSelectView
        {
            get => mapSelectView;
            set => mapSelectView = value;
        }

        public NetworkTopology NetworkTopologyView
        {
            get => networkTopologyView;
            set => networkTopologyView = value;
        }

        public Alerts AlertsView
        {
            get => alertsView;
            set => alertsView = value;
        }

        public AlertConfiguration AlertConfigurationView
        {
            get => alertConfigurationView;
            set => alertConfigurationView = value;
        }

        public Email EmailView
        {
            get => emailView;
            set => emailView = value;
        }

        public Log LogView
        {
            get => logView;
            set => logView = value;
        }

        public LogConfiguration LogConfigurationView
        {
            get => logConfigurationView;
            set => logConfigurationView = value;
        }

        public LoginView LoginView
        {
            get => loginView;
            set => loginView = value;
        }

        public SaveConfiguration SaveConfigurationView
        {
            get => saveConfigurationView;
            set => saveConfigurationView = value;
        } 

        /// <summary>
        /// LogOut has no case that reads this page, so it is only stored here.
        /// </summary>
        public EvaluationRegistrationView EvaluationRegistrationView
        {
            get => evaluationRegistrationView;
            set => evaluationRegistrationView = value;
        }
    }
}
