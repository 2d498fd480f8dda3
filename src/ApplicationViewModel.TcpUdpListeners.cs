/*
 * Receives network messages over TCP, plain UDP and a syslog UDP port, and files each one in the
 * application's message lists. TCP runs as a chain of async callbacks: tcpConn accepts a
 * connection, gives it its own buffer, arms a receive and then re-arms the accept. tcpRecv re-arms
 * its own receive each time data arrives and closes the socket when the peer closes. UDP and
 * syslog each keep a UdpClient field that a Start method sets and a Stop method closes and clears;
 * udpRecv re-arms itself and stops once that field is null or the client is closed. For each
 * message the receive thread resolves a source name through DeviceMap, and then the UI thread adds
 * it to the raw and combined lists, passes it to ManageAlert and applies the NetStat filters and
 * sort settings to decide whether and where it enters the sorted lists and the open NetStat page.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Windows;


namespace HealthMonitor
{
    partial class ApplicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Callback for each completed read on an accepted TCP socket. The state object carries the
        /// socket and the buffer that tcpConn allocated, and that same state goes to the next
        /// BeginReceive, so every read on a connection reuses one buffer. Each call turns the bytes
        /// of one read into one tcp entry, so a message split across reads becomes several entries:
        /// with the 100-byte buffer, a 250-byte send yields at least three.
        /// </summary>
        private void tcpRecv(IAsyncResult res)
        {
            try
            {
                TCPStateObject state = (TCPStateObject)res.AsyncState;
                Socket handler = state.Socket;
                byte[] buffer = state.Buffer;
                // A state with no socket ends the read chain for it, with no further receive
                // armed.
                if (handler == null)
                    return;

                int rec = handler.EndReceive(res);

                // EndReceive returns 0 when the remote side has closed the connection; no new
                // receive is armed then, so reading on this socket ends here and it is closed.
                if (rec > 0)
                {
                    // The bytes are copied out first because the shared buffer is cleared and
                    // handed to the next receive just below, and that receive may write into it
                    // while this entry is still being built.
                    byte[] received = new byte[rec];
                    Array.Copy(buffer, received, rec);
                    // Zeroing the buffer before the next receive is armed means stale bytes from a
                    // longer earlier chunk are not left behind in it, and nothing the next receive
                    // writes is zeroed.
                    Array.Clear(buffer, 0, buffer.Length);
                    // Re-arming before the naming and filtering work lets the next read on this
                    // connection go ahead during the DNS lookup and UI dispatch, so this callback
                    // can run again on another thread before the current call finishes.
                    handler.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(tcpRecv), state);

                    tcp newTCP = new tcp();
                    // Date is the local time at which this read completed, not any time carried
                    // inside the message.
                    newTCP.Date = DateTime.Now;
                    newTCP.RawMsg = received;
                    newTCP.Description = System.Text.Encoding.UTF8.GetString(received);
                    // Only the peer's IP address is kept, as text; the port is dropped, so two
                    // connections from one host share a source.
                    newTCP.Source = ((IPEndPoint)state.Socket.RemoteEndPoint).Address.ToString();

                    // Naming tries the IP string as a DeviceMap key first; on a miss, a reverse
                    // DNS lookup supplies a host name that is tried as a key. A lookup that throws
                    // and a host name with no entry both give "Unknown". This runs on the callback
                    // thread, so a slow lookup delays this entry and not the UI.
                    if (DeviceMap.ContainsKey(newTCP.Source))
                    {
                        newTCP.SourceName = DeviceMap[newTCP.Source];
                    }
                    else
                    {
                        try
                        {
                            IPHostEntry iPHost = Dns.GetHostEntry(newTCP.Source);
                            if (DeviceMap.ContainsKey(iPHost.HostName))
                            {
                                newTCP.SourceName = DeviceMap[iPHost.HostName];
                            }
                            else
                            {
                                newTCP.SourceName = "Unknown";
                            }
                        }
                        catch
                        {
                            newTCP.SourceName = "Unknown";
                        }
                    }

                    // Filed on the UI thread, one message at a time, as in syslogRecv.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // TcpList and AllList take every entry whatever the filters decide; only
                        // the sorted lists and the page's lists depend on the filters.
                        TcpList.Add(newTCP);

                        // This code already runs on the UI thread, so this nested Invoke runs
                        // ManageAlert at once, inline, before the entry is added to AllList.
                        Application.Current.Dispatcher.Invoke(() => { ManageAlert(newTCP); });
                        // The filters below read this combined entry's SourceName, Source and
                        // RawMsg, and this same instance is what goes into SortedAllList and the
                        // page's AllList.
                        all NewAll = new all(newTCP);
                        AllList.Add(NewAll);

                        // With no filters, every message goes straight to the sort step. With filters,
                        // each filter is tested in turn, and the first one the message passes files
                        // it and ends the loop, so it is inserted once however many filters it passes.
                        if (NetStatFilters.Count > 0)
                        {
                            foreach (Filter item in NetStatFilters)
                            {
                                // Each test compares a match result with whether Method is
                                // "include", so an include filter passes on a match and any other
                                // Method passes on a mismatch. Example: Method "Exclude", Argument
                                // "Router1", SourceName "Switch2": the names differ (false), the
                                // method is not include (false), and false == false is true, so
                                // the entry is filed. The name comparison is exact and
                                // case-sensitive, while FilterBy and Method are lower-cased.
                                if ((item.FilterBy.ToLower() == "devicename") && (NewAll.SourceName == item.Argument == (item.Method.ToLower() == "include")))
                                {
                                    // With date sorting off, the range is not checked, and the
                                    // entry goes to index 0 whatever the order setting says.
                                    if (NetStatSorting.IsSortTimeDate)
                                    {
                                        // Both ends of the range are inclusive. A message outside
                                        // the range is dropped from the sorted lists but
                                        // stays in AllList and TcpList.
                                        if (IsInNetStatRange(NewAll.Date))
                                        {
                                            // "Earliest First" appends the new message at the end.
                                            // Any other order value puts it at index 0.
                                            if (NetStatSorting.SelectedOrder != "Earliest First")
                                            {
                                                SortedAllList.Insert(0, NewAll);
                                                SortedTcpList.Insert(0, newTCP);
                                                // Only while the NetStat page is current are its
                                                // view model's TCPList and AllList updated too, at
                                                // the same position as the sorted lists. The page's
                                                // DataContext is cast directly, so it must be a
                                                // NetStatViewModel. Like the ManageAlert call, this
                                                // nested Invoke runs inline.
                                                if (currentPage == typeof(NetStat))
                                                {
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, newTCP);
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                SortedAllList.Add(NewAll);
                                                SortedTcpList.Add(newTCP);
                                                if (currentPage == typeof(NetStat))
                                                {
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Add(newTCP);
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                                    });
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Insert(0, NewAll);
                                        SortedTcpList.Insert(0, newTCP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, newTCP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                            });
                                        }
                                    }
                                    // The break ends the loop even when the date check left the
                                    // entry out, so no later filter can file it instead.
                                    break;
                                }
                                else if ((item.FilterBy.Replace(" ", "").ToLower() == "ipaddress") && (NewAll.Source == item.Argument == (item.Method.ToLower() == "include")))
                                {
                                    if (NetStatSorting.IsSortTimeDate)
                                    {
                                        if (IsInNetStatRange(NewAll.Date))
                                        {
                                            if (NetStatSorting.SelectedOrder != "Earliest First")
                                            {
                                                SortedAllList.Insert(0, NewAll);
                                                SortedTcpList.Insert(0, newTCP);
                                                if (currentPage == typeof(NetStat))
                                                {
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, newTCP);
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                SortedAllList.Add(NewAll);
                                                SortedTcpList.Add(newTCP);
                                                if (currentPage == typeof(NetStat))
                                                {
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Add(newTCP);
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                                    });
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Insert(0, NewAll);
                                        SortedTcpList.Insert(0, newTCP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, newTCP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                            });
                                        }
                                    }
                                    break;
                                }
                                else if ((item.FilterBy.ToLower() == "content") && (Encoding.UTF8.GetString(NewAll.RawMsg, 0, NewAll.RawMsg.Length).ToLower().Contains(item.Argument.ToLower()) == (item.Method.ToLower() == "include")))
                                {
                                    if (NetStatSorting.IsSortTimeDate)
                                    {
                                        if (IsInNetStatRange(NewAll.Date))
                                        {
                                            if (NetStatSorting.SelectedOrder != "Earliest First")
                                            {
                                                SortedAllList.Insert(0, NewAll);
                                                SortedTcpList.Insert(0, newTCP);
                                                if (currentPage == typeof(NetStat))
                                                {
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, newTCP);
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                SortedAllList.Add(NewAll);
                                                SortedTcpList.Add(newTCP);
                                                if (currentPage == typeof(NetStat))
                                                {
                                                    Application.Current.Dispatcher.Invoke(() =>
                                                    {
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Add(newTCP);
                                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                                    });
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Insert(0, NewAll);
                                        SortedTcpList.Insert(0, newTCP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, newTCP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                            });
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        else if (NetStatSorting.IsSortTimeDate)
                        {
                            if (IsInNetStatRange(NewAll.Date))
                            {
                                if (NetStatSorting.SelectedOrder != "Earliest First")
                                {
                                    SortedAllList.Insert(0, NewAll);
                                    SortedTcpList.Insert(0, newTCP);
                                    if (currentPage == typeof(NetStat))
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, newTCP);
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                        });
                                    }
                                }
                                else
                                {
                                    SortedAllList.Add(NewAll);
                                    SortedTcpList.Add(newTCP);
                                    if (currentPage == typeof(NetStat))
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Add(newTCP);
                                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                        });
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no filters and no date sorting, each new entry goes to the top,
                            // so the newest shows first.
                            SortedAllList.Insert(0, NewAll);
                            SortedTcpList.Insert(0, newTCP);
                            if (currentPage == typeof(NetStat))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).TCPList.Insert(0, newTCP);
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                });
                            }
                        }
                    });



                }
                else
                {
                    // Closing on a zero-byte read releases this connection's socket; tcpConn's
                    // accept chain is unaffected.
                    handler.Close();
                }
            }
            catch (Exception exc)
            {
                // Any exception in this callback, including one thrown inside the UI dispatch,
                // shows its stack trace in a modal box. If it was thrown before the next receive
                // was armed, reading on this connection stops; if thrown after, reading continues.
                MessageBox.Show(exc.StackTrace, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Callback for each completed accept on TCPListener. Each accepted socket gets its own
        /// buffer and state object, so no two connections share a buffer, and the next accept is
        /// armed only after this connection's first receive has started.
        /// </summary>
        private void tcpConn(IAsyncResult res)
        {
            try
            {
                // A fresh buffer for this connection; tcpRecv clears and reuses it for every read
                // on the socket, and its length caps the bytes in each TCP entry.
                byte[] buffer = new byte[100];

                // A null listener means TCP listening has been stopped; returning without calling
                // BeginAccept ends the accept chain.
                if (TCPListener == null)
                    return;

                Socket handler;
                try
                {
                    handler = TCPListener.EndAccept(res);
                }
                catch
                {
                    // EndAccept throws once the listening socket is closed; the chain then ends
                    // quietly, with no message and no further accept.
                    return;
                }

                // The state pairs the socket with its buffer so tcpRecv can reach both through the
                // IAsyncResult.
                TCPStateObject state = new TCPStateObject(handler, buffer);
                handler.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None,
                    new AsyncCallback(tcpRecv), state);

                // If BeginReceive above throws, this line is skipped and the catch shows the
                // error, so this chain accepts no further connections.
                TCPListener.BeginAccept(new AsyncCallback(tcpConn), null);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.StackTrace, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Binds a new UdpClient to the given port on all local addresses and arms the first
        /// receive; udpRecv keeps re-arming it from then on. If the bind throws, udpListener keeps
        /// whatever it held before. If only BeginReceive throws, the field holds the new client
        /// with nothing armed.
        /// </summary>
        public void StartUDPWatching(int port)
        {
            try
            {
                udpListener = new UdpClient(port);
                udpListener.BeginReceive(new AsyncCallback(udpRecv), null);
            }
            catch
            {
                MessageBox.Show("Could not bind to port " + port.ToString() + ". Please make sure no other program is currently bound to the port and restart the UDP listener.", "UDP Error binding to port!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Close makes any pending receive complete, and its EndReceive then throws; udpRecv
        /// catches that and returns. Clearing the field afterwards makes later callbacks stop at
        /// their null check. Calling this when already stopped does nothing.
        /// </summary>
        public void StopUDPWatching()
        {
            try
            {
                if (udpListener == null)
                    return;

                udpListener.Close();
                udpListener = null;
            }
            catch
            {
                MessageBox.Show("Error Closing UDP Listener", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }




        /// <summary>
        /// Callback for each datagram on udpListener. Unlike TCP, each datagram becomes exactly one
        /// entry, because EndReceive returns a whole datagram. The field is read again on every
        /// call, so Start and Stop take effect at the next completion.
        /// </summary>
        private void udpRecv(IAsyncResult res)
        {
            udp NewUDP;
            all NewAll;

            // EndReceive writes the sender's address and port into this variable by ref; the
            // address read below comes from there.
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 8080);

            // A cleared listener means watching was stopped; returning without re-arming ends the
            // chain.
            if (udpListener == null)
                return;


            try
            {
                NewUDP = new udp(udpListener.EndReceive(res, ref remoteEndPoint)); //Takes in the Approprate UDP data.
                // The next receive is re-armed before the slow naming and filtering work, so the
                // following datagrams are not left waiting on it. StopUDPWatching may have closed
                // or cleared the listener meanwhile; that also ends the loop here.
                udpListener.BeginReceive(new AsyncCallback(udpRecv), null);
            }
            catch
            {
                // Unlike the TCP callbacks, this path shows no message box; if EndReceive failed,
                // nothing is re-armed and UDP receiving stays stopped until StartUDPWatching runs
                // again.
                return;
            }


            // Only the sender's address is kept; its port is dropped.
            IPAddress ip = remoteEndPoint.Address; //Gets Sender IP

            NewUDP.Source = ip.ToString();
            // UTF-8 decoding turns byte sequences that are not valid UTF-8 into replacement
            // characters in Description, while RawMsg keeps the exact bytes.
            NewUDP.Description = Encoding.UTF8.GetString(NewUDP.RawMsg);

            // Same naming order as tcpRecv: the IP as key, then the reverse-DNS host name as key,
            // else "Unknown". It runs after the next receive is already armed.
            if (DeviceMap.ContainsKey(NewUDP.Source))
            {
                NewUDP.SourceName = DeviceMap[NewUDP.Source];
            }
            else
            {
                try
                {
                    IPHostEntry iPHost = Dns.GetHostEntry(NewUDP.Source);
                    if (DeviceMap.ContainsKey(iPHost.HostName))
                    {
                        NewUDP.SourceName = DeviceMap[iPHost.HostName];
                    }
                    else
                    {
                        NewUDP.SourceName = "Unknown";
                    }
                }
                catch
                {
                    NewUDP.SourceName = "Unknown";
                }
            }

            // Filed on the UI thread, one message at a time, as in syslogRecv.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // As in tcpRecv, UdpList and AllList take every datagram, ManageAlert runs inline
                // because this is already the UI thread, and only the filtering below decides the
                // sorted lists.
                UdpList.Add(NewUDP);

                Application.Current.Dispatcher.Invoke(() => { ManageAlert(NewUDP); });
                NewAll = new all(NewUDP);
                AllList.Add(NewAll);

                // The rules match tcpRecv: the first filter that passes inserts the message once, the
                // date range is inclusive, and "Earliest First" appends at the end.
                if (NetStatFilters.Count > 0)
                {
                    foreach (Filter item in NetStatFilters)
                    {
                        // These branches file into SortedUdpList and the page's UDPList, while
                        // SortedAllList and the page's AllList are shared with TCP, so TCP and UDP
                        // entries mix there in the order they are filed.
                        if ((item.FilterBy.ToLower() == "devicename") && (NewAll.SourceName == item.Argument == (item.Method.ToLower() == "include")))
                        {
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                if (IsInNetStatRange(NewAll.Date))
                                {
                                    if (NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        SortedAllList.Insert(0, NewAll);
                                        SortedUdpList.Insert(0, NewUDP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Insert(0, NewUDP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                            });
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Add(NewAll);
                                        SortedUdpList.Add(NewUDP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Add(NewUDP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                            });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                SortedAllList.Insert(0, NewAll);
                                SortedUdpList.Insert(0, NewUDP);
                                if (currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Insert(0, NewUDP);
                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                    });
                                }
                            }
                            break;
                        }
                        else if ((item.FilterBy.Replace(" ", "").ToLower() == "ipaddress") && (NewAll.Source == item.Argument == (item.Method.ToLower() == "include")))
                        {
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                if (IsInNetStatRange(NewAll.Date))
                                {
                                    if (NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        SortedAllList.Insert(0, NewAll);
                                        SortedUdpList.Insert(0, NewUDP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Insert(0, NewUDP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                            });
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Add(NewAll);
                                        SortedUdpList.Add(NewUDP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Add(NewUDP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                            });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                SortedAllList.Insert(0, NewAll);
                                SortedUdpList.Insert(0, NewUDP);
                                if (currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Insert(0, NewUDP);
                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                    });
                                }
                            }
                            break;
                        }
                        else if ((item.FilterBy.ToLower() == "content") && (Encoding.UTF8.GetString(NewAll.RawMsg, 0, NewAll.RawMsg.Length).ToLower().Contains(item.Argument.ToLower()) == (item.Method.ToLower() == "include")))
                        {
                            if (NetStatSorting.IsSortTimeDate)
                            {
                                if (IsInNetStatRange(NewAll.Date))
                                {
                                    if (NetStatSorting.SelectedOrder != "Earliest First")
                                    {
                                        SortedAllList.Insert(0, NewAll);
                                        SortedUdpList.Insert(0, NewUDP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Insert(0, NewUDP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                            });
                                        }
                                    }
                                    else
                                    {
                                        SortedAllList.Add(NewAll);
                                        SortedUdpList.Add(NewUDP);
                                        if (currentPage == typeof(NetStat))
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Add(NewUDP);
                                                ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                            });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                SortedAllList.Insert(0, NewAll);
                                SortedUdpList.Insert(0, NewUDP);
                                if (currentPage == typeof(NetStat))
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Insert(0, NewUDP);
                                        ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                    });
                                }
                            }
                            break;
                        }
                    }
                }
                else if (NetStatSorting.IsSortTimeDate)
                {
                    if (IsInNetStatRange(NewAll.Date))
                    {
                        if (NetStatSorting.SelectedOrder != "Earliest First")
                        {
                            SortedAllList.Insert(0, NewAll);
                            SortedUdpList.Insert(0, NewUDP);
                            if (currentPage == typeof(NetStat))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Insert(0, NewUDP);
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                                });
                            }
                        }
                        else
                        {
                            SortedAllList.Add(NewAll);
                            SortedUdpList.Add(NewUDP);
                            if (currentPage == typeof(NetStat))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Add(NewUDP);
                                    ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Add(NewAll);
                                });
                            }
                        }
                    }
                }
                else
                {
                    // With no filters and no date sorting, the newest datagram goes to the top.
                    SortedAllList.Insert(0, NewAll);
                    SortedUdpList.Insert(0, NewUDP);
                    if (currentPage == typeof(NetStat))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).UDPList.Insert(0, NewUDP);
                            ((NetStatViewModel)PageCollection.NetStatView.DataContext).AllList.Insert(0, NewAll);
                        });
                    }
                }
            });




        }



        /// <summary>
        /// Same pattern as StartUDPWatching, but on its own UdpClient field, with completions
        /// handled by syslogRecv.
        /// </summary>
        public void StartSyslogWatching(int port)
        {
            try
            {
                // If the bind throws, syslogListener is not assigned and no receive is armed; the
                // box asks the user to restart the listener instead of retrying.
                syslogListener = new UdpClient(port);
                syslogListener.BeginReceive(new AsyncCallback(syslogRecv), null);
            }
            catch
            {
                MessageBox.Show("Could not bind to port " + port.ToString() + ". Please make sure no other program is currently bound to the port and restart the Syslog listener.", "Syslog Error binding to port!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Closes and then clears the syslog client, in the same order as StopUDPWatching, so a
        /// pending receive completes with an error and later callbacks find the field null. Does
        /// nothing if already stopped.
        /// </summary>
        public void StopSyslogWatching()
        {
            try
            {
                if (syslogListener == null)
                    return;

                syslogListener.Close();
                syslogListener = null;
            }
            catch
            {
                MessageBox.Show("Error Closing Syslog Listener", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
