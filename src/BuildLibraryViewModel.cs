/*
 * Backs a WPF page where an admin builds the device library. The library is a DataTable loaded
 * from the Devices table, edited by hand or filled by network discovery, then checked and written
 * back. LoadViewModel must run first: it creates DeviceTable and DeviceTypes, sets the Can flags
 * from the privilege, and keeps the refresh callback that SaveLibrary runs after a save. ONVIF
 * searches collect endpoint URIs through WS-Discovery and send a unicast SSDP M-SEARCH to each
 * host, while UPnP searches broadcast one M-SEARCH. Replies reach RecvResponse on pool threads
 * through the shared UdpClient, and each search ends in TimerDone when the one-shot 10-second
 * SearchTimer expires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.ServiceModel.Discovery;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Threading;
using System.Windows.Threading;
using System.Text;

namespace HealthMonitor
{
    class BuildLibraryViewModel : BaseViewModel
    {
        private ICommand backButton;
        private bool isOnvif;
        private ICommand onvifSelectionPress;
        private bool canOnvifSelection;
        private bool isUPnP;
        private ICommand uPnPSelectionPress;
        private bool canUPnPSelection;
        private bool isManual;
        private ICommand manualSelectionPress;
        private bool canManualSelection;
        private ICommand manualAddPress;
        private ICommand saveButtonPress;
        private bool canSaveButton;
        private ICommand configureLibraryPress;
        /// <summary>
        /// The in-memory library. Every column holds strings except IsDHCP, which is a bool, and
        /// the table is replaced on each LoadViewModel call.
        /// </summary>
        private DataTable deviceTable;
        private ObservableCollection<string> deviceTypes;
        private ICommand selectedDeviceChanged;
        private object selectedRow;
        private string newDeviceHostName;
        private string newDeviceIP0;
        private string newDeviceIP1;
        private string newDeviceIP2;
        private string newDeviceIP3;
        private bool isIPError;
        private bool isHostNameError;
        private ICommand deviceIPFocus;
        private ICommand deviceHostNameFocus;
        private bool newIsDHCP;
        private ICommand removeRowButton;
        private bool canRemoveRowButton;
        private ICommand onvifNewPress;
        private ICommand onvifMergePress;
        private ICommand uPnPNewPress;
        private ICommand uPnPMergePress;
        /// <summary>
        /// Endpoint URIs gathered by WS-Discovery progress events. Entries are added without
        /// duplicates and neither ONVIF search clears the list, so a later search probes the
        /// endpoints of earlier searches again.
        /// </summary>
        private List<Uri> OnvifURIs;
        /// <summary>
        /// One UdpClient shared by every probe and receive chain. TimerDone closes it, and the next
        /// search or probe makes a new one when the field or its Client socket is null.
        /// </summary>
        private UdpClient client;
        /// <summary>
        /// Source addresses that have already sent a datagram in the current search. Each search
        /// start makes a new list, and TimerDone uses its count to choose the closing message.
        /// </summary>
        private volatile List<string> discovered;
        /// <summary>
        /// Every ONVIF probe starts its own receive chain, so RecvResponse callbacks can run at once
        /// on pool threads; each holds this lock while it reads or changes discovered and
        /// DeviceTable.
        /// </summary>
        private readonly object recvLock = new object();
        /// <summary>
        /// Gates the four search commands. It is written from the UI thread, the timer thread and
        /// receive callbacks, which is why the field is volatile.
        /// </summary>
        private volatile bool searchNotInProgress;
        /// <summary>
        /// One-shot countdown. Each Change(10000, Infinite) restarts it, so a search ends 10
        /// seconds after the last probe or broadcast. It is created stopped.
        /// </summary>
        private Timer SearchTimer;
        private bool canChangeDeviceTable;
        private bool isOnvifSearching;
        private bool isUPnPSearching;
        /// <summary>
        /// Callback handed to LoadViewModel and run after a successful save so the monitored device
        /// list is refreshed.
        /// </summary>
        private Action _UpdateFreeRunDevices;

        private bool disposed = false;

        /// <summary>
        /// Builds every command with its enable predicate; the four search commands read
        /// SearchNotInProgress. The timer gets an infinite due time and period, so it does not fire
        /// until a search arms it.
        /// </summary>
        public BuildLibraryViewModel()
        {
            BackButton = new RelayCommand(ChangePageBack, param => true);
            CanOnvifSelection = true;
            OnvifSelectionPress = new RelayCommand(f => { IsOnvif = true; }, param => CanOnvifSelection);
            CanUPnPSelection = true;
            UPnPSelectionPress = new RelayCommand(f => { IsUPnP = true; }, param => CanUPnPSelection);
            CanManualSelection = true;
            ManualSelectionPress = new RelayCommand(f => { IsManual = true; }, param => CanManualSelection);
            ManualAddPress = new RelayCommand(AddManualDevice, param => true);
            CanRemoveRowButton = true;
            RemoveRowButton = new RelayCommand(RemoveRowButtonPressed, param => CanRemoveRowButton);
            SearchNotInProgress = true;
            OnvifNewPress = new RelayCommand(OnvifNewLibrary, param => SearchNotInProgress);
            OnvifMergePress = new RelayCommand(OnvifMergeLibrary, param => SearchNotInProgress);
            UPnPNewPress = new RelayCommand(UPnPNewLibrary, param => SearchNotInProgress);
            UPnPMergePress = new RelayCommand(UPnPMergeLibrary, param => SearchNotInProgress);
            OnvifURIs = new List<Uri>();
            CanSaveButton = true;
            SaveButtonPress = new RelayCommand(SaveLibrary, param => CanSaveButton);
            SearchTimer = new Timer(TimerDone, null, Timeout.Infinite, Timeout.Infinite);
            CanChangeDeviceTable = true;
        }

        /// <summary>
        /// Drops command and collection references and disposes the table and the timer. The
        /// disposed flag makes every later call do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }
                BaseDispose();
                BackButton = null;
                OnvifSelectionPress = null;
                UPnPSelectionPress = null;
                ManualSelectionPress = null;
                ManualAddPress = null;
                RemoveRowButton = null;
                OnvifNewPress = null;
                OnvifMergePress = null;
                UPnPNewPress = null;
                UPnPMergePress = null;
                SaveButtonPress = null;
                DeviceTypes = null;
                OnvifURIs = null;
                client = null;
                discovered = null;
                // The table exists only once LoadViewModel has run.
                if (DeviceTable != null) { DeviceTable.Dispose(); }
                SearchTimer.Dispose();
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BuildLibraryViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Must run before any command, because it creates DeviceTable, DeviceTypes and the save
        /// callback that the other methods use without null checks.
        /// </summary>
        public void LoadViewModel(ChangePageEventArgs args, Action refreshDevices)
        {
            base.LoadViewModel(args);
            SearchNotInProgress = true;
            // Only a privilege equal to admin, in any letter case, enables editing, discovery,
            // saving and removal; every other value disables them all.
            if (Privilege.ToLower() != "admin")
            {
                CanChangeDeviceTable = false;
                CanOnvifSelection = false;
                CanUPnPSelection = false;
                CanManualSelection = false;
                CanSaveButton = false;
                CanRemoveRowButton = false;
            }
            else
            {
                CanChangeDeviceTable = true;
                CanOnvifSelection = true;
                CanUPnPSelection = true;
                CanManualSelection = true;
                CanSaveButton = true;
                CanRemoveRowButton = true;
            }
            // A fresh table is built on each load. Its column names match the Devices columns
            // copied below and the names that SaveLibrary and RecvResponse read.
            DeviceTable = new DataTable();
            DeviceTable.Columns.Add("DeviceName");
            DeviceTable.Columns.Add("IPAddress");
            DeviceTable.Columns.Add("HostName");
            DeviceTable.Columns.Add("IsDHCP", typeof(bool));
            DeviceTable.Columns.Add("Username");
            DeviceTable.Columns.Add("Password");
            DeviceTable.Columns.Add("DeviceType");
            DeviceTable.Columns.Add("Manufacturer");
            DeviceTable.Columns.Add("ModelName");
            DeviceTable.Columns.Add("SerialNumber");
            // Created before PopulateDeviceTypes, which appends to this collection.
            DeviceTypes = new ObservableCollection<string>();
            _UpdateFreeRunDevices = refreshDevices;
            PopulateDeviceTypes();
            // Every stored device is copied column by column, so the table starts as a full copy
            // of the library.
            using (DBUtil DBU = new DBUtil())
            {
                DBU.Establish_DB_Connection();
                string sqlquery = "SELECT * FROM Devices";
                DBU.Establish_DB_Command(sqlquery);
                using (DataTable dt = DBU.Get_DataTable())
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        DataRow r = DeviceTable.NewRow();
                        r["DeviceName"] = dr["DeviceName"];
                        r["IPAddress"] = dr["IPAddress"];
                        r["HostName"] = dr["HostName"];
                        r["IsDHCP"] = dr["IsDHCP"];
                        r["Username"] = dr["Username"];
                        r["Password"] = dr["Password"];
                        r["DeviceType"] = dr["DeviceType"];
                        r["Manufacturer"] = dr["Manufacturer"];
                        r["ModelName"] = dr["ModelName"];
                        r["SerialNumber"] = dr["SerialNumber"];
                        DeviceTable.Rows.Add(r);
                    }
                }
                DBU.Close_DB_Connection();
            }
        }

        /// <summary>
        /// Returns to the library list page, passing the user name and privilege on to it.
        /// </summary>
        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(DeviceLibraryView);
            args.StringProperties = new string[] { Username, Privilege };
            OnChangePage(args);
        }

        /// <summary>
        /// Validates the whole table, stops at the first failed check with a single message, and
        /// writes only when every check passes. The write order is renames, then deletes, updates
        /// and inserts keyed by DeviceName, and finally the refresh callback.
        /// </summary>
        public void SaveLibrary(object param)
        {
            // Splits the rows once by the IsDHCP flag. DHCP rows are identified by host name and
            // the others by IP address, and the checks below apply to each group accordingly.
            List<DataRow> DHCPRows = DeviceTable.AsEnumerable().Where(dr => dr.Field<bool>("IsDHCP")).ToList();
            List<DataRow> StaticRows = DeviceTable.AsEnumerable().Where(dr => !dr.Field<bool>("IsDHCP")).ToList();

            // Checks
            // Check if any dhcp devices have an ipaddress assigned, should not have
            if (DHCPRows.Any(dr => !string.IsNullOrEmpty(dr.Field<string>("IPAddress"))))
            {
                // Only a No answer cancels the save; Yes falls through to the error checks, which
                // still run.
                MessageBoxResult result = MessageBox.Show("There seems to be devices configured for DHCP with an IP address assigned to them. This could introduce unexpected behavior.\n\t Do you wish to continue?",
                    "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            // Check if any dhcp devices have an badly formatted ip address, should not have
            if (DHCPRows.Any(dr => !string.IsNullOrEmpty(dr.Field<string>("IPAddress")) && !IPAddress.TryParse(dr.Field<string>("IPAddress"), out _)))
            {
                MessageBox.Show("There seems to be devices with invalid IP addresses. Please make sure every" +
                    " device has a valid IP address so NetObserver can identify them within the network.",
                    "IP Address Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // check if any dhcp devices have not hostname
            else if (DHCPRows.Any(dr => string.IsNullOrEmpty(dr.Field<string>("HostName"))))
            {
                MessageBox.Show("There seems to be dhcp configured devices with no hostname assigned. Please ensure " +
                    "to entered the device's hostname so it can be identified by NetObserver.",
                    "HostName Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // check if any static devices have no ipaddress assigned
            else if (StaticRows.Any(dr => string.IsNullOrEmpty(dr.Field<string>("IPAddress"))) ||
                StaticRows.Any(dr => !IPAddress.TryParse(dr.Field<string>("IPAddress"), out _)))
            {
                MessageBox.Show("There seems to be devices with invalid IP addresses. Please make sure every device " +
                    "has a valid IP address so NetObserver can identify them within the network.",
                    "IP Address Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Check all rows have a devicetype
            else if (DeviceTable.AsEnumerable().Any(dr => string.IsNullOrEmpty(dr.Field<string>("DeviceType"))))
            {
                MessageBox.Show("There seem to be devices with no associated device type. Please ensure every device" +
                    " has a device type selected. \nIf you wish to assign a generic type to a device, please use the" +
                    " Library Configuration page to create the desired device classification",
                    "Device Type Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Check all rows have devicename
            else if (DeviceTable.AsEnumerable().Any(dr => string.IsNullOrEmpty(dr.Field<string>("DeviceName"))))
            {
                MessageBox.Show("There seem to be devices with no device name. Please ensure every device has a unique device name.",
                    "Empty Device Name!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // duplicate device name
            else if (DeviceTable.AsEnumerable()
                        .GroupBy(dr => dr.Field<string>("DeviceName"))
                        .Where(g => g.Count() > 1)
                        .Select(y => y.Key).ToList().Count > 0)
            {
                MessageBox.Show("There seem to be repeated device names. Please ensure each device has a unique name, so NetObserver can correctly identify devices.",
                    "Device Name Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // duplicate ipaddress 
            else if (DeviceTable.AsEnumerable().Where(dr => !string.IsNullOrEmpty(dr.Field<string>("IPAddress"))).ToList()
                        .GroupBy(dr => dr.Field<string>("IPAddress"))
                        .Where(g => g.Count() > 1)
                        .Select(y => y.Key).ToList().Count > 0)
            {
                MessageBox.Show("There seem to be repeated IP addresses. Please ensure each device has a unique address within the network.",
                    "Repeated IP Address!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // duplicate hostname
            else if (DHCPRows.GroupBy(dr => dr.Field<string>("HostName"))
                        .Where(g => g.Count() > 1)
                        .Select(y => y.Key).ToList().Count > 0)
            {
                MessageBox.Show("There seem to be repeated hostnames. Please ensure each DHCP-configured device has a unique hostname.",
                    "Repeated Hostname!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                using (DBUtil DBU = new DBUtil())
                {
                    DBU.Establish_DB_Connection();

                    // delete all those entries that are in the database but not in the local table (User has deleted rows)
                    List<string> deleteRows = new List<string>();
                    List<DataRow> newUpdateRows = new List<DataRow>();
                    List<DataRow> newInsertRows = new List<DataRow>();

                    string sqlquery = "SELECT DeviceName, IPAddress FROM Devices";
                    DBU.Establish_DB_Command(sqlquery);
                    using (DataTable dt = DBU.Get_DataTable())
                    {
                        // check if user has changed the devicename or ip address
                        foreach (DataRow storedRow in dt.AsEnumerable())
                        {
                            foreach (DataRow tableRow in StaticRows)
                            {
                                // Static rows reaching here have passed the non-empty IP and name
                                // checks, so calling Equals on their values never meets null.
                                if (tableRow.Field<string>("IPAddress").Equals(storedRow.Field<string>("IPAddress")) &&
                                    !tableRow.Field<string>("DeviceName").Equals(storedRow.Field<string>("DeviceName")))
                                {
                                    sqlquery = "UPDATE Devices SET DeviceName = @name WHERE DeviceName = @devname";
                                    DBU.Establish_DB_Command(sqlquery);
                                    DBU.CmdToExecute.Parameters.AddWithValue("@devname", storedRow.Field<string>("DeviceName"));
                                    DBU.CmdToExecute.Parameters.AddWithValue("@name", tableRow.Field<string>("DeviceName"));
                                    DBU.Execute_SQL();
                                }
                                if (tableRow.Field<string>("DeviceName").Equals(storedRow.Field<string>("DeviceName")) &&
                                    !tableRow.Field<string>("IPAddress").Equals(storedRow.Field<string>("IPAddress")))
                                {
                                    // This UPDATE matches on the old address, so every stored
                                    // device holding that address receives the new one.
                                    sqlquery = "UPDATE Devices SET IPAddress = @ip WHERE IPAddress = @oldip";
                                    DBU.Establish_DB_Command(sqlquery);
                                    DBU.CmdToExecute.Parameters.AddWithValue("@oldip", storedRow.Field<string>("IPAddress"));
                                    DBU.CmdToExecute.Parameters.AddWithValue("@ip", tableRow.Field<string>("IPAddress"));
                                    DBU.Execute_SQL();
                                }
                            }
                        }
                    }
                    // Names are read again after the renames so the three lists below reflect
                    // them.
                    sqlquery = "SELECT DeviceName FROM Devices";
                    DBU.Establish_DB_Command(sqlquery);
                    using (DataTable dt = DBU.Get_DataTable())
                    {
                        // deleteRows holds the stored names that no longer appear in the table.
                        // Every table row lands in exactly one of the update and insert lists, and
                        // names are compared exactly.
                        deleteRows = dt.AsEnumerable().Where(dr => !DeviceTable.AsEnumerable().Any(drp => drp.Field<string>("DeviceName") == dr.Field<string>("DeviceName"))).Select(dr => dr.Field<string>("DeviceName")).ToList();
                        // add to update Statement
                        newUpdateRows = DeviceTable.AsEnumerable().Where(dr => dt.AsEnumerable().Any(drp => drp.Field<string>("DeviceName") == dr.Field<string>("DeviceName"))).ToList();
                        // add to insertstatement
                        newInsertRows = DeviceTable.AsEnumerable().Where(dr => !dt.AsEnumerable().Any(drp => drp.Field<string>("DeviceName") == dr.Field<string>("DeviceName"))).ToList();
                    }

                    // Each removed device is deleted by name, one command per name.
                    foreach (var item in deleteRows)
                    {
                        sqlquery = "DELETE FROM Devices WHERE DeviceName = @dev";
                        DBU.Establish_DB_Command(sqlquery);
                        DBU.CmdToExecute.Parameters.AddWithValue("@dev", item);
                        DBU.Execute_SQL();
                    }

                    // Overwrites every column except DeviceName for each device already stored,
                    // whether or not it changed.
                    foreach (DataRow row in newUpdateRows)
                    {
                        sqlquery = "UPDATE Devices SET IPAddress = @ipadd, HostName = @host, IsDHCP = @isdhcp, Username = @username, Password = @password, DeviceType = @devicetype, " +
                            "Manufacturer = @manufacturer, ModelName = @model, SerialNumber = @serial WHERE DeviceName = @devname";
                        DBU.Establish_DB_Command(sqlquery);
                        // @devname only selects the row; any renaming already happened in the
                        // first pass.
                        DBU.CmdToExecute.Parameters.AddWithValue("@devname", row["DeviceName"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@ipadd", row["IPAddress"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@host", row["HostName"].ToString());
                        // IsDHCP is written as a bool. The column text is True or False, and
                        // anything else, including a missing value whose text is empty, becomes
                        // false.
                        DBU.CmdToExecute.Parameters.AddWithValue("@isdhcp", row["IsDHCP"].ToString() == bool.TrueString);
                        DBU.CmdToExecute.Parameters.AddWithValue("@username", row["Username"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@password", row["Password"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@devicetype", row["DeviceType"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@manufacturer", row["Manufacturer"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@model", row["ModelName"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@serial", row["SerialNumber"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@numports", 1);
                        DBU.CmdToExecute.Parameters.AddWithValue("@parentip", "");
                        DBU.CmdToExecute.Parameters.AddWithValue("@parentport", 1);
                        DBU.Execute_SQL();
                    }

                    // New rows get NumberOfPorts 1, an empty ParentIP and ParentPort 1.
                    foreach (DataRow row in newInsertRows)
                    {
                        sqlquery = "INSERT INTO Devices (DeviceName, IPAddress, HostName, IsDHCP, Username, Password, DeviceType, Manufacturer," +
                            " ModelName, SerialNumber, NumberOfPorts, ParentIP, ParentPort) " +
                            "VALUES(@devname, @ipadd, @host, @isdhcp, @username, @password, @devicetype, @manufacturer, @model, @serial, @numports, @parentip, @parentport)";
                        DBU.Establish_DB_Command(sqlquery);
                        DBU.CmdToExecute.Parameters.AddWithValue("@devname", row["DeviceName"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@ipadd", row["IPAddress"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@host", row["HostName"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@isdhcp", row["IsDHCP"].ToString() == bool.TrueString);
                        DBU.CmdToExecute.Parameters.AddWithValue("@username", row["Username"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@password", row["Password"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@devicetype", row["DeviceType"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@manufacturer", row["Manufacturer"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@model", row["ModelName"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@serial", row["SerialNumber"].ToString());
                        DBU.CmdToExecute.Parameters.AddWithValue("@numports", 1);
                        DBU.CmdToExecute.Parameters.AddWithValue("@parentip", "");
                        DBU.CmdToExecute.Parameters.AddWithValue("@parentport", 1);
                        DBU.Execute_SQL();
                    }
                    DBU.Close_DB_Connection();
                }

                // refresh the list of monitored devices, so they will be included on next view change.
                _UpdateFreeRunDevices();
                // Reached only when every check passed and no database command above threw.
                MessageBox.Show("Library has been saved.", "Library Save Successful", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Raises a page change carrying the user name and privilege.
        /// </summary>
        public void ChangePageToLibraryConfiguration(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.StringProperties = new string[] { Username, Privilege };
            OnChangePage(args);
        }

        /// <summary>
        /// Clears the table and starts a WS-Discovery find for ONVIF video transmitters. Results
        /// feed OnvifFindProgressChanged, and OnvifFindCompleted then probes each endpoint.
        /// </summary>
        public void OnvifNewLibrary(object param)
        {
            MessageBoxResult result = MessageBoxResult.None;
            // With an empty table the result stays None, so no question is asked and the search
            // starts; only No cancels.
            if (deviceTable.Rows.Count > 0)
                result = MessageBox.Show("This option deletes all devices currently saved in library. \r\n\nAre you sure you want to create a new library?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.No)
                return;

            // The flags change before the find starts so the four search commands disable while it
            // runs.
            SearchNotInProgress = false;
            IsOnvifSearching = true;
            DeviceTable.Clear();
            discovered = new List<string>();
            string discoverDevice = "NetworkVideoTransmitter";
            string discoverNameSpace = "http://www.onvif.org/ver10/network/wsdl";
            // Uses WS-Discovery April 2005 over UDP, filtered to the ONVIF NetworkVideoTransmitter
            // type. The find lasts 5 seconds before FindCompleted fires.
            UdpDiscoveryEndpoint discoveryEnd = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
            DiscoveryClient discoveryClient = new DiscoveryClient(discoveryEnd);
            FindCriteria findCriteria = new FindCriteria();
            findCriteria.ContractTypeNames.Add(new XmlQualifiedName(discoverDevice, discoverNameSpace));
            findCriteria.Duration = TimeSpan.FromSeconds(5);
            findCriteria.MaxResults = 10000000;
            // Handlers are attached to a new DiscoveryClient on each search. FindAsync returns at
            // once, and the handlers run as results arrive and when the find ends.
            discoveryClient.FindCompleted += new EventHandler<FindCompletedEventArgs>(OnvifFindCompleted);
            discoveryClient.FindProgressChanged += new EventHandler<FindProgressChangedEventArgs>(OnvifFindProgressChanged);
            discoveryClient.FindAsync(findCriteria);
        }

        /// <summary>
        /// With no endpoints the search ends here, because no probe will arm the timer. Otherwise
        /// the timer is armed and each endpoint URI is probed in turn.
        /// </summary>
        private void OnvifFindCompleted(object sender, FindCompletedEventArgs e)
        {
            if (OnvifURIs.Count == 0)
            {
                // The flags are set through the dispatcher on the UI thread. Invoke waits, so the
                // buttons are usable again before the message box opens.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    SearchNotInProgress = true;
                    IsOnvifSearching = false;
                }));
                MessageBox.Show("Onviff search complete. Try a UPnP search to further expand your library.", "Search Complete!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Armed here as well, so the search still ends when every endpoint is skipped
                // and no probe is sent.
                SearchTimer.Change(10000, Timeout.Infinite);
            }

            // Each probe runs synchronously in this loop, including any DNS lookup, and each
            // successful send restarts the countdown.
            foreach (Uri uri in OnvifURIs)
            {
                OnvifGetDeviceInfo(uri);
            }
        }

        /// <summary>
        /// Adds each listen URI of a found endpoint and skips those already listed, so an endpoint
        /// with two URIs adds two entries.
        /// </summary>
        private void OnvifFindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            foreach (var uri in e.EndpointDiscoveryMetadata.ListenUris)
            {
                if (!OnvifURIs.Contains(uri))
                {
                    OnvifURIs.Add(uri);
                }
            }
        }

        /// <summary>
        /// Sends an SSDP M-SEARCH by unicast to the host of one ONVIF endpoint, then starts a
        /// receive whose state is that host's address. If that receive fails, RecvResponse can
        /// still add a bare row for the host.
        /// </summary>
        private void OnvifGetDeviceInfo(Uri uri)
        {
            // create udpclient
            if (client == null || client.Client == null)
            {
                client = new UdpClient();
            }
            try
            {
                // send M-SEARCH request to Ip camera listing to all devices
                byte[] sendBuf = Encoding.ASCII.GetBytes(
                    "M-SEARCH * HTTP/1.1\r\n" +
                    "HOST:239.255.255.250:1900\r\n" +
                    "MAN:\"ssdp:discover\"\r\n" +
                    "ST:ssdp:all\r\n" +
                    "MX:3\r\n" +
                    "\r\n");
                client.EnableBroadcast = true;
                // Sending UDP packets to camera ip address, because it is a unicast
                IPAddress ipa;
                // IP literal hosts are parsed directly. A DNS name is used only when it resolves
                // to exactly one address, so a name with two addresses is skipped, and any other
                // host type is skipped too.
                if (uri.HostNameType == UriHostNameType.IPv4 || uri.HostNameType == UriHostNameType.IPv6)
                {
                    ipa = IPAddress.Parse(uri.Host);
                }
                else if (uri.HostNameType == UriHostNameType.Dns)
                {
                    IPAddress[] resolveIPs = Dns.GetHostAddresses(uri.Host);
                    if (resolveIPs.Length != 1)
                    {
                        return;
                    }
                    ipa = resolveIPs[0];
                }
                else
                {
                    return;
                }
                if (IsLocalHost(ipa.ToString()) || ipa.ToString() == "0.0.0.0")
                {
                    return;
                }
                // Port 1900 is the SSDP port. After each send the countdown restarts, so with
                // probes sent at 0, 1 and 2 seconds, TimerDone runs at about 12 seconds.
                client.Send(sendBuf, sendBuf.Length, new IPEndPoint(ipa, 1900));
                // Set up time out timer to send a callback
                SearchTimer.Change(10000, Timeout.Infinite);
                // start receiving the incoming UDP packets
                client.BeginReceive(new AsyncCallback(RecvResponse), ipa);
            }
            catch
            {
                // Any failure while resolving, sending or starting the receive clears both search
                // flags and closes the shared client. The null checks at the top decide whether
                // the next probe makes a new client.
                SearchNotInProgress = true;
                IsOnvifSearching = false;
                client.Close();
            }
        }

        public static bool IsLocalHost(string hostNameOrAddress)
        {
            if (string.IsNullOrEmpty(hostNameOrAddress))
                return false;

            try
            {
                // get resolved ip addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(hostNameOrAddress);
                // get local ip addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                return hostIPs.Any(hostIP =>
                    IPAddress.IsLoopback(hostIP) || localIPs.Contains(hostIP));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the same WS-Discovery find as OnvifNewLibrary but keeps the table, so found devices
        /// join the current rows; RecvResponse skips addresses already present.
        /// </summary>
        public void OnvifMergeLibrary(object param)
        {
            SearchNotInProgress = false;
            IsOnvifSearching = true;
            discovered = new List<string>();
            string discoverDevice = "NetworkVideoTransmitter";
            string discoverNameSpace = "http://www.onvif.org/ver10/network/wsdl";

            UdpDiscoveryEndpoint discoveryEnd = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
            DiscoveryClient discoveryClient = new DiscoveryClient(discoveryEnd);
            FindCriteria findCriteria = new FindCriteria();
            findCriteria.ContractTypeNames.Add(new XmlQualifiedName(discoverDevice, discoverNameSpace));
            findCriteria.Duration = TimeSpan.FromSeconds(5);
            findCriteria.MaxResults = 10000000;
            discoveryClient.FindCompleted += new EventHandler<FindCompletedEventArgs>(OnvifFindCompleted);
            discoveryClient.FindProgressChanged += new EventHandler<FindProgressChangedEventArgs>(OnvifFindProgressChanged);
            discoveryClient.FindAsync(findCriteria);
        }

        public void UPnPNewLibrary(object param)
        {
            MessageBoxResult result = MessageBoxResult.None;
            if (deviceTable.Rows.Count > 0)
                result = MessageBox.Show("This option deletes all devices currently saved in library. \r\n\nAre you sure you want to create a new library?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.No)
                return;

            SearchNotInProgress = false;
            IsUPnPSearching = true;
            DeviceTable.Clear();
            discovered = new List<string>();
            // create udpclient
            if (client == null || client.Client == null)
            {
                client = new UdpClient();
            }
            try
            {
                // send M-SEARCH request to Ip camera listing to all devices
                byte[] sendBuf = Encoding.ASCII.GetBytes(
                    "M-SEARCH * HTTP/1.1\r\n" +
                    "HOST:239.255.255.250:1900\r\n" +
                    "MAN:\"ssdp:discover\"\r\n" +
                    "ST:ssdp:all\r\n" +
                    "MX:3\r\n" +
                    "\r\n");
                // Sending to the broadcast address requires EnableBroadcast; without it the socket
                // refuses the send.
                client.EnableBroadcast = true;
                // Sending UDP packets to broadcast network ip address
                IPAddress ipa = IPAddress.Broadcast;
                client.Send(sendBuf, sendBuf.Length, new IPEndPoint(ipa, 1900));
                // Set up time out timer to send a callback
                SearchTimer.Change(10000, Timeout.Infinite);
                // start receiving the incoming UDP packets
                client.BeginReceive(new AsyncCallback(RecvResponse), null);
            }
            catch (Exception e)
            {
                ApplicationViewModel.LogEvent(e.Message + "\r\n\n" + e.StackTrace);
                SearchNotInProgress = true;
                IsUPnPSearching = false;
                client.Close();
            }
        }

        /// <summary>
        /// Runs the same broadcast search as UPnPNewLibrary without the confirmation or the
        /// clearing, so replies merge into the current rows. RecvResponse skips addresses already
        /// in the table.
        /// </summary>
        public void UPnPMergeLibrary(object param)
        {
            SearchNotInProgress = false;
            IsUPnPSearching = true;
            discovered = new List<string>();
            // create udpclient
            if (client == null || client.Client == null)
            {
                client = new UdpClient();
            }
            try
            {
                // send M-SEARCH request to Ip camera listing to all devices
                byte[] sendBuf = Encoding.ASCII.GetBytes(
                    "M-SEARCH * HTTP/1.1\r\n" +
                    "HOST:239.255.255.250:1900\r\n" +
                    "MAN:\"ssdp:discover\"\r\n" +
                    "ST:ssdp:all\r\n" +
                    "MX:3\r\n" +
                    "\r\n");
                client.EnableBroadcast = true;
                // Sending UDP packets to broadcast network ip address
                IPAddress ipa = IPAddress.Broadcast;
                client.Send(sendBuf, sendBuf.Length, new IPEndPoint(ipa, 1900));
                // Set up time out timer to send a callback
                SearchTimer.Change(10000, Timeout.Infinite);
                // start receiving the incoming UDP packets
                client.BeginReceive(new AsyncCallback(RecvResponse), null);
            }
            catch (Exception e)
            {
                ApplicationViewModel.LogEvent(e.Message + "\r\n\n" + e.StackTrace);
                SearchNotInProgress = true;
                IsUPnPSearching = false;
                client.Close();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the countdown expires and ends whichever search is
        /// running. It stops the timer, shows a closing message, clears the search flags, refreshes
        /// the commands on the UI thread and closes the client.
        /// </summary>
        public void TimerDone(object state)
        {
            try
            {
                if (SearchTimer != null)
                {
                    SearchTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

                SearchNotInProgress = true;

                // Notify user if no devices discovered
                if (discovered.Count == 0 && IsUPnPSearching)
                {
                    MessageBox.Show("UPnP search complete. Try a Onviff search to further expand your library.", "Search Complete!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (discovered.Count == 0 && IsOnvifSearching)
                {
                    MessageBox.Show("Onviff search complete. Try a UPnP search to further expand your library.", "Search Complete!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                    MessageBox.Show("Search complete. Try using a different method to further expand your library.", "Search Complete!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                IsUPnPSearching = false;
                IsOnvifSearching = false;

                // CanExecuteChanged is raised on the UI thread so the four search buttons re-read
                // SearchNotInProgress, now true, and enable again.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ((RelayCommand)UPnPMergePress).OnCanExecuteChanged();
                    ((RelayCommand)UPnPNewPress).OnCanExecuteChanged();
                    ((RelayCommand)OnvifNewPress).OnCanExecuteChanged();
                    ((RelayCommand)OnvifMergePress).OnCanExecuteChanged();
                    // update all search relay commands
                }));
                // Closing the client completes every pending receive. Their EndReceive calls then
                // throw, and RecvResponse returns once the client check or the re-arm fails.
                if (client != null)
                {
                    client.Close();
                }
            }
            catch (Exception e)
            {
                ApplicationViewModel.LogEvent(e.Message + "\r\n\n" + e.StackTrace);
                if (client != null)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Completes one receive and re-arms the next, so each receive chain keeps reading until
        /// the client is closed or an empty datagram arrives. A reply from a new address adds a row
        /// built from its UPnP description. A failed receive carrying a probed ONVIF address adds a
        /// placeholder row for that address.
        /// </summary>
        private void RecvResponse(IAsyncResult res)
        {
            // recvEP starts as any address on port 0, and EndReceive replaces it with the sender,
            // which the success path stores as the device address.
            IPEndPoint recvEP = new IPEndPoint(IPAddress.Any, 0);
            byte[] recvBuf = new byte[0];
            try
            {
                recvBuf = client.EndReceive(res, ref recvEP);
            }
            catch
            {
                try
                {
                    recvBuf = new byte[0];
                    // A null client or socket means TimerDone or a failed search has closed it,
                    // and this chain stops here.
                    if (client == null || client.Client == null)
                    {
                        return;
                    }
                    try
                    {
                        // A new receive replaces the failed one so later replies on this client
                        // are still read.
                        client.BeginReceive(new AsyncCallback(RecvResponse), null);
                    }
                    catch
                    {
                        // swallow errors, exception, disposed error, etc.
                        return;
                    }
                    SearchNotInProgress = false; // lets fix it so user cant search until current search is complete
                    lock (recvLock)
                    {
                        if (res.AsyncState != null)
                        {
                            if (!DeviceTable.AsEnumerable().Any(row => res.AsyncState.ToString() == row.Field<string>("IPAddress")))
                            // do not add entry if entry already exists, avoid duplicates
                            {
                                // The row is added on the UI thread through Invoke, which waits.
                                // The row is therefore in the table before the lock is released,
                                // and the next callback's duplicate check sees it.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    DataRow r = DeviceTable.NewRow();
                                    r["DeviceName"] = "";
                                    r["IPAddress"] = res.AsyncState.ToString();
                                    r["HostName"] = "";
                                    r["IsDHCP"] = "False";
                                    r["Username"] = "";
                                    r["Password"] = "";
                                    r["DeviceType"] = "";
                                    r["Manufacturer"] = "Unknown";
                                    r["ModelName"] = "Unknown";
                                    r["SerialNumber"] = "Unknown";
                                    DeviceTable.Rows.Add(r);
                                }));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Shows and logs only the stack trace of a failure in this placeholder path.
                    MessageBox.Show(e.StackTrace, "Error during search!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    ApplicationViewModel.LogEvent(e.StackTrace);
                }
                // The re-armed receive and the timer carry the search on, so it is not marked
                // finished below.
                return;
            }

            try
            {
                // The receive is re-armed before the reply is parsed and its description
                // downloaded, so replies from other devices keep being collected meanwhile.
                if (recvBuf.Length != 0)
                {
                    client.BeginReceive(new AsyncCallback(RecvResponse), null);
                    lock (recvLock)
                    {
                        // Each source address is handled once per search, so further datagrams
                        // from the same device, such as several M-SEARCH replies, are dropped.
                        if (!discovered.Contains(recvEP.Address.ToString()))
                        {
                            discovered.Add(recvEP.Address.ToString());

                            // ASCII decoding turns any byte above 127 into a question mark.
                            string receivedData = Encoding.ASCII.GetString(recvBuf);
                            // Only a reply whose first line is exactly HTTP/1.1 200 OK is parsed.
                            // Splitting on a line feed leaves the carriage return on the line,
                            // which is why the comparison includes it. Other replies still count
                            // in discovered but add no row.
                            if (receivedData.Split('\n')[0].Equals("HTTP/1.1 200 OK\r"))
                            {
                                // remove HTTP/1.1 200 OK lines
                                receivedData = receivedData.Replace("HTTP/1.1 200 OK\r\n", "");

                                // Convert the request string to a dictionary. Header names are
                                // matched in any letter case, as HTTP allows.
                                Dictionary<string, string> headers = receivedData.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                                        .Select(part => part.Split(new[] { ':' }, 2))
                                        .ToDictionary(split => split[0], split => split[1], StringComparer.OrdinalIgnoreCase);


                                if (headers.ContainsKey("LOCATION"))
                                {
                                    // The row is created before the download so the catch can fill
                                    // the same row with placeholders.
                                    DataRow newRow = DeviceTable.NewRow();
                                    try
                                    {
                                        Uri location;
                                        if (!Uri.TryCreate(headers["LOCATION"].Replace(" ", ""), UriKind.Absolute, out location) ||
                                            (location.Scheme != Uri.UriSchemeHttp && location.Scheme != Uri.UriSchemeHttps) ||
                                            !IPAddress.TryParse(location.DnsSafeHost, out IPAddress locationHost) ||
                                            !locationHost.Equals(recvEP.Address))
                                        {
                                            throw new InvalidOperationException("Device description location is not an HTTP address on the responding device: " + headers["LOCATION"]);
                                        }
                                        XmlDocument description = new XmlDocument();
                                        description.XmlResolver = null;
                                        description.Load(location.AbsoluteUri);
                                        List<string> deviceNames = new List<string>();
                                        // If the root, device or modelName element is missing,
                                        // this indexer chain hits null and throws, which also
                                        // falls to the placeholder catch.
                                        string name = description["root"]["device"]["modelName"].InnerText;
                                        // Collects existing names that start with the model name.
                                        // If there are any, the lowest unused numeric suffix from
                                        // 1 up is appended. Example: with CamX and CamX1 present
                                        // the new name is CamX2, and with only CamX5 present it is
                                        // CamX1.
                                        deviceNames = DeviceTable.AsEnumerable().Select(r => r.Field<string>("DeviceName")).ToList()
                                        .Aggregate(deviceNames, (a, x) => { if (x.StartsWith(name)) { a.Add(x); } return a; });
                                        if (deviceNames.Count > 0)
                                        {
                                            int suffix = 1;
                                            while (deviceNames.Contains(name + suffix.ToString()))
                                                suffix += 1;
                                            newRow["DeviceName"] = name + suffix.ToString();
                                        }
                                        else
                                        {
                                            newRow["DeviceName"] = name;
                                        }
                                        // The sender's address is stored; the check above already
                                        // made it equal to the LOCATION host.
                                        newRow["IPAddress"] = recvEP.Address.ToString();
                                        newRow["HostName"] = "";
                                        newRow["IsDHCP"] = "False";
                                        newRow["Username"] = "";
                                        newRow["Password"] = "";
                                        newRow["DeviceType"] = "";
                                        // Manufacturer and serial number come from the same device
                                        // element. If either is missing, the whole row falls back
                                        // to placeholders and the name set above is lost.
                                        newRow["Manufacturer"] = description["root"]["device"]["manufacturer"].InnerText;
                                        newRow["ModelName"] = description["root"]["device"]["modelName"].InnerText;
                                        newRow["SerialNumber"] = description["root"]["device"]["serialNumber"].InnerText;
                                    }
                                    catch (Exception e)
                                    {
                                        // Logs the cause and fills every column with placeholders.
                                        // The blank DeviceName must be filled in before
                                        // SaveLibrary accepts the table.
                                        ApplicationViewModel.LogEvent(e.Message + "\r\n\n" + e.StackTrace);
                                        newRow["DeviceName"] = "";
                                        newRow["IPAddress"] = recvEP.Address.ToString();
                                        newRow["HostName"] = "";
                                        newRow["IsDHCP"] = "False";
                                        newRow["Username"] = "";
                                        newRow["Password"] = "";
                                        newRow["DeviceType"] = "";
                                        newRow["Manufacturer"] = "Unknown";
                                        newRow["ModelName"] = "Unknown";
                                        newRow["SerialNumber"] = "Unknown";
                                    }
                                    // check for duplicates ip addresses of the found nics before adding
                                    if (!DeviceTable.AsEnumerable().Any(row => newRow.Field<string>("IPAddress") == row.Field<string>("IPAddress")))
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            DeviceTable.Rows.Add(newRow);
                                        }));
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only an empty datagram gets here; it ends this receive chain and marks the
                    // search as finished.
                    SearchNotInProgress = true;
                }
            }
            catch
            {
                // Any other failure here, such as a malformed header block, marks the search
                // finished; the timer still runs TimerDone later.
                SearchNotInProgress = true;
            }
        }

        /// <summary>
        /// Adds one row from the manual entry fields. A DHCP device needs only a host name; a
        /// static device needs four octets that join into a valid address not already in the table.
        /// On failure a message is shown and nothing is added, and unset columns stay empty until
        /// edited.
        /// </summary>
        public void AddManualDevice(object param)
        {
            if (NewIsDHCP)
            {
                if (string.IsNullOrEmpty(NewDeviceHostName))
                {
                    MessageBox.Show("If device is configured for DHCP, it must have a hostname so NetObserver can " +
                        "identify the device within the network.",
                        "Empty Hostname", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    // Host names are not checked for repeats here; SaveLibrary rejects repeats
                    // among DHCP rows.
                    DataRow r = DeviceTable.NewRow();
                    r["HostName"] = NewDeviceHostName;
                    r["IsDHCP"] = true;
                    r["DeviceName"] = "";
                    r["DeviceType"] = "";
                    DeviceTable.Rows.Add(r);
                }
            }
            else
            {

                // All four octet fields must be non-empty before they are joined.
                if (string.IsNullOrEmpty(NewDeviceIP0) || string.IsNullOrEmpty(NewDeviceIP1) || string.IsNullOrEmpty(NewDeviceIP2) || string.IsNullOrEmpty(NewDeviceIP3))
                {
                    MessageBox.Show("If device is not DHCP, it must have a valid IP address.",
                        "IP Address Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    DataRow r = DeviceTable.NewRow();
                    string newIP = NewDeviceIP0 + "." + NewDeviceIP1 + "." + NewDeviceIP2 + "." + NewDeviceIP3;
                    if (!IPAddress.TryParse(newIP, out _))
                    {
                        MessageBox.Show("New IP address does not appear to be valid. Please ensure you entered a correct address.",
                            "IP Address Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else if (DeviceTable.AsEnumerable().Any(dr => dr.Field<string>("IPAddress") == newIP))
                    {
                        MessageBox.Show("The IP address entered already exists in the library. Please ensure each device has" +
                            " a unique IP address within your network.",
                            "Repeated IP Address!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else
                    {
                        r["IPAddress"] = newIP;
                        r["IsDHCP"] = false;
                        r["DeviceName"] = "";
                        r["DeviceType"] = "";
                        DeviceTable.Rows.Add(r);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the row behind SelectedRow when SelectedRow holds a DataRowView. With nothing
        /// selected, or another type, the cast gives null and reading Row throws, which the catch
        /// shows and logs.
        /// </summary>
        public void RemoveRowButtonPressed(object param)
        {
            try
            {
                DataRow dr = (SelectedRow as DataRowView).Row;
                if (dr != null)
                {
                    DeviceTable.Rows.Remove(dr);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.StackTrace, "Error removing device!", MessageBoxButton.OK, MessageBoxImage.Hand);
                ApplicationViewModel.LogEvent(e.Message + "\r\n\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Appends every DeviceType value from the DeviceTypes table to the collection made by
        /// LoadViewModel, and each Add raises a DeviceTypes change. A database failure shows a
        /// message and keeps whatever was added before it.
        /// </summary>
        public void PopulateDeviceTypes()
        {
            try
            {
                using (DBUtil DBU = new DBUtil())
                {
                    DBU.Establish_DB_Connection();
                    string deviceString = "SELECT * FROM DeviceTypes";
                    DBU.Establish_DB_Command(deviceString);
                    using (DataTable dt = DBU.Get_DataTable())
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            DeviceTypes.Add(dt.Rows[i]["DeviceType"].ToString());
                        }
                    }
                    DBU.Close_DB_Connection();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not load device types.", "Database Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                ApplicationViewModel.LogEvent(e.Message + "\r\n\n" + e.StackTrace);
            }
        }

        public ICommand BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }

        /// <summary>
        /// The three selection flags are exclusive. Setting one true first sets the other two
        /// false, and that does not recurse further because false skips the clearing. Setting a
        /// flag false only stores false.
        /// </summary>
        public bool IsOnvif
        {
            get { return isOnvif; }
            set
            {
                if (value)
                {
                    IsUPnP = false;
                    IsManual = false;
                }
                SetField(ref isOnvif, value, nameof(IsOnvif));
            }
        }

        public ICommand OnvifSelectionPress
        {
            get { return onvifSelectionPress; }
            set { onvifSelectionPress = value; }
        }

        public bool IsUPnP
        {
            get { return isUPnP; }
            set
            {
                if (value)
                {
                    IsOnvif = false;
                    IsManual = false;
                }
                SetField(ref isUPnP, value, nameof(IsUPnP));
            }
        }

        public ICommand UPnPSelectionPress
        {
            get { return uPnPSelectionPress; }
            set { uPnPSelectionPress = value; }
        }

        public bool IsManual
        {
            get { return isManual; }
            set
            {
                if (value)
                {
                    IsOnvif = false;
                    IsUPnP = false;
                }
                SetField(ref isManual, value, nameof(IsManual));
            }
        }

        public ICommand ManualSelectionPress
        {
            get { return manualSelectionPress; }
            set { manualSelectionPress = value; }
        }

        public ICommand ManualAddPress
        {
            get { return manualAddPress; }
            set { manualAddPress = value; }
        }

        public ICommand SaveButtonPress
        {
            get { return saveButtonPress; }
            set { saveButtonPress = value; }
        }

        public ICommand ConfigureLibraryPress
        {
            get { return configureLibraryPress; }
            set { configureLibraryPress = value; }
        }

        /// <summary>
        /// Each assigned table gets handlers that raise a DeviceTable change on every row change,
        /// deletion and new-row creation, so bindings to the whole table refresh. TableNewRow fires
        /// when NewRow is called, before the row is added.
        /// </summary>
        public DataTable DeviceTable
        {
            get { return deviceTable; }
            set
            {
                SetField(ref deviceTable, value, nameof(DeviceTable));
                if (value == null) return;
                deviceTable.RowChanged += new DataRowChangeEventHandler((object sender, DataRowChangeEventArgs e) => { OnPropertyChanged(nameof(DeviceTable)); });
                deviceTable.RowDeleted += new DataRowChangeEventHandler((object sender, DataRowChangeEventArgs e) => { OnPropertyChanged(nameof(DeviceTable)); });
                deviceTable.TableNewRow += new DataTableNewRowEventHandler((object sender, DataTableNewRowEventArgs e) => { OnPropertyChanged(nameof(DeviceTable)); });
            }
        }

        /// <summary>
        /// Any add, remove or reset in the collection raises the DeviceTypes property change again.
        /// </summary>
        public ObservableCollection<string> DeviceTypes
        {
            get { return deviceTypes; }
            set
            {
                SetField(ref deviceTypes, value, nameof(DeviceTypes));
                if (value == null)
                    return;
                deviceTypes.CollectionChanged += new NotifyCollectionChangedEventHandler((object sender, NotifyCollectionChangedEventArgs e) => { OnPropertyChanged(nameof(DeviceTypes)); });
            }
        }

        public ICommand SelectedDeviceChanged
        {
            get { return selectedDeviceChanged; }
            set { selectedDeviceChanged = value; }
        }

        /// <summary>
        /// Holds the grid selection as an object; RemoveRowButtonPressed reads it as a DataRowView.
        /// </summary>
        public object SelectedRow
        {
            get { return selectedRow; }
            set { SetField(ref selectedRow, value, nameof(SelectedRow)); }
        }

        public string NewDeviceHostName
        {
            get { return newDeviceHostName; }
            set { SetField(ref newDeviceHostName, value, nameof(NewDeviceHostName)); }
        }

        /// <summary>
        /// The first of four octet texts of a static address, which AddManualDevice joins with
        /// dots.
        /// </summary>
        public string NewDeviceIP0
        {
            get { return newDeviceIP0; }
            set { SetField(ref newDeviceIP0, value, nameof(NewDeviceIP0)); }
        }

        public string NewDeviceIP1
        {
            get { return newDeviceIP1; }
            set { SetField(ref newDeviceIP1, value, nameof(NewDeviceIP1)); }
        }

        public string NewDeviceIP2
        {
            get { return newDeviceIP2; }
            set { SetField(ref newDeviceIP2, value, nameof(NewDeviceIP2)); }
        }

        public string NewDeviceIP3
        {
            get { return newDeviceIP3; }
            set { SetField(ref newDeviceIP3, value, nameof(NewDeviceIP3)); }
        }

        public bool IsIPError
        {
            get { return isIPError; }
            set { SetField(ref isIPError, value, nameof(IsIPError)); }
        }

        public bool IsHostNameError
        {
            get { return isHostNameError; }
            set { SetField(ref isHostNameError, value, nameof(IsHostNameError)); }
        }

        public ICommand DeviceIPFocus
        {
            get { return deviceIPFocus; }
            set { deviceIPFocus = value; }
        }

        public ICommand DeviceHostNameFocus
        {
            get { return deviceHostNameFocus; }
            set { deviceHostNameFocus = value; }
        }

        /// <summary>
        /// Chooses which path AddManualDevice takes: host name only, or four octets.
        /// </summary>
        public bool NewIsDHCP
        {
            get { return newIsDHCP; }
            set { SetField(ref newIsDHCP, value, nameof(NewIsDHCP)); }
        }

        public ICommand RemoveRowButton
        {
            get { return removeRowButton; }
            set { removeRowButton = value; }
        }

        public ICommand OnvifNewPress
        {
            get => onvifNewPress;
            set => onvifNewPress = value;
        }

        public ICommand OnvifMergePress
        {
            get => onvifMergePress;
            set => onvifMergePress = value;
        }

        public ICommand UPnPNewPress
        {
            get => uPnPNewPress;
            set => uPnPNewPress = value;
        }

        public ICommand UPnPMergePress
        {
            get => uPnPMergePress;
            set => uPnPMergePress = value;
        }

        /// <summary>
        /// The only Can flag that raises a change notification.
        /// </summary>
        public bool CanChangeDeviceTable
        {
            get => canChangeDeviceTable;
            set => SetField(ref canChangeDeviceTable, value, nameof(CanChangeDeviceTable));

        }

        /// <summary>
        /// This setter and the other plain Can setters below raise no notification. The command
        /// predicates read the fields directly, and LoadViewModel sets them all from the privilege.
        /// </summary>
        public bool CanOnvifSelection
        {
            get => canOnvifSelection;
            set => canOnvifSelection = value;
        }

        public bool CanUPnPSelection
        {
            get => canUPnPSelection;
            set => canUPnPSelection = value;
        }

        public bool CanManualSelection
        {
            get => canManualSelection;
            set => canManualSelection = value;

        }

        public bool CanSaveButton
        {
            get => canSaveButton;
            set => canSaveButton = value;

        }

        public bool CanRemoveRowButton
        {
            get => canRemoveRowButton;
            set => canRemoveRowButton = value;
        }

        /// <summary>
        /// Tells TimerDone which search kind ended. TimerDone clears both flags, and
        /// OnvifFindCompleted also clears this one when the find returns no endpoints.
        /// </summary>
        public bool IsOnvifSearching
        {
            get => isOnvifSearching;
            set => SetField(ref isOnvifSearching, value, nameof(IsOnvifSearching));
        }

        public bool IsUPnPSearching
        {
            get => isUPnPSearching;
            set => SetField(ref isUPnPSearching, value, nameof(IsUPnPSearching));
        }

        /// <summary>
        /// Read by the predicates of all four search commands. After background writes, TimerDone
        /// raises CanExecuteChanged so the buttons query it again.
        /// </summary>
        public bool SearchNotInProgress
        {
            get => searchNotInProgress;
            set => SetField(ref searchNotInProgress, value, nameof(SearchNotInProgress));
        }
    }
}
