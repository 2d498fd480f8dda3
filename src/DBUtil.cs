/*
 * Creates and seeds a password-protected SQL Server Compact database file on first run. It also
 * gives the rest of the program a thin wrapper around one connection, one command and an optional
 * transaction. CreateDB writes the connection string into application settings, and
 * Establish_DB_Connection reads that same setting on every call, so CreateDB decides which file
 * later connections open. Failures are shown in a message box and passed to
 * ApplicationViewModel.LogEvent rather than thrown, except in TableExists. A private flag, set by
 * failing statements, decides whether Commit_Transaction commits or rolls back.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;
using System.Windows;

namespace HealthMonitor
{
    /// <summary>
    /// Wraps one connection and one command. Typical order: Establish_DB_Connection,
    /// Establish_DB_Command, add parameters, then Execute_SQL or Get_DataTable, then
    /// Close_DB_Connection. Dispose releases both objects. Statements that must stand or fall
    /// together run between Begin_Transaction and Commit_Transaction.
    /// </summary>
    class DBUtil : IDisposable
    {
        #region Class Variables

        /// <summary>
        /// Backing field for DbConnection. Each Establish_DB_Connection call replaces it, and
        /// Dispose releases it.
        /// </summary>
        private SqlCeConnection dbConnection;
        /// <summary>
        /// Backing field for CmdToExecute. It is bound to whichever connection and transaction were
        /// current when Establish_DB_Command built it.
        /// </summary>
        private SqlCeCommand cmdToExecute;
        /// <summary>
        /// Null outside a Begin_Transaction/Commit_Transaction pair. Only commands built while it
        /// is set join the transaction, so Establish_DB_Command has to come after
        /// Begin_Transaction.
        /// </summary>
        private SqlCeTransaction transaction;
        /// <summary>
        /// Cleared only by Begin_Transaction. It is set by a failing Execute_SQL,
        /// Begin_Transaction, commit or rollback. When no transaction is open, Commit_Transaction
        /// simply reports this flag.
        /// </summary>
        private bool statementFailed;

        #endregion

        #region Constructors

        /// <summary>
        /// Opens nothing. Establish_DB_Command builds no command while DbConnection is null, so
        /// Establish_DB_Connection must be called first.
        /// </summary>
        public DBUtil()
        {
            DbConnection = null;
            CmdToExecute = null;
        }

        /// <summary>
        /// Runs only when Dispose was never called. It releases both objects through the same path
        /// as Dispose.
        /// </summary>
        ~DBUtil()
        {
            Dispose(false);
        }

        #endregion

        #region Disposers

        /// <summary>
        /// Suppressing finalization after the release keeps the finalizer from running the same
        /// cleanup a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both paths release the same two objects, whatever the flag says. Nulling each field
        /// makes a second call do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (DbConnection != null)
            {
                DbConnection.Dispose();
                DbConnection = null;
            }

            if (CmdToExecute != null)
            {
                CmdToExecute.Dispose();
                CmdToExecute = null;
            }
        }

        #endregion

        #region CreateDB

        /// <summary>
        /// connString is used as a folder path: the fixed .sdf file name is appended to it
        /// directly, so the folder must end with a separator. For example, "C:\Data\" yields a file
        /// inside Data, while "C:\Data" glues the name onto the folder name. Returns true when the
        /// file already exists or was fully built, and false otherwise.
        /// </summary>
        public bool CreateDB(string connString)
        {
            //create database with default values
            if (connString == "")
            {
                // An empty folder string is reported as broken configuration. It returns false
                // before the settings are touched.
                MessageBox.Show("Configuration file missing or corrupted. If this problem persists, please reinstall program.",
                    "Error accessing database!", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            else
            {
                string dbLocation = connString + @"NetObserverDBEvaluation.sdf";
                // The settings are set before the existence check, so later connections point at
                // this file even when it already exists. The value is changed in memory only; this
                // method never saves it.
                HealthMonitor.Properties.Settings.Default["connectionString"] = "Data Source = " + dbLocation + "; Password = " + HealthMonitor.Properties.Settings.Default["DatabasePassword"];

                // Only the file's presence is checked. If creation stops part-way through the
                // tables, the catch below deletes the file, so the next start builds it again.
                if (File.Exists(dbLocation))
                    return true;
                else if (!Directory.Exists(connString))
                    Directory.CreateDirectory(connString);

                // This string is used only by the engine and the setup connection below. It holds
                // the same location and password as the settings value.
                string strConn = "Data Source = " + dbLocation + "; Password=" + HealthMonitor.Properties.Settings.Default["DatabasePassword"];

                // Create DB if does not exist, using create engine!
                try
                {
                    // CreateDatabase makes an empty file protected by the password in the
                    // connection string. The existence check above means it is reached only when
                    // no file is present.
                    using (SqlCeEngine engine = new SqlCeEngine(strConn))
                    {
                        engine.CreateDatabase();
                    }

                    // Create tables if DB does not exist
                    using (SqlCeConnection conn = new SqlCeConnection(strConn))
                    {
                        // All setup statements share this one connection and run without a
                        // transaction, so each one takes effect on its own. That is why a failure
                        // deletes the whole file instead of rolling back.
                        conn.Open();

                        // One command object is reused for the whole schema. Only CommandText and
                        // Parameters change between statements.
                        using (SqlCeCommand cmd = conn.CreateCommand())
                        {
                            // The nested parentheses in the defaults still give plain values:
                            // IsDHCP 0, NumberOfPorts 1, MapID -1, ParentPort 1. DeviceName also
                            // gets a unique constraint below.
                            cmd.CommandText = "CREATE TABLE[Devices] ([DeviceID] int IDENTITY(1,1) NOT NULL, [DeviceName] nvarchar(255) NOT NULL , [IPAddress] nvarchar(100) NULL, [IsDHCP] bit DEFAULT(((((((0))))))) NULL, [HostName] nvarchar(255) NULL , [Username] nvarchar(255) NULL, [Password] nvarchar(255) NULL, [DeviceType] nvarchar(100) NULL , [Manufacturer] nvarchar(255) NULL, [ModelName] nvarchar(255) NULL, [SerialNumber] nvarchar(255) NULL , [NumberOfPorts] int DEFAULT(((((((1))))))) NOT NULL, [Connections] nvarchar(255) NULL, [MapID] int DEFAULT(((-1))) NOT NULL , [PlacementX] int NULL, [PlacementY] int NULL, [ParentIP] nvarchar(100) NULL, [ParentPort] int DEFAULT((1)) NULL)";
                            cmd.ExecuteNonQuery();

                            // Each table's primary key is added as a separate statement after the
                            // table exists. Constraint names must not repeat within the database,
                            // so any new table needs names of its own.
                            cmd.CommandText = "ALTER TABLE[Devices] ADD CONSTRAINT[PK_Devices] PRIMARY KEY([DeviceID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[Devices] ADD CONSTRAINT[UQ__Devices__00000000000000A9] UNIQUE([DeviceID])";
                            cmd.ExecuteNonQuery();

                            // Adding a device whose name is already stored raises an error.
                            // Through Execute_SQL, that error appears as a message box, not an
                            // exception.
                            cmd.CommandText = "ALTER TABLE[Devices] ADD CONSTRAINT[UQ__Devices__00000000000000AE] UNIQUE([DeviceName])";
                            cmd.ExecuteNonQuery();

                            // Maps has a Current bit that defaults to 0, and its map names are
                            // made unique below.
                            cmd.CommandText = "CREATE TABLE [Maps] ([ID] int IDENTITY(1,1) NOT NULL, [ImageSource] nvarchar(255) NOT NULL, [MapName] nvarchar(255) NOT NULL, [Current] BIT DEFAULT(0) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE [Maps] ADD CONSTRAINT [PK_ConnectedDevices] PRIMARY KEY ([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE [Maps] ADD CONSTRAINT [UQ__ConnectedDevices__00000000000000CD] UNIQUE ([ID])";
                            cmd.ExecuteNonQuery();

                            // Map names must be distinct.
                            cmd.CommandText = "ALTER TABLE [Maps] ADD CONSTRAINT [UQ__ConnectedDevices__00000000000000D2] UNIQUE ([MapName])";
                            cmd.ExecuteNonQuery();

                            // UserInfo stores the login accounts.
                            cmd.CommandText = "CREATE TABLE [UserInfo] ([ID] int IDENTITY(1,1) NOT NULL, [Username] nvarchar(255) NOT NULL, [Password] nvarchar(255) NOT NULL, [UserType] nvarchar(255) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE [UserInfo] ADD CONSTRAINT [PK_UserInfo] PRIMARY KEY ([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE [UserInfo] ADD CONSTRAINT [UQ__UserInfo__0000000000000062] UNIQUE ([ID])";
                            cmd.ExecuteNonQuery();

                            // Usernames must be distinct. The admin row below is inserted only
                            // while building a fresh file, so it cannot collide.
                            cmd.CommandText = "ALTER TABLE [UserInfo] ADD CONSTRAINT [UQ__UserInfo__0000000000000067] UNIQUE ([Username])";
                            cmd.ExecuteNonQuery();

                            // Seeds one admin account. The Password column receives the result of
                            // CryptographyUtils.CreatePBKDF2Hash, not the plain text. The
                            // parameters are matched by name, so the order they are added in does
                            // not matter.
                            cmd.CommandText = "INSERT INTO UserInfo (Username, Password, UserType) VALUES (@username, @newpassword, @usertype)";
                            cmd.Parameters.AddWithValue("@newpassword", CryptographyUtils.CreatePBKDF2Hash("system"));
                            cmd.Parameters.AddWithValue("@username", "admin");
                            cmd.Parameters.AddWithValue("@usertype", "Admin");
                            cmd.ExecuteNonQuery();
                            // Clearing here keeps these three values from being attached to the
                            // next statement.
                            cmd.Parameters.Clear();

                            // DeviceType defaults to 'Unknown'. No unique constraint is added, so
                            // repeated type names are accepted.
                            cmd.CommandText = "CREATE TABLE [DeviceTypes] ([Id] int IDENTITY(1,1) NOT NULL, [DeviceType] nvarchar(100) DEFAULT('Unknown') NOT NULL, [IconPath] nvarchar(255) NULL, [IsMain] bit DEFAULT(0) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            // DeviceTypes gets a primary key only, with no extra unique
                            // constraints.
                            cmd.CommandText = "ALTER TABLE[DeviceTypes] ADD CONSTRAINT[PK_DeviceTypes] PRIMARY KEY([Id])";
                            cmd.ExecuteNonQuery();

                            // This INSERT text stays in place for all nine device-type rows that
                            // follow; only the parameter values change. Three of them (Switch,
                            // Lighting, NVR) get IsMain true.
                            cmd.CommandText = "INSERT INTO DeviceTypes (DeviceType, IconPath, IsMain) VALUES (@devicetype, @iconpath, @ismain)";
                            cmd.Parameters.AddWithValue("@devicetype", "Fixed Camera");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/FixedCam.png");
                            cmd.Parameters.AddWithValue("@ismain", false);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            // Each row re-adds all three parameters after the previous Clear.
                            cmd.Parameters.AddWithValue("@devicetype", "PTZ Camera");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/PTZCam.png");
                            cmd.Parameters.AddWithValue("@ismain", false);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@devicetype", "Switch");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/Switch.png");
                            cmd.Parameters.AddWithValue("@ismain", true);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@devicetype", "Access Control");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/AccessControl.png");
                            cmd.Parameters.AddWithValue("@ismain", false);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@devicetype", "Audio Control");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/AudioControl.png");
                            cmd.Parameters.AddWithValue("@ismain", false);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@devicetype", "Lighting");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/Lighting.png");
                            cmd.Parameters.AddWithValue("@ismain", true);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@devicetype", "Microphone");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/Mic.png");
                            cmd.Parameters.AddWithValue("@ismain", false);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@devicetype", "NVR");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/NVR.png");
                            cmd.Parameters.AddWithValue("@ismain", true);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            // This last row's parameters are not cleared here. They are removed
                            // just before the first DeviceIcons insert.
                            cmd.Parameters.AddWithValue("@devicetype", "Other");
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/Other.png");
                            cmd.Parameters.AddWithValue("@ismain", false);
                            cmd.ExecuteNonQuery();

                            // OriginalPath is nullable, and the seed rows below leave it empty.
                            cmd.CommandText = "CREATE TABLE [DeviceIcons] ([ID] int IDENTITY(1,1) NOT NULL, [IconPath] nvarchar(255) NOT NULL, [OriginalPath] nvarchar(255))";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE [DeviceIcons] ADD CONSTRAINT[PK_DeviceIcons] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE [DeviceIcons] ADD CONSTRAINT[UQ__DeviceIcons__0000000000000062] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // IconPath must be unique. The nine seeded paths are distinct, and
                            // adding an icon with a path already stored fails.
                            cmd.CommandText = "ALTER TABLE [DeviceIcons] ADD CONSTRAINT[UQ__DeviceIcons__0000000000000067] UNIQUE([IconPath])";
                            cmd.ExecuteNonQuery();

                            // Seeds the same nine icon paths used in DeviceTypes, in the same
                            // order.
                            cmd.CommandText = "INSERT INTO DeviceIcons (IconPath) VALUES (@iconpath)";
                            // Clears the three DeviceTypes parameters still attached, so only
                            // @iconpath goes with this insert.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/FixedCam.png");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/PTZCam.png");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/Switch.png");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/AccessControl.png");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/AudioControl.png");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/Lighting.png");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/Mic.png");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/NVR.png");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            // Last icon row; the remaining statements take no parameters.
                            cmd.Parameters.AddWithValue("@iconpath", "Images/NetObserverIcons/Other.png");
                            cmd.ExecuteNonQuery();

                            // Date and Time are stored as text, so ordering or comparing on them
                            // compares strings, not dates. IsPending defaults to 0.
                            cmd.CommandText = "CREATE TABLE[Alerts] ([ID] int IDENTITY(1,1) NOT NULL, [TriggerName] nvarchar(255) NOT NULL, [Device] nvarchar(255) NOT NULL, [Date] nvarchar(255) NOT NULL, [Time] nvarchar(255) NOT NULL, [Description] nvarchar(1023) NOT NULL, [IsPending] bit DEFAULT((((((0)))))) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[Alerts] ADD CONSTRAINT[PK_Alerts] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            // Only ID is unique, so one trigger and device pair can produce any
                            // number of alert rows.
                            cmd.CommandText = "ALTER TABLE[Alerts] ADD CONSTRAINT[UQ__Alerts__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // One bit per listener type and per event kind, plus
                            // SendEmailWithAlert and IsActive, all defaulting to 0. A row inserted
                            // with only AlertName therefore has every flag off, including
                            // IsActive.
                            cmd.CommandText = "CREATE TABLE[AlertTriggers] ( [ID] int IDENTITY(1,1) NOT NULL, [AlertName] nvarchar(255) NOT NULL, [IsSNMP] bit DEFAULT(((((0))))) NOT NULL, [IsUDP] bit DEFAULT(((((0))))) NOT NULL, [IsTCP] bit DEFAULT(((((0))))) NOT NULL, [IsSYSLOG] bit DEFAULT(((((0))))) NOT NULL, [ColdStartEvent] bit DEFAULT(((((0))))) NOT NULL, [WarmStartEvent] bit DEFAULT(((((0))))) NOT NULL, [LinkUpEvent] bit DEFAULT(((((0))))) NOT NULL, [LinkDownEvent] bit DEFAULT(((((0))))) NOT NULL, [AuthenticationFailureEvent] bit DEFAULT(((((0))))) NOT NULL, [PoeOnEvent] bit DEFAULT(((((0))))) NOT NULL, [PoeOffEvent] bit DEFAULT(((((0))))) NOT NULL, [SecurPortEvent] bit DEFAULT(((((0))))) NOT NULL, [PortOverloadEvent] bit DEFAULT(((((0))))) NOT NULL, [PortShortCircuitEvent] bit DEFAULT(((((0))))) NOT NULL, [PortMPSErrorEvent] bit DEFAULT(((((0))))) NOT NULL, [PortSeverShortCircuitEvent] bit DEFAULT(((((0))))) NOT NULL, [PortThermalShutdownEvent] bit DEFAULT(((((0))))) NOT NULL, [PortTemperatureLimitEvent] bit DEFAULT(((((0))))) NOT NULL, [MainPowerOverloadEvent] bit DEFAULT(((((0))))) NOT NULL, [PoeAutoCheckTimeoutEvent] bit DEFAULT(((((0))))) NOT NULL, [PowerBudgetExceededEvent] bit DEFAULT(((((0))))) NOT NULL, [PowerBudgetAttemptingRestoreEvent] bit DEFAULT(((((0))))) NOT NULL, [PowerBudgetStoppedAttemptsToRestoreEvent] bit DEFAULT(((((0))))) NOT NULL, [PowerBudgetUnderSafeLevelsEvent] bit DEFAULT(((((0))))) NOT NULL, [PseOverloadEvent] bit DEFAULT(((((0))))) NOT NULL, [TrafficDetectedEvent] bit DEFAULT(((((0))))) NOT NULL, [LossOfTrafficDetectedEvent] bit DEFAULT(((((0))))) NOT NULL, [SendEmailWithAlert] bit DEFAULT(((((0))))) NOT NULL, [IsActive] bit DEFAULT(((((0))))) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[AlertTriggers] ADD CONSTRAINT[PK_AlertTriggers] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[AlertTriggers] ADD CONSTRAINT[UQ__AlertTriggers__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Trigger names must be unique. TriggerSources and TextTriggers carry
                            // an AlertName column, but no foreign key links them, so the database
                            // neither updates nor rejects those rows when a trigger's name
                            // changes.
                            cmd.CommandText = "ALTER TABLE[AlertTriggers] ADD CONSTRAINT[UQ__AlertTriggers__00000000000000D2] UNIQUE([AlertName])";
                            cmd.ExecuteNonQuery();

                            // Any number of source rows may share one AlertName; only ID is
                            // unique.
                            cmd.CommandText = "CREATE TABLE[TriggerSources] ( [ID] int IDENTITY(1,1) NOT NULL, [AlertName] nvarchar(255) NOT NULL, [Source] nvarchar(255) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[TriggerSources] ADD CONSTRAINT[PK_TriggerSources] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[TriggerSources] ADD CONSTRAINT[UQ__TriggerSources__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Same shape as TriggerSources, but it holds text patterns rather than
                            // sources.
                            cmd.CommandText = "CREATE TABLE[TextTriggers] ( [ID] int IDENTITY(1,1) NOT NULL, [AlertName] nvarchar(255) NOT NULL, [TextTrigger] nvarchar(255) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[TextTriggers] ADD CONSTRAINT[PK_TextTriggers] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[TextTriggers] ADD CONSTRAINT[UQ__TextTriggers__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Port defaults to 25, the standard SMTP port. A smallint holds at
                            // most 32767, so larger port numbers cannot be stored. IsSSL and
                            // IsAlertEmail default to 0.
                            cmd.CommandText = "CREATE TABLE[EmailConfiguration]([ID] int IDENTITY(1,1) NOT NULL, [SMTPServer] nvarchar(255) NOT NULL, [Port] smallint DEFAULT(((25))) NOT NULL, [IsSSL] bit DEFAULT(((0))) NOT NULL, [Address] nvarchar(255) NOT NULL, [Password] nvarchar(255) NOT NULL, [Subject] nvarchar(255) NOT NULL, [Body] nvarchar(1023) NOT NULL, [IsAlertEmail] bit DEFAULT((0)) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[EmailConfiguration] ADD CONSTRAINT[PK_EmailConfiguration] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[EmailConfiguration] ADD CONSTRAINT[UQ__EmailConfiguration__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Only ID is unique, so the same recipient address can be stored more
                            // than once.
                            cmd.CommandText = "CREATE TABLE[EmailRecipients]( [ID] int IDENTITY(1,1) NOT NULL, [Recipient] nvarchar(255) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[EmailRecipients] ADD CONSTRAINT[PK_EmailRecipients] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[EmailRecipients] ADD CONSTRAINT[UQ__EmailRecipients__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Holds an on/off status and a port for each listener, with every port
                            // defaulting to 0. The table is created with no rows.
                            cmd.CommandText = "CREATE TABLE [GeneralSettings] ([ID] int IDENTITY(1,1) NOT NULL, [SNMPStatus] bit DEFAULT((0)) NOT NULL, [TCPStatus] bit DEFAULT((0)) NOT NULL, [TCPPort] int DEFAULT((0)) NOT NULL, [UDPStatus] bit DEFAULT((0)) NOT NULL, [UDPPort] int DEFAULT((0)) NOT NULL, [SyslogStatus] bit DEFAULT((0)) NOT NULL, [SyslogPort] int DEFAULT((0)) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[GeneralSettings] ADD CONSTRAINT[PK_GeneralSettings] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[GeneralSettings] ADD CONSTRAINT[UQ__GeneralSettings__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // OrderBy holds at most 15 characters and StartDate/EndDate at most
                            // 10, so a longer value fails the insert. Device, StartTime and
                            // EndTime may be null.
                            cmd.CommandText = "CREATE TABLE [LogConfiguration] ( [ID] int IDENTITY(1,1) NOT NULL, [SortActive] bit DEFAULT(((0))) NOT NULL, [OrderBy] nvarchar(15) NOT NULL, [StartDate] nvarchar(10) NOT NULL, [EndDate] nvarchar(10) NOT NULL, [Device] nvarchar(100) NULL,[StartTime] nvarchar(50), [EndTime] nvarchar(50))";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[LogConfiguration] ADD CONSTRAINT[PK_LogConfiguration] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[LogConfiguration] ADD CONSTRAINT[UQ__LogConfiguration__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // FilterMethod and FilterBy hold at most ten characters each.
                            cmd.CommandText = "CREATE TABLE[LogFilters]( [ID] int IDENTITY(1,1) NOT NULL, [FilterMethod] nvarchar(10) NOT NULL, [FilterBy] nvarchar(10) NOT NULL, [Argument] nvarchar(255) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[LogFilters] ADD CONSTRAINT[PK_LogFilters] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[LogFilters] ADD CONSTRAINT[UQ__LogFilters__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Same sort and date columns as LogConfiguration, without the device
                            // and time columns.
                            cmd.CommandText = "CREATE TABLE[NetStatConfiguration]( [ID] int IDENTITY(1,1) NOT NULL, [SortActive] bit DEFAULT((0)) NOT NULL, [OrderBy] nvarchar(15) NOT NULL, [StartDate] nvarchar(10) NOT NULL, [EndDate] nvarchar(10) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[NetStatConfiguration] ADD CONSTRAINT[PK_NetStatConfiguration] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[NetStatConfiguration] ADD CONSTRAINT[UQ__NetStatConfiguration__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Same shape as LogFilters.
                            cmd.CommandText = "CREATE TABLE[NetStatFilters]( [ID] int IDENTITY(1,1) NOT NULL, [FilterMethod] nvarchar(10) NOT NULL, [FilterBy] nvarchar(10) NOT NULL, [Argument] nvarchar(255) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[NetStatFilters] ADD CONSTRAINT[PK_NetStatFilters] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[NetStatFilters] ADD CONSTRAINT[UQ__NetStatFilters__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Every numeric column and IsActive default to 0, including
                            // ErrorCount.
                            cmd.CommandText = "CREATE TABLE[PingTests]( [ID] int IDENTITY(1,1) NOT NULL, [TestName] nvarchar(255) NOT NULL, [Device] nvarchar(255) NOT NULL, [IPAddress] nvarchar(100) NOT NULL, [PingLength] int DEFAULT(((0))) NOT NULL, [PingCount] int DEFAULT(((0))) NOT NULL, [Interval] int DEFAULT(((0))) NOT NULL, [IsActive] bit DEFAULT(((0))) NOT NULL, [ErrorCount] int DEFAULT(((0))) NOT NULL)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[PingTests] ADD CONSTRAINT[PK_PingTests] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[PingTests] ADD CONSTRAINT[UQ__PingTests__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();

                            // Ping test names must be distinct.
                            cmd.CommandText = "ALTER TABLE[PingTests] ADD CONSTRAINT[UQ__PingTests__00000000000000D2] UNIQUE([TestName])";
                            cmd.ExecuteNonQuery();

                            // TempLicense is created empty. Its creation date is text of at most
                            // ten characters.
                            cmd.CommandText = "CREATE TABLE [TempLicense] ([ID] int IDENTITY(1,1) NOT NULL, [HasTempLicense] bit DEFAULT((0)) NOT NULL, [TempLicenseCreationDate] NVARCHAR(10))";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[TempLicense] ADD CONSTRAINT[PK_TempLicense] PRIMARY KEY([ID])";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "ALTER TABLE[TempLicense] ADD CONSTRAINT[UQ__TempLicense__00000000000000CD] UNIQUE([ID])";
                            cmd.ExecuteNonQuery();
                        }

                        // Closes the setup connection before the using block disposes it.
                        conn.Close();
                    }

                    // Writes the same value as before the existence check, now that the file and
                    // all its tables exist.
                    HealthMonitor.Properties.Settings.Default["connectionString"] = "Data Source = " + dbLocation + "; Password = " + HealthMonitor.Properties.Settings.Default["DatabasePassword"];

                    // Reached only after every table and seed row was created without an error.
                    return true;
                }
                catch (Exception ex)
                {
                    // Removing a partly built file makes the existence check fail on the next
                    // call, so the build starts over. If CreateDatabase itself failed, no file
                    // exists, and File.Delete does nothing.
                    File.Delete(dbLocation);
                    MessageBox.Show("Error creating database. Please make sure the installer Successfully installed Sql CE 4.0 package. Otherwise install from the internet.",
                        "Database Error!", MessageBoxButton.OK, MessageBoxImage.Error);

                    // The full message and stack trace go to the event log, separate from the
                    // short text shown to the user.
                    ApplicationViewModel.LogEvent(ex.Message + "\r\n\n" + ex.StackTrace);
                    return false;
                }

            }
        }

        #endregion

        #region DBExists

        /// <summary>
        /// True when the query finds a database of that name; false when it finds none or fails,
        /// and a failure is logged.
        /// </summary>
        public bool DBExists(string dbName)
        {
            // Assigned only inside the try block; every failure path returns false before this
            // value is read.
            bool exists;
            try
            {
                // A separate instance is used, so the caller's own connection and command are left
                // untouched. Its connection still reads the connection string from the settings.
                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    string strCmd = "SELECT database_id FROM sys.databases WHERE Name = @name";
                    db.Establish_DB_Command(strCmd);
                    if (db.CmdToExecute != null)
                        db.CmdToExecute.Parameters.AddWithValue("@name", (object)dbName ?? DBNull.Value);
                    // ExecuteScalar returns null when no row matches, so finding any database_id
                    // yields true.
                    exists = db.CmdToExecute.ExecuteScalar() != null;
                    db.Close_DB_Connection();
                }
            }
            catch (Exception ex)
            {
                ApplicationViewModel.LogEvent(ex.Message + "\r\n\n" + ex.StackTrace);
                return false;
            }

            return exists;
        }

        #endregion

        #region AddText

        /// <summary>
        /// Writes the UTF-8 bytes of value at the stream's current position. GetBytes never adds a
        /// byte-order mark, whatever the constructor flag says, and a character such as "é" takes
        /// two bytes.
        /// </summary>
        private static void AddText(FileStream fs, string value)
        {
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the connection string from the settings on every call, so it picks up whatever
        /// CreateDB last stored. The previous connection is disposed, which means any command built
        /// on it must be rebuilt with Establish_DB_Command.
        /// </summary>
        public void Establish_DB_Connection()
        {
            string strConn = HealthMonitor.Properties.Settings.Default["connectionString"].ToString();

            if (DbConnection != null)
                DbConnection.Dispose();

            DbConnection = new SqlCeConnection(strConn);

            // A newly built connection starts closed, so Open runs on every call.
            if (DbConnection.State != System.Data.ConnectionState.Open)
            {
                try
                {
                    // If Open fails, the connection object stays assigned but closed. Commands
                    // built on it then fail when run, and Execute_SQL or Get_DataTable reports
                    // that failure.
                    DbConnection.Open();
                }
                catch (Exception ex)
                {
                    // Both branches show and log the error the same way, and nothing is rethrown
                    // to the caller.
                    if (ex is SqlCeException)
                    {
                        MessageBox.Show(ex.Message, "Error establishing database connection", MessageBoxButton.OK, MessageBoxImage.Error);
                        ApplicationViewModel.LogEvent(ex.Message + "\r\n\n" + ex.StackTrace);
                    }
                    else
                    {
                        MessageBox.Show(ex.Message, "Error establishing database connection", MessageBoxButton.OK, MessageBoxImage.Error);
                        ApplicationViewModel.LogEvent(ex.Message + "\r\n\n" + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the previous command, parameters included, before building the next one. The
        /// new command joins the open transaction when there is one; otherwise that argument is
        /// null.
        /// </summary>
        public void Establish_DB_Command(string strCmd)
        {
            if (CmdToExecute != null)
                CmdToExecute.Dispose();

            if (DbConnection != null)
                CmdToExecute = new SqlCeCommand(strCmd, DbConnection, transaction);
        }

        /// <summary>
        /// Call Establish_DB_Connection first. The commands built after this run in one
        /// transaction, which Commit_Transaction ends.
        /// </summary>
        public void Begin_Transaction()
        {
            // Reset at the start so a failure left over from an earlier statement does not roll
            // back this transaction.
            statementFailed = false;
            try
            {
                // Needs an open connection. If the connection is not open, the failure is reported
                // and the transaction stays null, so later commands run on their own and
                // Commit_Transaction returns false.
                transaction = DbConnection.BeginTransaction();
            }
            catch (Exception ex)
            {
                statementFailed = true;
                MessageBox.Show(ex.Message, "DB Command Execution Error", MessageBoxButton.OK, MessageBoxImage.Error);
                ApplicationViewModel.LogEvent(ex.Message + "\r\n\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Commits and returns true when every Execute_SQL since Begin_Transaction succeeded.
        /// Otherwise all of them are rolled back, so the tables stay as they were, and it returns
        /// false; the error has already been shown.
        /// </summary>
        public bool Commit_Transaction()
        {
            // With no transaction open, there is nothing to end, and the result is just the flag.
            if (transaction != null)
            {
                try
                {
                    // A single failed statement rolls back every statement run since
                    // Begin_Transaction.
                    if (statementFailed)
                        transaction.Rollback();
                    else
                        transaction.Commit();
                }
                catch (Exception ex)
                {
                    // A failing commit or rollback also makes the result false.
                    statementFailed = true;
                    MessageBox.Show(ex.Message, "DB Command Execution Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    ApplicationViewModel.LogEvent(ex.Message + "\r\n\n" + ex.StackTrace);
                }

                // Cleared so that commands built afterwards run outside any transaction.
                transaction.Dispose();
                transaction = null;
            }

            return !statementFailed;
        }

        /// <summary>
        /// Runs the current command through a data adapter and returns the rows. On an error it
        /// returns the table as filled so far, which is empty when the query fails at once, so
        /// callers cannot tell a failure from an empty result. It does not set the failure flag, so
        /// a failed read inside a transaction does not cause a rollback.
        /// </summary>
        public DataTable Get_DataTable()
        {
            DataTable dtResults = new DataTable();

            try
            {
                using (SqlCeDataAdapter da = new SqlCeDataAdapter(CmdToExecute))
                {
                    da.Fill(dtResults);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Database error encountered", MessageBoxButton.OK, MessageBoxImage.Error);
                ApplicationViewModel.LogEvent(ex.Message + "\r\n\n" + ex.StackTrace);
            }

            return dtResults;
        }

        /// <summary>
        /// Does nothing when no command has been built. Errors are shown and logged, not rethrown,
        /// so callers carry on after a failed statement; in a transaction, Commit_Transaction then
        /// rolls it back.
        /// </summary>
        public void Execute_SQL()
        {
            try
            {
                // A missing command is skipped silently, and no error is recorded.
                if (CmdToExecute != null)
                    CmdToExecute.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Recorded so that Commit_Transaction rolls the transaction back instead of
                // committing.
                statementFailed = true;
                MessageBox.Show(ex.Message, "DB Command Execution Error", MessageBoxButton.OK, MessageBoxImage.Error);
                ApplicationViewModel.LogEvent(ex.Message + "\r\n\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes without disposing; Dispose or the next Establish_DB_Connection releases the
        /// object.
        /// </summary>
        public void Close_DB_Connection()
        {
            if (DbConnection != null)
            {
                if (DbConnection.State != ConnectionState.Closed)
                    DbConnection.Close();
            }
        }

        /// <summary>
        /// Uses its own instance, so the caller's connection and command are untouched. Unlike
        /// DBExists, it catches nothing, so an error from the query reaches the caller. For
        /// example, one matching row gives a count of 1, and the method returns true.
        /// </summary>
        public bool TableExists(string tableName)
        {
            using (var context = new DBUtil())
            {
                context.Establish_DB_Connection();

                string strCmd = "SELECT COUNT(*) FROM information_schema.tables WHERE table_name = @table";
                context.Establish_DB_Command(strCmd);
                context.CmdToExecute.Parameters.AddWithValue("@table", tableName);

                // ExecuteScalar returns the count as an object, and Convert.ToInt32 unboxes it.
                int count = Convert.ToInt32(context.CmdToExecute.ExecuteScalar());
                return count > 0; //return true if greater than 0
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Public so callers can use the connection directly, and so Establish_DB_Connection can
        /// replace it; changing it from outside skips the disposal of the old object.
        /// </summary>
        public SqlCeConnection DbConnection
        {
            get { return dbConnection; }
            set { dbConnection = value; }
        }

        /// <summary>
        /// Public so callers can add parameters after Establish_DB_Command and run ExecuteScalar
        /// themselves, as DBExists and TableExists do.
        /// </summary>
        public SqlCeCommand CmdToExecute
        {
            get { return cmdToExecute; }
            set { cmdToExecute = value; }
        }

        #endregion
    }
}
