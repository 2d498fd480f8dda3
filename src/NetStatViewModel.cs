/*
 * The view model behind a network statistics page. It holds bindable lists of captured SNMP, TCP,
 * UDP and Syslog entries plus a combined list, and it exposes commands that navigate away or
 * switch each listener on and off. LoadNetStatViewModel must run before the lists or commands are
 * used. It stores caller-supplied delegates for starting and stopping listeners, fetching lists
 * and removing entries; it sets command availability from the privilege string; and it reads
 * filter, sort and listener settings from the database. Each toggle handler flips its active flag,
 * calls the matching start or stop delegate, and writes the new status and port to GeneralSettings
 * row ID 1; Dispose(true) writes all of them at once. Delete handlers remove an entry from the
 * bound list and from the backend, asking for confirmation only until the first confirmed deletion
 * after each load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// Page state lives in the private fields below, and the bindable properties at the end wrap
    /// them. Properties set through SetField raise change notifications; the Can* and command
    /// properties are plain assignments.
    /// </summary>
    class NetStatViewModel : BaseViewModel
    {
        #region Buttons
        /// <summary>
        /// Commands bound to the page's buttons, all created in the constructor.
        /// </summary>
        private ICommand backButton;
        private ICommand snmpConnectButton;
        private ICommand tcpConnectButton;
        private ICommand udpConnectButton;
        private ICommand netStatConfigurationButton;
        private ICommand syslogConnectButton;
        #endregion Buttons

        #region Data Collections
        /// <summary>
        /// Bound collections, rebuilt as copies of the backend lists on every call to
        /// LoadNetStatViewModel.
        /// </summary>
        private ObservableCollection<snmp> snmpList;
        private ObservableCollection<all> allList;
        private ObservableCollection<tcp> tcpList;
        private ObservableCollection<udp> udpList;
        private ObservableCollection<syslog> syslogList;
        #endregion Data Collections

        #region Local Varibles
        private int activeTab;

        private bool disposed = false;
        /// <summary>
        /// While true, the next delete asks for confirmation first. A confirmed delete clears it,
        /// and LoadNetStatViewModel sets it back to true.
        /// </summary>
        private bool safetyLock = true;
        private string rawMessage;

        /// <summary>
        /// Mirrors GeneralSettings.SNMPStatus; loaded on page load, flipped by the connect command
        /// and saved on dispose.
        /// </summary>
        private bool isSNMPActive;
        private bool notifySNMP;
        /// <summary>
        /// Read by the SNMP command's CanExecute lambda; set from the user's privilege during load.
        /// </summary>
        private bool canSnmpConnect;

        private bool isTCPActive;
        private bool notifyTCP;
        private bool canTcpConnect;
        /// <summary>
        /// Raw text of the port box, kept as a string so the page can hold unparsable input; it is
        /// parsed only when the listener is toggled or the page is disposed.
        /// </summary>
        private string tcpPortNumber;

        private bool isUDPActive;
        private bool notifyUDP;
        private bool canUdpConnect;
        private string udpPortNumber;

        private bool isSyslogActive;
        private bool notifySyslog;
        private bool canSyslogConnect;
        private string syslogPortNumber;

        private bool canNetStatConfiguration;

        /// <summary>
        /// True when NetStatFilters has any row or NetStatConfiguration.SortActive is set; it makes
        /// the combined list come from sortedFullAllList.
        /// </summary>
        private bool isFilter;
        #endregion Local Varibles

        #region Action and Function Varibles
        /// <summary>
        /// Listener control delegates, null until LoadNetStatViewModel assigns them; the TCP, UDP
        /// and Syslog start delegates take the port number.
        /// </summary>
        Action startSNMP;
        Action stopSNMP;

        Action<int> startTCP;
        Action stopTCP;

        Action<int> startUDP;
        Action stopUDP;

        Action<int> startSyslog;
        Action stopSyslog;

        /// <summary>
        /// Backend list getters. A null result is treated as an empty list when the page loads.
        /// </summary>
        Func<List<all>> getFullAllList;
        Func<List<snmp>> getFullSNMPList;
        Func<List<tcp>> getFullTCPList;
        Func<List<udp>> getFullUDPList;
        Func<List<syslog>> getFullSyslogList;
        /// <summary>
        /// Used instead of getFullAllList for the combined list when IsFilter is true.
        /// </summary>
        Func<List<all>> sortedFullAllList;

        /// <summary>
        /// Backend removal callbacks, called after an entry is removed from the matching bound list
        /// so the backend copy goes too.
        /// </summary>
        Action<all> removeFromAll;
        Action<snmp> removeFromSNMP;
        Action<udp> removeFromUDP;
        Action<tcp> removeFromTCP;
        Action<syslog> removeFromSyslog;
        #endregion Action and Function Varibles

        #region Constructors, Destructors, and Dispose
        /// <summary>
        /// The CanExecute lambdas read the Can* properties each time they are queried, so the
        /// values LoadNetStatViewModel sets later decide which buttons work. The Back command is
        /// always enabled.
        /// </summary>
        public NetStatViewModel()
        {
            BackButton = new RelayCommand(ChangePageBack, param => true);

            CanNetStatConfiguration = true;
            NetStatConfigurationButton = new RelayCommand(ChangePageToNetStatConfiguration, param => CanNetStatConfiguration);

            SnmpConnectButton = new RelayCommand(OnSNMPConnectButtonPress, param => CanSnmpConnect);
            TcpConnectButton = new RelayCommand(OnTCPConnectButtonPress, param => CanTcpConnect);
            UdpConnectButton = new RelayCommand(OnUDPConnectButtonPress, param => CanUdpConnect);
            SyslogConnectButton = new RelayCommand(OnSyslogConnectButtonPress, param => CanSyslogConnect);
        }

        /// <summary>
        /// Only with disposing true does this save every listener's status and port to
        /// GeneralSettings row 1. A port text that fails to parse saves status false and port 0
        /// whatever the active flag says: TcpPortNumber "abc" with IsTCPActive true stores
        /// TCPStatus false and TCPPort 0. Any database exception is logged and shown but not
        /// rethrown, so the references below are still cleared. The disposed flag makes later calls
        /// do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        using (DBUtil utils = new DBUtil())
                        {
                            utils.Establish_DB_Connection();

                            string query = "UPDATE GeneralSettings SET SNMPStatus = @snmpstat, TCPStatus = @tcpstat, TCPPort = @tcpport," +
                                " UDPStatus = @udpstat, UDPPort = @udpport, SyslogStatus = @syslogstat, SyslogPort = @syslogport WHERE ID = 1";
                            utils.Establish_DB_Command(query);

                            utils.CmdToExecute.Parameters.AddWithValue("@snmpstat", IsSNMPActive);

                            int tempTcpPort;
                            // Any text that parses as an Int32 is saved as is; "8080" stores port
                            // 8080 along with the current IsTCPActive value.
                            if (Int32.TryParse(TcpPortNumber, out tempTcpPort))
                            {
                                utils.CmdToExecute.Parameters.AddWithValue("@tcpport", tempTcpPort);
                                utils.CmdToExecute.Parameters.AddWithValue("@tcpstat", IsTCPActive);
                            }
                            else
                            {
                                utils.CmdToExecute.Parameters.AddWithValue("@tcpstat", false);
                                utils.CmdToExecute.Parameters.AddWithValue("@tcpport", 0);
                            }

                            int tempUdpPort;
                            if (Int32.TryParse(UdpPortNumber, out tempUdpPort))
                            {
                                utils.CmdToExecute.Parameters.AddWithValue("@udpstat", IsUDPActive);
                                utils.CmdToExecute.Parameters.AddWithValue("@udpport", tempUdpPort);
                            }
                            else
                            {
                                utils.CmdToExecute.Parameters.AddWithValue("@udpstat", false);
                                utils.CmdToExecute.Parameters.AddWithValue("@udpport", 0);
                            }

                            int tempSyslogPort;
                            if (Int32.TryParse(SyslogPortNumber, out tempSyslogPort))
                            {
                                utils.CmdToExecute.Parameters.AddWithValue("@syslogstat", IsSyslogActive);
                                utils.CmdToExecute.Parameters.AddWithValue("@syslogport", tempSyslogPort);
                            }
                            else
                            {
                                utils.CmdToExecute.Parameters.AddWithValue("@syslogstat", false);
                                utils.CmdToExecute.Parameters.AddWithValue("@syslogport", 0);
                            }

                            utils.Execute_SQL();
                            utils.Close_DB_Connection();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The dialog shows the stack trace, while the log gets only the message.
                        ApplicationViewModel.LogEvent(ex.Message);
                        MessageBox.Show(ex.StackTrace, "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                //Set large fields to null
                BaseDispose();

                // Dropping these references lets the lists, commands and delegate targets be
                // collected if nothing else holds them; after this the toggle and list methods
                // cannot be used.
                backButton = null;
                snmpList = null;
                snmpConnectButton = null;
                allList = null;
                rawMessage = null;
                tcpList = null;
                tcpConnectButton = null;
                tcpPortNumber = null;
                udpList = null;
                udpConnectButton = null;
                udpPortNumber = null;
                syslogList = null;
                syslogConnectButton = null;
                syslogPortNumber = null;
                netStatConfigurationButton = null;

                startSNMP = null;
                stopSNMP = null;

                startTCP = null;
                stopTCP = null;

                startUDP = null;
                stopUDP = null;

                startSyslog = null;
                stopSyslog = null;

                getFullAllList = null;
                getFullSNMPList = null;
                getFullTCPList = null;
                getFullUDPList = null;
                getFullSyslogList = null;
                sortedFullAllList = null;
                // Set last and only inside the !disposed block, so the save and the clearing run
                // at most once.
                disposed = true;
            }
        }

        /// <summary>
        /// Standard dispose entry point. SuppressFinalize stops the finalizer from running
        /// Dispose(false) later for an already disposed object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer path: Dispose(false) skips the database save and only clears references.
        /// </summary>
        ~NetStatViewModel()
        {
            Dispose(false);
        }
        #endregion Constructors, Destructors, and Dispose

        #region NetStatViewModel Methods
        /// <summary>
        /// Must run before the lists or toggles are used. The delegates are stored first because
        /// the list-building steps at the end call the getters. args.StringProperties must hold at
        /// least two entries: the username at index 0 and the privilege at index 1. Only the stored
        /// flags and ports are restored here; no start or stop delegate is called, so the flags
        /// show saved settings rather than starting any listener.
        /// </summary>
        public void LoadNetStatViewModel(ChangePageEventArgs args, Action startSNMP, Action stopSNMP,
            Action<int> startTCP, Action stopTCP, Action<int> startUDP, Action stopUDP, Action<int> startSyslog, Action stopSyslog,
            Func<List<all>> getAll, Func<List<snmp>> getSNMP, Func<List<tcp>> getTCP, Func<List<udp>> getUDP, Func<List<syslog>> getSyslog, Func<List<all>> getSortedAll,
            Action<all> removeFromAll, Action<snmp> removeFromSNMP, Action<tcp> removeFromTcp, Action<udp> removeFromUdp, Action<syslog> removeFromSyslog)
        {
            //Attach Method References
            this.startSNMP = startSNMP;
            this.stopSNMP = stopSNMP;

            this.startTCP = startTCP;
            this.stopTCP = stopTCP;

            this.startUDP = startUDP;
            this.stopUDP = stopUDP;

            this.startSyslog = startSyslog;
            this.stopSyslog = stopSyslog;

            this.getFullAllList = getAll;
            this.getFullSNMPList = getSNMP;
            this.getFullTCPList = getTCP;
            this.getFullUDPList = getUDP;
            this.getFullSyslogList = getSyslog;
            this.sortedFullAllList = getSortedAll;

            this.removeFromAll = removeFromAll;
            this.removeFromSNMP = removeFromSNMP;
            this.removeFromTCP = removeFromTcp;
            this.removeFromUDP = removeFromUdp;
            this.removeFromSyslog = removeFromSyslog;

            // Resets the delete confirmation so the first deletion after each page load asks
            // again.
            safetyLock = true;

            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];

            // The comparison ignores case, so "Admin" and "ADMIN" both enable the configuration
            // page and all four toggles; any other value, including empty, disables them all.
            if (Privilege.ToLower() != "admin")
            {
                this.CanNetStatConfiguration = false;

                this.CanSnmpConnect = false;
                this.CanUdpConnect = false;
                this.CanTcpConnect = false;
                this.CanSyslogConnect = false;
            }
            else
            {
                this.CanNetStatConfiguration = true;

                this.CanSnmpConnect = true;
                this.CanUdpConnect = true;
                this.CanTcpConnect = true;
                this.CanSyslogConnect = true;
            }

            // One connection serves all three reads; each Establish_DB_Command replaces the
            // previous query before Get_DataTable runs.
            using (DBUtil utils = new DBUtil())
            {
                utils.Establish_DB_Connection();

                string query = "SELECT ID FROM NetStatFilters";
                utils.Establish_DB_Command(query);

                using (DataTable dt = utils.Get_DataTable())
                {
                    // Any row in NetStatFilters turns filtering on. The ID values themselves are
                    // not used.
                    if (dt.Rows.Count == 0)
                    {
                        IsFilter = false;
                    }
                    else
                    {
                        IsFilter = true;
                    }
                }

                query = "SELECT SortActive FROM NetStatConfiguration";
                utils.Establish_DB_Command(query);

                using (DataTable dt = utils.Get_DataTable())
                {
                    // An active sort also turns IsFilter on even when there are no filter rows. It
                    // can only switch it on, never off, and only the first row is read.
                    if (dt.Rows.Count > 0 && dt.Rows[0].Field<bool>("SortActive"))
                    {
                        IsFilter = true;
                    }
                }

                query = "SELECT * FROM GeneralSettings";
                utils.Establish_DB_Command(query);

                using (DataTable dt = utils.Get_DataTable())
                {
                    // Only the first GeneralSettings row is read. If the table is empty, the flags
                    // and port strings keep their earlier values (false and null on a first load).
                    // Field<int> cannot return null, so a NULL port column throws here.
                    if (dt.Rows.Count > 0)
                    {
                        IsSNMPActive = dt.Rows[0].Field<bool>("SNMPStatus");

                        IsTCPActive = dt.Rows[0].Field<bool>("TCPStatus");
                        TcpPortNumber = dt.Rows[0].Field<int>("TCPPort").ToString();

                        IsUDPActive = dt.Rows[0].Field<bool>("UDPStatus");
                        UdpPortNumber = dt.Rows[0].Field<int>("UDPPort").ToString();

                        IsSyslogActive = dt.Rows[0].Field<bool>("SyslogStatus");
                        SyslogPortNumber = dt.Rows[0].Field<int>("SyslogPort").ToString();
                    }
                }

                utils.Close_DB_Connection();
            }

            // ObservableCollection copies the returned items, so removing from AllList does not
            // touch the backend list; the delete handlers call removeFromAll for that reason. The
            // getter runs once for the null check and again for the copy.
            if (getFullAllList() == null)
            {
                //Create a new blank view of the data collection
                AllList = new ObservableCollection<all>();
            }
            else
            {
                // Only AllList uses IsFilter. The per-protocol lists show what their backend
                // getters return, which apply the filters themselves.
                if (IsFilter)
                    AllList = new ObservableCollection<all>(sortedFullAllList());
                else
                    //Create a new view of the data collection
                    AllList = new ObservableCollection<all>(getFullAllList());
            }

            // Same null-to-empty handling as above, without any filter choice.
            if (getFullSNMPList() == null)
            {
                //Create a new blank view of the data collection
                SNMPList = new ObservableCollection<snmp>();
            }
            else
            {
                //Create a new view of the data collection
                SNMPList = new ObservableCollection<snmp>(getFullSNMPList());
            }

            // Same null-to-empty handling for TCP entries.
            if (getFullTCPList() == null)
            {
                //Create a new blank view of the data collection
                TCPList = new ObservableCollection<tcp>();
            }
            else
            {
                //Create a new view of the data collection
                TCPList = new ObservableCollection<tcp>(getFullTCPList());
            }

            // Same null-to-empty handling for UDP entries.
            if (getFullUDPList() == null)
            {
                //Create a new blank view of the data collection
                UDPList = new ObservableCollection<udp>();
            }
            else
            {
                //Create a new view of the data collection
                UDPList = new ObservableCollection<udp>(getFullUDPList());
            }

            // Same null-to-empty handling for Syslog entries.
            if (getFullSyslogList() == null)
            {
                //Create a new blank view of the data collection
                SyslogList = new ObservableCollection<syslog>();
            }
            else
            {
                //Create a new view of the data collection
                SyslogList = new ObservableCollection<syslog>(getFullSyslogList());
            }
        }

        #region Methods That Link To Backend
        /// <summary>
        /// Passes the same username and privilege to the Intro page, so the next page keeps the
        /// same session identity and permissions.
        /// </summary>
        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs eventArgs = new ChangePageEventArgs();
            eventArgs.NextPage = typeof(Intro);
            eventArgs.StringProperties = new string[] { Username, Privilege };
            OnChangePage(eventArgs);
        }

        /// <summary>
        /// Same hand-off as ChangePageBack, with the configuration page as the target.
        /// </summary>
        public void ChangePageToNetStatConfiguration(object parameter)
        {
            ChangePageEventArgs eventArgs = new ChangePageEventArgs();
            eventArgs.NextPage = typeof(NetStatConfiguration);
            eventArgs.StringProperties = new string[] { Username, Privilege };
            OnChangePage(eventArgs);
        }

        /// <summary>
        /// The param must be a FrameworkElement whose DataContext is the entry, such as the clicked
        /// row; other input fails on the cast. When the answer is No, nothing is removed and the
        /// lock stays on. After the first Yes, later deletes skip the prompt until the next load.
        /// The entry is removed from the bound list first, then from the backend through
        /// removeFromAll.
        /// </summary>
        public void DeleteFromAllList(object param)
        {
            all all = (param as FrameworkElement).DataContext as all;
            if (safetyLock)
            {
                MessageBoxResult mb = MessageBox.Show("Right clicking entries deletes them. This action cannot be undone.\n\n\tAre you sure you want to remove?",
                    "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (mb == MessageBoxResult.Yes)
                {
                    safetyLock = false;
                    AllList.Remove(all);
                    removeFromAll(all);
                }
            }
            else
            {
                AllList.Remove(all);
                removeFromAll(all);
            }
        }

        /// <summary>
        /// Same confirm-once flow as DeleteFromAllList, applied to SNMPList and removeFromSNMP, and
        /// sharing the same safetyLock.
        /// </summary>
        public void DeleteFromSNMPList(object param)
        {
            snmp snmp = (param as FrameworkElement).DataContext as snmp;
            if (safetyLock)
            {
                MessageBoxResult mb = MessageBox.Show("Right clicking entries deletes them. This action cannot be undone.\n\n\tAre you sure you want to remove?",
                    "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (mb == MessageBoxResult.Yes)
                {
                    safetyLock = false;
                    SNMPList.Remove(snmp);
                    removeFromSNMP(snmp);
                }
            }
            else
            {
                SNMPList.Remove(snmp);
                removeFromSNMP(snmp);
            }
        }

        /// <summary>
        /// Same confirm-once flow for TCP entries, sharing the same safetyLock, so a Yes on any
        /// list disables the prompt for every list.
        /// </summary>
        public void DeleteFromTCPList(object param)
        {
            tcp tcp = (param as FrameworkElement).DataContext as tcp;
            if (safetyLock)
            {
                MessageBoxResult mb = MessageBox.Show("Right clicking entries deletes them. This action cannot be undone.\n\n\tAre you sure you want to remove?",
                    "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (mb == MessageBoxResult.Yes)
                {
                    safetyLock = false;
                    TCPList.Remove(tcp);
                    removeFromTCP(tcp);
                }
            }
            else
            {
                TCPList.Remove(tcp);
                removeFromTCP(tcp);
            }
        }

        /// <summary>
        /// Same confirm-once flow for UDP entries.
        /// </summary>
        public void DeleteFromUDPList(object param)
        {
            udp udp = (param as FrameworkElement).DataContext as udp;
            if (safetyLock)
            {
                MessageBoxResult mb = MessageBox.Show("Right clicking entries deletes them. This action cannot be undone.\n\n\tAre you sure you want to remove?",
                    "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (mb == MessageBoxResult.Yes)
                {
                    safetyLock = false;
                    UDPList.Remove(udp);
                    removeFromUDP(udp);
                }
            }
            else
            {
                UDPList.Remove(udp);
                removeFromUDP(udp);
            }
        }

        /// <summary>
        /// Same confirm-once flow for Syslog entries.
        /// </summary>
        public void DeleteFromSyslogList(object param)
        {
            syslog syslog = (param as FrameworkElement).DataContext as syslog;
            if (safetyLock)
            {
                MessageBoxResult mb = MessageBox.Show("Right clicking entries deletes them. This action cannot be undone.\n\n\tAre you sure you want to remove?",
                    "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (mb == MessageBoxResult.Yes)
                {
                    safetyLock = false;
                    SyslogList.Remove(syslog);
                    removeFromSyslog(syslog);
                }
            }
            else
            {
                SyslogList.Remove(syslog);
                removeFromSyslog(syslog);
            }
        }

        /// <summary>
        /// The flag is flipped before the branch, so the new value picks the action: false becomes
        /// true and calls startSNMP, true becomes false and calls stopSNMP. Only the SNMP status
        /// column is updated afterwards.
        /// </summary>
        public void OnSNMPConnectButtonPress(object param)
        {
            IsSNMPActive = !IsSNMPActive;

            if (IsSNMPActive)
            {
                startSNMP();
            }
            else
            {
                stopSNMP();
            }

            using (DBUtil utils = new DBUtil())
            {
                utils.Establish_DB_Connection();

                string query = "UPDATE GeneralSettings SET SNMPStatus = @snmpstat WHERE ID = 1";
                utils.Establish_DB_Command(query);

                utils.CmdToExecute.Parameters.AddWithValue("@snmpstat", IsSNMPActive);

                utils.Execute_SQL();
                utils.Close_DB_Connection();
            }
        }

        /// <summary>
        /// Starting parses TcpPortNumber. The catch covers both a parse failure (empty, non-numeric
        /// or overflowing text) and any exception from startTCP, and it resets the flag to false.
        /// For example, "8080" saves TCPStatus true and TCPPort 8080, while "abc" shows the dialog
        /// and saves false and 0. If startTCP throws after a good parse, port still holds the
        /// parsed number and that number is saved with status false.
        /// </summary>
        public void OnTCPConnectButtonPress(object param)
        {
            int port = 0;
            IsTCPActive = !IsTCPActive;
            if (IsTCPActive)
            {
                try
                {
                    port = Int32.Parse(TcpPortNumber);
                    startTCP(port);
                }
                catch
                {
                    MessageBox.Show("Port number not valid. Please enter a valid value.", "TCP Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                    IsTCPActive = false;
                }
            }
            else
            {
                // After stopping, the port text is parsed again so the saved port stays the
                // configured one; text that does not parse saves port 0.
                stopTCP();
                // The configured port is kept when the listener stops.
                Int32.TryParse(TcpPortNumber, out port);
            }

            // Status and port are written even after a failed start, so the database matches the
            // flag the user sees.
            using (DBUtil utils = new DBUtil())
            {
                utils.Establish_DB_Connection();

                string query = "UPDATE GeneralSettings SET TCPStatus = @tcpstat, TCPPort = @tcpport WHERE ID = 1";
                utils.Establish_DB_Command(query);

                utils.CmdToExecute.Parameters.AddWithValue("@tcpstat", IsTCPActive);
                utils.CmdToExecute.Parameters.AddWithValue("@tcpport", port);

                utils.Execute_SQL();
                utils.Close_DB_Connection();
            }
        }

        /// <summary>
        /// Same flow as OnTCPConnectButtonPress, using UdpPortNumber, startUDP and stopUDP, and the
        /// UDP columns.
        /// </summary>
        public void OnUDPConnectButtonPress(object param)
        {
            int port = 0;
            IsUDPActive = !IsUDPActive;
            if (IsUDPActive)
            {
                try
                {
                    port = Int32.Parse(UdpPortNumber);
                    startUDP(port);
                }
                catch
                {
                    MessageBox.Show("Port number not valid. Please enter a valid value.", "UDP Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                    IsUDPActive = false;
                }
            }
            else
            {
                stopUDP();
                // The configured port is kept when the listener stops.
                Int32.TryParse(UdpPortNumber, out port);
            }

            using (DBUtil utils = new DBUtil())
            {
                utils.Establish_DB_Connection();

                string query = "UPDATE GeneralSettings SET UDPStatus = @udpstat, UDPPort = @udpport WHERE ID = 1";
                utils.Establish_DB_Command(query);

                utils.CmdToExecute.Parameters.AddWithValue("@udpstat", IsUDPActive);
                utils.CmdToExecute.Parameters.AddWithValue("@udpport", port);

                utils.Execute_SQL();
                utils.Close_DB_Connection();
            }
        }

        /// <summary>
        /// Same flow as OnTCPConnectButtonPress, using SyslogPortNumber, startSyslog and
        /// stopSyslog, and the Syslog columns.
        /// </summary>
        public void OnSyslogConnectButtonPress(object param)
        {
            int port = 0;
            IsSyslogActive = !IsSyslogActive;
            if (IsSyslogActive)
            {
                try
                {
                    port = Int32.Parse(SyslogPortNumber);
                    startSyslog(port);
                }
                catch
                {
                    MessageBox.Show("Port number not valid. Please enter a valid value.", "Syslog Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                    IsSyslogActive = false;
                }
            }
            else
            {
                stopSyslog();
                // The configured port is kept when the listener stops.
                Int32.TryParse(SyslogPortNumber, out port);
            }

            using (DBUtil utils = new DBUtil())
            {
                utils.Establish_DB_Connection();

                string query = "UPDATE GeneralSettings SET SyslogStatus = @syslogstat, SyslogPort = @syslogport WHERE ID = 1";
                utils.Establish_DB_Command(query);

                utils.CmdToExecute.Parameters.AddWithValue("@syslogstat", IsSyslogActive);
                utils.CmdToExecute.Parameters.AddWithValue("@syslogport", port);

                utils.Execute_SQL();
                utils.Close_DB_Connection();
            }
        }

        #endregion Methods That Link To Backend
        #endregion NetStatViewModel Methods

        #region Fields for Binding
        /// <summary>
        /// Plain property with no change notification; its value is set once in the constructor.
        /// </summary>
        public ICommand BackButton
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
        /// <summary>
        /// After storing the new collection, subscribes to its CollectionChanged so every add or
        /// remove also raises a change notification for SNMPList itself. Bindings to the whole
        /// list, not only to its items, then refresh too. A null value skips the subscription.
        /// </summary>
        public ObservableCollection<snmp> SNMPList
        {
            get
            {
                return snmpList;
            }
            set
            {
                SetField(ref snmpList, value, "SNMPList");

                if (value != null)
                {
                    snmpList.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                    {
                        OnPropertyChanged("SNMPList");
                    };
                }
            }
        }
        /// <summary>
        /// Same pattern as SNMPList: changes to the combined list also raise a change notification
        /// for AllList.
        /// </summary>
        public ObservableCollection<all> AllList
        {
            get
            {
                return allList;
            }
            set
            {
                SetField(ref allList, value, "AllList");

                if (value != null)
                {
                    allList.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                    {
                        OnPropertyChanged("AllList");
                    };
                }
            }
        }
        /// <summary>
        /// Bindable index of the selected tab, stored and reported through SetField.
        /// </summary>
        public int ActiveTab
        {
            get
            {
                return activeTab;
            }
            set
            {
                SetField(ref activeTab, value, "ActiveTab");
            }
        }
        /// <summary>
        /// Bindable text raised through SetField; it is cleared on dispose.
        /// </summary>
        public string RawMessage
        {
            get
            {
                return rawMessage;
            }
            set
            {
                SetField(ref rawMessage, value, "RawMessage");
            }
        }
        /// <summary>
        /// Bindable flag raised through SetField for the SNMP tab.
        /// </summary>
        public bool NotifySNMP
        {
            get
            {
                return notifySNMP;
            }
            set
            {
                SetField(ref notifySNMP, value, "NotifySNMP");
            }
        }
        /// <summary>
        /// Same pattern as SNMPList for TCP entries.
        /// </summary>
        public ObservableCollection<tcp> TCPList
        {
            get
            {
                return tcpList;
            }
            set
            {
                SetField(ref tcpList, value, "TCPList");

                if (value != null)
                {
                    tcpList.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                    {
                        OnPropertyChanged("TCPList");
                    };
                }
            }
        }
        /// <summary>
        /// Bindable flag raised through SetField for the TCP tab.
        /// </summary>
        public bool NotifyTCP
        {
            get
            {
                return notifyTCP;
            }
            set
            {
                SetField(ref notifyTCP, value, "NotifyTCP");
            }
        }
        /// <summary>
        /// Same pattern as SNMPList for UDP entries.
        /// </summary>
        public ObservableCollection<udp> UDPList
        {
            get
            {
                return udpList;
            }
            set
            {
                SetField(ref udpList, value, "UDPList");

                if (value != null)
                {
                    udpList.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                    {
                        OnPropertyChanged("UDPList");
                    };
                }
            }
        }
        /// <summary>
        /// Bindable flag raised through SetField for the UDP tab.
        /// </summary>
        public bool NotifyUDP
        {
            get
            {
                return notifyUDP;
            }
            set
            {
                SetField(ref notifyUDP, value, "NotifyUDP");
            }
        }
        /// <summary>
        /// Plain property, set once in the constructor.
        /// </summary>
        public ICommand NetStatConfigurationButton
        {
            get
            {
                return netStatConfigurationButton;
            }
            set
            {
                netStatConfigurationButton = value;
            }
        }
        /// <summary>
        /// Plain property with no change notification; the configuration command's CanExecute
        /// lambda reads it, and load sets it from the privilege.
        /// </summary>
        public bool CanNetStatConfiguration
        {
            get
            {
                return canNetStatConfiguration;
            }
            set
            {
                canNetStatConfiguration = value;
            }
        }
        /// <summary>
        /// Plain property read by the SNMP command's CanExecute; true only for the admin privilege
        /// after load.
        /// </summary>
        public bool CanSnmpConnect
        {
            get
            {
                return canSnmpConnect;
            }
            set
            {
                canSnmpConnect = value;
            }
        }
        /// <summary>
        /// Plain property read by the TCP command's CanExecute.
        /// </summary>
        public bool CanTcpConnect
        {
            get
            {
                return canTcpConnect;
            }
            set
            {
                canTcpConnect = value;
            }
        }
        /// <summary>
        /// Plain property read by the Syslog command's CanExecute.
        /// </summary>
        public bool CanSyslogConnect
        {
            get
            {
                return canSyslogConnect;
            }
            set
            {
                canSyslogConnect = value;
            }
        }
        /// <summary>
        /// Plain property read by the UDP command's CanExecute.
        /// </summary>
        public bool CanUdpConnect
        {
            get
            {
                return canUdpConnect;
            }
            set
            {
                canUdpConnect = value;
            }
        }
        /// <summary>
        /// Same pattern as SNMPList for Syslog entries.
        /// </summary>
        public ObservableCollection<syslog> SyslogList 
        {
            get => syslogList;
            set
            {
                SetField(ref syslogList, value, "SyslogList");

                if (value != null)
                {
                    syslogList.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                    {
                        OnPropertyChanged("SyslogList");
                    };
                }
            }
        }
        /// <summary>
        /// Bindable flag raised through SetField for the Syslog tab.
        /// </summary>
        public bool NotifySyslog 
        { 
            get => notifySyslog;
            set => SetField(ref notifySyslog, value, "NotifySyslog");
        }
        /// <summary>
        /// Set from the database on load, flipped by OnSNMPConnectButtonPress, and saved on
        /// dispose.
        /// </summary>
        public bool IsSNMPActive 
        { 
            get => isSNMPActive;
            set => SetField(ref isSNMPActive, value, "IsSNMPActive");
        }
        /// <summary>
        /// Command created in the constructor and gated by CanSnmpConnect.
        /// </summary>
        public ICommand SnmpConnectButton 
        { 
            get => snmpConnectButton;
            set => snmpConnectButton = value;
        }
        /// <summary>
        /// Set on load, flipped by the TCP toggle, and reset to false when starting fails.
        /// </summary>
        public bool IsTCPActive 
        {
            get => isTCPActive; 
            set => SetField(ref isTCPActive, value, "IsTCPActive");
        }
        public ICommand TcpConnectButton 
        { 
            get => tcpConnectButton;
            set => tcpConnectButton = value;
        }
        /// <summary>
        /// Accepts any text; it is checked only when the TCP toggle or Dispose parses it.
        /// </summary>
        public string TcpPortNumber 
        {
            get => tcpPortNumber; 
            set => SetField(ref tcpPortNumber, value, "TcpPortNumber");
        }
        /// <summary>
        /// Set on load, flipped by the UDP toggle, and reset to false when starting fails.
        /// </summary>
        public bool IsUDPActive 
        {
            get => isUDPActive; 
            set => SetField(ref isUDPActive, value, "IsUDPActive");
        }
        public ICommand UdpConnectButton 
        { 
            get => udpConnectButton;
            set => udpConnectButton = value;
        }
        /// <summary>
        /// Accepts any text; it is parsed only on the UDP toggle or on dispose.
        /// </summary>
        public string UdpPortNumber 
        {
            get => udpPortNumber;
            set => SetField(ref udpPortNumber, value, "UdpPortNumber");
        }
        /// <summary>
        /// Set on load, flipped by the Syslog toggle, and reset to false when starting fails.
        /// </summary>
        public bool IsSyslogActive 
        {
            get => isSyslogActive; 
            set => SetField(ref isSyslogActive, value, "IsSyslogActive");
        }
        public ICommand SyslogConnectButton 
        { 
            get => syslogConnectButton;
            set => syslogConnectButton = value;
        }
        /// <summary>
        /// Accepts any text; it is parsed only on the Syslog toggle or on dispose.
        /// </summary>
        public string SyslogPortNumber 
        {
            get => syslogPortNumber;
            set => SetField(ref syslogPortNumber, value, "SyslogPortNumber");
        }
        /// <summary>
        /// Decided during load from the filter and sort tables; it chooses between the sorted and
        /// plain combined list.
        /// </summary>
        public bool IsFilter 
        {
            get => isFilter;
            set => SetField(ref isFilter, value, "IsFilter");
        }

        #endregion Fields for Binding
    }
}
