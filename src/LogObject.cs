/*
 * Holds one logged event about a network device and renders it for display, for a CSV row or for a
 * one-line text log. Each property wraps a private field with no checks, so nulls and empty
 * strings are stored as given. IsMainStr, ToString and the two entry properties only read the
 * fields, except GetCSVEntry, which also writes back IP and device name.
 */
using System;

namespace HealthMonitor
{
    class LogObject
    {
        private DateTime date;
        private string ipAddress;
        private string deviceName;
        private string description;
        private bool isMain;
        private string portInMain;
        private string logObjectType;
        private string portInMessage;
        private string deviceInMessage;
        private string parentDevice;
        public LogObject()
        {

        }

        /// <summary>
        /// Assigns each argument to its field, with type going to LogObjectType and parent to the
        /// parent device; no argument is checked or trimmed.
        /// </summary>
        public LogObject(DateTime date, string ip, string deviceName, string description, bool isMain, string portInMain,
                                    string type, string portInMessage, string deviceInMessage, string parent)
        {
            this.Date = date;
            this.IPAddress = ip;
            this.DeviceName = deviceName;
            this.Description = description;
            this.IsMain = isMain;
            this.PortInMain = portInMain;
            this.LogObjectType = type;
            this.PortInMessage = portInMessage;
            this.DeviceInMessage = deviceInMessage;
            this.parentDevice = parent;
        }

        /// <summary>
        /// Date and time use the current culture's short formats, and the description starts on its
        /// own line after the event type.
        /// </summary>
        public override string ToString()
        {
            return "Date: " + this.Date.ToShortDateString() + "\tTime: " + this.Date.ToShortTimeString() + "\tEvent Type: "
                + this.LogObjectType + "\nDescription: " + this.Description;
        }

        public DateTime Date { get => date; set => date = value; }
        public string IPAddress { get => ipAddress; set => ipAddress = value; }
        public string DeviceName { get => deviceName; set => deviceName = value; }
        public string Description { get => description; set => description = value; }
        public bool IsMain { get => isMain; set => isMain = value; }
        /// <summary>
        /// With isMain true it shows the port and device taken from the message; otherwise it shows
        /// PortInMain and ParentDevice, e.g. PortInMain "3" and ParentDevice "A" give
        /// "No\nConnected to Port: 3 of A".
        /// </summary>
        public string IsMainStr
        {
            get
            {
                return isMain ? "Yes\nDevice Port: " + this.PortInMessage + "\nConnected Device: "
                    + this.DeviceInMessage : "No\nConnected to Port: " + PortInMain + " of " + this.ParentDevice;
            }
        }
        public string LogObjectType { get => logObjectType; set => logObjectType = value; }
        public string PortInMain { get => portInMain; set => portInMain = value; }
        public string PortInMessage { get => portInMessage; set => portInMessage = value; }
        public string DeviceInMessage { get => deviceInMessage; set => deviceInMessage = value; }
        public string ParentDevice { get => parentDevice; set => parentDevice = value; }
        /// <summary>
        /// Both strings follow the machine's culture, so CSV and text rows differ between systems
        /// with different regional settings.
        /// </summary>
        public string DateString { get => Date.ToShortDateString(); }        
        public string TimeString { get => Date.ToShortTimeString(); }        

        /// <summary>
        /// Reading this property changes the object: a null IPAddress or DeviceName is replaced by
        /// an empty string, so later reads return "" rather than null.
        /// </summary>
        public string GetCSVEntry
        {
            get
            {
                if (this.IPAddress == null)
                {
                    this.IPAddress = "";
                }
                if (this.DeviceName == null)
                {
                    this.DeviceName = "";
                }
                // Commas are stripped from DeviceName and Description so the row always splits
                // into exactly six columns. Line breaks in Description become spaces, first the
                // platform newline, then any lone carriage return or line feed, so one record stays
                // on one row.
                return string.Format("{0},{1},{2},{3},{4},{5}", 
                                    this.DateString, this.TimeString, this.IPAddress, this.DeviceName.Replace(",", "")
                                    , this.LogObjectType, this.Description.Replace(",","").Replace(System.Environment.NewLine, " ").Replace('\r', ' ').Replace('\n', ' '));
            }
        }

        /// <summary>
        /// Unlike the CSV form, commas are kept and null fields are not rewritten; string.Format
        /// prints a null argument as empty text.
        /// </summary>
        public string GetTextEntry
        {
            get
            {
                return string.Format("{0} {1} Source IP: {2}, Source Device: {3}, Event: {4}, Description: {5}", this.DateString, this.TimeString,
                    this.IPAddress, this.DeviceName, this.LogObjectType, this.Description.Replace(System.Environment.NewLine, " ").Replace('\r', ' ').Replace('\n', ' '));
            }
        }
    }
}
