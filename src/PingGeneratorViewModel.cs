/*
 * Backs a page for managing scheduled ping tests and running one-off pings. LoadViewModel has to
 * run before the page is used. It sets the user name and privilege, fills DeviceList from the
 * Devices table, stores the callbacks the caller passes in, and seeds the entry fields. The
 * commands built in the constructor send each button press to a handler. The handlers parse the
 * text fields, check their ranges and look up addresses in the database. They then either build a
 * PingTest that goes to the add callback, or ping a target directly and append the output to
 * PingResult. Start/stop and remove work on the test selected from ActiveTests.
 */
using HealthMonitor.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace HealthMonitor
{
    class PingGeneratorViewModel : BaseViewModel
    {
        private ICommand backButton;
        private ObservableCollection<string> deviceList;
        private ICommand selectedDeviceChanged;
        private string selectedDevice;
        private int pingLength;
        private string ipAddress;
        private string pingCount;
        private string interval;
        private string timeout;
        private ICommand addTestButton;
        private bool canAddTestButton;
        private ICommand individualButton;
        private bool canRunPingTest;
        private string pingResult;
        private object selectedTest;
        private ICommand selectedTestChanged;
        private ICommand startStopButton;
        private bool canStartStopButton;
        private ICommand removeTestButton;
        private bool canRemoveTestButton;
        private Action refreshPings;
        private Action<object> manageAlertReference;
        private Action<PingTest> removePingTestReference;
        private Action<PingTest> addPingTestReference;
        private Func<string, bool> freeRunRespondReference;
        /// <summary>
        /// When true, individual pings are sent with DontFragment cleared; the constructor turns it
        /// on.
        /// </summary>
        private bool _fragmentPackets;
        /// <summary>
        /// Packet size in bytes for the individual ping. It is nullable so that an empty entry can
        /// be detected and reset to 64 in IndividualButtonPressed.
        /// </summary>
        private int? _pingQuantity;
        private ObservableCollection<PingTest> activeTests;
        /// <summary>
        /// Packet sizes for scheduled tests, indexed by PingLength; for example, PingLength 3 gives
        /// 512-byte packets. Only indexes 0 through 6 exist.
        /// </summary>
        private List<int> Lengths = new int[] { 64, 128, 256, 512, 1024, 1518, 9600 }.ToList();

        /// <summary>
        /// Guards Dispose(bool) so the cleanup below runs only once.
        /// </summary>
        private bool disposed = false;
        private String _pingDest = "";

        /// <summary>
        /// The can-execute lambdas read their flags each time the command is queried. The flags
        /// start true here, but LoadViewModel resets all four from the user's privilege.
        /// </summary>
        public PingGeneratorViewModel() : base() 
        {
            BackButton = new RelayCommand(ChangePageBack, param => true);
            SelectedDeviceChanged = new RelayCommand(OnSelectedDeviceChanged, param => true);
            CanAddTestButton = true;
            AddTestButton = new RelayCommand(AddTestButtonPressed, param => CanAddTestButton);
            CanRunPingTest = true;
            IndividualButton = new RelayCommand(IndividualButtonPressed, param => CanRunPingTest);
            SelectedTestChanged = new RelayCommand(OnSelectedTestChanged, param => true);
            CanStartStopButton = true;
            StartStopButton = new RelayCommand(StartStopButtonPressed, param => CanStartStopButton);
            CanRemoveTestButton = true;
            RemoveTestButton = new RelayCommand(RemoveTestButtonPressed, param => CanRemoveTestButton);
            _fragmentPackets = true;
            _pingQuantity = 64;
        }

        /// <summary>
        /// The disposing argument is not consulted, so the finalizer and an explicit Dispose take
        /// the same path. After the first call the disposed flag makes later calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                BaseDispose();

                Lengths = null;

                backButton = null;
                deviceList = null;
                selectedDeviceChanged = null;
                selectedDevice = null;
                ipAddress = null;
                pingCount = null;
                interval = null;
                addTestButton = null;
                individualButton = null;
                pingResult = null;
                timeout = null;
                selectedTest = null;
                selectedTestChanged = null;
                startStopButton = null;
                removeTestButton = null;
                refreshPings = null;
                manageAlertReference = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose(false) again after
            // an explicit dispose.
            GC.SuppressFinalize(this);
        }

        ~PingGeneratorViewModel()
        {
            Dispose(false);
        }

        //INITIALIZE VIEW MODEL
        public void LoadViewModel(ChangePageEventArgs args, ObservableCollection<PingTest> activeTests, Action refreshTests, Action<Object> manageAlerts, 
            Action<PingTest> addPingTest, Action<PingTest> removePingTest, Func<String, bool> freeRunResponse)
        {
            // StringProperties carries the user name at index 0 and the privilege at index 1;
            // ChangePageBack sends them back in the same order.
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];

            // Only the privilege "admin", compared case-insensitively through ToLower, enables the
            // four action commands; any other value disables all of them.
            if (Privilege.ToLower() =="admin")
            {
                CanAddTestButton = true;
                CanStartStopButton = true;
                CanRemoveTestButton = true;
                CanRunPingTest = true;
            }
            else
            {
                CanAddTestButton = false;
                CanStartStopButton = false;
                CanRemoveTestButton = false;
                CanRunPingTest = false;
            }

            // A new collection is assigned through the property so that its setter attaches a
            // CollectionChanged handler; each Add below then raises a DeviceList change.
            DeviceList = new ObservableCollection<string>() ;

            using (DBUtil d = new DBUtil() )
            {
                d.Establish_DB_Connection();
                string cmd = "SELECT DeviceName FROM Devices";
                d.Establish_DB_Command(cmd);
                using (DataTable dt = d.Get_DataTable())
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Field<string> turns a DBNull name into a null entry.
                        DeviceList.Add(row.Field<string>("DeviceName"));
                    }
                }
                d.Close_DB_Connection();
            }
            // These callbacks belong to the caller. AddTestButtonPressed and
            // RemoveTestButtonPressed use them to change the shared test collection, and every new
            // PingTest receives the alert and free-run callbacks.
            refreshPings = refreshTests;
            RemovePingTestReference = removePingTest;
            AddPingTestReference = addPingTest;
            manageAlertReference = manageAlerts;
            freeRunRespondReference = freeRunResponse;
            ActiveTests = activeTests;
            // Defaults for the entry fields: timeout in milliseconds, number of pings, and
            // interval in seconds. They are set through the properties, so the page shows them.
            Timeout = "500";
            PingCount = "4";
            Interval = "180";
        }

        //Change Page Back
        public void ChangePageBack(object param)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(Intro);
            args.StringProperties = new string[] { Username, Privilege };

            OnChangePage(args);
        }


        //Commands

        public void OnSelectedDeviceChanged(object param)
        {
            // Clearing the selection leaves the last looked-up IPAddress in place.
            if (SelectedDevice == null) return;

            using (DBUtil d = new DBUtil())
            {
                d.Establish_DB_Connection();
                string cmd = "SELECT IPAddress FROM Devices WHERE DeviceName=@selname";
                d.Establish_DB_Command(cmd);
                d.CmdToExecute.Parameters.AddWithValue("@selname", SelectedDevice);
                using (DataTable dt = d.Get_DataTable())
                {
                    // If the device has no row, IPAddress keeps its previous value. If it has
                    // several rows, the first one wins.
                    if (dt.Rows.Count > 0)
                        IPAddress = dt.Rows[0].Field<string>("IPAddress");
                }
                d.Close_DB_Connection();
            }
        }

        /// <summary>
        /// Builds a PingTest for the selected device. It refuses the test if PingTests already
        /// holds a row for that device, or if the device's address is missing or its first part is
        /// "00". It then checks Timeout (1 to 4000 ms), Interval (15 to 1800 s) and PingCount (at
        /// most 20). Each rejection disposes the half-built test, which releases its timer. On
        /// success the timer starts and the test goes to the add callback, followed by a refresh.
        /// </summary>
        public void AddTestButtonPressed(object param)
        {
            if (string.IsNullOrEmpty(SelectedDevice))
            {
                MessageBox.Show("To add a ping test please select a device. IP addresses may only be used for " +
                    "the manual ping feature.", "No device Selected", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            int intervalSeconds, pingCnt, deviceTimeout;
            // The test is created before any checks, so every exit path below must dispose it.
            PingTest pTest = new PingTest(manageAlertReference, FreeRunRespondReference);
            pTest.TestName = SelectedDevice + " Test";
            pTest.Device = SelectedDevice;

            using (DBUtil d = new DBUtil())
            {
                d.Establish_DB_Connection();
                string cmd = "SELECT IPAddress FROM PingTests WHERE Device=@dev";
                d.Establish_DB_Command(cmd);
                d.CmdToExecute.Parameters.AddWithValue("@dev", SelectedDevice);
                // The duplicate check matches on device name, so each device can have at most one
                // stored test.
                using (DataTable dt = d.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {
                        MessageBox.Show("A ping test for this device already exists.", "Repeated device", MessageBoxButton.OK, MessageBoxImage.Error);
                        pTest.Dispose();
                        return;
                    }
                }
                cmd = "SELECT IPAddress FROM Devices WHERE DeviceName=@dev";
                d.Establish_DB_Command(cmd);
                d.CmdToExecute.Parameters.AddWithValue("@dev", SelectedDevice);
                using (DataTable dt = d.Get_DataTable())
                {
                    if (dt.Rows.Count > 0)
                    {
                        if (dt.Rows[0].Field<string>("IPAddress").Split('.')[0].Equals("00" ))
                        {
                            MessageBox.Show("Invalid IP Address, a test cannot be created.", "Invalid IP", MessageBoxButton.OK, MessageBoxImage.Error);
                            pTest.Dispose();
                            return;
                        }

                        pTest.IPAddress = dt.Rows[0].Field<string>("IPAddress");
                    }
                    else
                    {
                        // A device with no row in Devices ends the command without a message.
                        pTest.Dispose();
                        return;
                    }
                }
                d.Close_DB_Connection();
            }

            pTest.ErrorCount = 0;
            // Timeout is parsed first, but its range is checked only after Interval passes, so a
            // bad interval is reported before a bad timeout.
            if (!int.TryParse(Timeout, out deviceTimeout))
            {
                MessageBox.Show("Please enter a valid timeout between 1 and 4000ms.", "Ping Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                pTest.Dispose();
            }
            else if (!int.TryParse(Interval, out intervalSeconds))
            {
                MessageBox.Show("The interval entered is not valid. Please reenter a valid interval.",  "Ping Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                pTest.Dispose();
            }
            else if (intervalSeconds < 15 || intervalSeconds > 1800)
            {
                MessageBox.Show("Please enter an interval between 15 and 1800.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                pTest.Dispose();
            }
            else
            {
                pTest.Interval = intervalSeconds;
                if (deviceTimeout < 1 || deviceTimeout > 4000)
                {
                    MessageBox.Show("Please enter a timeout between 1 and 4000.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                    pTest.Dispose();
                }
                else
                {
                    pTest.DeviceTimeout = deviceTimeout;
                    if (!int.TryParse(PingCount, out pingCnt))
                    {
                        MessageBox.Show("The Ping Count entered is not valid. Please reenter a valid count.",  "Ping Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                        pTest.Dispose();
                    }
                    else if (pingCnt > 20)
                    {
                        MessageBox.Show("Ping Count cannot be greater than 20.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                        pTest.Dispose();
                    }
                    else
                    {
                        pTest.PingCount = pingCnt;
                        // PingLength is the index chosen on the page, not a byte count; an index
                        // outside 0 to 6 throws here.
                        pTest.PingLength = this.Lengths[PingLength];
                        // ActivateTimer starts the first round at once and then repeats every
                        // Interval seconds.
                        pTest.ActivateTimer();

                        this.AddPingTestReference(pTest);
                        this.refreshPings();
                    }
                }
            }
        }
        
        /// <summary>
        /// Pings the selected device, or the typed address when no device is selected, PingCount
        /// times with PingQuantity-byte packets, and appends one line per reply to PingResult. Each
        /// ping runs on a thread-pool task through Task.Run and is awaited before the next starts.
        /// The pings therefore go out in order while the UI thread stays free.
        /// </summary>
        public async void IndividualButtonPressed(object param)
        {
            int deviceTimeout, pingCnt;
            // Clearing first makes each run's output replace the previous run's output.
            this.PingResult = "";

            if (!int.TryParse(this.Timeout, out deviceTimeout))
            {
                MessageBox.Show("Please enter a valid number for the Ping Timeout.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (string.IsNullOrEmpty(PingCount) || !int.TryParse(PingCount, out pingCnt))
            {
                MessageBox.Show("Please enter a valid value for the Ping Count.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (deviceTimeout < 1 || deviceTimeout > 4000)
            {
                MessageBox.Show("Please enter a timeout between 1 and 4000.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (pingCnt > 20)
            {
                MessageBox.Show("Ping Count cannot be greater than 20.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // An empty size entry is reported and reset to 64. Because PingQuantity's setter
            // raises no notification, the change is raised by hand so the page shows the reset
            // value.
            if (!PingQuantity.HasValue)
            {
                MessageBox.Show("Ping Length must be between 32 and 10,000.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                PingQuantity = 64;
                OnPropertyChanged("PingQuantity");
                return;
            }
            if (PingQuantity < 32 || PingQuantity > 10000)
            {
                MessageBox.Show("Ping Length must be between 32 and 10,000.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The token is passed to Task.Run and checked after each Send; a cancelled task ends
            // the loop through the OperationCanceledException catch.
            CancellationTokenSource taskController = new CancellationTokenSource();
            CancellationToken token = taskController.Token;

            // This starting address is replaced either by TryParse of the typed text or by the
            // device's stored address below.
            IPAddress dest = new IPAddress(new byte[]{8,8,8,8});
            
            // A selected device takes precedence. The typed text is parsed only when no device is
            // selected, and the error shows only if that text is empty or not an address.
            if ( (this.SelectedDevice == null) &&(String.IsNullOrEmpty(this.IPAddress) || !System.Net.IPAddress.TryParse(this.IPAddress, out dest)))
            {
                MessageBox.Show(
                     "Please choose a device or enter a valid IP address for the ping.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            this.PingResult += "Individual Ping Test for device: ";

            using (Ping ping = new Ping())
            {
                // For a selected device the address is read from Devices again rather than taken
                // from the IPAddress field.
                if ( this.SelectedDevice != null)
                {
                    this.PingResult += this.SelectedDevice;
                    using (DBUtil db = new DBUtil())
                    {
                        db.Establish_DB_Connection();
                        string cmd = "SELECT IPAddress FROM Devices WHERE DeviceName = @dev";
                        db.Establish_DB_Command(cmd);
                        db.CmdToExecute.Parameters.AddWithValue("@dev", this.SelectedDevice);
                        using (DataTable dt = db.Get_DataTable())
                        {
                            if ( dt.Rows.Count <= 0 )
                            {
                                MessageBox.Show(
                                    "Could not find IP address of selected device. Please make sure your device library is properly configured.",
                                    "Error!", MessageBoxButton.OK, MessageBoxImage.Error );
                                return;
                            }

                            if ( !System.Net.IPAddress.TryParse(dt.Rows[0]["IPAddress"].ToString(), out dest))
                            {
                                MessageBox.Show(
                                    "Could not find a valid IP address for the selected device. Please make sure your device library is properly configured.",
                                    "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                        }
                        db.Close_DB_Connection();
                    }
                }
                else
                {
                    this.PingResult += dest.ToString();
                }
                if (dest.ToString().Split('.')[0].Equals("0"))
                {
                    MessageBox.Show("Invalid IP Address, unable to ping.", "Invalid IP", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The packet bytes are all zero; only their count matters.
                byte[] packet = new byte[this.PingQuantity.Value];
                PingResult += "\r\n\nPinging " + dest.ToString() + " with " + PingQuantity.Value + " bytes of data:";

                PingOptions pingOptions = new PingOptions();
                // FragmentPackets true means DontFragment false. With it false, a packet too large
                // for the path comes back as PacketTooBig, which is reported below.
                if ( this._fragmentPackets )
                {
                    pingOptions.DontFragment = false;
                }
                else
                    pingOptions.DontFragment = true;
                for(int i=0; i < pingCnt; i++)
                {
                    try
                    {
                        await Task.Run(() =>
                        {
                            // _pingDest holds the target text for DisplayReply, which has no other
                            // way to know the address.
                            this._pingDest = dest.ToString();
                            ping.PingCompleted += PingCompletedCallback;
                            // Send blocks this worker thread while it waits up to deviceTimeout
                            // milliseconds for a reply.
                            PingReply reply = ping.Send(dest, deviceTimeout, packet, pingOptions);
                            if (token.IsCancellationRequested)
                            {
                                return;
                            }
                            if (reply.Status == IPStatus.Success)
                            {
                                this.PingResult += "\r\nReply from " + dest.ToString() + ": bytes=" + this.PingQuantity.Value + " time=" +
                                    reply.RoundtripTime + "ms TTL=" + reply.Options.Ttl;
                            }
                            else if ( reply.Status == IPStatus.PacketTooBig )
                            {
                                // This status arises only when DontFragment is set, that is, when
                                // FragmentPackets is false.
                                this.PingResult += "\r\nPacket needs to be fragmented but DF set";
                            }
                            else
                            {
                                this.PingResult += "\r\nNo response from " + dest.ToString();
                            }
                        },token);
                        
                    }
                    catch (PingException)
                    {
                        // A PingException thrown inside the task comes out through the await here.
                        // A message is shown and the loop goes on to the next ping.
                        MessageBox.Show("Ping Error.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation stops the remaining pings, keeping what PingResult already
                        // holds.
                        break;
                    }
                    
                    
                }
            }

        }

        /// <summary>
        /// Expects UserState to be the AutoResetEvent supplied with an asynchronous send; the reply
        /// is passed to DisplayReply, which ignores a null reply.
        /// </summary>
        private void PingCompletedCallback(object sender, PingCompletedEventArgs e)
        {
            // If an error occurred, notify the user.
            if (e.Error != null)
            {
                MessageBox.Show("Ping Error.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                ((AutoResetEvent)e.UserState).Set();
            }

            DisplayReply(e.Reply);
            ((AutoResetEvent)e.UserState).Set();
        }
        /// <summary>
        /// Appends a reply line using _pingDest and the current PingQuantity. Any exception while
        /// formatting, such as a reply without Options, is written as a no-response line instead.
        /// </summary>
        public void DisplayReply( PingReply rep)
        {
            if (rep == null) return;

            try
            {
                this.PingResult += "\r\nReply from " + _pingDest + ": bytes=" + this.PingQuantity.Value + " time=" +
                                    rep.RoundtripTime + "ms TTL=" + rep.Options.Ttl;
            }
            catch (Exception)
            {
                this.PingResult += "\r\nNo response from " + _pingDest;
            }
        }

        /// <summary>
        /// The command exists for the page to bind to; the selected test is read directly from
        /// SelectedTest when a button is pressed.
        /// </summary>
        public void OnSelectedTestChanged(object param) { }

        /// <summary>
        /// Toggles the selected test's timer and records the new state in PingTests. The update
        /// matches on the test's IP address, so every row with that address gets the same IsActive
        /// value.
        /// </summary>
        public void StartStopButtonPressed(object param)
        {
            // SelectedTest is typed as object; null or anything that is not a PingTest makes the
            // command do nothing.
            PingTest pTest = this.SelectedTest as PingTest;
            if (pTest != null)
            {
                bool active;
                if (pTest.IsActive)
                {
                    pTest.DeactivateTimer();
                    active = false;
                }
                else
                {
                    pTest.ActivateTimer();
                    active = true;
                }

                using (DBUtil d = new DBUtil())
                {
                    d.Establish_DB_Connection();
                    string cmd = "UPDATE PingTests SET IsActive=@active WHERE IPAddress=@deviceIP";
                    d.Establish_DB_Command(cmd);
                    d.CmdToExecute.Parameters.AddWithValue("@active", active);
                    d.CmdToExecute.Parameters.AddWithValue("@deviceIP", pTest.IPAddress);
                    d.Execute_SQL();
                    d.Close_DB_Connection();
                }
            }
        }

        /// <summary>
        /// Hands the test to the remove callback first, then disposes it, which releases its timer,
        /// and refreshes the list.
        /// </summary>
        public void RemoveTestButtonPressed(object param)
        {
            PingTest pTest = this.SelectedTest as PingTest;
            if (pTest != null)
            {
                this.RemovePingTestReference(pTest);
                pTest.Dispose();
                this.refreshPings();
            }
        }


        //PROPERTIES
        
        public ICommand BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }
        
        public ObservableCollection<string> DeviceList
        {
            get
            {
                return deviceList;
            }
            set
            {
                // The handler is attached to each new collection, so additions and removals raise
                // a DeviceList change as well as the replacement itself.
                SetField(ref deviceList, value, "DeviceList");
                if (value != null)
                {
                    deviceList.CollectionChanged += (sender, args) =>
                    {
                        OnPropertyChanged("DeviceList");
                    };
                }
            }
        }

        public ICommand SelectedDeviceChanged
        {
            get { return selectedDeviceChanged; }
            set { selectedDeviceChanged = value; }
        }

        public string SelectedDevice
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                SetField(ref this.selectedDevice, value, "SelectedDevice");
            }
        }

        /// <summary>
        /// The index of the size chosen on the page, not a size; the default 0 selects 64 bytes.
        /// </summary>
        public int PingLength
        {
            get
            {
                return pingLength;
            }
            set
            {
                SetField(ref pingLength, value, "PingLength");
            }
        }

        public string IPAddress
        {
            get
            {
                return ipAddress;
            }
            set
            {
                SetField(ref this.ipAddress, value, "IPAddress");
            }
        }
        /// <summary>
        /// The entry fields are kept as the text typed; the command handlers parse them and check
        /// their ranges.
        /// </summary>
        public string PingCount
        {
            get
            {
                return pingCount;
            }
            set
            {
                this.SetField(ref this.pingCount, value, "PingCount");
            }
        }
        public string Interval
        {
            get
            {
                return interval;
            }
            set
            {
                this.SetField(ref this.interval, value, "Interval");
            }
        }

        public string Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                this.SetField(ref this.timeout, value, "Timeout");
            }
        }
        
        public ICommand AddTestButton
        {
            get { return addTestButton; }
            set { addTestButton = value; }
        }
        public ICommand IndividualButton
        {
            get { return individualButton; }
            set { individualButton = value; }
        }
        /// <summary>
        /// The individual-ping handlers build this up by repeated concatenation; each append goes
        /// through the setter.
        /// </summary>
        public string PingResult
        {
            get
            {
                return pingResult;
            }
            set
            {
                this.SetField(ref this.pingResult, value, "PingResult");
            }
        }

        /// <summary>
        /// The program's ping tests as handed to LoadViewModel; the page lists them.
        /// </summary>
        public ObservableCollection<PingTest> ActiveTests
        {
            get => activeTests;
            set => SetField(ref activeTests, value, "ActiveTests");
        }

        public object SelectedTest
        {
            get
            {
                return selectedTest;
            }
            set
            {
                this.SetField(ref this.selectedTest, value, "SelectedTest");
            }
        }

        public ICommand SelectedTestChanged
        {
            get { return selectedTestChanged; }
            set { selectedTestChanged = value; }
        }
        
        public ICommand StartStopButton
        {
            get { return startStopButton; }
            set { startStopButton = value; }
        }
        public ICommand RemoveTestButton
        {
            get { return removeTestButton; }
            set { removeTestButton = value; }
        }

        /// <summary>
        /// The setter raises no change notification, and the value is read only when an individual
        /// ping starts.
        /// </summary>
        public bool FragmentPackets
        {
            get => _fragmentPackets;
            set => _fragmentPackets = value;
        }

        /// <summary>
        /// These flags are read by the can-execute lambdas, and setting them raises no
        /// notification.
        /// </summary>
        public bool CanAddTestButton
        {
            get => canAddTestButton;
            set => canAddTestButton = value;
        }
        public bool CanStartStopButton
        {
            get => canStartStopButton;
            set => canStartStopButton = value;
        }

        public bool CanRemoveTestButton
        {
            get => canRemoveTestButton;
            set => canRemoveTestButton = value;
        }

        public bool CanRunPingTest
        {
            get => canRunPingTest;
            set => canRunPingTest = value;
        }

        /// <summary>
        /// The setter raises no change notification, which is why IndividualButtonPressed raises
        /// one itself after resetting the value.
        /// </summary>
        public int? PingQuantity
        {
            get => _pingQuantity;
            set => _pingQuantity = value;
        }

        /// <summary>
        /// Passed to each PingTest created by AddTestButtonPressed.
        /// </summary>
        public Func<String, bool> FreeRunRespondReference
        {
            get => freeRunRespondReference;
            set => freeRunRespondReference = value;
        }

        public Action<PingTest> RemovePingTestReference
        {
            get => removePingTestReference;
            set => removePingTestReference = value;
        }

        public Action<PingTest> AddPingTestReference
        {
            get => addPingTestReference;
            set => addPingTestReference = value;
        }
    }
}
