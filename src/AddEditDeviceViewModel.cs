/*
 * Backs a form that adds a device or edits an existing one, where each device is stored either as
 * a row in MainDevices or as a row in ConnectedDevices that points to its main device through
 * ParentIP. LoadViewModel runs first: it reads the user, privilege and mode from the page
 * arguments, builds the list of main devices to attach to, and in edit mode copies the stored row
 * into the bound properties. DeviceButtonEvent then validates those properties in a fixed order,
 * checks both tables for clashing addresses and names, writes the insert or update, and returns to
 * the device library through ChangePageBack. Each failed check sets one error flag plus the shared
 * DeviceErrorMessage and stops; the matching handler, reached through a focus command, clears that
 * flag and the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using System.Text.RegularExpressions;

namespace HealthMonitor
{
    class AddEditDeviceViewModel : BaseViewModel
    {
        /// <summary>
        /// These two drive navigation and saving; the other commands are per-field focus commands
        /// whose handlers only clear errors.
        /// </summary>
        private ICommand backButton;
        private ICommand deviceButtonPress;

        private String buttonText;

        /// <summary>
        /// A single message shared by every field, so only the text of the most recent failed check
        /// is ever shown.
        /// </summary>
        private String deviceErrorMessage;
        
        private String newDeviceName;
        private Boolean isDeviceNameError;
        /// <summary>
        /// Each field group below follows the same shape: a value, an error flag raised by
        /// DeviceButtonEvent, and a focus command whose handler lowers that flag.
        /// </summary>
        private ICommand deviceNameFocus;

        private String newDeviceIP0;
        private String newDeviceIP1;
        private String newDeviceIP2;
        private String newDeviceIP3;
        private Boolean isIPError;
        private ICommand deviceIPFocus;

        private String newUsername;
        private Boolean isUsernameError;
        private ICommand usernameFocus;

        private String newPassword;
        private Boolean isPasswordError;
        private ICommand passwordFocus;

        /// <summary>
        /// Starts at 0, the value DeviceButtonEvent treats as no device type chosen.
        /// </summary>
        private int newDeviceType = 0;
        private Boolean isDeviceTypeError;
        private ICommand deviceTypeFocus;

        private Boolean mainDeviceCheck;
        private Boolean canMainDeviceCheck;
        private ICommand mainDeviceCheckClick;
        /// <summary>
        /// Entries pair a main device name (Key) with a 1-based position (Value), so a real entry
        /// never has a null Value.
        /// </summary>
        private List<System.Collections.DictionaryEntry> mainDeviceList;
        private System.Collections.DictionaryEntry newMainDevice;
        private Boolean isMainDeviceError;
        private ICommand mainDeviceFocus;

        private String newPort;
        private Boolean isPortError;
        private ICommand newPortFocus;

        private Boolean isAdding;

        /// <summary>
        /// Holds the address the device had when the form opened, used as the row key for every
        /// edit-mode lookup and update.
        /// </summary>
        private String deviceToEditIP;

        

        /// <summary>
        /// Every command gets a can-execute predicate that always returns true, so no command ever
        /// disables itself.
        /// </summary>
        public AddEditDeviceViewModel()
        {
            BackButton = new RelayCommand(ChangePageBack, (param) => true);
            DeviceButtonPress = new RelayCommand(DeviceButtonEvent, (param) => true);
            DeviceNameFocus = new RelayCommand(DeviceNameChanging, (param) => true);
            DeviceIPFocus = new RelayCommand(DeviceIPChanging, (param) => true);
            UsernameFocus = new RelayCommand(UsernameChanging, (param) => true);
            PasswordFocus = new RelayCommand(PasswordChanging, (param) => true);
            DeviceTypeFocus = new RelayCommand(DeviceTypeChanging, (param) => true);
            MainDeviceCheckClick = new RelayCommand(MainDeviceCheckChanging, (param) => true);
            MainDeviceFocus = new RelayCommand(MainDeviceChanging, (param) => true);
            NewPortFocus = new RelayCommand(NewPortChanging, (param) => true);
        }

        /// <summary>
        /// Expects StringProperties to hold the user, the privilege and the mode, plus the original
        /// IP at index 3 whenever the mode is not "add"; any mode text other than "add" is treated
        /// as edit.
        /// </summary>
        public override void LoadViewModel(ChangePageEventArgs args)
        {
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];
            if (args.StringProperties[2] == "add")
            {
                IsAdding = true;
            }
            else
            {
                IsAdding = false;
            }

            // Rebuilt on every load so entries from an earlier visit do not remain, and filled
            // before the edit branch because that branch selects the parent from this list.
            MainDeviceList = new List<System.Collections.DictionaryEntry>();

            using (DBUtil dbU = new DBUtil())
            {
                dbU.Establish_DB_Connection();
                String mainDevSQL = "SELECT Name FROM MainDevices";
                dbU.Establish_DB_Command(mainDevSQL);

                using (DataTable result = dbU.Get_DataTable())
                {

                    for (int i = 0; i < result.Rows.Count; i++)
                    {
                        // Value is the row's 1-based position in the query result, e.g. the third
                        // row returned becomes (name, 3); the SELECT has no ORDER BY, so positions
                        // follow whatever order the database returns.
                        MainDeviceList.Add(new System.Collections.DictionaryEntry((String)result.Rows[i]["Name"], i + 1));
                    }
                }
                dbU.Close_DB_Connection();
            }

            // Add mode only sets the caption and allows the main-device choice to change; it does
            // not reset the entry fields.
            if (IsAdding)
            {
                ButtonText = "Add Device";
                CanMainDeviceCheck = true;
            }
            else
            {
                // Kept separately from the IP fields because the user may change those, and the
                // stored row must still be found by its old address when saving.
                DeviceToEditIP = args.StringProperties[3];
                ButtonText = "Edit Device";

                using (DBUtil dbU = new DBUtil())
                {
                    dbU.Establish_DB_Connection();

                    // MainDevices is searched first; ConnectedDevices is tried only when no main
                    // device has this address.
                    String findDevicesSQL = "SELECT * FROM MainDevices WHERE IPAddress=@ipaddress";
                    
                    dbU.Establish_DB_Command(findDevicesSQL);
                    dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", DeviceToEditIP);

                    using (DataTable result = dbU.Get_DataTable())
                    {
                        if (result.Rows.Count > 0)
                        {

                            NewDeviceName = (String)result.Rows[0]["Name"];
                            String[] ipaddr = ((String)result.Rows[0]["IPAddress"]).Split('.');
                            NewDeviceIP0 = ipaddr[0];
                            NewDeviceIP1 = ipaddr[1];
                            NewDeviceIP2 = ipaddr[2];
                            NewDeviceIP3 = ipaddr[3];
                            NewUsername = (String)result.Rows[0]["Username"];
                            NewPassword = (String)result.Rows[0]["Password"];

                            // Maps the stored type text back to the dropdown's integer; it mirrors
                            // the reverse switch in DeviceButtonEvent, so a new type has to be
                            // added to both. Unknown text falls to 0, which the save path rejects
                            // as no type chosen.
                            switch ((String)result.Rows[0]["DeviceType"])
                            {
                                case "Camera Fixed":
                                    NewDeviceType = (int)AddEditDeviceType.CameraFixed;
                                    break;
                                case "Camera PTZ":
                                    NewDeviceType = (int)AddEditDeviceType.CameraPTZ;
                                    break;
                                case "VMS Server":
                                    NewDeviceType = (int)AddEditDeviceType.ServerRunningVMS;
                                    break;
                                case "NVR":
                                    NewDeviceType = (int)AddEditDeviceType.NVR;
                                    break;
                                case "Access Control - Controller":
                                    NewDeviceType = (int)AddEditDeviceType.AccessControllerController;
                                    break;
                                case "Access Control - Door":
                                    NewDeviceType = (int)AddEditDeviceType.AccessControllerDoor;
                                    break;
                                case "LED Lighting":
                                    NewDeviceType = (int)AddEditDeviceType.LEDLighting;
                                    break;
                                case "Network Switch":
                                    NewDeviceType = (int)AddEditDeviceType.NetworkSwitch;
                                    break;
                                case "Audio Controller":
                                    NewDeviceType = (int)AddEditDeviceType.AudioController;
                                    break;
                                case "Audio Microphone":
                                    NewDeviceType = (int)AddEditDeviceType.AudioMicrophone;
                                    break;
                                case "Audio Speaker":
                                    NewDeviceType = (int)AddEditDeviceType.AudioSpeaker;
                                    break;
                                case "Wireless Transmitter":
                                    NewDeviceType = (int)AddEditDeviceType.WirelessTransmitter;
                                    break;
                                case "Wireless Receiver":
                                    NewDeviceType = (int)AddEditDeviceType.WirelessReceiver;
                                    break;
                                case "Other":
                                    NewDeviceType = (int)AddEditDeviceType.Other;
                                    break;
                                default:
                                    NewDeviceType = 0;
                                    break;
                            }

                            // A device found in MainDevices is marked as a main device and
                            // CanMainDeviceCheck is cleared, so its save goes down the MainDevices
                            // edit branch.
                            MainDeviceCheck = true;
                            CanMainDeviceCheck = false;
                        }
                        else
                        {
                            // The same lookup by the original address, now in ConnectedDevices.
                            findDevicesSQL = "SELECT * FROM ConnectedDevices WHERE IPAddress=@ipaddress";

                            dbU.Establish_DB_Command(findDevicesSQL);
                            dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", DeviceToEditIP);
                            using (DataTable result2 = dbU.Get_DataTable())
                            {
                                if (result2.Rows.Count > 0)
                                {
                                    NewDeviceName = (String)result2.Rows[0]["Name"];
                                    String[] ipaddr = ((String)result2.Rows[0]["IPAddress"]).Split('.');
                                    NewDeviceIP0 = ipaddr[0];
                                    NewDeviceIP1 = ipaddr[1];
                                    NewDeviceIP2 = ipaddr[2];
                                    NewDeviceIP3 = ipaddr[3];
                                    NewUsername = (String)result2.Rows[0]["Username"];
                                    NewPassword = (String)result2.Rows[0]["Password"];

                                    // Same text-to-type mapping as for main devices.
                                    switch ((String)result2.Rows[0]["DeviceType"])
                                    {
                                        case "Camera Fixed":
                                            NewDeviceType = (int)AddEditDeviceType.CameraFixed;
                                            break;
                                        case "Camera PTZ":
                                            NewDeviceType = (int)AddEditDeviceType.CameraPTZ;
                                            break;
                                        case "VMS Server":
                                            NewDeviceType = (int)AddEditDeviceType.ServerRunningVMS;
                                            break;
                                        case "NVR":
                                            NewDeviceType = (int)AddEditDeviceType.NVR;
                                            break;
                                        case "Access Control - Controller":
                                            NewDeviceType = (int)AddEditDeviceType.AccessControllerController;
                                            break;
                                        case "Access Control - Door":
                                            NewDeviceType = (int)AddEditDeviceType.AccessControllerDoor;
                                            break;
                                        case "LED Lighting":
                                            NewDeviceType = (int)AddEditDeviceType.LEDLighting;
                                            break;
                                        case "Network Switch":
                                            NewDeviceType = (int)AddEditDeviceType.NetworkSwitch;
                                            break;
                                        case "Audio Controller":
                                            NewDeviceType = (int)AddEditDeviceType.AudioController;
                                            break;
                                        case "Audio Microphone":
                                            NewDeviceType = (int)AddEditDeviceType.AudioMicrophone;
                                            break;
                                        case "Audio Speaker":
                                            NewDeviceType = (int)AddEditDeviceType.AudioSpeaker;
                                            break;
                                        case "Wireless Transmitter":
                                            NewDeviceType = (int)AddEditDeviceType.WirelessTransmitter;
                                            break;
                                        case "Wireless Receiver":
                                            NewDeviceType = (int)AddEditDeviceType.WirelessReceiver;
                                            break;
                                        case "Other":
                                            NewDeviceType = (int)AddEditDeviceType.Other;
                                            break;
                                        default:
                                            NewDeviceType = 0;
                                            break;
                                    }

                                    // Only attached devices carry a port; it is held as text in
                                    // NewPort and parsed back with int.TryParse when saving.
                                    NewPort = result2.Rows[0]["MainPort"].ToString();

                                }
                                else
                                {
                                    // When neither table has the address, loading stops here;
                                    // ButtonText is already "Edit Device" but the fields keep
                                    // whatever values they held before.
                                    return;
                                }

                                // Attached devices may be switched to main devices while editing.
                                // In that case the save path moves the row into MainDevices and
                                // then updates it there by the original IP.
                                MainDeviceCheck = false;
                                CanMainDeviceCheck = true;

                                // MainDeviceList is keyed by name, not address, so the parent's
                                // name is fetched through the attached row's ParentIP.
                                findDevicesSQL = "SELECT * FROM MainDevices WHERE IPAddress=@ipaddress";
                                dbU.Establish_DB_Command(findDevicesSQL);
                                dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", (String)result2.Rows[0]["ParentIP"]);

                                using (DataTable result3 = dbU.Get_DataTable())
                                {
                                    if (result3.Rows.Count > 0)
                                    {
                                        
                                        // Picks the list entry whose Key equals the parent's name;
                                        // the loop does not stop at a match, so with duplicate
                                        // names the last one wins, and with no parent row
                                        // NewMainDevice keeps its previous value.
                                        foreach (System.Collections.DictionaryEntry entry in MainDeviceList)
                                        {
                                            if (entry.Key.ToString() ==(String)result3.Rows[0]["Name"])
                                            {
                                                NewMainDevice = entry;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }

                    dbU.Close_DB_Connection();
                }
            }
        }

        /// <summary>
        /// Navigates to the device library, passing on only the user and privilege; used both by
        /// the back command and after a completed save, where it is called with a null parameter.
        /// </summary>
        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(DeviceLibraryView);
            args.StringProperties = new String[] { Username, Privilege };
            OnChangePage(args);
        }


        /// <summary>
        /// Checks run in a fixed order (name, IP, username, device type, parent and port, then
        /// database clashes) and stop at the first failure, so one press raises at most one flag.
        /// Flags are not reset here; each stays set until its focus handler clears it.
        /// </summary>
        public void DeviceButtonEvent(object parameter)
        {
            
            if (String.IsNullOrEmpty(NewDeviceName))
            {
                IsDeviceNameError = true;
                DeviceErrorMessage = "Device name cannot be empty.";
            }
            else
            {
                // The name must be 1 to 20 letters, digits, '.' or '_', must not start or end with
                // '.' or '_', and must not have two of those in a row: "cam_01" passes, while
                // "_cam", "cam." and "cam._1" fail.
                Regex nameRegex = new Regex(@"^(?=.{1,20}$)(?![_.])(?!.*[_.]{2})[a-zA-Z0-9._]+(?<![_.])$");
                if (!nameRegex.IsMatch(NewDeviceName))
                {
                    IsDeviceNameError = true;
                    DeviceErrorMessage = "Device name needs to be between 1 and 20 characters. Characters allowed are Letters, Numbers, '.' and '_'";
                }
                else
                {
                    // All four octets are required; a null or empty one fails here, before the
                    // numeric check.
                    if (String.IsNullOrEmpty(NewDeviceIP0) || String.IsNullOrEmpty(NewDeviceIP1) || String.IsNullOrEmpty(NewDeviceIP2) || String.IsNullOrEmpty(NewDeviceIP3))
                    {
                        IsIPError = true;
                        DeviceErrorMessage = "IP address fields cannot be empty.";
                    }
                    else
                    {
                        // Each octet must be 0 to 255 with no leading zeros: "0", "42" and "255"
                        // pass, while "256", "007" and "-1" fail.
                        Regex ipRegex = new Regex(@"^([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
                        if (!ipRegex.IsMatch(NewDeviceIP0) || !ipRegex.IsMatch(NewDeviceIP1) || !ipRegex.IsMatch(NewDeviceIP2) || !ipRegex.IsMatch(NewDeviceIP3))
                        {
                            IsIPError = true;
                            DeviceErrorMessage = "IP address not valid. Each field of the IP address must be a number between 0 and 255.";
                        }
                        else
                        {
                            String deviceIP = NewDeviceIP0 + "." + NewDeviceIP1 + "." + NewDeviceIP2 + "." + NewDeviceIP3;
                            


                            // A null username or password becomes "", so later writes store an
                            // empty string; an empty username then skips the format check, which
                            // makes credentials optional.
                            if (String.IsNullOrEmpty(NewUsername))
                            {
                                NewUsername = "";
                            }

                            if (String.IsNullOrEmpty(NewPassword))
                            {
                                NewPassword = "";
                            }

                            Regex usernameRegex = new Regex(@"^(?=.{1,20}$)(?![_.])(?!.*[_.]{2})[a-zA-Z0-9._]+(?<![_.])$");
                            // A non-empty username must follow the same pattern as the device
                            // name; the password has no format rule.
                            if (!String.IsNullOrEmpty(NewUsername) && !usernameRegex.IsMatch(NewUsername))
                            {
                                IsUsernameError = true;
                                DeviceErrorMessage = "Username needs to be between 1 and 20 characters. Characters allowed are Letters, Numbers, '.' and '_'";
                            }
                            else if (NewDeviceType == 0)
                            {
                                IsDeviceTypeError = true;
                                DeviceErrorMessage = "Please select a device type from drop down menu.";
                            }
                            else
                            {
                                // -1 stands for no port parsed; it reaches the database only on
                                // the attached-device branches, which get there only after
                                // TryParse succeeded with a value of zero or more.
                                int portToNum = -1;
                                // An attached device needs a chosen main device and a non-negative
                                // whole-number port: "8080" passes, while "-1", "abc", "" and a
                                // null NewPort fail.
                                if (!MainDeviceCheck)
                                {
                                    // A default DictionaryEntry has a null Value, and every list
                                    // entry carries a number, so a null here means no main device
                                    // was picked.
                                    if (NewMainDevice.Value == null)
                                    {
                                        IsMainDeviceError = true;
                                        DeviceErrorMessage = "If device is not a main device, please select the main device it is connected to.";
                                        return;
                                    }
                                    else if (!int.TryParse(NewPort, out portToNum) || portToNum < 0)
                                    {
                                        IsPortError = true;
                                        DeviceErrorMessage = "Invalid port number.";
                                        return;
                                    }
                                }

                                // Converts the dropdown value back to the stored type text, the
                                // inverse of the switch in LoadViewModel; any value outside the
                                // listed types stops here before the database is touched.
                                String convDevice = "";

                                switch (NewDeviceType)
            {
                case (int)AddEditDeviceType.CameraFixed:
                    convDevice = "Camera Fixed";
                break;
                case (int)AddEditDeviceType.CameraPTZ:
                    convDevice = "Camera PTZ";
                break;
                case (int)AddEditDeviceType.ServerRunningVMS:
                    convDevice = "VMS Server";
                break;
                case (int)AddEditDeviceType.NVR:
                    convDevice = "NVR";
                break;
                case (int)AddEditDeviceType.AccessControllerController:
                    convDevice = "Access Control - Controller";
                break;
                case (int)AddEditDeviceType.AccessControllerDoor:
                    convDevice = "Access Control - Door";
                break;
                case (int)AddEditDeviceType.LEDLighting:
                    convDevice = "LED Lighting";
                break;
                case (int)AddEditDeviceType.NetworkSwitch:
                    convDevice = "Network Switch";
                break;
                case (int)AddEditDeviceType.AudioController:
                    convDevice = "Audio Controller";
                break;
                case (int)AddEditDeviceType.AudioMicrophone:
                    convDevice = "Audio Microphone";
                break;
                case (int)AddEditDeviceType.AudioSpeaker:
                    convDevice = "Audio Speaker";
                break;
                case (int)AddEditDeviceType.WirelessTransmitter:
                    convDevice = "Wireless Transmitter";
                break;
                case (int)AddEditDeviceType.WirelessReceiver:
                    convDevice = "Wireless Receiver";
                break;
                case (int)AddEditDeviceType.Other:
                    convDevice = "Other";
                break;
                default:
                    IsDeviceTypeError = true;
                    DeviceErrorMessage = "Error determining device type. Please try again.";
                    return;
                }

                                    // parentIP stays empty on the main-device branches and is
                                    // filled from the chosen main device's row on the
                                    // attached-device branches.
                                    String sql;
                                    string parentIP = "";
                                using (DBUtil dbU = new DBUtil())
                                {
                                    dbU.Establish_DB_Connection();

                                    // The new address must be unused in both tables, so one
                                    // address never names both a main device and an attached
                                    // device.
                                    sql = "SELECT * FROM MainDevices WHERE IPAddress=@ipaddress";
                                    dbU.Establish_DB_Command(sql);
                                    dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", deviceIP);
                                    using (DataTable result = dbU.Get_DataTable())
                                    {
                                        sql = "SELECT * FROM ConnectedDevices WHERE IPAddress=@ipaddress";
                                        dbU.Establish_DB_Command(sql);
                                        dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", deviceIP);

                                        using (DataTable result2 = dbU.Get_DataTable())
                                        {
                                            if ((result.Rows.Count > 0 || result2.Rows.Count > 0) && (IsAdding || deviceIP != DeviceToEditIP))
                                            {
                                                IsIPError = true;
                                                DeviceErrorMessage = "A device with this IP address already exists. Please enter a different address.";
                                                // Each early return calls Close_DB_Connection before
                                                // leaving the using block, matching the normal exit
                                                // at the end of the save.
                                                dbU.Close_DB_Connection();
                                                return;
                                            }
                                        }
                                    }

                                    if (IsAdding)
                                    {
                                        if (MainDeviceCheck)
                                        {
                                            // A new main device's name must be unique across
                                            // MainDevices; attached device names are not compared
                                            // here.
                                            sql = "SELECT * FROM MainDevices WHERE Name=@name";
                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@name", NewDeviceName);

                                            using (DataTable result = dbU.Get_DataTable())
                                            {
                                                if (result.Rows.Count > 0)
                                                {
                                                    IsDeviceNameError = true;
                                                    DeviceErrorMessage = "A main device with this name already exist. Please choose a different name.";
                                                    dbU.Close_DB_Connection();
                                                    return;
                                                }
                                            }

                                            // A new device starts with an empty MapName.
                                            sql = "INSERT INTO MainDevices (Name, IPAddress, Username, Password, DeviceType, MapName) VALUES (@name, @ipaddress, @username, @password, @devicetype, @noname)";

                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@name", NewDeviceName);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", deviceIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@username", NewUsername);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@password", NewPassword);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@devicetype", convDevice);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@noname", "");

                                            dbU.Execute_SQL();
                                        }
                                        else
                                        {
                                            // The parent is chosen by name from the list, so its
                                            // address is looked up again here; if no main device
                                            // has that name, the save stops.
                                            sql = "SELECT IPAddress FROM MainDevices WHERE Name=@mainname";
                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@mainname", NewMainDevice.Key.ToString());
                                            using (DataTable result = dbU.Get_DataTable())
                                            {
                                                if (result.Rows.Count > 0)
                                                {
                                                    parentIP = (String)result.Rows[0]["IPAddress"];
                                                }
                                                else
                                                {
                                                    IsMainDeviceError = true;
                                                    DeviceErrorMessage = "Could not find MainDevice. Please try again.";
                                                    dbU.Close_DB_Connection();
                                                    return;
                                                }
                                            }

                                            // Attached device names only need to be unique among
                                            // devices with the same parent, so the same name under
                                            // two different main devices is allowed.
                                            sql = "SELECT * FROM ConnectedDevices WHERE Name=@name AND ParentIP=@parentIP";
                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@parentIP", parentIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@name", NewDeviceName);

                                            using (DataTable result = dbU.Get_DataTable())
                                            {
                                                if (result.Rows.Count > 0)
                                                {
                                                    IsDeviceNameError = true;
                                                    DeviceErrorMessage = "A device with this name is already connected to the selected main device. Please choose a different name.";
                                                    dbU.Close_DB_Connection();
                                                    return;
                                                }
                                            }

                                            // ParentIP links the row to its main device by
                                            // address, and MainPort takes the port parsed during
                                            // validation.
                                            sql = "INSERT INTO ConnectedDevices (ParentIP, Name, IPAddress, Username, Password, DeviceType, MainPort, MapName) VALUES (@parentIP, @name, @ipaddress, @username, @password, @devicetype, @mainport, @noname)";

                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@parentIP", parentIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@name", NewDeviceName);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", deviceIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@username", NewUsername);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@password", NewPassword);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@devicetype", convDevice);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@mainport", portToNum);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@noname", "");

                                            dbU.Execute_SQL();
                                        }
                                    }
                                    else
                                    {
                                        if (MainDeviceCheck)
                                        {
                                            // The IPAddress<>@originalIP condition leaves out the
                                            // device's own row, so keeping an unchanged name does
                                            // not count as a clash.
                                            sql = "SELECT * FROM MainDevices WHERE Name=@name AND IPAddress<>@originalIP";
                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@name", NewDeviceName);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@originalIP", DeviceToEditIP);

                                            using (DataTable result = dbU.Get_DataTable())
                                            {
                                                if (result.Rows.Count > 0)
                                                {
                                                    IsDeviceNameError = true;
                                                    DeviceErrorMessage = "A main device with this name already exist. Please choose a different name.";
                                                    dbU.Close_DB_Connection();
                                                    return;
                                                }
                                            }

                                            // An attached device made a main device is moved
                                            // into MainDevices first, so the update below finds
                                            // it. For a main device these match no row.
                                            sql = "INSERT INTO MainDevices (Name, IPAddress, Username, Password, DeviceType, MapName) SELECT Name, IPAddress, Username, Password, DeviceType, MapName FROM ConnectedDevices WHERE IPAddress=@originalIP";
                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@originalIP", DeviceToEditIP);
                                            dbU.Execute_SQL();

                                            // Runs after the copy into MainDevices exists;
                                            // MainPort and ParentIP are not carried over to the
                                            // main device row.
                                            sql = "DELETE FROM ConnectedDevices WHERE IPAddress=@originalIP";
                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@originalIP", DeviceToEditIP);
                                            dbU.Execute_SQL();

                                            // Matches by the original address so the row is found
                                            // even when the IP fields changed; MapName keeps its
                                            // stored value.
                                            sql = "UPDATE MainDevices SET Name=@name, IPAddress=@ipaddress, Username=@username, Password=@password, DeviceType=@devicetype WHERE IPAddress=@originalIP";

                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@name", NewDeviceName);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", deviceIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@username", NewUsername);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@password", NewPassword);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@devicetype", convDevice);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@originalIP", DeviceToEditIP);

                                            dbU.Execute_SQL();

                                            // Attached devices point to their parent by address,
                                            // so when a main device's IP changes, every child row
                                            // follows it to the new address; with an unchanged IP
                                            // this rewrites the same value.
                                            sql = "UPDATE ConnectedDevices SET ParentIP=@parentIP WHERE ParentIP=@originalIP";

                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@parentIP", deviceIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@originalIP", DeviceToEditIP);

                                            dbU.Execute_SQL();
                                        }
                                        else
                                        {
                                            // Same parent lookup by name as in add mode, stopping
                                            // if the chosen main device is no longer found.
                                            sql = "SELECT IPAddress FROM MainDevices WHERE Name=@mainname";
                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@mainname", NewMainDevice.Key.ToString());
                                            using (DataTable result = dbU.Get_DataTable())
                                            {
                                                if (result.Rows.Count > 0)
                                                {
                                                    parentIP = (String)result.Rows[0]["IPAddress"];
                                                }
                                                else
                                                {
                                                    IsMainDeviceError = true;
                                                    DeviceErrorMessage = "Could not find MainDevice. Please try again.";
                                                    dbU.Close_DB_Connection();
                                                    return;
                                                }
                                            }

                                            // Same per-parent name rule as in add mode, with the
                                            // device's own row left out by its original address.
                                            sql = "SELECT * FROM ConnectedDevices WHERE Name=@name AND ParentIP=@parentIP AND IPAddress<>@originalIP";
                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@parentIP", parentIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@name", NewDeviceName);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@originalIP", DeviceToEditIP);

                                            using (DataTable result = dbU.Get_DataTable())
                                            {
                                                if (result.Rows.Count > 0)
                                                {
                                                    IsDeviceNameError = true;
                                                    DeviceErrorMessage = "A device with this name is already connected to the selected main device. Please choose a different name.";
                                                    dbU.Close_DB_Connection();
                                                    return;
                                                }
                                            }

                                            // Rewrites every editable column, ParentIP included,
                                            // so choosing a different main device moves the device
                                            // under it; the row is found by its original address.
                                            sql = "UPDATE ConnectedDevices SET ParentIP=@parentIP, Name=@name, IPAddress=@ipaddress, Username=@username, Password=@password, DeviceType=@devicetype, MainPort=@mainport WHERE IPAddress=@originalIP";

                                            dbU.Establish_DB_Command(sql);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@parentIP", parentIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@name", NewDeviceName);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@ipaddress", deviceIP);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@username", NewUsername);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@password", NewPassword);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@devicetype", convDevice);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@mainport", portToNum);
                                            dbU.CmdToExecute.Parameters.AddWithValue("@originalIP", DeviceToEditIP);

                                            dbU.Execute_SQL();
                                        }
                                    }

                            
                                    dbU.Close_DB_Connection();
                                }
                                

                                // Navigation happens only after a completed write, so any failed
                                // check above keeps the user on the form with their input intact.
                                ChangePageBack(null);
                            }


                        }
                    }
                    }
            }
            
        }

        /// <summary>
        /// Called through DeviceNameFocus; it lowers only its own flag, but because
        /// DeviceErrorMessage is shared it blanks whatever text was last set, and other flags stay
        /// as they are.
        /// </summary>
        public void DeviceNameChanging(object parameter)
        {
            if (IsDeviceNameError)
            {
                IsDeviceNameError = false;
                DeviceErrorMessage = "";
            }
        }

        /// <summary>
        /// The four octet fields share this one flag, so a focus on any of them clears an IP error.
        /// </summary>
        public void DeviceIPChanging(object parameter)
        {
            if (IsIPError)
            {
                IsIPError = false;
                DeviceErrorMessage = "";
            }
        }

        /// <summary>
        /// Follows the same pattern for the username flag set by the format check.
        /// </summary>
        public void UsernameChanging(object parameter)
        {
            if(IsUsernameError)
            {
                IsUsernameError = false;
                DeviceErrorMessage = "";
            }
        }

        public void PasswordChanging(object parameter)
        {
            if(IsPasswordError)
            {
                IsPasswordError = false;
                DeviceErrorMessage = "";
            }
        }

        /// <summary>
        /// Also clears the flag raised when the type could not be converted to text, since both
        /// cases use IsDeviceTypeError.
        /// </summary>
        public void DeviceTypeChanging(object parameter)
        {
            if(IsDeviceTypeError)
            {
                IsDeviceTypeError = false;
                DeviceErrorMessage = "";
            }
        }

        public void MainDeviceCheckChanging(object parameter)
        {
            
        }

        /// <summary>
        /// Clears the flag raised both when no main device was chosen and when the chosen one could
        /// not be found by name.
        /// </summary>
        public void MainDeviceChanging(object parameter)
        {
            if(IsMainDeviceError)
            {
                IsMainDeviceError = false;
                DeviceErrorMessage = "";
            }
        }

        /// <summary>
        /// Clears the flag set when NewPort fails to parse or is negative.
        /// </summary>
        public void NewPortChanging(object parameter)
        {
            if(IsPortError)
            {
                IsPortError = false;
                DeviceErrorMessage = "";
            }
        }

        /// <summary>
        /// The command properties, IsAdding and DeviceToEditIP assign their fields directly, while
        /// the form values and flags go through SetField.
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

        public ICommand DeviceButtonPress
        {
            get
            {
                return deviceButtonPress;
            }

            set
            {
                deviceButtonPress = value;
            }
        }

        /// <summary>
        /// Submit button caption, set to "Add Device" or "Edit Device" by LoadViewModel depending
        /// on the mode.
        /// </summary>
        public String ButtonText
        {
            get
            {
                return buttonText;
            }

            set
            {
                SetField(ref buttonText, value);
            }
        }

        /// <summary>
        /// The text changes with each failed check, and any focus handler whose flag is set blanks
        /// it.
        /// </summary>
        public String DeviceErrorMessage
        {
            get
            {
                return deviceErrorMessage;
            }

            set
            {
                SetField(ref deviceErrorMessage, value);
            }
        }

        /// <summary>
        /// Uniqueness depends on the branch: across all of MainDevices for a main device, or among
        /// siblings under the same parent for an attached device.
        /// </summary>
        public String NewDeviceName
        {
            get
            {
                return newDeviceName;
            }

            set
            {
                SetField(ref newDeviceName, value);
            }
        }

        public Boolean IsDeviceNameError
        {
            get
            {
                return isDeviceNameError;
            }

            set
            {
                SetField(ref isDeviceNameError, value);
            }
        }

        public ICommand DeviceNameFocus
        {
            get
            {
                return deviceNameFocus;
            }

            set
            {
                deviceNameFocus = value;
            }
        }

        /// <summary>
        /// The address is held as four separate octet strings, joined with dots only when saving
        /// and split on dots when loading.
        /// </summary>
        public String NewDeviceIP0
        {
            get
            {
                return newDeviceIP0;
            }

            set
            {
                SetField(ref newDeviceIP0, value);
            }
        }

        public String NewDeviceIP1
        {
            get
            {
                return newDeviceIP1;
            }

            set
            {
                SetField(ref newDeviceIP1, value);
            }
        }

        public String NewDeviceIP2
        {
            get
            {
                return newDeviceIP2;
            }

            set
            {
                SetField(ref newDeviceIP2, value);
            }
        }

        public String NewDeviceIP3
        {
            get
            {
                return newDeviceIP3;
            }

            set
            {
                SetField(ref newDeviceIP3, value);
            }
        }

        public Boolean IsIPError
        {
            get
            {
                return isIPError;
            }

            set
            {
                SetField(ref isIPError, value);
            }
        }

        public ICommand DeviceIPFocus
        {
            get
            {
                return deviceIPFocus;
            }

            set
            {
                deviceIPFocus = value;
            }
        }

        /// <summary>
        /// Null or empty is accepted and saved as an empty string.
        /// </summary>
        public String NewUsername
        {
            get
            {
                return newUsername;
            }

            set
            {
                SetField(ref newUsername, value);
            }
        }

        public Boolean IsUsernameError
        {
            get
            {
                return isUsernameError;
            }

            set
            {
                SetField(ref isUsernameError, value);
            }
        }

        public ICommand UsernameFocus
        {
            get
            {
                return usernameFocus;
            }

            set
            {
                usernameFocus = value;
            }
        }

        /// <summary>
        /// Saved as entered, with null turned into ""; no validation applies.
        /// </summary>
        public String NewPassword
        {
            get
            {
                return newPassword;
            }

            set
            {
                SetField(ref newPassword, value);
            }
        }

        public Boolean IsPasswordError
        {
            get
            {
                return isPasswordError;
            }

            set
            {
                SetField(ref isPasswordError, value);
            }
        }

        public ICommand PasswordFocus
        {
            get
            {
                return passwordFocus;
            }

            set
            {
                passwordFocus = value;
            }
        }

        /// <summary>
        /// Integer form of the device type, mapped to and from the stored text by the two switches;
        /// 0 means none chosen.
        /// </summary>
        public int NewDeviceType
        {
            get
            {
                return newDeviceType;
            }

            set
            {
                SetField(ref newDeviceType, value);
            }
        }

        public Boolean IsDeviceTypeError
        {
            get
            {
                return isDeviceTypeError;
            }

            set
            {
                SetField(ref isDeviceTypeError, value);
            }
        }

        public ICommand DeviceTypeFocus
        {
            get
            {
                return deviceTypeFocus;
            }

            set
            {
                deviceTypeFocus = value;
            }
        }

        /// <summary>
        /// True sends the save down the MainDevices branches; false sends it down the
        /// ConnectedDevices branches, where a parent and a port are required.
        /// </summary>
        public Boolean MainDeviceCheck
        {
            get
            {
                return mainDeviceCheck;
            }

            set
            {
                SetField(ref mainDeviceCheck, value);
            }
        }

        /// <summary>
        /// Set true in add mode and when editing an attached device, and false when editing a
        /// device already in MainDevices.
        /// </summary>
        public Boolean CanMainDeviceCheck
        {
            get
            {
                return canMainDeviceCheck;
            }

            set
            {
                SetField(ref canMainDeviceCheck, value);
            }
        }

        public ICommand MainDeviceCheckClick
        {
            get
            {
                return mainDeviceCheckClick;
            }

            set
            {
                mainDeviceCheckClick = value;
            }
        }

        /// <summary>
        /// Replaced with a new list by each LoadViewModel call rather than cleared and refilled.
        /// </summary>
        public List<System.Collections.DictionaryEntry> MainDeviceList
        {
            get
            {
                return mainDeviceList;
            }

            set
            {
                SetField(ref mainDeviceList, value);
            }
        }

        /// <summary>
        /// Parent chosen for an attached device; only its Key, the name, is used when saving, and a
        /// null Value means nothing was chosen.
        /// </summary>
        public System.Collections.DictionaryEntry NewMainDevice
        {
            get
            {
                return newMainDevice;
            }

            set
            {
                SetField(ref newMainDevice, value);
            }
        }

        public Boolean IsMainDeviceError
        {
            get
            {
                return isMainDeviceError;
            }

            set
            {
                SetField(ref isMainDeviceError, value);
            }
        }

        public ICommand MainDeviceFocus
        {
            get
            {
                return mainDeviceFocus;
            }

            set
            {
                mainDeviceFocus = value;
            }
        }

        /// <summary>
        /// Kept as text and parsed only when saving, so invalid input can sit in the field until
        /// the save reports it.
        /// </summary>
        public String NewPort
        {
            get
            {
                return newPort;
            }

            set
            {
                SetField(ref newPort, value);
            }
        }

        public Boolean IsPortError
        {
            get
            {
                return isPortError;
            }

            set
            {
                SetField(ref isPortError, value);
            }
        }

        public ICommand NewPortFocus
        {
            get
            {
                return newPortFocus;
            }

            set
            {
                newPortFocus = value;
            }
        }

        /// <summary>
        /// Set from the mode argument in LoadViewModel and read throughout DeviceButtonEvent to
        /// choose between insert and update and to relax the IP clash check.
        /// </summary>
        public Boolean IsAdding
        {
            get
            {
                return isAdding;
            }

            set
            {
                isAdding = value;
            }
        }

        /// <summary>
        /// Set only in edit mode; DeviceButtonEvent compares it with the newly entered address so
        /// that saving with an unchanged IP is allowed.
        /// </summary>
        public string DeviceToEditIP
        {
            get
            {
                return deviceToEditIP;
            }

            set
            {
                deviceToEditIP = value;
            }
        }
    }
}
