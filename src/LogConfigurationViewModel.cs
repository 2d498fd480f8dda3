/*
 * Edits how the log page filters and sorts its entries. LoadViewModel receives the current
 * filters, the sort settings and a callback from the caller. It works on a copy of the filter list
 * but on the caller's own SortConfig object, and it lists device names from the Devices table as
 * filter sources. OnAddFilterPress validates the include/exclude choice and the source or content
 * input before adding a filter. OnSaveConfigurationButtonPress stores the sort settings in a
 * freshly recreated LogConfiguration table, replaces LogFilters, and then hands the result back
 * through the callback, so LoadViewModel must run before any save.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows;
using System.Net;
using System.Net.NetworkInformation;
using System.Data.SqlServerCe;
using System.Data;

namespace HealthMonitor
{
    internal class LogConfigurationViewModel : BaseViewModel
    {
        #region Binded Properties
        private ICommand backButton;
        public ICommand BackButton { get { return backButton; } set { backButton = value; } }

        private bool isInclude;
        /// <summary>
        /// IsInclude sets the new filter's Method to Include or Exclude. IsSource chooses between a
        /// source filter and a content filter that uses FilterArgument.
        /// </summary>
        public bool IsInclude { get { return isInclude; } set { SetField(ref isInclude, value, "IsInclude"); } }
        private bool isSource;
        public bool IsSource { get { return isSource; } set { SetField(ref isSource, value, "IsSource"); } }
        private String filterArgument;
        public String FilterArgument { get { return filterArgument; } set { SetField(ref filterArgument, value, "FilterArgument"); } }
        /// <summary>
        /// Device names offered as sources. After LoadViewModel, the first entry is an empty string
        /// that stands for no device.
        /// </summary>
        private ObservableCollection<string> deviceList;
        public ObservableCollection<string> DeviceList { get { return deviceList; } set { SetField(ref deviceList, value, "DeviceList");
                if (value == null)
                    return;
                deviceList.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                {
                    OnPropertyChanged("deviceList");
                };
            } }
        private string selectedDevice;
        public string SelectedDevice { get { return selectedDevice; } set { SetField(ref selectedDevice, value, "SelectedDevice"); } }
        private string ipAddress;
        /// <summary>
        /// A typed IP address, the alternative to SelectedDevice for source filters; only one of
        /// the two may be filled.
        /// </summary>
        public string IPAddress { get { return ipAddress; } set { SetField(ref ipAddress, value, "IPAddress"); } }
        private ICommand addFilterButton;
        public ICommand AddFilterButton { get { return addFilterButton; } set { addFilterButton = value; } }
        private ObservableCollection<Filter> filterList;
        public ObservableCollection<Filter> FilterList { get { return filterList; } set { SetField(ref filterList, value, "FilterList");
                if (value == null)
                    return;
                filterList.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                {
                    OnPropertyChanged("FilterList");
                }; } }
        private object selectedFilter;
        /// <summary>
        /// The filter list's selection. OnDeleteFilterButtonPress expects a Filter here.
        /// </summary>
        public object SelectedFilter { get { return selectedFilter; } set { SetField(ref selectedFilter, value, "SelectedFilter"); } }
        private ICommand deleteFilterButton;
        public ICommand DeleteFilterButton { get { return deleteFilterButton; } set { deleteFilterButton = value; } }
        private ICommand clearFiltersButton;
        public ICommand ClearFiltersButton { get { return clearFiltersButton; } set { clearFiltersButton = value; } }
        private ICommand saveConfigurationButton;
        public ICommand SaveConfigurationButton { get { return saveConfigurationButton; } set { saveConfigurationButton = value; } }
        private SortConfig sortConfig;
        /// <summary>
        /// The page binds to SortConfig's members, so assigning a new object also raises notices
        /// for them. The OrderList handler is attached to the list present at assignment, and a
        /// list placed on SortConfig later is not watched.
        /// </summary>
        public SortConfig SortConfig
        {
            get { return sortConfig; }
            set
            {
                SetField(ref sortConfig, value, "SortConfig");
                OnPropertyChanged("IsSortTimeDate");
                // IsSortTimeDate is raised even for null; the other notices are raised only when
                // an OrderList exists.
                if (value == null || value.OrderList == null)
                {
                    return;
                }
                OnPropertyChanged("OrderList");
                SortConfig.OrderList.CollectionChanged += delegate (object sender, NotifyCollectionChangedEventArgs args)
                {
                    OnPropertyChanged("OrderList");
                };
                OnPropertyChanged("StartDate");
                OnPropertyChanged("EndDate");
                OnPropertyChanged("SelectedOrder");
            }
        }
        #endregion
        /// <summary>
        /// The callback supplied to LoadViewModel. It is null until LoadViewModel runs, and it is
        /// called after each save with the saved filters and sort settings.
        /// </summary>
        private Action<List<Filter>, SortConfig> refreshConfiguration;


        public void OnDeleteFilterButtonPress(object param)
        {
            try
            {
                // With no selection, or a selection that is not a Filter, filter is null and
                // Remove finds nothing. Any exception here is swallowed without a log entry.
                var filter = SelectedFilter as Filter;
                FilterList.Remove(filter);
            }
            catch { }
        }

        public void OnClearFiltersButtonPress(object param)
        {
            // Only the in-memory list is cleared; LogFilters changes on the next save.
            FilterList.Clear();
        }

        /// <summary>
        /// Recreates LogConfiguration with its key constraints. It is called right after the table
        /// is dropped, since CREATE TABLE fails on an existing table, and it opens its own DBUtil
        /// connection separate from the caller's.
        /// </summary>
        private void RefreshTable()
        {
            using (DBUtil dbu = new DBUtil())
            {
                dbu.Establish_DB_Connection();
                // OrderBy allows 15 characters, which fits "Earliest First" (14) and "Latest
                // First" (12). StartDate and EndDate allow 10 characters each.
                string cmd_str = "CREATE TABLE[LogConfiguration]( [ID] int IDENTITY(1,1) NOT NULL, [SortActive] bit DEFAULT((0)) NOT NULL, [OrderBy] nvarchar(15) NOT NULL, [StartDate] nvarchar(10) NOT NULL, [EndDate] nvarchar(10) NOT NULL, [Device] nvarchar(100) NULL,[StartTime] nvarchar(50), [EndTime] nvarchar(50))";
                dbu.Establish_DB_Command(cmd_str);
                dbu.Execute_SQL();
                // The IDENTITY(1,1) key starts at 1 in each new table, so after a save the single
                // settings row has ID 1.
                cmd_str = "ALTER TABLE[LogConfiguration] ADD CONSTRAINT[PK_LogConfigurations] PRIMARY KEY([ID])";
                dbu.Establish_DB_Command(cmd_str);
                dbu.Execute_SQL();
                cmd_str = "ALTER TABLE[LogConfiguration] ADD CONSTRAINT[UQ__LogConfigurations__00000000000000CD] UNIQUE([ID])";
                dbu.Establish_DB_Command(cmd_str);
                dbu.Execute_SQL();
            }
        }

        public void OnSaveConfigurationButtonPress(object param)
        {
            // A null device becomes an empty string, the same value as the list's blank entry, so
            // the Device parameter always carries a string.
            if (SelectedDevice == null)
                SelectedDevice = "";
            using (DBUtil dbu = new DBUtil())
            {
                dbu.Establish_DB_Connection();
                // Dropping and recreating the table resets it to the schema built in RefreshTable,
                // so the insert below leaves exactly one settings row.
                string cmd_str = "DROP TABLE LogConfiguration";
                dbu.Establish_DB_Command(cmd_str);
                dbu.Execute_SQL();
                RefreshTable();
                cmd_str = "INSERT INTO LogConfiguration(SortActive, OrderBy, StartDate, EndDate, Device, StartTime, EndTime) VALUES(@sortactive, @orderby, @startdate, @enddate, @device, @start, @end)";
                dbu.Establish_DB_Command(cmd_str);
                // SortConfig must be non-null here, which LoadViewModel ensures.
                dbu.CmdToExecute.Parameters.AddWithValue("@sortactive", SortConfig.IsSortTimeDate);
                dbu.CmdToExecute.Parameters.AddWithValue("@orderby", SortConfig.SelectedOrder);
                // Only the date part is stored, as the current culture's short date text.
                dbu.CmdToExecute.Parameters.AddWithValue("@startdate", SortConfig.StartDate.Date.ToShortDateString());
                dbu.CmdToExecute.Parameters.AddWithValue("@enddate", SortConfig.EndDate.Date.ToShortDateString());
                dbu.CmdToExecute.Parameters.AddWithValue("@device", SelectedDevice);
                // Hour and minute are joined with a colon using their ToString text, with no zero
                // padding, so 9 and 5 give "9:5".
                dbu.CmdToExecute.Parameters.AddWithValue("@start", SortConfig.StartHour.ToString() + ":" + SortConfig.StartMinute.ToString());
                dbu.CmdToExecute.Parameters.AddWithValue("@end", SortConfig.EndHour.ToString() + ":" + SortConfig.EndMinute.ToString());
                dbu.Execute_SQL();
                // The page's filters replace the stored ones, which the callback below reloads.
                cmd_str = "DELETE FROM LogFilters";
                dbu.Establish_DB_Command(cmd_str);
                dbu.Execute_SQL();
                foreach (Filter filter in FilterList)
                {
                    cmd_str = "INSERT INTO LogFilters(FilterMethod, FilterBy, Argument) VALUES(@method, @filterby, @argument)";
                    dbu.Establish_DB_Command(cmd_str);
                    dbu.CmdToExecute.Parameters.AddWithValue("@method", filter.Method);
                    dbu.CmdToExecute.Parameters.AddWithValue("@filterby", filter.FilterBy);
                    dbu.CmdToExecute.Parameters.AddWithValue("@argument", filter.Argument);
                    dbu.Execute_SQL();
                }
                dbu.Close_DB_Connection();
            }
            // The callback receives a new List, so later edits to FilterList do not change it,
            // although the Filter objects inside are shared. refreshConfiguration is null if
            // LoadViewModel never ran.
            refreshConfiguration(new List<Filter>(FilterList), SortConfig);
            MessageBox.Show("Successfully saved configuration!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        public LogConfigurationViewModel()
        {
            // Every command can always execute; validation happens inside the handlers.
            BackButton = new RelayCommand(new Action<object>(ChangePageBack), param => true);
            AddFilterButton = new RelayCommand(new Action<object>(OnAddFilterPress), param => true);
            DeleteFilterButton = new RelayCommand(new Action<object>(OnDeleteFilterButtonPress), param => true);
            ClearFiltersButton = new RelayCommand(new Action<object>(OnClearFiltersButtonPress), param => true);
            SaveConfigurationButton = new RelayCommand(new Action<object>(OnSaveConfigurationButtonPress), param => true);
        }
        /// <summary>
        /// An overload of the base method that also takes the caller's state. filters must be
        /// non-null because the ObservableCollection copies from it, so deleting or clearing
        /// filters here leaves the caller's list untouched until a save hands a new one back.
        /// </summary>
        public void LoadViewModel(ChangePageEventArgs args, List<Filter> filters, SortConfig config, Action<List<Filter>, SortConfig> RefreshLogConfig)
        {
            base.LoadViewModel(args);
            refreshConfiguration = RefreshLogConfig;
            FilterList = new ObservableCollection<Filter>(filters);
            // config is used as it is, not copied, so edits made to it on this page reach the
            // caller's object even without a save.
            SortConfig = config;
            DeviceList = new ObservableCollection<string>();
            // The blank first entry lets the user pick no device, which OnAddFilterPress treats as
            // empty.
            DeviceList.Add("");
            IsInclude = true;
            IsSource = true;
            if (SortConfig == null)
            {
                SortConfig = new SortConfig();
            }
            // A missing or empty order list is given the two fixed choices.
            if (SortConfig.OrderList == null || SortConfig.OrderList.Count == 0)
            {
                SortConfig.OrderList = new ObservableCollection<string>();
                SortConfig.OrderList.Add("Earliest First");
                SortConfig.OrderList.Add("Latest First");
                // SortConfig's setter ran before OrderList was replaced, so the new list is
                // announced by raising SortConfig again.
                OnPropertyChanged("SortConfig");
            }
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                // Device names follow the blank entry in the order the query returns them, and
                // duplicates are not removed.
                string cmd_str = "SELECT DeviceName FROM Devices";
                db.Establish_DB_Command(cmd_str);
                using (DataTable t = db.Get_DataTable())
                {
                    foreach (DataRow r in t.Rows)
                    {
                        DeviceList.Add(r.Field<string>("DeviceName"));
                    }
                }
                db.Close_DB_Connection();
            }
        }
        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            // Returns to the Log page and passes the current Username and Privilege on to it.
            args.NextPage = typeof(Log);
            args.StringProperties = new string[] { Username, Privilege };
            OnChangePage(args);
        }

        public void OnAddFilterPress(object parameter)
        {
            // Builds one filter from the form, or shows an error and adds nothing. A source filter
            // needs exactly one of SelectedDevice and IPAddress filled, and a content filter needs
            // a non-empty FilterArgument.
            Filter newFilter = new Filter();
            if (IsInclude)
            {
                newFilter.Method = "Include";
            }
            else
            {
                newFilter.Method = "Exclude";
            }
            if (IsSource)
            {
                // Both fields empty, or both filled, is refused. A blank device with a typed
                // address goes on to the parse check, while a chosen device with a blank address
                // needs no further check.
                if (string.IsNullOrEmpty(SelectedDevice) && string.IsNullOrEmpty(IPAddress))
                {
                    MessageBox.Show("If you want to filter by source, please select a device or enter a valid IP address.", "No source selected", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                else if (!(string.IsNullOrEmpty(SelectedDevice) || string.IsNullOrEmpty(IPAddress)))
                {
                    MessageBox.Show("You seem to have selected a device and entered an IP address. Please enter only one and leave the other option blank.", "Multiple sources selected", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(SelectedDevice))
                    {
                        System.Net.IPAddress ipAddress;
                        if(!System.Net.IPAddress.TryParse(IPAddress, out ipAddress))
                        {
                            MessageBox.Show("The IP address you selected is invalid. Please verify and enter a valid address, or try filtering by device name.", "Invalid IP address", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(FilterArgument))
                {
                    MessageBox.Show("Please enter a text argument for the filter you are adding.", "Empty argument", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            // At this point a source filter has exactly one of the two fields set.
            if (IsSource)
            {
                //If a device was selected
                if (string.IsNullOrEmpty(IPAddress))
                {
                    newFilter.FilterBy = "DeviceName";
                    newFilter.Argument = SelectedDevice;
                }
                else
                {
                    newFilter.FilterBy = "IPAddress";
                    newFilter.Argument = IPAddress;
                }
            }
            else
            {
                newFilter.FilterBy = "Content";
                // A content filter keeps the free text as its argument.
                newFilter.Argument = FilterArgument;
            }
            // The form fields are left unchanged and no duplicate check is made, so the same
            // filter can be added again.
            FilterList.Add(newFilter);
        }
    }
}
