/*
 * Backs the network topology page. LoadViewModel reads every row of the Devices table into
 * MainDevices, one IconData per device, and into DeviceList, a one-column table of names for the
 * page to list. When the SelectedDeviceChanged command runs, OnSelectedDeviceChanged matches the
 * selected row to MainDevices by name and pings the device to set its status. It then makes that
 * device MainIcon and fills ConnectedIconList with its parent or its children from the database.
 * LoadViewModel must run before a selection can show anything, since MainDevices starts empty, and
 * the user name and privilege it receives are handed back when the back command returns to Intro.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Controls;

namespace HealthMonitor
{
    class NetworkTopologyViewModel : BaseViewModel
    {
        #region Properties

        private ICommand backButton;
        /// <summary>
        /// Holds only a DeviceName column, one row per device in the same order as MainDevices;
        /// OnSelectedDeviceChanged maps a selected row back to MainDevices by this name.
        /// </summary>
        private DataTable deviceList;
        /// <summary>
        /// Filled by the binding through SelectedDevice; OnSelectedDeviceChanged acts only when it
        /// holds a DataRowView and ignores any other value.
        /// </summary>
        private object selectedDevice;
        private ICommand selectedDeviceChanged;
        private IconData mainIcon;
        private ObservableCollection<IconData> connectedIconList;
        /// <summary>
        /// Built by LoadViewModel, one entry per Devices row; each entry's Port holds the count of
        /// devices whose ParentIP is this device's address, not a port number.
        /// </summary>
        private List<IconData> mainDevices;
        /// <summary>
        /// Callback handed in by LoadViewModel and exposed through FreeRunRespondReference.
        /// </summary>
        private Func<String, bool> freeRunResponseReference;

        /// <summary>
        /// Pack URI strings for the icon images, read by DevicePathToUri; the camera and NVR
        /// strings carry the pack scheme and the running assembly's name, while the other four name
        /// the HealthMonitor assembly directly.
        /// </summary>
        private string CameraPath
        {
            get
            {
                return System.IO.Path.Combine("pack:", "application:,,,", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component", "Images", "Cam.png");
            }
        }
        private string ServerPath
        {
            get
            {
                return System.IO.Path.Combine("HealthMonitor;component", "Images", "Switch.png");
            }
        }
        private string NVRPath
        {
            get
            {
                return System.IO.Path.Combine("pack:", "application:,,,", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component", "Images", "NVR.png");
            }
        }
        private string AccessControlPath
        {
            get
            {
                return System.IO.Path.Combine("HealthMonitor;component", "Images", "AccessControl.png");
            }
        }
        private string LightingPath
        {
            get
            {
                return System.IO.Path.Combine("HealthMonitor;component", "Images", "Lighting.png");
            }
        }
        private string OtherPath
        {
            get
            {
                return System.IO.Path.Combine("HealthMonitor;component", "Images", "Other.png");
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Both collections are created through their properties, so ConnectedIconList's setter
        /// attaches its change handler once and later code can clear them without null checks.
        /// </summary>
        public NetworkTopologyViewModel()
        {
            BackButton = new RelayCommand(ChangePageBack, param => true);
            SelectedDeviceChanged = new RelayCommand(OnSelectedDeviceChanged, param => true);
            MainDevices = new List<IconData>();
            ConnectedIconList = new ObservableCollection<IconData>();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Expects args.StringProperties to hold the user name at index 0 and the privilege at
        /// index 1, the same order that ChangePageBack sends; it rebuilds both device lists from
        /// scratch on every call.
        /// </summary>
        public void LoadViewModel(ChangePageEventArgs args, Func<String, bool> freeRunResponse)
        {
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];
            // Clears the icon and connections left from an earlier visit so the page opens with
            // nothing drawn; SelectedDevice itself keeps its value.
            if (selectedDevice != null)
            {
                ConnectedIconList.Clear();
                MainIcon = null;
            }
            try
            {
                MainDevices.Clear();
                // Assigning through the property attaches the row-event handlers, so each row
                // added below raises a DeviceList change notification.
                DeviceList = new DataTable();
                DeviceList.Columns.Add("DeviceName");
                using (var d = new DBUtil())
                {
                    d.Establish_DB_Connection();
                    string cmdString = "SELECT DeviceName, IPAddress, DeviceType FROM Devices";
                    d.Establish_DB_Command(@cmdString);
                    // dT is filled before the loop starts, and each pass then sets a new command
                    // on d for that device's child query.
                    using (DataTable dT = d.Get_DataTable())
                    {
                        foreach (DataRow r in dT.Rows)
                        {
                            // Counts the devices whose ParentIP equals this row's IPAddress; for
                            // example, a switch named as parent by three Devices rows gets Port
                            // "3".
                            cmdString = "SELECT DeviceName FROM Devices WHERE ParentIP = @ip";
                            d.Establish_DB_Command(@cmdString);
                            d.CmdToExecute.Parameters.AddWithValue("@ip", r.Field<string>("IPAddress"));
                            int rowCount = 0;
                            using (DataTable dtChild = d.Get_DataTable())
                            {
                                rowCount = dtChild.Rows.Count;
                            }
                            DataRow newRow = DeviceList.NewRow();
                            newRow["DeviceName"] = r["DeviceName"];
                            DeviceList.Rows.Add(newRow);
                            IconData device = new IconData();
                            device.DeviceName = r["DeviceName"].ToString();
                            device.IPAddress = r["IPAddress"].ToString();
                            device.DeviceType = r["DeviceType"].ToString();
                            device.ParentDevice = "";
                            device.Port = rowCount.ToString();
                            MainDevices.Add(device);
                        }
                    }
                    d.Close_DB_Connection();
                }
                // Stored only after the whole load succeeds; if any query throws, the message box
                // is shown and the earlier callback stays in place.
                freeRunResponseReference = freeRunResponse;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.ToString(), Ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Returns to the Intro page, passing the user name and privilege back in the same
        /// two-element order that LoadViewModel reads.
        /// </summary>
        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(Intro);
            args.StringProperties = new String[2] { Username, Privilege };
            this.OnChangePage(args);
        }
        /// <summary>
        /// Looks up the selected device, sets its status from a ping and fills ConnectedIconList
        /// from the Devices table. Any exception, including a failed query, is shown in a message
        /// box and leaves whatever was already set.
        /// </summary>
        public void OnSelectedDeviceChanged(object param)
        {
            try
            {
                // A null selection or a non-row item leaves MainIcon and ConnectedIconList
                // unchanged.
                DataRowView d = this.SelectedDevice as DataRowView;
                if (d != null)
                {
                    string selectedName = d.Row["DeviceName"].ToString();
                    foreach (IconData icon in MainDevices)
                    {
                        // Names are compared exactly; when names repeat, only the first matching
                        // MainDevices entry is shown because the method returns after handling it.
                        if (icon.DeviceName == selectedName)
                        {
                            // IsOnline runs a blocking ping of up to one second on the calling
                            // thread before anything is displayed.
                            if (IsOnline(selectedName))
                                icon.DeviceStatus = IconStatus.Normal;
                            else
                                icon.DeviceStatus = IconStatus.PendingAlert;
                            MainIcon = icon;
                            // Cleared before the queries, so a device with no port row, no parent
                            // or no children ends with an empty list.
                            ConnectedIconList.Clear();
                            using (var d2 = new DBUtil())
                            {
                                d2.Establish_DB_Connection();
                                string cmdString = "SELECT NumberOfPorts FROM Devices WHERE IPAddress=@ip";
                                d2.Establish_DB_Command(@cmdString);
                                d2.CmdToExecute.Parameters.AddWithValue("@ip", icon.IPAddress);
                                using (DataTable dtPorts = d2.Get_DataTable())
                                {
                                    if (dtPorts.Rows.Count > 0)
                                    {
                                        // A device with one port or fewer, including zero, shows
                                        // only its parent. A null NumberOfPorts makes Field<int>
                                        // throw, which ends in the message box below.
                                        if (!(dtPorts.Rows[0].Field<int>("NumberOfPorts") > 1))
                                        {
                                            cmdString = "SELECT ParentIP FROM Devices WHERE IPAddress=@ip";
                                            d2.Establish_DB_Command(@cmdString);
                                            d2.CmdToExecute.Parameters.AddWithValue("@ip", icon.IPAddress);
                                            using (DataTable dtParent = d2.Get_DataTable())
                                            {
                                                if (dtParent.Rows.Count > 0)
                                                {
                                                    // The parent's own row supplies its name and type;
                                                    // when no device has the ParentIP address, nothing
                                                    // is added.
                                                    cmdString = "SELECT DeviceName, DeviceType FROM Devices WHERE IPAddress=@parentip";
                                                    d2.Establish_DB_Command(@cmdString);
                                                    d2.CmdToExecute.Parameters.AddWithValue("@parentip", dtParent.Rows[0].Field<string>("ParentIP"));
                                                    using (var dtDevice = d2.Get_DataTable())
                                                    {
                                                        if (dtDevice.Rows.Count > 0)
                                                        {
                                                            IconData c = new IconData();
                                                            // The parent entry gets port "1" and the selected
                                                            // device's name as ParentDevice, and its status is
                                                            // set to Normal without a ping.
                                                            c.Port = "1";
                                                            c.ParentDevice = icon.DeviceName;
                                                            c.DeviceName = dtDevice.Rows[0]["DeviceName"].ToString();
                                                            c.IPAddress = dtParent.Rows[0].Field<string>("ParentIP");
                                                            c.DeviceType = dtDevice.Rows[0]["DeviceType"].ToString();
                                                            c.DeviceStatus = IconStatus.Normal;
                                                            ConnectedIconList.Add(c);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A device with more than one port lists every child,
                                            // highest ParentPort first: children on ports 1, 3 and
                                            // 5 appear as 5, 3, 1. Each child's Port comes from
                                            // ParentPort and its status is Normal without a ping.
                                            cmdString = "SELECT DeviceName, IPAddress, DeviceType, ParentPort FROM Devices WHERE ParentIP=@parentip ORDER BY ParentPort DESC";
                                            d2.Establish_DB_Command(@cmdString);
                                            d2.CmdToExecute.Parameters.AddWithValue("@parentip", icon.IPAddress);
                                            using (var dtChild = d2.Get_DataTable())
                                            {
                                                foreach (DataRow r in dtChild.Rows)
                                                {
                                                    IconData c = new IconData();
                                                    c.Port = r["ParentPort"].ToString();
                                                    c.ParentDevice = icon.DeviceName;
                                                    c.DeviceName = r["DeviceName"].ToString();
                                                    c.IPAddress = r["IPAddress"].ToString();
                                                    c.DeviceType = r["DeviceType"].ToString();
                                                    c.DeviceStatus = IconStatus.Normal;
                                                    ConnectedIconList.Add(c);
                                                }
                                            }
                                        }
                                    }
                                }
                                d2.Close_DB_Connection();
                            }
                            // Ends the method after the first match, which also skips the rest of
                            // the MainDevices loop.
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Reads or replaces the callback that LoadViewModel stored.
        /// </summary>
        public Func<String, bool> FreeRunRespondReference
        {
            get { return freeRunResponseReference; }
            set { freeRunResponseReference = value; }
        }
        /// <summary>
        /// Raises notifications for MainIcon and ConnectedIconList without replacing them, so
        /// bindings re-read the current objects, for example after DeviceStatus has been changed on
        /// an existing icon.
        /// </summary>
        public void RefreshIcons()
        {
            OnPropertyChanged("MainIcon");
            OnPropertyChanged("ConnectedIconList");
        }

        /// <summary>
        /// Looks up the device's address by name and pings it. It returns false when the lookup
        /// throws, when the address is missing or does not parse, or when the ping throws or gets
        /// no Success reply within 1000 ms.
        /// </summary>
        private bool IsOnline(string deviceName)
        {
            System.Net.IPAddress ipAddress;
            byte[] buffer = new byte[64];
            System.Net.NetworkInformation.PingReply pr;
            String ip = "";
            try
            {
                using (var pg = new DBUtil())
                {
                    pg.Establish_DB_Connection();
                    String cmdString = "SELECT IPAddress FROM Devices WHERE DeviceName=@device";
                    pg.Establish_DB_Command(@cmdString);
                    pg.CmdToExecute.Parameters.AddWithValue("@device", deviceName);
                    using (DataTable dt = pg.Get_DataTable())
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // When names repeat, only the first matching row's address is used.
                            ip = dt.Rows[0][0].ToString();
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            try
            {
                if (!System.Net.IPAddress.TryParse(ip, out ipAddress))
                    return false;
                if (ip.StartsWith("0"))
                    return true;
                using (System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping())
                {
                    // Send blocks for up to 1000 ms with the 64-byte buffer; any status other than
                    // Success, such as TimedOut, falls through to return false.
                    pr = pingSender.Send(ipAddress, 1000, buffer);
                    if (pr.Status == System.Net.NetworkInformation.IPStatus.Success)
                        return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Maps a DeviceType string to its icon URI. Both camera types share one image, both
        /// access-control types share another, and any type not listed gets the Other image.
        /// </summary>
        private Uri DevicePathToUri(string deviceType)
        {
            switch (deviceType)
            {
                case "Camera Fixed":
                case "Camera PTZ":
                    return new Uri(this.CameraPath);
                case "Server":
                    return new Uri(this.ServerPath);
                case "NVR":
                    return new Uri(this.NVRPath);
                case "Access Control - Controller":
                case "Access Control - Door":
                    return new Uri(this.AccessControlPath);
                case "Lighting":
                    return new Uri(this.LightingPath);
                default:
                    return new Uri(this.OtherPath);
            }
        }
        #endregion

        #region Bound Methods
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
        /// Each row added, changed or deleted in the table raises a DeviceList notification so
        /// bound views refresh; the handlers are attached without a null check, so the setter
        /// expects a table.
        /// </summary>
        public DataTable DeviceList
        {
            get
            {
                return deviceList;
            }
            set
            {
                SetField(ref deviceList, value, "DeviceList");
                deviceList.RowChanged += (sender, e) => { OnPropertyChanged("DeviceList"); };
                deviceList.RowDeleted += (sender, e) => { OnPropertyChanged("DeviceList"); };
                deviceList.TableNewRow += (sender, e) => { OnPropertyChanged("DeviceList"); };
            }
        }
        /// <summary>
        /// Typed as object because the list binds to DeviceList rows, which arrive as DataRowView;
        /// setting it only stores and notifies, and the lookup runs when the SelectedDeviceChanged
        /// command executes.
        /// </summary>
        public Object SelectedDevice
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                this.SetField(ref selectedDevice, value, "SelectedDevice");
            }
        }
        public ICommand SelectedDeviceChanged
        {
            get
            {
                return selectedDeviceChanged;
            }
            set
            {
                selectedDeviceChanged = value;
            }
        }
        public IconData MainIcon
        {
            get
            {
                return mainIcon;
            }
            set
            {
                this.SetField(ref mainIcon, value, "MainIcon");
            }
        }
        /// <summary>
        /// Every add, remove or clear on the collection also raises a ConnectedIconList
        /// notification; a null value is stored without a handler.
        /// </summary>
        public ObservableCollection<IconData> ConnectedIconList
        {
            get
            {
                return connectedIconList;
            }
            set
            {
                this.SetField(ref connectedIconList, value, "ConnectedIconList");
                if (value == null)
                    return;
                this.ConnectedIconList.CollectionChanged += (sender, e) => { OnPropertyChanged("ConnectedIconList"); };
            }
        }
        public List<IconData> MainDevices
        {
            get
            {
                return mainDevices;
            }
            set
            {
                mainDevices = value;
            }
        }
        #endregion

    }

}
