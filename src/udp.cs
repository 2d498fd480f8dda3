/*
 * Holds one UDP message as raw bytes with a date, source, source name and description, each
 * settable later. Construction stamps the current time and empty strings. The parameterless
 * overload leaves RawMsg null, while the byte[] overload keeps the passed array itself.
 */
using System;

namespace HealthMonitor
{
    public class udp
    {
        public udp()
        {
            this.date = DateTime.Now;
            this.source = "";
            this.SourceName = "";
            this.description = "";
            this.rawMsg = null;
        }

        public udp(byte[] msg)
        {
            this.date = DateTime.Now;
            this.source = "";
            this.SourceName = "";
            this.description = "";
            this.rawMsg = msg;
        }

        public DateTime Date { get => date; set => date = value; }
        /// <summary>
        /// Recomputed from Date at each read in the current culture's short formats, so they track
        /// later edits to Date.
        /// </summary>
        public string DateString => this.Date.ToShortDateString();
        public string TimeString => this.Date.ToShortTimeString();

        public string Source { get => source; set => source = value; }
        public string SourceName { get => sourceName; set => sourceName = value; }
        public string Description { get => description; set => description = value; }
        public byte[] RawMsg { get => rawMsg; set => rawMsg = value; }

        private DateTime date;
        private string source;
        private string sourceName;
        private string description;
        private byte[] rawMsg;
    }
}
