/*
 * Simulates device events on demand and builds the lists the NetStat page shows. SendFakeUDP and
 * SendFakeSyslog take the source from the selected device or the typed IP, and map the selected
 * event name to a fixed description. Each stores the record in its own master list and in AllList
 * and passes it to ManageAlert on the dispatcher. It then adds the record to the sorted lists and
 * the open NetStat view when the current filters and date range accept it. RespondToFreeRun reads
 * a device's Respond flag from FakePingList, and the two Refresh methods rebuild what NetStat
 * should display using the same device and date-range settings.
 */
using HealthMonitor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Threading;
using System.ServiceModel.Discovery;
using System.ComponentModel.Design;
using System.Web.UI;
using Microsoft.Win32;

namespace HealthMonitor
{
    partial class ApplicationViewModel : BaseViewModel
    {
        #region Free-run = Program

        /// <summary>
        /// Creates one simulated UDP event from the free-run settings and passes it through the
        /// same lists and alert handling as other events. Nothing is added when neither a device
        /// nor a parseable IP is given. Otherwise the event always reaches UdpList and AllList, but
        /// reaches SortedAllList, SortedUdpList and the open NetStat view only when the filter and
        /// date checks below let it through. The param argument is not read.
        /// </summary>
        public void SendFakeUDP(System.Object param)
        {
            // Use the last inserted device/IP address if there is something under FreeRunSelectedDevice. Otherwise use free run IP
            udp fakeUDP = new udp();
            // An empty or null device name makes the typed IP the source; any non-empty device
            // name takes priority even when an IP is also typed.
            if (String.IsNullOrEmpty(FreeRunSelectedDevice))
            {
                if (String.IsNullOrEmpty(FreeRunIP) || !System.Net.IPAddress.TryParse(FreeRunIP, out _))
                {
                    MessageBox.Show("Please select a device or enter a valid IP address for free run event triggers.", "FreeRun Program Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The validated text is stored as typed, and the device name for it comes from
                // GetDeviceFromIP.
                fakeUDP.Source = FreeRunIP;
                fakeUDP.SourceName = GetDeviceFromIP(FreeRunIP);
            }
            else
            {
                fakeUDP.SourceName = FreeRunSelectedDevice;
                // In this branch the address comes from GetIPFromDevice and is not checked with
                // TryParse.
                fakeUDP.Source = GetIPFromDevice(FreeRunSelectedDevice);
            }

            // Local creation time; IsInNetStatRange below and the range test in
            // RefreshNetStatAllList both compare against this stamp.
            fakeUDP.Date = DateTime.Now;

            // Spaces are removed before matching, so a display name such as "Cold Start Event"
            // matches "ColdStartEvent". The comparison is still case-sensitive, so "cold start
            // event" falls through to the default branch.
            switch (SelectedFreeRunEvent.Replace(" ", ""))
            {
                // Each case sets a fixed description, and where a single port is named it is port
                // 1; SendFakeSyslog holds the same table.
                case "ColdStartEvent":
                    fakeUDP.Description = "Cold start";
                    break;
                case "WarmStartEvent":
                    fakeUDP.Description = "Warm start";
                    break;
                case "LinkUpEvent":
                    fakeUDP.Description = "Link_up Port 1";
                    break;
                case "LinkDownEvent":
                    fakeUDP.Description = "Link_down Port 1";
                    break;
                case "AuthenticationFailureEvent":
                    fakeUDP.Description = "Authentication Failure";
                    break;
                case "PoeOnEvent":
                    fakeUDP.Description = "PoE_On Port 1";
                    break;
                case "PoeOffEvent":
                    fakeUDP.Description = "PoE_Off Port 1";
                    break;
                case "SecurPortEvent":
                    fakeUDP.Description = "SecurPort Tx/Rx Disabled port 1";
                    break;
                case "PortOverloadEvent":
                    fakeUDP.Description = "E0: Port Overload (ICUT) Event on port 1";
                    break;
                case "PortShortCircuitEvent":
                    fakeUDP.Description = "E1: Port Short Circuit Limit (ILIM) event on port 1";
                    break;
                case "PortMPSErrorEvent":
                    fakeUDP.Description = "E2: Port MPS Error (DC Disconnect) on port 1";
                    break;
                case "PortSevereShortCircuitEvent":
                    fakeUDP.Description = "E3: Port Severe Short Circuit Event on port 1";
                    break;
                case "PortThermalShutdownEvent":
                    fakeUDP.Description = "E4: Port Thermal Shutdown Event on port 1";
                    break;
                case "PortTemperatureLimitEvent":
                    fakeUDP.Description = "E5: Port Temperature Limit on port 1";
                    break;
                case "MainPowerOverloadEvent":
                    fakeUDP.Description = "E6: Main Power overload event on port 1";
                    break;
                case "PoeAutoCheckTimeoutEvent":
                    fakeUDP.Description = "E7: PoE Auto Check Timeout Event port 1";
                    break;
                case "PowerBudgetExceededEvent":
                    fakeUDP.Description = "Power Budget: Budget Exceeded disabled port 1";
                    break;
                case "PowerBudgetAttemptingRestoreEvent":
                    fakeUDP.Description = "Power Budget: Attempting to restore disabled ports";
                    break;
                case "PowerBudgetStoppedAttemptsToRestoreEvent":
                    fakeUDP.Description = "Power Budget: Stopped attempts to restore disabled ports";
                    break;
                case "PowerBudgetUnderSafeLevelsEvent":
                    fakeUDP.Description = "Power Budget: Budget under safe levels, reenabled port 1";
                    break;
                case "PseOverloadEvent":
                    fakeUDP.Description = "Pse Overload: Disabled port 1";
                    break;
                case "TrafficDetectedEvent":
                    fakeUDP.Description = "Traffic Detected port 1";
                    break;
                case "LossOfTrafficDetectedEvent":
                    fakeUDP.Description = "Loss of traffic detected port 1";
                    break;
                // An unrecognised event name leaves an empty description instead of failing, so
                // the event is still stored, alerted and filtered.
                default:
                    fakeUDP.Description = "";
                    break;
            }
            
            
            // Every simulated event carries this same raw text whatever event was chosen, so the
            // content filter below gives the same answer for all of them. An include filter with
            // argument "simulation" accepts each one, and an exclude filter with that argument
            // rejects each one.
            fakeUDP.RawMsg = Encoding.UTF8.GetBytes("This message has been generated by the simulation feature of NetObserver, Free-run version.\r\n" + "This event should not be used for system diagnosis");

            // The event joins the UDP master list before any alert or NetStat handling, so it is
            // kept even when every filter below rejects it.
            UdpList.Add(fakeUDP);

            // ManageAlert runs on the application's dispatcher thread, and Invoke waits for it to
            // return, so alert handling for this event is finished before the AllList entry is
            // made.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.ManageAlert(fakeUDP);
            }));

