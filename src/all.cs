/*
 * Holds one received message in a single shape for the snmp, udp, tcp and syslog types, tagged by
 * a Protocol string. The four typed constructors copy date, source, source name, description and
 * raw bytes from the given message and set the matching tag. That given message must not be null,
 * and its own Date is kept rather than a new timestamp. The other two constructors stamp the
 * current time and leave Protocol empty.
 */
using System;

namespace HealthMonitor
{
    public class all
    {
        public all()
        {
            this.date = DateTime.Now;
            this.source = "";
            this.SourceName = "";
            this.description = "";
            this.rawMsg = null;
            this.Protocol = "";
        }

        public all(byte[] msg)
        {
            this.date = DateTime.Now;
            this.source = "";
            this.SourceName = "";
            this.description = "";
            // The array reference is stored as is, so the caller and this record share the same
            // bytes.
            this.rawMsg = msg;
            this.Protocol = "";
        }
        public all(snmp snmp)
        {
            this.Date = snmp.Date;
            this.Source = snmp.Source;
            this.SourceName = snmp.SourceName;
            this.Description = snmp.Description;
            // RawMsg is the source message's array object, not a copy, so byte changes show in
            // both.
            this.RawMsg = snmp.RawMsg;
            this.Protocol = "SNMP";
        }
        public all(udp udp)
        {
            this.Date = udp.Date;
            this.Source = udp.Source;
            this.SourceName = udp.SourceName;
            this.Description = udp.Description;
            this.RawMsg = udp.RawMsg;
            this.Protocol = "UDP";
        }
        public all(tcp tcp)
        {
            this.Date = tcp.Date;
            this.Source = tcp.Source;
            this.SourceName = tcp.SourceName;
            this.Description = tcp.Description;
            this.RawMsg = tcp.RawMsg;
            this.Protocol = "TCP";
        }
        public all(syslog syslog)
        {
            this.Date = syslog.Date;
            this.Source = syslog.Source;
            this.SourceName = syslog.SourceName;
            this.Description = syslog.Description;
            this.RawMsg = syslog.RawMsg;
            this.Protocol = "SYSLOG";
        }

        public DateTime Date { get => date; set => date = value; }
        /// <summary>
        /// Both strings are computed from Date on every read, using the current culture's short
        /// formats.
        /// </summary>
        public string DateString => Date.ToShortDateString();
        public string TimeString => Date.ToShortTimeString();

        public string Source { get => source; set => source = value; }
        public string SourceName { get => sourceName; set => sourceName = value; }
        public string Description { get => description; set => description = value; }
        public byte[] RawMsg { get => rawMsg; set => rawMsg = value; }
        public string Protocol { get => protocol; set => protocol = value; }


        private DateTime date;
        private string source;
        private string sourceName;
        private string description;
        private byte[] rawMsg;
        private string protocol;
    }
}
