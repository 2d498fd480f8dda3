/*
 * Holds one captured SNMP trap. Both constructors stamp the current local time, start the text
 * fields empty and start Oid as an empty list. Only the byte-array constructor keeps a raw
 * message; the other leaves RawMsg null. IsReady, IsReadSuccessful, Version and OidType keep their
 * defaults (false, false, 0, 0) until something sets them.
 */
using System;
using System.Collections.Generic;

namespace HealthMonitor
{
    /// <summary>
    /// Captured SNMP trap; Date is set when the object is built, text fields start empty rather
    /// than null. The decoder fills Version, CommunityString, Oid and OidType from the message.
    /// </summary>
    public class snmp
    {
        public snmp()
        {
            this.date = DateTime.Now;
            this.source = "";
            this.SourceName = "";
            this.description = "";
            this.rawMsg = null;
            this.communityString = "";
            this.oid = new List<ushort>();
        }

        public snmp(byte[] msg)
        {
            this.date = DateTime.Now;
            this.source = "";
            this.SourceName = "";
            this.description = "";
            // Only the array reference is stored, so later changes the caller makes to the same
            // array show through RawMsg.
            this.rawMsg = msg;
            this.communityString = "";
            this.oid = new List<ushort>();
        }

        public DateTime Date { get => date; set => date = value; }
        /// <summary>
        /// These two are worked out on every read with the current culture's short formats, so they
        /// follow any later change to Date.
        /// </summary>
        public string DateString => this.Date.ToShortDateString();
        public string TimeString => this.Date.ToShortTimeString();

        public string Source { get => source; set => source = value; }
        public string SourceName { get => sourceName; set => sourceName = value; }
        public string Description { get => description; set => description = value; }
        public byte[] RawMsg { get => rawMsg; set => rawMsg = value; }

        public bool IsReady { get => isReady; set => isReady = value; }
        public bool IsReadSuccessful { get => isReadSuccessful; set => isReadSuccessful = value; }
        public int Version { get => version; set => version = value; }
        public string CommunityString { get => communityString; set => communityString = value; }
        /// <summary>
        /// The list itself is handed out, so callers add parts to it directly. Each part is a
        /// ushort, which cannot hold a value above 65535.
        /// </summary>
        public List<ushort> Oid { get => oid; set => oid = value; }
        public byte OidType { get => oidType; set => oidType = value; }

        private DateTime date;
        private string source;
        private string sourceName;
        private string description;
        private byte[] rawMsg;
        private bool isReady;
        private bool isReadSuccessful;
        private int version;
        private string communityString;
        private List<ushort> oid;
        private byte oidType;
    }
}
