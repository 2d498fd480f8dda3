/*
 * Holds one scheduled ping test: the target address, packet size, pings per round, interval and
 * timeout, together with a Timer that runs the rounds in the background. ActivateTimer starts a
 * round at once and then repeats every Interval seconds. DeactivateTimer parks the timer and
 * Dispose releases it. Each round pings PingCount times and sets LastStatus; if the round ends
 * failed while the test is active, it invokes the alert callback on the UI dispatcher. Setting
 * IsActive or LastStatus raises notifications for the derived ActiveString and Status texts.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using HealthMonitor.Helpers;

namespace HealthMonitor
{
    public class PingTest : IDisposable, INotifyPropertyChanged
    {
        private string testName, device, ipAddress;
        private int pingLength, pingCount, interval;
        private bool isActive;
        private int errorCount;
        private Timer pingTimer;
        private int timeout;
        private bool lastStatus;
        private Action<object> manageAlertFunc;
        private Func<String, bool> respondToFreeRun;

        public event PropertyChangedEventHandler PropertyChanged;

        public PingTest(Action<object> manageAlerts, Func<string, bool> freeRunRespond)
        {
            TestName = "";
            Device = "";
            IPAddress = "";
            PingLength = 0;
            PingCount = 0;
            Interval = 0;
            DeviceTimeout = 500;
            IsActive = false;
            ErrorCount = 0;
            LastStatus = true;
            // Created with no due time or period, so no round runs until ActivateTimer is called.
            PingTimer = new Timer(TimerTick);
            manageAlertFunc = manageAlerts;
            RespondToFreeRun = freeRunRespond;
        }
        
        public void Dispose()
        {
            if (PingTimer != null)
            {
                PingTimer.Dispose();
            }

            // Clearing the event detaches every listener that was bound to this test.
            PropertyChanged = null;
        }

        public void ActivateTimer()
        {
            IsActive = true;
            // The period is seconds times 1000; for example, Interval 180 gives 180000 ms.
            PingTimer.Change(0, Interval*1000);
        }

        public void DeactivateTimer()
        {
            IsActive = false;
            // Infinite due time and period stop further rounds without releasing the timer, so
            // ActivateTimer can restart it.
            PingTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread for each timer callback, so it touches the UI only through
        /// MessageBox and the dispatcher.
        /// </summary>
        public void TimerTick(object state)
        {
            IPAddress IP;
            byte[] packet = new byte[PingLength];
            PingReply reply;
            int cntFail=0, cntSucc= 0;

            using (Ping ping = new Ping())
            {
                for (int i = 0; i < this.PingCount; i++)
                {
                    try
                    {
                        // The address is parsed again for each ping. An unparsable one shows a
                        // message and abandons the round without changing LastStatus or raising an
                        // alert.
                        if (!System.Net.IPAddress.TryParse(this.IPAddress, out IP ))
                        {
                            MessageBox.Show("IPAddress Could not be parsed, please remove test for " + Device + ".", "Pinger Error!",
                                        MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // A PingException counts as a failed ping.
                        reply = ping.Send(IP, DeviceTimeout, packet); //synchronous ping that blocks tick
                        if (reply.Status != IPStatus.Success )
                        {
                            this.LastStatus = false;
                            cntFail++;
                        }
                        else
                        {
                            this.LastStatus = true;
                            cntSucc++;
                        }
                    }
                    catch (PingException)
                    {
                        this.LastStatus = false;
                        cntFail++;
                    }
                }
                
            }

            // if some pings failed but at least one succeeded, treat the device as connected
            if (cntFail > 0 && cntSucc != 0)
                this.LastStatus = true;

            // With PingCount 0 no ping runs and LastStatus keeps its previous value. After a mixed
            // round, for example fail, succeed, fail, LastStatus is true, so an alert follows only
            // when every ping failed.
            if (this.LastStatus == false && this.IsActive == true)
            {
                //Let alert manager know network is down
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Invoked through the dispatcher because the alert handler runs UI-side code
                    // and this tick runs on a pool thread.
                    this.manageAlertFunc(this);
                });
            }
        }
        private void PingCompletedCallback(object sender, PingCompletedEventArgs e)
        {
            // If an error occurred, notify the user.
            if (e.Error != null)
            {
                MessageBox.Show("Ping Error.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                ((AutoResetEvent)e.UserState).Set();
            }
            
            ((AutoResetEvent)e.UserState).Set();
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a listener removed concurrently cannot leave a null
            // delegate between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }


        //the properties for the Ping Test


        public string TestName
        {
            get => testName;
            set => testName = value;
        }

        public string Device
        {
            get => device;
            set => device = value;
        }

        public string IPAddress
        {
            get => ipAddress;
            set => ipAddress = value;
        }

        public int PingLength
        {
            get => pingLength;
            set => pingLength = value;
        }

        public int PingCount
        {
            get => pingCount;
            set => pingCount = value;
        }

        public int Interval
        {
            get => interval;
            set => interval = value;
        }

        public int DeviceTimeout
        {
            get => timeout;
            set => timeout = value;
        }
        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                // The notification names ActiveString rather than IsActive because the page shows
                // the derived text.
                OnPropertyChanged("ActiveString");
            }
        }

        public int ErrorCount
        {
            get => errorCount;
            set => errorCount = value;
        }

        public Timer PingTimer
        {
            get => pingTimer;
            set => pingTimer = value;
        }

        public bool LastStatus
        {
            get => lastStatus;
            set
            {
                lastStatus = value;
                // The notification names Status, the text derived from LastStatus, so the page
                // refreshes "Connected" or "Failed".
                OnPropertyChanged("Status");
            }
        }

        public string ActiveString
        {
            get => isActive ? "Active" : "Inactive";
        }
        public string Status
        {
            get => LastStatus ? "Connected" : "Failed";
        }

        public Func<String, bool> RespondToFreeRun
        {
            get => respondToFreeRun;
            set => respondToFreeRun = value;
        }
    }
}
