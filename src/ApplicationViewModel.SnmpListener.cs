/*
 * Fills the view model's monitoring lists and listens for network input. It builds the NetStat
 * TCP, UDP and syslog lists and the log list from stored filters and a time/date window. It also
 * receives SNMP traps on UDP port 162 and opens a TCP listening socket. Traps arrive through an
 * asynchronous receive chain: snmpRecv ends one receive, starts the next, decodes the datagram
 * with DecodeTrap and the recursive DecodeSegment, and names the source through DeviceMap and DNS.
 * On the UI dispatcher it then passes the trap to ManageAlert and files it into the full lists,
 * and into the sorted lists when the NetStat filters and sorting window allow. StopSNMPWatching
 * closes and clears the client, which ends the receive chain.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;

namespace HealthMonitor
{
    internal partial class ApplicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns the TCP messages the NetStat page should show. With neither filters nor
        /// time/date sorting on, TcpList comes back unchanged, and with only filters on,
        /// SortedTcpList comes back as it is. With time sorting on, the chosen list is narrowed by
        /// device and window and then ordered.
        /// </summary>
        public List<tcp> RefreshNetStatTCPList()
        {
            if (NetStatFilters.Count > 0 || NetStatSorting.IsSortTimeDate)
            {
                // Filters already applied give the starting point, so the sorting below narrows
                // the filtered list rather than the full one.
                List<tcp> list = NetStatFilters.Count > 0 ? SortedTcpList : TcpList;
                // The window runs from the start day at StartHour:StartMinute:00 to the end day at
                // EndHour:EndMinute:00, both ends included. With an end of 17:45, a message at
                // 17:45:00 stays and one at 17:45:30 is dropped. Hours outside 0–23 or minutes
                // outside 0–59 make the DateTime constructor throw.
                DateTime startDate = new DateTime(NetStatSorting.StartDate.Year, NetStatSorting.StartDate.Month, NetStatSorting.StartDate.Day, NetStatSorting.StartHour, NetStatSorting.StartMinute, 0);
                DateTime endDate = new DateTime(NetStatSorting.EndDate.Year, NetStatSorting.EndDate.Month, NetStatSorting.EndDate.Day, NetStatSorting.EndHour, NetStatSorting.EndMinute, 0);
                if (NetStatSorting.IsSortTimeDate)
                {
                    // An empty Device keeps every source; otherwise only messages whose SourceName
                    // equals it exactly, case included, are kept.
                    if (!NetStatSorting.Device.Equals(""))
                        list = list.Where(msg => msg.SourceName.Equals(NetStatSorting.Device)).ToList();
                    list = list.Where(msg => DateTime.Compare(msg.Date, startDate) >= 0 && DateTime.Compare(msg.Date, endDate) <= 0).ToList();
                    // Any order text other than the exact string "Earliest First" gives newest
                    // first.
                    if (NetStatSorting.SelectedOrder == "Earliest First")
                        list = list.OrderBy(msg => msg.Date).Where(msg => msg.Date >= startDate && msg.Date <= endDate).ToList();
                    else
                        list = list.OrderByDescending(msg => msg.Date).Where(msg => msg.Date >= startDate && msg.Date <= endDate).ToList();
                }
                return list;
            }
            return TcpList;
        }

        /// <summary>
        /// Same steps as RefreshNetStatTCPList, applied to UdpList and SortedUdpList.
        /// </summary>
        public List<udp> RefreshNetStatUDPList()
        {
            if (NetStatFilters.Count > 0 || NetStatSorting.IsSortTimeDate)
            {
                List<udp> list = NetStatFilters.Count > 0 ? SortedUdpList : UdpList;
                // Seconds are zero, so the window ends at the first second of EndMinute.
                DateTime startDate = new DateTime(NetStatSorting.StartDate.Year, NetStatSorting.StartDate.Month, NetStatSorting.StartDate.Day, NetStatSorting.StartHour, NetStatSorting.StartMinute, 0);
                DateTime endDate = new DateTime(NetStatSorting.EndDate.Year, NetStatSorting.EndDate.Month, NetStatSorting.EndDate.Day, NetStatSorting.EndHour, NetStatSorting.EndMinute, 0);
                if (NetStatSorting.IsSortTimeDate)
                {
                    if (!NetStatSorting.Device.Equals(""))
                        list = list.Where(msg => msg.SourceName.Equals(NetStatSorting.Device)).ToList();
                    list = list.Where(msg => DateTime.Compare(msg.Date, startDate) >= 0 && DateTime.Compare(msg.Date, endDate) <= 0).ToList();
                    if (NetStatSorting.SelectedOrder == "Earliest First")
                        list = list.OrderBy(msg => msg.Date).Where(msg => msg.Date >= startDate && msg.Date <= endDate).ToList();
                    else
                        list = list.OrderByDescending(msg => msg.Date).Where(msg => msg.Date >= startDate && msg.Date <= endDate).ToList();
                }
                return list;
            }
            return UdpList;
        }

        /// <summary>
        /// Same steps as RefreshNetStatTCPList, applied to SyslogList and SortedSyslogList.
        /// </summary>
        public List<syslog> RefreshNetStatSyslogList()
        {
            if (NetStatFilters.Count > 0 || NetStatSorting.IsSortTimeDate)
            {
                List<syslog> list = NetStatFilters.Count > 0 ? SortedSyslogList : SyslogList;
                DateTime startDate = new DateTime(NetStatSorting.StartDate.Year, NetStatSorting.StartDate.Month, NetStatSorting.StartDate.Day, NetStatSorting.StartHour, NetStatSorting.StartMinute, 0);
                DateTime endDate = new DateTime(NetStatSorting.EndDate.Year, NetStatSorting.EndDate.Month, NetStatSorting.EndDate.Day, NetStatSorting.EndHour, NetStatSorting.EndMinute, 0);
                if (NetStatSorting.IsSortTimeDate)
                {
                    if (!NetStatSorting.Device.Equals(""))
                        list = list.Where(msg => msg.SourceName.Equals(NetStatSorting.Device)).ToList();
                    list = list.Where(msg => DateTime.Compare(msg.Date, startDate) >= 0 && DateTime.Compare(msg.Date, endDate) <= 0).ToList();
                    if (NetStatSorting.SelectedOrder == "Earliest First")
                        list = list.OrderBy(msg => msg.Date).Where(msg => msg.Date >= startDate && msg.Date <= endDate).ToList();
                    else
                        list = list.OrderByDescending(msg => msg.Date).Where(msg => msg.Date >= startDate && msg.Date <= endDate).ToList();
                }
                return list;
            }
            return SyslogList;
        }

        /// <summary>
        /// Tells whether a new message's date lies in the NetStat range as the RefreshNetStat
        /// methods build it: the start and end days at the chosen hour and minute, both ends
        /// included.
        /// </summary>
        private bool IsInNetStatRange(DateTime date)
        {
            DateTime startDate = new DateTime(NetStatSorting.StartDate.Year, NetStatSorting.StartDate.Month, NetStatSorting.StartDate.Day, NetStatSorting.StartHour, NetStatSorting.StartMinute, 0);
            DateTime endDate = new DateTime(NetStatSorting.EndDate.Year, NetStatSorting.EndDate.Month, NetStatSorting.EndDate.Day, NetStatSorting.EndHour, NetStatSorting.EndMinute, 0);
            // snmpRecv uses this so that a new trap joins the sorted lists only when it falls in
            // the window a refresh would use.
            return date >= startDate && date <= endDate;
        }

        /// <summary>
        /// Builds the log list for display. The sort switch is read from the first row of
        /// LogConfiguration. The list to start from is Log, or SortedLog after SortLog runs when
        /// log filters exist. The time window and order are applied only when the switch is on.
        /// </summary>
        public List<LogObject> RefreshLogList()
        {
            bool sortActive = false;
            string query;
            try
            {
                using (DBUtil db = new DBUtil())
                {
                    query = "SELECT SortActive FROM LogConfiguration";
                    db.Establish_DB_Connection();
                    db.Establish_DB_Command(query);
                    using (DataTable table = db.Get_DataTable())
                    {
                        // A table with no rows makes Rows[0] throw, and the catch below treats
                        // that like any other database failure.
                        sortActive = table.Rows[0].Field<bool>("SortActive");
                    }
                }
            }
            catch
            {
                // Any failure to read the setting falls back to the in-memory LogSorting flag, so
                // the list is still built without the database.
                sortActive = LogSorting.IsSortTimeDate;
            }

            // With log filters stored, the page starts from the log as SortLog filters it.
            List<LogObject> source = this.Log;
            if (LogFilters.Count > 0)
            {
                SortLog();
                source = SortedLog;
            }

            List<LogObject> result;
            if (sortActive)
            {
                // Works on a copy, so the filtering and ordering below never rearrange Log or
                // SortedLog.
                List<LogObject> sorted = new List<LogObject>(source);
                DateTime startDate = new DateTime(LogSorting.StartDate.Year, LogSorting.StartDate.Month, LogSorting.StartDate.Day, LogSorting.StartHour, LogSorting.StartMinute, 0);
                DateTime endDate = new DateTime(LogSorting.EndDate.Year, LogSorting.EndDate.Month, LogSorting.EndDate.Day, LogSorting.EndHour, LogSorting.EndMinute, 0);
                // Unlike the NetStat lists, a log entry matches the device when its Description
                // contains the device text or when its DeviceName equals it. An entry with a null
                // DeviceName can still match through its Description.
                if (!LogSorting.Device.Equals(""))
                    sorted = sorted.Where(msg => msg.Description.Contains(LogSorting.Device) || (msg.DeviceName != null && msg.DeviceName.Equals(LogSorting.Device))).ToList();
                sorted = sorted.Where(msg => DateTime.Compare(msg.Date, startDate) >= 0 && DateTime.Compare(msg.Date, endDate) <= 0).ToList();
                if (LogSorting.SelectedOrder == "Earliest First")
                    sorted = sorted.OrderBy(msg => msg.Date).Where(msg => msg.Date >= startDate && msg.Date <= endDate).ToList();
                else
                    sorted = sorted.OrderByDescending(msg => msg.Date).Where(msg => msg.Date >= startDate && msg.Date <= endDate).ToList();
                result = sorted;
            }
            else
            {
                // Without sorting, null device names are replaced by empty strings in place on the
                // shared entries. The list passed in is returned as the same object, not a copy.
                source.ForEach(value =>
                {
                    if (string.IsNullOrEmpty(value.DeviceName))
                    {
                        value.DeviceName = "";
                    }
                });
                result = source;
            }
            return result;
        }

        /// <summary>
        /// Binds a UdpClient to UDP port 162 on all local addresses and starts the receive chain,
        /// which each snmpRecv call re-arms. If the port is taken, the constructor throws and only
        /// a message box reports it, so no traps arrive until this is called again.
        /// </summary>
        public void StartSNMPWatching()
        {
            try
            {
                Client = new UdpClient(162);
                Client.BeginReceive(new AsyncCallback(snmpRecv), null);
            }
            catch
            {
                MessageBox.Show("Could not bind to port 162. Please make sure no other program is currently bound to the port and restart listener", "Error binding to port!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Closing the client completes the pending receive. snmpRecv then finds Client null or
        /// gets an exception from EndReceive, and returns without re-arming. A second call finds
        /// Client null and does nothing.
        /// </summary>
        public void StopSNMPWatching()
        {
            try
            {
                if (Client == null)
                    return;
                Client.Close();
                Client = null;
            }
            catch
            {
                MessageBox.Show("Error Closing SNMPListener", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs once per received datagram on a callback thread. It ends the receive and starts the
        /// next one at once, so datagrams keep arriving while this one is processed. It then
        /// decodes the trap, names its source and hands filing to the UI thread.
        /// </summary>
        private void snmpRecv(IAsyncResult res)
        {
            snmp NewSNMP;
            all NewAll;
            // EndReceive replaces this endpoint with the sender's address and port; the code below
            // does not read it again.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 8080);
            // StopSNMPWatching sets Client to null, so a callback that fires after stopping quits
            // without re-arming.
            if (Client == null)
                return;

            //Recieve the bytes received
            try
            {
                NewSNMP = new snmp(Client.EndReceive(res, ref RemoteIpEndPoint));
                Client.BeginReceive(new AsyncCallback(snmpRecv), null);
            }

            catch
            {
                // A failed EndReceive, such as after the client is closed, ends the chain because
                // the next BeginReceive is never reached.
                return;
            }

            //Decode the received bytes
            DecodeTrap(NewSNMP.RawMsg, NewSNMP);

            // IsReady is set even when decoding failed, so a trap with IsReadSuccessful false is
            // still filed and shown with its error description.
            NewSNMP.IsReady = true;
            // Source is the IP address decoded from the trap body by DecodeSegment, not the
            // datagram's sender. DeviceMap is tried with it first, then with the host name from a
            // reverse DNS lookup. A lookup failure, or a name absent from the map, gives
            // "Unknown".
            if (DeviceMap.ContainsKey(NewSNMP.Source))
            {
                NewSNMP.SourceName = DeviceMap[NewSNMP.Source];
            }
            else
            {
                IPHostEntry hostEntry;
                try
                {
                    // The reverse lookup runs on this callback thread, before anything is passed
                    // to the UI thread.
                    hostEntry = Dns.GetHostEntry(NewSNMP.Source);
                    if (DeviceMap.ContainsKey(hostEntry.HostName))
                    {
                        NewSNMP.SourceName = DeviceMap[hostEntry.HostName];
                    }
                    else
                    {
                        NewSNMP.SourceName = "Unknown";
                    }
                }
                catch
                {
                    NewSNMP.SourceName = "Unknown";
                }
            }

            // Filed on the UI thread, one message at a time, as in syslogRecv.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Here is where we will be taking charge of alerts
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The nested Invoke runs at once on the UI thread, so ManageAlert sees the
                    // trap before it is added to any list.
                    ManageAlert(NewSNMP);
                }));

                NewAll = new all(NewSNMP);
                // AllList and SNMPList receive every trap; only the sorted lists below depend on
                // filters and sorting.
                AllList.Add(NewAll);
                SNMPList.Add(NewSNMP);

                // puts the new trap at the front of the sorted lists and of the shown page
                Action insertFirst = () =>
                {
                    // Index 0 is the newest-first position. The NetStat view model's own lists are
                    // updated too, but only while that page is current.
                    SortedAllList.Insert(0, NewAll);
                    SortedSnmpList.Insert(0, NewSNMP);
                    if (currentPage == typeof(NetStat))
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SNMPList.Insert(0, NewSNMP);
                            ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                        }));
                };

                // adds the new trap to the sorted lists, honouring the time/date sorting
                Action addToSorted = () =>
                {
                    // With time sorting on, a trap outside the window stays out of the sorted
                    // lists. Its Date is DateTime.Now from DecodeTrap, so in an "Earliest First"
                    // view it is the latest item and goes to the end; in any other order it goes
                    // to the front.
                    if (NetStatSorting.IsSortTimeDate)
                    {
                        if (IsInNetStatRange(NewAll.Date))
                        {
                            if (NetStatSorting.SelectedOrder != "Earliest First")
                            {
                                insertFirst();
                            }
                            else
                            {
                                SortedAllList.Add(NewAll);
                                SortedSnmpList.Add(NewSNMP);
                                if (currentPage == typeof(NetStat))
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SNMPList.Add(NewSNMP);
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                    }));
                            }
                        }
                    }
                    else
                    {
                        insertFirst();
                    }
                };

                // The first filter that accepts the trap adds it and ends the loop, so the trap is
                // added once however many filters accept it.
                if (NetStatFilters.Count > 0)
                {
                    // A trap reaches the sorted lists if any one filter accepts it. A filter whose
                    // FilterBy matches none of the three kinds below never accepts, and a trap
                    // that no filter accepts stays only in AllList and SNMPList.
                    foreach (Filter filter in NetStatFilters)
                    {
                        // filter based on devices names
                        //     adds if an include filter matches with device name
                        //     adds if an exclude filter doesn't match with device name
                        if (filter.FilterBy.ToLower() == "devicename")
                        {
                            // Comparing the two booleans accepts a match for an include filter and
                            // a non-match for any other method. Example: an exclude filter with
                            // Argument "Router1" and a trap from "Switch2" gives false == false,
                            // so the trap is added.
                            if ((NewAll.SourceName == filter.Argument) == (filter.Method.ToLower() == "include"))
                            {
                                addToSorted();
                                break;
                            }
                        }
                        // filter based on ip addresses
                        //     adds if an include filter matches with ip addresses
                        //     adds if an exclude filter doesn't match with ip addresses
                        else if (filter.FilterBy.Replace(" ", "").ToLower() == "ipaddress")
                        {
                            // FilterBy has its spaces removed and is lower-cased, so "IP Address"
                            // selects this branch, but Source must equal Argument exactly.
                            if ((NewAll.Source == filter.Argument) == (filter.Method.ToLower() == "include"))
                            {
                                addToSorted();
                                break;
                            }
                        }
                        else if (filter.FilterBy.ToLower() == "content")
                        {
                            // Content filters search the trap's RawMsg bytes read as UTF-8, with
                            // case ignored on both sides.
                            if (Encoding.UTF8.GetString(NewAll.RawMsg, 0, NewAll.RawMsg.Length).ToLower().Contains(filter.Argument.ToLower()) == (filter.Method.ToLower() == "include"))
                            {
                                addToSorted();
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // With no filters, every trap goes to the sorted lists, subject only to the
                    // time window.
                    addToSorted();
                }
            });
        }

        /// <summary>
        /// Decodes a received message into trap. The message must open with a sequence tag and a
        /// one-byte length; the bytes after that length are copied, and DecodeSegment must consume
        /// exactly that many. Example: a message starting 30 2A copies 42 bytes from index 2, and
        /// success needs DecodeSegment to return 42.
        /// </summary>
        private void DecodeTrap(byte[] msg, snmp trap)
        {
            int i,
                j = 0;

            // Date is the receive time, not a time carried in the trap, and it is set before any
            // check so even failed traps have one.
            trap.Date = DateTime.Now;

            try
            {
                //The first byte needs to be 0x30 (ASN: Sequence Type)
                if (msg[j++] != 0x30)
                {
                    trap.IsReadSuccessful = false;
                    trap.Description = @"Error decoding message.";
                    return;
                }

                // Only one length byte is read, so the outer length is taken as a value from 0 to
                // 255.
                i = msg[j++];


                byte[] sgm = new byte[i];

                // A length larger than the bytes left makes Array.Copy throw, which lands in the
                // catch and marks the trap failed.
                Array.Copy(msg, j, sgm, 0, i);

                if (DecodeSegment(sgm, i, trap) != i)
                {
                    trap.IsReadSuccessful = false;
                    trap.Description = @"Error decoding message.";
                    return;
                }

                // OidType comes from the final one-byte sub-identifier of the first object
                // identifier read. Values 0 to 4 prefix the description with a name; any other
                // value leaves only the collected octet strings.
                if (trap.OidType == 0)
                {
                    trap.Description = "ColdStart " + trap.Description;
                }
                else if (trap.OidType == 1)
                {
                    trap.Description = "WarmStart " + trap.Description;
                }
                else if (trap.OidType == 2)
                {
                    trap.Description = "Link Down " + trap.Description;
                }
                else if (trap.OidType == 3)
                {
                    trap.Description = "Link Up " + trap.Description;
                }
                else if (trap.OidType == 4)
                {
                    trap.Description = "AuthenticationFailure " + trap.Description;
                }
                trap.IsReadSuccessful = true;
            }
            catch (Exception ex)
            {
                // Any exception, such as an index past the end of a short message, logs its stack
                // trace and marks the trap failed instead of reaching the receive callback.
                LogEvent(ex.StackTrace);

                trap.IsReadSuccessful = false;
                trap.Description = @"Error decoding message.";
                return;
            }
        }

        /// <summary>
        /// Decodes a segment of a snmp trap.
        /// </summary>
        /// <param name="sgm">The message segment as a byte array</param>
        /// <param name="length">The length of the segment that needs to be read</param>
        /// <param name="trap">The snmp trap structure to be updated</param>
        /// <returns>The length in bytes of the segment read.</returns>
        private int DecodeSegment(byte[] sgm, int length, snmp trap)
        {
            int i = 0,
                value = 0;

            // Each pass reads one element: a tag byte, a one-byte length, then content. If the
            // last element's length runs past length, i ends beyond it and the returned count
            // differs from what the caller expects.
            while (i < length)
            {
                //ANS Sequence (internal)
                if (sgm[i] == 0x30)
                {
                    i++;

                    var newLength = sgm[i++];

                    var newSegment = new byte[newLength];

                    Array.Copy(sgm, i, newSegment, 0, newLength);

                    // The recursive call returns how many bytes of the nested sequence it
                    // consumed, which moves i past that sequence's content.
                    i += DecodeSegment(newSegment, newLength, trap);
                }
                //ASN: Integer Number
                else if (sgm[i] == 0x02)
                {
                    i++;

                    var newLength = sgm[i++];

                    // An integer too long for an int is skipped whole, content included.
                    if (newLength > 4)
                    {
                        i += newLength;
                        continue;
                    }

                    // Reads big-endian: each byte is ORed in, then shifted unless it is the last.
                    // Example, starting from value 0: length 2 with bytes 01 2C gives 0x012C, that
                    // is 300.
                    for (int k = 0; k < newLength; k++)
                    {
                        value = value | sgm[i++];

                        if (k != newLength - 1)
                        {
                            value <<= 8;
                        }
                    }

                    //Version is given as N - 1
                    if (trap.Version == 0)
                        trap.Version = value + 1;
                }
                //ANS: Object Identifier
                else if (sgm[i] == 0x06)
                {
                    i++;

                    var newLength = sgm[i++];

                    // Only the first object identifier is decoded into trap.Oid; later ones are
                    // skipped by their length.
                    if (trap.Oid.Count == 0)
                    {
                        ushort msb = 0, mid = 0, lsb = 0, temp = 0;
                        // j counts content bytes used and k counts sub-identifiers written. Each
                        // pass takes one, two or three bytes, depending on where a byte with a
                        // clear top bit ends the sub-identifier.
                        for (int k = 0, j = 0; j < newLength; k++)
                        {
                            //Check if the MSB of the byte is 0 or not
                            //If the MSB is 0 then this is the last octet representing a sub object id
                            if (sgm[i] >> 7 == 0)
                            {
                                // adds new item if trying to access new
                                if (k >= trap.Oid.Count)
                                    trap.Oid.Add(sgm[i++]);
                                // sets exisitng list item
                                else
                                    trap.Oid[k] = sgm[i++];

                                //If this is the last octet of the object id
                                //then the Oid Type has been found
                                if (j == newLength - 1)
                                {
                                    // Set only when the final content byte is itself a one-byte
                                    // sub-identifier.
                                    trap.OidType = (byte)trap.Oid[k];
                                }
                                j++;
                            }
                            // sub object id spread over two octets, takes 14 of usuable 16 bits and conjoins
                            else if (sgm[i + 1] >> 7 == 0)
                            {
                                // bit manipulation bc sgm[i] is byte
                                // Collect the 7 LSBs of the object code
                                msb |= (ushort)0x007F;
                                // On first use, with msb and mid still zero, bytes 81 05 give msb
                                // 0x01 and mid 0x05, joined as (1 << 7) | 5 = 133.
                                msb &= sgm[i++];

                                // Collect the 7 LSBs of the next object code
                                mid |= (ushort)0x007F;
                                mid &= sgm[i++];

                                //Concatenate the 2 ushorts containing the 14 usable bits
                                temp = msb;
                                temp = (ushort)(temp << 7);
                                temp |= mid;

                                if (k >= trap.Oid.Count)
                                    trap.Oid.Add(temp);
                                else
                                    trap.Oid[k] = temp;

                                j = j + 2;
                            }
                            // sub object id spread over three octets, takes 21 of usuable 24 bits and conjoins
                            else
                            {
                                // bit manipulation bc sgm[i] is byte
                                msb |= (ushort)0x0003;
                                // On first use the leading byte keeps its low two bits, so the 2 +
                                // 7 + 7 bits joined below fill the 16-bit ushort exactly.
                                msb &= sgm[i++];

                                // Collect the 7 LSBs of the next object code
                                mid |= (ushort)0x007F;
                                mid &= sgm[i++];

                                // 3rd Collect the 7 LSBs of the next object code
                                lsb |= (ushort)0x007F;
                                lsb &= sgm[i++];


                                //Concatenate the 3 ushorts containing the 21 usable bits
                                temp = msb;
                                temp = (ushort)(temp << 7);
                                temp |= mid;
                                temp = (ushort)(temp << 7);
                                temp |= lsb;
                                if (k >= trap.Oid.Count)
                                    trap.Oid.Add(temp);
                                else
                                    trap.Oid[k] = temp;

                                j = j + 3;

                            }
                        }
                    }
                    // object id already read, skips that part
                    else
                    {
                        // Steps over the content of an object identifier read after the first one.
                        i = i + newLength;
                    }

                }
                //ASN: Octet String
                else if (sgm[i] == 0x04)
                {
                    i++;

                    var newLength = sgm[i++];

                    byte[] newValue = new byte[newLength];

                    for (int k = 0; k < newLength; k++)
                    {
                        newValue[k] = sgm[i++];
                    }

                    // The first octet string becomes the community string; each later one is
                    // appended to Description with a trailing space. ASCII decoding turns bytes
                    // above 127 into '?'.
                    if (trap.CommunityString == "")
                    {
                        trap.CommunityString = Encoding.ASCII.GetString(newValue);
                    }
                    else
                    {
                        trap.Description += Encoding.ASCII.GetString(newValue) + " ";
                    }

                }
                // for ip address
                else if (sgm[i] == 0x40)
                {
                    i++;

                    var newLength = sgm[i++];

                    if (newLength == 4)
                    {
                        // Each of the four bytes is written in decimal and joined by dots; the
                        // last such field read becomes Source.
                        trap.Source = sgm[i++].ToString() + "." + sgm[i++].ToString() + "." + sgm[i++].ToString() + "." + sgm[i++].ToString();
                    }
                    else
                    {
                        // Any other length returns 0 instead of the consumed count, so the
                        // caller's count no longer matches.
                        return 0;
                    }

                }
                //ASN: Send type 1,2,3,4 and Null
                else if (sgm[i] == 0xA0 || sgm[i] == 0xA1 || sgm[i] == 0xA2 || sgm[i] == 0xA3 || sgm[i] == 0xA4 || sgm[i] == 0x00)
                {
                    // Only the tag and the byte after it are stepped over, so for the context tags
                    // the content that follows is read as further elements in this same loop.
                    i++;
                    i++;
                }
                // no matching type has been found, skips the whole element
                else
                {
                    // Skips the tag, the length byte and that many content bytes; for example, a
                    // length of 04 moves i on by six.
                    i++;
                    var newLength = sgm[i];
                    i += newLength;
                    i++;
                }
            }

            // Bytes consumed, counted from the start of this segment.
            return i;
        }

        /// <summary>
        /// Opens a TCP socket bound to the given port on all IPv4 addresses, with a backlog of 10,
        /// and starts accepting through tcpConn. Negative ports are refused before any socket is
        /// made. A port above 65535 makes the IPEndPoint constructor throw; that error, or a port
        /// already in use, is shown in a message box.
        /// </summary>
        public void StartTCPWatching(int port)
        {

            if (port < 0)
            {
                MessageBox.Show("Port number for TCP Listener not valid. Connection not established.", "TCP Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                TCPListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                TCPListener.Bind(new IPEndPoint(IPAddress.Any, port));
                TCPListener.Listen(10);
                TCPListener.BeginAccept(tcpConn, null);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "TCP Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                // Closing here releases the new socket when Bind, Listen or BeginAccept fails.
                if (TCPListener != null)
                    TCPListener.Close();
            }

        }
        /// <summary>
        /// Closes and disposes the listening socket and clears the field, so a second call returns
        /// at the null check.
        /// </summary>
        public void StopTCPWatching()
        {
            try
            {
                if (TCPListener == null)
                    return;
                TCPListener.Close();
                TCPListener.Dispose();
                TCPListener = null;
            }
            catch
            {
                MessageBox.Show("Error Closing TCPListener", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
