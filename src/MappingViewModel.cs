/*
 * Drives the map page: it reads saved maps and devices from the database, shows one map with its
 * placed device icons, lists devices that belong to no map, and writes placements back.
 * LoadViewModel must run before the page is used, because it creates the icon collections, checks
 * each map's image file, builds the circular map list and moves its cursor to the map shown. The
 * Previous, Next and Delete commands then work through that list, and each call to
 * LoadMapResources refills the placed icons from the database for the MapID property. The Clear
 * command and RemoveIconFromMap change placement only in memory until Save writes both icon lists
 * in one transaction. Each device is pinged on a worker thread, and an offline result is marked on
 * the UI dispatcher.
 */
namespace HealthMonitor
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Windows.Input;
    using System.IO;
    using System.Windows;

    using System.Windows.Threading;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Net.NetworkInformation;
    using System.Net;
    using MessageBox = System.Windows.MessageBox;

    /// <summary>
    /// Holds the page's command objects, their enable flags and the state of the map shown. Most
    /// enable flags are plain fields with no change notification, and each is read by its command's
    /// can-execute lambda.
    /// </summary>
    class MappingViewModel : BaseViewModel
    {
        
        #region Fields
        private ICommand backButton;
        private ICommand clearButton;
        private bool canClearButton;
        private ICommand saveMapButton;
        private bool canSaveMap;
        private ICommand newMapButton;
        private bool canNewMap;
        private ICommand previousButton;
        private bool canPreviousButton;
        private ICommand nextButton;
        private bool canNextButton;
        private ICommand deleteMapButton;
        private bool canDeleteMapButton;
        private string mapImageSource;
        private string mapName;
        /// <summary>
        /// ID of the map shown. It is matched against Map.MapID to position the list cursor,
        /// written to devices on save and used by DeleteMap. It is left at its old value when the
        /// Maps table is empty.
        /// </summary>
        private int mapID;
        private string iconImage;

        #region Icon Item Fields
        private bool isPlaced;
        #endregion

        #region Icon Fields
        /// <summary>
        /// Circular list of the usable maps, with its cursor kept on the map shown. Next and
        /// Previous wrap around its ends, and LoadViewModel replaces it on each load.
        /// </summary>
        private AwareLinkedList<Map> Maps;
        private ObservableCollection<IconData> unplacedIconList;
        private int mainIconCount;
        private string focusedIconIP;
        private ObservableCollection<IconData> placedIcons;
        private ICommand selectedIconChanged;
        private bool allowIconPlacement;
        /// <summary>
        /// Names of maps whose image file is missing and was not replaced. Entries are compared by
        /// MapName, so when one map is broken, every map with the same name is treated as broken
        /// too.
        /// </summary>
        private List<String> brokenMaps;
        #endregion

        #endregion

        /// <summary>
        /// Function reference to frree run respond
        /// </summary>
        private Func<string,bool> freeRunResponseReference;

        /// <summary>
        /// Set once by Dispose(bool), so later calls skip the clearing.
        /// </summary>
        private bool disposed = false;

        #region MappingViewModel Constructor
        /// <summary>
        /// Each command is created here with a can-execute lambda that reads its flag when queried,
        /// so changing a flag later changes the command without building a new one. Previous and
        /// Next start disabled until LoadViewModel finds more than one usable map.
        /// </summary>
        public MappingViewModel()
        {
            // ----------------------------------------
            // Initialize commands
            // ----------------------------------------
            BackButton = new RelayCommand(ChangePageBack, param => true);

            // Clear, New, Save and Delete start enabled here. LoadViewModel then sets all four
            // from the privilege.
            CanClearButton = true;
            ClearButton = new RelayCommand(ClearButtonPressed, param => CanClearButton);

            CanNewMap = true;
            NewMapButton = new RelayCommand(ChangePageToMapSelect, param => CanNewMap);

            CanSaveMap = true;
            SaveMapButton = new RelayCommand(SaveMapButtonPressed, param => CanSaveMap);

            SelectedIconChanged = new RelayCommand(ReloadIconList, param => true);

            CanPreviousButton = false;
            PreviousButton = new RelayCommand(NavigatePrevious, param => CanPreviousButton);

            CanNextButton = false;
            NextButton = new RelayCommand(NavigateNext, param => CanNextButton);

            CanDeleteMapButton = true;
            DeleteMapButton = new RelayCommand(DeleteMap, param => this.CanDeleteMapButton);
            // ----------------------------------------
            Maps = new AwareLinkedList<Map>(new LinkedList<Map>());

            AllowIconPlacement = false;

            brokenMaps = new List<string>();
            
        }
        #endregion

        /// <summary>
        /// The body runs once, guarded by disposed. The field clearing sits outside the disposing
        /// check, so it runs for both Dispose() and the finalizer. Maps.Dispose clears the linked
        /// list built in LoadViewModel. The icon collections are emptied before their fields are
        /// dropped, which fires their CollectionChanged handlers.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // dispose

                    // ----
                }

                // call base
                base.BaseDispose();

                // nul all fields
                backButton = null;
                clearButton = null;
                saveMapButton = null;
                newMapButton = null;
                previousButton = null;
                nextButton = null;
                deleteMapButton = null;
                mapImageSource = null;
                mapName = null;
                iconImage = null;
                if (Maps != null) { Maps.Dispose(); }
                if (UnplacedIconList != null) { unplacedIconList.Clear(); }
                unplacedIconList = null;
                focusedIconIP = null;
                if (PlacedIcons != null) { placedIcons.Clear(); }
                placedIcons = null;
                selectedIconChanged = null;

                // set disposed
                disposed = true;
            }

            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~MappingViewModel()
        {
            Dispose(false);
        }
        #region Load View Model Data
        /// <summary>
        /// Loads the welcome view, call by intro view model when the page is changed
        /// </summary>
        /// <param name="args"></param>
        public void LoadViewModel(ChangePageEventArgs args, Func<string,bool> freeRunResponse)
        {
            #region Init user and priv
            // StringProperties must hold the user name at index 0 and the privilege at index 1. A
            // shorter array throws IndexOutOfRangeException before anything else loads.
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];

            // The comparison ignores case, so "Admin" and "ADMIN" both unlock save, clear, new map
            // and delete, and any other value disables them. Previous and Next are not gated by
            // privilege.
            if (Privilege.ToLower() != "admin")
            {
                CanSaveMap = false;
                CanClearButton = false;
                CanNewMap = false;
                CanDeleteMapButton = false;
            }
            else
            {
                CanSaveMap = true;
                CanClearButton = true;
                CanNewMap = true;
                CanDeleteMapButton = true;
            }
            #endregion
     
            // Assigning through the properties raises PropertyChanged and hooks CollectionChanged
            // on the new collections. LoadMapResources below needs PlacedIcons to be non-null.
            UnplacedIconList = new ObservableCollection<IconData>();
            PlacedIcons = new ObservableCollection<IconData>();
            freeRunResponseReference = freeRunResponse;

            // The map list is read afresh and placement waits for a map whose icons load, so a
            // deleted or broken map is neither browsed to nor placed on.
            Maps = new AwareLinkedList<Map>(new LinkedList<Map>());
            brokenMaps.Clear();
            AllowIconPlacement = false;

            string temp;
            Uri uri;
            try
            {
                /*
                 * Check for nonexsistent files, prompt the user to
                 * replace them
                 */
                using (DBUtil util = new DBUtil())
                {
                    // First pass: each map's ImageSource is read as a URI and its local path is
                    // checked on disk. The user may pick a replacement image, which is copied into
                    // the SavedMaps folder and written back to the row. A declined or cancelled
                    // choice marks the map broken by name.
                    util.Establish_DB_Connection();
                    temp = "SELECT * FROM Maps";
                    util.Establish_DB_Command(temp);
                    using (DataTable mdt = util.Get_DataTable())
                    {
                        foreach (DataRow mdr in mdt.Rows)
                        {
                            // ImageSource must be an absolute URI, because new Uri throws
                            // UriFormatException on a relative path. The catch below handles only
                            // DirectoryNotFoundException.
                            if (!File.Exists(new Uri(mdr["ImageSource"].ToString()).LocalPath))
                            {
                                // File does not exist!!!!!!

                                MessageBoxResult res = MessageBox.Show("Unable to load map: " + mdr["MapName"].ToString() + ". Would you like to replace file?",
                                    "File Not Found!", MessageBoxButton.YesNo, MessageBoxImage.Error);

                                if (res == MessageBoxResult.Yes)
                                {
                                    // update db image source to new map image

                                    // open a dialog and replace it in the db with the new image path
                                    string path = "";
                                    // The dialog offers only .png and .jpg files, and path stays
                                    // empty when it is cancelled.
                                    using (OpenFileDialog mapDialog = new OpenFileDialog())
                                    {
                                        mapDialog.Title = "Select A File";
                                        mapDialog.Filter = "Image Files (*.png;*.jpg)|*.png;*.jpg";

                                        if (mapDialog.ShowDialog() == DialogResult.OK)
                                            path = mapDialog.FileName;
                                    }

                                    // no file selected, treat the map as broken
                                    if (string.IsNullOrEmpty(path))
                                    {
                                        brokenMaps.Add(mdr["MapName"].ToString());
                                        continue;
                                    }

                                    // Insure the folder we need is in system
                                    if(!Directory.Exists(Properties.Settings.Default["NetObserverPath"]?.ToString() + "Resources\\SavedMaps\\")) 
                                        Directory.CreateDirectory(Properties.Settings.Default["NetObserverPath"]?.ToString() + "Resources\\SavedMaps\\");

                                    // copy selected map to resources
                                    string source = Properties.Settings.Default["NetObserverPath"]?.ToString() + "Resources\\SavedMaps\\" + Path.GetFileName(path);
                                    // File.Copy without the overwrite flag throws IOException when
                                    // the target exists, so an older copy with the same file name
                                    // is deleted first. A file chosen from that folder itself is
                                    // already in place and is left as it is.
                                    if (File.Exists(source) && !string.Equals(Path.GetFullPath(path), Path.GetFullPath(source), StringComparison.OrdinalIgnoreCase))
                                    {
                                        File.Delete(source);  // Make sure to not overwrite
                                        File.Copy(path, source);
                                    }
                                    else if (!File.Exists(source))
                                    {
                                        File.Copy(path, source);
                                    }


                                    // update db to new map
                                    temp = "UPDATE Maps SET ImageSource=@newSource WHERE ID=@id";
                                    // The copied file's path is written to the row. The in-memory
                                    // mdt still holds the old value, so the second pass queries
                                    // the table again.
                                    util.Establish_DB_Command(temp);
                                    util.CmdToExecute.Parameters.AddWithValue("@newSource", source);
                                    util.CmdToExecute.Parameters.AddWithValue("@id", mdr["ID"]);
                                    util.Execute_SQL();

                                    // remove from broken maps
                                    if (brokenMaps.Contains(mdr["MapName"].ToString()))
                                        brokenMaps.Remove(mdr["MapName"].ToString());
                                    
                                }
                                else
                                {
                                    // user does not want to replace the file, add map to the broken maps list
                                    brokenMaps.Add(mdr["MapName"].ToString());

                                }
                            }
                        }
                    }
                }
                // Second pass, on a fresh connection. Reading Maps again means that rows updated
                // above now carry their new ImageSource.
                using (DBUtil util = new DBUtil())
                {
                    // ------------------
                    // Get all the the maps in the "Maps" database, decide which one is the first map

                    // establish db connection
                    util.Establish_DB_Connection();

                    temp = "SELECT * FROM Maps";
                    util.Establish_DB_Command(temp);
                    using (DataTable dt = util.Get_DataTable())
                    {
                        // With no map rows, a placeholder image from the Maps folder under the
                        // working directory is shown, the map list stays empty and MapID is left
                        // unchanged.
                        if (dt.Rows.Count == 0)
                        {
                            temp = Path.Combine(Environment.CurrentDirectory, "Maps", "NoMap.png");
                            uri = new Uri(temp);

                            MapImageSource = uri.ToString();
                            MapName = "";
                        }
                        else
                        {
                            #region Load Maps
                            // Iterate through rows until we find the CURRENT map
                            for(int i = 0; i < dt.Rows.Count; i++)
                            {
                                // Current must be a non-null bit column, because the cast throws
                                // on DBNull. The first row marked current wins. If that map is
                                // broken, the loop stops without setting the shown map, so the
                                // image and name from before this load remain and PlacedIcons
                                // stays empty.
                                if((bool)dt.Rows[i]["Current"])
                                {
                                    // load stored map data
                                    if (brokenMaps.Contains(dt.Rows[i]["MapName"].ToString()))
                                    {
                                        break;
                                    }
                                    temp = dt.Rows[i]["ImageSource"].ToString();
                                    uri = new Uri(temp);

                                    MapImageSource = uri.ToString();
                                    MapName = dt.Rows[i]["MapName"].ToString();
                                    MapID = (int)dt.Rows[i]["ID"];
                                    // load icons of current map
                                    if(!brokenMaps.Contains(dt.Rows[i]["MapName"].ToString()))
                                        LoadMapResources(MapID);

                                    break;
                                }
                                else
                                {
                                    // Reached only on the last row when no row is current, and the
                                    // first row is then shown. Example: rows A and B both have
                                    // Current false. At i=0 the row is not the last and the loop
                                    // continues; at i=1 the row is the last and A is shown. Unlike
                                    // the branch above, A is shown even when broken, just without
                                    // its icons.
                                    if(i == dt.Rows.Count - 1)
                                    {
                                        // current map not found, set current map to the first available
                                        temp = dt.Rows[0]["ImageSource"].ToString();
                                        uri = new Uri(temp);

                                        MapImageSource = uri.ToString();
                                        MapName = dt.Rows[0]["MapName"].ToString();
                                        MapID = (int)dt.Rows[0]["ID"];
                                        // load icons of current map
                                        if (!brokenMaps.Contains(dt.Rows[0]["MapName"].ToString()))
                                            LoadMapResources(MapID);

                                    }
                                    continue;
                                }
                            }


                            // Put the rest of the saved maps into a set not a list       
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Rows are keyed by ImageSource, so a later row that points at an
                                // image already in the list is skipped, and only the first such
                                // map can be browsed. Broken maps are left out, so the list can be
                                // shorter than the table or empty.
                                if(Maps.GetList().FirstOrDefault(x => x.MapImageSource == dr["ImageSource"].ToString()) == null)
                                {
                                    if(!brokenMaps.Contains(dr["MapName"].ToString()))
                                    {
                                        // AddAfterCurrent moves the cursor to each new node, so
                                        // entries keep row order.
                                        Maps.AddAfterCurrent(new Map(dr["ImageSource"].ToString(), dr["MapName"].ToString(), (int)dr["ID"]));
                                    }
                                }
                            }

                            // The cursor is moved to the map shown, so Previous and Next step from
                            // it and Delete removes it.
                            for (int step = 0; step < Maps.Count && Maps.Current().MapID != MapID; step++)
                            {
                                // The loop checks Count before it calls Current, so an empty list
                                // never reaches Current's null result. After the adds, the cursor
                                // sits on the last node. Example: with maps 1, 2 and 3 and MapID
                                // 1, step 0 sees map 3 and Next wraps to map 1, then step 1 stops.
                                // If MapID is not in the list, Count steps of Next bring the
                                // cursor back to the last node.
                                Maps.Next();
                            }

                            // Previous and Next are only switched on here. Nothing in this method
                            // turns them off, so a flag set true earlier on this instance stays
                            // true.
                            if(Maps.Count > 1)
                            {
                                CanPreviousButton = true;
                                CanNextButton = true;
                            }
                            #endregion
                        }
                        
                    }

                    // close db connection
                    util.Close_DB_Connection();
                    // ------------------
                }
            }
            catch(DirectoryNotFoundException dnfe)
            {

                // Only DirectoryNotFoundException is handled here: it is logged with its stack
                // trace, and the unplaced icons below still load. Other exceptions leave this
                // method.
                ApplicationViewModel.LogEvent(dnfe.Message + "\r\n\n" + dnfe.StackTrace);
                MessageBox.Show("could not load map background. Try loading a new map background.",
                    "Could not find map!", MessageBoxButton.OK, MessageBoxImage.Error);
                // Do nothing, Load no map, may be loading because user hasn't
                // made one yet
            }

            // Load Icons
            FocusedIconIP = "";
            #region Load Unplaced Icons
            // Devices whose MapID is -1 belong to no map and make up the unplaced list. Save and
            // DeleteMap write that same value.
            using (DBUtil db = new DBUtil())
            {
                // first fetch the devices map id from the database. compare with all the maps
                // ids stored in the maps table if there is a match, grab the name of the map
                db.Establish_DB_Connection();
                temp = "SELECT * FROM Devices WHERE MapID = @nomap";

                db.Establish_DB_Command(temp);
                db.CmdToExecute.Parameters.AddWithValue("@nomap", -1);

                using (DataTable dt2 = db.Get_DataTable())
                {
                    foreach (DataRow dr in dt2.Rows)
                    {
                        // The same device row is read again for its parent link and port count on
                        // the shared connection. dt2 is already filled in memory, so replacing the
                        // command does not disturb the loop.
                        temp = "SELECT ParentIP, ParentPort, NumberOfPorts FROM Devices WHERE IPAddress=@ip";
                        db.Establish_DB_Command(temp);
                        db.CmdToExecute.Parameters.AddWithValue("@ip", dr.Field<string>("IPAddress"));
                        string parentHost = "";
                        int port = 0;
                        using (DataTable odt = db.Get_DataTable())
                        {
                            if (odt.Rows.Count > 0)
                            {
                                DataRow odr = odt.Rows[0];

                                // A device with at most one port shows the value GetDeviceFromIP
                                // returns for its ParentIP, and its ParentPort. A device with more
                                // ports shows no parent, and its port field holds how many devices
                                // name it as ParentIP. Example: NumberOfPorts 8 with three such
                                // children gives an empty parentHost and port "3".
                                if (!(odr.Field<int>("NumberOfPorts") > 1))
                                {
                                    parentHost = ApplicationViewModel.GetDeviceFromIP(odr.Field<string>("ParentIP"));
                                    port = odr.Field<int>("ParentPort");
                                }
                                else
                                {
                                    // get ports taken here
                                    temp = "SELECT DeviceName FROM Devices WHERE ParentIP = @ip";
                                    db.Establish_DB_Command(temp);
                                    db.CmdToExecute.Parameters.AddWithValue("@ip", dr.Field<string>("IPAddress"));
                                    int numberOfPortsTaken = 0;
                                    using (DataTable odt2 = db.Get_DataTable())
                                    {
                                        numberOfPortsTaken = odt2.Rows.Count;
                                    }

                                    parentHost = "";
                                    port = numberOfPortsTaken;
                                }
                            }
                        }

                        // Unplaced icons start with the placed flag false, zero placement and
                        // Normal status.
                        IconData obj = new IconData(IconManager.GetImage(dr["DeviceType"].ToString()), dr["DeviceName"].ToString(), dr["IPAddress"].ToString(),
                            dr["DeviceType"].ToString(), parentHost, port.ToString(), "0", false,
                            0, 0, 0, IconStatus.Normal);


                        // Determine if device is offline, on a worker thread so that an offline
                        // device does not hold up the page; the icon is marked when its ping ends.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            // Only an offline result is sent to the UI thread, so an online device
                            // keeps Normal. The lambda captures the obj declared in this
                            // iteration, so each task marks its own icon.
                            if (!IsOnline(obj.IPAddress))
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => obj.DeviceStatus = IconStatus.PendingAlert));
                        });

                        obj.ClearIcon = new RelayCommand(RemoveIconFromMap, obj, param => true);

                        // Each Add fires CollectionChanged, which the UnplacedIconList setter
                        // wired to raise PropertyChanged for the whole list.
                        UnplacedIconList.Add(obj);
                    }
                }

                db.Close_DB_Connection();
            }
            #endregion
        }

        /// <summary>
        /// Refills PlacedIcons from the Devices rows whose MapID equals the MapID property, using
        /// each icon's stored PlacementX and PlacementY. The list is cleared first, so any icon
        /// placed on the map being left and not saved is dropped. A failure shows the stack trace
        /// and logs the message, and PlacedIcons keeps the rows read before it.
        /// </summary>
        public void LoadMapResources(int MapId)
        {
            try
            {
                PlacedIcons.Clear();
                using (DBUtil util = new DBUtil())
                {
                    util.Establish_DB_Connection();

                    string temp = "SELECT * FROM Devices WHERE MapID = @mapid";

                    util.Establish_DB_Command(temp);
                    util.CmdToExecute.Parameters.AddWithValue("@mapid", MapID);
                    using (DataTable dt = util.Get_DataTable())
                    {
                        foreach(DataRow dr in dt.Rows)
                        {
                            // get devices parent information
                            temp = "SELECT ParentIP, ParentPort, NumberOfPorts FROM Devices WHERE IPAddress=@ip";
                            // Same parent and port rule as for unplaced icons in LoadViewModel.
                            util.Establish_DB_Command(temp);
                            util.CmdToExecute.Parameters.AddWithValue("@ip", dr.Field<string>("IPAddress"));
                            string parentHost = "";
                            int port = 0;
                            using (DataTable odt = util.Get_DataTable())
                            {
                                if (odt.Rows.Count > 0)
                                {
                                    DataRow odr = odt.Rows[0];

                                    if (!(odr.Field<int>("NumberOfPorts") > 1))
                                    {
                                        parentHost = ApplicationViewModel.GetDeviceFromIP(odr.Field<string>("ParentIP"));
                                        port = odr.Field<int>("ParentPort");
                                    }
                                    else
                                    {
                                        // get ports taken here
                                        temp = "SELECT DeviceName FROM Devices WHERE ParentIP = @ip";
                                        util.Establish_DB_Command(temp);
                                        util.CmdToExecute.Parameters.AddWithValue("@ip", dr.Field<string>("IPAddress"));
                                        int numberOfPortsTaken = 0;
                                        using (DataTable odt2 = util.Get_DataTable())
                                        {
                                            numberOfPortsTaken = odt2.Rows.Count;
                                        }

                                        parentHost = "";
                                        port = numberOfPortsTaken;
                                    }
                                }
                            }
                            // The direct casts require DeviceName, IPAddress and DeviceType to be
                            // strings, and PlacementX and PlacementY to be non-null ints. Any
                            // other value throws into the catch below.
                            IconData obj = new IconData(IconManager.GetImage(dr["DeviceType"].ToString()), (string)dr["DeviceName"], (string)dr["IPAddress"],
                                (string)dr["DeviceType"], parentHost, port.ToString(), "0", true,
                                (int)dr["PlacementX"], (int)dr["PlacementY"], 0, IconStatus.Normal);

                            // Determine if device is offline, on a worker thread so that an
                            // offline device does not hold up the map; marked when its ping ends.
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                if (!IsOnline(obj.IPAddress))
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => obj.DeviceStatus = IconStatus.PendingAlert));
                            });

                            obj.ClearIcon = new RelayCommand(RemoveIconFromMap, obj, param => true);

                            PlacedIcons.Add(obj);
                        }
                    }


                }

                AllowIconPlacement = true;
            }
            catch(Exception e)
            {
                MessageBox.Show(e.StackTrace, "Error Loading Map Resources!", MessageBoxButton.OK, MessageBoxImage.Error);
                ApplicationViewModel.LogEvent(e.Message);
            }
        }
        
        /// <summary>
        /// Determines if a device is online, synchronous and uncached
        /// </summary>
        /// <param name="ip"> The ip to test, dotted format</param>
        /// <returns></returns>
        private bool IsOnline(string ip)
        {
            // Returns true without a ping for an address that parses and whose text starts with
            // "0". It returns true for a successful echo reply. It returns false for unparseable
            // or null text, for any other reply status and for any exception.
            IPAddress formattedIp;
            byte[] buffer = new byte[64];
            try
            {
                // verify the address
                if(IPAddress.TryParse(ip, out formattedIp))
                {
                    if (ip.StartsWith("0"))
                        return true; // done in lieu of invisible host

                    // pnle host, check connectivity
                    using (Ping pinger = new Ping())
                    {
                        // Synchronous, with a 500 ms timeout and a 64-byte zero payload, on the
                        // caller's thread, which for the page's loads is a worker thread. Any
                        // non-success status, or any exception, gives false.
                        var reply = pinger.Send(formattedIp, 500, buffer);

                        if (reply.Status == IPStatus.Success)
                            return true;
                        // test failed, just go to out of bounds return false
                    }
                }
                else
                {
                    // verification failed, assume bad ip
                    return false;
                }
                    
            }
            catch
            {
                return false;
            }

            return false;
        }
        #endregion

        #region Swap Map Button Functions
        /// <summary>
        /// Does nothing with one map or none. Previous wraps from the first map to the last, and
        /// the shown map's fields follow the cursor. LoadMapResources then replaces PlacedIcons
        /// from the database, dropping unsaved placements on the map being left. UnplacedIconList
        /// is not reloaded.
        /// </summary>
        public void NavigatePrevious(object param)
        {
            if(Maps != null)
            {
                if (Maps.Count > 1)
                {
                    // use map data here, MapPreviousSource/MapName etc..
                    Map m = Maps.Previous();

                    MapImageSource = m.MapImageSource;
                    MapName = m.MapName;
                    MapID = m.MapID;

                    LoadMapResources(MapID);
                }
            }
        }

        /// <summary>
        /// Mirror of NavigatePrevious, where Next wraps from the last map to the first. Example:
        /// maps 1, 2 and 3 with the cursor on map 3 show map 1.
        /// </summary>
        public void NavigateNext(object param)
        {

            if (Maps != null)
            {
                if (Maps.Count > 1)
                {
                    // use map data here, MapPreviousSource/MapName etc..
                    Map m = Maps.Next();

                    MapImageSource = m.MapImageSource;
                    MapName = m.MapName;
                    MapID = m.MapID;

                    LoadMapResources(MapID);
                }
            }
        }
        #endregion

        #region Button Functions
        /// <summary>
        /// Navigates back to the Intro page and passes the user name and privilege on in the order
        /// that LoadViewModel reads them.
        /// </summary>
        public void ChangePageBack(object parameter)
        {
            MapImageSource = null; // Get rid of the resource hold on.

            // Setup the callback for the changepage event
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(Intro);
            e.StringProperties = new string[] { Username, Privilege };
            OnChangePage(e);
        }

        /// <summary>
        /// Moves every placed icon to the unplaced list in memory, and the database changes only
        /// when Save runs. Both collections are then replaced with copies, which raises
        /// PropertyChanged for each and hooks CollectionChanged on the new instances.
        /// </summary>
        public void ClearButtonPressed(object parameter)
        {
            for (int iconInc = 0; iconInc < PlacedIcons.Count; iconInc++)
            {
                PlacedIcons[iconInc].IsPlaced = false;
                UnplacedIconList.Add(PlacedIcons[iconInc]);
            }

            // After iterating all of the placed icons, clear the observable collection
            PlacedIcons.Clear();

            UnplacedIconList = new ObservableCollection<IconData>(UnplacedIconList);
            PlacedIcons = new ObservableCollection<IconData>(PlacedIcons);
        }

        /// <summary>
        /// Rows are matched by DeviceName, so device names must be unique for each icon to update
        /// only its own row. The updates run in one transaction: if one fails, none is kept and
        /// no success message follows the error box.
        /// </summary>
        public void SaveMapButtonPressed(object parameter)
        {
            try
            {
                using (DBUtil updb = new DBUtil())
                {
                    updb.Establish_DB_Connection();
                    updb.Begin_Transaction();

                    string query;
                    // Placed icons are stored on the shown map, with their placement cast to int.
                    foreach (IconData id in PlacedIcons)
                    {
                        query = "UPDATE Devices Set MapID = @newMapID, PlacementX = @x, PlacementY = @y WHERE DeviceName = @devicename";

                        updb.Establish_DB_Command(query);
                        updb.CmdToExecute.Parameters.AddWithValue("@devicename", id.DeviceName);
                        updb.CmdToExecute.Parameters.AddWithValue("@newMapID", MapID);
                        updb.CmdToExecute.Parameters.AddWithValue("@x", (int)id.PlacementX);
                        updb.CmdToExecute.Parameters.AddWithValue("@y", (int)id.PlacementY);

                        updb.Execute_SQL();
                    }

                    // Every unplaced icon is written back with MapID -1 and zero placement, which
                    // LoadViewModel reads as unplaced. Devices on other maps that are in neither
                    // list are left untouched.
                    foreach (IconData id in UnplacedIconList)
                    {
                        query = "UPDATE Devices Set MapID = @newMapID, PlacementX = @x, PlacementY = @y WHERE DeviceName = @devicename";

                        updb.Establish_DB_Command(query);
                        updb.CmdToExecute.Parameters.AddWithValue("@devicename", id.DeviceName);
                        updb.CmdToExecute.Parameters.AddWithValue("@newMapID", -1);
                        updb.CmdToExecute.Parameters.AddWithValue("@x", 0);
                        updb.CmdToExecute.Parameters.AddWithValue("@y", 0);

                        updb.Execute_SQL();
                    }

                    // A false result skips the success message, and the using block still disposes
                    // the DBUtil.
                    if (!updb.Commit_Transaction())
                        return;
                    updb.Close_DB_Connection();
                }
            }
            catch(Exception e)
            {
                // The box shows the stack trace, not the message, and the same trace is logged.
                MessageBox.Show(e.StackTrace, "Error Saving Map!", MessageBoxButton.OK, MessageBoxImage.Error);

                ApplicationViewModel.LogEvent(e.StackTrace);
                return;
            }

            MessageBox.Show("Successfully saved configuration!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Gets or sets the same function that LoadViewModel stores from its freeRunResponse
        /// argument.
        /// </summary>
        public Func<string,bool> FreeRunRespondReference
        {
            get { return freeRunResponseReference; }
            set
            {
                freeRunResponseReference = value;
            }
        }

        /// <summary>
        /// After confirmation, devices on the shown map are set to MapID -1 and the map row is
        /// deleted. The Mapping page is then requested again so the lists are rebuilt. The two
        /// statements are not in a transaction: if the delete fails, the devices stay at -1 and the
        /// catch shows the stack trace.
        /// </summary>
        public void DeleteMap(object parameter)
        {
            // first prompt the user, are you sure you want to delete the map?

            MessageBoxResult res = MessageBox.Show("Are you sure you want to delete this map?", "Confirm Map Deletion", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if(res == MessageBoxResult.No)
            {
                // Easily return
                return;
            }

            try
            {
                // first change all devices with the current map id to "-1" to mean no map
                using(DBUtil util = new DBUtil())
                {
                    util.Establish_DB_Connection();

                    string cmd = "UPDATE Devices Set MapID = @nomap WHERE MapID=@todelete";
                    util.Establish_DB_Command(cmd);
                    util.CmdToExecute.Parameters.AddWithValue("@nomap", -1);
                    util.CmdToExecute.Parameters.AddWithValue("@todelete", MapID);
                    util.Execute_SQL();

                    cmd = "DELETE FROM Maps WHERE ID=@mapid";
                    util.Establish_DB_Command(cmd);
                    util.CmdToExecute.Parameters.AddWithValue("mapid", MapID);

                    try
                    {
                        Maps.DeleteCurrent();
                    }
                    catch
                    {
                        // the page is rebuilt from the database below, whatever the list holds
                        Maps.GetList();
                    }

                    Maps.GetList();

                    // The delete runs after the in-memory list is updated. If it throws, the page
                    // is not rebuilt, and the removed map stays out of Maps until the next load.
                    util.Execute_SQL();

                    util.Close_DB_Connection();
                }

                MapImageSource = null;

                ChangePageEventArgs e = new ChangePageEventArgs();
                e.NextPage = typeof(Mapping);
                e.StringProperties = new string[] { Username, Privilege };
                OnChangePage(e);
            }
            catch(Exception e)
            {
                MessageBox.Show(e.StackTrace, "Error Deleting Map!", MessageBoxButton.OK, MessageBoxImage.Error);

                ApplicationViewModel.LogEvent(e.StackTrace);
            }
        }

        public void ChangePageToMapSelect(object parameter)
        {
            // Clear the resources so we dont lock the file
            MapImageSource = null;

            // Opens MapSelect with the same user name and privilege pair.
            ChangePageEventArgs obj = new ChangePageEventArgs();
            obj.NextPage = typeof(MapSelect);
            obj.StringProperties = new string[] { Username, Privilege };
            OnChangePage(obj);
        }

        public void ReloadIconList(object parameter)
        {
        }
        #endregion

        #region Dynamic Functions
        /// <summary>
        /// Raises PropertyChanged for both collections without replacing them, so bindings re-read
        /// the same instances.
        /// </summary>
        public void RefreshIcons()
        {
            // This function is called after a respond has successfully reloaded the
            // void list (seen in Main Window.cs)
            OnPropertyChanged("PlacedIcons");
            OnPropertyChanged("UnplacedIconList");
        }
        #endregion

        /// <summary>
        /// The parameter must be an IconData, because anything else leaves obj null and throws
        /// NullReferenceException. The icon joins the unplaced list. Placed icons are matched by
        /// IPAddress, so an entry with the same address is removed even when it is a different
        /// instance. The change is held in memory until Save.
        /// </summary>
        public void RemoveIconFromMap(object parameter)
        {
            IconData obj = parameter as IconData;
            obj.IsPlaced = false;
            UnplacedIconList.Add(obj);

            UnplacedIconList = new ObservableCollection<IconData>(UnplacedIconList);

            for (int placedIdx = 0; placedIdx < PlacedIcons.Count; placedIdx++)
            {
                if (PlacedIcons[placedIdx].IPAddress == obj.IPAddress)
                {
                    // Remove from Placed list
                    PlacedIcons.RemoveAt(placedIdx);
                }
            }

            // (common) refresh list
            PlacedIcons = new ObservableCollection<IconData>(PlacedIcons);
        }

        #region Properties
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

        public ICommand ClearButton
        {
            get
            {
                return clearButton;
            }
            set
            {
                clearButton = value;
            }
        }

        /// <summary>
        /// This flag and the other Can flags are plain fields with no change notification. Each is
        /// read by its command's can-execute lambda.
        /// </summary>
        public bool CanClearButton
        {
            get
            {
                return canClearButton;
            }
            set
            {
                canClearButton = value;
            }
        }

        public ICommand NewMapButton
        {
            get
            {
                return newMapButton;
            }
            set
            {
                newMapButton = value;
            }
        }

        public bool CanNewMap
        {
            get
            {
                return canNewMap;
            }
            set
            {
                canNewMap = value;
            }
        }

        public ICommand SaveMapButton
        {
            get
            {
                return saveMapButton;
            }
            set
            {
                saveMapButton = value;
            }
        }

        public bool CanSaveMap
        {
            get
            {
                return canSaveMap;
            }
            set
            {
                canSaveMap = value;
            }
        }

        /// <summary>
        /// Raises change notification through SetField. LoadViewModel fills it with a URI string,
        /// and the page changes set it to null first.
        /// </summary>
        public string MapImageSource
        {
            get
            {
                return mapImageSource;
            }
            set
            {
                SetField(ref mapImageSource, value, "MapImageSource");
            }
        }

        public string MapName
        {
            get
            {
                return mapName;
            }
            set
            {
                SetField(ref mapName, value, "MapName");
            }
        }

        public string IconImage
        {
            get
            {
                return iconImage;
            }
            set
            {
                SetField(ref iconImage, value, "IconImage");
            }
        }

        public bool IsPlaced
        {
            get
            {
                return isPlaced;
            }
            set
            {
                SetField(ref isPlaced, value, "IsPlaced");
            }
        }

        public ObservableCollection<IconData> UnplacedIconList
        {
            get
            {
                return unplacedIconList;
            }
            // After SetField stores the value, a handler is added to the new collection so that
            // any add, remove or clear raises PropertyChanged for UnplacedIconList itself. A null
            // value gets no handler.
            set
            {
                SetField(ref unplacedIconList, value, "UnplacedIconList");

                if(value != null)
                {
                    unplacedIconList.CollectionChanged += (sender, e) =>
                    {
                        OnPropertyChanged("UnplacedIconList");
                    };
                }
            }
        }

        public int MainIconCount
        {
            get { return mainIconCount; }
            set { SetField(ref mainIconCount, value, "MainIconCount"); }
        }

        public string FocusedIconIP
        {
            get
            {
                return focusedIconIP;
            }
            set
            {
                SetField(ref focusedIconIP, value, "FocusedIconIP");
            }
        }

        public ObservableCollection<IconData> PlacedIcons
        {
            get
            {
                return placedIcons;
            }
            set
            {
                // Same wiring as UnplacedIconList: each change inside the collection is reported
                // as a change of the whole PlacedIcons property.
                SetField(ref placedIcons, value, "PlacedIcons");

                if (value != null)
                {
                    placedIcons.CollectionChanged += (sender, e) =>
                    {
                        OnPropertyChanged("PlacedIcons");
                    };
                }
            }
        }

        // Icon container selection change field
        public ICommand SelectedIconChanged
        {
            get
            {
                return selectedIconChanged;
            }
            set
            {
                selectedIconChanged = value;
            }
        }

        #region Swap Maps
        public ICommand PreviousButton
        {
            get
            {
                return previousButton;
            }
            set
            {
                previousButton = value;
            }
        }

        public bool CanPreviousButton
        {
            get
            {
                return canPreviousButton;
            }
            set
            {
                canPreviousButton = value;
            }
        }

        public ICommand NextButton
        {
            get
            {
                return nextButton;
            }
            set
            {
                nextButton = value;
            }
        }

        public bool CanNextButton
        {
            get
            {
                return canNextButton;
            }
            set
            {
                canNextButton = value;
            }
        }

        /// <summary>
        /// Plain property without change notification, unlike MapName, so bindings to MapID are not
        /// told when it changes.
        /// </summary>
        public int MapID { get => mapID; set => mapID = value; }
        /// <summary>
        /// False on each load; turns true only after a map's icons load without error.
        /// </summary>
        public bool AllowIconPlacement { get => allowIconPlacement; set => SetField(ref allowIconPlacement, value, "AllowIconPlacement"); }
        public ICommand DeleteMapButton { get => deleteMapButton; set => deleteMapButton = value; }
        public bool CanDeleteMapButton { get => canDeleteMapButton; set => canDeleteMapButton = value; }
        #endregion
        #endregion
    }
}
