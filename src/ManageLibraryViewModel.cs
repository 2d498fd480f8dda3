/*
 * Backs a page for editing the device library. LoadViewModel copies every row of the Devices table
 * into DeviceTable as text and fills the device-type list, and selecting a device rebuilds
 * ConfigurationTable with one row per port and the device linked to it through ParentIP and
 * ParentPort. The dictionary currentValues, keyed by a linked device's IP, records each known
 * link: PopulateInUse rebuilds it, the selection code uses it to filter OtherDevices, and
 * SaveChanges uses it to resolve swapped, moved or removed links. LoadViewModel must run first,
 * since it creates the tables that SelectionChanged and SaveChanges read. SaveChanges checks port
 * counts, asks the user to confirm, writes every device row and each port link back, then rebuilds
 * the port view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// Both tables get their columns through Columns.Add(name), so every cell holds a string.
    /// NumberOfPorts and PortNumber are parsed with int.TryParse wherever they are used.
    /// </summary>
    class ManageLibraryViewModel:BaseViewModel
    {
        #region Fields and Properties
        /// <summary>
        /// Maps a linked device's IP address to its parent IP, parent port and name. PopulateInUse
        /// fills it from the database, and SelectionChanged's multi-port branch adds to it without
        /// clearing it first. SaveChanges removes the entries it unlinks. When an IP is seen twice,
        /// the first entry is kept.
        /// </summary>
        Dictionary<string, Models.DeviceData> currentValues = new Dictionary<string, Models.DeviceData>();
        private ICommand backButton;
        public ICommand BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }

        private DataTable deviceTable;
        public DataTable DeviceTable
        {
            get { return deviceTable; }
            set
            {
                SetField(ref deviceTable, value, "DeviceTable");

                // Any edit to a device row, such as a new NumberOfPorts value, rebuilds the port
                // table at once through SelectionChanged. Rows changed while no row is selected
                // make that call return without work. Handlers attach to each newly assigned
                // table.
                deviceTable.RowChanged += (object sender, DataRowChangeEventArgs e) =>
                {
                    OnPropertyChanged("DeviceTable");
                    SelectionChanged(null);
                };
                deviceTable.RowDeleted += (object sender, DataRowChangeEventArgs e) =>
                {
                    OnPropertyChanged("DeviceTable");
                };
                deviceTable.TableNewRow += (object sender, DataTableNewRowEventArgs e) =>
                {
                    OnPropertyChanged("DeviceTable");
                };
            }
        }
        private object selectedRow;
        public object SelectedRow
        {
            get { return selectedRow; }
            set { SetField(ref selectedRow, value, "SelectedRow"); }
        }
        private ObservableCollection<string> deviceTypes;

        public ObservableCollection<string> DeviceTypes
        {
            get { return deviceTypes; }
            set
            {
                SetField(ref deviceTypes, value, "DeviceTypes");
                // Null is stored without a handler, since subscribing would dereference it.
                if (value == null)
                    return;
                // Adding or removing an entry re-raises DeviceTypes itself, so listeners of the
                // property hear about list edits as well as about a new list.
                deviceTypes.CollectionChanged += (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
                    {
                        OnPropertyChanged("DeviceTypes");
                    };
            }
        }
        private ICommand selectedRowChanged;
        public ICommand SelectedRowChanged
        {
            get { return selectedRowChanged; }
            set { selectedRowChanged = value; }
        }
        private DataTable configurationTable;
        public DataTable ConfigurationTable
        {
            get { return configurationTable; }
            set
            {
                SetField(ref configurationTable, value, "ConfigurationTable");
                // Unlike DeviceTable, edits here only raise the property change and rebuild
                // nothing, so port edits stay in the table until SaveChanges reads them.
                configurationTable.RowChanged += (object sender, DataRowChangeEventArgs e) =>
                {
                    OnPropertyChanged("ConfigurationTable");
                };
                configurationTable.RowDeleted += (object sender, DataRowChangeEventArgs e) =>
                {
                    OnPropertyChanged("ConfigurationTable");
                };
                configurationTable.TableNewRow += (object sender, DataTableNewRowEventArgs e) =>
                {
                    OnPropertyChanged("ConfigurationTable");
                };
            }
        }
        private object selectedConfigurationRow;
        public object SelectedConfigurationRow
        {
            get { return selectedConfigurationRow; }
            set { SetField(ref selectedConfigurationRow, value, "SelectedConfigurationRow"); }
        }
        private ObservableCollection<string> otherDevices;

        /// <summary>
        /// Device names offered for a port's OtherDevice column. The list is rebuilt on each
        /// selection with a leading empty entry, which stands for no device.
        /// </summary>
        public ObservableCollection<string> OtherDevices
        {
            get { return otherDevices; }
            set
            {
                SetField(ref otherDevices, value, "OtherDevices");
                if (value == null)
                    return;
                otherDevices.CollectionChanged += (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
                {
                    OnPropertyChanged("OtherDevices");
                };
            }
        }
        private ICommand saveButtonPress;
        public ICommand SaveButtonPress
        {
            get { return saveButtonPress; }
            set { saveButtonPress = value; }
        }
        private bool canSaveButtonPress;
        /// <summary>
        /// Read by SaveButtonPress's can-execute predicate. It is set without SetField, so no
        /// change notification is raised for it.
        /// </summary>
        public bool CanSaveButtonPress
        {
            get { return canSaveButtonPress; }
            set { canSaveButtonPress = value; }
        }
        private bool canChangeDeviceTable;
        /// <summary>
        /// LoadViewModel sets this flag together with CanChangeConnectionTable and
        /// CanSaveButtonPress, based on the privilege.
        /// </summary>
        public bool CanChangeDeviceTable
        {
            get { return canChangeDeviceTable; }
            set { SetField(ref canChangeDeviceTable, value, "CanChangeDeviceTable"); }
        }
        private bool canChangeConnectionTable;
        public bool CanChangeConnectionTable
        {
            get { return canChangeConnectionTable; }
            set { SetField(ref canChangeConnectionTable, value, "CanChangeConnectionTable"); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The flags start true and keep that value until LoadViewModel applies the privilege.
        /// </summary>
        public ManageLibraryViewModel()
        {
            
            backButton = new RelayCommand(new Action<object>(ChangePageBack), param => true);
            SelectedRowChanged = new RelayCommand(new Action<object>(SelectionChanged), param => true);
            CanSaveButtonPress = true;
            // The predicate re-reads CanSaveButtonPress on each query, so clearing the flag
            // disables saving without replacing the command.
            SaveButtonPress = new RelayCommand((param) => SaveChanges(param), param => this.CanSaveButtonPress);
            CanChangeDeviceTable = true;
            CanChangeConnectionTable = true;
        }
        public override void LoadViewModel(ChangePageEventArgs args)
        {
            base.LoadViewModel(args);
            // Only the privilege text admin, in any letter case, enables saving and editing. For
            // example, "Admin" lowers to "admin" and sets all three flags, while "viewer" clears
            // them.
            if(Privilege.ToLower() != "admin")
            {
                CanSaveButtonPress = false;
                CanChangeDeviceTable = false;
                CanChangeConnectionTable = false;
            }
            else
            {
                CanSaveButtonPress = true;
                CanChangeDeviceTable = true;
                CanChangeConnectionTable = true;
            }
            // A fresh table is built on every load. Assigning it through the property attaches the
            // row handlers before any rows are added.
            DeviceTable = new DataTable();
            DeviceTable.Columns.Add("DeviceName");
            DeviceTable.Columns.Add("IPAddress");
            DeviceTable.Columns.Add("HostName");
            DeviceTable.Columns.Add("IsDHCP");
            DeviceTable.Columns.Add("DeviceType");
            DeviceTable.Columns.Add("NumberOfPorts");

            ConfigurationTable = new DataTable();
            ConfigurationTable.Columns.Add("PortNumber");
            ConfigurationTable.Columns.Add("OtherDevice");
            ConfigurationTable.Columns.Add("OtherIP");
            // Device types and link records are loaded before the device rows, so currentValues is
            // ready when a row is first selected. OtherDevices stays empty until then.
            PopulateDeviceTypes();
            currentValues.Clear();
            PopulateInUse();
            OtherDevices = new ObservableCollection<string>();
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string query = "SELECT * FROM Devices";
                db.Establish_DB_Command(query);

                // Each database row is copied into a string-typed grid row. The query result dt is
                // disposed once the copy is done.
                using(DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        DataRow row = DeviceTable.NewRow();
                        row["DeviceName"] = dr["DeviceName"];
                        row["IPAddress"] = dr["IPAddress"];
                        row["HostName"] = dr["HostName"];
                        row["IsDHCP"] = dr["IsDHCP"];
                        row["DeviceType"] = dr["DeviceType"];
                        // Stored as text so the grid can edit it as a string. SaveChanges saves
                        // nothing while any count is not a whole number.
                        row["NumberOfPorts"] = dr["NumberOfPorts"].ToString();
                        // Adding the row fires RowChanged, which calls SelectionChanged once per
                        // device; while no row is selected, each of those calls returns at once.
                        DeviceTable.Rows.Add(row);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds currentValues from the database. For each device it queries the devices whose
        /// ParentIP equals that device's IPAddress and records each such child under its own IP.
        /// For example, if device S has IPAddress s and device P has ParentIP s and ParentPort 3,
        /// then P's IP maps to {ParentIp s, PortNumber 3, DeviceName P}. Callers clear the
        /// dictionary first; otherwise older entries win.
        /// </summary>
        private void PopulateInUse()
        {
            //Setting up current values
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string query = "SELECT * FROM Devices";
                db.Establish_DB_Command(query);

                using (DataTable dt = db.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        query = "SELECT * FROM Devices WHERE ParentIP=@ip";
                        string ip = row.Field<string>("IPAddress");

                        // One child query runs per device, so n devices cost n + 1 queries.
                        db.Establish_DB_Command(query);
                        db.CmdToExecute.Parameters.AddWithValue("@ip", ip);

                        using (DataTable dtChildren = db.Get_DataTable())
                        {
                            foreach (DataRow childRow in dtChildren.Rows)
                            {
                                // A child that is already recorded keeps its first entry; calling
                                // Add on a duplicate key would throw.
                                if (!currentValues.ContainsKey(childRow["IPAddress"].ToString()))
                                    currentValues.Add(childRow["IPAddress"].ToString(), new Models.DeviceData() { ParentIp = childRow.Field<string>("ParentIP"), PortNumber = childRow.Field<int>("ParentPort"), DeviceName = childRow.Field<string>("DeviceName") });
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds currentValues and the port view for the selected device after a save. It always
        /// follows the per-port path, with no single-port branch, and fills OtherDevices with every
        /// other device without filtering. Any exception ends it silently, leaving
        /// ConfigurationTable with the rows added so far.
        /// </summary>
        private void UpdateDataTable()
        {
            if(SelectedRow == null)
                return;
            DataRow row = (this.SelectedRow as DataRowView).Row;
            currentValues.Clear();
            //Setting up current values
            PopulateInUse();
            //Updating Configuration table accordingly
            try
            {
                ConfigurationTable = new DataTable();
                ConfigurationTable.Columns.Add("PortNumber");
                ConfigurationTable.Columns.Add("OtherDevice");
                ConfigurationTable.Columns.Add("OtherIP");

                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    string query = "SELECT DeviceName FROM Devices WHERE IPAddress != @thisip";
                    db.Establish_DB_Command(query);
                    db.CmdToExecute.Parameters.AddWithValue("@thisip", row["IPAddress"].ToString());

                    using (DataTable dt = db.Get_DataTable())
                    {
                        OtherDevices = new ObservableCollection<string>();
                        // The leading empty entry is the choice for a port with no device.
                        // SaveChanges treats an empty OtherDevice as unlinking.
                        OtherDevices.Add("");
                        foreach (DataRow dr in dt.Rows)
                        {
                            OtherDevices.Add(dr["DeviceName"].ToString());
                        }
                    }
                    db.Close_DB_Connection();
                }

                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    string query = "SELECT DeviceName, IPAddress, ParentPort FROM Devices WHERE ParentIP=@ip";
                    db.Establish_DB_Command(query);
                    db.CmdToExecute.Parameters.AddWithValue("@ip", row.Field<string>("IPAddress"));

                    using (DataTable dt = db.Get_DataTable())
                    {
                        DataRow dr;
                        int numPorts;
                        // Ports are numbered from 1 through NumberOfPorts, and a count that does
                        // not parse leaves the table without rows. Each port takes the child whose
                        // ParentPort equals its number. With NumberOfPorts "3" and child X on port
                        // 2, the rows are (1, empty), (2, X), (3, empty). If two children share a
                        // port, the later one wins. Children on port 0 or above the count appear
                        // nowhere.
                        if (int.TryParse(row.Field<string>("NumberOfPorts"), out numPorts))
                        {
                            for (int i = 1; i <= numPorts; i++)
                            {
                                dr = ConfigurationTable.NewRow();
                                dr["PortNumber"] = i.ToString();
                                dr["OtherDevice"] = "";
                                dr["OtherIP"] = "";

                                foreach (DataRow innerRow in dt.Rows)
                                {
                                    if (innerRow.Field<int>("ParentPort") == i)
                                    {
                                        dr["OtherDevice"] = innerRow.Field<string>("DeviceName");
                                        dr["OtherIP"] = innerRow.Field<string>("IPAddress");

                                        // Records the link under the child's IP if PopulateInUse
                                        // did not already.
                                        if (!currentValues.ContainsKey(dr["OtherIP"].ToString()))
                                            currentValues.Add(dr["OtherIP"].ToString(), new Models.DeviceData() { ParentIp = row.Field<string>("IPAddress"), PortNumber = i, DeviceName = innerRow.Field<string>("DeviceName") });
                                    }
                                }
                                ConfigurationTable.Rows.Add(dr);
                            }
                        }
                    }

                }

            }
            catch
            {
                return;
            }
        }
        /// <summary>
        /// Rebuilds OtherDevices and ConfigurationTable for the selected device. It runs both
        /// through SelectedRowChanged and on every DeviceTable row change. A device whose
        /// NumberOfPorts parses to 1 or less is shown from its own side, as one row for its parent.
        /// Any other count, including text that does not parse, gets the per-port view.
        /// </summary>
        public void SelectionChanged(object param)
        {
            if (this.SelectedRow == null)
                return;
            // SelectedRow is cast to DataRowView, and its Row is the DeviceTable row, so
            // NumberOfPorts is the text stored by LoadViewModel or typed by the user.
            DataRow row = (this.SelectedRow as DataRowView).Row;
            try
            {
                ConfigurationTable = new DataTable();
                ConfigurationTable.Columns.Add("PortNumber");
                ConfigurationTable.Columns.Add("OtherDevice");
                ConfigurationTable.Columns.Add("OtherIP");

                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    string query = "SELECT DeviceName, ParentIP, NumberOfPorts FROM Devices WHERE IPAddress != @thisip";
                    db.Establish_DB_Command(query);
                    db.CmdToExecute.Parameters.AddWithValue("@thisip", row["IPAddress"].ToString());

                    using (DataTable dt = db.Get_DataTable())
                    {
                        OtherDevices = new ObservableCollection<string>();
                        OtherDevices.Add("");
                        foreach (DataRow dr in dt.Rows)
                        {
                            string device = dr["DeviceName"].ToString();
                            string ip = dr["ParentIP"].ToString();
                            int numPorts = 1;
                            int.TryParse(dr["NumberOfPorts"].ToString(), out numPorts);
                            string thisIP = row["IPAddress"].ToString();

                            // A device is offered in three cases: no recorded link names it, its
                            // ParentIP is the selected device's IP, or its parsed port count
                            // exceeds 1. So a 24-port device is always listed, while a single-port
                            // device already linked to another parent is hidden.
                            if ((currentValues.Values.Count(data => data.DeviceName.Equals(device)) == 0 || ip.Equals(thisIP)) || numPorts > 1)
                                OtherDevices.Add(dr["DeviceName"].ToString());
                        }
                    }
                    db.Close_DB_Connection();
                }

                int num;
                // The single-port branch is taken only when the count parses and is at most 1. So
                // "1" or "0" goes here, while "abc" falls to the else branch.
                if (int.TryParse(row.Field<string>("NumberOfPorts"), out num) && num <= 1)
                {
                    using (DBUtil db = new DBUtil())
                    {
                        db.Establish_DB_Connection();
                        // Looks up the selected device's ParentIP, then the device at that IP, and
                        // shows that parent on port 1. If the selected device has no Devices row,
                        // no row is added at all.
                        String query = "SELECT ParentIP FROM Devices WHERE IPAddress=@ip";
                        db.Establish_DB_Command(query);
                        db.CmdToExecute.Parameters.AddWithValue("@ip", row.Field<string>("IPAddress"));

                        using (DataTable dt = db.Get_DataTable())
                        {
                            DataRow dr;
                            if (dt.Rows.Count > 0)
                            {
                                query = "SELECT DeviceName, IPAddress FROM Devices WHERE IPAddress=@parentip";
                                db.Establish_DB_Command(query);
                                db.CmdToExecute.Parameters.AddWithValue("@parentip", dt.Rows[0].Field<string>("ParentIP"));
                                using (DataTable innerDt = db.Get_DataTable())
                                {
                                    if (innerDt.Rows.Count > 0)
                                    {
                                        dr = ConfigurationTable.NewRow();
                                        // A device with at most one port gets only one row, so 1
                                        // is the only port number it can have.
                                        dr["PortNumber"] = 1;    //Always going to be 1, since the rest will not be available
                                        dr["OtherDevice"] = innerDt.Rows[0].Field<string>("DeviceName");
                                        dr["OtherIP"] = innerDt.Rows[0].Field<string>("IPAddress");
                                        ConfigurationTable.Rows.Add(dr);
                                    }
                                    else
                                    { 
                                        // The ParentIP matches no device, so port 1 is shown
                                        // empty.
                                        dr = ConfigurationTable.NewRow();
                                        dr["PortNumber"] = 1;    //Always going to be 1, since the rest will not be available
                                        dr["OtherDevice"] = "";
                                        dr["OtherIP"] = "";
                                        ConfigurationTable.Rows.Add(dr);
                                    }
                                }
                            }
                        }
                        db.Close_DB_Connection();
                    }
                }
                else
                {
                    using (DBUtil db = new DBUtil())
                    {
                        db.Establish_DB_Connection();
                        string query = "SELECT DeviceName, IPAddress, ParentPort FROM Devices WHERE ParentIP=@ip";
                        db.Establish_DB_Command(query);
                        db.CmdToExecute.Parameters.AddWithValue("@ip", row.Field<string>("IPAddress"));

                        using (DataTable dt = db.Get_DataTable())
                        {
                            DataRow dr;
                            int numPorts;
                            if(int.TryParse(row.Field<string>("NumberOfPorts"), out numPorts))
                            {
                                for (int i = 1; i <= numPorts; i++)
                                {
                                    dr = ConfigurationTable.NewRow();
                                    dr["PortNumber"] = i.ToString();
                                    dr["OtherDevice"] = "";
                                    dr["OtherIP"] = "";

                                    foreach (DataRow innerRow in dt.Rows)
                                    {
                                        if (innerRow.Field<int>("ParentPort") == i)
                                        {
                                            dr["OtherDevice"] = innerRow.Field<string>("DeviceName");
                                            dr["OtherIP"] = innerRow.Field<string>("IPAddress");

                                            // Entries added here carry over to the next selection,
                                            // since this method never clears currentValues.
                                            if (!currentValues.ContainsKey(dr["OtherIP"].ToString()))
                                                currentValues.Add(dr["OtherIP"].ToString(), new Models.DeviceData() { ParentIp = row.Field<string>("IPAddress"), PortNumber = i, DeviceName = innerRow.Field<string>("DeviceName") });
                                        }
                                    }
                                    ConfigurationTable.Rows.Add(dr);
                                }
                            }
                            else
                            {
                                for (int i = 1; i <= numPorts; i++)
                                {
                                    dr = ConfigurationTable.NewRow();
                                    dr["PortNumber"] = i.ToString();
                                    dr["OtherDevice"] = "";
                                    dr["OtherIP"] = "";
                                    ConfigurationTable.Rows.Add(dr);
                                }
                            }
                        }
                        db.Close_DB_Connection();
                    }
                }

            }
            catch
            {
                // After any failure above, ports 1 through N are added empty to ConfigurationTable
                // as it stands at the point of failure, so the grid still lists the device's
                // ports. Nothing is added if the count does not parse.
                int numPorts;
                if (int.TryParse(row.Field<string>("NumberOfPorts"), out numPorts))
                {
                    DataRow dr;
                    for (int i = 1; i <= numPorts; i++)
                    {
                        dr = ConfigurationTable.NewRow();
                        dr["PortNumber"] = i.ToString();
                        dr["OtherDevice"] = "";
                        dr["OtherIP"] = "";
                        ConfigurationTable.Rows.Add(dr);
                    }
                }
            }
        }
        /// <summary>
        /// Navigates back to DeviceLibraryView and passes Username and Privilege, in that order, as
        /// the page's string properties.
        /// </summary>
        public void ChangePageBack(object param)
        {
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(DeviceLibraryView);
            e.StringProperties = new string[] { Username, Privilege };
            this.OnChangePage(e);
        }
        /// <summary>
        /// Refills DeviceTypes from the DeviceTypes table after a leading empty entry. On a
        /// database error, the message and stack trace are logged and the user is told. The list
        /// then keeps whatever was added before the failure.
        /// </summary>
        public void PopulateDeviceTypes()
        {
            DeviceTypes = new ObservableCollection<string>();
            DeviceTypes.Add("");
            try
            {
                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    string query = "SELECT * FROM DeviceTypes";
                    db.Establish_DB_Command(query);
                    using (DataTable dt = db.Get_DataTable())
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            DeviceTypes.Add(dt.Rows[i]["DeviceType"].ToString());
                        }
                    }
                }
            }
            catch(Exception e)
            {
                ApplicationViewModel.LogEvent(e.Message + "\r\n\n" + e.StackTrace);
                MessageBox.Show("Could not load device types.", "Database Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Writes the grid back to Devices in three steps. First it rejects the save if any
        /// NumberOfPorts text is not a whole number. Next it fills blank OtherIP cells by looking
        /// up the chosen device name. After the user confirms, it updates every device row and then
        /// every port link. The port view is rebuilt afterwards, whether the user confirms or
        /// declines, unless an early return ends the method.
        /// </summary>
        public void SaveChanges(object param)
        {
            // The selection is captured first and reassigned at the end, after UpdateDataTable has
            // rebuilt the port view.
            object selectedRow = this.SelectedRow;

            // One bad count blocks the whole save. "8" passes, while "8.5", "" or a number beyond
            // the int range fails int.TryParse.
            if (DeviceTable.AsEnumerable().Any(dr => !int.TryParse(dr["NumberOfPorts"].ToString(), out _)))
            {
                MessageBox.Show("There seem to be devices whose number of ports is not a whole number. Please ensure every device has a number of ports.",
                    "Number Of Ports Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Checking whether ipaddress is there, if not, searching for it based on device name
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                foreach(DataRow dr in ConfigurationTable.Rows)
                {
                    // A port whose device was picked from OtherDevices has no IP yet, so it takes
                    // the IPAddress of the first device with that name. A port that already has an
                    // IP keeps it, even if its device name was changed.
                    if(dr.Field<string>("OtherIP") == "")
                    {
                        string query = "SELECT IPAddress FROM Devices WHERE DeviceName=@dev";
                        db.Establish_DB_Command(query);
                        db.CmdToExecute.Parameters.AddWithValue("@dev", dr.Field<string>("OtherDevice"));
                        using (DataTable dt = db.Get_DataTable())
                        {
                            if (dt.Rows.Count > 0)
                            {
                                dr["OtherIP"] = dt.Rows[0].Field<string>("IPAddress");
                            }
                        }
                    }
                }
                db.Close_DB_Connection();
            }
            //setting up notifications
            MessageBoxResult result = MessageBox.Show("These changes will be reflected everywhere. If you remove a device type, any device currently configured as said type will be defaulted to the 'Other' category, if available, otherwise they will be removed from the device library. \r\n\nAre you sure you want to Save these changes?", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if(result == MessageBoxResult.Yes)
            {
                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    string query;
                    // Each device row updates the Devices row with the same DeviceName, so the
                    // name acts as the key and is never written itself.
                    foreach(DataRow row in DeviceTable.Rows)
                    {
                        query = "UPDATE Devices SET IPAddress = @ipadd, HostName = @host, IsDHCP = @isdhcp, DeviceType = @devType, NumberOfPorts = @numPorts WHERE DeviceName = @devName";
                        db.Establish_DB_Command(query);
                        db.CmdToExecute.Parameters.AddWithValue("@devName", row["DeviceName"].ToString());
                        // DataTable column lookup falls back to a case-insensitive match, so
                        // "IPaddress" reaches the IPAddress column.
                        db.CmdToExecute.Parameters.AddWithValue("@ipadd", row["IPaddress"].ToString());
                        db.CmdToExecute.Parameters.AddWithValue("@host", row["HostName"].ToString());
                        db.CmdToExecute.Parameters.AddWithValue("@isdhcp", row["IsDHCP"].ToString());
                        db.CmdToExecute.Parameters.AddWithValue("@devType", row["DeviceType"].ToString());
                        // Every count already passed int.TryParse at the start, so this parse does
                        // not fail on format.
                        db.CmdToExecute.Parameters.AddWithValue("@numPorts", int.Parse(row["NumberOfPorts"].ToString()));
                        db.Execute_SQL();
                    }

                    //Setting up connection table
                    foreach(DataRow row in ConfigurationTable.Rows)
                    {
                        // A port that names no device and had none changes nothing. Its empty IP
                        // would otherwise match every device saved without an address.
                        if (row.Field<string>("OtherDevice") == "" && row.Field<string>("OtherIP") == "")
                            continue;
                        // One row or fewer means the single-port view, where the row shows the
                        // selected device's parent. Links there are written in both directions.
                        // The chosen device gets the selected device as parent on port 1, and the
                        // selected device gets the chosen one, so each lists the other.
                        if(ConfigurationTable.Rows.Count <= 1)
                        {
                            query = "UPDATE Devices SET ParentIP=@parentip, ParentPort=@port WHERE IPAddress=@ip";
                            db.Establish_DB_Command(query);

                            // With at most one row, Rows[0] is the row being processed.
                            string childIP = ConfigurationTable.Rows[0].Field<string>("OtherIP");
                            string otherName = row.Field<string>("OtherDevice");

                            if (this.SelectedRow != null)
                            {
                                string selectedIP = (this.SelectedRow as DataRowView).Row.Field<string>("IPAddress");
                                // The device name was cleared but the row still holds the old IP,
                                // so both the selected device and that device are unlinked. Each
                                // gets an empty ParentIP and ParentPort Count + 1, which is 2
                                // here, a port number that no port row ever shows.
                                if(otherName.Equals("") && !childIP.Equals(""))
                                {
                                    db.CmdToExecute.Parameters.AddWithValue("@parentip", "");
                                    db.CmdToExecute.Parameters.AddWithValue("@port", ConfigurationTable.Rows.Count + 1);
                                    db.CmdToExecute.Parameters.AddWithValue("@ip", selectedIP);
                                    currentValues.Remove(childIP);
                                    db.Execute_SQL();

                                    //setting up child command
                                    query = "UPDATE Devices SET ParentIP=@parentip, ParentPort=@port WHERE IPAddress=@ip";
                                    db.Establish_DB_Command(query);
                                    db.CmdToExecute.Parameters.AddWithValue("@parentip", "");
                                    db.CmdToExecute.Parameters.AddWithValue("@port", ConfigurationTable.Rows.Count + 1);
                                    db.CmdToExecute.Parameters.AddWithValue("@ip", childIP);
                                }
                                else
                                {
                                    db.CmdToExecute.Parameters.AddWithValue("@parentip", selectedIP);
                                    db.CmdToExecute.Parameters.AddWithValue("@port", 1);
                                    db.CmdToExecute.Parameters.AddWithValue("@ip", childIP);
                                    db.Execute_SQL();

                                    //setting up child command
                                    query = "UPDATE Devices SET ParentIP=@parentip, ParentPort=@port WHERE IPAddress=@ip";
                                    db.Establish_DB_Command(query);
                                    db.CmdToExecute.Parameters.AddWithValue("@parentip", childIP);
                                    db.CmdToExecute.Parameters.AddWithValue("@port", 1);
                                    db.CmdToExecute.Parameters.AddWithValue("@ip", selectedIP);
                                }
                            }
                            else
                            {
                                db.CmdToExecute.Parameters.AddWithValue("@ip", "");
                            }
                            // Runs the second UPDATE of the pair prepared above.
                            db.Execute_SQL();
                        }
                        else
                        {
                            // In the per-port view, each row sets the parent and port of the
                            // device it names, with the selected device as parent.
                            query = "UPDATE Devices SET ParentIP=@ip, ParentPort=@port WHERE IPAddress=@otherip";
                            db.Establish_DB_Command(query);

                            string ip = "";
                            string otherIP = row.Field<string>("OtherIP");
                            string deviceName = row.Field<string>("OtherDevice");
                            bool unhooked = false;
                            bool child = false;
                            //Setting up parent
                            if (this.SelectedRow != null)
                            {
                                ip = (this.SelectedRow as DataRowView).Row.Field<string>("IPAddress");
                                // A cleared device name with a leftover IP means the device left
                                // this port. If another row holds the same IP with a name, the
                                // device moved to that port and keeps the selected device as
                                // parent. Otherwise it is unlinked with an empty ParentIP and
                                // dropped from currentValues.
                                if (deviceName.Equals("") && !otherIP.Equals(""))
                                {
                                    foreach (DataRow innerRow in ConfigurationTable.Rows)
                                    {
                                        string innerOther = innerRow.Field<string>("OtherIP");
                                        string otherDevice = innerRow.Field<string>("OtherDevice");

                                        if (otherIP.Equals(innerOther) && !otherDevice.Equals(""))
                                            child = true;
                                    }

                                    if (child)
                                        db.CmdToExecute.Parameters.AddWithValue("@ip", ip);
                                    else
                                    {
                                        db.CmdToExecute.Parameters.AddWithValue("@ip", "");
                                        unhooked = true;
                                        currentValues.Remove(otherIP);
                                    }
                                }
                                else
                                    db.CmdToExecute.Parameters.AddWithValue("@ip", ip);
                            }
                            else
                            {
                                db.CmdToExecute.Parameters.AddWithValue("@ip", ip);
                            }

                            // A name that differs from the one recorded for this row's IP means
                            // another device was picked for an occupied port. The update then
                            // targets the picked device's IP from currentValues, so that device
                            // must already be linked somewhere. For example, replacing X on port 2
                            // with Y writes port 2 to Y's row, which is found under Y's IP.
                            if (!deviceName.Equals("") && currentValues.ContainsKey(otherIP) && !deviceName.Equals(currentValues[otherIP].DeviceName))
                            {
                                //switching ips
                                var val = currentValues.Values.FirstOrDefault(device => device.DeviceName.Equals(deviceName));

                                if (val != null)
                                {
                                    db.CmdToExecute.Parameters.AddWithValue("@otherip", currentValues.FirstOrDefault(device => device.Value.DeviceName == deviceName).Key);
                                }
                                else
                                {
                                    // Ends the save at once. UPDATEs already run in this loop stay
                                    // written, while later rows, the success message and the
                                    // UpdateDataTable refresh are skipped.
                                    MessageBox.Show("Please free up port to assign a new device.", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }
                            }
                            else
                                db.CmdToExecute.Parameters.AddWithValue("@otherip", otherIP);

                            //Setting up child
                            int portNum;
                            // A row that names a device writes its own port number and records it
                            // in currentValues under the row's IP. The emptied row of a moved
                            // device reuses the port recorded for it, and anything else gets Count
                            // + 1. Rows run in port order. A device moved from port 5 to port 2
                            // has its entry set to 2 before port 5's row reads it. One moved from
                            // port 2 to port 5 first has the old 2 written, which port 5's row
                            // later overwrites.
                            if (int.TryParse(row.Field<string>("PortNumber"), out portNum) && !deviceName.Equals(""))
                            {
                                if (!unhooked)
                                {
                                    db.CmdToExecute.Parameters.AddWithValue("@port", portNum);
                                    if (currentValues.ContainsKey(otherIP))
                                    {
                                        currentValues[otherIP].PortNumber = portNum;
                                    }
                                    else
                                        currentValues.Add(otherIP, new Models.DeviceData() { ParentIp = ip, PortNumber = portNum, DeviceName = deviceName });
                                }
                                else
                                    db.CmdToExecute.Parameters.AddWithValue("@port", ConfigurationTable.Rows.Count + 1);
                            }
                            else if(child)
                            {
                                //using previously known port
                                db.CmdToExecute.Parameters.AddWithValue("@port", currentValues[otherIP].PortNumber);
                            }
                            else
                                db.CmdToExecute.Parameters.AddWithValue("@port", ConfigurationTable.Rows.Count + 1);
                            db.Execute_SQL();
                        }
                    }

                    db.Close_DB_Connection();
                }
                MessageBox.Show("Successfully saved configuration!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // Also runs after a declined confirmation, reloading currentValues and the port view
            // from the database so the grid shows what is stored.
            UpdateDataTable();
            // Restores the selection captured before the save.
            this.SelectedRow = selectedRow;
        }
        #endregion
    }
}
