/*
 * Checks the text that AlertTrigger.GetTriggerDescription builds from a trigger's settings by
 * comparing it whole against expected strings with CRLF line ends. One test sets a field in each
 * section; the other sets only two protocols, so the remaining sections print just their headings.
 */
using System.Collections.Generic;
using Xunit;

namespace HealthMonitor.Tests
{
    public class AlertTriggerTests
    {
        [Fact]
        public void DescriptionListsWhatIsSet()
        {
            AlertTrigger trigger = new AlertTrigger
            {
                AlertName = "Core",
                IsActive = true,
                IsSNMP = true,
                IsSYSLOG = true,
                Sources = new List<string> { "Switch 1", "10.0.0.7" },
                LinkDownEvent = true,
                PseOverloadEvent = true,
                TextTriggersList = new List<string> { "fan failure" },
                SendEmailWithAlert = true
            };

            string description = trigger.GetTriggerDescription();

            // Each section is a heading line followed by one line per item. The expected strings
            // fix every blank line exactly, so any change in spacing between sections fails this
            // test.
            Assert.Equal("Alert Core is currently Active\r\n" +
                "Protocols:\r\nSNMP\r\nSYSLOG\r\n" +
                "\r\nSources:\r\nSwitch 1\r\n10.0.0.7\r\n" +
                "\r\nEvent Triggers:\r\nLink Down Event\r\nTorlevia PSE Overload Event\r\n\r\n" +
                "\r\nText Triggers:\r\nfan failure\r\n\r\n" +
                "\r\nSend email with this alert? Yes\r\n", description);
        }

        [Fact]
        public void NewTriggerIsInactiveWithNothingListed()
        {
            // With no AlertName the text has two spaces after "Alert", and an unset IsActive reads
            // as Inactive.
            string description = new AlertTrigger { IsTCP = true, IsUDP = true }.GetTriggerDescription();

            Assert.Equal("Alert  is currently Inactive\r\n" +
                "Protocols:\r\nTCP\r\nUDP\r\n\r\n" +
                "\r\nSources:\r\n" +
                "\r\nEvent Triggers:\r\n\r\n" +
                "\r\nText Triggers:\r\n" +
                "\r\nSend email with this alert? No\r\n", description);
        }
    }
}
