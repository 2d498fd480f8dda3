/*
 * Turns IP addresses into device names and back, runs page navigation, and keeps the NetStat, log,
 * alert, ping-test and free-run state that pages share. The IP and device lookups each open their
 * own DBUtil connection to the Devices table, and the Remap methods call GetDeviceFromIP once per
 * message or log entry. PageChanged handles every ChangePage event: it clears the journal,
 * enforces the admin-only Email rule, creates each page once and caches it in PageCollection, then
 * navigates to it and passes its view model delegates that point back into this class. The
 * Refresh, Add and Remove methods below are those delegates; through them the pages change the
 * lists, configuration and PingTests table held here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Discovery;
using System.Linq;
using System.Windows.Forms;
using HealthMonitor.Helpers;

using System.Security.AccessControl;
using System.Security.Principal;

namespace HealthMonitor
{
    partial class ApplicationViewModel : BaseViewModel
    {
        //Method definitions
        public void RemapNetStatMessages()
        {
            // Every message in both the sorted and unsorted lists gets its SourceName set again
            // from its Source, and each message costs its own database query. For example, 40
            // entries in AllList and 40 in SortedAllList mean 80 queries for this pair of lines
            // alone. A Source that is not a valid IP address is labelled "Unknown" without any
            // query.
            SortedAllList.ForEach(all => all.SourceName = GetDeviceFromIP(all.Source));
            AllList.ForEach(all => all.SourceName = GetDeviceFromIP(all.Source));

            SortedSnmpList.ForEach(snmp => snmp.SourceName = GetDeviceFromIP(snmp.Source));
            SNMPList.ForEach(snmp => snmp.SourceName = GetDeviceFromIP(snmp.Source));

            SortedTcpList.ForEach(tcp => tcp.SourceName = GetDeviceFromIP(tcp.Source));
            TcpList.ForEach(tcp => tcp.SourceName = GetDeviceFromIP(tcp.Source));

            SortedUdpList.ForEach(udp => udp.SourceName = GetDeviceFromIP(udp.Source));
            UdpList.ForEach(udp => udp.SourceName = GetDeviceFromIP(udp.Source));

            SortedSyslogList.ForEach(syslog => syslog.SourceName = GetDeviceFromIP(syslog.Source));
            SyslogList.ForEach(syslog => syslog.SourceName = GetDeviceFromIP(syslog.Source));
        }

        public void RemapLog()
        {
            // Each entry in SortedLog gets its DeviceName looked up again from its IPAddress
            // through GetDeviceFromIP, so entries with no match or an unparseable address show
            // "Unknown".
            SortedLog.ForEach(log => log.DeviceName = GetDeviceFromIP(log.IPAddress));
        }

        /// <summary>
        /// Static lookup of the DeviceName stored for an IP address in the Devices table. It
        /// returns "Unknown" when the string does not parse as an IP address or when no row
        /// matches.
        /// </summary>
        public static string GetDeviceFromIP(string ip)
        {
            IPAddress validated;

            // TryParse returns false for null. It also accepts shortened forms such as "10.1", and
            // these go to the query unchanged, so they only match a row stored in exactly that
            // form.
            if(IPAddress.TryParse(ip, out validated))
            {
                string devicename = "Unknown";

                // A new connection is opened and closed on every call, so callers that loop over
                // many messages pay one round trip per item.
                using (DBUtil dbConn = new DBUtil())
                {
                    dbConn.Establish_DB_Connection();

                    string cmdString = "SELECT DeviceName FROM Devices WHERE IPAddress=@ipadd";

                    dbConn.Establish_DB_Command(cmdString);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@ipadd", ip);

                    using (DataTable dt = dbConn.Get_DataTable())
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // When several devices share the address, the first returned row wins.
                            // Field<string> yields null for a DBNull name, so in that case the
                            // caller gets null, not "Unknown".
                            devicename = dt.Rows[0].Field<string>("DeviceName");
                        }
                    }

                    dbConn.Close_DB_Connection();
                }

                return devicename;
            }
            else
            {
                return "Unknown";
            }

            
        }

        public string GetIPFromDevice(string device)
        {
            string ip = "0.0.0.0";

            using (DBUtil dbConn = new DBUtil())
            {
                dbConn.Establish_DB_Connection();

                string cmdString = "SELECT IPAddress FROM Devices WHERE DeviceName=@dev";

                dbConn.Establish_DB_Command(cmdString);

                dbConn.CmdToExecute.Parameters.AddWithValue("@dev", device);

                using (DataTable dt = dbConn.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {
                        ip = dt.Rows[0].Field<string>("IPAddress");
                    }
                }

                dbConn.Close_DB_Connection();
            }

            return ip;
        }

        public string GetConnectedDevice(string parentip, int port)
        {
            IPAddress validated;

            if (IPAddress.TryParse(parentip, out validated))
            {
                string devicename = "Unknown";

                using (DBUtil dbConn = new DBUtil())
                {
                    dbConn.Establish_DB_Connection();

                    string cmdString = "SELECT DeviceName FROM Devices WHERE ParentIP=@parent AND ParentPort=@port";

                    dbConn.Establish_DB_Command(cmdString);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@parent", parentip);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@port", port);

                    using (DataTable dt = dbConn.Get_DataTable())
                    {
                        if (dt.Rows.Count > 0)
                        {
                            devicename = dt.Rows[0].Field<string>("DeviceName");
                        }
                    }

                    dbConn.Close_DB_Connection();
                }

                return devicename;
            }
            else
            {
                return "Unknown";
            }


        }

        public void ClearNavigationHistory()
        {
            // With nothing to go back or forward to, there is nothing to clear. If only forward
            // entries exist, the first RemoveBackEntry below returns null and the loop body never
            // runs.
            if(!MainNavWindow.CanGoBack && !MainNavWindow.CanGoForward)
            {
                return;
            }
            else
            {
                JournalEntry oldestEntry = MainNavWindow.RemoveBackEntry();

                // RemoveBackEntry returns null once the back stack is empty, which ends the loop
                // after all back entries have been removed one at a time.
                while(oldestEntry != null)
                {
                    oldestEntry = MainNavWindow.RemoveBackEntry();
                }
            }
        }

        /// <summary>
        /// Handler attached to every cached page's ChangePage event, so every page switch in the
        /// application passes through here. If NextPage matches none of the branches, nothing is
        /// navigated and currentPage stays as it was, although the journal has already been cleared
        /// by then.
        /// </summary>
        private void PageChanged(object sender, ChangePageEventArgs e)
        {
            // Runs before the permission check, so even a rejected Email request leaves the back
            // history empty.
            ClearNavigationHistory();

            // Index 1 of StringProperties is lowercased and compared with "admin". Any other
            // value, such as "viewer", is refused before a page is created or loaded.
            if(e.NextPage == typeof(Email) && e.StringProperties[1].ToLower() != "admin")
            {
                System.Windows.MessageBox.Show("Email configuration is not allowed for 'viewer' user type. Please log in as administrator to access this page.", "Access prohibited!", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                // NextPage is pointed back at the page already showing and the method returns
                // before any navigation, so both the screen and currentPage stay unchanged.
                e.NextPage = currentPage;

                return;
            }


            // currentPage still holds the page being left at this point, so PopulateDeviceMap runs
            // whenever the user leaves BuildLibrary, including a request to open BuildLibrary
            // again. It does not run when the Email check above has already returned.
            if(currentPage == typeof(BuildLibrary))
            {
                PopulateDeviceMap();
            }

            //Per the event notification for a page change, navigate to the appropriate requested window
            if (e.NextPage == typeof(RegistrationView))
            {
                //Ensures that we haven't already loaded the RegistrationView window and can load from cache for applicable calss
                if (PageCollection.RegistrationView == null)
                {
                    // Each page is built only once and kept in PageCollection, and ChangePage is
                    // subscribed only at creation. Subscribing on every visit would attach
                    // PageChanged again each time, and one request would then run it several
                    // times.
                    PageCollection.RegistrationView = new RegistrationView();

                    (PageCollection.RegistrationView.DataContext as RegistrationViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.RegistrationView);

                // Registration pages are only navigated to. They receive no LoadViewModel call, so
                // a cached instance keeps whatever state it had on its last visit.
                currentPage = e.NextPage;
            }
            else if (e.NextPage == typeof(EvaluationRegistrationView))
            {
                if (PageCollection.EvaluationRegistrationView == null)
                {
                    PageCollection.EvaluationRegistrationView = new EvaluationRegistrationView();

                    (PageCollection.EvaluationRegistrationView.DataContext as EvaluationRegistrationViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.EvaluationRegistrationView);

                currentPage = e.NextPage;
            }
            else if (e.NextPage == typeof(Intro))
            {
                if (PageCollection.IntroView == null)
                {
                    PageCollection.IntroView = new Intro();

                    (PageCollection.IntroView.DataContext as IntroViewModel).ChangePage += PageChanged;
                }

                // The Intro page is navigated to first and then loaded from the event. Most other
                // pages also record currentPage before loading.
                MainNavWindow.Navigate(PageCollection.IntroView);

                (PageCollection.IntroView.DataContext as IntroViewModel).LoadViewModel(e);

                currentPage = e.NextPage;
            }
            else if(e.NextPage == typeof(ManageUsers))
            {
                if(PageCollection.ManageUsers == null)
                {
                    PageCollection.ManageUsers = new ManageUsers();

                    (PageCollection.ManageUsers.DataContext as ManageUsersViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.ManageUsers);

                // In this branch and most that follow, the steps run in the order Navigate, then
                // currentPage, then LoadViewModel, so the loaded view model sees the page already
                // shown and the tracking already updated.
                currentPage = e.NextPage;

                (PageCollection.ManageUsers.DataContext as ManageUsersViewModel).LoadViewModel(e);
            }
            else if (e.NextPage == typeof(AccessUsers))
            {
                if (PageCollection.AccessUsersView == null)
                {
                    PageCollection.AccessUsersView = new AccessUsers();

                    (PageCollection.AccessUsersView.DataContext as AccessUsersViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.AccessUsersView);

                currentPage = e.NextPage;

                (PageCollection.AccessUsersView.DataContext as AccessUsersViewModel).LoadViewModel(e);
            }
            else if (e.NextPage == typeof(ChangeUsername))
            {
                if (PageCollection.ChangeUsernameView == null)
                {
                    PageCollection.ChangeUsernameView = new ChangeUsername();

                    (PageCollection.ChangeUsernameView.DataContext as ChangeUsernameViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.ChangeUsernameView);

                currentPage = e.NextPage;

                (PageCollection.ChangeUsernameView.DataContext as ChangeUsernameViewModel).LoadViewModel(e);
            }
            else if (e.NextPage == typeof(ChangePassword))
            {
                if (PageCollection.ChangePassword == null)
                {
                    PageCollection.ChangePassword = new ChangePassword();

                    (PageCollection.ChangePassword.DataContext as ChangePasswordViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.ChangePassword);

                currentPage = e.NextPage;

                (PageCollection.ChangePassword.DataContext as ChangePasswordViewModel).LoadViewModel(e);
            }
            else if(e.NextPage == typeof(DeviceLibraryView))
            {
                if(PageCollection.DeviceLibraryView == null)
                {
                    PageCollection.DeviceLibraryView = new DeviceLibraryView();

                    (PageCollection.DeviceLibraryView.DataContext as DeviceLibraryViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.DeviceLibraryView);

                currentPage = e.NextPage;

                (PageCollection.DeviceLibraryView.DataContext as DeviceLibraryViewModel).LoadViewModel(e);
            }
            else if(e.NextPage == typeof(BuildLibrary))
            {
                if(PageCollection.BuildLibraryView == null)
                {
                    PageCollection.BuildLibraryView = new BuildLibrary();

                    (PageCollection.BuildLibraryView.DataContext as BuildLibraryViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.BuildLibraryView);

                // BuildLibrary receives RefreshFreeRunDevices, so the page can rebuild the
                // free-run device lists here after changing the device library.
                currentPage = e.NextPage;

                (PageCollection.BuildLibraryView.DataContext as BuildLibraryViewModel).LoadViewModel(e, RefreshFreeRunDevices);
            }
            else if(e.NextPage == typeof(ManageLibrary))
            {
                if (PageCollection.ManageLibraryView == null)
                {
                    PageCollection.ManageLibraryView = new ManageLibrary();

                    (PageCollection.ManageLibraryView.DataContext as ManageLibraryViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.ManageLibraryView);

                currentPage = e.NextPage;

                (PageCollection.ManageLibraryView.DataContext as ManageLibraryViewModel).LoadViewModel(e);

            }
            else if(e.NextPage == typeof(LibraryConfiguration))
            {
                if(PageCollection.LibraryConfigurationView == null)
                {
                    PageCollection.LibraryConfigurationView = new LibraryConfiguration();

                    (PageCollection.LibraryConfigurationView.DataContext as LibraryConfigurationViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.LibraryConfigurationView);

                currentPage = e.NextPage;

                (PageCollection.LibraryConfigurationView.DataContext as LibraryConfigurationViewModel).LoadViewModel(e);
            }

            else if (e.NextPage == typeof(AddEditDevice))
            {
                if (PageCollection.AddEditDeviceView == null)
                {
                    PageCollection.AddEditDeviceView = new AddEditDevice();

                    (PageCollection.AddEditDeviceView.DataContext as AddEditDeviceViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.AddEditDeviceView);

                currentPage = e.NextPage;

                (PageCollection.AddEditDeviceView.DataContext as AddEditDeviceViewModel).LoadViewModel(e);
            }
            else if (e.NextPage == typeof(OnvifDiscovery))
            {

                if (PageCollection.OnvifDiscoveryView == null)
                {
                    PageCollection.OnvifDiscoveryView = new OnvifDiscovery();

                    (PageCollection.OnvifDiscoveryView.DataContext as OnvifDiscoveryViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.OnvifDiscoveryView);

                currentPage = e.NextPage;

                (PageCollection.OnvifDiscoveryView.DataContext as OnvifDiscoveryViewModel).LoadViewModel(e);

            }
            else if(e.NextPage == typeof(PingGenerator))
            {
                if(PageCollection.PingGeneratorView == null)
                {
                    PageCollection.PingGeneratorView = new PingGenerator();

                    (PageCollection.PingGeneratorView.DataContext as PingGeneratorViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.PingGeneratorView);

                // The PingGenerator view model gets the live PingTests collection plus the add,
                // remove, persist and alert callbacks. Its edits therefore change this class's
                // list directly, and they reach the database only through RefreshPingTests.
                currentPage = e.NextPage;

                (PageCollection.PingGeneratorView.DataContext as PingGeneratorViewModel).LoadViewModel(e, PingTests, RefreshPingTests, ManageAlert, AddPingTest, RemovePingTest, RespondToFreeRun);
            }
            else if(e.NextPage == typeof(NetStat))
            {
                if(PageCollection.NetStatView == null)
                {
                    PageCollection.NetStatView = new NetStat();

                    (PageCollection.NetStatView.DataContext as NetStatViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.NetStatView);

                // NetStat receives start and stop delegates for each listener type (SNMP, TCP,
                // UDP, Syslog), refresh delegates for each list, and the Remove callbacks defined
                // below. All its capture control and list edits therefore go through this class.
                currentPage = e.NextPage;

                (PageCollection.NetStatView.DataContext as NetStatViewModel).LoadNetStatViewModel(e,
                    StartSNMPWatching,
                    StopSNMPWatching,
                    StartTCPWatching,
                    StopTCPWatching,
                    StartUDPWatching,
                    StopUDPWatching,
                    StartSyslogWatching,
                    StopSyslogWatching,
                    RefreshNetStatAllList,
                    RefreshNetStatSNMPList,
                    RefreshNetStatTCPList,
                    RefreshNetStatUDPList,
                    RefreshNetStatSyslogList,
                    RefreshNetStatAllList,
                    RemoveFromNetstatAll,
                    RemoveFromNetstatSNMP,
                    RemoveFromNetstatTcp,
                    RemoveFromNetstatUdp,
                    RemoveFromNetstatSyslog
                    );
            }
            else if(e.NextPage == typeof(NetStatConfiguration))
            {
                if(PageCollection.NetStatConfiguration == null)
                {
                    PageCollection.NetStatConfiguration = new NetStatConfiguration();

                    (PageCollection.NetStatConfiguration.DataContext as NetStatConfigurationViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.NetStatConfiguration);

                // The configuration page gets the current NetStatFilters and NetStatSorting plus
                // RefreshNetStatFilterAndSort, which re-reads the configuration and re-sorts after
                // the page saves.
                currentPage = e.NextPage;

                (PageCollection.NetStatConfiguration.DataContext as NetStatConfigurationViewModel).LoadViewModel(e, NetStatFilters, NetStatSorting, RefreshNetStatFilterAndSort);
            }
            else if (e.NextPage == typeof(Mapping))
            {
                if(PageCollection.MappingView == null)
                {
                    PageCollection.MappingView = new Mapping();

                    (PageCollection.MappingView.DataContext as MappingViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.MappingView);

                currentPage = e.NextPage;

                (PageCollection.MappingView.DataContext as MappingViewModel).LoadViewModel(e, RespondToFreeRun);
            }
            else if(e.NextPage == typeof(MapSelect))
            {
                if (PageCollection.MapSelectView == null)
                {
                    PageCollection.MapSelectView = new MapSelect();

                    (PageCollection.MapSelectView.DataContext as MapSelectViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.MapSelectView);

                currentPage = e.NextPage;

                (PageCollection.MapSelectView.DataContext as MapSelectViewModel).LoadViewModel(e);
            }
            else if(e.NextPage == typeof(NetworkTopology))
            {
                if(PageCollection.NetworkTopologyView == null)
                {
                    PageCollection.NetworkTopologyView = new NetworkTopology();

                    (PageCollection.NetworkTopologyView.DataContext as NetworkTopologyViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.NetworkTopologyView);

                currentPage = e.NextPage;

                (PageCollection.NetworkTopologyView.DataContext as NetworkTopologyViewModel).LoadViewModel(e, RespondToFreeRun);
            }
            else if (e.NextPage == typeof(Alerts))
            {
                // Opening Alerts resets both the pending-alert flag and the console push flag on
                // every visit, before the page is created or shown.
                IsPendingAlerts = false;

                PushAlertConsole = false;
                
                if(PageCollection.AlertsView == null)
                {
                    PageCollection.AlertsView = new Alerts();

                    (PageCollection.AlertsView.DataContext as AlertsViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.AlertsView);

                // Alerts receives the pending and cleared lists and RefreshAlertsList, which
                // replaces those lists and recalculates PendingAlertCount.
                currentPage = e.NextPage;

                (PageCollection.AlertsView.DataContext as AlertsViewModel).LoadAlertsViewModel(e, PendingAlerts, ClearedAlerts, RefreshAlertsList, UpdateIconStatus);
            }
            else if(e.NextPage == typeof(AlertConfiguration))
            {
                if(PageCollection.AlertConfigurationView == null)
                {
                    PageCollection.AlertConfigurationView = new AlertConfiguration();

                    (PageCollection.AlertConfigurationView.DataContext as AlertConfigurationViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.AlertConfigurationView);

                currentPage = e.NextPage;

                (PageCollection.AlertConfigurationView.DataContext as AlertConfigurationViewModel).LoadViewModel(e, PopulateActiveTriggers);
            }
            else if(e.NextPage == typeof(Email))
            {
                if(PageCollection.EmailView == null)
                {
                    PageCollection.EmailView = new Email();

                    (PageCollection.EmailView.DataContext as EmailViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.EmailView);

                // Only reached by admins because of the check at the top. The page edits
                // EmailConfig through RefreshEmailConfiguration, which swaps in the new object.
                currentPage = e.NextPage;

                (PageCollection.EmailView.DataContext as EmailViewModel).LoadViewModel(e, EmailConfig, RefreshEmailConfiguration);
            }
            else if(e.NextPage == typeof(Log))
            {
                if(PageCollection.LogView == null)
                {
                    PageCollection.LogView = new Log();

                    (PageCollection.LogView.DataContext as LogViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.LogView);

                // The Log page is given SortedLog, not the unsorted log, along with ClearLog,
                // which empties both collections.
                currentPage = e.NextPage;

                (PageCollection.LogView.DataContext as LogViewModel).LoadViewModel(e, SortedLog, ClearLog, RefreshLogList);
            }
            else if (e.NextPage == typeof(LogConfiguration))
            {
                if(PageCollection.LogConfigurationView == null)
                {
                    PageCollection.LogConfigurationView = new LogConfiguration();

                    (PageCollection.LogConfigurationView.DataContext as LogConfigurationViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.LogConfigurationView);

                currentPage = e.NextPage;

                (PageCollection.LogConfigurationView.DataContext as LogConfigurationViewModel).LoadViewModel(e, LogFilters, LogSorting, RefreshLogFilterAndSort);
            }
            else if (e.NextPage == typeof(SaveConfiguration))
            {
                if (PageCollection.SaveConfigurationView == null)
                {
                    PageCollection.SaveConfigurationView = new SaveConfiguration();

                    (PageCollection.SaveConfigurationView.DataContext as SaveConfigurationViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.SaveConfigurationView);

                // SaveConfiguration gets SessionRefresh as its only callback.
                currentPage = e.NextPage;

                (PageCollection.SaveConfigurationView.DataContext as SaveConfigurationViewModel).LoadViewModel(e, SessionRefresh);
            }
            else if(e.NextPage == typeof(LoginView))
            {
                if(PageCollection.LoginView == null)
                {
                    PageCollection.LoginView = new LoginView();

                    (PageCollection.LoginView.DataContext as LoginViewModel).ChangePage += PageChanged;
                }

                MainNavWindow.Navigate(PageCollection.LoginView);

                // Loading the sign-out's empty user and privilege clears the name shown, so the
                // login page asks for the user again.
                (PageCollection.LoginView.DataContext as LoginViewModel).LoadViewModel(e);

                currentPage = e.NextPage;
            }
            
        }


        /// <summary>
        /// These remove callbacks act on the unsorted backing lists and on the sorted lists,
        /// which the NetStat page reads while filters exist.
        /// </summary>
        public void RemoveFromNetstatAll(all item)
        {
            // Removing an item that is not in a list leaves that list unchanged, so the same item
            // can be passed safely whether or not it also appears in the sorted copy.
            allList.Remove(item);
            sortedAllList.Remove(item);
        }


        public void RemoveFromNetstatSNMP(snmp item)
        {
            snmpList.Remove(item);
            sortedSnmpList.Remove(item);
        }


        public void RemoveFromNetstatTcp(tcp item)
        {
            tcpList.Remove(item);
            sortedTcpList.Remove(item);
        }


        public void RemoveFromNetstatUdp(udp item)
        {
            udpList.Remove(item);
            sortedUdpList.Remove(item);
        }


        public void RemoveFromNetstatSyslog(syslog item)
        {
            syslogList.Remove(item);
            sortedSyslogList.Remove(item);
        }

        /// <summary>
        /// PopulateNetStatConfiguration runs first, so the condition below reads NetStatFilters and
        /// NetStatSorting as just reloaded. Either condition alone triggers a sort; for example,
        /// zero filters with IsSortTimeDate true still calls SortNetStat.
        /// </summary>
        public void RefreshNetStatFilterAndSort(List<Filter> filters, SortConfig sorting)
        {
            PopulateNetStatConfiguration();

            //If there is at least ONE filter configured, push a sort event to meet the request for filtering
            if (NetStatFilters.Count > 0 || NetStatSorting.IsSortTimeDate)
            {
                SortNetStat();
            }
        }

        /// <summary>
        /// Same sequence as the NetStat version: reload with PopulateLogConfiguration, then call
        /// SortLog only when a log filter exists or time-date sorting is enabled.
        /// </summary>
        public void RefreshLogFilterAndSort(List<Filter> filters, SortConfig sorting)
        {
            PopulateLogConfiguration();

            if (LogFilters.Count > 0 || LogSorting.IsSortTimeDate)
            {
                SortLog();
            }
        }

        public void ClearLog()
        {
            // Both collections are emptied, because the Log page displays SortedLog and clearing
            // only the unsorted log would leave the old entries visible.
            Log.Clear();
            SortedLog.Clear();
        }

        /// <summary>
        /// The lists passed in replace the stored ones by reference rather than being merged, and
        /// the method always returns true.
        /// </summary>
        public bool RefreshAlertsList(List<Alert> pending, List<Alert> cleared)
        {
            PendingAlerts = pending;

            ClearedAlerts = cleared;

            // The count is stored as text from the new pending list; for example, three pending
            // alerts give "3".
            PendingAlertCount = PendingAlerts.Count.ToString();

            return true;
        }

        /// <summary>
        /// The table is rewritten from the in-memory PingTests. All rows are deleted first and then
        /// every test is inserted again, so the database mirrors the list exactly, including when
        /// the list is empty. All of it is one transaction, so a failed insert keeps the old rows.
        /// </summary>
        public void RefreshPingTests()
        {

            using (DBUtil dbConn = new DBUtil())
            {
                dbConn.Establish_DB_Connection();
                dbConn.Begin_Transaction();

                // Deleting before inserting is what keeps removed tests from lingering: a test
                // taken out of PingTests simply is not inserted again.
                string cmdString = "DELETE FROM PingTests";

                dbConn.Establish_DB_Command(cmdString);

                dbConn.Execute_SQL();

                //Temporary clause to migrate existing PingTests table - adds Timeout column if it does not already exist

                cmdString = "SELECT * FROM Information_SCHEMA.columns WHERE Table_name='PingTests' AND column_name='Timeout'";

                // The column check and ALTER run before the insert loop because each INSERT names
                // the Timeout column and would fail on a table that lacks it.
                dbConn.Establish_DB_Command(cmdString);

                using(DataTable dt = dbConn.Get_DataTable())
                {
                    if(!(dt.Rows.Count > 0))
                    {
                        cmdString = "ALTER TABLE PingTests ADD Timeout Int";

                        dbConn.Establish_DB_Command(cmdString);

                        dbConn.Execute_SQL();
                    }
                }

                //End migration

                foreach (PingTest test in PingTests)
                {
                    // One INSERT per test in list order. The command is rebuilt for every test, so
                    // each iteration adds its own fresh set of parameters.
                    cmdString = "INSERT INTO PingTests(TestName, Device, IPAddress, PingLength, PingCount, Timeout, Interval, IsActive, ErrorCount) VALUES (@name, @dev, @ip, @pinglen, @pingcount, @timeout, @interval, @isactive, @errorcount)";

                    dbConn.Establish_DB_Command(cmdString);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@name", test.TestName);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@dev", test.Device);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@ip", test.IPAddress);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@pinglen", test.PingLength);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@pingcount", test.PingCount);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@interval", test.Interval);

                    // The Timeout column is filled from the test's DeviceTimeout property.
                    dbConn.CmdToExecute.Parameters.AddWithValue("@timeout", test.DeviceTimeout);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@isactive", test.IsActive);

                    dbConn.CmdToExecute.Parameters.AddWithValue("@errorcount", test.ErrorCount);

                    dbConn.Execute_SQL();
                }

                // The deletes and inserts become permanent only at this commit, which must happen
                // before the connection is closed.
                dbConn.Commit_Transaction();
                dbConn.Close_DB_Connection();
            }
        }

        /// <summary>
        /// When PingTests is null the call does nothing. Otherwise only the in-memory list changes
        /// until RefreshPingTests writes it to the table.
        /// </summary>
        public void AddPingTest(PingTest t)
        {
            if(PingTests != null)
            {
                PingTests.Add(t);
            }
        }

        /// <summary>
        /// Removes the test from memory only, and does nothing when PingTests is null. The row
        /// disappears from the database on the next RefreshPingTests, which deletes every row and
        /// re-inserts only the remaining tests.
        /// </summary>
        public void RemovePingTest(PingTest t)
        {
            if (PingTests != null)
            {
                PingTests.Remove(t);
            }
        }

        /// <summary>
        /// The new configuration object replaces the stored one outright; no fields are merged.
        /// </summary>
        public void RefreshEmailConfiguration(EmailConfig newConf)
        {
            EmailConfig = newConf;
        }

        /// <summary>
        /// Populates each fake device with the correct values to allow the device to respond to a ping request
        /// </summary>
        public void PopulateFreeRun()
        {
            // Fresh collections are created on every call, so calling this again discards earlier
            // free-run state, including any Respond flags set since the last call.
            FakePingList = new ObservableCollection<FreeRunPingObject>();

            FreeRunDeviceList = new ObservableCollection<string>();

            // This empty first entry shifts device positions by one relative to FakePingList. For
            // example, the first device is at index 1 here and at index 0 in FakePingList.
            FreeRunDeviceList.Add("");

            //Setup combobox collection for free run events
            FreeRunEvents = new ObservableCollection<string>();

            FreeRunEvents.Add("Cold Start Event");

            FreeRunEvents.Add("Warm Start Event");

            FreeRunEvents.Add("Link Up Event");

            FreeRunEvents.Add("Link Down Event");

            FreeRunEvents.Add("Authentication Failure Event");

            FreeRunEvents.Add("Poe On Event");

            FreeRunEvents.Add("Poe Off Event");

            FreeRunEvents.Add("SecurPort Event");

            FreeRunEvents.Add("Port Overload Event");

            FreeRunEvents.Add("Port Short Circuit Event");

            FreeRunEvents.Add("Port MPS Error Event");

            FreeRunEvents.Add("Port Severe Short Circuit Event");

            FreeRunEvents.Add("Port Thermal Shutdown Event");

            FreeRunEvents.Add("Port Temperature Limit Event");

            FreeRunEvents.Add("Main Power Overload Event");

            FreeRunEvents.Add("Poe AutoCheck Timeout Event");

            FreeRunEvents.Add("Power Budget Exceeded Event");

            FreeRunEvents.Add("Power Budget Attempting Restore Event");

            FreeRunEvents.Add("Power Budget Stopped Attempts To Restore Event");

            FreeRunEvents.Add("Power Budget Under Safe Levels Event");

            FreeRunEvents.Add("Pse Overload Event");

            FreeRunEvents.Add("Traffic Detected Event");

            FreeRunEvents.Add("Loss Of Traffic Detected Event");

            // The default selection is the first event added above, so the event list and this
            // default must stay in step.
            SelectedFreeRunEvent = "Cold Start Event";

            using (DBUtil dbConn = new DBUtil())
            {
                dbConn.Establish_DB_Connection();

                string cmdString = "SELECT DeviceName FROM Devices";

                dbConn.Establish_DB_Command(cmdString);

                using (DataTable dt = dbConn.Get_DataTable())
                {
                    foreach(DataRow dr in dt.Rows)
                    {
                        FreeRunPingObject obj = new FreeRunPingObject();

                        obj.DeviceName = dr.Field<string>("DeviceName");

                        // Every device starts out set to respond; this is reset each time the list
                        // is rebuilt.
                        obj.Respond = true;

                        FakePingList.Add(obj);

                        FreeRunDeviceList.Add(dr.Field<string>("DeviceName"));
                    }
                }

                dbConn.Close_DB_Connection();
            }

            //Setup relay commands to fire events for each device
            EmulateSNMP = new RelayCommand(SendFakeSNMP, param => true);

            EmulateTCP = new RelayCommand(SendFakeTCP, param => true);

            EmulateUDP = new RelayCommand(SendFakeUDP, param => true);

            EmulateSyslog = new RelayCommand(SendFakeSyslog, param => true);

            //Set initial values for PingCheck class
            HealthMonitor.Helpers.PingCheck._fakePingList = FakePingList.ToList();
        }

        /// <summary>
        /// Rebuilds only the device-dependent part of PopulateFreeRun from the current Devices
        /// table: the responder list and the device list. The event list, the selected event and
        /// the emulation commands are left as they are. Every device's Respond is reset to true
        /// because the objects are recreated.
        /// </summary>
        public void RefreshFreeRunDevices()
        {
            FakePingList = new ObservableCollection<FreeRunPingObject>();

            FreeRunDeviceList = new ObservableCollection<string>();

            FreeRunDeviceList.Add("");

            using (DBUtil dbConn = new DBUtil())
            {
                dbConn.Establish_DB_Connection();

                string cmdString = "SELECT DeviceName FROM Devices";

                dbConn.Establish_DB_Command(cmdString);

                using (DataTable dt = dbConn.Get_DataTable())
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        FreeRunPingObject obj = new FreeRunPingObject();

                        obj.DeviceName = dr.Field<string>("DeviceName");

                        obj.Respond = true;

                        FakePingList.Add(obj);

                        FreeRunDeviceList.Add(dr.Field<string>("DeviceName"));
                    }
                }

                dbConn.Close_DB_Connection();
            }

            // ToList hands PingCheck its own list, so devices added to or removed from
            // FakePingList afterwards are not visible there until this assignment runs again.
            HealthMonitor.Helpers.PingCheck._fakePingList = FakePingList.ToList();
        }
    }
}
