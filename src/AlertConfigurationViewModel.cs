/*
 * Backs the alert-trigger page. It loads the known device names and the saved triggers, with their
 * sources and text triggers, from the database. The user can build a new trigger from form fields
 * and edit the trigger list in memory, and the whole list is written back on save. LoadViewModel
 * must run first: it creates the source and text-trigger collections, fills DeviceNames and
 * TriggerList, sets the form defaults and stores the refresh callback that SaveToDatabase invokes.
 * Each button is a RelayCommand bound to one handler that changes only view-model state. Nothing
 * reaches the database until SaveToDatabase rewrites the AlertTriggers, TriggerSources and
 * TextTriggers tables, whose rows are linked in code only through AlertName.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace HealthMonitor
{
    /// <summary>
    /// Holds two groups of state. One is the trigger list and the current selection. The other is
    /// the form for a new trigger: name, four protocol flags, a source list, 23 event flags, text
    /// triggers and an email flag. Bound properties are stored through SetField with their own
    /// name, and the four collection properties also forward their CollectionChanged to a
    /// notification for the property itself.
    /// </summary>
    class AlertConfigurationViewModel : BaseViewModel
    {
        private ICommand backButton;

        /// <summary>
        /// Replaced as a whole by PopulateTriggerList. After that, only OnAddTriggerPress and
        /// OnDeleteTriggerPress change its contents, and SaveToDatabase writes it out as the
        /// complete set of triggers.
        /// </summary>
        private ObservableCollection<AlertTrigger> triggerList;
        /// <summary>
        /// Null when nothing is selected. OnDeleteTriggerPress sets it back to null and
        /// OnAddTriggerPress points it at the trigger it just added; every trigger handler returns
        /// early on null.
        /// </summary>
        private AlertTrigger selectedTrigger;
        private ICommand selectedTriggerChanged;
        /// <summary>
        /// Built by SelectedTrigger.GetTriggerDescription(). Only the selection-change and
        /// activate-toggle handlers recompute it, so after a delete or an add the previous text
        /// stays on screen.
        /// </summary>
        private string triggerDescription;
        private ICommand activateToggleTrigger;
        private ICommand deleteTrigger;

        /// <summary>
        /// Compared with existing names before a trigger is added. It is not trimmed, so a name
        /// made only of spaces passes the empty check.
        /// </summary>
        private string newAlertName;

        /// <summary>
        /// The form's protocol choices. OnAddTriggerPress rejects a new trigger when all four are
        /// false.
        /// </summary>
        private bool isSNMP;
        private bool isUDP;
        private bool isTCP;
        private bool isSYSLOG;

        /// <summary>
        /// Filled from the Devices table each time LoadViewModel runs; no handler in this class
        /// adds to or removes from it.
        /// </summary>
        private ObservableCollection<string> deviceNames;
        /// <summary>
        /// SelectedDevice and IpAddress are two ways to name one source. When both are filled,
        /// OnIncludeSourceDevicePress adds the device and leaves the typed address untouched.
        /// </summary>
        private string selectedDevice;
        private string ipAddress;
        private ICommand includeSourceDevice;
        /// <summary>
        /// Working list for the trigger being built. OnAddTriggerPress copies it and
        /// DefaultAlertConfigs clears it; it is null only before LoadViewModel and after Dispose.
        /// </summary>
        private ObservableCollection<string> currentSourcesList;
        private string selectedCurrentSource;
        private ICommand removeSourceDevice;
        private ICommand clearTriggerSources;

        private ICommand toggleAll;
        /// <summary>
        /// State of the select-all box. OnToggleAllPress copies it into every event flag, but
        /// changing a single flag never updates it.
        /// </summary>
        private bool toggleAllCheck;
        /// <summary>
        /// One flag per event type, 23 in all, each copied one by one into the new AlertTrigger by
        /// OnAddTriggerPress.
        /// </summary>
        private bool coldStartEvent;
        private bool warmStartEvent;
        private bool linkUpEvent;
        private bool linkDownEvent;
        private bool authenticationFailureEvent;
        private bool poeOnEvent;
        private bool poeOffEvent;
        private bool securPortEvent;
        private bool portOverloadEvent;
        private bool portShortCircuitEvent;
        private bool portMPSErrorEvent;
        private bool portSevereShortCircuitEvent;
        private bool portThermalShutdownEvent;
        private bool portTemperatureLimitEvent;
        private bool mainPowerOverloadEvent;
        private bool poeAutoCheckTimeoutEvent;
        private bool powerBudgetExceededEvent;
        private bool powerBudgetAttemptingRestoreEvent;
        private bool powerBudgetStoppedAttemptsToRestoreEvent;
        private bool powerBudgetUnderSafeLevelsEvent;
        private bool pseOverloadProtectionEvent;
        private bool trafficDetectedEvent;
        private bool lossOfTrafficDetectedEvent;

        private string newTextTrigger;
        private ICommand addTextTrigger;
        /// <summary>
        /// Text triggers for the trigger being built, handled like CurrentSourcesList: copied when
        /// a trigger is added, then cleared by DefaultAlertConfigs.
        /// </summary>
        private ObservableCollection<string> textTriggersList;
        private string selectedTextTrigger;
        private ICommand removeTextTrigger;
        private ICommand clearTextTriggers;

        /// <summary>
        /// Copied into each new trigger and stored in the SendEmailWithAlert column.
        /// </summary>
        private bool sendEmailWithAlert;



        private ICommand addTrigger;
        private ICommand saveButton;

        /// <summary>
        /// Callback handed in by LoadViewModel and invoked at the end of every SaveToDatabase call.
        /// It is null until LoadViewModel has run, so a save before then throws
        /// NullReferenceException.
        /// </summary>
        private Action RefreshTriggers;


        /// <summary>
        /// Only wires the commands; data and collections are loaded later by LoadViewModel. Every
        /// canExecute lambda returns true, so the buttons are always enabled and each handler has
        /// to guard its own inputs.
        /// </summary>
        public AlertConfigurationViewModel()
        {
            BackButton = new RelayCommand(ChangePageBack, param => true);

            SelectedTriggerChanged = new RelayCommand(OnSelectedTriggerChanged, param => true);
            ActivateToggleTrigger = new RelayCommand(OnActivateToggleTriggerPress, param => true);
            DeleteTrigger = new RelayCommand(OnDeleteTriggerPress, param => true);

            IncludeSourceDevice = new RelayCommand(OnIncludeSourceDevicePress, param => true);
            RemoveSourceDevice = new RelayCommand(OnRemoveSourceDevicePress, param => true);
            ClearTriggerSources = new RelayCommand(OnClearTriggerSourcesPress, param => true);

            ToggleAll = new RelayCommand(OnToggleAllPress, param => true);

            AddTextTrigger = new RelayCommand(OnAddTextTriggerPress, param => true);
            RemoveTextTrigger = new RelayCommand(OnRemoveTextTriggerPress, param => true);
            ClearTextTriggers = new RelayCommand(OnClearTextTriggersPress, param => true);

            AddTrigger = new RelayCommand(OnAddTriggerPress, param => true);
            SaveButton = new RelayCommand(OnSaveButtonPress, param => true);
        }



        #region Clean up memory

        /// <summary>
        /// Lets the body of Dispose(bool) run once; later calls do nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Runs BaseDispose, then sets every reference-typed property to null through its setter.
        /// Because of that, the collection setters take their null branch and attach no handler.
        /// The bool flags keep their values, and the steps are the same whether disposing is true
        /// or false.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }

                //Called from base class (contains disposing of commands and event handlers)
                BaseDispose();

                BackButton = null;
                TriggerList = null;
                SelectedTrigger = null;
                SelectedTriggerChanged = null;
                TriggerDescription = null;
                ActivateToggleTrigger = null;
                DeleteTrigger = null;
                NewAlertName = null;
                DeviceNames = null;
                SelectedDevice = null;
                IpAddress = null;
                IncludeSourceDevice = null;
                CurrentSourcesList = null;
                SelectedCurrentSource = null;
                RemoveSourceDevice = null;
                ClearTriggerSources = null;
                ToggleAll = null;
                NewTextTrigger = null;
                AddTextTrigger = null;
                TextTriggersList = null;
                SelectedTextTrigger = null;
                RemoveTextTrigger = null;
                ClearTextTriggers = null;
                AddTrigger = null;
                SaveButton = null;

                disposed = true;
            }
        }

        /// <summary>
        /// Suppressing finalization after an explicit call keeps the finalizer from reaching
        /// Dispose(false) later. The disposed flag would also turn that call into a no-op.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reached by the garbage collector only when Dispose() was never called.
        /// </summary>
        ~AlertConfigurationViewModel()
        {
            Dispose(false);
        }

        #endregion End of clean up memory



        // Overload of LoadViewModel from BaseViewModel
        public void LoadViewModel(ChangePageEventArgs args, Action refreshTriggers)
        {
            //Load all shared properties from Base ViewModel (ie: Username)
            base.LoadViewModel(args);

            //Initialize the current sources list
            CurrentSourcesList = new ObservableCollection<string>();

            //Initialize the TextTriggers List
            TextTriggersList = new ObservableCollection<string>();

            //Load all the known device names from the database into Device Names list
            PopulateDeviceNames();

            //Load all the alert triggers from the database
            PopulateTriggerList();

            //Set the default values for a new alert configuration
            PopulateDeviceNewAlertConfig();

            // Kept for SaveToDatabase, which calls it after every save; none of the loads above
            // use it.
            RefreshTriggers = refreshTriggers;
        }



        /// <summary>
        /// Writes the backing fields, then tells the page that every property may have changed.
        /// SendEmailWithAlert is not set here and stays false on first load; DefaultAlertConfigs
        /// later sets it to true.
        /// </summary>
        public void PopulateDeviceNewAlertConfig()
        {
            // All four protocols start selected. A new trigger therefore passes the protocol check
            // in OnAddTriggerPress unless the user clears every box.
            isSNMP = true;
            isUDP = true;
            isTCP = true;
            isSYSLOG = true;

            // Starts checked, which matches the 23 event flags below all starting true.
            toggleAllCheck = true;
            coldStartEvent = true;
            warmStartEvent = true;
            linkUpEvent = true;
            linkDownEvent = true;
            authenticationFailureEvent = true;
            poeOnEvent = true;
            poeOffEvent = true;
            securPortEvent = true;
            portOverloadEvent = true;
            portShortCircuitEvent = true;
            portMPSErrorEvent = true;
            portSevereShortCircuitEvent = true;
            portThermalShutdownEvent = true;
            portTemperatureLimitEvent = true;
            mainPowerOverloadEvent = true;
            poeAutoCheckTimeoutEvent = true;
            powerBudgetExceededEvent = true;
            powerBudgetAttemptingRestoreEvent = true;
            powerBudgetStoppedAttemptsToRestoreEvent = true;
            powerBudgetUnderSafeLevelsEvent = true;
            pseOverloadProtectionEvent = true;
            trafficDetectedEvent = true;
            lossOfTrafficDetectedEvent = true;

            OnPropertyChanged(String.Empty);
        }



        /// <summary>
        /// Rebuilds TriggerList from three tables. It runs one query for all AlertTriggers rows,
        /// then, for each row, one query on TriggerSources and one on TextTriggers, matched by
        /// AlertName. With 3 saved triggers that is 1 + 2 × 3 = 7 queries on one connection. The
        /// new collection replaces the old one, so an earlier SelectedTrigger object is no longer
        /// in the list.
        /// </summary>
        public void PopulateTriggerList()
        {
            TriggerList = new ObservableCollection<AlertTrigger>();

            // One DBUtil and one connection serve every query here. The using block disposes it
            // even if a cast below throws.
            using (DBUtil dbUtil = new DBUtil())
            {
                //Establish connection to database
                dbUtil.Establish_DB_Connection();

                // Get the saved alert triggers from the database
                string query = "SELECT * FROM AlertTriggers";
                dbUtil.Establish_DB_Command(query);

                // Fill triggers DataTable with parameters list being empty
                using (DataTable dataTable = dbUtil.Get_DataTable())
                {
                    AlertTrigger trigger;

                    //Iterate through all sets of values in the queried database item.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // A new AlertTrigger is created for each row, so every list entry is its
                        // own object even though the variable is reused.
                        trigger = new AlertTrigger();

                        trigger.AlertName = row["AlertName"].ToString();

                        // These are direct casts. A NULL in any of these columns comes back as
                        // DBNull, the cast throws InvalidCastException, and the whole load ends.
                        trigger.IsSNMP = (bool)row["IsSNMP"];
                        trigger.IsUDP = (bool)row["IsUDP"];
                        trigger.IsTCP = (bool)row["IsTCP"];
                        trigger.IsSYSLOG = (bool)row["IsSYSLOG"];

                        trigger.SendEmailWithAlert = (bool)row["SendEmailWithAlert"];

                        trigger.IsActive = (bool)row["IsActive"];

                        // The event columns are left to AlertTrigger.ReadEvents, which receives
                        // the whole row.
                        trigger.ReadEvents(row);

                        // The outer rows are already held in dataTable, so the shared command can
                        // be replaced for this per-trigger query while the loop goes on.
                        query = "SELECT Source FROM TriggerSources WHERE AlertName = @alert";
                        dbUtil.Establish_DB_Command(query);

                        // The name is bound as a parameter rather than placed in the SQL text, so
                        // names containing quotes still match.
                        dbUtil.CmdToExecute.Parameters.AddWithValue("@alert",trigger.AlertName);

                        using (DataTable sourceTable = dbUtil.Get_DataTable())
                        {
                            // Field<string> turns a NULL Source into null, so the list can hold
                            // null entries. A trigger with no source rows gets an empty list,
                            // never null.
                            trigger.Sources = sourceTable.AsEnumerable().Select(dr => dr.Field<string>("Source")).ToList();
                        }

                        query = "SELECT TextTrigger FROM TextTriggers WHERE AlertName = @alert";
                        dbUtil.Establish_DB_Command(query);
                        dbUtil.CmdToExecute.Parameters.AddWithValue("@alert", trigger.AlertName);

                        using (DataTable textTable = dbUtil.Get_DataTable())
                        {
                            // Text triggers follow the same pattern. The query has no ORDER BY, so
                            // their order is whatever the database returns.
                            trigger.TextTriggersList = textTable.AsEnumerable().Select(dr => dr.Field<string>("TextTrigger")).ToList();
                        }

                        //Add imported trigger to the list of alert triggers.
                        TriggerList.Add(trigger);
                    }

                    //Close connection to database
                    dbUtil.Close_DB_Connection();
                }
            }
        }



        // Fills up Device Names from the list of Devices in the database
        public void PopulateDeviceNames()
        {
            // Replaces DeviceNames with a new collection of every DeviceName value, in the order
            // returned. NULL names become null entries, and an empty Devices table gives an empty
            // list.
            using (DBUtil dbUtil = new DBUtil())
            {
                //Establish connection to database
                dbUtil.Establish_DB_Connection();

                // Get information about the known devices from the database
                string query = "SELECT DeviceName FROM Devices";
                dbUtil.Establish_DB_Command(query);

                // Fill devices DataTable with parameters list being empty
                using (DataTable dataTable = dbUtil.Get_DataTable())
                {
                    // OfType<DataRow>() turns the non-generic Rows collection into
                    // IEnumerable<DataRow>, so LINQ can project the names.
                    DeviceNames = new ObservableCollection<string>(dataTable.Rows.OfType<DataRow>().Select(dr => dr.Field<string>("DeviceName")).ToList());
                }

                //Close connection to database
                dbUtil.Close_DB_Connection();
            }
        }



        /// <summary>
        /// Moves to the Alerts page, passing Username and then Privilege in StringProperties. No
        /// save happens here, so unsaved changes to TriggerList are not written before leaving.
        /// </summary>
        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(Alerts);

            //Create args.StringProperties and add all values to be passed to
            //the new ViewModel as strings.
            args.StringProperties = new string[] { Username, Privilege };

            OnChangePage(args);
        }


        //Update the trigger description on selection change.
        public void OnSelectedTriggerChanged(object param)
        {
            // Deselection and deletion set SelectedTrigger to null. The early return leaves
            // TriggerDescription showing its last text.
            if(SelectedTrigger == null)
            {
                return;
            }

            TriggerDescription = SelectedTrigger.GetTriggerDescription();
        }



        //Toggles active status of the selected Trigger
        public void OnActivateToggleTriggerPress(object param)
        {
            if (SelectedTrigger == null)
            {
                return;
            }

            // Flips the flag on the object held in TriggerList, so the list entry itself changes.
            // The description is rebuilt right after so that the page shows the new state.
            SelectedTrigger.IsActive = !SelectedTrigger.IsActive;

            TriggerDescription = SelectedTrigger.GetTriggerDescription();
        }

        public void OnDeleteTriggerPress(object param)
        {
            if (SelectedTrigger == null)
            {
                return;
            }

            // Removes the trigger from the in-memory list by reference; its database rows stay
            // until the next save. TriggerDescription is not cleared.
            TriggerList.Remove(SelectedTrigger);
            // Cleared because the removed object is no longer in the list.
            SelectedTrigger = null;
        }


        public void OnIncludeSourceDevicePress(object param)
        {
            // There is nothing to add when both inputs are null or empty.
            if (String.IsNullOrEmpty(SelectedDevice) && String.IsNullOrEmpty(IpAddress))
            {
                return;
            }
            else if (CurrentSourcesList == null)
            {
                return;
            }

            //If an IP Address is being entered check if it is valid
            if (String.IsNullOrEmpty(SelectedDevice))
            {
                // The IP path runs only when no device is selected. If both inputs are filled, the
                // device wins and the typed address stays in its box.
                System.Net.IPAddress ipAddress;
                if (!System.Net.IPAddress.TryParse(IpAddress, out ipAddress))
                {
                    MessageBox.Show("Could not verify IP adress validity. Please make sure you enter it in the following Format:\r\n\t\txxx.xxx.xxx.xxx", "IP Address Invalid!", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // There is no duplicate check, so the same address can be added more than once.
                // Clearing the box afterwards means the next press needs fresh input.
                CurrentSourcesList.Add(IpAddress);
                IpAddress = "";
                return;
            }

            // Also added without a duplicate check. The selection is then cleared, so the next
            // press falls through to the IP path or the empty-input return.
            CurrentSourcesList.Add(SelectedDevice);
            SelectedDevice = null;
        }


        public void OnRemoveSourceDevicePress(object param)
        {
            if (SelectedCurrentSource == null)
            {
                return;
            }
            else if (CurrentSourcesList == null)
            {
                return;
            }

            // ObservableCollection.Remove deletes only the first equal string. With a source added
            // twice, one press removes one copy.
            CurrentSourcesList.Remove(SelectedCurrentSource);
            SelectedCurrentSource = null;
        }

        public void OnClearTriggerSourcesPress(object param)
        {
            if (CurrentSourcesList == null)
            {
                return;
            }

            // Clear raises a single CollectionChanged reset, so the handler attached in the
            // CurrentSourcesList setter fires once for the whole list.
            CurrentSourcesList.Clear();
        }



        /// <summary>
        /// Copies the current ToggleAllCheck value into all 23 event flags through their setters.
        /// For example, with the box unchecked every flag becomes false, and OnAddTriggerPress
        /// would still accept a trigger with no event selected, because it checks only name and
        /// protocols.
        /// </summary>
        public void OnToggleAllPress(object param)
        {
            this.ColdStartEvent = ToggleAllCheck;
            this.WarmStartEvent = ToggleAllCheck;
            this.LinkUpEvent = ToggleAllCheck;
            this.LinkDownEvent = ToggleAllCheck;
            this.AuthenticationFailureEvent = ToggleAllCheck;
            this.PoeOnEvent = ToggleAllCheck;
            this.PoeOffEvent = ToggleAllCheck;
            this.SecurPortEvent = ToggleAllCheck;
            this.PortOverloadEvent = ToggleAllCheck;
            this.PortShortCircuitEvent = ToggleAllCheck;
            this.PortMPSErrorEvent = ToggleAllCheck;
            this.PortSevereShortCircuitEvent = ToggleAllCheck;
            this.PortThermalShutdownEvent = ToggleAllCheck;
            this.PortTemperatureLimitEvent = ToggleAllCheck;
            this.MainPowerOverloadEvent = ToggleAllCheck;
            this.PoeAutoCheckTimeoutEvent = ToggleAllCheck;
            this.PowerBudgetExceededEvent = ToggleAllCheck;
            this.PowerBudgetAttemptingRestoreEvent = ToggleAllCheck;
            this.PowerBudgetStoppedAttemptsToRestoreEvent = ToggleAllCheck;
            this.PowerBudgetUnderSafeLevelsEvent = ToggleAllCheck;
            this.PseOverloadProtectionEvent = ToggleAllCheck;
            this.TrafficDetectedEvent = ToggleAllCheck;
            this.LossOfTrafficDetectedEvent = ToggleAllCheck;
        }



        /// <summary>
        /// Whitespace-only text passes IsNullOrEmpty and is added, and duplicates are allowed. The
        /// input box is cleared after each add.
        /// </summary>
        public void OnAddTextTriggerPress(object param)
        {
            if (TextTriggersList == null || String.IsNullOrEmpty(NewTextTrigger))
            {
                return;
            }

            TextTriggersList.Add(NewTextTrigger);
            NewTextTrigger = "";
        }

        public void OnRemoveTextTriggerPress(object param)
        {
            if (String.IsNullOrEmpty(SelectedTextTrigger) || TextTriggersList == null)
            {
                return;
            }

            // Removes only the first string equal to the selection, then clears the selection.
            TextTriggersList.Remove(SelectedTextTrigger);
            SelectedTextTrigger = null;
        }

        public void OnClearTextTriggersPress(object param)
        {
            if (TextTriggersList == null)
            {
                return;
            }

            TextTriggersList.Clear();
        }



        /// <summary>
        /// Checks run in a fixed order: the list exists (silent return), the name is not empty, at
        /// least one protocol is set, and the name is not already used. A failed check shows a
        /// message box and changes nothing. The new trigger stays in memory until SaveToDatabase.
        /// </summary>
        public void OnAddTriggerPress(object param)
        {
            if (TriggerList == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(NewAlertName))
            {
                MessageBox.Show("Please enter a name for this alert.", "Empty Alert Name", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!IsSNMP && !IsUDP && !IsTCP && !IsSYSLOG)
            {
                MessageBox.Show("You must select at least one protocol to trigger alerts. \r\n\nIf you wish to configure an alert for a device connectivity test, do so from the Test Generator page.", "No protocol selected", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            // AlertName is the only link between a trigger and its TriggerSources and TextTriggers
            // rows, and it is the WHERE key of the event UPDATE in SaveToDatabase. A repeated name
            // would make two triggers share those rows. The comparison is ordinal and
            // case-sensitive, so Core and core count as different names.
            if(TriggerList.Any(trigger => trigger.AlertName == NewAlertName))
            {
                MessageBox.Show("An alert trigger already has the name entered. Please choose a different name for the new trigger", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            AlertTrigger newTrigger = new AlertTrigger();

            newTrigger.AlertName = NewAlertName;

            // Values are copied rather than bound, so later changes to the form do not reach this
            // trigger.
            newTrigger.IsSNMP = IsSNMP;
            newTrigger.IsUDP = IsUDP;
            newTrigger.IsTCP = IsTCP;
            newTrigger.IsSYSLOG = IsSYSLOG;

            newTrigger.SendEmailWithAlert = SendEmailWithAlert;

            // AlertTrigger names two of the events differently from this page.
            newTrigger.ColdStartEvent = ColdStartEvent;
            newTrigger.WarmStartEvent = WarmStartEvent;
            newTrigger.LinkUpEvent = LinkUpEvent;
            newTrigger.LinkDownEvent = LinkDownEvent;
            newTrigger.AuthenticationFailureEvent = AuthenticationFailureEvent;
            newTrigger.PoeOnEvent = PoeOnEvent;
            newTrigger.PoeOffEvent = PoeOffEvent;
            newTrigger.SecurPortEvent = SecurPortEvent;
            newTrigger.PortOverloadEvent = PortOverloadEvent;
            newTrigger.PortShortCircuitEvent = PortShortCircuitEvent;
            newTrigger.PortMPSErrorEvent = PortMPSErrorEvent;
            newTrigger.PortSeverShortCircuitEvent = PortSevereShortCircuitEvent;
            newTrigger.PortThermalShutdownEvent = PortThermalShutdownEvent;
            newTrigger.PortTemperatureLimitEvent = PortTemperatureLimitEvent;
            newTrigger.MainPowerOverloadEvent = MainPowerOverloadEvent;
            newTrigger.PoeAutoCheckTimeoutEvent = PoeAutoCheckTimeoutEvent;
            newTrigger.PowerBudgetExceededEvent = PowerBudgetExceededEvent;
            newTrigger.PowerBudgetAttemptingRestoreEvent = PowerBudgetAttemptingRestoreEvent;
            newTrigger.PowerBudgetStoppedAttemptsToRestoreEvent = PowerBudgetStoppedAttemptsToRestoreEvent;
            newTrigger.PowerBudgetUnderSafeLevelsEvent = PowerBudgetUnderSafeLevelsEvent;
            newTrigger.PseOverloadEvent = PseOverloadProtectionEvent;
            newTrigger.TrafficDetectedEvent = TrafficDetectedEvent;
            newTrigger.LossOfTrafficDetectedEvent = LossOfTrafficDetectedEvent;

            // New triggers always start active; OnActivateToggleTriggerPress can turn them off
            // afterwards.
            newTrigger.IsActive = true;

            // ToList takes copies. DefaultAlertConfigs clears the two form collections right
            // after, and shared lists would be emptied along with them. Both collections must be
            // non-null here, yet only TriggerList is checked above; LoadViewModel is what creates
            // them.
            newTrigger.Sources = CurrentSourcesList.ToList();
            newTrigger.TextTriggersList = TextTriggersList.ToList();

            //Add the new trigger to the List
            TriggerList.Add(newTrigger);

            //Make the new trigger the selected one
            SelectedTrigger = newTrigger;

            //Clear the screen for next input
            DefaultAlertConfigs();
        }



        /// <summary>
        /// Saving is the only step that persists additions, deletions and activity toggles made on
        /// this page.
        /// </summary>
        public void OnSaveButtonPress(object param)
        {
            SaveToDatabase();
        }


        /// <summary>
        /// Resets the name, protocols, sources, text triggers and email flag for the next trigger.
        /// The 23 event flags, ToggleAllCheck, SelectedDevice, IpAddress and NewTextTrigger keep
        /// their values, so event choices carry over to the next trigger. Both collections must
        /// already exist.
        /// </summary>
        public void DefaultAlertConfigs()
        {
            NewAlertName = "";

            IsSNMP = true;
            IsUDP = true;
            IsTCP = true;
            IsSYSLOG = true;

            CurrentSourcesList.Clear();

            TextTriggersList.Clear();

            SendEmailWithAlert = true;
        }




        /// <summary>
        /// Full rewrite in one transaction. Every row in the three tables is deleted, then
        /// AlertTriggers, TriggerSources and TextTriggers are rebuilt from TriggerList; if any
        /// statement fails, the tables keep what they held. Triggers deleted or toggled in memory
        /// take effect only here.
        /// </summary>
        public void SaveToDatabase()
        {
            // Every statement below shares this one connection and the transaction begun right
            // after it opens.
            using (DBUtil dbUtil = new DBUtil())
            {
                //Establish connection to database
                dbUtil.Establish_DB_Connection();
                // Begun before the deletes so that the deletes and all the inserts form one unit.
                dbUtil.Begin_Transaction();
                
                //Clean up all the tables that will be changed.
                string query = "DELETE FROM TriggerSources";
                // The two tables keyed by AlertName are emptied before AlertTriggers itself.
                dbUtil.Establish_DB_Command(query);
                dbUtil.Execute_SQL();

                query = "DELETE FROM TextTriggers";
                dbUtil.Establish_DB_Command(query);
                dbUtil.Execute_SQL();

                query = "DELETE FROM AlertTriggers";
                dbUtil.Establish_DB_Command(query);
                dbUtil.Execute_SQL();

                // Each trigger gets one INSERT, one UPDATE, one INSERT per source and one per text
                // trigger. For example, 2 triggers with 3 sources and 1 text trigger each give 3
                // deletes + 2 × (1 + 1 + 3 + 1) = 15 statements. An empty TriggerList leaves all
                // three tables empty once committed.
                foreach(var trigger in TriggerList)
                {
                    // Only the name, protocol, email and active columns are set here; the event
                    // columns are filled by the UPDATE further down.
                    query = "INSERT INTO AlertTriggers (AlertName, IsSNMP, IsUDP, IsTCP, IsSYSLOG, SendEmailWithAlert, IsActive)" +
                            "VALUES (@AlertName, @IsSNMP, @IsUDP, @IsTCP, @IsSYSLOG, @SendEmailWithAlert, @IsActive)";
                    dbUtil.Establish_DB_Command(query);

                    // Parameters are added in the same order as their placeholders in the SQL
                    // text.
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@AlertName", trigger.AlertName);

                    dbUtil.CmdToExecute.Parameters.AddWithValue("@IsSNMP", trigger.IsSNMP);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@IsUDP", trigger.IsUDP);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@IsTCP", trigger.IsTCP);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@IsSYSLOG", trigger.IsSYSLOG);
                    
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@SendEmailWithAlert", trigger.SendEmailWithAlert);

                    dbUtil.CmdToExecute.Parameters.AddWithValue("@IsActive", trigger.IsActive);
                    dbUtil.Execute_SQL();

                    // The event flags go into the row just inserted.
                    query = "UPDATE AlertTriggers SET " +
                        "ColdStartEvent = @ColdStartEvent, WarmStartEvent = @WarmStartEvent, " +
                        "LinkUpEvent = @LinkUpEvent, LinkDownEvent = @LinkDownEvent, " +
                        "AuthenticationFailureEvent = @AuthenticationFailureEvent, PoeOnEvent = @PoeOnEvent, " +
                        "PoeOffEvent = @PoeOffEvent, SecurPortEvent = @SecurPortEvent, " +
                        "PortOverloadEvent = @PortOverloadEvent, PortShortCircuitEvent = @PortShortCircuitEvent, " +
                        "PortMPSErrorEvent = @PortMPSErrorEvent, " +
                        "PortSeverShortCircuitEvent = @PortSeverShortCircuitEvent, " +
                        "PortThermalShutdownEvent = @PortThermalShutdownEvent, " +
                        "PortTemperatureLimitEvent = @PortTemperatureLimitEvent, " +
                        "MainPowerOverloadEvent = @MainPowerOverloadEvent, " +
                        "PoeAutoCheckTimeoutEvent = @PoeAutoCheckTimeoutEvent, " +
                        "PowerBudgetExceededEvent = @PowerBudgetExceededEvent, " +
                        "PowerBudgetAttemptingRestoreEvent = @PowerBudgetAttemptingRestoreEvent, " +
                        "PowerBudgetStoppedAttemptsToRestoreEvent = @PowerBudgetStoppedAttemptsToRestoreEvent, " +
                        "PowerBudgetUnderSafeLevelsEvent = @PowerBudgetUnderSafeLevelsEvent, " +
                        "PseOverloadEvent = @PseOverloadEvent, TrafficDetectedEvent = @TrafficDetectedEvent, " +
                        "LossOfTrafficDetectedEvent = @LossOfTrafficDetectedEvent WHERE AlertName = @AlertName";
                    // Column and parameter names follow AlertTrigger's spelling, such as
                    // PortSeverShortCircuitEvent and PseOverloadEvent, not this page's property
                    // names.
                    dbUtil.Establish_DB_Command(query);

                    dbUtil.CmdToExecute.Parameters.AddWithValue("@ColdStartEvent", trigger.ColdStartEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@WarmStartEvent", trigger.WarmStartEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@LinkUpEvent", trigger.LinkUpEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@LinkDownEvent", trigger.LinkDownEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@AuthenticationFailureEvent", trigger.AuthenticationFailureEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PoeOnEvent", trigger.PoeOnEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PoeOffEvent", trigger.PoeOffEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@SecurPortEvent", trigger.SecurPortEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PortOverloadEvent", trigger.PortOverloadEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PortShortCircuitEvent", trigger.PortShortCircuitEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PortMPSErrorEvent", trigger.PortMPSErrorEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PortSeverShortCircuitEvent", trigger.PortSeverShortCircuitEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PortThermalShutdownEvent", trigger.PortThermalShutdownEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PortTemperatureLimitEvent", trigger.PortTemperatureLimitEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@MainPowerOverloadEvent", trigger.MainPowerOverloadEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PoeAutoCheckTimeoutEvent", trigger.PoeAutoCheckTimeoutEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PowerBudgetExceededEvent", trigger.PowerBudgetExceededEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PowerBudgetAttemptingRestoreEvent", trigger.PowerBudgetAttemptingRestoreEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PowerBudgetStoppedAttemptsToRestoreEvent", trigger.PowerBudgetStoppedAttemptsToRestoreEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PowerBudgetUnderSafeLevelsEvent", trigger.PowerBudgetUnderSafeLevelsEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@PseOverloadEvent", trigger.PseOverloadEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@TrafficDetectedEvent", trigger.TrafficDetectedEvent);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@LossOfTrafficDetectedEvent", trigger.LossOfTrafficDetectedEvent);
                    // Added last, matching its place in the WHERE clause at the end of the text.
                    // With unique names, the WHERE matches only the row inserted just above.
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@AlertName", trigger.AlertName);
                    dbUtil.Execute_SQL();


                    //Add the individual sourecs for the current trigger
                    foreach (var source in trigger.Sources)
                    {
                        // Sources and TextTriggersList are non-null for every trigger built in
                        // this class, because both paths that create triggers assign them with
                        // ToList.
                        query = "INSERT INTO TriggerSources (AlertName, Source) VALUES (@alert, @source)";
                        dbUtil.Establish_DB_Command(query);

                        dbUtil.CmdToExecute.Parameters.AddWithValue("@alert", trigger.AlertName);
                        dbUtil.CmdToExecute.Parameters.AddWithValue("@source", source);
                        dbUtil.Execute_SQL();
                    }

                    foreach (var text in trigger.TextTriggersList)
                    {
                        // One row per text trigger, with duplicates kept as separate rows.
                        query = "INSERT INTO TextTriggers (AlertName, TextTrigger) VALUES (@alert, @text)";
                        dbUtil.Establish_DB_Command(query);

                        dbUtil.CmdToExecute.Parameters.AddWithValue("@alert", trigger.AlertName);
                        dbUtil.CmdToExecute.Parameters.AddWithValue("@text", text);
                        dbUtil.Execute_SQL();
                    }
                }

                // Shown only if every statement above succeeded and was committed.
                if (dbUtil.Commit_Transaction())
                    MessageBox.Show("Successfully saved configuration!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

                //Close connection to database
                dbUtil.Close_DB_Connection();
            }


            // Runs after the connection has closed, whether or not the commit reported success.
            RefreshTriggers();
        }



        /// <summary>
        /// Used to go backwards in page movement
        /// </summary>
        public ICommand BackButton 
        {
            get { return backButton; }
            // Command properties are plain get/set with no change notification. The page therefore
            // binds to the instances created in the constructor, and the later null assignments in
            // Dispose are not announced.
            set { backButton = value; }
        }


        /// <summary>
        /// The List of alert triggers 
        /// </summary>
        public ObservableCollection<AlertTrigger> TriggerList
        {
            get { return triggerList; }
            set
            {
                // Stores the new collection. When it is non-null, a handler is attached that
                // raises a TriggerList notification on every add, remove or clear, so bindings on
                // the property itself see changes to the list.
                SetField(ref triggerList, value, "TriggerList");

                // Null is allowed because Dispose assigns it, and then there is nothing to
                // subscribe to.
                if (value == null)
                {
                    return;
                }

                //Call function to recognize changes in the list (add/delete)
                triggerList.CollectionChanged += (sender, e) =>
                {
                    OnPropertyChanged("TriggerList");
                };
            }
        }


        /// <summary>
        /// The selected Trigger from the list of triggers
        /// </summary>
        public AlertTrigger SelectedTrigger
        {
            get { return selectedTrigger; }
            // Setting this does not run OnSelectedTriggerChanged; the description updates only
            // when the page runs the SelectedTriggerChanged command.
            set { SetField(ref selectedTrigger, value, "SelectedTrigger"); }
        }

        /// <summary>
        /// The description of the selected trigger
        /// </summary>
        public string TriggerDescription
        {
            get { return triggerDescription; }
            set { SetField(ref triggerDescription, value, "TriggerDescription"); }
        }

        /// <summary>
        /// Used to check or uncheck trigger (change IsActive)
        /// </summary>
        public ICommand ActivateToggleTrigger
        {
            get { return activateToggleTrigger; }
            set { activateToggleTrigger = value; }
        }

        /// <summary>
        /// Used to delete selected trigger
        /// </summary>
        public ICommand DeleteTrigger
        {
            get { return deleteTrigger; }
            set { deleteTrigger = value; }
        }

        /// <summary>
        /// Use SNMP protocl to generate alert
        /// </summary>
        public bool IsSNMP
        {
            get { return isSNMP; }
            // These protocol setters go through SetField, while PopulateDeviceNewAlertConfig
            // writes the same backing fields directly.
            set { SetField(ref isSNMP, value, "IsSNMP"); }
        }

        /// <summary>
        /// Use UDP protocl to generate alert
        /// </summary>
        public bool IsUDP
        {
            get { return isUDP; }
            set { SetField(ref isUDP, value, "IsUDP"); }
        }

        /// <summary>
        /// Use TCP protocl to generate alert
        /// </summary>
        public bool IsTCP
        {
            get { return isTCP; }
            set { SetField(ref isTCP, value, "IsTCP"); }
        }

        /// <summary>
        /// Use SYSLOG protocl to generate alert
        /// </summary>
        public bool IsSYSLOG
        {
            get { return isSYSLOG; }
            set { SetField(ref isSYSLOG, value, "IsSYSLOG"); }
        }

        /// <summary>
        /// List of known device names read from the database
        /// </summary>
        public ObservableCollection<string> DeviceNames
        {
            get { return deviceNames; }
            set
            {
                // Same subscribe-on-assign pattern as TriggerList, with notifications named
                // DeviceNames.
                SetField(ref deviceNames, value, "DeviceNames");

                if (value == null)
                {
                    return;
                }

                //Call function to recognize changes in the list (add/delete)
                deviceNames.CollectionChanged += (sender, e) =>
                {
                    OnPropertyChanged("DeviceNames");
                };
            }
        }


        /// <summary>
        /// The device currently selected from the list of DeviceNames
        /// </summary>
        public string SelectedDevice
        {
            get { return selectedDevice; }
            // Cleared to null by OnIncludeSourceDevicePress once its device has been added.
            set { SetField(ref selectedDevice, value, "SelectedDevice"); }
        }

        /// <summary>
        /// Optional field where an IP Address not found can be entered
        /// </summary>
        public string IpAddress
        {
            get { return ipAddress; }
            // Cleared by OnIncludeSourceDevicePress only after a successful parse; a rejected
            // address stays in the box for correction.
            set { SetField(ref ipAddress, value, "IpAddress"); }
        }

        /// <summary>
        /// Used to add the Selected Device or the IpAddress to the CurrentSourcesList
        /// </summary>
        public ICommand IncludeSourceDevice
        {
            get { return includeSourceDevice; }
            set { includeSourceDevice = value; }
        }

        /// <summary>
        /// List of Ip Addresses or Device Sources that will be watched 
        /// </summary>
        public ObservableCollection<string> CurrentSourcesList
        {
            get { return currentSourcesList; }
            set
            {
                // Same subscribe-on-assign pattern; LoadViewModel assigns a fresh collection, so
                // the handler is attached each time the page loads.
                SetField(ref currentSourcesList, value, "CurrentSourcesList");

                if (value == null)
                {
                    return;
                }

                //Call function to recognize changes in the list (add/delete)
                currentSourcesList.CollectionChanged += (sender, e) =>
                {
                    OnPropertyChanged("CurrentSourcesList");
                };
            }
        }


        /// <summary>
        /// The selected item from the list of Sources.
        /// </summary>
        public string SelectedCurrentSource
        {
            get { return selectedCurrentSource; }
            // Cleared to null after each removal, so pressing remove twice in a row does nothing
            // the second time.
            set { SetField(ref selectedCurrentSource, value, "SelectedCurrentSource"); }
        }

        /// <summary>
        /// Used to remove selected Current Source from list
        /// </summary>
        public ICommand RemoveSourceDevice
        {
            get { return removeSourceDevice; }
            set { removeSourceDevice = value; }
        }

        /// <summary>
        /// Used to clear the list of CurrentSources
        /// </summary>
        public ICommand ClearTriggerSources
        {
            get { return clearTriggerSources; }
            set { clearTriggerSources = value; }
        }


        /// <summary>
        /// Used to Toggle all supported traps 
        /// </summary>
        public ICommand ToggleAll
        {
            get { return toggleAll; }
            set { toggleAll = value; }
        }


        //All the supported SNMP traps
        public bool ColdStartEvent
        {
            // Each event flag is stored through SetField. OnToggleAllPress writes them all, and
            // OnAddTriggerPress reads them into the new trigger.
            get { return coldStartEvent; }
            set { SetField(ref coldStartEvent, value, "ColdStartEvent"); }
        }
        public bool WarmStartEvent
        {
            get { return warmStartEvent; }
            set { SetField(ref warmStartEvent, value, "WarmStartEvent"); }
        }
        public bool LinkUpEvent
        {
            get { return linkUpEvent; }
            set { SetField(ref linkUpEvent, value, "LinkUpEvent"); }
        }
        public bool LinkDownEvent
        {
            get { return linkDownEvent; }
            set { SetField(ref linkDownEvent, value, "LinkDownEvent"); }
        }
        public bool AuthenticationFailureEvent
        {
            get { return authenticationFailureEvent; }
            set { SetField(ref authenticationFailureEvent, value, "AuthenticationFailureEvent"); }
        }
        public bool PoeOnEvent
        {
            get { return poeOnEvent; }
            set { SetField(ref poeOnEvent, value, "PoeOnEvent"); }
        }
        public bool PoeOffEvent
        {
            get { return poeOffEvent; }
            set { SetField(ref poeOffEvent, value, "PoeOffEvent"); }
        }
        public bool SecurPortEvent
        {
            get { return securPortEvent; }
            set { SetField(ref securPortEvent, value, "SecurPortEvent"); }
        }
        public bool PortOverloadEvent
        {
            get { return portOverloadEvent; }
            set { SetField(ref portOverloadEvent, value, "PortOverloadEvent"); }
        }
        public bool PortShortCircuitEvent
        {
            get { return portShortCircuitEvent; }
            set { SetField(ref portShortCircuitEvent, value, "PortShortCircuitEvent"); }
        }
        public bool PortMPSErrorEvent
        {
            get { return portMPSErrorEvent; }
            set { SetField(ref portMPSErrorEvent, value, "PortMPSErrorEvent"); }
        }
        public bool PortSevereShortCircuitEvent
        {
            get { return portSevereShortCircuitEvent; }
            // Copied into AlertTrigger.PortSeverShortCircuitEvent, which is the spelling
            // SaveToDatabase uses for the column.
            set { SetField(ref portSevereShortCircuitEvent, value, "PortSevereShortCircuitEvent"); }
        }
        public bool PortThermalShutdownEvent
        {
            get { return portThermalShutdownEvent; }
            set { SetField(ref portThermalShutdownEvent, value, "PortThermalShutdownEvent"); }
        }
        public bool PortTemperatureLimitEvent
        {
            get { return portTemperatureLimitEvent; }
            set { SetField(ref portTemperatureLimitEvent, value, "PortTemperatureLimitEvent"); }
        }
        public bool MainPowerOverloadEvent
        {
            get { return mainPowerOverloadEvent; }
            set { SetField(ref mainPowerOverloadEvent, value, "MainPowerOverloadEvent"); }
        }
        public bool PoeAutoCheckTimeoutEvent
        {
            get { return poeAutoCheckTimeoutEvent; }
            set { SetField(ref poeAutoCheckTimeoutEvent, value, "PoeAutoCheckTimeoutEvent"); }
        }
        public bool PowerBudgetExceededEvent
        {
            get { return powerBudgetExceededEvent; }
            set { SetField(ref powerBudgetExceededEvent, value, "PowerBudgetExceededEvent"); }
        }
        public bool PowerBudgetAttemptingRestoreEvent
        {
            get { return powerBudgetAttemptingRestoreEvent; }
            set { SetField(ref powerBudgetAttemptingRestoreEvent, value, "PowerBudgetAttemptingRestoreEvent"); }
        }
        public bool PowerBudgetStoppedAttemptsToRestoreEvent
        {
            get { return powerBudgetStoppedAttemptsToRestoreEvent; }
            set { SetField(ref powerBudgetStoppedAttemptsToRestoreEvent, value, "PowerBudgetStoppedAttemptsToRestoreEvent"); }
        }
        public bool PowerBudgetUnderSafeLevelsEvent
        {
            get { return powerBudgetUnderSafeLevelsEvent; }
            set { SetField(ref powerBudgetUnderSafeLevelsEvent, value, "PowerBudgetUnderSafeLevelsEvent"); }
        }
        public bool PseOverloadProtectionEvent
        {
            get { return pseOverloadProtectionEvent; }
            // Copied into AlertTrigger.PseOverloadEvent, which SaveToDatabase writes to the
            // PseOverloadEvent column.
            set { SetField(ref pseOverloadProtectionEvent, value, "PseOverloadProtectionEvent"); }
        }
        public bool TrafficDetectedEvent
        {
            get { return trafficDetectedEvent; }
            set { SetField(ref trafficDetectedEvent, value, "TrafficDetectedEvent"); }
        }
        public bool LossOfTrafficDetectedEvent
        {
            get { return lossOfTrafficDetectedEvent; }
            set { SetField(ref lossOfTrafficDetectedEvent, value, "LossOfTrafficDetectedEvent"); }
        }

        
        /// <summary>
        /// The text of a new textrigger
        /// </summary>
        public string NewTextTrigger
        {
            get { return newTextTrigger; }
            set { SetField(ref newTextTrigger, value, "NewTextTrigger"); }
        }

        /// <summary>
        /// Used to add the info in NewTextTrigger to the TextTriggerList
        /// </summary>
        public ICommand AddTextTrigger
        {
            get { return addTextTrigger; }
            set { addTextTrigger = value; }
        }

        /// <summary>
        /// List of TextTriggers to be applied to the Alert Trigger
        /// </summary>
        public ObservableCollection<string> TextTriggersList
        {
            get { return textTriggersList; }
            set
            {
                // Same subscribe-on-assign pattern as CurrentSourcesList, with notifications named
                // TextTriggersList.
                SetField(ref textTriggersList, value, "TextTriggersList");

                if (value == null)
                {
                    return;
                }

                //Call function to recognize changes in the list (add/delete)
                textTriggersList.CollectionChanged += (sender, e) =>
                {
                    OnPropertyChanged("TextTriggersList");
                };
            }
        }


        /// <summary>
        /// One of the items from the list of TextTriggers
        /// </summary>
        public string SelectedTextTrigger
        {
            get { return selectedTextTrigger; }
            // Cleared after each removal; OnRemoveTextTriggerPress returns early while it is null
            // or empty.
            set { SetField(ref selectedTextTrigger, value, "SelectedTextTrigger"); }
        }

        /// <summary>
        /// Used to remove an Item from the List of TextTriggers
        /// </summary>
        public ICommand RemoveTextTrigger
        {
            get { return removeTextTrigger; }
            set { removeTextTrigger = value; }
        }

        /// <summary>
        /// Used to clear entire Text Triggers List
        /// </summary>
        public ICommand ClearTextTriggers
        {
            get { return clearTextTriggers; }
            set { clearTextTriggers = value; }
        }


        /// <summary>
        /// Indicates whether an email should also be sent
        /// </summary>
        public bool SendEmailWithAlert
        {
            get { return sendEmailWithAlert; }
            // Starts false after LoadViewModel and becomes true after each successful add, when
            // DefaultAlertConfigs resets the form.
            set { SetField(ref sendEmailWithAlert, value, "SendEmailWithAlert"); }
        }



        /// <summary>
        /// Used to register the alert trigger in the system
        /// </summary>
        public ICommand AddTrigger
        {
            get { return addTrigger; }
            set { addTrigger = value; }
        }

        /// <summary>
        /// Used to trigger whenever the triggerlist item changes
        /// </summary>
        public ICommand SelectedTriggerChanged
        {
            get { return selectedTriggerChanged; }
            // Its handler ignores the command parameter and reads SelectedTrigger, so the
            // selection must already be set when the page invokes it.
            set { selectedTriggerChanged = value; }
        }

        /// <summary>
        /// Name of a new alert trigger
        /// </summary>
        public string NewAlertName
        {
            get { return newAlertName; }
            // Reset by DefaultAlertConfigs after each successful add, so the uniqueness check
            // starts from an empty name.
            set { SetField(ref newAlertName, value, "NewAlertName"); }
        }

        /// <summary>
        /// Used to Toggle Select All boolean
        /// </summary>
        public bool ToggleAllCheck
        {
            get { return toggleAllCheck; }
            // Read only by OnToggleAllPress, which copies its value into every event flag.
            set { SetField(ref toggleAllCheck, value, "ToggleAllCheck"); }
        }

        /// <summary>
        /// Used to save current status of alert triggers to database
        /// </summary>
        public ICommand SaveButton
        {
            get { return saveButton; }
            // Runs SaveToDatabase through OnSaveButtonPress, with no check of its own.
            set { saveButton = value; }
        }
    }
}
