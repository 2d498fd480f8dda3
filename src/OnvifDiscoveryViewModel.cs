/*
 * Finds network devices by one of two routes chosen by CurrentOption. With "ONVIF", a WS-Discovery
 * search collects the listen URIs of NetworkVideoTransmitter endpoints, and when it ends each
 * URI's host is sent an SSDP M-SEARCH; with "UPNP", the same request is broadcast. Replies on the
 * shared UdpClient are handled by chained RecvResponse callbacks on pool threads. These
 * deduplicate addresses under discoveredLock, read each device's description from its LOCATION
 * header and check the address against stored devices. Results are added to DeviceTable on the UI
 * dispatcher, and selecting a row enables Add Device.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using System.Windows.Input;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.ServiceModel.Discovery;
using System.Net.Sockets;
using System.Xml;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using System.Data.OleDb;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Linq;
using System.Text;

namespace HealthMonitor
{
    class OnvifDiscoveryViewModel : BaseViewModel
    {
        #region Properties
        private ICommand backButton;
        private ICommand addDevice;
        private bool canAddDevice;
        private ICommand findDevices;
        private bool canFindDevices;

        /// <summary>
        /// Listen URIs gathered from WS-Discovery replies, each stored once. The list is created in
        /// the constructor and not cleared in this class, so a later ONVIF search probes the URIs
        /// found by earlier searches as well.
        /// </summary>
        List<Uri> deviceURIs;
        /// <summary>
        /// The UDP socket shared by the UPnP broadcast, the unicast probes and every RecvResponse
        /// callback. A UPnP search replaces it, and a probe replaces it after it has been closed.
        /// </summary>
        UdpClient client;
        /// <summary>
        /// Addresses that have already replied in the current search; a fresh list is made on each
        /// button press, so deduplication covers one search only.
        /// </summary>
        List<string> discovered;
        /// <summary>
        /// Replies are handled on several pool threads at once, so each holds this lock while it
        /// checks and fills discovered.
        /// </summary>
        readonly object discoveredLock = new object();

        private ObservableCollection<DiscoveredDevice> deviceTable;

        /// <summary>
        /// Selects the search kind, "ONVIF" or "UPNP"; any other value makes Find Devices only
        /// clear the results.
        /// </summary>
        private string currentOption;
        private ICommand selectedDeviceChanged;
        private DiscoveredDevice selectedDevice;
        #endregion

        #region Constructors
        /// <summary>
        /// Find Devices is enabled from the start, and Add Device stays disabled until
        /// SelectedChanged sees a selection.
        /// </summary>
        public OnvifDiscoveryViewModel()
            : base()
        {
            this.BackButton = new RelayCommand(ChangePageBack, param => true);
            this.CanFindDevices = true;
            this.FindDevices = new RelayCommand(FindDevicesButtonPress, param => CanFindDevices);
            this.CanAddDevice = false;
            this.AddDevice = new RelayCommand(AddDevicesButtonPress, param => CanAddDevice);
            this.SelectedDeviceChanged = new RelayCommand(SelectedChanged, param => true);
            deviceURIs = new List<Uri>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Takes the user name and privilege from StringProperties indexes 0 and 1 and resets the
        /// search kind to ONVIF on every load.
        /// </summary>
        public override void LoadViewModel(ChangePageEventArgs args)
        {
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];
            this.CurrentOption = "ONVIF";
        }

        /// <summary>
        /// Clears the results, then starts one search without waiting for it: ONVIF results arrive
        /// through FindProgressChanged and FindCompleted, and UPnP replies arrive through
        /// RecvResponse.
        /// </summary>
        public void FindDevicesButtonPress(object param)
        {
            if (this.DeviceTable == null)
            {
                this.DeviceTable = new ObservableCollection<DiscoveredDevice>();
            }
            else
            {
                this.DeviceTable.Clear();
            }

            // A fresh list per search lets a device that replied in an earlier search be listed
            // again.
            discovered = new List<string>();

            if (this.CurrentOption == "ONVIF")
            {
                string typeName = "NetworkVideoTransmitter";
                string typeNamespace = "http://www.onvif.org/ver10/network/wsdl";
                // This DiscoveryClient is a local that hides the UdpClient field named client
                // inside this branch; the ONVIF search itself leaves the field alone.
                UdpDiscoveryEndpoint endpoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
                DiscoveryClient client = new DiscoveryClient(endpoint);

                FindCriteria finder = new FindCriteria();
                // Requests only endpoints advertising the ONVIF NetworkVideoTransmitter contract,
                // for five seconds, after which FindCompleted runs.
                finder.ContractTypeNames.Add(new XmlQualifiedName(typeName, typeNamespace));

                finder.Duration = TimeSpan.FromSeconds(5);
                finder.MaxResults = 10000000;
                client.FindCompleted +=
                 new EventHandler<FindCompletedEventArgs>(FindCompleted);
                client.FindProgressChanged +=
                 new EventHandler<FindProgressChangedEventArgs>(FindProgressChanged);
                client.FindAsync(finder);
            }
            else if (this.CurrentOption == "UPNP")
            {
                // The previous client is closed, releasing its socket and pending receive.
                if (client != null)
                {
                    client.Close();
                }
                // The M-SEARCH request asks for all services (ssdp:all) and goes to port 1900 of
                // the broadcast address, which needs EnableBroadcast set before the send.
                client = new UdpClient();
                try
                {
                    var requestData = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST:239.255.255.250:1900\r\nMAN:\"ssdp:discover\"\r\nST:ssdp:all\r\nMX:3\r\n\r\n");
                    client.EnableBroadcast = true;
                    client.Send(requestData, requestData.Length, new IPEndPoint(IPAddress.Parse("255.255.255.255"), 1900));
                    // No state is passed, so a failed receive on this path lists nothing; only
                    // unicast probes pass an address.
                    client.BeginReceive(new AsyncCallback(RecvResponse), null);
                }
                catch
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Completes one receive on the shared client. On success it starts the next receive before
        /// doing any work, so later replies keep arriving. On failure it tries to start another
        /// receive and, when the receive came from a unicast probe, lists that address as Unknown.
        /// </summary>
        private void RecvResponse(IAsyncResult res)
        {
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            byte[] received;
            try
            {
                received = client.EndReceive(res, ref RemoteIpEndPoint);
            }
            catch
            {
                received = new byte[0];
                try
                {
                    client.BeginReceive(new AsyncCallback(RecvResponse), null);
                }
                catch
                {
                    // The shared client was closed after a failed probe, so no receive can start
                    // on it; the probed host is still listed below.
                }
                // AsyncState is the IPAddress that GetDeviceInfo passed, so a failed probe still
                // yields a row with Device "Unknown" and the probed address. The row is marked
                // InLibrary and named when MainDevices or ConnectedDevices holds that address.
                if (res.AsyncState != null)
                {
                    DiscoveredDevice dev = new DiscoveredDevice("Unknown", res.AsyncState.ToString(), false, "");
                    using (var db = new DBUtil())
                    {
                        db.Establish_DB_Connection();
                        String cmdString = "SELECT Name FROM (SELECT Name, IPAddress FROM MainDevices UNION ALL SELECT Name, IPAddress FROM ConnectedDevices) a WHERE IPAddress = @ipadd";
                        db.Establish_DB_Command(cmdString);
                        db.CmdToExecute.Parameters.AddWithValue("@ipadd", res.AsyncState.ToString());
                        using (DataTable dtip = db.Get_DataTable())
                        {
                            if (dtip.Rows.Count > 0)
                            {
                                dev.InLibrary = true;
                                dev.Name = dtip.Rows[0]["Name"].ToString();
                            }
                        }
                        db.Close_DB_Connection();
                    }
                    // The callback runs on a pool thread, and a bound ObservableCollection must
                    // change on the UI thread, so the add is marshalled to the dispatcher and
                    // waits for it.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DeviceTable.Add(dev);
                    }));
                }
            }
            if (received.Length != 0)
            {
                // Re-armed before processing; a pool thread may then run RecvResponse for the next
                // reply at once, so the work below holds discoveredLock, which also makes replies
                // process one at a time.
                client.BeginReceive(new AsyncCallback(RecvResponse), null);
                lock (discoveredLock)
                {
                    // Only the first reply from each address in a search is examined; a later
                    // reply from the same host is dropped even when the first was not a 200
                    // response.
                    if (!discovered.Contains(RemoteIpEndPoint.Address.ToString()))
                    {
                        discovered.Add(RemoteIpEndPoint.Address.ToString());
                        var resStr = Encoding.ASCII.GetString(received);
                        // Splitting on '\n' leaves the '\r' in place, so the status line must
                        // match exactly, including version and letter case.
                        if (resStr.Split('\n')[0].Equals("HTTP/1.1 200 OK\r"))
                        {
                            resStr = resStr.Replace("HTTP/1.1 200 OK" + "\r\n", "");
                            // Header names are matched in any letter case, as HTTP allows.
                            var headerData = resStr.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(part => part.Split(new[] { ':' }, 2))
                                .Where(split => split.Length == 2)
                                .GroupBy(split => split[0], StringComparer.OrdinalIgnoreCase)
                                .ToDictionary(group => group.Key, group => group.First()[1], StringComparer.OrdinalIgnoreCase);
                            // A line "Location: <url>" gives the key "Location" and a value that
                            // keeps its leading space, which is stripped below; lines without a
                            // colon are dropped, and a repeated header keeps its first value.
                            if (headerData.ContainsKey("LOCATION"))
                            {
                                DiscoveredDevice dev = new DiscoveredDevice("", "", false, "");
                                try
                                {
                                    XmlDocument description = new XmlDocument();
                                    // While loading, no external resources are resolved and DTDs
                                    // are skipped, so the description comes from the fetched
                                    // document alone.
                                    description.XmlResolver = null;
                                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                                    readerSettings.DtdProcessing = DtdProcessing.Ignore;
                                    Uri location;
                                    // Removes spaces and fetches only absolute http or https
                                    // locations; anything else throws into the catch, which lists
                                    // the device as Unknown.
                                    if (!Uri.TryCreate(headerData["LOCATION"].Replace(" ", ""), UriKind.Absolute, out location)
                                        || (location.Scheme != Uri.UriSchemeHttp && location.Scheme != Uri.UriSchemeHttps))
                                    {
                                        throw new UriFormatException();
                                    }
                                    // The description is fetched synchronously while
                                    // discoveredLock is held, so a slow host delays every other
                                    // reply.
                                    using (XmlReader reader = XmlReader.Create(location.AbsoluteUri, readerSettings))
                                    {
                                        description.Load(reader);
                                    }
                                    // Reads root/device/modelDescription by element name; a
                                    // missing element makes the indexer chain throw, which also
                                    // ends in the Unknown entry.
                                    dev.Device = description["root"]["device"]["modelDescription"].InnerText;
                                    dev.IPAddress = RemoteIpEndPoint.Address.ToString();
                                }
                                catch
                                {
                                    dev.Device = "Unknown";
                                    dev.IPAddress = RemoteIpEndPoint.Address.ToString();
                                }
                                // The same library lookup as on the failed-probe path: the first
                                // Name stored for this address across MainDevices and
                                // ConnectedDevices.
                                using (var db = new DBUtil())
                                {
                                    db.Establish_DB_Connection();
                                    String cmdString = "SELECT Name FROM (SELECT Name, IPAddress FROM MainDevices UNION ALL SELECT Name, IPAddress FROM ConnectedDevices) a WHERE IPAddress = @ipadd";
                                    db.Establish_DB_Command(cmdString);
                                    db.CmdToExecute.Parameters.AddWithValue("@ipadd", RemoteIpEndPoint.Address.ToString());
                                    using (DataTable dtip = db.Get_DataTable())
                                    {
                                        if (dtip.Rows.Count > 0)
                                        {
                                            dev.InLibrary = true;
                                            dev.Name = dtip.Rows[0]["Name"].ToString();
                                        }
                                    }
                                    db.Close_DB_Connection();
                                }
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    DeviceTable.Add(dev);
                                })); 
                            }
                        }
                    }
                }
            }
        }

        public void AddDevicesButtonPress(object param)
        {
        }

        /// <summary>
        /// Runs when the ONVIF search ends and probes each collected URI one after another; each
        /// probe may block on a DNS lookup.
        /// </summary>
        private void FindCompleted(object sender, FindCompletedEventArgs e)
        {
            foreach (Uri URI in deviceURIs)
            {
                GetDeviceInfo(URI);
            }
        }
        public void SelectedChanged(object param)
        {
            // Expects the selected rows as the DiscoveredDevice items that DeviceTable holds. An
            // empty or null selection disables adding.
            System.Collections.Generic.IList<object> items = param as System.Collections.Generic.IList<object>;
            if(items == null || items.Count == 0)
            {
                this.CanAddDevice = false;
            }
            else
            {
                CanAddDevice = true;
                // Only the first selected item is used, and it is copied so that SelectedDevice
                // does not share the object shown in DeviceTable.
                DiscoveredDevice selected = items[0] as DiscoveredDevice;
                this.SelectedDevice = new DiscoveredDevice(selected.Device, selected.IPAddress, selected.InLibrary, selected.Name);
            }
        }

        /// <summary>
        /// Sends the SSDP M-SEARCH request to port 1900 of one ONVIF endpoint's host, then starts a
        /// receive that carries that host's address as its state.
        /// </summary>
        private void GetDeviceInfo(Uri uri)
        {
            // A client closed after an earlier failed probe is replaced, so this probe is still
            // sent.
            if (client == null || client.Client == null)
            {
                client = new UdpClient();
            }
            try
            {
                byte[] requestData = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST:239.255.255.250:1900\r\nMAN:\"ssdp:discover\"\r\nST:ssdp:all\r\nMX:3\r\n\r\n");
                client.EnableBroadcast = true;
                IPAddress IP;
                // IP literals are parsed directly; a DNS name is used only when it resolves to
                // exactly one address, and other host types are skipped.
                if (uri.HostNameType == UriHostNameType.IPv4 || uri.HostNameType == UriHostNameType.IPv6)
                {
                    IP = IPAddress.Parse(uri.Host);
                }
                else if (uri.HostNameType == UriHostNameType.Dns)
                {
                    IPAddress[] IPs = Dns.GetHostAddresses(uri.Host);
                    if (IPs.Length != 1)
                    {
                        return;
                    }
                    IP = IPs[0];
                }
                else
                {
                    return;
                }
                if (IsLocalHost(IP.ToString()) || IP.ToString() == "0.0.0.0")
                {
                    return;
                }

                client.Send(requestData, requestData.Length, new IPEndPoint(IP, 1900));

                // Each probe starts another receive on the same client, so several receives can be
                // pending at once.
                client.BeginReceive(new AsyncCallback(RecvResponse), IP);
            }
            catch
            {
                // After this, the shared client is closed, and the next probe replaces it.
                client.Close();
            }
        }
        /// <summary>
        /// True when any address of the given name or literal is a loopback address or equals an
        /// address of this machine's own host name; empty input and any resolution error give
        /// false.
        /// </summary>
        public static bool IsLocalHost(string hostNameOrAddress)
        {
            if (string.IsNullOrEmpty(hostNameOrAddress))
                return false;
            try
            {
                // get host IP addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(hostNameOrAddress);
                // get local IP addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // check if any host IP equals to any local IP or to localhost
                foreach (IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP))
                        return true;
                    // is local address
                    foreach (IPAddress localIP in localIPs)
                    {
                        if (hostIP.Equals(localIP))
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Runs once for each endpoint found; its listen URIs are appended unless an equal URI is
        /// already held, which is a linear check on the list.
        /// </summary>
        private void FindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            foreach (Uri uri in e.EndpointDiscoveryMetadata.ListenUris)
            {
                if (!deviceURIs.Contains(uri))
                {
                    deviceURIs.Add(uri);
                }
            }
        }

        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(Intro);
            args.StringProperties = new String[2] { Username, Privilege };
            this.OnChangePage(args);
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
        public ICommand FindDevices
        {
            get
            {
                return findDevices;
            }
            set
            {
                findDevices = value;
            }
        }
        /// <summary>
        /// This and CanAddDevice are plain flags that the commands read through their can-execute
        /// lambdas; setting them raises no property-change notification.
        /// </summary>
        public bool CanFindDevices
        {
            get
            {
                return canFindDevices;
            }
            set
            {
                canFindDevices = value;
            }
        }
        public ICommand AddDevice
        {
            get
            {
                return addDevice;
            }
            set
            {
                addDevice = value;
            }
        }
        public bool CanAddDevice
        {
            get
            {
                return canAddDevice;
            }
            set
            {
                canAddDevice = value;
            }
        }
        /// <summary>
        /// Every add, remove or clear on the collection also raises a DeviceTable notification; a
        /// null value is stored without a handler.
        /// </summary>
        public ObservableCollection<DiscoveredDevice> DeviceTable
        {
            get
            {
                return deviceTable;
            }
            set
            {
                SetField(ref deviceTable, value, "DeviceTable");
                if (value == null)
                    return;
                this.DeviceTable.CollectionChanged += (sender, e) => { OnPropertyChanged("DeviceTable"); };
            }
        }
        public string CurrentOption
        {
            get
            {
                return currentOption;
            }
            set
            {
                this.SetField(ref currentOption, value, "CurrentOption");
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
        /// <summary>
        /// Set by SelectedChanged to a copy of the first selected row; setting it raises no
        /// notification.
        /// </summary>
        public DiscoveredDevice SelectedDevice
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                selectedDevice = value;
            }
        }
        #endregion
    }
}
