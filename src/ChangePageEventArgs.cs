/*
 * Carries the type of the next page and string values handed to it.
 */
using System;

namespace HealthMonitor
{
    public class ChangePageEventArgs: EventArgs
    {
        public Type NextPage { get; set; }

        public string[] StringProperties { get; set; }
    }
}
