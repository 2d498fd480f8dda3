/*
 * Builds the monitor's startup state. The constructor makes sure the data folder and config file
 * exist, reads the connection and license entries from that file, creates the database and
 * registers device-type icons. It then fills the in-memory lists of messages, alert triggers,
 * alerts, ping tests, device names, log entries and settings from the database. The license flag
 * then decides one of two paths: switch the login view to a registration page, or call the SNMP,
 * TCP, UDP and syslog start methods whose GeneralSettings status column is set. Static helpers
 * check the serial-number format, combine a SHA-256 of the serial with a machine fingerprint by
 * XOR, verify RSA signatures over that fingerprint, and DER/PEM-encode an RSA public key.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Data;
using System.Windows;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Windows.Input;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using System.Security.Policy;
using System.Resources;
using System.Net.Mail;
using System.Net;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceModel.Discovery;
using HealthMonitor.Properties;
using System.Management;

using System.Net.NetworkInformation;


namespace HealthMonitor
{
    /// <summary>
    /// Main view model of the application. Loads configuration, licensing and stored data,
    /// and starts the SNMP, TCP, UDP and syslog listeners.
    /// </summary>
    partial class ApplicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Window passed to the constructor; its Content is taken as the login view when the page
        /// collection has none yet.
        /// </summary>
        MainWindow mainNavWindow;
        private volatile UdpClient client;   
        private Socket TCPListener;
        private UdpClient udpListener;
        private UdpClient syslogListener;

        /// <summary>
        /// Raw per-protocol message lists and their Sorted counterparts; the constructor creates
        /// every one of them empty and runs sorting only when filters exist or time/date sorting is
        /// configured.
        /// </summary>
        private List<all> allList;
        private List<all> sortedAllList;
        private List<snmp> snmpList;
        private List<snmp> sortedSnmpList;
        private List<tcp> tcpList;
        private List<tcp> sortedTcpList;
        private List<udp> udpList;
        private List<udp> sortedUdpList;
        private List<syslog> syslogList;
        private List<syslog> sortedSyslogList;
        /// <summary>
        /// Triggers are split by the IsActive column of AlertTriggers; both lists are replaced, not
        /// appended to, each time PopulateActiveTriggers runs.
        /// </summary>
        private List<AlertTrigger> activeTriggers;
        private List<AlertTrigger> inactiveTriggers;
        /// <summary>
        /// Alerts are split by the IsPending column; PopulateAlerts replaces both lists on every
        /// call.
        /// </summary>
        private List<Alert> pendingAlerts;
        private List<Alert> clearedAlerts;
        /// <summary>
        /// Ping tests are held in an ObservableCollection, so bound views are notified as
        /// PopulatePingTests adds each test.
        /// </summary>
        private ObservableCollection<PingTest> pingTests;
        private List<Filter> netStatFilters;
        private List<LogObject> log;
        private List<LogObject> sortedLog;
        private List<Filter> logFilters;
        private SortConfig logSorting;
        private SortConfig netStatSorting;
        /// <summary>
        /// Maps a HostName (for DHCP devices) or an IP address text (for the rest) to a DeviceName;
        /// when two Devices rows share a key, the row read last wins.
        /// </summary>
        private Dictionary<string, string> deviceMap;

        private PageCollection PageCollection;

        private EmailConfig emailConfig;

        /// <summary>
        /// Text form of PendingAlerts.Count; it is not updated by itself and has to be set again
        /// after PendingAlerts is replaced.
        /// </summary>
        private string pendingAlertCount;
        private bool isPendingAlerts;
        private bool pushAlertConsole;

        private ObservableCollection<string> freeRunEvents;
        private string selectedFreeRunEvent;
        private string freeRunSelectedDevice;
        private string freeRunIP;


        private ICommand emulateSNMP;
        private ICommand emulateTCP;
        private ICommand emulateUDP;
        private ICommand emulateSyslog;
        
        
        private ObservableCollection<string> freeRunDeviceList;
        private ObservableCollection<FreeRunPingObject> fakePingList;

        /// <summary>
        /// Type of the page currently shown; the constructor sets it to LoginView before the
        /// registration or listener branch runs.
        /// </summary>
        private Type currentPage;

        #region constructor
        /// <summary>
        /// Startup order matters: config and database first, then lists, then Populate calls, then
        /// settings and sorting, then the license branch. A failure before the lists are created
        /// shuts the application down and returns early.
        /// </summary>
        public ApplicationViewModel(MainWindow MainWin)
        {
            mainNavWindow = MainWin;




            // The data path is reset on every start to a folder under the local application data
            // folder. It ends in a backslash, so the config's "DB\" suffix below forms a subfolder
            // path.
            Settings.Default["NetObserverPath"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Torlevia\\NetObserver\\");

            // Starts true and is overwritten by the SessionData, SerialNumber and license checks
            // below. If it is still true at the end, the login view is sent to a registration page
            // and no listener is started.
            bool hasValidLicense = true;

            using (DBUtil db = new DBUtil())
            {
                try
                {
                    // The config file sits in a Config folder beside the executable. If that
                    // folder does not exist, opening or reading the file throws, and the catch
                    // below shows the error and shuts down.
                    string configFile = AppDomain.CurrentDomain.BaseDirectory + "\\Config\\CONFIG.INI";
                    // Receives the ConnectionString entry. If the file has no such line it stays
                    // empty, and the empty text is what CreateDB receives.
                    string value = "";
                    // Create the application data folder if it does not exist
                    if (!Directory.Exists(Settings.Default["NetObserverPath"].ToString()))
                    {
                        System.IO.Directory.CreateDirectory(Settings.Default["NetObserverPath"].ToString());
                    }
                    string SelectQry;

                    // On first run the file is written with three pipe-separated entries, each
                    // ending in a bare "\n".
                    if (!File.Exists(configFile))
                    {
                        // This branch runs only when the file is absent, so OpenOrCreate always
                        // creates a new, empty file here.
                        using (FileStream fs = File.Open(configFile, FileMode.OpenOrCreate))
                        {

                            // The FileStream overload of AddText writes the text as UTF-8 bytes
                            // exactly as given, with no line ending of its own.
                            AddText(fs, "Path|" + Settings.Default["NetObserverPath"]?.ToString() + "\n");
                            // Stored connection string is the data path plus "DB\", so it changes
                            // with the local application data folder of the current user.
                            AddText(fs, "ConnectionString|" + Settings.Default["NetObserverPath"]?.ToString() + "DB\\\n");
                            // The last character of this SessionData value is 'f', which the
                            // reader below turns into hasValidLicense = true.
                            AddText(fs, "SessionData" + "|" + "78e47fab-0257-42d2-9d2d5c70c630ab3f" + "\n");
                            fs.Close();
                        }
                    }



                    // The whole file is read at once and split on '\n'. Each value is then trimmed
                    // of '\r', so files saved with CRLF endings give the same values.
                    using (StreamReader sr = new StreamReader(configFile, Encoding.UTF8))
                    {
                        //Read connection and license entries of the config file
                        string[] content = sr.ReadToEnd().Split('\n');
                        bool hasSN = false;
                        bool hasKey = false;
                        // Every line is matched on the text before its first '|'. A later line
                        // with the same key overwrites an earlier one. A matching key with no '|'
                        // makes Split(...)[1] throw IndexOutOfRangeException, which ends in the
                        // shutdown path below.
                        foreach (var c in content)
                        {
                            if (c.Split('|')[0] == "ConnectionString")
                            {
                                // Only the second pipe field is kept, so anything after a further
                                // '|' is dropped.
                                value = c.Split('|')[1].Trim('\r', '\n');
                            }
                            if (c.Split('|')[0] == "SessionData")
                            {
                                string temp = c.Split('|')[1].Trim('\r', '\n');
                                // Only the last character of SessionData is looked at: 'f' sets
                                // the flag true and any other character sets it false. An empty
                                // value makes temp[temp.Length - 1] throw and leads to the
                                // shutdown path.
                                if (temp[temp.Length - 1] == 'f')
                                    hasValidLicense = true;
                                else hasValidLicense = false;
                            }
                            // A well-formed serial is saved and turned into a fingerprint. A
                            // malformed one sets the flag true, which later sends the user to
                            // registration.
                            if (c.Split('|')[0] == "SerialNumber")
                            {
                                hasSN = true;
                                string SN = c.Split('|')[1].Trim('\r', '\n');


                                if (VerifySerialNumber(SN))
                                {
                                    Settings.Default["SerialNumber"] = SN;
                                    // The fingerprint is the Base64 of SHA-256(serial) XOR the
                                    // machine fingerprint. VerifyLicenseKey reads this setting, so
                                    // it must be written before that check runs. Without a valid
                                    // serial line, the setting keeps whatever it already held.
                                    Settings.Default["FingerPrint"] = System.Convert.ToBase64String(GenerateUniqueHash(SN));
                                }
                                else
                                {
                                    hasValidLicense = true;
                                }

                            }
                            // The key is stored as its raw text and decoded from Base64 only
                            // inside the check below.
                            if (c.Split('|')[0] == "LicenseKey")
                            {
                                hasKey = true;
                                string key = c.Split('|')[1].Trim('\r', '\n');
                                Settings.Default["LicenseKey"] = key;
                            }
                        }
                        // A false result from CreateDB ends the process at once with exit code 0,
                        // before any window or listener logic.
                        if (db.CreateDB(value) == false)
                        {
                            Environment.Exit(0);
                        }
                        // The key comes either from the LicenseKey line just read or from the
                        // value already held in settings.
                        string regKey = Settings.Default["LicenseKey"] as string;
                        if (!string.IsNullOrEmpty(regKey))
                        {
                            try
                            {
                                // Any exception here sets the flag true: bad Base64, missing RSA
                                // parameters or a null fingerprint setting. A verified key leaves
                                // the flag as the SessionData and SerialNumber lines set it. An
                                // unverified key falls back to the trial check, where a trial
                                // still in use clears the flag.
                                if (VerifyLicenseKey(System.Convert.FromBase64String(regKey)) == false)
                                {
                                    if (VerifyTempLicense() == false)
                                        hasValidLicense = true;
                                    else hasValidLicense = false;
                                }
                            }
                            catch (Exception)
                            {
                                hasValidLicense = true;
                            }
                        }
                        else
                        {
                            // Without any license key, the trial decides alone: VerifyTempLicense
                            // returning true clears the flag and lets the listeners start; false
                            // sends the user to registration.
                            if (VerifyTempLicense() == false)
                                hasValidLicense = true;
                            else hasValidLicense = false;
                        }
                    }

                    // Every device type gets an icon registered. IconPath is used when that file
                    // exists. Otherwise OriginalPath is looked up in DeviceIcons, registered, and
                    // copied into Images/NetObserverIcons. The placeholder noicon.png is used when
                    // the lookup or the copy fails.
                    SelectQry = "SELECT * FROM DeviceTypes";
                    // A single connection serves the outer DeviceTypes table and every inner
                    // DeviceIcons lookup; the outer DataTable is already filled, so the inner
                    // queries do not disturb the loop.
                    db.Establish_DB_Connection();
                    db.Establish_DB_Command(SelectQry);
                    using (var dt = db.Get_DataTable())
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (File.Exists(dt.Rows[i]["IconPath"].ToString()))
                                IconManager.AddImage(dt.Rows[i]["DeviceType"].ToString(), dt.Rows[i]["IconPath"].ToString());
                            else
                            {
                                bool success = false;
                                SelectQry = "SELECT OriginalPath FROM DeviceIcons WHERE IconPath = @iconpath";
                                db.Establish_DB_Command(SelectQry);
                                db.CmdToExecute.Parameters.AddWithValue("@iconpath", dt.Rows[i]["IconPath"].ToString());
                                using (var path = db.Get_DataTable())
                                {
                                    try
                                    {
                                        // When DeviceIcons has no row for that IconPath, Rows[0]
                                        // throws and the catch registers the placeholder instead.
                                        IconManager.AddImage(dt.Rows[i]["DeviceType"].ToString(), path.Rows[0][0].ToString());
                                        success = true;
                                    }
                                    catch
                                    {
                                        IconManager.AddImage(dt.Rows[i]["DeviceType"].ToString(), @"Images/noicon.png");
                                    }
                                    if (success)
                                    {
                                        try
                                        {
                                            // These relative paths resolve against the process's
                                            // current directory, not against the executable folder
                                            // used for the config file.
                                            if (File.Exists("Images/NetObserverIcons/" + Path.GetFileName(path.Rows[0][0].ToString())))
                                            {
                                                // The existing copy is deleted first because
                                                // File.Copy without its overwrite flag throws when
                                                // the target already exists.
                                                File.Delete("Images/NetObserverIcons/" + Path.GetFileName(path.Rows[0][0].ToString()));
                                                File.Copy(path.Rows[0][0].ToString(), "Images/NetObserverIcons/" + Path.GetFileName(path.Rows[0][0].ToString()));
                                            }
                                            else File.Copy(path.Rows[0][0].ToString(), "Images/NetObserverIcons/" + Path.GetFileName(path.Rows[0][0].ToString()));
                                        }
                                        catch
                                        {
                                            // A failed copy calls AddImage a second time for the
                                            // same device type, this time with the placeholder
                                            // image.
                                            IconManager.AddImage(dt.Rows[i]["DeviceType"].ToString(), @"Images/noicon.png");
                                        }


                                    }
                                }
                            }
                        }
                    }
                    // The icon connection is closed here; each Populate method below opens its own
                    // DBUtil.
                    db.Close_DB_Connection();
                }
                catch (Exception e)
                {
                    // Any exception in the block above ends here, whether from the config file,
                    // database creation or the icon loading, yet the text always speaks of the
                    // configuration file.
                    MessageBox.Show("Could not find configurations file, program will terminate execution. \n\r" +
            "If this is your first time running the software, please try opening the program with the 'Run as Administrator' option.", "Database Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                    // The stack trace goes to LogEvent before shutdown is requested.
                    LogEvent(e.StackTrace);
                    Application.Current.Shutdown();
                    // Nothing below can run without the database; the login page stays hidden.
                    return;
                }

                // Instantiate SNMP lists
                AllList = new List<all>();
                // The lists are created before the Populate calls, because PopulateDeviceMap ends
                // by remapping the message lists and the log.
                SNMPList = new List<snmp>();
                TcpList = new List<tcp>();
                UdpList = new List<udp>();
                SyslogList = new List<syslog>();

                // Sorted lists start empty and are filled only when the sorting below runs.
                SortedAllList = new List<all>();
                SortedSnmpList = new List<snmp>();
                SortedTcpList = new List<tcp>();
                SortedUdpList = new List<udp>();
                SortedSyslogList = new List<syslog>();
                SortedLog = new List<LogObject>();

                // Instantiate Log output list
                Log = new List<LogObject>();
                // Empty lists and a count of "0" are set first; PopulateAlerts then replaces both
                // lists with fresh ones.
                ClearedAlerts = new List<Alert>();
                PendingAlerts = new List<Alert>();
                PendingAlertCount = 0.ToString();

                // Create list of active alert triggers
                PopulateActiveTriggers();

                // PopulateAlerts builds new lists, so the count is read again from the new
                // PendingAlerts.
                PopulateAlerts();
                PendingAlertCount = PendingAlerts.Count.ToString();

                // Active tests start their timers while loading, so pings begin before any page is
                // shown.
                PopulatePingTests();

                PopulateDeviceMap();
                
                PopulateLog();

                // Load settings
                PopulateGeneralSettings();
                // Settings are loaded before the sort checks because those checks read
                // NetStatFilters, NetStatSorting, LogFilters and LogSorting.
                PopulateNetStatConfiguration();
                PopulateLogConfiguration();
                PopulateEmailConfig();

                
                // Sort SNMP Messages
                if (NetStatFilters.Count > 0 || NetStatSorting.IsSortTimeDate)
                {
                    // Message sorting runs at startup only when at least one filter exists or
                    // time/date sorting is enabled.
                    SortNetStat();
                }
                if (LogFilters.Count > 0 || LogSorting.IsSortTimeDate)
                {
                    SortLog();
                }
                
            }

            // Set up login view of the application
            this.PageCollection = new PageCollection();
            // A page collection without a login view takes the window's current content; the cast
            // yields null if that content is not a LoginView.
            if(this.PageCollection.LoginView == null)
            {
                this.PageCollection.LoginView = mainNavWindow.Content as LoginView;
            }
            // The page-change handler is attached next, so page switches requested by the login
            // view model reach PageChanged.
            currentPage = typeof(LoginView);
            ((LoginViewModel)this.PageCollection.LoginView.DataContext).ChangePage += new EventHandler(
                    PageChanged);
            
            
            //After registration, the page will change to the desired container
            
            

            if (hasValidLicense == true)
            {
                // With the flag true: a row in TempLicense leads to the registration page, and no
                // row leads to the evaluation registration page. None of the listeners is started
                // in this branch.
                if(HasTempLicense()) ((LoginViewModel)this.PageCollection.LoginView.DataContext).ChangePageToRegistration(null);
                else ((LoginViewModel)this.PageCollection.LoginView.DataContext).ChangePageToEvaluationRegistration(null);
            }
            else
            {
                // Each Begin method reads its own GeneralSettings columns and starts watching only
                // when its status column is true, so any subset of the four may run.
                BeginSNMPProcess();
                BeginTCPProcess();
                BeginUDPProcess();
                BeginSyslogProcess();
            }
            // Dispatcher.Invoke makes the login view visible on the UI thread, whichever thread
            // runs the constructor.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.PageCollection.LoginView.Visibility = Visibility.Visible;
            }));
        }
        #endregion constructor
        
        /// <summary>
        /// Only the first GeneralSettings row is read. An empty table starts nothing, and a NULL
        /// SNMPStatus makes Field&lt;bool&gt; throw.
        /// </summary>
        public void BeginSNMPProcess()
        {
            using (DBUtil db = new DBUtil())
            {
                //Read availability of standing operations in settings db
                db.Establish_DB_Connection();
                string selectQry = "SELECT * FROM GeneralSettings";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {
                        if (dt.Rows[0].Field<bool>("SNMPStatus"))
                        {
                            StartSNMPWatching();
                        }
                    }
                }
                db.Close_DB_Connection();
            }
        }
        /// <summary>
        /// Reads only TCPStatus and TCPPort from the first row and passes the port as an int; for
        /// example, a row with TCPStatus 1 and TCPPort 5000 calls StartTCPWatching(5000).
        /// </summary>
        public void BeginTCPProcess()
        {
            using (DBUtil db = new DBUtil())
            {
                //Read availability of standing operations in settings db
                db.Establish_DB_Connection();
                string selectQry = "SELECT TCPStatus, TCPPort FROM GeneralSettings";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {

                        if (dt.Rows[0].Field<bool>("TCPStatus"))
                        {
                            StartTCPWatching(dt.Rows[0].Field<int>("TCPPort"));
                        }
                    }
                }
                db.Close_DB_Connection();
            }
        }
        /// <summary>
        /// Same pattern as the TCP method, using UDPStatus and UDPPort from the first
        /// GeneralSettings row.
        /// </summary>
        public void BeginUDPProcess()
        {
            using (DBUtil db = new DBUtil())
            {
                //Read availability of standing operations in settings db
                db.Establish_DB_Connection();
                string selectQry = "SELECT UDPStatus, UDPPort FROM GeneralSettings";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {
                        if (dt.Rows[0].Field<bool>("UDPStatus"))
                        {
                            StartUDPWatching(dt.Rows[0].Field<int>("UDPPort"));
                        }
                    }
                }
                db.Close_DB_Connection();
            }
        }

        
        /// <summary>
        /// Same pattern again, using SyslogStatus and SyslogPort; a false status or an empty table
        /// leaves syslog listening off.
        /// </summary>
        public void BeginSyslogProcess()
        {
            using (DBUtil db = new DBUtil())
            {
                //Read availability of standing operations in settings db
                db.Establish_DB_Connection();
                string selectQry = "SELECT SyslogStatus, SyslogPort FROM GeneralSettings";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {
                        if (dt.Rows[0].Field<bool>("SyslogStatus"))
                        {
                            StartSyslogWatching(dt.Rows[0].Field<int>("SyslogPort"));
                        }
                    }
                }
                db.Close_DB_Connection();
            }
        }
        #region reference management
        /// <summary>
        /// Rebuilds the name map from every Devices row and then remaps the stored messages and
        /// log, so callers can use this one method to refresh names everywhere after a device
        /// change.
        /// </summary>
        public void PopulateDeviceMap()
        {
            DeviceMap = new Dictionary<string, string>();
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string selectQry = "SELECT * FROM Devices";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // DHCP devices are keyed by HostName and the rest by IPAddress text. A
                        // null HostName on a DHCP row makes ContainsKey throw
                        // ArgumentNullException.
                        if (row.Field<bool>("IsDHCP"))
                        {
                            if (DeviceMap.ContainsKey(row.Field<string>("HostName")))
                            {
                                // Duplicate keys overwrite rather than throw. For example, two
                                // rows with host name "pc1" leave the DeviceName of the row read
                                // last.
                                DeviceMap[row.Field<string>("HostName")] = row.Field<string>("DeviceName");
                            }
                            else
                            {
                                DeviceMap.Add(row.Field<string>("HostName"), row.Field<string>("DeviceName"));
                            }
                        }
                        else
                        {

                            if (DeviceMap.ContainsKey(row["IPAddress"].ToString()))
                            {
                                DeviceMap[row["IPAddress"].ToString()] = row["DeviceName"].ToString();
                            }
                            else
                            {
                                DeviceMap.Add(row["IPAddress"].ToString(), row["DeviceName"].ToString());
                            }
                        }
                        
                    }
                }
                db.Close_DB_Connection();
            }
            // Remapping runs after the map is complete, so every message sees the same set of
            // names.
            RemapNetStatMessages();
            RemapLog();
        }
        /// <summary>
        /// Loads active and inactive triggers with identical field mapping. For each trigger it
        /// runs two parameterized queries by AlertName to fill its Sources and TextTriggersList.
        /// </summary>
        public void PopulateActiveTriggers()
        {
            ActiveTriggers = new List<AlertTrigger>();
            InactiveTriggers = new List<AlertTrigger>();
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string selectQry = "SELECT * FROM AlertTriggers WHERE IsActive = 1";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        AlertTrigger at = new AlertTrigger();
                        at.AlertName = row["AlertName"].ToString();
                        // Direct (bool) casts throw InvalidCastException if any of these columns
                        // holds NULL, which aborts the whole load.
                        at.IsSNMP = (bool)row["IsSNMP"];
                        at.IsUDP = (bool)row["IsUDP"];
                        at.IsTCP = (bool)row["IsTCP"];
                        at.IsSYSLOG = (bool)row["IsSYSLOG"];
                        at.SendEmailWithAlert = (bool)row["SendEmailWithAlert"];
                        at.IsActive = (bool)row["IsActive"];
                        at.ReadEvents(row);

                        //Obtain list of alert ips and add to 'at' object
                        selectQry = "SELECT Source FROM TriggerSources WHERE AlertName = @alert";
                        // The command on db is replaced for every trigger. Because dt is an
                        // already-filled DataTable, running these lookups inside the loop is
                        // possible.
                        db.Establish_DB_Command(selectQry);
                        db.CmdToExecute.Parameters.AddWithValue("@alert", at.AlertName);
                        using (System.Data.DataTable sources = db.Get_DataTable())
                        {
                            // A trigger with no TriggerSources rows gets an empty list, not null.
                            at.Sources = sources.AsEnumerable().Select(dr => dr.Field<string>("Source")).ToList();
                        }
                        selectQry = "SELECT TextTrigger FROM TextTriggers WHERE AlertName = @alert";
                        db.Establish_DB_Command(selectQry);
                        db.CmdToExecute.Parameters.AddWithValue("@alert", at.AlertName);
                        using (System.Data.DataTable texts = db.Get_DataTable())
                        {
                            // Text triggers are collected the same way; an alert with no
                            // TextTriggers rows gets an empty list.
                            at.TextTriggersList = texts.AsEnumerable().Select(dr => dr.Field<string>("TextTrigger")).ToList();
                        }
                        ActiveTriggers.Add(at);
                    }
                }

                // Inactive triggers go through the same mapping and lookups, so a trigger switched
                // on later already carries its sources and texts.
                selectQry = "SELECT * FROM AlertTriggers WHERE IsActive = 0";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        AlertTrigger at = new AlertTrigger();
                        at.AlertName = row["AlertName"].ToString();
                        at.IsSNMP = (bool)row["IsSNMP"];
                        at.IsUDP = (bool)row["IsUDP"];
                        at.IsTCP = (bool)row["IsTCP"];
                        at.IsSYSLOG = (bool)row["IsSYSLOG"];
                        at.SendEmailWithAlert = (bool)row["SendEmailWithAlert"];
                        at.IsActive = (bool)row["IsActive"];
                        at.ReadEvents(row);

                        //Obtain list of alert ips and add to 'at' object
                        selectQry = "SELECT Source FROM TriggerSources WHERE AlertName = @alert";
                        db.Establish_DB_Command(selectQry);
                        db.CmdToExecute.Parameters.AddWithValue("@alert", at.AlertName);
                        using (System.Data.DataTable sources = db.Get_DataTable())
                        {
                            at.Sources = sources.AsEnumerable().Select(dr => dr.Field<string>("Source")).ToList();
                        }
                        selectQry = "SELECT TextTrigger FROM TextTriggers WHERE AlertName = @alert";
                        db.Establish_DB_Command(selectQry);
                        db.CmdToExecute.Parameters.AddWithValue("@alert", at.AlertName);
                        using (System.Data.DataTable texts = db.Get_DataTable())
                        {
                            at.TextTriggersList = texts.AsEnumerable().Select(dr => dr.Field<string>("TextTrigger")).ToList();
                        }
                        InactiveTriggers.Add(at);
                    }
                }

                db.Close_DB_Connection();
            }
        }
        /// <summary>
        /// Adds the Timeout column when it is missing, then loads active and inactive ping tests.
        /// Only active tests start their timers.
        /// </summary>
        public void PopulatePingTests()
        {
            
            PingTests = new ObservableCollection<PingTest>();
            PingTest pt;
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                //Add Timeout column if not existing
                string selectQry = "SELECT * FROM Information_SCHEMA.columns WHERE Table_name='PingTests' AND column_name='Timeout'";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    if(dt.Rows.Count <= 0)
                    {
                        selectQry = "ALTER TABLE PingTests ADD Timeout Int";
                        db.Establish_DB_Command(selectQry);
                        db.Execute_SQL();
                    }
                }

                selectQry = "SELECT * FROM PingTests WHERE IsActive = 1";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Each test gets ManageAlert to raise alerts and RespondToFreeRun to
                        // answer free-run queries by string.
                        pt = new PingTest(new Action<object>(ManageAlert), new Func<string, bool>(RespondToFreeRun));
                        pt.TestName = row["TestName"].ToString();
                        pt.Device = row["Device"].ToString();
                        pt.IPAddress = row["IPAddress"].ToString();
                        pt.PingLength = row.Field<int>("PingLength");
                        pt.PingCount = row.Field<int>("PingCount");
                        pt.Interval = row.Field<int>("Interval");
                        try
                        {
                            // Field<int> throws on a NULL Timeout, so a row from before the column
                            // was added gets a timeout of 500.
                            pt.DeviceTimeout = row.Field<int>("Timeout");
                        }
                        catch
                        {
                            pt.DeviceTimeout = 500; 
                        }
                        pt.IsActive = row.Field<bool>("IsActive");
                        pt.ErrorCount = row.Field<int>("ErrorCount");
                        // Only tests loaded from IsActive = 1 rows call ActivateTimer here;
                        // inactive ones are added without a running timer.
                        pt.ActivateTimer();

                        PingTests.Add(pt);
                    }
                }

                selectQry = "SELECT * FROM PingTests WHERE IsActive = 0";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Inactive tests get the same delegates, so they can run once activated.
                        pt = new PingTest(new Action<object>(ManageAlert), new Func<string, bool>(RespondToFreeRun));
                        pt.TestName = row["TestName"].ToString();
                        pt.Device = row["Device"].ToString();
                        pt.IPAddress = row["IPAddress"].ToString();
                        pt.PingLength = row.Field<int>("PingLength");
                        pt.PingCount = row.Field<int>("PingCount");
                        pt.Interval = row.Field<int>("Interval");
                        try
                        {
                            pt.DeviceTimeout = row.Field<int>("Timeout");
                        }
                        catch
                        {
                            pt.DeviceTimeout = 500; 
                        }
                        pt.IsActive = row.Field<bool>("IsActive");
                        pt.ErrorCount = row.Field<int>("ErrorCount");

                        PingTests.Add(pt);
                    }
                }
                db.Close_DB_Connection();
            }

            
        }
        /// <summary>
        /// Splits the Alerts table into pending and cleared lists by IsPending, replacing both
        /// lists.
        /// </summary>
        public void PopulateAlerts()
        {
            PendingAlerts = new List<Alert>();
            ClearedAlerts = new List<Alert>();
            Alert alert;
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();

                string selectQry = "SELECT * FROM Alerts WHERE IsPending = 1";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        alert = new Alert();
                        alert.TriggerName = row["TriggerName"].ToString();
                        alert.Device = row.Field<string>("Device");
                        // Date and Time are joined with a space and parsed with the current
                        // culture; text that does not parse throws FormatException and stops the
                        // load.
                        alert.Date = DateTime.Parse(row["Date"].ToString() + " " + row["Time"].ToString());
                        alert.Description = row["Description"].ToString();
                        // A NULL IsPending makes the cast throw, although the WHERE clause already
                        // limits rows to 1 or 0.
                        alert.IsPending = (bool)row["IsPending"];
                        PendingAlerts.Add(alert);
                    }
                }

                selectQry = "SELECT * FROM Alerts WHERE IsPending = 0";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        alert = new Alert();
                        alert.TriggerName = row["TriggerName"].ToString();
                        alert.Device = row.Field<string>("Device");
                        alert.Date = DateTime.Parse(row["Date"].ToString() + " " + row["Time"].ToString());
                        alert.Description = row["Description"].ToString();
                        alert.IsPending = (bool)row["IsPending"];
                        ClearedAlerts.Add(alert);
                    }
                }

                db.Close_DB_Connection();
            }
        }
        #endregion reference management



        #region license security helper functions
        /// <summary>
        /// Checks format only: "S", then three digits, then eight letters or digits, twelve
        /// characters in all. "S123ABcd5678" passes; "S12ABCdefgh1" fails at the fourth character.
        /// Null or empty returns false.
        /// </summary>
        internal static bool VerifySerialNumber(string sn)
        {
            Regex rx = new Regex("^[S]{1}[0-9]{3}[a-zA-Z0-9]{8}$");
            if (string.IsNullOrEmpty(sn) || !rx.IsMatch(sn))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the TempLicense table has at least one row, whatever its content.
        /// </summary>
        private bool HasTempLicense()
        {
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string selectQry = "SELECT * FROM TempLicense";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the first TempLicense row has a parseable creation date no more
        /// than 30 days old and the user answers No to licensing now. An expired trial, a Yes
        /// answer, an unparseable date or an empty table all return false.
        /// </summary>
        private bool VerifyTempLicense()
        {
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string selectQry = "SELECT * FROM TempLicense";
                db.Establish_DB_Command(selectQry);
                using (System.Data.DataTable dt = db.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {
                        DateTime creationDate;
                        if (DateTime.TryParse(dt.Rows[0].Field<string>("TempLicenseCreationDate"), out creationDate))
                        {
                            try
                            {
                                // Elapsed time is measured in fractional days from the stored
                                // creation date to now.
                                if (DateTime.Now.Subtract(creationDate).TotalDays > 30)
                                {

                                    MessageBox.Show("Your evaluation period has expired. Please try to register your product again, " +
                                 "or contact Torlevia support.",
                                 "Trial Period Expired!",
                                 MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return false;
                                }
                                // Remaining days are rounded with Math.Round's default to-even
                                // rule: 25.3 days elapsed shows 5 days left, and 25.5 elapsed
                                // shows 4.
                                MessageBoxResult res = MessageBox.Show("Your evaluation period will expire in " + Math.Round(30 - DateTime.Now.Subtract(creationDate).TotalDays).ToString() + " days.\n\r" +
                             " Do you want to attempt licensing now?",
                             "Temporary License Reminder",
                             System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                                // No means continue the trial (true); Yes means license now
                                // (false), which sends the user to registration.
                                if (res == MessageBoxResult.No)
                                    return true;
                                return false;
                            }
                            catch
                            {
                                return false;
                            }
                        }
                        return false;
                    }
                    else return false;
                }
            }
        }




        /// <summary>   
        /// Create SHA256 hash from provided string.
        /// </summary>
        /// <param name="s">String to hash</param>
        /// <returns>Byte array containing the hash.</returns>
        private static byte[] GetHash(string s)
        {
            // Always yields 32 bytes, the SHA-256 of the UTF-8 bytes of s.
            byte[] hash;
            using (SHA256 sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(s));
            }
            return hash;
        }

        /// <summary>
        /// Generate unique hash for a foreign PC, given serial number of program
        /// and securetely obtained fingerprint (from built-in MAC address, or GUID)
        /// </summary>
        /// <param name="sn">Serial number to be hashed</param>
        /// <returns>Array of bytes containing a unique hash of combined SN, mac; or, sn, GUID</returns>
        public static byte[] GenerateUniqueHash(string sn)
        {

            // exclusiveOR requires equal lengths, so the fingerprint must also be 32 bytes or an
            // ArgumentException is thrown.
            byte[] fp = FingerPrint.Value();

            // combine sn and mac into one value
            byte[] hashedSerialNumber = GetHash(sn);
            // XOR undoes itself: XOR-ing the result with the same fingerprint again returns the
            // serial's hash.
            return exclusiveOR(hashedSerialNumber, fp);
        }

        /// <summary>
        /// Performs exclusive or of corresponding bytes in two byte arrays.
        /// XOR is used to combine or split values in key "splitting"
        /// In scenario where fingerprint is MAC address, this method is a
        /// secure way to combine those bytes with the hashed serial
        /// number resulting in a composite byte[0x20] where byte[0x10] 
        /// cannot be obtained without the proper serial number, nor
        /// byte[0x00] with the proper MAC address.
        /// </summary>
        /// <param name="h1">Secret half of string to be masked/unmasked</param>
        /// <param name="h2">Overlay of string to be masked/unmasked</param>
        /// <returns>Masked/Unmasked string formed from exclusive or of h1 and h2</returns>
        public static byte[] exclusiveOR(byte[] h1, byte[] h2)
        {
            // Arrays of different lengths are rejected outright; nothing is truncated or padded.
            if (h1.Length == h2.Length)
            {
                byte[] x12 = new byte[h1.Length];
                for (int i = 0; i < h1.Length; i++)
                {
                    // Byte by byte: for example 0x0F ^ 0xF0 gives 0xFF, and 0xFF ^ 0xF0 gives back
                    // 0x0F.
                    x12[i] = (byte)((h1[i] ^ h2[i]));
                }
                return x12;
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Given a base64 string representing a registration key or serial number,
        /// convert it to 256 bit bytearray and verify that it was signed by the
        /// software developer. If the serial number was verified, then we know the
        /// for each user, Torlevia generated a key from the combined serial number
        /// and mac address that can only function in the presence of both of those
        /// pieces of information
        /// </summary>
        /// <param name="licenseKey">Base64 string key of user's registration</param>
        /// <returns>True if license was determined to be valid by microsoft's
        /// RSA Cryptographic service implementation. False if invalid.</returns>
        public static bool VerifyLicenseKey(byte[] licenseKey)
        {
            // The public key is rebuilt from Base64 modulus and exponent settings; a null setting
            // makes FromBase64String throw ArgumentNullException, which the constructor's catch
            // treats as unlicensed.
            RSAParameters publicKeyInfo = new RSAParameters();
            publicKeyInfo.Modulus = System.Convert.FromBase64String((Settings.Default["RegistrationKeyMod"] as string));
            publicKeyInfo.Exponent = System.Convert.FromBase64String((Settings.Default["RegistrationKeyExp"] as string));

            var rsaProvider = new RSACryptoServiceProvider();

            rsaProvider.ImportParameters(publicKeyInfo);
            // Both checks below verify RSA signatures, with SHA-256, over these same fingerprint
            // bytes: first against a fixed signature, then against the supplied key.
            byte[] fp = System.Convert.FromBase64String((Settings.Default["FingerPrint"] as string));

            // Check if correct finger print was loaded
            if (rsaProvider.VerifyData(fp, SHA256.Create(), System.Convert.FromBase64String("KGyyLust1V0YgLgzJA2MQHuL8LdU6/pf+BUxRl5phhcz2qIH5iUKSPkK0CsmE4FT19X6iMGTvZdP3PRyG5/7cI8u3yP2CdMPa72JNYDxshR1FtWH4obdS7JbMjjeBIPSKT9tCe8owJ9u7d7Ok8X0wE0ak+zxUcvbrR0XGYCCmQw=")))
                return true;
            // Check if valid license key
            if (rsaProvider.VerifyData(fp, SHA256.Create(), licenseKey))
            {
                // A signature over the fingerprint made with the matching private key is accepted.
                return true;
            }
            // Reached only when neither signature verifies.
            return false;
        }

        /// <summary>
        /// Debug method for generating PEM file in microsoft C# implementation
        /// which required the addition of a public key
        /// </summary>
        public static void LoadRegistrationKey()
        {
            // The exponent bytes 01 00 01, read big-endian, are 65537; both values are
            // Base64-encoded only to be decoded again in PublicKeyToPEM.
            string modulus = System.Convert.ToBase64String(new byte[] { /* REGISTRATION_KEY_MODULUS */ });
            string exponent = System.Convert.ToBase64String(new byte[] { 0x01, 0x00, 0x01 });
            StringBuilder sb = new StringBuilder();
            string test = PublicKeyToPEM(exponent, modulus);
        }

        /// <summary>
        /// Used in foreign environment description -- PEM file
        /// generation for microsoft C# is not the same as it was 
        /// implemented in the Java developer SDK, so something additional in the form 
        /// of source code was required to convert raw key to PEM file
        /// </summary>
        /// <param name="ExpAsString">Base64-encoded string of exponent value from microsoft provider</param>
        /// <param name="ModAsString">Base64-encoded string of modulus value from microsoft provider</param>
        private static string PublicKeyToPEM(string ExpAsString, string ModAsString)
        {

            // Writes a SEQUENCE tag, then its length, then its content. The content is nine
            // INTEGERs: a zero, the modulus, and the exponent seven times. The DER bytes are then
            // Base64-encoded between the BEGIN and END markers.
            string chPEM = "";

            //build a structure containing our exponent and modulus.
            byte[] Exponent, Modulus;
            Modulus = Convert.FromBase64String(ModAsString);
            Exponent = Convert.FromBase64String(ExpAsString);
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter stream = new BinaryWriter(ms);
                stream.Write((byte)0x30); // SEQUENCE
                using (MemoryStream innerStream = new MemoryStream())
                {
                    BinaryWriter innerWriter = new BinaryWriter(innerStream);
                    EncodeIntegerBigEndian(innerWriter, new byte[] { 0x00 }, false);
                    EncodeIntegerBigEndian(innerWriter, Modulus, true);

                    EncodeIntegerBigEndian(innerWriter, Exponent, true);
                    EncodeIntegerBigEndian(innerWriter, Exponent, true);
                    EncodeIntegerBigEndian(innerWriter, Exponent, true);
                    EncodeIntegerBigEndian(innerWriter, Exponent, true);
                    EncodeIntegerBigEndian(innerWriter, Exponent, true);
                    EncodeIntegerBigEndian(innerWriter, Exponent, true);
                    EncodeIntegerBigEndian(innerWriter, Exponent, true);

                    // The SEQUENCE length is known only after the inner integers are written,
                    // which is why they go to a separate stream first.
                    int length = (int)innerStream.Length;
                    EncodeLength(stream, length);
                    // GetBuffer can return more bytes than were written, so only the first length
                    // bytes are copied.
                    stream.Write(innerStream.GetBuffer(), 0, length);
                }

                // ms.Length again limits the Base64 input to the bytes actually written.
                char[] base64 = Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length).ToCharArray();
                // Output as Base64 in chunks of 64 characters
                chPEM = "-----BEGIN PUBLIC KEY-----";
                // The Base64 text is taken in slices of 64 characters and appended after the BEGIN
                // marker.
                for (var i = 0; i < base64.Length; i += 64)
                {
                    char[] chars = new char[64];
                    Array.Copy(base64, i, chars, 0, Math.Min(64, base64.Length - i));
                    chPEM += new string(chars);
                }
                chPEM += "-----END PUBLIC KEY-----";


            }
            return chPEM;
        }
        /// <summary>
        /// DER length: values under 128 take one byte. Larger values take a byte of 0x80 plus the
        /// count of length bytes, followed by the length big-endian. For example, 300 (0x012C)
        /// becomes 0x82 0x01 0x2C, and 127 becomes 0x7F.
        /// </summary>
        private static void EncodeLength(BinaryWriter stream, int length)
        {
            if (length < 0) throw new ArgumentOutOfRangeException("length", "Length must be non-negative");
            if (length < 128)
            {
                // Short form
                stream.Write((byte)length);
            }
            else
            {
                // Long form
                int temp = length;
                int bytesRequired = 0;
                // Counts the bytes the length needs by shifting right eight bits at a time: 300
                // takes two shifts.
                while (temp > 0)
                {
                    temp >>= 8;
                    bytesRequired++;
                }
                stream.Write((byte)(bytesRequired | 0x80));
                for (int i = bytesRequired - 1; i >= 0; i--)
                {
                    stream.Write((byte)(length >> (8 * i) & 0xff));
                }
            }
        }

        /// <summary>
        /// Writes a DER INTEGER after dropping leading zero bytes. An all-zero or empty value
        /// becomes 02 01 00. With forceUnsigned, a leading byte above 0x7F gets a 00 in front so it
        /// is not read as negative: {0x00, 0x80} becomes 02 02 00 80, and {0x01, 0x00, 0x01}
        /// becomes 02 03 01 00 01.
        /// </summary>
        private static void EncodeIntegerBigEndian(BinaryWriter stream, byte[] value, bool forceUnsigned = true)
        {
            stream.Write((byte)0x02); // INTEGER
            int prefixZeros = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != 0) break;
                prefixZeros++;
            }
            if (value.Length - prefixZeros == 0)
            {
                EncodeLength(stream, 1);
                stream.Write((byte)0);
            }
            else
            {
                // Without forceUnsigned, a value whose first kept byte is 0x80 or more is written
                // as is.
                if (forceUnsigned && value[prefixZeros] > 0x7f)
                {
                    // Add a prefix zero to force unsigned if the MSB is 1
                    EncodeLength(stream, value.Length - prefixZeros + 1);
                    stream.Write((byte)0);
                }
                else
                {
                    EncodeLength(stream, value.Length - prefixZeros);
                }
                for (int i = prefixZeros; i < value.Length; i++)
                {
                    stream.Write(value[i]);
                }
            }
        }
        #endregion license security helper methods

        #region Helper Methods
        /// <summary>
        /// Appends "\r\n" after the value, unlike the FileStream overload, which writes the text
        /// with no line ending added.
        /// </summary>
        private static void AddText(StreamWriter sw, string value)
        {
            sw.Write(value + "\r\n");
        }
        //add entries to the config file
        private static void AddText(FileStream fs, string value)
        {
            // Encoding.GetBytes never adds the byte-order mark even when the encoding is built
            // with one enabled, so the new config file starts without a BOM.
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }
        #endregion Helper Methods
    }
}
