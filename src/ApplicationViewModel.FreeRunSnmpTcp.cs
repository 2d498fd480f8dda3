/*
 * Generates simulated SNMP and TCP events on demand and feeds them into the same lists that hold
 * received events. Each handler takes its source from the selected device or from a typed IP
 * address. It then maps the chosen event name to a fixed description and stamps the event with the
 * current time. The event goes to ManageAlert on the UI dispatcher and to the protocol list and
 * AllList, wrapped in an all entry. Depending on date sorting, the date range, the sort order and,
 * for TCP only, the NetStat filters, it is also placed in the sorted lists and, while the NetStat
 * page is current, in that page's view model lists.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.IO.Compression;

namespace HealthMonitor
{
    partial class ApplicationViewModel : BaseViewModel
    {
        #region snmpSimulationFreeRun
        /// <summary>
        /// Builds a simulated SNMP trap for the free-run device or IP, raises its alert and adds it
        /// to SNMPList and AllList. It also adds it to the sorted and NetStat lists when it falls
        /// inside the date range, or to the NetStat lists alone when date sorting is off. Unlike the
        /// TCP path, this path applies no NetStat filters.
        /// </summary>
        public void SendFakeSNMP(object param) {
            // The event is filled field by field below, and only after the source check passes. An
            // invalid input returns before anything is added to a list or any alert is raised.
            snmp fakeSNMP = new snmp();
            // Used only as the out target of TryParse. The parsed address is discarded, and Source
            // keeps the string exactly as the user typed it.
            IPAddress junk;
            // A selected device takes precedence. When FreeRunSelectedDevice is set, FreeRunIP is
            // ignored even if it also holds a value, and no IP format check is made on that
            // branch.
            if (String.IsNullOrEmpty(FreeRunSelectedDevice)) {
                // TryParse is a format check only and contacts nothing. It also accepts short IPv4
                // forms, so "10.1" passes and is stored unchanged as the source string.
                if (String.IsNullOrEmpty(FreeRunIP) || !IPAddress.TryParse(FreeRunIP, out junk)) {
                    MessageBox.Show("Please select a device or enter a valid IP address for free run event triggers.", "FreeRun Program Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Source is the typed text, and SourceName comes from a lookup of that text
                // through GetDeviceFromIP.
                fakeSNMP.Source = FreeRunIP;
                fakeSNMP.SourceName = GetDeviceFromIP(FreeRunIP);
            }
            else {
                // The reverse of the IP branch: the device name is taken as given, and Source
                // comes from GetIPFromDevice.
                fakeSNMP.SourceName = FreeRunSelectedDevice;
                fakeSNMP.Source = GetIPFromDevice(FreeRunSelectedDevice);
            }
            // Local time at creation. This is the value later tested by IsInNetStatRange, so a
            // generated event always carries the current time.
            fakeSNMP.Date = DateTime.Now;
            // Spaces are stripped before matching, so a display name such as "Cold Start Event"
            // becomes "ColdStartEvent". Matching stays case-sensitive, and SelectedFreeRunEvent
            // must not be null when this runs.
            switch (SelectedFreeRunEvent.Replace(" ", "")) {
                case "ColdStartEvent":
                    fakeSNMP.Description = "Cold start";
                    break;

                case "WarmStartEvent":
                    fakeSNMP.Description = "Warm start";
                    break;

                case "LinkUpEvent":
                    fakeSNMP.Description = "Link_up Port 1";
                    break;

                case "LinkDownEvent":
                    fakeSNMP.Description = "Link_down Port 1";
                    break;

                case "AuthenticationFailureEvent":
                    fakeSNMP.Description = "Authentication Failure";
                    break;

                case "PoeOnEvent":
                    fakeSNMP.Description = "PoE_On Port 1";
                    break;

                case "PoeOffEvent":
                    fakeSNMP.Description = "PoE_Off Port 1";
                    break;

                case "SecurPortEvent":
                    fakeSNMP.Description = "SecurPort Tx/Rx Disabled port 1";
                    break;

                case "PortOverloadEvent":
                    fakeSNMP.Description = "E0: Port Overload (ICUT) Event on port 1";
                    break;

                case "PortShortCircuitEvent":
                    fakeSNMP.Description = "E1: Port Short Circuit Limit (ILIM) event on port 1";
                    break;

                case "PortMPSErrorEvent":
                    fakeSNMP.Description = "E2: Port MPS Error (DC Disconnect) on port 1";
                    break;

                case "PortSevereShortCircuitEvent":
                    fakeSNMP.Description = "E3: Port Severe Short Circuit Event on port 1";
                    break;

                case "PortThermalShutdownEvent":
                    fakeSNMP.Description = "E4: Port Thermal Shutdown Event on port 1";
                    break;

                case "PortTemperatureLimitEvent":
                    fakeSNMP.Description = "E5: Port Temperature Limit on port 1";
                    break;

                case "MainPowerOverloadEvent":
                    fakeSNMP.Description = "E6: Main Power overload event on port 1";
                    break;

                case "PoeAutoCheckTimeoutEvent":
                    fakeSNMP.Description = "E7: PoE Auto Check Timeout Event port 1";
                    break;

                case "PowerBudgetExceededEvent":
                    fakeSNMP.Description = "Power Budget: Budget Exceeded disabled port 1";
                    break;

                case "PowerBudgetAttemptingRestoreEvent":
                    fakeSNMP.Description = "Power Budget: Attempting to restore disabled ports";
                    break;

                case "PowerBudgetStoppedAttemptsToRestoreEvent":
                    fakeSNMP.Description = "Power Budget: Stopped attempts to restore disabled ports";
                    break;

                case "PowerBudgetUnderSafeLevelsEvent":
                    fakeSNMP.Description = "Power Budget: Budget under safe levels, reenabled port 1";
                    break;

                case "PseOverloadEvent":
                    fakeSNMP.Description = "Pse Overload: Disabled port 1";
                    break;

                case "TrafficDetectedEvent":
                    fakeSNMP.Description = "Traffic Detected port 1";
                    break;

                case "LossOfTrafficDetectedEvent":
                    fakeSNMP.Description = "Loss of traffic detected port 1";
                    break;

                // Any name not listed above, including a different letter case, falls through to
                // an empty description. The event is still created and added to the lists.
                default:
                    fakeSNMP.Description = "";
                    break;
            }
            // For SNMP the raw message is simply the UTF-8 bytes of the description. An unknown
            // event name therefore gives an empty byte array.
            fakeSNMP.RawMsg = Encoding.UTF8.GetBytes(fakeSNMP.Description);
            // Invoke is synchronous, so ManageAlert finishes on the UI thread before the event is
            // added to SNMPList. This is the reverse of the TCP path, which adds to its list
            // before alerting.
            Application.Current.Dispatcher.Invoke(new System.Action(() => { ManageAlert(fakeSNMP); }));
            // SNMPList and AllList receive every valid generated event, whatever the sorting
            // settings.
            SNMPList.Add(fakeSNMP);
            // The combined entry is built from the SNMP event, and the later range test reads its
            // Date.
            all fakeAll = new all(fakeSNMP);
            AllList.Add(fakeAll);
            if (NetStatSorting.IsSortTimeDate) {
                // Both bounds are inclusive, so an event stamped exactly at the start or end of
                // the range is kept. An event outside the range goes only to AllList and is not shown.
                if (IsInNetStatRange(fakeAll.Date)) {
                    if (NetStatSorting.SelectedOrder != "Earliest First") {
                        // As the refresh orders the lists, "Earliest First" appends the new event
                        // and any other order inserts it at index 0. The sorted lists and the page
                        // lists are changed the same way, which keeps them in the same order.
                        SortedAllList.Insert(0, fakeAll);
                        SortedSnmpList.Insert(0, fakeSNMP);
                        // The NetStat page's own lists are touched only while that page is
                        // current. Other pages pick up the event from the sorted lists instead.
                        if (currentPage == typeof(NetStat)) {
                            // Each page list change goes through the dispatcher, so it runs on the
                            // thread that owns the view. The two Invoke calls are separate, so for
                            // a moment the page SNMPList holds the event while its AllList does
                            // not. The DataContext must be a NetStatViewModel, or the cast throws.
                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).SNMPList.Insert(0, fakeSNMP); }));
                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                        }
                    }
                    else {
                        SortedAllList.Add(fakeAll);
                        SortedSnmpList.Add(fakeSNMP);
                        if (currentPage == typeof(NetStat)) {
                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).SNMPList.Add(fakeSNMP); }));
                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(fakeAll); }));
                        }
                    }
                }
            }
            else {
                // With date sorting off, only the page lists get the new event, at index 0, so the
                // newest event shows first. SortedAllList and SortedSnmpList are left unchanged on
                // this branch.
                if (currentPage == typeof(NetStat)) {
                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).SNMPList.Insert(0, fakeSNMP); }));
                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                }
            }
        }
        #endregion
        #region tcpSimulationFreeRun
        /// <summary>
        /// Builds a simulated TCP event in the same way as SendFakeSNMP. Two things differ: it adds
        /// a fixed notice as the raw message, and it runs the event through the NetStat filters
        /// before placing it in the sorted and page lists.
        /// </summary>
        public void SendFakeTCP(object param) {
            tcp fakeTCP = new tcp();
            IPAddress junk;
            // Same source rules as the SNMP handler. A selected device wins over the typed IP, and
            // only the IP branch is validated.
            if (String.IsNullOrEmpty(FreeRunSelectedDevice)) {
                if (String.IsNullOrEmpty(FreeRunIP) || !IPAddress.TryParse(FreeRunIP, out junk)) {
                    MessageBox.Show("Please select a device or enter a valid IP address for free run event triggers.", "FreeRun Program Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                fakeTCP.Source = FreeRunIP;
                fakeTCP.SourceName = GetDeviceFromIP(FreeRunIP);
            }
            else {
                fakeTCP.SourceName = FreeRunSelectedDevice;
                fakeTCP.Source = GetIPFromDevice(FreeRunSelectedDevice);
            }
            // Local time at creation. The range checks below test this value through fakeAll.Date.
            fakeTCP.Date = DateTime.Now;
            // Same event-name table as the SNMP handler. It matches with spaces removed and is
            // case-sensitive, and any unknown name gives an empty description.
            switch (SelectedFreeRunEvent.Replace(" ", "")) {
                case "ColdStartEvent":
                    fakeTCP.Description = "Cold start";
                    break;

                case "WarmStartEvent":
                    fakeTCP.Description = "Warm start";
                    break;

                case "LinkUpEvent":
                    fakeTCP.Description = "Link_up Port 1";
                    break;

                case "LinkDownEvent":
                    fakeTCP.Description = "Link_down Port 1";
                    break;

                case "AuthenticationFailureEvent":
                    fakeTCP.Description = "Authentication Failure";
                    break;

                case "PoeOnEvent":
                    fakeTCP.Description = "PoE_On Port 1";
                    break;

                case "PoeOffEvent":
                    fakeTCP.Description = "PoE_Off Port 1";
                    break;

                case "SecurPortEvent":
                    fakeTCP.Description = "SecurPort Tx/Rx Disabled port 1";
                    break;

                case "PortOverloadEvent":
                    fakeTCP.Description = "E0: Port Overload (ICUT) Event on port 1";
                    break;

                case "PortShortCircuitEvent":
                    fakeTCP.Description = "E1: Port Short Circuit Limit (ILIM) event on port 1";
                    break;

                case "PortMPSErrorEvent":
                    fakeTCP.Description = "E2: Port MPS Error (DC Disconnect) on port 1";
                    break;

                case "PortSevereShortCircuitEvent":
                    fakeTCP.Description = "E3: Port Severe Short Circuit Event on port 1";
                    break;

                case "PortThermalShutdownEvent":
                    fakeTCP.Description = "E4: Port Thermal Shutdown Event on port 1";
                    break;

                case "PortTemperatureLimitEvent":
                    fakeTCP.Description = "E5: Port Temperature Limit on port 1";
                    break;

                case "MainPowerOverloadEvent":
                    fakeTCP.Description = "E6: Main Power overload event on port 1";
                    break;

                case "PoeAutoCheckTimeoutEvent":
                    fakeTCP.Description = "E7: PoE Auto Check Timeout Event port 1";
                    break;

                case "PowerBudgetExceededEvent":
                    fakeTCP.Description = "Power Budget: Budget Exceeded disabled port 1";
                    break;

                case "PowerBudgetAttemptingRestoreEvent":
                    fakeTCP.Description = "Power Budget: Attempting to restore disabled ports";
                    break;

                case "PowerBudgetStoppedAttemptsToRestoreEvent":
                    fakeTCP.Description = "Power Budget: Stopped attempts to restore disabled ports";
                    break;

                case "PowerBudgetUnderSafeLevelsEvent":
                    fakeTCP.Description = "Power Budget: Budget under safe levels, reenabled port 1";
                    break;

                case "PseOverloadEvent":
                    fakeTCP.Description = "Pse Overload: Disabled port 1";
                    break;

                case "TrafficDetectedEvent":
                    fakeTCP.Description = "Traffic Detected port 1";
                    break;

                case "LossOfTrafficDetectedEvent":
                    fakeTCP.Description = "Loss of traffic detected port 1";
                    break;

                default:
                    fakeTCP.Description = "";
                    break;
            }
            // Unlike SNMP, the raw message is a fixed notice and not the description. A content
            // filter therefore searches this notice text, so an argument such as "simulation"
            // matches every generated TCP event.
            fakeTCP.RawMsg = Encoding.UTF8.GetBytes("This message has been generated by the simulation feature of NetObserver, Free-run version.\r\nThis event should not be used for system diagnosis");
            // Here the event is added to TcpList before ManageAlert runs, which is the reverse of
            // the SNMP handler's order.
            TcpList.Add(fakeTCP);
            Application.Current.Dispatcher.Invoke(new System.Action(() => { ManageAlert(fakeTCP); }));
            all fakeAll = new all(fakeTCP);
            // AllList always receives the event, even when every filter rejects it.
            AllList.Add(fakeAll);
            // With at least one filter present, the event goes to the sorted lists only if some
            // filter accepts it. Filters act as alternatives: the first one that accepts and
            // places the event ends the loop.
            if (NetStatFilters.Count > 0) {
                // The break is reached only after a filter has placed the event, so the event is
                // added at most once. A filter that accepts an event lying outside the date range
                // places nothing, so the loop carries on to the next filter.
                foreach (Filter filter in NetStatFilters) {
                    // Only ToLower is applied here, so this branch needs the value "DeviceName"
                    // written without a space. The IP address branch below strips spaces as well,
                    // which lets "IP Address" match.
                    if (filter.FilterBy.ToLower() == "devicename") {
                        // Comparing the match result with the include flag handles both modes in
                        // one test. For example, with Method "Exclude", Argument "SW1" and
                        // SourceName "SW2", the match is false and include is false, so false ==
                        // false keeps the event. Any method other than "include" acts as exclude.
                        if ((fakeAll.SourceName == filter.Argument) == (filter.Method.ToLower() == "include")) {
                            // Inside an accepting filter, placement follows the same rules as the
                            // unfiltered path: range check and order when date sorting is on,
                            // insertion at index 0 when it is off.
                            if (NetStatSorting.IsSortTimeDate) {
                                if (IsInNetStatRange(fakeAll.Date)) {
                                    // Any order other than "Earliest First" puts the event at
                                    // index 0 of both sorted lists and of the page lists. This
                                    // keeps newest-first lists in order without re-sorting them.
                                    if (NetStatSorting.SelectedOrder != "Earliest First") {
                                        SortedAllList.Insert(0, fakeAll);
                                        SortedTcpList.Insert(0, fakeTCP);
                                        if (currentPage == typeof(NetStat)) {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, fakeTCP); }));
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                                        }
                                        break;
                                    }
                                    else {
                                        // "Earliest First" lists grow at the end, since the new
                                        // event carries the latest time.
                                        SortedAllList.Add(fakeAll);
                                        SortedTcpList.Add(fakeTCP);
                                        if (currentPage == typeof(NetStat)) {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Add(fakeTCP); }));
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(fakeAll); }));
                                        }
                                        break;
                                    }
                                }
                            }
                            else {
                                SortedAllList.Insert(0, fakeAll);
                                SortedTcpList.Insert(0, fakeTCP);
                                if (currentPage == typeof(NetStat)) {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, fakeTCP); }));
                                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                                }
                                break;
                            }
                        }
                    }
                    else if (filter.FilterBy.Replace(" ", "").ToLower() == "ipaddress") {
                        if ((fakeAll.Source == filter.Argument) == (filter.Method.ToLower() == "include")) {
                            if (NetStatSorting.IsSortTimeDate) {
                                if (IsInNetStatRange(fakeAll.Date)) {
                                    if (NetStatSorting.SelectedOrder != "Earliest First") {
                                        SortedAllList.Insert(0, fakeAll);
                                        SortedTcpList.Insert(0, fakeTCP);
                                        if (currentPage == typeof(NetStat)) {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, fakeTCP); }));
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                                        }
                                        break;
                                    }
                                    else {
                                        SortedAllList.Add(fakeAll);
                                        SortedTcpList.Add(fakeTCP);
                                        if (currentPage == typeof(NetStat)) {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Add(fakeTCP); }));
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(fakeAll); }));
                                        }
                                        break;
                                    }
                                }
                            }
                            else {
                                SortedAllList.Insert(0, fakeAll);
                                SortedTcpList.Insert(0, fakeTCP);
                                if (currentPage == typeof(NetStat)) {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, fakeTCP); }));
                                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                                }
                                break;
                            }
                        }
                    }
                    else if (filter.FilterBy.ToLower() == "content") {
                        // An empty argument is contained in any string, so with Include it accepts
                        // every event and with Exclude it rejects every event.
                        if ((Encoding.UTF8.GetString(fakeAll.RawMsg, 0, fakeAll.RawMsg.Length).ToLower().Contains(filter.Argument.ToLower()) == (filter.Method.ToLower() == "include"))) {
                            if (NetStatSorting.IsSortTimeDate) {
                                if (IsInNetStatRange(fakeAll.Date)) {
                                    if (NetStatSorting.SelectedOrder != "Earliest First") {
                                        SortedAllList.Insert(0, fakeAll);
                                        SortedTcpList.Insert(0, fakeTCP);
                                        if (currentPage == typeof(NetStat)) {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, fakeTCP); }));
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                                        }
                                        break;
                                    }
                                    else {
                                        SortedAllList.Add(fakeAll);
                                        SortedTcpList.Add(fakeTCP);
                                        if (currentPage == typeof(NetStat)) {
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Add(fakeTCP); }));
                                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(fakeAll); }));
                                        }
                                        break;
                                    }
                                }
                            }
                            else {
                                SortedAllList.Insert(0, fakeAll);
                                SortedTcpList.Insert(0, fakeTCP);
                                if (currentPage == typeof(NetStat)) {
                                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, fakeTCP); }));
                                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else if (NetStatSorting.IsSortTimeDate) {
                // An event outside the range stays only in TcpList and AllList and does not appear
                // in the sorted or page lists.
                if (IsInNetStatRange(fakeAll.Date)) {
                    if (NetStatSorting.SelectedOrder != "Earliest First") {
                        SortedAllList.Insert(0, fakeAll);
                        SortedTcpList.Insert(0, fakeTCP);
                        if (currentPage == typeof(NetStat)) {
                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, fakeTCP); }));
                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                        }
                    }
                    else {
                        SortedAllList.Add(fakeAll);
                        SortedTcpList.Add(fakeTCP);
                        if (currentPage == typeof(NetStat)) {
                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Add(fakeTCP); }));
                            Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(fakeAll); }));
                        }
                    }
                }
            }
            else {
                if (currentPage == typeof(NetStat)) {
                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, fakeTCP); }));
                    Application.Current.Dispatcher.Invoke(new System.Action(() => { ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, fakeAll); }));
                }
            }
        }
        #endregion
    }
}
