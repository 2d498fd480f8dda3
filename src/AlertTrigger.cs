/*
 * Holds the settings of one alert trigger: the protocols it listens on (SNMP, UDP, TCP, SYSLOG),
 * the sources it covers, the device events that fire it, free-text triggers, whether an email goes
 * out, and whether it is active. The constructor sets every flag to false and both lists to empty.
 * ReadEvents fills only the event flags from a data row, and the other settings are assigned
 * through properties. GetTriggerDescription and the three descriptor properties turn the current
 * state into display text. Only the IsActive setter raises PropertyChanged, and it names
 * ActiveDescriptor, so a bound view is told to refresh only that value.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace HealthMonitor
{
    public class AlertTrigger : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through OnPropertyChanged, and null until something subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private bool isSNMP;
        private bool isUDP;
        private bool isTCP;
        private bool isSYSLOG;
        /// <summary>
        /// Source names, which SourceDescriptor shows as an empty string, the single name, or
        /// Multiple, depending on the count.
        /// </summary>
        private List<string> sources;
        private bool coldStartEvent;
        private bool warmStartEvent;
        private bool linkUpEvent;
        private bool linkDownEvent;
        private bool authenticationFailureEvent;
        private bool poeOnEvent;
        private bool poeOffEvent;
        private bool securPortEvent;
        private bool portOverloadEvent;
        private bool portShortCircuitEvent;
        private bool portMPSErrorEvent;
        private bool portSeverShortCircuitEvent;
        private bool portThermalShutdownEvent;
        private bool portTemperatureLimitEvent;
        private bool mainPowerOverloadEvent;
        private bool poeAutoCheckTimeoutEvent;
        private bool powerBudgetExceededEvent;
        private bool powerBudgetAttemptingRestoreEvent;
        private bool powerBudgetStoppedAttemptsToRestoreEvent;
        private bool powerBudgetUnderSafeLevelsEvent;
        private bool pseOverloadEvent;
        private bool trafficDetectedEvent;
        private bool lossOfTrafficDetectedEvent;
        /// <summary>
        /// Free-text triggers, printed one per entry in GetTriggerDescription, each followed by an
        /// empty line.
        /// </summary>
        private List<string> textTriggersList;
        private bool sendEmailWithAlert;
        /// <summary>
        /// Changes to this field made through IsActive are the only ones announced to listeners.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Every property gets a value here, so a new instance is inactive and has no protocols,
        /// sources, events or text triggers. Both lists start non-null, so the loops in
        /// GetTriggerDescription run zero times on a fresh instance.
        /// </summary>
        public AlertTrigger()
        {
            AlertName = "";
            IsSNMP = false;
            IsUDP = false;
            IsTCP = false;
            IsSYSLOG = false;
            Sources = new List<string>();
            ColdStartEvent = false;
            WarmStartEvent = false;
            LinkUpEvent = false;
            LinkDownEvent = false;
            AuthenticationFailureEvent = false;
            PoeOnEvent = false;
            PoeOffEvent = false;
            SecurPortEvent = false;
            PortOverloadEvent = false;
            PortShortCircuitEvent = false;
            PortMPSErrorEvent = false;
            PortSeverShortCircuitEvent = false;
            PortThermalShutdownEvent = false;
            PortTemperatureLimitEvent = false;
            MainPowerOverloadEvent = false;
            PoeAutoCheckTimeoutEvent = false;
            PowerBudgetExceededEvent = false;
            PowerBudgetAttemptingRestoreEvent = false;
            PowerBudgetStoppedAttemptsToRestoreEvent = false;
            PowerBudgetUnderSafeLevelsEvent = false;
            PseOverloadEvent = false;
            TrafficDetectedEvent = false;
            LossOfTrafficDetectedEvent = false;
            TextTriggersList = new List<string>();
            SendEmailWithAlert = false;
            // Assigning through the setter raises PropertyChanged once during construction, but
            // nothing can be subscribed yet, so the null check in OnPropertyChanged skips the
            // call.
            IsActive = false;
        }

        /// <summary>
        /// Builds a multi-line report joined with CRLF, with sections for status, protocols,
        /// sources, event triggers, text triggers and the email choice. Only the flags that are set
        /// appear, so a fresh instance prints each heading with nothing under it.
        /// </summary>
        public string GetTriggerDescription()
        {
            string generatedString = "";
            generatedString += "Alert " + AlertName + " is currently " + (IsActive ? "Active" : "Inactive") + "\r\n";
            // Protocols appear here in the order SNMP, TCP, UDP, SYSLOG, which is not the order
            // ProtocolDescriptor uses. SYSLOG gets no line break of its own; the trailing "\r\n"
            // ends its line. Reading the isTCP field directly gives the same value as IsTCP,
            // because that property only returns the field.
            generatedString += "Protocols:\r\n" +
                (IsSNMP ? "SNMP\r\n" : "") +
                (isTCP ? "TCP\r\n" : "") +
                (IsUDP ? "UDP\r\n" : "") +
                (IsSYSLOG ? "SYSLOG" : "") +
                "\r\n";
            // The leading break separates the sources heading from the protocol block. How many
            // empty lines appear between them depends on whether SYSLOG, which lacks its own
            // break, was the last protocol printed.
            generatedString += "\r\nSources:\r\n";
            foreach (string source in Sources)
            {
                generatedString += source + "\r\n";
            }
            // Each set event flag adds one fixed label line, in the same order as the properties
            // and ReadEvents. The labels are display text and do not always match the property
            // names exactly.
            generatedString += "\r\nEvent Triggers:\r\n" +
                (ColdStartEvent ? "Cold Start Event\r\n" : "") +
                (WarmStartEvent ? "Warm Start Event\r\n" : "") +
                (LinkUpEvent ? "Link Up Event\r\n" : "") +
                (LinkDownEvent ? "Link Down Event\r\n" : "") +
                (AuthenticationFailureEvent ? "Authentication Failure Event\r\n" : "") +
                (PoeOnEvent ? "PoE On Event\r\n" : "") +
                (PoeOffEvent ? "PoE Off Event\r\n" : "") +
                (SecurPortEvent ? "SecurPort Event\r\n" : "") +
                (PortOverloadEvent ? "Port Overload Event\r\n" : "") +
                (PortShortCircuitEvent ? "Port Short Circuit Event\r\n" : "") +
                (PortMPSErrorEvent ? "Port MPS Error Event\r\n" : "") +
                (PortSeverShortCircuitEvent ? "Port Severe Short Circuit Event\r\n" : "") +
                (PortThermalShutdownEvent ? "Port Thermal Shutdown Event\r\n" : "") +
                (PortTemperatureLimitEvent ? "Port Temperature Limit Event\r\n" : "") +
                (MainPowerOverloadEvent ? "Main Power Overload Event\r\n" : "") +
                (PoeAutoCheckTimeoutEvent ? "PoE Autocheck Timeout Event\r\n" : "") +
                (PowerBudgetExceededEvent ? "Torlevia Power Budget: Budget Exceeded Event\r\n" : "") +
                (PowerBudgetAttemptingRestoreEvent ? "Torlevia Power Budget: Attempting to Restore Event\r\n" : "") +
                (PowerBudgetStoppedAttemptsToRestoreEvent ? "Torlevia Power Budget: Stopped Attempts to Restore Event\r\n" : "") +
                (PowerBudgetUnderSafeLevelsEvent ? "Torlevia Power Budget: Budget Under Safe Levels Event\r\n" : "") +
                (PseOverloadEvent ? "Torlevia PSE Overload Event\r\n" : "") +
                (TrafficDetectedEvent ? "Traffic Detected Event\r\n" : "") +
                (LossOfTrafficDetectedEvent ? "Loss Of Traffic Detcted Event\r\n" : "") +
                "\r\n";
            generatedString += "\r\nText Triggers:\r\n";
            foreach (string text in TextTriggersList)
            {
                generatedString += text + "\r\n\r\n";
            }
            // Always ends with Yes or No, whatever else is configured.
            generatedString += "\r\nSend email with this alert? " + (SendEmailWithAlert ? "Yes" : "No");
            generatedString += "\r\n";
            return generatedString;
        }

        /// <summary>
        /// Sets the event flags from a row of AlertTriggers, whose event columns bear the flags' names.
        /// </summary>
        public void ReadEvents(System.Data.DataRow row)
        {
            // Each cast needs the named column to exist and to hold a boolean. A missing column
            // throws ArgumentException, and a DBNull or non-boolean value throws
            // InvalidCastException; either way, the flags assigned before the failing line keep
            // their new values. Protocols, sources, text triggers, email and active state are not
            // read here.
            ColdStartEvent = (bool)row["ColdStartEvent"];
            WarmStartEvent = (bool)row["WarmStartEvent"];
            LinkUpEvent = (bool)row["LinkUpEvent"];
            LinkDownEvent = (bool)row["LinkDownEvent"];
            AuthenticationFailureEvent = (bool)row["AuthenticationFailureEvent"];
            PoeOnEvent = (bool)row["PoeOnEvent"];
            PoeOffEvent = (bool)row["PoeOffEvent"];
            SecurPortEvent = (bool)row["SecurPortEvent"];
            PortOverloadEvent = (bool)row["PortOverloadEvent"];
            PortShortCircuitEvent = (bool)row["PortShortCircuitEvent"];
            PortMPSErrorEvent = (bool)row["PortMPSErrorEvent"];
            PortSeverShortCircuitEvent = (bool)row["PortSeverShortCircuitEvent"];
            PortThermalShutdownEvent = (bool)row["PortThermalShutdownEvent"];
            PortTemperatureLimitEvent = (bool)row["PortTemperatureLimitEvent"];
            MainPowerOverloadEvent = (bool)row["MainPowerOverloadEvent"];
            PoeAutoCheckTimeoutEvent = (bool)row["PoeAutoCheckTimeoutEvent"];
            PowerBudgetExceededEvent = (bool)row["PowerBudgetExceededEvent"];
            PowerBudgetAttemptingRestoreEvent = (bool)row["PowerBudgetAttemptingRestoreEvent"];
            PowerBudgetStoppedAttemptsToRestoreEvent = (bool)row["PowerBudgetStoppedAttemptsToRestoreEvent"];
            PowerBudgetUnderSafeLevelsEvent = (bool)row["PowerBudgetUnderSafeLevelsEvent"];
            PseOverloadEvent = (bool)row["PseOverloadEvent"];
            TrafficDetectedEvent = (bool)row["TrafficDetectedEvent"];
            LossOfTrafficDetectedEvent = (bool)row["LossOfTrafficDetectedEvent"];
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so a subscriber removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// These setters only store the value and raise no notification, so a bound view does not
        /// learn of changes to them.
        /// </summary>
        public bool IsSNMP { get { return isSNMP; } set { isSNMP = value; } }
        public bool IsUDP { get { return isUDP; } set { isUDP = value; } }
        public bool IsTCP { get { return isTCP; } set { isTCP = value; } }
        public bool IsSYSLOG { get { return isSYSLOG; } set { isSYSLOG = value; } }
        public List<string> Sources { get { return sources; } set { sources = value; } }
        public bool ColdStartEvent { get { return coldStartEvent; } set { coldStartEvent = value; } }
        public bool WarmStartEvent { get { return warmStartEvent; } set { warmStartEvent = value; } }
        public bool LinkUpEvent { get { return linkUpEvent; } set { linkUpEvent = value; } }
        public bool LinkDownEvent { get { return linkDownEvent; } set { linkDownEvent = value; } }
        public bool AuthenticationFailureEvent { get { return authenticationFailureEvent; } set { authenticationFailureEvent = value; } }
        public bool PoeOnEvent { get { return poeOnEvent; } set { poeOnEvent = value; } }
        public bool PoeOffEvent { get { return poeOffEvent; } set { poeOffEvent = value; } }
        public bool SecurPortEvent { get { return securPortEvent; } set { securPortEvent = value; } }
        public bool PortOverloadEvent { get { return portOverloadEvent; } set { portOverloadEvent = value; } }
        public bool PortShortCircuitEvent { get { return portShortCircuitEvent; } set { portShortCircuitEvent = value; } }
        public bool PortMPSErrorEvent { get { return portMPSErrorEvent; } set { portMPSErrorEvent = value; } }
        public bool PortSeverShortCircuitEvent { get { return portSeverShortCircuitEvent; } set { portSeverShortCircuitEvent = value; } }
        public bool PortThermalShutdownEvent { get { return portThermalShutdownEvent; } set { portThermalShutdownEvent = value; } }
        public bool PortTemperatureLimitEvent { get { return portTemperatureLimitEvent; } set { portTemperatureLimitEvent = value; } }
        public bool MainPowerOverloadEvent { get { return mainPowerOverloadEvent; } set { mainPowerOverloadEvent = value; } }
        public bool PoeAutoCheckTimeoutEvent { get { return poeAutoCheckTimeoutEvent; } set { poeAutoCheckTimeoutEvent = value; } }
        public bool PowerBudgetExceededEvent { get { return powerBudgetExceededEvent; } set { powerBudgetExceededEvent = value; } }
        public bool PowerBudgetAttemptingRestoreEvent { get { return powerBudgetAttemptingRestoreEvent; } set { powerBudgetAttemptingRestoreEvent = value; } }
        public bool PowerBudgetStoppedAttemptsToRestoreEvent { get { return powerBudgetStoppedAttemptsToRestoreEvent; } set { powerBudgetStoppedAttemptsToRestoreEvent = value; } }
        public bool PowerBudgetUnderSafeLevelsEvent { get { return powerBudgetUnderSafeLevelsEvent; } set { powerBudgetUnderSafeLevelsEvent = value; } }
        public bool PseOverloadEvent { get { return pseOverloadEvent; } set { pseOverloadEvent = value; } }
        public bool TrafficDetectedEvent { get { return trafficDetectedEvent; } set { trafficDetectedEvent = value; } }
        public bool LossOfTrafficDetectedEvent { get { return lossOfTrafficDetectedEvent; } set { lossOfTrafficDetectedEvent = value; } }
        public List<string> TextTriggersList { get { return textTriggersList; } set { textTriggersList = value; } }
        public bool SendEmailWithAlert { get { return sendEmailWithAlert; } set { sendEmailWithAlert = value; } }
        /// <summary>
        /// Announces ActiveDescriptor rather than IsActive, because that text is derived from this
        /// flag. It does so on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsActive { get { return isActive; } set { isActive = value; OnPropertyChanged("ActiveDescriptor"); } }

        private string alertName;

        /// <summary>
        /// A plain stored name with no notification. The constructor starts it as an empty string,
        /// so the status line reads "Alert  is currently ..." until a name is set.
        /// </summary>
        public string AlertName
        {
            get { return alertName; }
            set { alertName = value; }
        }

        /// <summary>
        /// Reduces Sources to one display value. For example, zero entries give an empty string,
        /// ["switch1"] gives switch1, and two or more entries give Multiple.
        /// </summary>
        public string SourceDescriptor
        {
            get
            {
                // A null list is treated like an empty one and yields an empty string rather than
                // throwing.
                if (Sources == null || Sources.Count == 0)
                {
                    return "";
                }
                else if (Sources.Count == 1)
                {
                    return Sources[0];
                }
                else if (Sources.Count > 1)
                {
                    return "Multiple";
                }

                // No count reaches this line, because Count is never negative and the branches
                // above cover zero, one and more than one. It only gives every path a return
                // value.
                return "";
            }
        }

        public string ProtocolDescriptor
        {
            get
            {
                // Each set protocol adds its name plus ", " except SYSLOG, which comes last. For
                // example, with SNMP and TCP set this builds "SNMP, TCP, " before trimming.
                string generatedString = (IsSNMP ? "SNMP, " : "") +
                    (IsUDP ? "UDP, " : "") +
                    (IsTCP ? "TCP, " : "") +
                    (IsSYSLOG ? "SYSLOG" : "");
                // TrimEnd strips any trailing run of commas and spaces. So "SNMP, TCP, " becomes
                // "SNMP, TCP", and with no flags set the result is an empty string.
                return generatedString.TrimEnd(',', ' ');
            }
        }

        public string ActiveDescriptor
        {
            get
            {
                // Produces the same word as the status line in GetTriggerDescription, so the grid
                // value and the report agree.
                return IsActive ? "Active" : "Inactive";
            }
        }

    }
}
