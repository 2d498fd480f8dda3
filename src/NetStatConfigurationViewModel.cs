/*
 * Backs the page that edits how network statistics are filtered and sorted. LoadViewModel takes
 * the current filters, sort settings and a callback from its caller, copies the filters into
 * FilterList, and reads device names from the Devices table for the source picker. The add, delete
 * and clear commands change only that copy. Saving rebuilds the NetStatConfiguration table with
 * one row of sort settings, replaces the NetStatFilters rows with the list, and then hands the
 * list and SortConfig to the callback. Back returns to the NetStat page without saving.
 */
namespace HealthMonitor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Data;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Data.SqlServerCe;

    internal class NetStatConfigurationViewModel : BaseViewModel
    {
        private ICommand backButton;
        private bool isInclude;
        private bool isSource;
        private string filterArgument;
        private ObservableCollection<string> deviceList;
        private string selectedDevice;
        private string ipAddress;
        private ICommand addFilterButton;
        private ObservableCollection<Filter> filterList;
        /// <summary>
        /// Bound to the selection in the filter list; typed object, so deletion casts it to Filter.
        /// </summary>
        private object selectedFilter;
        private ICommand deleteFilterButton;
        private ICommand selectedFilterChanged;
        private ICommand clearFiltersButton;
        private ICommand saveConfigurationButton;
        private SortConfig sortConfig;
        /// <summary>
        /// Set by LoadViewModel and invoked after each save with a copy of the filters and the sort
        /// settings.
        /// </summary>
        private Action<List<Filter>, SortConfig> refreshConfiguration;

        public void OnDeleteFilterButtonPress(object param)
        {
            try
            {
                // With nothing selected, or a selection that is not a Filter, the cast gives null
                // and Remove finds nothing, so the list is unchanged.
                Filter selFilter = SelectedFilter as Filter;
                FilterList.Remove(selFilter);
            }
            catch
            {

            }
        }

        public void OnClearFiltersButtonPress(object param)
        {
            // The CollectionChanged handler attached in the FilterList setter announces this as a
            // FilterList change; nothing is stored until Save is pressed.
            this.FilterList.Clear();
        }

        /// <summary>
        /// Creates the NetStatConfiguration table with an identity ID, then adds a primary key and
        /// a unique constraint on that ID, each as its own statement on a DBUtil of its own; it
        /// expects the table not to exist, which is why saving drops it first.
        /// </summary>
        private void RefreshTable()
        {
            using (DBUtil dbUtil = new DBUtil())
            {
                dbUtil.Establish_DB_Connection();
                // Dates and times are kept as text: StartDate and EndDate in up to 10 characters,
                // StartTime and EndTime as the hour:minute strings the save builds.
                string commandString = "CREATE TABLE[NetStatConfiguration]( [ID] int IDENTITY(1,1) NOT NULL, [SortActive] bit DEFAULT((0)) NOT NULL, [OrderBy] nvarchar(15) NOT NULL, [StartDate] nvarchar(10) NOT NULL, [EndDate] nvarchar(10) NOT NULL, [Device] nvarchar(100) NULL,[StartTime] nvarchar(50), [EndTime] nvarchar(50))";
                dbUtil.Establish_DB_Command(commandString);
                dbUtil.Execute_SQL();

                commandString = "ALTER TABLE[NetStatConfiguration] ADD CONSTRAINT[PK_NetStatConfiguration] PRIMARY KEY([ID])";
                dbUtil.Establish_DB_Command(commandString);
                dbUtil.Execute_SQL();

                commandString = "ALTER TABLE[NetStatConfiguration] ADD CONSTRAINT[UQ__NetStatConfiguration__00000000000000CD] UNIQUE([ID])";
                dbUtil.Establish_DB_Command(commandString);
                dbUtil.Execute_SQL();
            }
        }

        public void OnSaveConfigurationButtonPress(object param)
        {
            // A missing device choice is stored as an empty string.
            if (this.SelectedDevice == null)
                this.SelectedDevice = "";

            using (DBUtil dbUtil = new DBUtil())
            {
                dbUtil.Establish_DB_Connection();
                // The table is dropped and rebuilt on every save, so the row inserted below is its
                // only row, with ID 1 from the identity seed.
                string commandString = "DROP TABLE NetStatConfiguration";
                dbUtil.Establish_DB_Command(commandString);
                dbUtil.Execute_SQL();

                // RefreshTable uses a DBUtil of its own; the statements after it go through this
                // one.
                RefreshTable();

                commandString = "INSERT INTO NetStatConfiguration(SortActive, OrderBy, StartDate, EndDate, Device, StartTime, EndTime) VALUES (@sortactive, @orderby, @startdate, @enddate, @device, @start, @end)";
                dbUtil.Establish_DB_Command(commandString);
                dbUtil.CmdToExecute.Parameters.AddWithValue("@sortactive", this.SortConfig.IsSortTimeDate);
                dbUtil.CmdToExecute.Parameters.AddWithValue("@orderby", this.SortConfig.SelectedOrder);
                // Only the date part is kept, written in the current culture's short date pattern.
                dbUtil.CmdToExecute.Parameters.AddWithValue("@startdate", this.SortConfig.StartDate.Date.ToShortDateString());
                dbUtil.CmdToExecute.Parameters.AddWithValue("@enddate", this.SortConfig.EndDate.Date.ToShortDateString());
                dbUtil.CmdToExecute.Parameters.AddWithValue("@device", this.SelectedDevice);
                // Hours and minutes are joined without padding: 9 and 5 give 9:5, while 14 and 30
                // give 14:30.
                dbUtil.CmdToExecute.Parameters.AddWithValue("@start", this.SortConfig.StartHour.ToString() + ":" + this.SortConfig.StartMinute.ToString());
                dbUtil.CmdToExecute.Parameters.AddWithValue("@end", this.SortConfig.EndHour.ToString() + ":" + this.SortConfig.EndMinute.ToString());
                dbUtil.Execute_SQL();

                // The page's filters replace the stored ones.
                commandString = "DELETE FROM NetStatFilters";
                dbUtil.Establish_DB_Command(commandString);
                dbUtil.Execute_SQL();

                // Each filter becomes one row; an empty list leaves NetStatFilters empty.
                foreach (Filter filter in this.FilterList)
                {
                    commandString = "INSERT INTO NetStatFilters(FilterMethod, FilterBy, Argument) VALUES (@method, @filterby, @argument)";
                    dbUtil.Establish_DB_Command(commandString);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@method", filter.Method);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@filterby", filter.FilterBy);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@argument", filter.Argument);
                    dbUtil.Execute_SQL();
                }

                // Reached only if every statement above ran without throwing; an exception skips
                // both this message and the callback.
                System.Windows.MessageBox.Show("Successfully saved configuration!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                dbUtil.Close_DB_Connection();
            }

            // The callback gets a new List, so later additions or removals in FilterList do not
            // change what it received; the Filter objects themselves are shared.
            this.refreshConfiguration(new List<Filter>(this.FilterList), this.SortConfig);
        }

        public NetStatConfigurationViewModel()
        {
            // All five commands can always run; checks happen inside the handlers.
            this.BackButton = new RelayCommand(new Action<object>(this.ChangePageBack), param => true);
            this.AddFilterButton = new RelayCommand(new Action<object>(this.OnAddFilterPress), param => true);
            this.DeleteFilterButton = new RelayCommand(new Action<object>(this.OnDeleteFilterButtonPress), param => true);
            this.ClearFiltersButton = new RelayCommand(new Action<object>(this.OnClearFiltersButtonPress), param => true);
            this.SaveConfigurationButton = new RelayCommand(new Action<object>(this.OnSaveConfigurationButtonPress), param => true);
        }

        /// <summary>
        /// Must run before any command, since it sets the filter copy, the sort settings and the
        /// callback they use.
        /// </summary>
        public void LoadViewModel(ChangePageEventArgs args, List<Filter> filters, SortConfig config, Action<List<Filter>, SortConfig> RefreshNetStatConfig)
        {
            base.LoadViewModel(args);

            this.refreshConfiguration = RefreshNetStatConfig;
            this.SortConfig = config;
            // A copy of the current filters, so that they change only when saved.
            this.FilterList = new ObservableCollection<Filter>(filters);
            this.DeviceList = new ObservableCollection<string>();
            // An empty first entry lets the user pick no device, which adding treats as no device
            // chosen and saving stores as an empty string.
            this.DeviceList.Add("");
            // New filters default to include and to matching by source.
            this.IsInclude = true;
            this.IsSource = true;

            // A null config from the caller is replaced with a default SortConfig.
            if (this.SortConfig == null)
            {
                this.SortConfig = new SortConfig();
            }

            // Missing order choices are filled in here; the SortConfig notification makes the view
            // re-read them, because the setter announced OrderList only when a list already
            // existed.
            if(this.SortConfig.OrderList == null || this.SortConfig.OrderList.Count == 0)
            {
                this.SortConfig.OrderList = new ObservableCollection<string>();
                this.SortConfig.OrderList.Add("Earliest First");
                this.SortConfig.OrderList.Add("Latest First");
                this.OnPropertyChanged("SortConfig");
            }
            

            using (DBUtil dbUtil = new DBUtil())
            {
                dbUtil.Establish_DB_Connection();

                // Device names follow the empty entry in the order the query returns them.
                string commandString = "SELECT DeviceName FROM Devices";
                dbUtil.Establish_DB_Command(commandString);
                using (DataTable table = dbUtil.Get_DataTable())
                {
                    foreach (DataRow row in table.Rows)
                    {
                        this.DeviceList.Add(row.Field<string>("DeviceName"));
                    }
                }

                dbUtil.Close_DB_Connection();
            }

        }

        /// <summary>
        /// Returns to NetStat without saving, passing user name then privilege.
        /// </summary>
        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(NetStat);
            args.StringProperties = new string[] { this.Username, this.Privilege };
            this.OnChangePage(args);
        }

        public void OnAddFilterPress(object parameter)
        {
            // For example, exclude with content text timeout adds Method Exclude, FilterBy
            // Content, Argument timeout.
            Filter newFilter = new Filter();

            if(this.IsInclude)
            {
                newFilter.Method = "Include";
            }
            else
            {
                newFilter.Method = "Exclude";
            }

            // A source filter needs exactly one of a device name or an IP address; both empty or
            // both filled is rejected with a message and nothing is added.
            if(this.IsSource)
            {
                if(String.IsNullOrEmpty(this.SelectedDevice) && String.IsNullOrEmpty(this.IPAddress))
                {
                        System.Windows.MessageBox.Show("If you want to filter by source, please select a device or enter a valid IP address.", "No source selected", 
                                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                }

                if(!String.IsNullOrEmpty(this.SelectedDevice) && !String.IsNullOrEmpty(this.IPAddress))
                {
                    System.Windows.MessageBox.Show("You seem to have selected a device and entered an IP address. Please enter only one and leave the other option blank.", "Multiple sources selected",
                                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // With no device chosen the IP text must parse as an address, and the text as
                // typed, not the parsed form, becomes the argument.
                if(String.IsNullOrEmpty(this.SelectedDevice))
                {
                    System.Net.IPAddress address;

                    if(!System.Net.IPAddress.TryParse(this.IPAddress, out address))
                    {
                        System.Windows.MessageBox.Show("The IP address you selected is invalid. Please verify and enter a valid address, or try filtering by device name.", "Invalid IP address",
                                                        MessageBoxButton.OK, MessageBoxImage.Hand);

                        return;
                    }

                    newFilter.FilterBy = "IPAddress";
                    newFilter.Argument = this.IPAddress;
                }
                else
                {
                    newFilter.FilterBy = "DeviceName";
                    newFilter.Argument = this.SelectedDevice;
                }
            }
            else
            {
                // A content filter ignores the device and IP fields and needs non-empty text,
                // which becomes the argument.
                if(String.IsNullOrEmpty(this.FilterArgument))
                {
                    System.Windows.MessageBox.Show("Please enter a text argument for the filter you are adding.", "Empty argument",
                                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                newFilter.FilterBy = "Content";
                newFilter.Argument = this.FilterArgument;
            }

            // FilterList is set by LoadViewModel.
            this.FilterList.Add(newFilter);
        }

        public ICommand BackButton
        {
            get => this.backButton;
            set => this.backButton = value;
        }

        public bool IsSource
        {
            get => this.isSource;
            set => this.SetField<bool>(ref this.isSource, value, "IsSource");
        }

        public bool IsInclude
        {
            get => this.isInclude;
            set => this.SetField<bool>(ref this.isInclude, value, "IsInclude");
        }

        public string FilterArgument
        {
            get => this.filterArgument;
            set => this.SetField<string>(ref this.filterArgument, value, "FilterArgument");
        }

        public ObservableCollection<string> DeviceList
        {
            get => this.deviceList;
            set
            {
                this.SetField(ref this.deviceList, value, "DeviceList");
                if (value == null)
                    return;
                // Each new collection gets a handler, so additions and removals raise a property
                // change under the name deviceList.
                this.deviceList.CollectionChanged += (sender, args) => this.OnPropertyChanged("deviceList");
            }
        }

        public string SelectedDevice
        {
            get => this.selectedDevice;
            set => this.SetField<string>(ref this.selectedDevice, value, "SelectedDevice");
        }

        public string IPAddress
        {
            get => this.ipAddress;
            set => this.SetField<string>(ref this.ipAddress, value, "IPAddress");
        }

        public ICommand AddFilterButton
        {
            get => this.addFilterButton;
            set => this.addFilterButton = value;
        }

        public ObservableCollection<Filter> FilterList
        {
            get => this.filterList;
            set
            {
                this.SetField(ref this.filterList, value, "FilterList");
                if (value == null)
                    return;
                // Each new list gets a handler, so add, delete and clear are announced as
                // FilterList changes; a null list gets none.
                this.filterList.CollectionChanged += (sender, args) => this.OnPropertyChanged("FilterList");
            }
        }

        public object SelectedFilter
        {
            get => this.selectedFilter;
            set => this.SetField<object>(ref this.selectedFilter, value, "SelectedFilter");
        }

        public ICommand DeleteFilterButton
        {
            get => this.deleteFilterButton;
            set => this.deleteFilterButton = value;
        }

        public ICommand ClearFiltersButton
        {
            get => this.clearFiltersButton;
            set => this.clearFiltersButton = value;
        }

        public ICommand SaveConfigurationButton
        {
            get => this.saveConfigurationButton;
            set => this.saveConfigurationButton = value;
        }

        public System.Windows.Input.ICommand SelectedFilterChanged
        {
            get => this.selectedFilterChanged;
            // Unlike the other command properties, this one raises a change through SetField.
            set => this.SetField<ICommand>(ref this.selectedFilterChanged, value, "SelectedFilterChanged");
        }

        public SortConfig SortConfig
        {
            get => this.sortConfig;
            set
            {
                this.SetField<SortConfig>(ref this.sortConfig, value, "SortConfig");
                // The setter also announces IsSortTimeDate, OrderList, StartDate, EndDate and
                // SelectedOrder, so bindings written against those names re-read; with a null
                // config or no OrderList it stops after IsSortTimeDate.
                this.OnPropertyChanged("IsSortTimeDate");
                if (value == null || value.OrderList == null)
                    return;
                this.OnPropertyChanged("OrderList");
                // Each assignment subscribes to the order list's changes, so assigning the same
                // config again adds another handler.
                this.SortConfig.OrderList.CollectionChanged += (sender, args) => this.OnPropertyChanged("OrderList");
                this.OnPropertyChanged("StartDate");
                this.OnPropertyChanged("EndDate");
                this.OnPropertyChanged("SelectedOrder");
            }
        }
    }
}
