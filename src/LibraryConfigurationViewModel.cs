/*
 * Edits the list of device types and the pool of icon images for the device library. LoadViewModel
 * reads DeviceTypes into an in-memory DataTable and DeviceIcons into a list of paths, and restores
 * a missing icon copy from its recorded original path. Row edits, additions and removals stay in
 * memory until SaveChanges rewrites DeviceTypes inside a transaction and refreshes IconManager.
 * AddIcon and RemoveIconImage, by contrast, write to disk and to the database at once. The editing
 * commands use the table and the list that LoadViewModel creates, so it must run before any of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Data.SqlServerCe;
using System.IO;
using System.Data;
using System.Net.NetworkInformation;
using System.IO.Ports;
using System.Drawing.Imaging;
using System.Drawing;
using System.ServiceModel.Discovery;

namespace HealthMonitor
{
    /// <summary>
    /// Holds the page's bound state and its commands. SetField, OnPropertyChanged, OnChangePage,
    /// Username and Privilege are inherited from BaseViewModel.
    /// </summary>
    internal class LibraryConfigurationViewModel : BaseViewModel
    {
        private ICommand backButton;
        public ICommand BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }


        /// <summary>
        /// Grid rows, one per device type. Changes made here reach the database only through
        /// SaveChanges, apart from the icon resets that RemoveIconImage makes.
        /// </summary>
        private DataTable configurationTable;
        public DataTable ConfigurationTable
        {
            get { return configurationTable; }
            set
            {
                // The value must not be null, because handlers are attached to it directly below.
                // Each row change, deletion or new row re-raises ConfigurationTable, so bindings
                // that watch the property itself also see edits made inside the table.
                SetField(ref configurationTable, value, "ConfigurationTable");
                configurationTable.RowChanged += delegate { OnPropertyChanged("ConfigurationTable"); };
                configurationTable.RowDeleted += delegate { OnPropertyChanged("ConfigurationTable"); };
                configurationTable.TableNewRow += delegate { OnPropertyChanged("ConfigurationTable"); };
            }
        }

        /// <summary>
        /// The grid's current selection. RemoveRow expects a DataRowView here, and AddDeviceType
        /// sets one.
        /// </summary>
        private object selectedRow;
        public object SelectedRow
        {
            get { return selectedRow; }
            set { this.SetField(ref selectedRow, value, "SelectedRow"); }
        }

        private ICommand removeRowButton;
        public ICommand RemoveRowButton
        {
            get { return removeRowButton; }
            set { removeRowButton = value; }
        }

        private ICommand changeIconButton;
        public ICommand ChangeIconButton
        {
            get { return changeIconButton; }
            set { changeIconButton = value; }
        }

        private ICommand saveButtonPress;
        public ICommand SaveButtonPress
        {
            get { return saveButtonPress; }
            set { saveButtonPress = value; }
        }

        private ICommand addDeviceTypePress;
        public ICommand AddDeviceTypePress
        {
            get { return addDeviceTypePress; }
            set { addDeviceTypePress = value; }
        }

        /// <summary>
        /// Paths of the selectable icon images, relative to the current directory. The same path
        /// strings appear in the IconPath column and in the DeviceIcons table.
        /// </summary>
        private ObservableCollection<string> deviceIcons;
        public ObservableCollection<string> DeviceIcons
        {
            get { return deviceIcons; }
            set
            {
                SetField(ref deviceIcons, value, "DeviceIcons");

                // A null collection is stored, but no change handler is attached to it.
                if (value == null)
                {
                    return;
                }
                deviceIcons.CollectionChanged += delegate { OnPropertyChanged("DeviceIcons"); };
            }
        }

        private DeviceIcon selectedDeviceIcon;
        public DeviceIcon SelectedDeviceIcon
        {
            get { return selectedDeviceIcon; }
            set { SetField(ref selectedDeviceIcon, value, "SelectedDeviceIcon"); }
        }

        private ICommand addIconPress;
        public ICommand AddIconPress
        {
            get { return addIconPress; }
            set { addIconPress = value; }
        }

        private ICommand removeIconImagePress;
        public ICommand RemoveIconImagePress
        {
            get { return removeIconImagePress; }
            set { removeIconImagePress = value; }
        }

        /// <summary>
        /// A plain auto-property, so setting it raises no change notice.
        /// </summary>
        public object SelectedIconImage { get; set; }

        public LibraryConfigurationViewModel()
        {
            // Every command's can-execute test returns true, so the commands never disable their
            // buttons.
            BackButton = new RelayCommand(new Action<object>(ChangePageBack), (object param) => true);
            RemoveRowButton = new RelayCommand(new Action<object>(RemoveRow), (object param) => true);
            AddIconPress = new RelayCommand(new Action<object>(AddIcon), (object param) => true);
            AddDeviceTypePress = new RelayCommand(new Action<object>(AddDeviceType), (object param) => true);
            RemoveIconImagePress = new RelayCommand(new Action<object>(RemoveIconImage), (object param) => true);
            SaveButtonPress = new RelayCommand(new Action<object>(SaveChanges), (object param) => true);
        }

        public override void LoadViewModel(ChangePageEventArgs args)
        {
            base.LoadViewModel(args);
            // Both collections are replaced on each load, so nothing edited during an earlier
            // visit carries over.
            ConfigurationTable = new DataTable();
            DeviceIcons = new ObservableCollection<string>();
            // Columns added by name only are string columns. Assigning the bool therefore stores
            // the text "True" or "False", and SaveChanges turns that text back into a bool.
            ConfigurationTable.Columns.Add("DeviceType");
            ConfigurationTable.Columns.Add("IconPath");
            ConfigurationTable.Columns.Add("IsMain");
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string cmd_str = "SELECT * FROM DeviceTypes";
                db.Establish_DB_Command(cmd_str);
                using (DataTable t = db.Get_DataTable())
                {
                    foreach (DataRow r in t.Rows)
                    {
                        DataRow newRow = ConfigurationTable.NewRow();
                        newRow["DeviceType"] = r["DeviceType"].ToString();
                        newRow["IconPath"] = r["IconPath"].ToString();
                        // The stored IsMain must be non-null for this cast to succeed.
                        newRow["IsMain"] = (bool)r["IsMain"];
                        ConfigurationTable.Rows.Add(newRow);
                    }
                }
                cmd_str = "SELECT * FROM DeviceIcons";
                db.Establish_DB_Command(cmd_str);
                using (DataTable t1 = db.Get_DataTable())
                {
                    foreach (DataRow row in t1.Rows)
                    {
                        // An IconPath that appears in several rows is listed only once.
                        if (!DeviceIcons.Any(iconPath => iconPath == row["IconPath"].ToString()))
                        {
                            // A missing copy is restored from OriginalPath into
                            // Images/NetObserverIcons under the same file name. The row's stored
                            // IconPath is then listed as it is.
                            if (!File.Exists(row["IconPath"].ToString()))
                            {
                                if (File.Exists(row["OriginalPath"].ToString()))
                                {
                                    File.Copy(row["OriginalPath"].ToString(), "Images/NetObserverIcons/" + Path.GetFileName(row["OriginalPath"].ToString()));
                                }
                                else
                                {
                                    // If neither file exists, the user may drop the record. Either
                                    // way the placeholder Images/noicon.png is listed in its place
                                    // and the loop ends, so later icon rows are not read on this
                                    // load.
                                    if (System.Windows.Forms.MessageBox.Show("NetObserver can't find the file at: " + row["OriginalPath"].ToString() +
                                        "\nCheck to see if the file was moved, renamed, or deleted.\n" +
                                        "\nWould you like to remove this image?", "File Not Found",
                                        System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        // Reuses the open connection. The loop keeps iterating
                                        // over the table already read into t1, not over the
                                        // replaced command.
                                        cmd_str = "DELETE FROM DeviceIcons WHERE IconPath=@iconpath";
                                        db.Establish_DB_Command(cmd_str);
                                        db.CmdToExecute.Parameters.AddWithValue("@iconpath", row["IconPath"].ToString());
                                        db.Execute_SQL();
                                    }
                                    DeviceIcons.Add("Images/noicon.png");
                                    break;
                                }
                            }
                            DeviceIcons.Add(row["IconPath"].ToString());
                        }
                    }
                }
                db.Close_DB_Connection();
            }
        }

        public void ChangePageBack(object param)
        {
            ChangePageEventArgs args = new ChangePageEventArgs();
            // Returns to the device library page and passes the current Username and Privilege on
            // to it.
            args.NextPage = typeof(DeviceLibraryView);
            args.StringProperties = new string[] { Username, Privilege };
            OnChangePage(args);
        }

        /// <summary>
        /// Removes the row only from the in-memory table. A row removed this way leaves the Rows
        /// collection entirely, so SaveChanges never reinserts it. With no selection, or a
        /// selection that is not a DataRowView, the cast gives null and the resulting exception is
        /// only logged.
        /// </summary>
        public void RemoveRow(object param)
        {
            DataRow dr;
            try
            {
                dr = (SelectedRow as DataRowView).Row;
                ConfigurationTable.Rows.Remove(dr);
            }
            catch (Exception ex)
            {
                ApplicationViewModel.LogEvent(ex.Message);
            }
        }

        /// <summary>
        /// Removes an icon from every place it is used. Types using it are reset to
        /// Images/noicon.png in the grid, in IconManager and in DeviceTypes. Then the icon record
        /// and its file are deleted.
        /// </summary>
        public void RemoveIconImage(object param)
        {
            try
            {
                if (System.Windows.Forms.MessageBox.Show("Are you sure you want to delete this image from icon selection?", "Delete Icon Image File?",
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
                // param must be the ComboBoxItem whose Content is the icon path. Anything else
                // ends in the catch below with only a log entry.
                var path = (param as ComboBoxItem).Content.ToString();
                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    // The types that use the icon are read before the UPDATE below; after it, none
                    // would match path any longer.
                    string cmd_str = "Select DeviceType From DeviceTypes WHERE IconPath=@path";
                    db.Establish_DB_Command(cmd_str);
                    db.CmdToExecute.Parameters.AddWithValue("@path", path);
                    List<string> typesToReset = new List<string>();
                    using (DataTable t = db.Get_DataTable())
                    {
                        typesToReset = t.AsEnumerable().Select(dr => dr.Field<string>("DeviceType")).ToList();
                    }
                    DeviceIcons.Remove(path);
                    foreach(var type in typesToReset)
                    {
                        // Each affected type loses its IconManager image, and its grid rows show
                        // the placeholder. Editing a row raises RowChanged and therefore a
                        // ConfigurationTable notice.
                        IconManager.RemoveImage(type);
                        foreach (DataRow row in ConfigurationTable.Rows)
                        {
                            if (row.Field<string>("DeviceType") == type)
                            {
                                row["IconPath"] = "Images/noicon.png";
                            }
                        }
                    }
                    // Unlike grid edits, this change is written to DeviceTypes at once, without
                    // waiting for SaveChanges.
                    cmd_str = "UPDATE DeviceTypes SET IconPath=@newpath WHERE IconPath=@path";
                    db.Establish_DB_Command(cmd_str);
                    db.CmdToExecute.Parameters.AddWithValue("@newpath", "Images/noicon.png");
                    db.CmdToExecute.Parameters.AddWithValue("@path", path);
                    db.Execute_SQL();
                    foreach (var type in typesToReset)
                    {
                        // The placeholder is registered only after the database update, so
                        // IconManager and DeviceTypes hold the same path for these types.
                        IconManager.AddImage(type, "Images/noicon.png");
                    }
                    // With this record gone, the next LoadViewModel neither lists nor restores the
                    // icon.
                    cmd_str = "DELETE FROM DeviceIcons WHERE IconPath=@path";
                    db.Establish_DB_Command(cmd_str);
                    db.CmdToExecute.Parameters.AddWithValue("@path", path);
                    db.Execute_SQL();
                    db.Close_DB_Connection();
                }
                // The file is deleted only after no database row refers to it. The placeholder,
                // Images/noicon.png, is kept on disk.
                if (File.Exists(path) && !path.Contains("noicon"))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a wrong param or a database error, is only logged. Steps
                // that ran before the failure stay in effect.
                ApplicationViewModel.LogEvent(ex.Message);
            }
        }

        /// <summary>
        /// Only a Yes answer runs the save. IconManager's entries for every type stored before the
        /// save are dropped first, and each grid row is then registered again, so a type removed in
        /// the grid loses its image.
        /// </summary>
        public void SaveChanges(object param)
        {
            if (System.Windows.Forms.MessageBox.Show("These changes will be reflected everywhere. If you remove a device type, " +
                "any device currently configured as said type will be defaulted to the 'Other' category, if available, otherwise " +
                "they will be removed from the device library. \r\n" +
                "\nAre you sure you want to Save these changes?", "Warning!",
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
            {
                try
                {
                    using (DBUtil db = new DBUtil())
                    {
                        db.Establish_DB_Connection();
                        string cmd_str = "SELECT DeviceType FROM DeviceTypes";
                        db.Establish_DB_Command(cmd_str);
                        using (DataTable t = db.Get_DataTable())
                        {
                            foreach (DataRow r in t.Rows)
                            {
                                IconManager.RemoveImage(r.Field<string>("DeviceType"));
                            }
                        }
                        // Every row is reinserted from the grid afterwards, so rows removed in the
                        // grid disappear from the table; a failed insert rolls the delete back.
                        db.Begin_Transaction();
                        cmd_str = "DELETE FROM DeviceTypes";
                        db.Establish_DB_Command(cmd_str);
                        db.Execute_SQL();
                        foreach (DataRow r in ConfigurationTable.Rows)
                        {
                            cmd_str = "INSERT INTO DeviceTypes(DeviceType, IconPath, IsMain) VALUES (@type, @path, @ismain)";
                            db.Establish_DB_Command(cmd_str);
                            db.CmdToExecute.Parameters.AddWithValue("@type", r.Field<string>("DeviceType"));
                            db.CmdToExecute.Parameters.AddWithValue("@path", r.Field<string>("IconPath"));
                            // The column holds text: "True" equals bool.TrueString and is saved as
                            // true, while "False" or any other text is saved as false.
                            db.CmdToExecute.Parameters.AddWithValue("@ismain", r["IsMain"].ToString() == bool.TrueString);
                            db.Execute_SQL();
                            IconManager.AddImage(r.Field<string>("DeviceType"), r.Field<string>("IconPath"));
                        }
                        // If the commit reports failure, the method returns without the success
                        // message, and the using block still disposes db.
                        if (!db.Commit_Transaction())
                            return;
                        db.Close_DB_Connection();
                    }
                }
                catch (Exception ex)
                {
                    // When any step fails, the error is logged and no success message appears.
                    ApplicationViewModel.LogEvent(ex.Message);
                    return;
                }
                System.Windows.Forms.MessageBox.Show("Successfully saved configuration!", "Success", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);

            }
        }

        public void AddDeviceType(object param)
        {
            // Adds a row named NewDeviceType with no icon and not marked main, and makes it the
            // selection. Nothing checks for an existing NewDeviceType row, so pressing twice adds
            // two rows.
            DataRow newRow = ConfigurationTable.NewRow();
            newRow["DeviceType"] = "NewDeviceType";
            newRow["IconPath"] = "";
            newRow["IsMain"] = false;
            ConfigurationTable.Rows.Add(newRow);
            // The selection is set to the row's DataRowView from the default view, which is the
            // type RemoveRow casts SelectedRow to.
            SelectedRow = ConfigurationTable.DefaultView.Cast<DataRowView>().First(view => view.Row == newRow);
        }

        public void AddIcon(object param)
        {
            // Copies a chosen image into Images/NetObserverIcons, lists it, and records both the
            // copy's path and the original path so that LoadViewModel can restore a lost copy.
            string originalPath = string.Empty;
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.InitialDirectory = "c:\\";
                openFileDialog.Filter = "";
                // Adds one filter entry per installed image encoder. The first eight characters of
                // each codec name are dropped, and "Codec" becomes "Files".
                ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                string seperator = string.Empty;
                foreach (ImageCodecInfo ici in info)
                {
                    string codecName = ici.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    // Each pass appends "Name (ext)|ext", preceded by a bar for every entry after
                    // the first. For example, an entry A for *.X followed by B for *.Y gives "A
                    // (*.X)|*.X|B (*.Y)|*.Y".
                    openFileDialog.Filter = String.Format("{0}{1}{2} ({3})|{3}", openFileDialog.Filter, seperator, codecName, ici.FilenameExtension);
                    seperator = "|";
                }

                // The ICO and All Files entries follow the encoder entries.
                openFileDialog.Filter = String.Format("{0}{1}{2} ({3})|{3}", openFileDialog.Filter, seperator, "ICO Files", "*.ICO");
                openFileDialog.Filter = String.Format("{0}{1}{2} ({3})|{3}", openFileDialog.Filter, seperator, "All Files", "*.*");
                openFileDialog.DefaultExt = ".png";
                // FilterIndex counts from 1, so 2 selects the second entry.
                openFileDialog.FilterIndex = 2;
                // Browsing in the dialog can change the current directory. Restoring it keeps the
                // relative Images/... paths used throughout this class pointing at the same
                // folders.
                openFileDialog.RestoreDirectory = true;

                if(openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    originalPath = openFileDialog.FileName;
                    // Names are compared by file name only, so an image with the same name from
                    // another folder is refused even if its content differs.
                    if (!DeviceIcons.Any(iconPath => iconPath == "Images/NetObserverIcons/" + openFileDialog.SafeFileName))
                    {
                        // The file is copied before the list and the database are updated.
                        File.Copy(originalPath, "Images/NetObserverIcons/" + openFileDialog.SafeFileName);
                        DeviceIcons.Add("Images/NetObserverIcons/" + openFileDialog.SafeFileName);
                        using (DBUtil db = new DBUtil())
                        {
                            db.Establish_DB_Connection();
                            string cmd_str = "INSERT INTO DeviceIcons (IconPath, OriginalPath) VALUES (@newPath, @origPath)";
                            db.Establish_DB_Command(cmd_str);
                            db.CmdToExecute.Parameters.AddWithValue("@newPath", "Images/NetObserverIcons/" + openFileDialog.SafeFileName);
                            db.CmdToExecute.Parameters.AddWithValue("@origPath", originalPath);
                            db.Execute_SQL();
                            db.Close_DB_Connection();
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("A file with that name already exists.", "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs an icon path with its loaded image and holds no logic of its own.
    /// </summary>
    public class DeviceIcon
    {
        private string iconPath;
        public string IconPath
        {
            get { return iconPath; }
            set { iconPath = value; }
        }
        private BitmapImage deviceImage;
        public BitmapImage DeviceImage
        {
            get { return deviceImage; }
            set { deviceImage = value; }
        }
        public DeviceIcon(string IconPath, BitmapImage DeviceImage)
        {
            this.IconPath = IconPath;
            this.DeviceImage = DeviceImage;
        }
    }
}
