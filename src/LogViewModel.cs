/*
 * Backs the log page: LoadViewModel takes the user name and privilege from the navigation
 * arguments, enables export, clear and filter-and-sort only for an admin privilege, reads two
 * database tables to set IsFilter, and fills LogList from the supplied getter. Selecting a row
 * copies that entry's text into RawEntry. Export writes every listed entry as one UTF-8 line of
 * text or CSV to a file the user picks. Clear empties the shown list and calls the clearLog
 * delegate handed to LoadViewModel. Back and filter-and-sort navigation pass the same user name
 * and privilege on to the next page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using System.Windows.Forms;
using System.Data;

namespace HealthMonitor
{
    class LogViewModel : BaseViewModel
    {
        /// <summary>
        /// Each command's can-execute lambda reads its Can property each time it is asked, so the
        /// true defaults set here hold only until LoadViewModel sets them from the privilege.
        /// </summary>
        public LogViewModel()
        {
            this.BackButton = new RelayCommand(this.ChangePageBack, param => true);
            this.SelectionChanged = new RelayCommand(this.SelectedItemChanged, param => true);
            this.CanExportLog = true;
            this.CanClearLog = true;
            this.ExportLogButton = new RelayCommand(this.ExportLogButtonPressed, param => this.CanExportLog);
            this.ClearLogButton = new RelayCommand(this.ClearLogButtonPressed, param => this.CanClearLog);

            this.CanLogFilterAndSort = true;
            this.LogFilterAndSort = new RelayCommand(this.ChangePageToLogFilterAndSort, param => this.CanLogFilterAndSort);
        }

        /// <summary>
        /// args.StringProperties must hold the user name at index 0 and the privilege at index 1,
        /// the same order ChangePageBack and ChangePageToLogFilterAndSort send; a shorter array
        /// throws.
        /// </summary>
        public void LoadViewModel(ChangePageEventArgs args, List<LogObject> currentLog, Action clearLog, Func<List<LogObject>> getLog)
        {
            this.Username = args.StringProperties[0];
            this.Privilege = args.StringProperties[1];
            
            // ToLower makes the comparison ignore case, so "Admin" or "ADMIN" also enable the
            // three admin commands; any other value, including an empty string, disables them.
            if (this.Privilege.ToLower() != "admin")
            {
                this.CanExportLog = false;
                this.CanClearLog = false;
                this.CanLogFilterAndSort = false;
            }
            else
            {
                this.CanExportLog = true;
                this.CanClearLog = true;
                this.CanLogFilterAndSort = true;
            }

            if (currentLog == null)
            {
                this.LogList = new ObservableCollection<LogObject>();
            }
            else
            {
                this.LogList = new ObservableCollection<LogObject>(currentLog);
            }

            // Stored for ClearLogButtonPressed, which calls it right after emptying the shown
            // list.
            this.ClearLog = clearLog;

            // IsFilter ends true when LogFilters has any row or when the first LogConfiguration
            // row has SortActive set; for example, no filter rows but SortActive true still gives
            // true.
            using (var db = new DBUtil())
            {
                db.Establish_DB_Connection();

                string cmd = "SELECT * FROM LogFilters";
                db.Establish_DB_Command(cmd);
                using (var dt = db.Get_DataTable())
                {
                    if (dt.Rows.Count == 0)
                    {
                        this.IsFilter = false;
                    }
                    else
                    {
                        this.IsFilter = true;
                    }
                }
                cmd = "SELECT SortActive FROM LogConfiguration";
                db.Establish_DB_Command(cmd);
                using (var dt = db.Get_DataTable())
                {
                    // Checking the row count first keeps Rows[0] from throwing on an empty table;
                    // only the first row's SortActive is read.
                    if (dt.Rows.Count > 0 && dt.Rows[0].Field<bool>("SortActive"))
                    {
                        this.IsFilter = true;
                    }
                }


                db.Close_DB_Connection();
            }
            if (this.IsFilter)
            {
                this.LogList = new ObservableCollection<LogObject>(getLog());
            }
            else
                this.LogList = new ObservableCollection<LogObject>(getLog());
        }


        private ICommand backButton;
        public ICommand BackButton
        {
            get { return this.backButton; }
            set { this.backButton = value; }
        }

        private ObservableCollection<LogObject> logList;
        public ObservableCollection<LogObject> LogList
        {
            get { return logList; }
            set
            {
                SetField(ref logList, value, "LogList");
                // Each assignment hooks CollectionChanged on the new collection, so adding,
                // removing or clearing items also raises a LogList change notification and
                // bindings refresh without a new collection.
                logList.CollectionChanged += (sender, args) =>
                {
                    OnPropertyChanged("LogList");
                };
            }
        }

        private string rawEntry;
        public string RawEntry
        {
            get { return rawEntry; }
            set { SetField(ref rawEntry, value, "RawEntry"); }
        }

        private object selectedItem;
        public object SelectedItem
        {
            get { return selectedItem; }
            set { SetField(ref selectedItem, value, "SelectedItem"); }
        }

        private ICommand selectionChanged;
        public ICommand SelectionChanged
        {
            get { return this.selectionChanged; }
            set { this.selectionChanged = value; }
        }

        private ICommand exportLogButton;
        public ICommand ExportLogButton
        {
            get { return this.exportLogButton; }
            set { this.exportLogButton = value; }
        }

        private bool canExportLog;
        public bool CanExportLog
        {
            get { return this.canExportLog; }
            set { this.canExportLog = value; }
        }

        private ICommand clearLogButton;
        public ICommand ClearLogButton
        {
            get { return this.clearLogButton; }
            set { this.clearLogButton = value; }
        }

        private bool canClearLog;
        public bool CanClearLog
        {
            get { return this.canClearLog; }
            set { this.canClearLog = value; }
        }

        private bool isFilter;
        public bool IsFilter
        {
            get => isFilter;
            set => SetField(ref isFilter, value, "IsFilter");
        }

        private ICommand logFilterAndSort;
        public ICommand LogFilterAndSort
        {
            get => logFilterAndSort;
            set => this.logFilterAndSort = value;
        }

        private bool canLogFilterAndSort;
        public bool CanLogFilterAndSort
        {
            get => this.canLogFilterAndSort;
            set => this.canLogFilterAndSort = value;
        }

        private Action clearLog;
        internal Action ClearLog { get => this.clearLog; set => this.clearLog = value; }


        public void SelectedItemChanged(object param)
        {
            // The bound SelectedItem is read instead of the command parameter; anything that is
            // not a LogObject, including null after the selection is cleared, blanks RawEntry.
            LogObject entry = (SelectedItem as LogObject);
            if (entry == null)
            {
                this.RawEntry = "";
                return;
            }


            RawEntry = entry.ToString();
        }

        public void ChangePageBack(Object parameter)
        {
            // The user name and privilege go back in the order LoadViewModel reads them, so the
            // next page keeps the same access.
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(Intro);
            e.StringProperties = new string[] { this.Username, this.Privilege };
            OnChangePage(e);
        }

        public void ChangePageToLogFilterAndSort(object param)
        {
            // Same hand-off as ChangePageBack, but to the LogConfiguration page.
            ChangePageEventArgs e = new ChangePageEventArgs();
            e.NextPage = typeof(LogConfiguration);
            e.StringProperties = new string[] { this.Username, this.Privilege };
            OnChangePage(e);
        }

        public void ExportLogButtonPressed(object param)
        {
            using (SaveFileDialog saveFileDialog1 = new SaveFileDialog())
            {
                saveFileDialog1.InitialDirectory = @"c:\";
                saveFileDialog1.Filter = "";
                string sep = string.Empty;
                // The two formats build "Text File (*.TXT)|*.TXT|CSV File (*.CSV)|*.CSV"; sep is
                // empty the first time so the filter string has no leading bar.
                saveFileDialog1.Filter = string.Format("{0}{1}{2} ({3})|{3}", saveFileDialog1.Filter, sep, "Text File", "*.TXT");
                sep = "|";
                saveFileDialog1.Filter = string.Format("{0}{1}{2} ({3})|{3}", saveFileDialog1.Filter, sep, "CSV File", "*.CSV");
                saveFileDialog1.DefaultExt = ".txt";
                // FilterIndex is one-based, so 1 preselects the text entry; after the dialog
                // closes it tells which format the user chose.
                saveFileDialog1.FilterIndex = 1;
                saveFileDialog1.RestoreDirectory = true;
                saveFileDialog1.Title = "Export Log";

                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (Stream fs = saveFileDialog1.OpenFile())
                    {
                        // Index 1 writes text lines and any other index writes CSV lines; each
                        // entry goes out in LogList order as UTF-8 bytes ending in CR LF.
                        if (saveFileDialog1.FilterIndex == 1)
                        {
                            //TXT Log
                            foreach (var x in this.LogList)
                            {
                                byte[] bytes = Encoding.UTF8.GetBytes(x.GetTextEntry + "\r\n");
                                fs.Write(bytes, 0, bytes.Length);

                            }
                            fs.Close();
                        }
                        else
                        {
                            foreach (var x in this.LogList)
                            {
                                byte[] bytes = Encoding.UTF8.GetBytes(x.GetCSVEntry + "\r\n");
                                fs.Write(bytes, 0, bytes.Length);
                            }
                            fs.Close();
                        }
                    }
                }
            }
        }

        public void ClearLogButtonPressed(object param)
        {
            // Nothing changes unless the user answers Yes.
            MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you want to clear the Log?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                // With no list loaded, neither the shown list nor the stored clearLog delegate is
                // touched.
                if (this.LogList != null)
                {
                    this.LogList.Clear();
                    this.ClearLog();
                    // Assigning a fresh collection goes through the LogList setter, raising a
                    // change notification and hooking CollectionChanged on the new list.
                    this.LogList = new ObservableCollection<LogObject>();
                }
            }
        }
    }
}
