/*
 * Tests the two one-line forms LogObject gives an entry: a six-column CSV row and a readable text
 * line. Every entry uses one fixed time, and Stamp writes it with the current culture's short date
 * and time formats.
 */
using System;
using Xunit;

namespace HealthMonitor.Tests
{
    public class LogObjectTests
    {
        private static readonly DateTime When = new DateTime(2024, 3, 5, 14, 7, 0);

        private static LogObject Entry(string ip, string device, string description)
        {
            // Only the time, IP, device and description vary; "SNMP" fills the Event column.
            return new LogObject(When, ip, device, description, false, "1", "SNMP", "", "", "Core");
        }

        private static string Stamp()
        {
            return When.ToShortDateString() + "," + When.ToShortTimeString();
        }

        [Fact]
        public void CsvEntryKeepsSixColumnsOnOneLine()
        {
            // The CSV form drops commas inside fields and turns each line break into one space,
            // CRLF included, so "Cam, Lobby" becomes "Cam Lobby".
            LogObject entry = Entry("10.0.0.7", "Cam, Lobby", "Link down, port 3" + Environment.NewLine + "restarted\rok\nagain");

            Assert.Equal(Stamp() + ",10.0.0.7,Cam Lobby,SNMP,Link down port 3 restarted ok again", entry.GetCSVEntry);
        }

        [Fact]
        public void CsvEntryGivesEmptyColumnsForMissingSource()
        {
            // A null IP and device give empty columns, so three commas follow the time.
            LogObject entry = Entry(null, null, "Ping failed");

            Assert.Equal(Stamp() + ",,,SNMP,Ping failed", entry.GetCSVEntry);
        }

        [Fact]
        public void TextEntryFlattensTheDescription()
        {
            // The text form keeps the commas but still turns each line break into one space.
            LogObject entry = Entry("10.0.0.7", "Cam, Lobby", "Link down" + Environment.NewLine + "port 3\rrestarted\nagain");

            Assert.Equal(When.ToShortDateString() + " " + When.ToShortTimeString() +
                " Source IP: 10.0.0.7, Source Device: Cam, Lobby, Event: SNMP, Description: Link down port 3 restarted again",
                entry.GetTextEntry);
        }
    }
}
