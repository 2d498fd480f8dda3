/*
 * Drives the map selection page. LoadViewModel scans a SavedMaps folder under the NetObserverPath
 * setting for image files and keeps them in SavedMapsList, with MapIndex pointing at the entry in
 * view. The Previous, Next, Select, Remove and Load commands all read that list, so LoadViewModel
 * must run first. MapDisplayed and MapDisplayedText are what the view shows, and every step that
 * moves MapIndex sets them from the entry at the new index. Back goes to the Mapping page, and
 * removal requests this page again.
 */
namespace HealthMonitor
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;
    using System.Windows.Input;

    internal class MapSelectViewModel : BaseViewModel
    {
        private ICommand backButton;
        private ICommand previousButton;
        private string mapDisplayed;
        private string mapDisplayedText;
        private bool isMapLoading;
        private ICommand nextButton;
        /// <summary>
        /// Ordered maps on offer; MapIndex stays within 0 to Count-1 while the list has entries.
        /// </summary>
        private List<MapInfo> savedMapsList;
        private int mapIndex;
        private ICommand selectButton;
        private bool canSelectMap;
        private string mapName;
        private ICommand loadButton;
        private bool canLoadMap;
        private ICommand removeImageButton;
        private bool canRemoveImage;

        /// <summary>
        /// Back, Previous and Next can always run; Select, Remove and Load consult their flag each
        /// time the command is asked whether it can run, and all three flags start true.
        /// </summary>
        public MapSelectViewModel()
        {
            this.BackButton = new RelayCommand(this.ChangePageBack, param => true);
            this.PreviousButton = new RelayCommand(this.DisplayPreviousMap, param => true);
            this.NextButton = new RelayCommand(this.DisplayNextMap, param => true);
            this.CanSelectMap = true;
            this.SelectButton = new RelayCommand(this.SelectMap, param => this.CanSelectMap);
            this.CanRemoveImage = true;
            this.RemoveImageButton = new RelayCommand(this.RemoveMap, param => this.CanRemoveImage);
            this.CanLoadMap = true;
            this.LoadButton = new RelayCommand(this.LoadMap, param => this.CanLoadMap);
        }

        /// <summary>
        /// User name and privilege come from the first two string properties, the same order
        /// ChangePageBack and RemoveMap send them in.
        /// </summary>
        public override void LoadViewModel(ChangePageEventArgs args)
        {
            this.Username = args.StringProperties[0];
            this.Privilege = args.StringProperties[1];
            this.IsMapLoading = true;

            try
            {
                // The setting is joined to the folder name by plain concatenation, so its value
                // must end with a path separator; a null value leaves the relative path
                // Resources\SavedMaps\.
                string path = Properties.Settings.Default["NetObserverPath"]?.ToString() + @"Resources\SavedMaps\";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                this.SavedMapsList = new List<MapInfo>();
                string[] AllowedExtensions = new string[] { ".jpg", ".jpeg", ".gif", ".png", ".bmp" };

                // The whole name is lowered before the extension test, so Plan.PNG matches .png;
                // other extensions are skipped.
                foreach (string file in Directory.GetFiles(path).Where(file => AllowedExtensions.Any(file.ToLower().EndsWith)))
                {
                    MapInfo newMap = new MapInfo(new Uri(file).ToString(), Path.GetFileNameWithoutExtension(file));
                    this.SavedMapsList.Add(newMap);
                }

                // The bundled demo image is copied into SavedMaps as DemoMap.png after the scan,
                // so the scan above does not see this copy; the folder lists it from the next load
                // on.
                path = Path.Combine(Environment.CurrentDirectory, "Maps", "mapimage.png");
                Uri defaultMap = new Uri(path);
                using (StreamReader sr = new StreamReader(path))
                using (Image image = Image.FromStream(sr.BaseStream))
                {
                    image.Save(Properties.Settings.Default["NetObserverPath"]?.ToString() + @"Resources\SavedMaps\DemoMap.png");
                }
                

                this.MapIndex = 0;
                if (this.SavedMapsList.Count > 0)
                {
                    this.MapDisplayed = this.SavedMapsList[this.MapIndex].ImagePath;
                    this.MapDisplayedText = this.SavedMapsList[this.MapIndex].ImageFilename;
                }
                else
                {
                    // With no saved images the view shows the bundled image with no caption, while
                    // the list gets a DemoMap entry at index 0 holding a plain path, so Select and
                    // Remove act on the copy just written.
                    this.MapDisplayed = defaultMap.ToString();
                    this.MapDisplayedText = "";
                    this.SavedMapsList.Add(new MapInfo(Properties.Settings.Default["NetObserverPath"]?.ToString() + @"Resources\SavedMaps\DemoMap.png", "DemoMap"));
                }

                // Reached only on success; after an exception IsMapLoading stays true and the list
                // may be partly filled.
                this.IsMapLoading = false;
            }
            catch (Exception err)
            {
                ApplicationViewModel.LogEvent(err.Message);
                System.Windows.Forms.MessageBox.Show(err.StackTrace, "Error loading maps", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void ChangePageBack(object parameter)
        {
            // The shown image is cleared before asking for the Mapping page, and user name then
            // privilege are passed in the order this page reads them.
            this.MapDisplayed = null;
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(Mapping);
            args.StringProperties = new string[] { this.Username, this.Privilege };
            this.OnChangePage(args);
        }

        public void DisplayPreviousMap(object parameter)
        {
            // With zero or one map there is nothing to step to, so index and display are left
            // alone.
            if (this.SavedMapsList.Count <= 1)
            {
                return;
            }

            this.IsMapLoading = true;
            // Stepping back wraps: with three maps, index 0 becomes -1 and then 2.
            --this.MapIndex;
            if (this.MapIndex < 0)
            {
                this.MapIndex = this.SavedMapsList.Count - 1;
            }

            this.MapDisplayed = this.SavedMapsList[this.MapIndex].ImagePath;
            this.MapDisplayedText = this.SavedMapsList[this.MapIndex].ImageFilename;
            this.IsMapLoading = false;
        }

        public void DisplayNextMap(object parameter)
        {
            if (this.SavedMapsList.Count <= 1)
            {
                return;
            }

            this.IsMapLoading = true;
            // Stepping forward wraps: with three maps, index 2 becomes 3 and then 0.
            ++this.MapIndex;
            if (this.MapIndex >= this.SavedMapsList.Count)
            {
                this.MapIndex = 0;
            }

            this.MapDisplayed = this.SavedMapsList[this.MapIndex].ImagePath;
            this.MapDisplayedText = this.SavedMapsList[this.MapIndex].ImageFilename;
            this.IsMapLoading = false;
        }

        /// <summary>
        /// Makes the shown map the only current one: first clears every Current flag, then inserts
        /// a new row with Current set, both in one transaction.
        /// </summary>
        public void SelectMap(object parameter)
        {
            try
            {
                using (DBUtil dbUtil = new DBUtil())
                {
                    dbUtil.Establish_DB_Connection();
                    dbUtil.Begin_Transaction();
                    // Every row flagged current is reset first, so after the insert only the new
                    // row is current.
                    string commandString = "UPDATE Maps SET [Current]=@off WHERE [Current]=@on";
                    dbUtil.Establish_DB_Command(commandString);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@off", 0);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@on", 1);
                    dbUtil.Execute_SQL();

                    // A failed insert (a name already taken, or none) throws here; disposing the
                    // connection rolls the cleared flags back, so the current map stays current.
                    commandString = "INSERT INTO Maps (ImageSource, MapName, [Current]) VALUES (@src, @name, 1)";
                    dbUtil.Establish_DB_Command(commandString);
                    // The stored source is the ImagePath text of the entry at MapIndex, which is
                    // the image in view.
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@src", this.SavedMapsList[this.MapIndex].ImagePath);
                    dbUtil.CmdToExecute.Parameters.AddWithValue("@name", this.MapName);
                    dbUtil.CmdToExecute.ExecuteNonQuery();
                    // If the commit reports failure the method returns without navigating, leaving
                    // the page open.
                    if (!dbUtil.Commit_Transaction())
                        return;
                    dbUtil.Close_DB_Connection();
                }
            }
            catch (DbException)
            {
                // Any database error from either statement is reported as a duplicate name.
                System.Windows.Forms.MessageBox.Show("This map already exists. Try using a new name before saving.", "Cannot Save Map!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            catch (Exception e)
            {
                // Failures other than database errors are logged as well as shown.
                ApplicationViewModel.LogEvent(e.Message);
                System.Windows.Forms.MessageBox.Show(e.Message, "Cannot Save Map!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Navigation back happens only once the save worked; after an error the page stays,
            // so another name can be tried.
            ChangePageBack(null);
        }

        public void RemoveMap(object param)
        {
            // Delete the selected map image
            try
            {
                string path = this.SavedMapsList[this.MapIndex].ImagePath.Replace("file:///", "");
                // A file already gone is not an error; the page is still requested again.
                if (File.Exists(path))
                {
                    File.Delete(path);
                } 
                // The entry is not taken out of the list; the list is dropped and the page is
                // requested again with the same user details, whose load rescans the folder.
                this.SavedMapsList= null;

                // Reload this page
                ChangePageEventArgs args = new ChangePageEventArgs();
                args.NextPage = typeof(MapSelect);
                args.StringProperties = new string[] { this.Username, this.Privilege };
                this.OnChangePage(args);

            }
            catch(Exception e)
            {
                // If the deletion throws, the list and page stay as they were.
                System.Windows.Forms.MessageBox.Show(e.StackTrace, "Error Deleting Map!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ApplicationViewModel.LogEvent(e.StackTrace);
            }
        }

        /// <summary>
        /// Copies a chosen image file into the SavedMaps folder, appends it to the list and shows
        /// it.
        /// </summary>
        public void LoadMap(object parameter)
        {
            string filename = string.Empty;

            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.InitialDirectory = "c:\\";
                openFileDialog.Filter = "";
                // The dialog filter is built as label and pattern pairs joined by |, one pair per
                // installed image encoder and then an All Files pair; a pair with label L and
                // pattern P reads L (P)|P.
                ImageCodecInfo[] imageEncoders = ImageCodecInfo.GetImageEncoders();
                string delimiter = string.Empty;
                foreach (ImageCodecInfo imageCodecInfo in imageEncoders)
                {
                    string label = imageCodecInfo.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    openFileDialog.Filter = string.Format("{0}{1}{2} ({3})|{3}", openFileDialog.Filter, delimiter, label, imageCodecInfo.FilenameExtension);
                    // The delimiter is empty only before the first pair, so the filter never
                    // starts with |.
                    delimiter = "|";
                }
                openFileDialog.Filter = string.Format("{0}{1}{2} ({3})|{3}", openFileDialog.Filter, delimiter, "All Files", "*.*");
                openFileDialog.DefaultExt = ".png";
                // Filter indexes start at 1, so 2 preselects the second encoder's pair.
                openFileDialog.FilterIndex = 2;
                openFileDialog.RestoreDirectory = true;
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // SafeFileName is the chosen file's name and extension without its folder, so the
                // copy keeps that name inside SavedMaps.
                filename = openFileDialog.SafeFileName;
                try
                {
                    // The copy is written by decoding the picked file and saving the image again,
                    // not by copying its bytes.
                    using (StreamReader sr = new StreamReader(openFileDialog.OpenFile()))
                    using (Image image = Image.FromStream(sr.BaseStream))
                    {
                        string customMapPath = Properties.Settings.Default["NetObserverPath"]?.ToString() + @"Resources\SavedMaps\" + filename;
                        image.Save(customMapPath);
                        MapInfo customMap = new MapInfo(new Uri(customMapPath).ToString(), Path.GetFileNameWithoutExtension(customMapPath));
                        // The list gains a new entry even when one with the same name is already
                        // there.
                        this.SavedMapsList.Add(customMap);
                        // The new image is shown, so Select and Remove act on the image in view.
                        this.MapIndex = this.SavedMapsList.Count - 1;
                        this.MapDisplayed = customMap.ImagePath;
                        this.MapDisplayedText = customMap.ImageFilename;
                    }
                }
                catch (Exception e)
                {
                    // A file that is no image, or a copy that cannot be written, leaves the list
                    // and the shown map as they were.
                    System.Windows.Forms.MessageBox.Show(e.Message, "Error Loading Map!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ApplicationViewModel.LogEvent(e.StackTrace);
                }
            }
        }

        public ICommand BackButton
        {
            get => this.backButton;
            set => this.backButton = value;
        }

        public ICommand PreviousButton
        {
            get => this.previousButton;
            set => this.previousButton = value;
        }

        /// <summary>
        /// MapDisplayed, MapDisplayedText, IsMapLoading and MapName raise change notifications
        /// through SetField; the other properties here raise none.
        /// </summary>
        public string MapDisplayed
        {
            get => this.mapDisplayed;
            set => this.SetField<string>(ref this.mapDisplayed, value, "MapDisplayed");
        }

        public string MapDisplayedText
        {
            get => this.mapDisplayedText;
            set => this.SetField<string>(ref this.mapDisplayedText, value, "MapDisplayedText");
        }

        public bool IsMapLoading
        {
            get => this.isMapLoading;
            set => this.SetField<bool>(ref this.isMapLoading, value, "IsMapLoading");
        }

        public ICommand NextButton
        {
            get => this.nextButton;
            set => this.nextButton = value;
        }

        public List<MapInfo> SavedMapsList
        {
            get => this.savedMapsList;
            set => this.savedMapsList = value;
        }

        /// <summary>
        /// Setting MapIndex alone does not change the view; callers also set MapDisplayed and
        /// MapDisplayedText from the entry at the new index.
        /// </summary>
        public int MapIndex
        {
            get => this.mapIndex;
            set => this.mapIndex = value;
        }

        public ICommand SelectButton
        {
            get => this.selectButton;
            set => this.selectButton = value;
        }

        /// <summary>
        /// Read by SelectButton's CanExecute; setting it raises no notification of its own, and the
        /// same holds for CanLoadMap and CanRemoveImage.
        /// </summary>
        public bool CanSelectMap
        {
            get => this.canSelectMap;
            set => this.canSelectMap = value;
        }

        /// <summary>
        /// Supplies the MapName column for the row SelectMap inserts.
        /// </summary>
        public string MapName
        {
            get => this.mapName;
            set => this.SetField<string>(ref this.mapName, value, "MapName");
        }

        public ICommand LoadButton
        {
            get => this.loadButton;
            set => this.loadButton = value;
        }

        public bool CanLoadMap
        {
            get => this.canLoadMap;
            set => this.canLoadMap = value;
        }

        public ICommand RemoveImageButton { 
            get => this.removeImageButton;
            set => this.removeImageButton = value;
        }

        public bool CanRemoveImage
        {
            get => this.canRemoveImage;
            set => this.canRemoveImage = value;
        }
    }
}
