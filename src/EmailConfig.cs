using System.Collections.Generic;

namespace HealthMonitor
{
    /// <summary>
    /// E-mail settings as stored in EmailConfiguration, with the addresses of EmailRecipients.
    /// Recipients starts empty rather than null.
    /// </summary>
    public class EmailConfig
    {
        public EmailConfig()
        {
            Recipients = new List<string>();
        }

        public string SmtpServer { get; set; }
        public int Port { get; set; }
        public bool IsSSL { get; set; }
        public string Address { get; set; }
        public string Password { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsAlertEmail { get; set; }
        public List<string> Recipients { get; set; }
    }
}
