/*
 * Loads the monitor's saved settings from the database into view-model state, then builds
 * filtered, date-limited and ordered views of the captured network messages and log entries.
 * SessionRefresh is the entry point. It stops and clears the ping tests, registers device-type
 * icons and resets pending alerts, then calls the Populate methods in turn. Each Populate method
 * opens its own DBUtil connection, reads one or two tables and replaces the matching property. The
 * filter lists and SortConfig objects filled by the loaders are the shared state that SortNetStat
 * and SortLog read, so the loaders must run before either sort. The sorts read the source lists
 * and write their results into the Sorted lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Text;
using System.IO;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Mail;

using System.Data.Entity;
using HealthMonitor.Models;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
namespace HealthMonitor
{
    partial class ApplicationViewModel : BaseViewModel
    {
        #region "Functions"
        /// <summary>
        /// Starts the session with an empty Log and a separate, empty SortedLog list, so SortLog
        /// later copies from Log instead of reordering Log itself.
        /// </summary>
        public void PopulateLog()
        {
            Log = new List<LogObject>();
            SortedLog = new List<LogObject>(Log);
        }

        /// <summary>
        /// Makes sure GeneralSettings has a row. When the table is empty it inserts one with every
        /// status and port set to 0 and the syslog port set to 514; an existing row is left
        /// unchanged. Any database error is only passed to LogEvent, so the caller carries on.
        /// </summary>
        public void PopulateGeneralSettings ()
        {
            try
            {
                using (DBUtil db = new DBUtil())
                {
                    db.Establish_DB_Connection();
                    string sqlstr = "SELECT * FROM GeneralSettings";
                    db.Establish_DB_Command(sqlstr);
                    using (DataTable datatable = db.Get_DataTable())
                    {
                        if (datatable.Rows.Count == 0)
                        {
                            sqlstr = "INSERT INTO GeneralSettings(SNMPStatus, TCPStatus, TCPPort, UDPStatus, UDPPort, SyslogStatus, SyslogPort) VALUES (0, 0, 0, 0, 0, 0, 514)";
                            db.Establish_DB_Command(sqlstr);
                            db.Execute_SQL();
                        }
                    }
                    db.Close_DB_Connection();
                }
            }
            catch (Exception ex)
            {
                LogEvent(ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds NetStatFilters and NetStatSorting from scratch, so filters deleted from the
        /// database also disappear here. Each NetStatFilters row becomes one Filter built from its
        /// FilterMethod, FilterBy and Argument columns. Only the first NetStatConfiguration row is
        /// read. Without such a row, NetStatSorting stays a fresh SortConfig and its OrderList gets
        /// no entries. Unlike PopulateGeneralSettings there is no catch, so a database or parse
        /// error reaches the caller.
        /// </summary>
        public void PopulateNetStatConfiguration ()
        {
            NetStatFilters = new List<Filter>();
            NetStatSorting = new SortConfig();
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string sqlstr = "SELECT * FROM NetStatFilters";
                db.Establish_DB_Command(sqlstr);
                using (DataTable datatable = db.Get_DataTable())
                {
                    Filter filter;
                    foreach (DataRow row in datatable.Rows)
                    {
                        filter = new Filter(row.Field<string>("FilterMethod"), row.Field<string>("FilterBy"), row.Field<string>("Argument"));
                        NetStatFilters.Add(filter);
                    }
                }
                sqlstr = "SELECT * FROM NetStatConfiguration";
                db.Establish_DB_Command(sqlstr);
                using (DataTable datatable = db.Get_DataTable())
                {
                    if (datatable.Rows.Count > 0)
                    {
                        // SortActive switches the date range on, but it is switched off again
                        // below if either saved date cannot be parsed.
                        NetStatSorting.IsSortTimeDate = datatable.Rows[0].Field<bool>("SortActive");
                        NetStatSorting.OrderList.Add("Earliest First");
                        NetStatSorting.OrderList.Add("Latest First");
                        // OrderBy holds the order text; SortNetStat treats only the exact text
                        // "Earliest First" as ascending.
                        NetStatSorting.SelectedOrder = datatable.Rows[0].Field<string>("OrderBy");
                        string startime = datatable.Rows[0].Field<string>("StartTime");
                        string endtime = datatable.Rows[0].Field<string>("EndTime");
                        // StartTime and EndTime are stored as "hour:minute" text and split on the
                        // colon, so "08:30" gives hour 8 and minute 30. A value with no colon or
                        // with non-numeric parts makes the index or int.Parse throw.
                        NetStatSorting.StartHour = int.Parse(startime.Split(new[] { ':' })[0]);
                        NetStatSorting.StartMinute = int.Parse(startime.Split(new[] { ':' })[1]);
                        NetStatSorting.EndHour = int.Parse(endtime.Split(new[] { ':' })[0]);
                        NetStatSorting.EndMinute = int.Parse(endtime.Split(new[] { ':' })[1]);
                        NetStatSorting.Device = datatable.Rows[0].Field<string>("Device");
                        DateTime startDate, endDate;
                        // Both dates must parse for the range to apply. If either is missing or
                        // unreadable, date sorting is turned off, but the loaded filters stay in
                        // force.
                        if (DateTime.TryParse(datatable.Rows[0].Field<string>("StartDate"), out startDate) && DateTime.TryParse(datatable.Rows[0].Field<string>("EndDate"), out endDate))
                        {
                            NetStatSorting.StartDate = startDate;
                            // Only the year, month and day of the stored end date are kept; its
                            // own time part is replaced, so the range always ends on the last
                            // second of that day.
                            NetStatSorting.EndDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                        }
                        else
                        {
                            NetStatSorting.IsSortTimeDate = false;
                        }
                    }
                }
                db.Close_DB_Connection();
            }
        }
        /// <summary>
        /// Loads LogFilters and LogSorting the same way PopulateNetStatConfiguration loads the
        /// network settings, from every LogFilters row and the first LogConfiguration row,
        /// replacing both properties. SortLog reads them.
        /// </summary>
        public void PopulateLogConfiguration()
        {
            LogFilters = new List<Filter>();
            LogSorting = new SortConfig();
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string sqlstr = "SELECT * FROM LogFilters";
                db.Establish_DB_Command(sqlstr);
                using (DataTable datatable = db.Get_DataTable())
                {
                    Filter filter;
                    foreach (DataRow row in datatable.Rows)
                    {
                        filter = new Filter(row.Field<string>("FilterMethod"), row.Field<string>("FilterBy"), row.Field<string>("Argument"));
                        LogFilters.Add(filter);
                    }
                }
                sqlstr = "SELECT * FROM LogConfiguration";
                db.Establish_DB_Command(sqlstr);
                using (DataTable datatable = db.Get_DataTable())
                {
                    if (datatable.Rows.Count > 0)
                    {
                        // As for network messages, SortActive can still be overruled below when
                        // the saved dates do not parse.
                        LogSorting.IsSortTimeDate = datatable.Rows[0].Field<bool>("SortActive");
                        LogSorting.OrderList.Add("Earliest First");
                        LogSorting.OrderList.Add("Latest First");
                        LogSorting.SelectedOrder = datatable.Rows[0].Field<string>("OrderBy");
                        string startime = datatable.Rows[0].Field<string>("StartTime");
                        string endtime = datatable.Rows[0].Field<string>("EndTime");
                        // Uses the same "hour:minute" parsing as the net-stat times. SortLog never
                        // reads these hour and minute fields; it limits entries by StartDate and
                        // EndDate only.
                        LogSorting.StartHour = int.Parse(startime.Split(new[] { ':' })[0]);
                        LogSorting.StartMinute = int.Parse(startime.Split(new[] { ':' })[1]);
                        LogSorting.EndHour = int.Parse(endtime.Split(new[] { ':' })[0]);
                        LogSorting.EndMinute = int.Parse(endtime.Split(new[] { ':' })[1]);
                        LogSorting.Device = datatable.Rows[0].Field<string>("Device");
                        DateTime startDate, endDate;
                        // If either date is unreadable, IsSortTimeDate becomes false and SortLog
                        // then only orders the entries by date, ascending.
                        if (DateTime.TryParse(datatable.Rows[0].Field<string>("StartDate"), out startDate) && DateTime.TryParse(datatable.Rows[0].Field<string>("EndDate"), out endDate))
                        {
                            LogSorting.StartDate = startDate;
                            // As for the net-stat range, the end date is pushed to 23:59:59 so
                            // that SortLog includes the whole end day.
                            LogSorting.EndDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                        }
                        else
                        {
                            LogSorting.IsSortTimeDate = false;
                        }
                    }
                }
                db.Close_DB_Connection();
            }
        }
        /// <summary>
        /// Rebuilds the session state from the database. Each ping test is marked inactive and its
        /// timer deactivated before the list is cleared. Icons are then registered, alerts are
        /// reset and reloaded, and each Populate method runs. The configuration loaders run before
        /// the sort checks at the end, because those checks read the filters and sort settings the
        /// loaders have just replaced.
        /// </summary>
        public void SessionRefresh ()
        {
            foreach (PingTest pingTest in PingTests)
            {
                pingTest.IsActive = false;
                pingTest.DeactivateTimer();
            }
            PingTests.Clear();

            using (DBUtil db = new DBUtil())
            {
                string sql = "SELECT * FROM DeviceTypes";
                db.Establish_DB_Connection();
                db.Establish_DB_Command(sql);
                using (DataTable dt = db.Get_DataTable())
                {
                    // For each device type, the stored IconPath is registered with IconManager
                    // when that file exists. Otherwise the original file that DeviceIcons records
                    // for that IconPath is used.
                    for (int x = 0; x < dt.Rows.Count; x++)
                    {
                        if (File.Exists(dt.Rows[x]["IconPath"].ToString()))
                            IconManager.AddImage(dt.Rows[x]["DeviceType"].ToString(), dt.Rows[x]["IconPath"].ToString());
                        else
                        {
                            bool isSuccess = false;
                            // The db command is replaced for this lookup. The device-type table dt
                            // was already loaded into memory, so its rows stay usable inside the
                            // loop.
                            sql = "SELECT OriginalPath FROM DeviceIcons WHERE IconPath = @iconpath";
                            db.Establish_DB_Command(sql);
                            // IconPath is passed as a query parameter rather than written into the
                            // SQL text.
                            db.CmdToExecute.Parameters.AddWithValue("@iconpath", dt.Rows[x]["IconPath"].ToString());
                            using (DataTable dt1 = db.Get_DataTable())
                            {

                                try
                                {
                                    // If DeviceIcons has no row for this IconPath, Rows[0] throws
                                    // and the catch registers Images/noicon.png for the type.
                                    // isSuccess then stays false, so no copy is attempted.
                                    IconManager.AddImage(dt.Rows[x]["DeviceType"].ToString(), dt1.Rows[0][0].ToString());
                                    isSuccess = true;

                                }
                                catch
                                {
                                    IconManager.AddImage(dt.Rows[x]["DeviceType"].ToString(), "Images/noicon.png");
                                }
                                if (isSuccess)
                                {
                                    try
                                    {
                                        // After the original path is registered, the file is
                                        // copied into Images/NetObserverIcons under its own file
                                        // name. Any existing copy is deleted first, because
                                        // File.Copy without overwrite throws when the target
                                        // exists. For example, an original ending in router.png
                                        // becomes Images/NetObserverIcons/router.png.
                                        if (File.Exists("Images/NetObserverIcons/" + Path.GetFileName(dt1.Rows[0][0].ToString())))
                                        {
                                            File.Delete("Images/NetObserverIcons/" + Path.GetFileName(dt1.Rows[0][0].ToString()));
                                            File.Copy(dt1.Rows[0][0].ToString(), "Images/NetObserverIcons/" + Path.GetFileName(dt1.Rows[0][0].ToString()));
                                        }
                                        else
                                            File.Copy(dt1.Rows[0][0].ToString(), "Images/NetObserverIcons/" + Path.GetFileName(dt1.Rows[0][0].ToString()));
                                    }
                                    catch
                                    {
                                        // If the delete or copy throws, AddImage is called a
                                        // second time for the same type, this time with
                                        // Images/noicon.png.
                                        IconManager.AddImage(dt.Rows[x]["DeviceType"].ToString(), "Images/noicon.png");
                                    }
                                }
                            }
                        }

                    }
                }
                db.Close_DB_Connection();
            }
            // Pending-alert state is reset before PopulateAlerts runs. The count is read from
            // PendingAlerts only after PopulateAlerts returns, so it reflects the reloaded alerts.
            PendingAlertCount = "0";
            IsPendingAlerts = false;
            PushAlertConsole = false;
            PendingAlerts.Clear();
            PopulateAlerts();
            PendingAlertCount = PendingAlerts.Count.ToString();
            PopulateActiveTriggers();
            PopulatePingTests();
            PopulateDeviceMap();
            // PopulateLog empties Log here, so SortLog below works only on entries present after
            // this point.
            PopulateLog();
            PopulateGeneralSettings();
            PopulateNetStatConfiguration();
            PopulateLogConfiguration();
            PopulateEmailConfig();

            // The sort runs only when something is configured, meaning at least one filter or an
            // active date range. Otherwise the Sorted lists are left as they were.
            if (NetStatFilters.Count > 0 || NetStatSorting.IsSortTimeDate)
            {
                SortNetStat();
            }
            if (LogFilters.Count > 0 || LogSorting.IsSortTimeDate)
            {
                SortLog();
            }
        }

        /// <summary>
        /// Replaces EmailConfig with a new object and copies the SMTP fields from the first
        /// EmailConfiguration row, if there is one. It then appends every EmailRecipients row to
        /// Recipients. With no configuration row, only the recipients are filled.
        /// </summary>
        public void PopulateEmailConfig ()
        {
            EmailConfig = new EmailConfig();
            using (DBUtil db = new DBUtil())
            {
                db.Establish_DB_Connection();
                string sqlstr = "SELECT * FROM EmailConfiguration";
                db.Establish_DB_Command(sqlstr);
                using (DataTable datatable = db.Get_DataTable())
                {
                    if (datatable.Rows.Count > 0)
                    {
                        this.EmailConfig.SmtpServer = datatable.Rows[0].Field<string>("SMTPServer");
                        // The port is read as a short, and Field<short> throws if the column holds
                        // a different type.
                        this.EmailConfig.Port = datatable.Rows[0].Field<short>("Port");
                        this.EmailConfig.IsSSL = datatable.Rows[0].Field<bool>("IsSSL");
                        this.EmailConfig.Address = datatable.Rows[0].Field<string>("Address");
                        try
                        {
                            // The stored Password is decrypted with CryptographyUtils. If
                            // decryption throws for any reason, the stored text itself is used as
                            // the password.
                            this.EmailConfig.Password = CryptographyUtils.Decrypt(datatable.Rows[0].Field<string>("Password"));
                        }
                        catch
                        {
                            this.EmailConfig.Password = datatable.Rows[0].Field<string>("Password");
                        }
                        this.EmailConfig.Subject = datatable.Rows[0].Field<string>("Subject");
                        this.EmailConfig.Body = datatable.Rows[0].Field<string>("Body");
                        this.EmailConfig.IsAlertEmail = datatable.Rows[0].Field<bool>("IsAlertEmail");
                    }
                }
                sqlstr = "SELECT Recipient FROM EmailRecipients";
                db.Establish_DB_Command(sqlstr);
                using (DataTable datatable = db.Get_DataTable())
                {
                    foreach (DataRow row in datatable.Rows)
                    {
                        // Recipients are added in table order, and duplicates are not removed.
                        this.EmailConfig.Recipients.Add(row.Field<string>("Recipient"));
                    }
                }

                db.Close_DB_Connection();
            }
        }
        /// <summary>
        /// Builds the Sorted message lists in three steps: filters, then an optional date range
        /// (plus a device limit for the combined list), then ordering by Date. Each step produces
        /// new lists, so AllList, SNMPList, TcpList, UdpList and SyslogList are only read.
        /// </summary>
        public void SortNetStat ()
        {

            // A sorted list is copied again from its source when it is missing or its count
            // differs, for example after new messages arrive. With equal counts and no filters,
            // the previous sorted list is reused as it is.
            if (SortedAllList == null || SortedAllList.Count != AllList.Count)
            {
                SortedAllList = new List<all>(AllList);
            }
            if (SortedSnmpList == null || SortedSnmpList.Count != SNMPList.Count)
            {
                SortedSnmpList = new List<snmp>(SNMPList);
            }
            if (SortedTcpList == null || SortedTcpList.Count != TcpList.Count)
            {
                SortedTcpList = new List<tcp>(TcpList);
            }
            if (SortedUdpList == null || SortedUdpList.Count != UdpList.Count)
            {
                SortedUdpList = new List<udp>(UdpList);
            }
            if (SortedSyslogList == null || SortedSyslogList.Count != SyslogList.Count)
            {
                SortedSyslogList = new List<syslog>(SyslogList);
            }

            // When there is any filter, the sorted lists start empty and hold only what the
            // filters add. A filter whose FilterBy is not device name, IP address or content adds
            // nothing, so with only such filters every list ends up empty.
            if (NetStatFilters.Count > 0)
            {
                SortedAllList.Clear();
                SortedSnmpList.Clear();
                SortedTcpList.Clear();
                SortedUdpList.Clear();
                SortedSyslogList.Clear();
            }
            foreach (Filter filter in NetStatFilters)
            {
                // FilterBy and Method are compared ignoring case. Spaces are also removed for the
                // IP address check, so "IP Address" matches. The device name is compared with the
                // Argument exactly.
                if (filter.FilterBy.ToLower() == "devicename")
                {
                    // Union adds each filter's matches, so the result is the union over all
                    // filters, as in the listeners, and a message matched by two filters appears
                    // once. Comparing the match to (Method == "include") keeps matching rows for
                    // include and non-matching rows for any other method.
                    SortedAllList = SortedAllList.Union(AllList.Where(all => (all.SourceName == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedSnmpList = SortedSnmpList.Union(SNMPList.Where(snmp => (snmp.SourceName == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedTcpList = SortedTcpList.Union(TcpList.Where(tcp => (tcp.SourceName == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedUdpList = SortedUdpList.Union(UdpList.Where(udp => (udp.SourceName == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedSyslogList = SortedSyslogList.Union(SyslogList.Where(syslog => (syslog.SourceName == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                }
                else if (filter.FilterBy.Replace(" ", "").ToLower() == "ipaddress")
                {
                    // IP address filters compare each message's Source with the Argument as exact
                    // strings.
                    SortedAllList = SortedAllList.Union(AllList.Where(all => (all.Source == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedSnmpList = SortedSnmpList.Union(SNMPList.Where(snmp => (snmp.Source == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedTcpList = SortedTcpList.Union(TcpList.Where(tcp => (tcp.Source == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedUdpList = SortedUdpList.Union(UdpList.Where(udp => (udp.Source == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedSyslogList = SortedSyslogList.Union(SyslogList.Where(syslog => (syslog.Source == filter.Argument) == (filter.Method.ToLower() == "include")).ToList()).ToList();

                }
                else if (filter.FilterBy.ToLower() == "content")
                {
                    // Content filters decode RawMsg as UTF-8 and look for the Argument as a
                    // case-insensitive substring. An exclude content filter adds every message
                    // that does not contain it.
                    SortedAllList = SortedAllList.Union(AllList.Where(all => ((Encoding.UTF8.GetString(all.RawMsg).ToLower()).Contains(filter.Argument.ToLower())) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedSnmpList = SortedSnmpList.Union(SNMPList.Where(snmp => ((Encoding.UTF8.GetString(snmp.RawMsg).ToLower()).Contains(filter.Argument.ToLower())) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedTcpList = SortedTcpList.Union(TcpList.Where(tcp => ((Encoding.UTF8.GetString(tcp.RawMsg).ToLower()).Contains(filter.Argument.ToLower())) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedUdpList = SortedUdpList.Union(UdpList.Where(udp => ((Encoding.UTF8.GetString(udp.RawMsg).ToLower()).Contains(filter.Argument.ToLower())) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                    SortedSyslogList = SortedSyslogList.Union(SyslogList.Where(syslog => ((Encoding.UTF8.GetString(syslog.RawMsg).ToLower()).Contains(filter.Argument.ToLower())) == (filter.Method.ToLower() == "include")).ToList()).ToList();
                }
            }

            //Sort by date
            DateTime startDate = new DateTime(NetStatSorting.StartDate.Year, NetStatSorting.StartDate.Month, NetStatSorting.StartDate.Day, NetStatSorting.StartHour, NetStatSorting.StartMinute, 0);
            // The start and end built here carry an hour and minute, but the range test below
            // compares only the day part, so the saved hours and minutes do not narrow the range.
            // Both values are built even when date sorting is off, so the saved hour must be 0 to
            // 23 and the minute 0 to 59, or the DateTime constructor throws.
            DateTime endDate = new DateTime(NetStatSorting.EndDate.Year, NetStatSorting.EndDate.Month, NetStatSorting.EndDate.Day, NetStatSorting.EndHour, NetStatSorting.EndMinute, 0);
            if (NetStatSorting.IsSortTimeDate)
            {
                // The range is inclusive by day. When StartDate and EndDate fall on the same day,
                // every message of that day is kept, whatever its time.
                SortedAllList = SortedAllList.Where(date => date.Date.Date >= startDate.Date && date.Date.Date <= endDate.Date).ToList();
                SortedSnmpList = SortedSnmpList.Where(date => date.Date.Date >= startDate.Date && date.Date.Date <= endDate.Date).ToList();
                SortedTcpList = SortedTcpList.Where(date => date.Date.Date >= startDate.Date && date.Date.Date <= endDate.Date).ToList();
                SortedUdpList = SortedUdpList.Where(date => date.Date.Date >= startDate.Date && date.Date.Date <= endDate.Date).ToList();
                SortedSyslogList = SortedSyslogList.Where(date => date.Date.Date >= startDate.Date && date.Date.Date <= endDate.Date).ToList();
                // Only the combined list is narrowed to the saved device, and an empty Device means
                // every device. The per-protocol lists keep every device within the date range.
                if (!NetStatSorting.Device.Equals(""))
                    SortedAllList = SortedAllList.Where(msg => msg.SourceName.Equals(NetStatSorting.Device)).ToList();

                
                //Sort Earliest/Latest time and date
                if (NetStatSorting.SelectedOrder == "Earliest First")
                {
                    // Only the exact text "Earliest First" gives ascending order. Any other
                    // SelectedOrder, including none, gives newest first.
                    SortedAllList = SortedAllList.OrderBy(date => date.Date).ToList();
                    SortedSnmpList = SortedSnmpList.OrderBy(date => date.Date).ToList();
                    SortedTcpList = SortedTcpList.OrderBy(date => date.Date).ToList();
                    SortedUdpList = SortedUdpList.OrderBy(date => date.Date).ToList();
                    SortedSyslogList = SortedSyslogList.OrderBy(date => date.Date).ToList();
                }
                else
                {
                    SortedAllList = SortedAllList.OrderByDescending(date => date.Date).ToList();
                    SortedSnmpList = SortedSnmpList.OrderByDescending(date => date.Date).ToList();
                    SortedTcpList = SortedTcpList.OrderByDescending(date => date.Date).ToList();
                    SortedUdpList = SortedUdpList.OrderByDescending(date => date.Date).ToList();
                    SortedSyslogList = SortedSyslogList.OrderByDescending(date => date.Date).ToList();
                }
            }
            else
            {
                // Without a date range the lists are sorted ascending in place. List.Sort is not
                // stable, so messages with equal Date may change places.
                SortedAllList.Sort((all x, all y) => DateTime.Compare(x.Date, y.Date));
                SortedSnmpList.Sort((snmp x, snmp y) => DateTime.Compare(x.Date, y.Date));
                SortedTcpList.Sort((tcp x, tcp y) => DateTime.Compare(x.Date, y.Date));
                SortedUdpList.Sort((udp x, udp y) => DateTime.Compare(x.Date, y.Date));
                SortedSyslogList.Sort((syslog x, syslog y) => DateTime.Compare(x.Date, y.Date));
            }
        }
        /// <summary>
        /// Builds SortedLog from Log using the same filter union and date ordering as SortNetStat,
        /// except that each filter's Method is checked once per filter rather than once per entry.
        /// </summary>
        public void SortLog ()
        {
            // With no filters SortedLog is rebuilt from Log here, so entries logged since the last
            // sort and those a removed filter hid come back; each filter below rebuilds it from Log.
            if (SortedLog == null || LogFilters.Count == 0)
            {
                SortedLog = new List<LogObject>(Log);
            }
            if (LogFilters.Count > 0)
            {
                SortedLog.Clear();
            }
            foreach (Filter filter in LogFilters)
            {
                if (filter.FilterBy.ToLower() == "devicename")
                {
                    // Each log filter adds its matches from the full Log, so the result is the
                    // union over all filters, as for network messages.
                    if (filter.Method.ToLower() == "include")
                        SortedLog = SortedLog.Union(Log.Where(log => log.DeviceName == filter.Argument)).ToList();
                    else
                        SortedLog = SortedLog.Union(Log.Where(log => log.DeviceName != filter.Argument)).ToList();
                }
                else if (filter.FilterBy.Replace(" ", "").ToLower() == "ipaddress")
                {
                    // IP address filters compare IPAddress with the Argument exactly; FilterBy
                    // ignores spaces and case.
                    if (filter.Method.ToLower() == "include")
                        SortedLog = SortedLog.Union(Log.Where(log => log.IPAddress == filter.Argument)).ToList();
                    else
                        SortedLog = SortedLog.Union(Log.Where(log => log.IPAddress != filter.Argument)).ToList();
                }
                else if (filter.FilterBy.ToLower() == "content")
                {
                    // Content filters search Description ignoring case. An exclude content filter
                    // adds every entry whose Description lacks the Argument.
                    if (filter.Method.ToLower() == "include")
                        SortedLog = SortedLog.Union(Log.Where(log => log.Description.ToLower().Contains(filter.Argument.ToLower()))).ToList();
                    else
                        SortedLog = SortedLog.Union(Log.Where(log => !log.Description.ToLower().Contains(filter.Argument.ToLower()))).ToList();
                }
            }
            if (LogSorting.IsSortTimeDate)
            {
                // Unlike SortNetStat, this range uses the full StartDate and EndDate values, time
                // included, and both ends are inclusive. With EndDate at 23:59:59, an entry at
                // 22:00 on the end day is kept, while an entry earlier on the start day than
                // StartDate's own time is dropped.
                SortedLog = SortedLog.Where(l => DateTime.Compare(l.Date, LogSorting.StartDate) >= 0 && !(DateTime.Compare(l.Date, LogSorting.EndDate) > 0)).ToList();
                // Only the exact text "Earliest First" gives ascending order; anything else puts
                // the newest entries first.
                if (LogSorting.SelectedOrder == "Earliest First")
                {
                    SortedLog = SortedLog.OrderBy(x => x.Date).Where(date => date.Date >= LogSorting.StartDate.Date && date.Date <= LogSorting.EndDate).ToList();
                }
                else
                {
                    SortedLog = SortedLog.OrderByDescending(x => x.Date).Where(date => date.Date >= LogSorting.StartDate.Date && date.Date <= LogSorting.EndDate).ToList();
                }
            }
            else
            {
                // Without a date range the entries are sorted ascending by Date in place, and as
                // with List.Sort elsewhere, entries with equal Date may change places.
                SortedLog.Sort((LogObject x, LogObject y) => (DateTime.Compare(x.Date, y.Date)));
            }
        }
        #endregion
    }
}
