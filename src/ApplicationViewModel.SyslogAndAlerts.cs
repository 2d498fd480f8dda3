/*
 * Receives syslog datagrams, names their senders, turns messages into alerts and keeps the
 * application log and the NetStat lists up to date. syslogRecv completes one receive at a time and
 * starts the next at once. It then resolves the sender's display name and files the message on the
 * UI thread into SyslogList and AllList. It passes the message to ManageAlert and copies it into
 * the NetStat sorted lists according to NetStatFilters and NetStatSorting. ManageAlert matches
 * snmp, tcp, udp and syslog messages against ActiveTriggers in three tiers and hands each alert to
 * PushAlert and LogEvent. LogEvent places entries in Log and SortedLog by LogFilters and
 * LogSorting, and the icon updaters change map icons only while the Mapping or NetworkTopology
 * page is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlServerCe;
using System.Windows.Media.Animation;
using System.Net.Mail;

namespace HealthMonitor
{
    internal partial class ApplicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Callback for an asynchronous receive on syslogListener. Each call completes one datagram
        /// and, if that succeeds, starts the next receive with this same method, so a single
        /// BeginReceive elsewhere keeps the loop running until the listener is cleared or closed.
        /// </summary>
        private void syslogRecv(IAsyncResult res)
        {
            // This endpoint only fills the ref parameter of EndReceive. EndReceive overwrites it
            // with the sender's address and port, so the port given here never reaches NewSyslog.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 8080);
            // A null listener ends the loop here: the completed datagram is not read and no new
            // receive is started.
            if (syslogListener == null)
            {
                return;
            }

            // Declared outside the try block so that the message built inside it can be used after
            // the catch.
            syslog NewSyslog;
            // If EndReceive or BeginReceive throws, for example because StopSyslogWatching closed
            // or cleared the listener meanwhile, the method returns without a pending receive, so
            // no further datagrams are received.
            try
            {
                // EndReceive returns the payload bytes of this datagram and fills RemoteIpEndPoint
                // with the sender's endpoint.
                NewSyslog = new syslog(syslogListener.EndReceive(res, ref RemoteIpEndPoint));
                // The next BeginReceive is started before the slow work below (DNS lookup, alert
                // matching, UI dispatch), so the socket keeps accepting datagrams while this
                // message is processed.
                // SYSLOG
                syslogListener.BeginReceive(new AsyncCallback(syslogRecv), null);
            }
            catch
            {
                return;
            }

            // RemoteIpEndPoint is this call's own, so the address belongs to this datagram.
            IPAddress RemoteAddress = RemoteIpEndPoint.Address;

            // Source is the sender's address in text form, and it is the first key tried in
            // DeviceMap.
            NewSyslog.Source = RemoteAddress.ToString();
            // The whole payload is decoded as UTF-8 in one piece; nothing here splits it into
            // syslog fields.
            NewSyslog.Description = Encoding.UTF8.GetString(NewSyslog.RawMsg);
            // DeviceMap maps an address or host name to a display name. The address is tried first
            // because that needs no network lookup.
            if (DeviceMap.ContainsKey(NewSyslog.Source))
            {
                NewSyslog.SourceName = DeviceMap[NewSyslog.Source];
            }
            else
            {
                try
                {
                    // Reverse DNS runs on this pool thread for each message from an unmapped
                    // address. A slow lookup delays the filing of this message, but not the
                    // receiving of the next one, which was already started above.
                    IPHostEntry hostEntry = Dns.GetHostEntry(NewSyslog.Source);
                    // The resolved host name must match a DeviceMap key as stored for the mapped
                    // name to be used.
                    if (DeviceMap.ContainsKey(hostEntry.HostName))
                    {
                        NewSyslog.SourceName = DeviceMap[hostEntry.HostName];
                    }
                    else
                    {
                        // A host name that resolves but is not mapped gives the same "Unknown"
                        // name as a failed lookup, so later code can't tell the two cases apart.
                        NewSyslog.SourceName = "Unknown";
                    }
                }
                catch
                {
                    // Any exception from the lookup, for example when no name can be found for the
                    // address, leaves the source named "Unknown" rather than dropping the message.
                    NewSyslog.SourceName = "Unknown";
                }
            }
            // The message is filed on the UI thread, one at a time: the receive callbacks of every
            // listener run at once on pool threads, while the pages and free-run events use these
            // lists on the UI thread. Invoke waits until the filing is done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // SyslogList gets every message before any filter is applied.
                SyslogList.Add(NewSyslog);
                // This nested Invoke is made from the UI thread, so WPF runs it at once instead of
                // queueing it. ManageAlert therefore finishes, alerts and log entry included,
                // before the message is added to AllList.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // ManageAlert may raise alerts, change icon status and write the log entry for
                    // this message.
                    ManageAlert(NewSyslog);
                });

                // ALL
                all NewAll = new all(NewSyslog);
                // Like SyslogList, AllList is unfiltered. The filters below decide only what
                // enters SortedAllList and SortedSyslogList.
                AllList.Add(NewAll);
                // Each filter is checked in turn. The first filter that accepts the message adds it to
                // the sorted lists and ends the loop, so it appears once however many filters accept
                // it. Filters are not combined with AND.
                if (NetStatFilters.Count > 0)
                {
                    // activeFilters is the same list object as NetStatFilters, not a copy.
                    List<Filter> activeFilters = NetStatFilters;
                    foreach (Filter filter in activeFilters)
                    {
                        // FilterBy and Method are compared case-insensitively. A filter whose
                        // FilterBy matches none of the three names accepts nothing, and the loop
                        // moves on to the next filter.
                        if (filter.FilterBy.ToLower() == "devicename")
                        {
                            // The expression evaluates as (SourceName == Argument) == (Method is
                            // include). With include, the name must equal Argument; with any other
                            // Method it must differ. Example: Method "Exclude", Argument "SwitchA"
                            // and a message from "SwitchB" give false == false, which is true, so
                            // the message is accepted.
                            if (NewAll.SourceName == filter.Argument == (filter.Method.ToLower() == "include"))
                            {
                                // With time-date sorting on, a message outside the chosen range is
                                // left out of the sorted lists but stays in AllList and
                                // SyslogList.
                                if (NetStatSorting.IsSortTimeDate)
                                {
                                    // Both ends of the range are inclusive. The start and end days
                                    // take the chosen hour and minute, as in the refresh and in
                                    // LogEvent.
                                    if (IsInNetStatRange(NewAll.Date))
                                    {
                                        // Push to Sorted List
                                        if (NetStatSorting.SelectedOrder != "Earliest First")
                                        {
                                            // With "Earliest First" the new message is appended at
                                            // the end. Any other order inserts it at index 0. The view
                                            // lists must get the same treatment so they stay in step
                                            // with SortedAllList and SortedSyslogList.
                                            SortedAllList.Insert(0, NewAll);
                                            SortedSyslogList.Insert(0, NewSyslog);

                                            // Push to view if NetStat is active
                                            if (currentPage == typeof(NetStat))
                                            {
                                                // The NetStat view model keeps its own lists. They
                                                // are updated here only while NetStat is the current
                                                // page, so messages that arrive on another page are
                                                // not added to them by this code.
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Insert(0, NewSyslog);
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                                });
                                            }
                                        }
                                        else
                                        {
                                            // For "Earliest First" each new message goes after the
                                            // ones already in the sorted lists.
                                            SortedAllList.Add(NewAll);
                                            SortedSyslogList.Add(NewSyslog);

                                            // Push to view if NetStat is active
                                            if (currentPage == typeof(NetStat))
                                            {
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Add(NewSyslog);
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                                });
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Push to Sorted List
                                    SortedAllList.Insert(0, NewAll);
                                    // Without time-date sorting, a new message always goes to the
                                    // top, whatever SelectedOrder says.
                                    SortedSyslogList.Insert(0, NewSyslog);

                                    // Push to view if NetStat is active
                                    if (currentPage == typeof(NetStat))
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Insert(0, NewSyslog);
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                        });
                                    }
                                }
                                // break ends the loop after the first filter that accepts the
                                // message. A filter that rejects it does not end the loop, so a
                                // later filter can still accept it.
                                break;
                            }
                        }
                        else if (filter.FilterBy.Replace(" ", "").ToLower() == "ipaddress")
                        {
                            // Argument is compared with the sender's address text exactly as
                            // stored in Source, using the same include/other rule as the
                            // device-name branch.
                            if (NewAll.Source == filter.Argument == (filter.Method.ToLower() == "include"))
                            {
                                if (NetStatSorting.IsSortTimeDate)
                                {
                                    // Same inclusive range test as in the device-name branch.
                                    if (IsInNetStatRange(NewAll.Date))
                                    {
                                        // Push to Sorted List
                                        if (NetStatSorting.SelectedOrder != "Earliest First")
                                        {
                                            SortedAllList.Insert(0, NewAll);
                                            SortedSyslogList.Insert(0, NewSyslog);

                                            // Push to view if NetStat is active
                                            if (currentPage == typeof(NetStat))
                                            {
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Insert(0, NewSyslog);
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                                });
                                            }
                                        }
                                        else
                                        {
                                            SortedAllList.Add(NewAll);
                                            SortedSyslogList.Add(NewSyslog);

                                            // Push to view if NetStat is active
                                            if (currentPage == typeof(NetStat))
                                            {
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Add(NewSyslog);
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                                });
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Push to Sorted List
                                    SortedAllList.Insert(0, NewAll);
                                    SortedSyslogList.Insert(0, NewSyslog);

                                    // Push to view if NetStat is active
                                    if (currentPage == typeof(NetStat))
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Insert(0, NewSyslog);
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                        });
                                    }
                                }
                                // Leaves the filter loop as soon as the address filter has
                                // accepted the message.
                                break;
                            }
                        }
                        else if (filter.FilterBy.ToLower() == "content")
                        {
                            // A case-insensitive substring test on the decoded payload. Example:
                            // Argument "LINK" with Method include accepts a message containing
                            // "link down"; any other Method accepts only messages that lack the
                            // text.
                            if (Encoding.UTF8.GetString(NewAll.RawMsg, 0, NewAll.RawMsg.Length).ToLower().Contains(filter.Argument.ToLower()) == (filter.Method.ToLower() == "include"))
                            {
                                if (NetStatSorting.IsSortTimeDate)
                                {
                                    // The time range is applied after the content test, as in the
                                    // other branches.
                                    if (IsInNetStatRange(NewAll.Date))
                                    {
                                        // Push to Sorted List
                                        if (NetStatSorting.SelectedOrder != "Earliest First")
                                        {
                                            SortedAllList.Insert(0, NewAll);
                                            SortedSyslogList.Insert(0, NewSyslog);

                                            // Push to view if NetStat is active
                                            if (currentPage == typeof(NetStat))
                                            {
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Insert(0, NewSyslog);
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                                });
                                            }
                                        }
                                        else
                                        {
                                            SortedAllList.Add(NewAll);
                                            SortedSyslogList.Add(NewSyslog);

                                            // Push to view if NetStat is active
                                            if (currentPage == typeof(NetStat))
                                            {
                                                Application.Current.Dispatcher.Invoke(() =>
                                                {
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Add(NewSyslog);
                                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                                });
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Push to Sorted List
                                    SortedAllList.Insert(0, NewAll);
                                    SortedSyslogList.Insert(0, NewSyslog);

                                    // Push to view if NetStat is active
                                    if (currentPage == typeof(NetStat))
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Insert(0, NewSyslog);
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                        });
                                    }
                                }
                                // Leaves the filter loop as soon as the content filter has
                                // accepted the message.
                                break;
                            }
                        }
                    }
                }
                else if (NetStatSorting.IsSortTimeDate)
                {
                    // With no filters stored, every message is a candidate and only the time range
                    // decides whether it is listed.
                    if (IsInNetStatRange(NewAll.Date))
                    {
                        // Push to Sorted List
                        if (NetStatSorting.SelectedOrder != "Earliest First")
                        {
                            SortedAllList.Insert(0, NewAll);
                            SortedSyslogList.Insert(0, NewSyslog);

                            // Push to view if NetStat is active
                            if (currentPage == typeof(NetStat))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Insert(0, NewSyslog);
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                });
                            }
                        }
                        else
                        {
                            SortedAllList.Add(NewAll);
                            SortedSyslogList.Add(NewSyslog);

                            // Push to view if NetStat is active
                            if (currentPage == typeof(NetStat))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Add(NewSyslog);
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Push to Sorted List
                    SortedAllList.Insert(0, NewAll);
                    // With no filters and no time sorting, every message goes to the top of both
                    // sorted lists.
                    SortedSyslogList.Insert(0, NewSyslog);

                    // Push to view if NetStat is active
                    if (currentPage == typeof(NetStat))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).SyslogList.Insert(0, NewSyslog);
                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Decides whether a failed PingTest or a received message raises alerts. A PingTest always
        /// raises one. For snmp, tcp, udp and syslog, triggers are chosen by source and message
        /// type and then tried in three tiers: catch-all, event keyword and text. The first tier
        /// with any hits raises one alert per trigger that fired, and the message itself is logged
        /// only when no tier fires.
        /// </summary>
        private void ManageAlert(object PotentialAlert)
        {
            Alert newAlert = null;
            // Any PingTest passed in is treated as a failure; none of its results are checked
            // here.
            if (PotentialAlert is PingTest)
            {
                PingTest PotentialPing = PotentialAlert as PingTest;
                newAlert = new Alert();
                // The alert is stamped with the current time, not with the time the test ran.
                newAlert.Date = DateTime.Now;
                newAlert.IsPending = true;
                newAlert.Device = PotentialPing.Device;
                newAlert.TriggerName = PotentialPing.TestName;
                // The description is built from the test's settings, one per line, with the
                // interval shown in seconds.
                newAlert.Description = "Failed Ping Test" + "\r\n\n" + "Test: " + PotentialPing.TestName + "\r\nIPAddress: " + PotentialPing.IPAddress + "\r\nPing Length: " + PotentialPing.PingLength.ToString() + "\r\nPing Count: " + PotentialPing.PingCount.ToString() + "\r\nInterval: " + PotentialPing.Interval.ToString() + " Seconds";
                PushAlert(newAlert);
                // The icon status is set on icons whose DeviceName equals the test's Device.
                UpdateIconStatus(IconStatus.PendingAlert, PotentialPing.Device);
                this.LogEvent(newAlert);
            }
            else
            {
                // This list holds the candidate triggers for whichever message type arrived.
                List<AlertTrigger> matchingTriggers = new List<AlertTrigger>();
                // These strings stay empty when the object is none of the four message types. No
                // trigger list is built then, so the object only reaches the LogEvent call at the
                // end.
                string messageString = "";
                string sourceString = "";
                string sourceAddress = "";

                if (PotentialAlert is snmp)
                {
                    snmp PotentialSNMP = PotentialAlert as snmp;
                    // A trigger with null or empty Sources applies to every device. Otherwise the
                    // resolved device name or the sender's address must appear exactly in its
                    // list, and the trigger must be enabled for this message type.
                    matchingTriggers = ActiveTriggers.Where(trigger => ((trigger.Sources == null || trigger.Sources.Count == 0 || trigger.Sources.Any(src => src == PotentialSNMP.SourceName || src == PotentialSNMP.Source)) && trigger.IsSNMP)).ToList();
                    // When no trigger applies to this source and type, the message can still mark
                    // its device LookAhead if it holds a look-ahead keyword, and it is logged as a
                    // plain event.
                    if (matchingTriggers.Count == 0)
                    {
                        if (MatchForLookAhead(PotentialSNMP.Description))
                        {
                            UpdateIconStatus(IconStatus.LookAhead, PotentialSNMP.SourceName);
                        }
                        this.LogEvent(PotentialSNMP);
                        return;
                    }
                    // SNMP matching uses the Description text, while tcp, udp and syslog decode
                    // RawMsg as UTF-8.
                    messageString = PotentialSNMP.Description;
                    sourceString = PotentialSNMP.SourceName;
                    sourceAddress = PotentialSNMP.Source;
                }
                else if (PotentialAlert is tcp)
                {
                    tcp PotentialTCP = PotentialAlert as tcp;
                    // Same source rule as for SNMP, restricted to triggers with IsTCP set.
                    matchingTriggers = ActiveTriggers.Where(trigger => ((trigger.Sources == null || trigger.Sources.Count == 0 || trigger.Sources.Any(src => src == PotentialTCP.SourceName || src == PotentialTCP.Source)) && trigger.IsTCP)).ToList();
                    if (matchingTriggers.Count == 0)
                    {
                        if (MatchForLookAhead(PotentialTCP.Description))
                        {
                            UpdateIconStatus(IconStatus.LookAhead, PotentialTCP.SourceName);
                        }
                        this.LogEvent(PotentialTCP);
                        return;
                    }
                    // The text matched for tcp is the decoded payload, not Description.
                    messageString = Encoding.UTF8.GetString(PotentialTCP.RawMsg);
                    sourceString = PotentialTCP.SourceName;
                    sourceAddress = PotentialTCP.Source;
                }
                else if (PotentialAlert is udp)
                {
                    udp PotentialUDP = PotentialAlert as udp;
                    // Same source rule as for SNMP, restricted to triggers with IsUDP set.
                    matchingTriggers = ActiveTriggers.Where(trigger => ((trigger.Sources == null || trigger.Sources.Count == 0 || trigger.Sources.Any(src => src == PotentialUDP.SourceName || src == PotentialUDP.Source)) && trigger.IsUDP)).ToList();
                    if (matchingTriggers.Count == 0)
                    {
                        if (MatchForLookAhead(PotentialUDP.Description))
                        {
                            UpdateIconStatus(IconStatus.LookAhead, PotentialUDP.SourceName);
                        }
                        this.LogEvent(PotentialUDP);
                        return;
                    }
                    messageString = Encoding.UTF8.GetString(PotentialUDP.RawMsg);
                    sourceString = PotentialUDP.SourceName;
                    sourceAddress = PotentialUDP.Source;
                }
                else if (PotentialAlert is syslog)
                {
                    syslog PotentialSYSLOG = PotentialAlert as syslog;
                    // Same source rule as for SNMP, restricted to triggers with IsSYSLOG set.
                    matchingTriggers = ActiveTriggers.Where(trigger => ((trigger.Sources == null || trigger.Sources.Count == 0 || trigger.Sources.Any(src => src == PotentialSYSLOG.SourceName || src == PotentialSYSLOG.Source)) && trigger.IsSYSLOG)).ToList();
                    if (matchingTriggers.Count == 0)
                    {
                        if (MatchForLookAhead(PotentialSYSLOG.Description))
                        {
                            UpdateIconStatus(IconStatus.LookAhead, PotentialSYSLOG.SourceName);
                        }
                        this.LogEvent(PotentialSYSLOG);
                        return;
                    }
                    messageString = Encoding.UTF8.GetString(PotentialSYSLOG.RawMsg);
                    sourceString = PotentialSYSLOG.SourceName;
                    sourceAddress = PotentialSYSLOG.Source;
                }

                // First find triggers with no event and no text conditions
                var firingTriggers = matchingTriggers.Where(trigger => (!trigger.ColdStartEvent && !trigger.WarmStartEvent && !trigger.LinkUpEvent && !trigger.LinkDownEvent && !trigger.AuthenticationFailureEvent && !trigger.PoeOnEvent && !trigger.PoeOffEvent && !trigger.SecurPortEvent && !trigger.PortOverloadEvent && !trigger.PortShortCircuitEvent && !trigger.PortMPSErrorEvent && !trigger.PortSeverShortCircuitEvent && !trigger.PortThermalShutdownEvent && !trigger.PortTemperatureLimitEvent && !trigger.MainPowerOverloadEvent && !trigger.PoeAutoCheckTimeoutEvent && !trigger.PowerBudgetExceededEvent && !trigger.PowerBudgetAttemptingRestoreEvent && !trigger.PowerBudgetStoppedAttemptsToRestoreEvent && !trigger.PowerBudgetUnderSafeLevelsEvent && !trigger.PseOverloadEvent && !trigger.TrafficDetectedEvent && !trigger.LossOfTrafficDetectedEvent && (trigger.TextTriggersList == null || trigger.TextTriggersList.Count == 0))).ToList();
                // A trigger with no event flag and no text trigger fires for every message from
                // its sources. If any such trigger exists, all of them fire and the event and text
                // tiers are skipped, even for triggers that would have matched there.
                if (firingTriggers.Count > 0)
                {
                    // Each firing trigger gives its own alert, email, status update and log entry,
                    // so two triggers give two alerts for one message.
                    foreach (AlertTrigger alertTrigger in firingTriggers)
                    {
                        newAlert = new Alert();
                        newAlert.Date = DateTime.Now;
                        newAlert.Device = sourceString;
                        newAlert.IsPending = true;
                        newAlert.TriggerName = alertTrigger.AlertName;
                        newAlert.Description = "Message Received:" + "\r\n\n" + "Trigger Name: " + alertTrigger.AlertName + "\r\n" + "Device Source: " + sourceString + "\r\n" + "IPAddress Source: " + sourceAddress + "\r\n" + "Message Content:" + messageString;
                        PushAlert(newAlert);
                        UpdateIconStatus(IconStatus.PendingAlert, sourceString);
                        this.LogEvent(newAlert);
                    }
                    // Returning here logs only the alerts, not the message itself.
                    return;
                }
                else
                {
                    // Then find triggers that have SPECIFIC DIGITAL VALUES
                    firingTriggers = matchingTriggers.Where(delegate (AlertTrigger trigger)
                  {
                      // Each test reads "flag set and keyword present". When one holds, its if
                      // fails and control falls to return true below; when none holds, the
                      // innermost line decides with the last event. So a trigger fires if any one
                      // of its enabled events finds its keyword. Keywords are searched after
                      // lowercasing and removing spaces, so "Cold Start" becomes "coldstart".
                      if (!trigger.ColdStartEvent || !messageString.ToLower().Replace(" ", "").Contains("coldstart"))
                      {
                          if (!trigger.WarmStartEvent || !messageString.ToLower().Replace(" ", "").Contains("warmstart"))
                          {
                              if (!trigger.LinkUpEvent || !messageString.ToLower().Replace(" ", "").Contains("linkup"))
                              {
                                  if (!trigger.LinkDownEvent || !messageString.ToLower().Replace(" ", "").Contains("linkdown"))
                                  {
                                      if (!trigger.AuthenticationFailureEvent || !messageString.ToLower().Replace(" ", "").Contains("authenticationfailure"))
                                      {
                                          // For the two PoE events underscores are removed as
                                          // well, so "PoE_On" becomes "poeon" and matches.
                                          if (!trigger.PoeOnEvent || !messageString.ToLower().Replace(" ", "").Replace("_", "").Contains("poeon"))
                                          {
                                              if (!trigger.PoeOffEvent || !messageString.ToLower().Replace(" ", "").Replace("_", "").Contains("poeoff"))
                                              {
                                                  if (!trigger.SecurPortEvent || !messageString.ToLower().Replace(" ", "").Contains("securport"))
                                                  {
                                                      // This keyword is the single word "overload", tested
                                                      // against the normalized text like the others.
                                                      if (!trigger.PortOverloadEvent || !messageString.ToLower().Replace(" ", "").Contains("overload"))
                                                      {
                                                          if (!trigger.PortShortCircuitEvent || !messageString.ToLower().Replace(" ", "").Contains("portshortcircuit"))
                                                          {
                                                              if (!trigger.PortMPSErrorEvent || !messageString.ToLower().Replace(" ", "").Contains("mpserror"))
                                                              {
                                                                  if (!trigger.PortSeverShortCircuitEvent || !messageString.ToLower().Replace(" ", "").Contains("severeshortcircuit"))
                                                                  {
                                                                      if (!trigger.PortThermalShutdownEvent || !messageString.ToLower().Replace(" ", "").Contains("thermalshutdown"))
                                                                      {
                                                                          if (!trigger.PortTemperatureLimitEvent || !messageString.ToLower().Replace(" ", "").Contains("temperaturelimit"))
                                                                          {
                                                                              if (!trigger.MainPowerOverloadEvent || !messageString.ToLower().Replace(" ", "").Contains("poweroverload"))
                                                                              {
                                                                                  if (!trigger.PoeAutoCheckTimeoutEvent || !messageString.ToLower().Replace(" ", "").Contains("autochecktimeout"))
                                                                                  {
                                                                                      if (!trigger.PowerBudgetExceededEvent || !messageString.ToLower().Replace(" ", "").Contains("budgetexceeded"))
                                                                                      {
                                                                                          if (!trigger.PowerBudgetAttemptingRestoreEvent || !messageString.ToLower().Replace(" ", "").Contains("attempting"))
                                                                                          {
                                                                                              if (!trigger.PowerBudgetStoppedAttemptsToRestoreEvent || !messageString.ToLower().Replace(" ", "").Contains("stoppedattempts"))
                                                                                              {
                                                                                                  if (!trigger.PowerBudgetUnderSafeLevelsEvent || !messageString.ToLower().Replace(" ", "").Contains("undersafelevels"))
                                                                                                  {
                                                                                                      if (!trigger.PseOverloadEvent || !messageString.ToLower().Replace(" ", "").Contains("pseoverload"))
                                                                                                      {
                                                                                                          if (!trigger.TrafficDetectedEvent || !messageString.ToLower().Replace(" ", "").Contains("trafficdetected"))
                                                                                                          {
                                                                                                              // Reached only when no earlier enabled event
                                                                                                              // matched. A trigger that has only text conditions
                                                                                                              // returns false here and is left for tier three.
                                                                                                              return trigger.LossOfTrafficDetectedEvent && messageString.ToLower().Replace(" ", "").Contains("lossoftrafficdetected");
                                                                                                          }
                                                                                                      }
                                                                                                  }
                                                                                              }
                                                                                          }
                                                                                      }
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                  }
                                                              }
                                                          }
                                                      }
                                                  }
                                              }
                                          }
                                      }
                                  }
                              }
                          }
                      }
                      // Reached when any enabled event other than the last found its keyword.
                      return true;
                  }).ToList();
                    // If at least one trigger matched on events, only those fire; text triggers
                    // are tried only when this tier is empty.
                    if (firingTriggers.Count > 0)
                    {
                        foreach (AlertTrigger alertTrigger in firingTriggers)
                        {
                            newAlert = new Alert();
                            newAlert.Date = DateTime.Now;
                            newAlert.Device = sourceString;
                            newAlert.IsPending = true;
                            newAlert.TriggerName = alertTrigger.AlertName;
                            newAlert.Description = "Message Received:" + "\r\n\n" + "Trigger Name: " + alertTrigger.AlertName + "\r\n" + "Device Source: " + sourceString + "\r\n" + "IPAddress Source: " + sourceAddress + "\r\n" + "Message Content:" + messageString;
                            PushAlert(newAlert);
                            UpdateIconStatus(IconStatus.PendingAlert, sourceString);
                            this.LogEvent(newAlert);
                        }
                        return;
                    }
                    else
                    {
                        // Finally find remaining triggers that have only text triggers
                        firingTriggers = matchingTriggers.Where(trigger => (trigger.TextTriggersList != null && trigger.TextTriggersList.Any(txt => (messageString.Contains(txt))))).ToList();
                        // Text triggers are case-sensitive substring tests on messageString,
                        // unlike the keyword tests above. Example: "Fan" matches "Fan failed" but
                        // not "fan failed". A trigger that has both events and text can fire here
                        // by text, once tier two found nothing.
                        if (firingTriggers.Count > 0)
                        {
                            foreach (AlertTrigger alertTrigger in firingTriggers)
                            {
                                newAlert = new Alert();
                                newAlert.Date = DateTime.Now;
                                newAlert.Device = sourceString;
                                newAlert.IsPending = true;
                                newAlert.TriggerName = alertTrigger.AlertName;
                                newAlert.Description = "Message Received:" + "\r\n\n" + "Trigger Name: " + alertTrigger.AlertName + "\r\n" + "Device Source: " + sourceString + "\r\n" + "IPAddress Source: " + sourceAddress + "\r\n" + "Message Content:" + messageString;
                                PushAlert(newAlert);
                                UpdateIconStatus(IconStatus.PendingAlert, sourceString);
                                this.LogEvent(newAlert);
                            }
                            return;
                        }
                    }
                }
                // Reached when no tier fired. The message is logged as a plain event, and unlike
                // the no-trigger case above no LookAhead check is made.
                this.LogEvent(PotentialAlert);
            }
        }

        /// <summary>
        /// Makes a new alert known to the user and records it as pending. PendingAlerts always
        /// receives it. The Alerts view list also receives it while that page is current; otherwise
        /// the pending flag, the count text and the console flag are set, so PendingAlertCount is
        /// not refreshed while the Alerts page is shown.
        /// </summary>
        private void PushAlert(Alert newAlert)
        {
            // Send alert email
            if (EmailConfig.IsAlertEmail)
            {
                // Only the alert's Description text is passed to SendEmail.
                SendEmail(newAlert.Description);
            }

            // Alert User If Closed
            if (!MainNavWindow.IsActive)
            {
                // The balloon notification appears only when the main window is hidden. A visible
                // window that is not active is only flashed.
                if (MainNavWindow.Visibility == Visibility.Hidden)
                {
                    MainNavWindow.ShowNotification("New Alert", "NetObserver has new pending alerts!", System.Windows.Forms.ToolTipIcon.Warning);
                }
                // Flashing happens for both the hidden and the inactive-but-visible cases.
                MainNavWindow.FlashWindow(uint.MaxValue);
            }

            // Add new alert to pending alerts
            PendingAlerts.Add(newAlert);

            // If currently shown, add to view
            if (currentPage == typeof(Alerts))
            {
                ((AlertsViewModel)PageCollection.AlertsView.DataContext).PendingAlerts.Add(newAlert);
            }
            else
            {
                // Mark alerts as pending
                IsPendingAlerts = true;

                // Update the number of pending alerts
                PendingAlertCount = PendingAlerts.Count.ToString();

                // Push alert message to Alerts view
                PushAlertConsole = true;
            }
        }

        /// <summary>
        /// Turns an alert or message into a LogObject, appends it to Log, and places it in
        /// SortedLog and the Log page list according to LogFilters and LogSorting. Entries for
        /// alerts carry no IPAddress or DeviceName; their Description combines the trigger name
        /// with the alert text. Every call adds to Log, even when the entry is then hidden by
        /// filters or sorting.
        /// </summary>
        private void LogEvent(Object eventToLog)
        {
            LogObject newLogObj = new LogObject();
            if (eventToLog is Alert)
            {
                // An alert's Date is the time ManageAlert or the ping path created it.
                newLogObj.Date = (eventToLog as Alert).Date;
                newLogObj.LogObjectType = "Alert";
                newLogObj.Description = "Active alert for trigger: " + (eventToLog as Alert).TriggerName + " | Alert Description: " + (eventToLog as Alert).Description;
            }
            else if (eventToLog is snmp)
            {
                newLogObj.Date = (eventToLog as snmp).Date;
                newLogObj.LogObjectType = "SNMP";
                // Message entries keep the sender's address and the resolved name in separate
                // fields, and their Description is the message text.
                newLogObj.IPAddress = (eventToLog as snmp).Source;
                newLogObj.DeviceName = (eventToLog as snmp).SourceName;
                newLogObj.Description = (eventToLog as snmp).Description;
            }
            else if (eventToLog is tcp)
            {
                newLogObj.Date = (eventToLog as tcp).Date;
                newLogObj.LogObjectType = "TCP";
                newLogObj.IPAddress = (eventToLog as tcp).Source;
                newLogObj.DeviceName = (eventToLog as tcp).SourceName;
                newLogObj.Description = (eventToLog as tcp).Description;
            }
            else if (eventToLog is udp)
            {
                newLogObj.Date = (eventToLog as udp).Date;
                newLogObj.LogObjectType = "UDP";
                newLogObj.IPAddress = (eventToLog as udp).Source;
                newLogObj.DeviceName = (eventToLog as udp).SourceName;
                newLogObj.Description = (eventToLog as udp).Description;
            }
            else if (eventToLog is syslog)
            {
                newLogObj.Date = (eventToLog as syslog).Date;
                newLogObj.LogObjectType = "Syslog";
                newLogObj.IPAddress = (eventToLog as syslog).Source;
                newLogObj.DeviceName = (eventToLog as syslog).SourceName;
                newLogObj.Description = (eventToLog as syslog).Description;
            }

            // Add object to log
            Log.Add(newLogObj);

            // With log filters stored, the entry goes on only if SortLog keeps it; it is taken out
            // of SortedLog again and placed below like any other entry.
            if (LogFilters.Count > 0)
            {
                // If Remove finds nothing, the filters rejected the entry. It then stays in Log
                // but is not placed in SortedLog or on the Log page.
                SortLog();
                if (!SortedLog.Remove(newLogObj))
                {
                    return;
                }
            }

            // Time-date sorting applies a device test and then a range test before the entry is
            // placed.
            if (LogSorting.IsSortTimeDate)
            {
                // Both bounds drop the seconds. Example: with an end time of 17:45, an entry
                // stamped 17:45:30 on the end day falls after toDate and is left out, while a
                // start time of 08:30 includes an entry at 08:30:00.
                DateTime fromDate = new DateTime(LogSorting.StartDate.Year, LogSorting.StartDate.Month, LogSorting.StartDate.Day, LogSorting.StartHour, LogSorting.StartMinute, 0);
                DateTime toDate = new DateTime(LogSorting.EndDate.Year, LogSorting.EndDate.Month, LogSorting.EndDate.Day, LogSorting.EndHour, LogSorting.EndMinute, 0);

                // The device test is a case-sensitive substring search in Description, not a
                // comparison with DeviceName. So an alert whose text mentions the device passes
                // too.
                if (!newLogObj.Description.Contains(LogSorting.Device))
                {
                    return;
                }

                // Both bounds are inclusive.
                if (DateTime.Compare(newLogObj.Date, fromDate) >= 0 && DateTime.Compare(newLogObj.Date, toDate) <= 0)
                {
                    if (LogSorting.SelectedOrder != "Earliest First")
                    {
                        // As in the NetStat view, "Earliest First" appends and other orders
                        // insert at index 0. The Log page list is kept in the same order as SortedLog.
                        SortedLog.Insert(0, newLogObj);
                        // The Log page keeps its own list, which is updated only while that page
                        // is current.
                        if (currentPage == typeof(Log))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ((LogViewModel)PageCollection.LogView.DataContext).LogList.Insert(0, newLogObj);
                            });
                        }
                    }
                    else
                    {
                        // With "Earliest First" the entry goes at the end of SortedLog.
                        SortedLog.Add(newLogObj);
                        if (currentPage == typeof(Log))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ((LogViewModel)PageCollection.LogView.DataContext).LogList.Add(newLogObj);
                            });
                        }
                    }
                }
            }
            else
            {
                // Add to log
                SortedLog.Insert(0, newLogObj);
                // Without time sorting, new entries go first, whatever SelectedOrder says.
                if (currentPage == typeof(Log))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ((LogViewModel)PageCollection.LogView.DataContext).LogList.Insert(0, newLogObj);
                    });
                }
            }
        }

        /// <summary>
        /// Finds the local IPv4 address the system would use to reach an outside host. Connecting a
        /// datagram socket sends no packet; it only makes the operating system choose a route and
        /// bind a local endpoint, which is then read back.
        /// </summary>
        private IPAddress GetLocalAddress()
        {

            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                // Exceptions from Connect are not caught here and pass to the caller.
                socket.Connect("8.8.8.8", 65530);
                IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                // The using block closes the socket once the address has been read.
                return endPoint.Address;
            }
        }

        /// <summary>
        /// Returns true when the text holds any look-ahead keyword after lowercasing and removing
        /// spaces. For example, "High Packet Loss" becomes "highpacketloss" and matches.
        /// ManageAlert calls it for messages that no trigger applies to, and a match sets the
        /// device's icon to LookAhead.
        /// </summary>
        public bool MatchForLookAhead(string message)
        {
            // The singular keyword also matches text containing "undersafelevels".
            if (message.ToLower().Replace(" ", "").Contains("undersafelevel"))
            {
                return true;
            }
            else if (message.ToLower().Replace(" ", "").Contains("trafficdetected"))
            {
                return true;
            }
            else if (message.ToLower().Replace(" ", "").Contains("lossoftrafficdetected"))
            {
                return true;
            }
            else if (message.ToLower().Replace(" ", "").Contains("powersurge"))
            {
                return true;
            }
            else if (message.ToLower().Replace(" ", "").Contains("powerdrop"))
            {
                return true;
            }
            else if (message.ToLower().Replace(" ", "").Contains("highpacketloss"))
            {
                return true;
            }
            else if (message.ToLower().Replace(" ", "").Contains("packetlossnormal"))
            {
                return true;
            }
            // Text containing none of the keywords leaves the icon status unchanged.
            return false;
        }

        /// <summary>
        /// Sets the status of every icon whose DeviceName equals the given name, on the Mapping or
        /// NetworkTopology page. On any other page this call changes nothing.
        /// </summary>
        public void UpdateIconStatus(IconStatus newStatus, string DeviceName)
        {
            if (currentPage == typeof(Mapping))
            {
                // Invoke runs the update on the UI thread and waits for it. A caller already on
                // the UI thread has it run at once.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Check if device is in unplaced icon list
                    foreach (IconData UnplacedIcon in ((MappingViewModel)PageCollection.MappingView.DataContext).UnplacedIconList)
                    {
                        // The name match is exact and case-sensitive, and every icon with that
                        // name is updated, in both lists.
                        if (UnplacedIcon.DeviceName == DeviceName)
                        {
                            UnplacedIcon.DeviceStatus = newStatus;
                        }
                    }

                    // Check if device is in placed icon list
                    foreach (IconData PlacedIcon in ((MappingViewModel)PageCollection.MappingView.DataContext).PlacedIcons)
                    {
                        if (PlacedIcon.DeviceName == DeviceName)
                        {
                            // RefreshIcons below runs once, after both lists have been updated.
                            PlacedIcon.DeviceStatus = newStatus;
                        }
                    }

                    ((MappingViewModel)PageCollection.MappingView.DataContext).RefreshIcons();
                });
            }
            else if (currentPage == typeof(NetworkTopology))
            {
                // Same update as for Mapping, applied to the connected icons and the main devices
                // of the topology view.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Check if device is in connected icon list
                    foreach (IconData ConnectedIcon in ((NetworkTopologyViewModel)PageCollection.NetworkTopologyView.DataContext).ConnectedIconList)
                    {
                        // Exact name match, as on the Mapping page.
                        if (ConnectedIcon.DeviceName == DeviceName)
                        {
                            ConnectedIcon.DeviceStatus = newStatus;
                        }
                    }

                    // Check if device is in main device list
                    foreach (IconData MainIcon in ((NetworkTopologyViewModel)PageCollection.NetworkTopologyView.DataContext).MainDevices)
                    {
                        if (MainIcon.DeviceName == DeviceName)
                        {
                            MainIcon.DeviceStatus = newStatus;
                        }
                    }

                    ((NetworkTopologyViewModel)PageCollection.NetworkTopologyView.DataContext).RefreshIcons();
                });
            }
        }

        /// <summary>
        /// Uses the same page rules, UI-thread dispatch and exact name matching as
        /// UpdateIconStatus, but stores newCount in the icons' Alerts field.
        /// </summary>
        public void UpdateIconAlertCount(int newCount, string DeviceName)
        {
            if (currentPage == typeof(Mapping))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Check if device is in unplaced icon list
                    foreach (IconData UnplacedIcon in ((MappingViewModel)PageCollection.MappingView.DataContext).UnplacedIconList)
                    {
                        if (UnplacedIcon.DeviceName == DeviceName)
                        {
                            // Alerts holds text, so the count is converted; for example 3 is
                            // stored as "3".
                            UnplacedIcon.Alerts = newCount.ToString();
                        }
                    }

                    // Check if device is in placed icon list
                    foreach (IconData PlacedIcon in ((MappingViewModel)PageCollection.MappingView.DataContext).PlacedIcons)
                    {
                        if (PlacedIcon.DeviceName == DeviceName)
                        {
                            PlacedIcon.Alerts = newCount.ToString();
                        }
                    }

                    ((MappingViewModel)PageCollection.MappingView.DataContext).RefreshIcons();
                });
            }
            else if (currentPage == typeof(NetworkTopology))
            {
                // On the topology page, the connected icons and the main devices both get the new
                // count.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Check if device is in connected icon list
                    foreach (IconData ConnectedIcon in ((NetworkTopologyViewModel)PageCollection.NetworkTopologyView.DataContext).ConnectedIconList)
                    {
                        if (ConnectedIcon.DeviceName == DeviceName)
                        {
                            ConnectedIcon.Alerts = newCount.ToString();
                        }
                    }

                    // Check if device is in main device list
                    foreach (IconData MainIcon in ((NetworkTopologyViewModel)PageCollection.NetworkTopologyView.DataContext).MainDevices)
                    {
                        if (MainIcon.DeviceName == DeviceName)
                        {
                            MainIcon.Alerts = newCount.ToString();
                        }
                    }

                    ((NetworkTopologyViewModel)PageCollection.NetworkTopologyView.DataContext).RefreshIcons();
                });
            }
        }
    }
}
