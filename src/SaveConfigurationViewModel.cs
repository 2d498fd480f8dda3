/*
 * Backs a page that exports and imports a database file. Until LoadViewModel runs, both the save
 * and load commands are enabled; it then takes the user name and privilege from the page
 * arguments, enables those commands only for the admin privilege, and keeps the callback a load
 * runs afterwards. Both commands read CONFIG.INI under the application folder for its
 * ConnectionString line and build the database path from it. Save copies that file out to a chosen
 * file, and load copies a chosen file over it. The back command returns to the Intro page with the
 * same user details.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace HealthMonitor
{
    class SaveConfigurationViewModel : BaseViewModel
    {
        public System.Windows.Input.ICommand BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }

        public System.Windows.Input.ICommand SaveConfigurationButton { get => saveConfigurationButton; set => saveConfigurationButton = value; }
        public bool CanSaveConfigurationButton { get => canSaveConfigurationButton; set => canSaveConfigurationButton = value; }
        public ICommand LoadConfigurationButton { get => loadConfigurationButton; set => loadConfigurationButton = value; }
        public bool CanLoadConfigurationButton { get => canLoadConfigurationButton; set => canLoadConfigurationButton = value; }

        private System.Windows.Input.ICommand backButton;
        private System.Windows.Input.ICommand saveConfigurationButton;
        private bool canSaveConfigurationButton;
        private ICommand loadConfigurationButton;
        private bool canLoadConfigurationButton;
        /// <summary>
        /// Refresh callback handed in by LoadViewModel and run after a file has been copied in; it
        /// stays null until LoadViewModel has run.
        /// </summary>
        private Action _cacheRefresh;

        /// <summary>
        /// The save and load predicates read their flags when queried, and RelayCommand ties
        /// CanExecuteChanged to CommandManager.RequerySuggested, so later flag changes show on the
        /// next requery.
        /// </summary>
        public SaveConfigurationViewModel()
        {
            //Shows the back button
            this.BackButton = new RelayCommand(param => this.ChangePageBack(param), param => true);

            //Handles save configuration button press
            this.CanSaveConfigurationButton = true;
            this.SaveConfigurationButton = new RelayCommand(param => this.OnSaveConfigurationButtonPress(param), param => this.CanSaveConfigurationButton);

            //Handles load configuration button press
            this.CanLoadConfigurationButton = true;
            this.LoadConfigurationButton = new RelayCommand(param => this.OnLoadConfigurationButtonPress(param), param => this.CanLoadConfigurationButton);
        }

        /// <summary>
        /// args.StringProperties must hold at least two entries, the user name at index 0 and the
        /// privilege at index 1, and the privilege must not be null because ToLower is called on
        /// it. Going through ToLower makes the check case-insensitive, so "Admin" or "ADMIN" also
        /// enables both buttons.
        /// </summary>
        public void LoadViewModel(ChangePageEventArgs args, Action action)
        {
            //Set the username property to reflect the username of the user
            this.Username = args.StringProperties[0];
            this.Privilege = args.StringProperties[1];
            _cacheRefresh = action;

            //Get privilege so we can determine whether or not user has access to the save configuration button
            if (Privilege.ToLower() != "admin")
            {
                CanSaveConfigurationButton = false;
                CanLoadConfigurationButton = false;
            }
            else
            {
                CanSaveConfigurationButton = true;
                CanLoadConfigurationButton = true;
            }
        }


        /// <summary>
        /// 
        /// Need to change the page to the previous one
        /// 
        /// </summary>
        /// <param name="parameter"></param>
        public void ChangePageBack(object parameter)
        {
            // Username and Privilege travel with the page change so the user details carry on to
            // the Intro page.
            ChangePageEventArgs args = new ChangePageEventArgs();
            args.NextPage = typeof(Intro);
            args.StringProperties = new string[] { Username, Privilege };
            OnChangePage(args);
        }

        /// <summary>
        /// 
        /// This event fires when the saveConfigurationButton object is pressed
        /// 
        /// </summary>
        /// <param name="param"></param>
        public void OnSaveConfigurationButtonPress(object param)
        {
            using (System.Windows.Forms.SaveFileDialog saveDiag = new SaveFileDialog())
            {
                saveDiag.InitialDirectory = @"c:\";
                saveDiag.Filter = "";
                string custIntro = string.Empty;
                // With an empty filter and empty custIntro, the format yields "SDF File
                // (*.SDF)|*.SDF". That is one filter entry, so FilterIndex is 1 for every accepted
                // dialog and the check further down passes.
                saveDiag.Filter = string.Format("{0}{1}{2} ({3})|{3}", saveDiag.Filter, custIntro, "SDF File", "*.SDF");
                saveDiag.DefaultExt = ".sdf";
                saveDiag.FilterIndex = 1;
                saveDiag.RestoreDirectory = true;
                saveDiag.Title = "Save Configuration as";
                if (saveDiag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //Get configuration file location
                    string configIni = AppDomain.CurrentDomain.BaseDirectory + @"\Config\CONFIG.INI";
                    // A missing CONFIG.INI stops the save with a message before the database path
                    // is built.
                    if (!File.Exists(configIni))
                    {
                        System.Windows.MessageBox.Show("Could not locate configuration file.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    string conStr = "";

                    // Lines are split on '\n' only, so each line keeps any trailing '\r', and each
                    // line is then split on '|'. The last line whose first field is exactly
                    // "ConnectionString" supplies conStr. A matching line must contain a '|', or
                    // reading index 1 throws IndexOutOfRangeException.
                    using (StreamReader sReader = new StreamReader(configIni, Encoding.UTF8))
                    {
                        string[] fileContents = sReader.ReadToEnd().Split('\n');
                        foreach (string cLine in fileContents)
                        {
                            if (cLine.Split('|')[0] == "ConnectionString")
                            {
                                conStr = cLine.Split('|')[1];
                            }

                        }
                    }

                    //Copy to the new locations
                    string sdfPath = conStr.Replace("\r",string.Empty) + "NetObserverDBEvaluation.sdf";
                    // The value is used as a plain directory prefix. For the line
                    // ConnectionString|D:\Db\ with a Windows line ending, conStr is D:\Db\ plus
                    // '\r'; the Replace drops the '\r' and the file name is appended directly, so
                    // the value must end with a separator.
                    if (!File.Exists(sdfPath))
                    {
                        System.Windows.MessageBox.Show("Could not locate configurations file.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    if (saveDiag.FilterIndex == 1)
                    {
                        // The copy overwrites an existing target; a target that cannot be written
                        // is reported, not thrown, and left as it was.
                        try
                        {
                            File.Copy(sdfPath, saveDiag.FileName, true);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message, "Error saving configuration!", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The whole load sits in one try, so an exception from the dialog, the INI read, the copy
        /// or the callback reaches the catch at the end. That catch shows the exception's stack
        /// trace, not its message.
        /// </summary>
        public void OnLoadConfigurationButtonPress(object param)
        {
            try
            {
                string custFilePath = string.Empty;

                using (System.Windows.Forms.OpenFileDialog choFile = new System.Windows.Forms.OpenFileDialog())
                {
                    choFile.InitialDirectory = @"c:\";
                    choFile.Filter = "";
                    string custIntro = string.Empty;
                    choFile.Filter = string.Format("{0}{1}{2} ({3})|{3}", choFile.Filter, custIntro, "SDF Files", "*.SDF");
                    choFile.DefaultExt = ".sdf";
                    choFile.FilterIndex = 1;
                    choFile.RestoreDirectory = true;
                    choFile.Title = "Load Configuration File";

                    if (choFile.ShowDialog() == DialogResult.OK)
                    {
                        custFilePath = choFile.FileName;

                        //Get configuration file location
                        string configIni = AppDomain.CurrentDomain.BaseDirectory + @"\Config\CONFIG.INI";
                        if (!File.Exists(configIni))
                        {
                            System.Windows.MessageBox.Show("Could not locate configuration file.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        string conStr = "";

                        using (StreamReader sReader = new StreamReader(configIni, Encoding.UTF8))
                        {
                            string[] fileContents = sReader.ReadToEnd().Split('\n');
                            foreach (string cLine in fileContents)
                            {
                                if (cLine.Split('|')[0] == "ConnectionString")
                                {
                                    conStr = cLine.Split('|')[1];
                                }

                            }
                        }
                        // Same path build as the save case; the copy overwrites the existing
                        // database, so a file that cannot be read or copied leaves it as it was.
                        string sdfPath = conStr.Replace("\r", string.Empty) + "NetObserverDBEvaluation.sdf";

                        // File.Copy with overwrite set creates the database file if it is absent
                        // and replaces it otherwise. A missing target directory makes it throw
                        // into the outer catch.
                        if (choFile.FilterIndex == 1)
                        {
                            File.Copy(custFilePath, sdfPath, true);
                        }
                        // The callback runs only after the copy has returned, so it works against
                        // the new file. If LoadViewModel never ran, the callback is null, the call
                        // throws into the catch, and no success message appears.
                        _cacheRefresh();
                        System.Windows.MessageBox.Show("Successfully loaded configuration.", "Success!", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.StackTrace, "Error loading configuration!", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
    }
}