            // The combined record wraps the UDP event; the filters below read SourceName, Source,
            // RawMsg and Date from this wrapper.
            all fakeAll = new all(fakeUDP);
            // AllList receives the event whatever the filters say; RefreshNetStatAllList returns
            // this list directly when neither filters nor date sorting are set.
            AllList.Add(fakeAll);

            // With no filters the event goes to the branch at the end, which checks only the date
            // settings.
            if (NetStatFilters.Count > 0)
            {
                // Filters are tried in list order and act as alternatives. The first one that
                // accepts the event adds it and stops the loop, and a filter that rejects it
                // passes to the next. A FilterBy value matching none of the three kinds is
                // ignored. If no filter accepts, the event stays only in UdpList and AllList.
                foreach(Filter filter in NetStatFilters)
                {
                    // Compared after lowering only, so "DeviceName" selects this branch but
                    // "Device Name" does not; the IP branch below also removes spaces.
                    if (filter.FilterBy.ToLower() == "devicename")
                    {
                        // Comparing the match with the include flag lets one test serve both
                        // methods. With Argument "SW1": Method "Include" and SourceName "SW1"
                        // gives true == true and is accepted; Method "Exclude" and SourceName
                        // "SW2" gives false == false and is accepted; Method "Exclude" and
                        // SourceName "SW1" gives true == false and is rejected. Any method other
                        // than "include" behaves as exclude, and names must match exactly, case
                        // included.
                        if ((fakeAll.SourceName == filter.Argument) == (filter.Method.ToLower() == "include"))
                        {
                            // Date sorting decides both whether the range applies and where the
                            // event goes; without it the event always goes to index 0.
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                // A date outside the NetStat range ends the whole loop, not
                                // just this filter, so later filters are never tried for this
                                // event. Both ends are inclusive here.
                                if (!IsInNetStatRange(fakeAll.Date))
                                {
                                    break;
                                }
                                else
                                {
                                    // With "Earliest First" the event is appended to the end, any
                                    // other order puts it at index 0. The sorted list, the UDP list
                                    // and the open view are all updated the same way, so they stay
                                    // in the same order.
                                    if(NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        // Date is the current time, so at index 0 the event stays
                                        // at the newest end of a latest-first list, as long as
                                        // that list holds no later stamp.
                                        SortedAllList.Insert(0, fakeAll);
                        
                                        SortedUdpList.Insert(0, fakeUDP);

                                        // The view's lists are touched only while NetStat is the
                                        // current page; the two sorted lists above are updated
                                        // either way.
                                        if (this.currentPage == typeof(NetStat))
                                        {

                                            // The view model's lists are changed on the dispatcher
                                            // thread, and Invoke blocks this method until both
                                            // inserts are done, so the UDP and combined view lists
                                            // change together.
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Insert(0, fakeUDP);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        // Appending keeps an Earliest First list ascending for the
                                        // same reason, since the new stamp is the current time.
                                        SortedAllList.Add(fakeAll);

                                        SortedUdpList.Add(fakeUDP);

                                        if (this.currentPage == typeof(NetStat))
                                        {

                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Add(fakeUDP);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(fakeAll);
                                            }));
                                        }
                                    }
                                    // This break after a successful insert keeps an event that
                                    // several filters accept from being added more than once.
                                    break;
                                }
                                
                            }
                            else
                            {
                                // Without date sorting the order setting is not read, and the
                                // event is placed at index 0 of both sorted lists and the view.
                                SortedAllList.Insert(0 , fakeAll);
                                
                                SortedUdpList.Insert(0, fakeUDP);

                                if (this.currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Insert(0, fakeUDP);
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                    }));
                                }
                                break;

                            }


                        }
                        
                    }
                    else if (filter.FilterBy.Replace(" ", "").ToLower() == "ipaddress")
                    {
                        if ((fakeAll.Source == filter.Argument) == (filter.Method.ToLower() == "include"))
                        {
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                // An event outside the range ends the loop here too, so no later
                                // filter can add it.
                                if (!IsInNetStatRange(fakeAll.Date))
                                {
                                    break;
                                }
                                else
                                {
                                    if(NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        SortedAllList.Insert(0 , fakeAll);
                        
                                        SortedUdpList.Insert(0, fakeUDP);

                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Insert(0, fakeUDP);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        // Same append rule as the device-name branch; only the
                                        // test that accepted the event differs.
                                        SortedAllList.Add(fakeAll);

                                        SortedUdpList.Add(fakeUDP);

                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Add(fakeUDP);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(fakeAll);
                                            }));
                                        }
                                    }
                                    break;
                                }
                                
                            }
                            else
                            {
                                SortedAllList.Insert(0 , fakeAll);
                                
                                SortedUdpList.Insert(0, fakeUDP);

                                if (this.currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Insert(0, fakeUDP);
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                    }));
                                }
                                break;

                            }


                        }
                    }
                    else if (filter.FilterBy.ToLower() == "content")
                    {
                        // The raw bytes are decoded as UTF-8 and both sides are lowered, so this
                        // is a case-insensitive substring test. An empty Argument is contained in
                        // every message, so "include" with an empty argument accepts each event
                        // and "exclude" rejects each one.
                        if ((Encoding.UTF8.GetString(fakeAll.RawMsg, 0, fakeAll.RawMsg.Length).ToLower().Contains(filter.Argument.ToLower())) == (filter.Method.ToLower() == "include"))
                        {
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                // The date range applies to content matches as well, and an
                                // out-of-range date ends the loop.
                                if (!IsInNetStatRange(fakeAll.Date))
                                {
                                    break;
                                }
                                else
                                {
                                    if(NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        SortedAllList.Insert(0 , fakeAll);
                        
                                        SortedUdpList.Insert(0, fakeUDP);

                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Insert(0, fakeUDP);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Add(fakeAll);

                                        SortedUdpList.Add(fakeUDP);

                                        if (this.currentPage == typeof(NetStat))
                                        {

                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Add(fakeUDP);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(fakeAll);
                                            }));
                                        }
                                    }
                                    break;
                                }
                                
                            }
                            else
                            {
                                // As in the other branches, no date sorting means index 0
                                // regardless of the selected order.
                                SortedAllList.Insert(0 , fakeAll);
                                
                                SortedUdpList.Insert(0, fakeUDP);

                                if (this.currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Insert(0, fakeUDP);
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                    }));
                                }
                                break;

                            }


                        }
                    }

                }
            }

            else
            {
                // With no filters and date sorting on, the event enters the sorted lists only when
                // IsInNetStatRange accepts its date; out of range, it stays only in the master
                // lists.
                if (NetStatSorting.IsSortTimeDate)
                {
                    if (IsInNetStatRange(fakeAll.Date))
                    {
                        // "Earliest First" appends, and any other order value inserts at index 0,
                        // as in the filtered branches.
                        if (NetStatSorting.SelectedOrder != "Earliest First")
                        {
                            SortedAllList.Insert(0, fakeAll);

                            SortedUdpList.Insert(0, fakeUDP);
                            
                            if(this.currentPage == typeof(NetStat))
                            {
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Insert(0, fakeUDP);
                                    ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                }));
                            }
                        }
                        else
                        {
                            SortedAllList.Add(fakeAll);

                            SortedUdpList.Add(fakeUDP);
                    
                            if (this.currentPage == typeof(NetStat))
                            {

                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Add(fakeUDP);
                                    ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(fakeAll);
                                }));
                            }
                        }
                    }
                }
                else
                {
                    
                    // With neither filters nor date sorting, the sorted lists are left alone.
                    // RefreshNetStatAllList then returns AllList itself, which already holds the
                    // event, so only the open view needs the new row at index 0.
                    if (this.currentPage == typeof(NetStat))
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).UDPList.Insert(0, fakeUDP);
                            ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a simulated syslog event the same way SendFakeUDP builds a UDP one, with the same
        /// source rules, description table and filter checks. The record goes to SyslogList,
        /// SortedSyslogList and the view's SyslogList in place of the UDP lists, while AllList and
        /// SortedAllList are shared with the UDP path. The param argument is not read.
        /// </summary>
        public void SendFakeSyslog(System.Object param)
        {
            // Use the last inserted device/IP address if there is something under FreeRunSelectedDevice. Otherwise use free run IP
            syslog fakeSyslog = new syslog();
            // Same source priority as the UDP path: a non-empty selected device wins over the
            // typed IP.
            if (String.IsNullOrEmpty(FreeRunSelectedDevice))
            {
                // Empty or unparsable IP text shows the error and returns before any list changes.
                if (String.IsNullOrEmpty(FreeRunIP) || !System.Net.IPAddress.TryParse(FreeRunIP, out _))
                {
                    MessageBox.Show("Please select a device or enter a valid IP address for free run event triggers.", "FreeRun Program Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                fakeSyslog.Source = FreeRunIP;
                fakeSyslog.SourceName = GetDeviceFromIP(FreeRunIP);
            }
            else
            {
                fakeSyslog.SourceName = FreeRunSelectedDevice;
                // GetIPFromDevice supplies the address here, and TryParse does not check it.
                fakeSyslog.Source = GetIPFromDevice(FreeRunSelectedDevice);
            }

            fakeSyslog.Date = DateTime.Now;

            // Same mapping as in SendFakeUDP, including the case-sensitive match after spaces are
            // removed; an event name added there and not here gets an empty description on this
            // path.
            switch (SelectedFreeRunEvent.Replace(" ", ""))
            {
                case "ColdStartEvent":
                    fakeSyslog.Description = "Cold start";
                    break;
                case "WarmStartEvent":
                    fakeSyslog.Description = "Warm start";
                    break;
                case "LinkUpEvent":
                    fakeSyslog.Description = "Link_up Port 1";
                    break;
                case "LinkDownEvent":
                    fakeSyslog.Description = "Link_down Port 1";
                    break;
                case "AuthenticationFailureEvent":
                    fakeSyslog.Description = "Authentication Failure";
                    break;
                case "PoeOnEvent":
                    fakeSyslog.Description = "PoE_On Port 1";
                    break;

                case "PoeOffEvent":
                    fakeSyslog.Description = "PoE_Off Port 1";
                    break;

                case "SecurPortEvent":
                    fakeSyslog.Description = "SecurPort Tx/Rx Disabled port 1";
                    break;
                case "PortOverloadEvent":
                    fakeSyslog.Description = "E0: Port Overload (ICUT) Event on port 1";
                    break;
                case "PortShortCircuitEvent":
                    fakeSyslog.Description = "E1: Port Short Circuit Limit (ILIM) event on port 1";
                    break;
                case "PortMPSErrorEvent":
                    fakeSyslog.Description = "E2: Port MPS Error (DC Disconnect) on port 1";
                    break;
                case "PortSevereShortCircuitEvent":
                    fakeSyslog.Description = "E3: Port Severe Short Circuit Event on port 1";
                    break;
                case "PortThermalShutdownEvent":
                    fakeSyslog.Description = "E4: Port Thermal Shutdown Event on port 1";
                    break;
                case "PortTemperatureLimitEvent":
                    fakeSyslog.Description = "E5: Port Temperature Limit on port 1";
                    break;
                case "MainPowerOverloadEvent":
                    fakeSyslog.Description = "E6: Main Power overload event on port 1";
                    break;
                case "PoeAutoCheckTimeoutEvent":
                    fakeSyslog.Description = "E7: PoE Auto Check Timeout Event port 1";
                    break;
                case "PowerBudgetExceededEvent":
                    fakeSyslog.Description = "Power Budget: Budget Exceeded disabled port 1";
                    break;
                case "PowerBudgetAttemptingRestoreEvent":
                    fakeSyslog.Description = "Power Budget: Attempting to restore disabled ports";
                    break;
                case "PowerBudgetStoppedAttemptsToRestoreEvent":
                    fakeSyslog.Description = "Power Budget: Stopped attempts to restore disabled ports";
                    break;
                case "PowerBudgetUnderSafeLevelsEvent":
                    fakeSyslog.Description = "Power Budget: Budget under safe levels, reenabled port 1";
                    break;
                case "PseOverloadEvent":
                    fakeSyslog.Description = "Pse Overload: Disabled port 1";
                    break;
                case "TrafficDetectedEvent":
                    fakeSyslog.Description = "Traffic Detected port 1";
                    break;
                case "LossOfTrafficDetectedEvent":
                    fakeSyslog.Description = "Loss of traffic detected port 1";
                    break;
                // Unknown names give an empty description, and the event is still stored and
                // passed on.
                default:
                    fakeSyslog.Description = "";
                    break;
            }
            
            // The fixed raw text means a content filter accepts or rejects every simulated syslog
            // event alike.
            fakeSyslog.RawMsg = Encoding.UTF8.GetBytes("This message has been generated by the simulation feature of NetObserver, Free-run version.\r\n" + "This event should not be used for system diagnosis");

            // Stored in the syslog master list before alerts and filtering, so a rejected event is
            // still kept there.
            SyslogList.Add(fakeSyslog);

            // ManageAlert receives the syslog record on the dispatcher thread, and Invoke waits
            // for it to finish before AllList is updated.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.ManageAlert(fakeSyslog);
            }));

            // The filters test this wrapper, and the combined lists receive it.
            all fakeAll = new all(fakeSyslog);
            AllList.Add(fakeAll);

            if (NetStatFilters.Count > 0)
            {

                // The first accepting filter wins and ends the loop, while rejecting filters pass
                // on to the next, as in SendFakeUDP.
                foreach (Filter filter in NetStatFilters)
                {
                    if (filter.FilterBy.ToLower() == "devicename")
                    {
                        // Exact, case-sensitive name test combined with the include flag. For
                        // example, Method "Exclude", Argument "SW1" and SourceName "SW1" give true
                        // == false, so this filter rejects the event and the loop moves on.
                        if ((fakeAll.SourceName == filter.Argument) == (filter.Method.ToLower() == "include"))
                        {
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                // An out-of-range date ends the loop without adding the event
                                // anywhere beyond the master lists.
                                if (!IsInNetStatRange(fakeAll.Date))
                                {
                                    break;
                                }
                                else
                                {
                                    // "Earliest First" appends the event, and any other order
                                    // puts it at index 0. The sorted, syslog and view lists are all
                                    // changed in the same way.
                                    if(NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        SortedAllList.Insert(0 , fakeAll);
                        
                                        SortedSyslogList.Insert(0, fakeSyslog);

                                        // The view is updated only while NetStat is showing.
                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Insert(0, fakeSyslog);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Add(fakeAll);

                                        SortedSyslogList.Add(fakeSyslog);

                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Add(fakeSyslog);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(fakeAll);
                                            }));
                                        }
                                    }
                                    // Stopping here adds the event once even when later filters
                                    // would also accept it.
                                    break;
                                }
                                
                            }
                            else
                            {
                                // No date sorting: index 0 regardless of order.
                                SortedAllList.Insert(0 , fakeAll);
                                
                                SortedSyslogList.Insert(0, fakeSyslog);

                                if (this.currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Insert(0, fakeSyslog);
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                    }));
                                }
                                break;
                            }


                        }
                    }
                    else if (filter.FilterBy.Replace(" ", "").ToLower() == "ipaddress")
                    {
                        // The IP text is compared as an exact string against Argument.
                        if ((fakeAll.Source == filter.Argument) == (filter.Method.ToLower() == "include"))
                        {
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                if (!IsInNetStatRange(fakeAll.Date))
                                {
                                    break;
                                }
                                else
                                {
                                    if(NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        SortedAllList.Insert(0 , fakeAll);
                        
                                        SortedSyslogList.Insert(0, fakeSyslog);

                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Insert(0, fakeSyslog);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Add(fakeAll);

                                        SortedSyslogList.Add(fakeSyslog);

                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Add(fakeSyslog);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(fakeAll);
                                            }));
                                        }
                                    }
                                    break;
                                }
                                
                            }
                            else
                            {
                                SortedAllList.Insert(0 , fakeAll);
                                
                                SortedSyslogList.Insert(0, fakeSyslog);

                                if (this.currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Insert(0, fakeSyslog);
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                    }));
                                }
                                break;

                            }


                        }
                    }
                    else if (filter.FilterBy.ToLower() == "content")
                    {
                        // Every simulated syslog event has the same raw text, so this test has the
                        // same outcome for each one under a given filter.
                        if ((Encoding.UTF8.GetString(fakeAll.RawMsg, 0, fakeAll.RawMsg.Length).ToLower().Contains(filter.Argument.ToLower())) == (filter.Method.ToLower() == "include"))
                        {
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                if (!IsInNetStatRange(fakeAll.Date))
                                {
                                    break;
                                }
                                else
                                {
                                    if(NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        SortedAllList.Insert(0 , fakeAll);
                        
                                        SortedSyslogList.Insert(0, fakeSyslog);

                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Insert(0, fakeSyslog);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Add(fakeAll);

                                        SortedSyslogList.Add(fakeSyslog);

                                        if (this.currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Add(fakeSyslog);
                                                ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(fakeAll);
                                            }));
                                        }
                                    }
                                    break;
                                }
                                
                            }
                            else
                            {
                                SortedAllList.Insert(0 , fakeAll);
                                
                                SortedSyslogList.Insert(0, fakeSyslog);

                                if (this.currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Insert(0, fakeSyslog);
                                        ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                    }));
                                }
                                break;
                            }


                        }
                    }

                }
            }

            else
            {
                // With no filters, the date range alone decides whether the sorted lists and view
                // receive the event.
                if (NetStatSorting.IsSortTimeDate)
                {
                    if (IsInNetStatRange(fakeAll.Date))
                    {
                        if (NetStatSorting.SelectedOrder != "Earliest First")
                        {
                            SortedAllList.Insert(0, fakeAll);
            
                            SortedSyslogList.Insert(0, fakeSyslog);
                    
                            if (this.currentPage == typeof(NetStat))
                            {
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Insert(0, fakeSyslog);
                                    ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                                }));
                            }
                        }
                        else
                        {
                            SortedAllList.Add(fakeAll);

                            SortedSyslogList.Add(fakeSyslog);

                            if (this.currentPage == typeof(NetStat))
                            {
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Add(fakeSyslog);
                                    ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Add(fakeAll);
                                }));
                            }
                        }
                    }
                }
                else
                {
                    // With neither filters nor date sorting, only the open view gets the event at
                    // index 0; the master lists already hold it.
                    if (this.currentPage == typeof(NetStat))
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).SyslogList.Insert(0, fakeSyslog);
                            ((NetStatViewModel)this.PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll);
                        }));

                    }
                }
            }
                       

        }

        /// <summary>
        /// Returns true only when FakePingList exists and its first entry whose DeviceName equals
        /// device, case-sensitively, has Respond set to true. A missing list, no match, or a first
        /// match that does not respond all give false.
        /// </summary>
        public bool RespondToFreeRun(string device)
        {
            if (FakePingList is null)
            {
                return false;
            }
            else
            {
                // ToList collects every match into a new list, but only the first element is read
                // below.
                IList<FreeRunPingObject> matchingDevices = FakePingList.Where(fp => fp.DeviceName == device).ToList();
                
                if (matchingDevices.Count > 0)
                {
                    // Only the first match decides; a later entry with the same name and Respond
                    // set to true does not change the result.
                    if (matchingDevices[0].Respond == true)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the combined event list NetStat should show. With neither filters nor date
        /// sorting it returns AllList itself, and with filters but no date sorting it returns
        /// SortedAllList itself, so a caller that changes the result changes those lists. The
        /// filter rules are not evaluated here; their effect arrives through SortedAllList.
        /// </summary>
        public List<all> RefreshNetStatAllList()
        {
            // Either setting alone moves away from the plain master list: filters pick the sorted
            // list, and date sorting narrows and orders it.
            if(NetStatFilters.Count > 0 || NetStatSorting.IsSortTimeDate)
            {
                // This starts as a reference to AllList, or to SortedAllList, which SortNetStat
                // and the listeners fill with what the filters accept, when filters exist. Every
                // step below builds a new list with ToList, so neither is reordered or trimmed here.
                List<all> sortedAllList = NetStatFilters.Count > 0 ? SortedAllList : AllList;
                
                // The bounds use the date part of StartDate and EndDate plus the hour and minute
                // settings, with seconds fixed at zero. With start 08:30 and end 17:00, events at
                // 08:29:59 and at 17:00:45 both fall outside. Out-of-range hour or minute values
                // make the DateTime constructor throw ArgumentOutOfRangeException.
                DateTime startDate = new DateTime(NetStatSorting.StartDate.Year, NetStatSorting.StartDate.Month, NetStatSorting.StartDate.Day, NetStatSorting.StartHour, NetStatSorting.StartMinute, 00);
                DateTime endDate = new DateTime(NetStatSorting.EndDate.Year, NetStatSorting.EndDate.Month, NetStatSorting.EndDate.Day, NetStatSorting.EndHour, NetStatSorting.EndMinute, 00);


                // Date sorting narrows and orders the list further.
                if (NetStatSorting.IsSortTimeDate)
                {
                    // A Device of "" keeps all sources; any other value needs an exact,
                    // case-sensitive SourceName match.
                    if (!NetStatSorting.Device.Equals(""))
                        sortedAllList = sortedAllList.Where(msg => msg.SourceName.Equals(NetStatSorting.Device)).ToList();

                    // Both bounds are included, as in the Where that follows and in the live
                    // inserts: an event stamped exactly 08:30:00 is kept when the start is 08:30.
                    sortedAllList = sortedAllList.Where(date => (DateTime.Compare(date.Date, startDate) >= 0 && DateTime.Compare(date.Date, endDate) <= 0)).ToList();
                    // OrderBy and OrderByDescending are stable, so events with the same Date keep
                    // their relative order; any SelectedOrder other than "Earliest First" gives
                    // newest first.
                    if (NetStatSorting.SelectedOrder == "Earliest First")
                        sortedAllList = sortedAllList.OrderBy(x => x.Date).Where(date => (date.Date >= startDate && date.Date <= endDate)).ToList();
                    else
                        sortedAllList = sortedAllList.OrderByDescending(x => x.Date).Where(date => (date.Date >= startDate && date.Date <= endDate)).ToList();
                }

                
                

                // A new list when date sorting is on; otherwise the SortedAllList reference chosen
                // above, in its own order.
                return sortedAllList;
            }
            else
            {
                // The master list itself, in the order events were added.
                return AllList;
            }
        }

        /// <summary>
        /// Returns the SNMP list as NetStat should show it, with the same rules as
        /// RefreshNetStatAllList. Without filters or date sorting, the result is SNMPList itself.
        /// </summary>
        public List<snmp> RefreshNetStatSNMPList()
        {
            // With filters but no date sorting, SortedSnmpList is returned as is, in the order its
            // entries were added.
            if(NetStatFilters.Count > 0 || NetStatSorting.IsSortTimeDate)
            {
                // A reference to SNMPList, or to the filtered SortedSnmpList when filters exist.
                // Each later step builds a new list, so neither changes its order or contents.
                List<snmp> sortedSNMPList = NetStatFilters.Count > 0 ? SortedSnmpList : SNMPList;

                // Seconds are zero on both bounds, and the time parts of StartDate and EndDate are
                // not used, so an end of 17:00 leaves out an SNMP event stamped 17:00:30.
                DateTime startDate = new DateTime(NetStatSorting.StartDate.Year, NetStatSorting.StartDate.Month, NetStatSorting.StartDate.Day, NetStatSorting.StartHour, NetStatSorting.StartMinute, 00);
                DateTime endDate = new DateTime(NetStatSorting.EndDate.Year, NetStatSorting.EndDate.Month, NetStatSorting.EndDate.Day, NetStatSorting.EndHour, NetStatSorting.EndMinute, 00);
                

                if (NetStatSorting.IsSortTimeDate)
                {
                    // Device "" keeps all sources; any other value needs an exact, case-sensitive
                    // SourceName match.
                    if (!NetStatSorting.Device.Equals(""))
                        sortedSNMPList = sortedSNMPList.Where(msg => msg.SourceName.Equals(NetStatSorting.Device)).ToList();

                    // Both bounds are included here, as in the Where that follows.
                    sortedSNMPList = sortedSNMPList.Where(date => (DateTime.Compare(date.Date, startDate) >= 0 && DateTime.Compare(date.Date, endDate) <= 0)).ToList();
                    // Stable ordering keeps events with equal Date in their list order; any
                    // SelectedOrder other than "Earliest First" gives newest first.
                    if (NetStatSorting.SelectedOrder == "Earliest First")
                        sortedSNMPList = sortedSNMPList.OrderBy(x => x.Date).Where(date => (date.Date >= startDate && date.Date <= endDate)).ToList();
                    else
                        sortedSNMPList = sortedSNMPList.OrderByDescending(x => x.Date).Where(date => (date.Date >= startDate && date.Date <= endDate)).ToList();
                }


                // A new list when date sorting is on; otherwise the SortedSnmpList reference
                // itself.
                return sortedSNMPList;
            }
            else
            {
                // A caller that adds to or clears this result changes SNMPList.
                return SNMPList;
            }
        }

        #endregion
        

    }
}
