/*
 * Shows pending and cleared health alerts, lets an admin move alerts from pending to cleared or
 * delete cleared ones, and saves every change to the Alerts database table. The Alerts page
 * forwards list selections to commands on AlertsViewModel, which copies the selected Alert's raw
 * message into a bound text property; the page also shows or hides a detail row in the surrounding
 * layout. LoadAlertsViewModel must run before any clear or delete command, because it supplies the
 * two collections, the privilege that gates the commands, and the RefreshLists and
 * UpdateIconStatus callbacks those commands invoke. After each change the view model hands copies
 * of both lists back through RefreshLists, then either rewrites the table or, for delete-all,
 * removes the cleared rows directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace HealthMonitor
{
    /// <summary>
    /// Interaction logic for Alerts.xaml
    /// </summary>
    public partial class Alerts : Page
    {
        public Alerts()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows or hides a detail row. It finds the Grid above the toggle button, then the Grid
        /// above that grid's visual parent, and sets row 2 (the third row) of that outer grid to
        /// 100 device-independent pixels when checked or 0 when unchecked. If either grid is not
        /// found, nothing changes.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The sender must be a ToggleButton with a non-null IsChecked; a three-state button in
            // its indeterminate state would make .Value throw.
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.Value)
            {
                var parent = DraggableExtender.FindAncestor<Grid>(sender as DependencyObject);
                if (parent != null)
                {
                    var grandparent = DraggableExtender.FindAncestor<Grid>(System.Windows.Media.VisualTreeHelper.GetParent(parent));
                    if (grandparent != null)
                    {
                        // The outer grid needs at least three row definitions, or this index
                        // throws ArgumentOutOfRangeException.
                        grandparent.RowDefinitions[2].Height = new GridLength(100);
                    }
                }
            }
            else
            {
                var parent = DraggableExtender.FindAncestor<Grid>(sender as DependencyObject);
                if (parent != null)
                {
                    var grandparent = DraggableExtender.FindAncestor<Grid>(System.Windows.Media.VisualTreeHelper.GetParent(parent));
                    if (grandparent != null)
                    {
                        grandparent.RowDefinitions[2].Height = new GridLength(0);
                    }
                }
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// Passes a new selection in either list on to the view model, which shows its message.
        /// </summary>
        private void PendingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as AlertsViewModel).SelectedPendingAlertChanged.Execute(null);
        }

        /// <summary>
        /// Like the pending-list handler, this relies on DataContext being an AlertsViewModel; with
        /// any other context the as-cast yields null and the call throws NullReferenceException.
        /// </summary>
        private void ClearedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as AlertsViewModel).SelectedClearedAlertChanged.Execute(null);
        }
    }

    /// <summary>
    /// Holds the two alert lists, the current selections and their messages, and one command per
    /// button; SetField, OnPropertyChanged and OnChangePage come from BaseViewModel.
    /// </summary>
    class AlertsViewModel : BaseViewModel
    {

        public AlertsViewModel()
        {
            // Each CanExecute predicate reads its Can flag when queried instead of capturing its
            // value, so the privilege check in LoadAlertsViewModel changes what the commands
            // allow; until that check runs, every flag is true.
            this.BackButton = new RelayCommand((object param) => this.ChangePageBack(param), (object param) => true);
            this.CanClearAlert = true;
            this.ClearAlertButton = new RelayCommand((object param) => this.ClearAlertButtonPressed(param), (object param) => this.CanClearAlert);
            this.CanClearAll = true;
            this.ClearAllButton = new RelayCommand((object param) => this.ClearAllButtonPressed(param), (object param) => this.CanClearAll);
            this.CanDeleteAlert = true;
            this.DeleteAlertButton = new RelayCommand((object param) => this.DeleteAlertButtonPressed(param), (object param) => this.CanDeleteAlert);
            this.CanDeleteAll = true;
            this.DeleteAllButton = new RelayCommand((object param) => this.DeleteAllButtonPressed(param), (object param) => this.CanDeleteAll);
            this.CanAlertConfiguration = true;
            this.AlertConfigurationButton = new RelayCommand((object param) => this.ChangePageToAlertConfiguration(param), (object param) => this.CanAlertConfiguration);
            this.SelectedPendingAlertChanged = new RelayCommand((object param) => this.OnSelectedPendingAlertChanged(param), (object param) => true);
            this.SelectedClearedAlertChanged = new RelayCommand((object param) => this.OnSelectedClearedAlertChanged(param), (object param) => true);
        }

        /// <summary>
        /// Set by LoadAlertsViewModel and called with a status and a device name when alerts are
        /// cleared.
        /// </summary>
        private Action<IconStatus, String> UpdateIconStatus;

        /// <summary>
        /// Expects StringProperties to hold the user name at index 0 and the privilege at index 1.
        /// The privilege is lowercased before comparing, so "Admin" or "ADMIN" enables all five Can
        /// flags and any other value disables them; a null privilege would throw on ToLower.
        /// </summary>
        public void LoadAlertsViewModel(ChangePageEventArgs args, List<Alert> PendingAlertsList, List<Alert> ClearedAlertsList, Func<List<Alert>, List<Alert>, bool> UpdateAlertsLists, Action<IconStatus, String> updateicon)
        {
            this.Username = args.StringProperties[0];
            this.Privilege = args.StringProperties[1];
            if (this.Privilege.ToLower() != "admin")
            {
                this.CanClearAlert = false;
                this.CanClearAll = false;
                this.CanDeleteAlert = false;
                this.CanDeleteAll = false;
                this.CanAlertConfiguration = false;
            }
            else {
                this.CanClearAlert = true;
                this.CanClearAll = true;
                this.CanDeleteAlert = true;
                this.CanDeleteAll = true;
                this.CanAlertConfiguration = true;
            }
            // The new collections copy the lists' contents, so adding or removing here does not
            // change the caller's lists, which only see updates through RefreshLists. The Alert
            // objects themselves are shared, so setting IsPending is visible to the caller at
            // once.
            this.PendingAlerts = new System.Collections.ObjectModel.ObservableCollection<Alert>(PendingAlertsList);
            this.ClearedAlerts = new System.Collections.ObjectModel.ObservableCollection<Alert>(ClearedAlertsList);
            this.RefreshLists = UpdateAlertsLists;
            this.UpdateIconStatus = updateicon;
        }

        /// <summary>
        /// Only a non-null selection updates the text, so when the selection is cleared the last
        /// shown message stays. A selected item that is not an Alert would make the as-cast null
        /// and the call throw.
        /// </summary>
        public void OnSelectedPendingAlertChanged(Object param)
        {
            if (this.SelectedPending != null)
            {
                this.PendingRawMessage = (this.SelectedPending as Alert).GetRawMessage();
            }
        }

        public void OnSelectedClearedAlertChanged(Object param)
        {
            if (this.SelectedCleared != null)
            {
                this.ClearedRawMessage = (this.SelectedCleared as Alert).GetRawMessage();
            }
        }

        public void ChangePageBack(Object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(Intro);
            // Passes the user name and privilege on in the order LoadAlertsViewModel reads them,
            // so the next page finds them at indexes 0 and 1.
            args.StringProperties = new string[2] { this.Username, this.Privilege };
            OnChangePage(args);
        }

        public void ChangePageToAlertConfiguration(Object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(AlertConfiguration);
            args.StringProperties = new string[2] { this.Username, this.Privilege };
            OnChangePage(args);
        }

        /// <summary>
        /// A selection that is not an Alert is treated like no selection, and nothing happens. The
        /// alert is removed from the pending list before the device check, so only the remaining
        /// alerts count: with two pending alerts for one device, clearing the first leaves the icon
        /// alone and clearing the second sets it to Normal.
        /// </summary>
        public void ClearAlertButtonPressed(Object parameter)
        {
            Alert alert = (this.SelectedPending as Alert);
            if (alert != null)
            {
                this.PendingAlerts.Remove(alert);
                alert.IsPending = false;
                this.ClearedAlerts.Add(alert);
                // The icon for the cleared alert's device is set back to normal once no other
                // pending alert exists for the same device.
                if (!this.PendingAlerts.Any(a => a.Device == alert.Device))
                    this.UpdateIconStatus(IconStatus.Normal, alert.Device);
                // RefreshLists receives fresh List copies rather than the observable collections,
                // and its bool result is not used.
                this.RefreshLists(this.PendingAlerts.ToList<Alert>(), this.ClearedAlerts.ToList<Alert>());
                this.RefreshDB();
            }
        }

        /// <summary>
        /// Marks every pending alert as cleared and appends it to the cleared list. Each alert's
        /// device icon is set to Normal once per alert, so a device with three pending alerts gets
        /// three calls.
        /// </summary>
        public void ClearAllButtonPressed(Object parameter)
        {
            foreach (Alert a in this.PendingAlerts)
            {
                a.IsPending = false;
                this.ClearedAlerts.Add(a);
                this.UpdateIconStatus(IconStatus.Normal, a.Device);
            }
            // The pending collection is emptied only after the loop, because changing a collection
            // while a foreach enumerates it throws InvalidOperationException.
            this.PendingAlerts.Clear();
            this.RefreshLists(this.PendingAlerts.ToList<Alert>(), this.ClearedAlerts.ToList<Alert>());
            this.RefreshDB();
        }

        /// <summary>
        /// Removes the selected cleared alert, then rewrites the whole table from the remaining
        /// collections so its row disappears. Nothing happens when the selection is null or not an
        /// Alert.
        /// </summary>
        public void DeleteAlertButtonPressed(Object parameter)
        {
            Alert alert = (this.SelectedCleared as Alert);
            if (alert != null)
            {
                this.ClearedAlerts.Remove(alert);
                this.RefreshDB();
                this.RefreshLists(this.PendingAlerts.ToList<Alert>(), this.ClearedAlerts.ToList<Alert>());
            }
        }

        /// <summary>
        /// Removes every cleared alert in memory, but instead of rewriting the table it deletes
        /// only rows stored with IsPending=0, leaving pending rows untouched.
        /// </summary>
        public void DeleteAllButtonPressed(Object parameter)
        {
            this.ClearedAlerts.Clear();
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                String SQL = "DELETE FROM Alerts WHERE IsPending=0";
                db.Establish_DB_Command(SQL);
                db.Execute_SQL();
                db.Close_DB_Connection();
            }
            this.RefreshLists(this.PendingAlerts.ToList<Alert>(), this.ClearedAlerts.ToList<Alert>());
        }

        /// <summary>
        /// Empties the Alerts table and reinserts every pending alert, then every cleared alert,
        /// in one transaction, so a failure partway leaves the table as it was.
        /// </summary>
        public void RefreshDB()
        {
            // The using block disposes the DBUtil even if a statement throws; in that case
            // Commit_Transaction is never reached.
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                db.Begin_Transaction();
                String SQL = "DELETE FROM Alerts";
                db.Establish_DB_Command(SQL);
                db.Execute_SQL();
                // Pending alerts are inserted before cleared ones. The IsPending value written
                // comes from each alert's flag, so clearing an alert in memory and then calling
                // this method is what moves its row between the two groups in the table.
                foreach (Alert a in this.PendingAlerts)
                {
                    SQL = "INSERT INTO Alerts(TriggerName, Device, Date, Time, Description, IsPending) VALUES(@trigg, @dev, @date, @time, @desc, @pend)";
                    db.Establish_DB_Command(SQL);
                    db.CmdToExecute.Parameters.AddWithValue("@trigg", a.TriggerName);
                    db.CmdToExecute.Parameters.AddWithValue("@dev", a.Device);
                    // Date and time are stored as the current culture's short date and short time
                    // strings, so seconds are not kept and the stored format depends on the
                    // machine's culture settings.
                    db.CmdToExecute.Parameters.AddWithValue("@date", a.DateString);
                    db.CmdToExecute.Parameters.AddWithValue("@time", a.TimeString);
                    db.CmdToExecute.Parameters.AddWithValue("@desc", a.Description);
                    db.CmdToExecute.Parameters.AddWithValue("@pend", a.IsPending);
                    db.Execute_SQL();
                }
                foreach (Alert a in this.ClearedAlerts)
                {
                    SQL = "INSERT INTO Alerts(TriggerName, Device, Date, Time, Description, IsPending) VALUES(@trigg, @dev, @date, @time, @desc, @pend)";
                    db.Establish_DB_Command(SQL);
                    db.CmdToExecute.Parameters.AddWithValue("@trigg", a.TriggerName);
                    db.CmdToExecute.Parameters.AddWithValue("@dev", a.Device);
                    db.CmdToExecute.Parameters.AddWithValue("@date", a.DateString);
                    db.CmdToExecute.Parameters.AddWithValue("@time", a.TimeString);
                    db.CmdToExecute.Parameters.AddWithValue("@desc", a.Description);
                    db.CmdToExecute.Parameters.AddWithValue("@pend", a.IsPending);
                    db.Execute_SQL();
                }
                db.Commit_Transaction();
                db.Close_DB_Connection();
            }
        }

        private System.Windows.Input.ICommand backButton;
        public System.Windows.Input.ICommand BackButton
        {
            get
            {
                return this.backButton;
            }
            set
            {
                this.backButton = value;
            }
        }



        private System.Collections.ObjectModel.ObservableCollection<Alert> pendingAlerts;
        /// <summary>
        /// Besides the usual notification on assignment, every add, remove or clear in the
        /// collection raises PropertyChanged for PendingAlerts, so bindings re-read the property
        /// whenever its contents change.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Alert> PendingAlerts
        {
            get
            {
                return this.pendingAlerts;
            }
            set
            {
                this.SetField<System.Collections.ObjectModel.ObservableCollection<Alert>>(ref this.pendingAlerts, value, "PendingAlerts");
                if (value != null)
                {
                    this.pendingAlerts.CollectionChanged += (sender, e) =>
                    {
                        OnPropertyChanged("PendingAlerts");
                    };
                }
            }
        }

        /// <summary>
        /// The commands that read this cast it to Alert; null means no pending alert is selected.
        /// </summary>
        private object selectedPending;
        public object SelectedPending
        {
            get
            {
                return this.selectedPending;
            }
            set
            {
                this.SetField<object>(ref this.selectedPending, value, "SelectedPending");
            }
        }

        private string pendingRawMessage;
        public string PendingRawMessage
        {
            get
            {
                return this.pendingRawMessage;
            }
            set
            {
                this.SetField<string>(ref this.pendingRawMessage, value, "PendingRawMessage");
            }
        }

        private System.Windows.Input.ICommand clearAlertButton;
        public System.Windows.Input.ICommand ClearAlertButton
        {
            get
            {
                return this.clearAlertButton;
            }
            set
            {
                this.clearAlertButton = value;
            }
        }

        /// <summary>
        /// A plain field with no change notification. The commands' CanExecute predicates read it
        /// directly, so the gate is whatever value it holds when WPF queries the command.
        /// </summary>
        private bool canClearAlert;
        public bool CanClearAlert
        {
            get
            {
                return this.canClearAlert;
            }
            set
            {
                this.canClearAlert = value;
            }
        }

        private System.Windows.Input.ICommand clearAllButton;
        public System.Windows.Input.ICommand ClearAllButton
        {
            get
            {
                return this.clearAllButton;
            }
            set
            {
                this.clearAllButton = value;
            }
        }

        private bool canClearAll;
        public bool CanClearAll
        {
            get
            {
                return this.canClearAll;
            }
            set
            {
                this.canClearAll = value;
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<Alert> clearedAlerts;
        /// <summary>
        /// Re-raises PropertyChanged for ClearedAlerts on every collection change, the same way
        /// PendingAlerts does.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Alert> ClearedAlerts
        {
            get
            {
                return this.clearedAlerts;
            }
            set
            {
                this.SetField<System.Collections.ObjectModel.ObservableCollection<Alert>>(ref this.clearedAlerts, value, "ClearedAlerts");
                if (value != null)
                {
                    this.clearedAlerts.CollectionChanged += (sender, e) =>
                    {
                        OnPropertyChanged("ClearedAlerts");
                    };
                }
            }
        }

        private object selectedCleared;
        public object SelectedCleared
        {
            get
            {
                return this.selectedCleared;
            }
            set
            {
                this.SetField<object>(ref this.selectedCleared, value, "SelectedCleared");
            }
        }

        private string clearedRawMessage;
        public string ClearedRawMessage
        {
            get
            {
                return this.clearedRawMessage;
            }
            set
            {
                this.SetField<string>(ref this.clearedRawMessage, value, "ClearedRawMessage");
            }
        }

        private System.Windows.Input.ICommand deleteAlertButton;
        public System.Windows.Input.ICommand DeleteAlertButton
        {
            get
            {
                return this.deleteAlertButton;
            }
            set
            {
                this.deleteAlertButton = value;
            }
        }

        private bool canDeleteAlert;
        public bool CanDeleteAlert
        {
            get
            {
                return this.canDeleteAlert;
            }
            set
            {
                this.canDeleteAlert = value;
            }
        }

        private System.Windows.Input.ICommand deleteAllButton;
        public System.Windows.Input.ICommand DeleteAllButton
        {
            get
            {
                return this.deleteAllButton;
            }
            set
            {
                this.deleteAllButton = value;
            }
        }

        private bool canDeleteAll;
        public bool CanDeleteAll
        {
            get
            {
                return this.canDeleteAll;
            }
            set
            {
                this.canDeleteAll = value;
            }
        }

        private System.Windows.Input.ICommand alertConfigurationButton;
        public System.Windows.Input.ICommand AlertConfigurationButton
        {
            get
            {
                return this.alertConfigurationButton;
            }
            set
            {
                this.alertConfigurationButton = value;
            }
        }

        private bool canAlertConfiguration;
        public bool CanAlertConfiguration
        {
            get
            {
                return this.canAlertConfiguration;
            }
            set
            {
                this.canAlertConfiguration = value;
            }
        }

        /// <summary>
        /// Supplied by LoadAlertsViewModel; called after each clear or delete with copies of the
        /// pending and cleared lists, in that order.
        /// </summary>
        private Func<List<Alert>, List<Alert>, bool> refreshLists;
        public Func<List<Alert>, List<Alert>, bool> RefreshLists
        {
            get { return refreshLists; }
            set { refreshLists = value; }
        }

        /// <summary>
        /// Executed by the page's selection handlers, which is how the view model learns that the
        /// pending selection changed.
        /// </summary>
        private System.Windows.Input.ICommand selectedPendingAlertChanged;
        public System.Windows.Input.ICommand SelectedPendingAlertChanged
        {
            get { return selectedPendingAlertChanged; }
            set { selectedPendingAlertChanged = value; }
        }

        private System.Windows.Input.ICommand selectedClearedAlertChanged;
        public System.Windows.Input.ICommand SelectedClearedAlertChanged
        {
            get { return selectedClearedAlertChanged; }
            set { selectedClearedAlertChanged = value; }
        }
    }


    /// <summary>
    /// Data for one alert. The constructor starts it with an empty trigger name and description,
    /// the current local time, and not pending; Device stays null until set.
    /// </summary>
    public class Alert
    {
        private string triggerName;
        public Alert()
        {
            this.TriggerName = "";
            this.Date = DateTime.Now;
            this.Description = "";
            this.IsPending = false;
        }

        /// <summary>
        /// Builds four labeled parts separated by CRLF, with the description on its own line after
        /// its label; date and time use the current culture's short formats.
        /// </summary>
        public String GetRawMessage()
        {
            return "TriggerName: " + this.triggerName + "\r\nDate: " + this.date.ToShortDateString() + "\r\nTime: " + this.date.ToShortTimeString() + "\r\nDescription:\r\n" + this.description;
        }

        public string TriggerName
        {
            get { return triggerName; }
            set { triggerName = value; }
        }
        DateTime date;

        public System.DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// Both strings are derived from Date on every read, and these are the values RefreshDB
        /// stores.
        /// </summary>
        public string TimeString
        {
            get { return this.Date.ToShortTimeString(); }
        }

        public string DateString
        {
            get { return this.Date.ToShortDateString(); }
        }
        string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        bool isPending;

        public bool IsPending
        {
            get { return isPending; }
            set { isPending = value; }
        }
        string device;

        public string Device
        {
            get { return device; }
            set { device = value; }
        }
    }
}
