/*
 * Holds the choices for sorting and filtering records: whether a time-and-date range applies, the
 * chosen order, a device name, and the start and end dates, hours and minutes. The constructor
 * fills the hour and minute pick lists, leaves the range switched off and starts both dates at
 * today. Its properties only wrap fields, with no checks and no change notification.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace HealthMonitor
{
    public class SortConfig
    {

        bool isSortTimeDate;
        ObservableCollection<string> orderList, hoursList, minutesList;
        string selectedOrder;
        int startHour, startMinute, endHour, endMinute;
        DateTime startDate, endDate;
        string deviceName;

        public SortConfig()
        {
            IsSortTimeDate = false;
            // OrderList starts empty and nothing here fills it.
            OrderList = new ObservableCollection<string>();
            HoursList = PopulateHours();
            MinutesList = PopulateMinutes();

            SelectedOrder = "";
            StartDate = DateTime.Today;
            EndDate = DateTime.Today;
            Device = "";
        }


        /// <summary>
        /// Builds "00" to "59": values below 10 get a leading zero, so 7 becomes "07" and every
        /// entry has two digits.
        /// </summary>
        ObservableCollection<string> PopulateMinutes()
        {
            ObservableCollection<string> o = new ObservableCollection<string>();
            for(int j=0;j<60;j++)
            {
                if (j < 10)
                    o.Add("0" + j.ToString());
                else
                    o.Add(j.ToString());
            }
            return o;
        }
        /// <summary>
        /// Builds "0" to "23" with no padding, so 7 stays "7", unlike the minutes.
        /// </summary>
        ObservableCollection<string> PopulateHours()
        {
            ObservableCollection<string> o = new ObservableCollection<string>();
            for(int h = 0; h < 24; h++)
            {
                o.Add(h.ToString());
            }
            return o;
        }
        public bool IsSortTimeDate { get => isSortTimeDate; set => isSortTimeDate = value; }
        public ObservableCollection<string> OrderList { get => orderList; set => orderList = value; }
        public ObservableCollection<string> HoursList { get => hoursList; set => hoursList = value; }
        public ObservableCollection<string> MinutesList { get => minutesList; set => minutesList = value; }
        public string SelectedOrder { get => selectedOrder; set => selectedOrder = value; }
        public string Device { get => deviceName; set => deviceName = value; }
        /// <summary>
        /// The hours and minutes default to 0, and nothing keeps them within 0–23 and 0–59 or puts
        /// the start before the end.
        /// </summary>
        public int StartHour { get => startHour; set => startHour = value; }
        public int StartMinute { get => startMinute; set => startMinute = value; }
        public int EndHour { get => endHour; set => endHour = value; }
        public int EndMinute { get => endMinute; set => endMinute = value; }
        public DateTime StartDate { get => startDate; set => startDate = value; }
        public DateTime EndDate { get => endDate; set => endDate = value; }
    }
}
