/*
 * Backs an email settings page by holding the SMTP settings, sender credentials, message text and
 * recipient list as bindable properties, with its buttons exposed as commands. LoadViewModel must
 * run first: it fills every field from an EmailConfig, takes the user name and privilege from the
 * page arguments, and stores the callback the save step later invokes. Adding and deleting
 * recipients only edits the in-memory list. The test button sends one message per recipient with
 * the current values, and the save button rewrites the database tables inside a transaction and,
 * after a successful commit, hands a fresh EmailConfig to that callback. The back button returns
 * to the Intro page, passing the same user name and privilege.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Windows;
using System.Windows.Input;

namespace HealthMonitor
{
    class EmailViewModel : BaseViewModel
    {
        //First Set of UI Elements
        private ICommand backButton;
        private string newRecipient;
        private ICommand addRecipientButton;
        private Boolean canAddRecipient;

        /// <summary>
        /// Replaced whole by LoadViewModel; assign through the Recipients property, not this field,
        /// because the setter attaches the change handler.
        /// </summary>
        private ObservableCollection<string> recipients;
        /// <summary>
        /// Typed object so it can take whatever the list selection binds; only a string selection
        /// can be deleted.
        /// </summary>
        private object selectedRecipient;
        private ICommand deleteSelectedButton;
        private Boolean canDeleteSelected;

        private string smtpServer;
        /// <summary>
        /// Kept as text for the input box; it is parsed with int.Parse when sending and with
        /// TryParse after saving.
        /// </summary>
        private String port;
        private Boolean enableSSL;
        private String emailAddress;
        private String emailPassword;
        private String subject;
        private String body;
        private ICommand sendTestEmailButton;
        private Boolean canSendTestEmail;

        private ICommand saveConfigurationButton;
        private bool canSaveConfiguration;

        private bool isAlertEmail;

        /// <summary>
        /// Callback supplied by the caller that receives the configuration after a committed save;
        /// it stays null until LoadViewModel runs.
        /// </summary>
        private Action<EmailConfig> refreshEmail;

        public EmailViewModel()
        {
            #region Defining Commands

            //First Set of UI Elements
            BackButton = new RelayCommand(this.ChangePageBack, param => true);
            // Each command's can-execute check reads one of these flags. All are set true here,
            // nothing in this class sets one back to false, and their setters raise no change
            // notification.
            CanAddRecipient = true;
            AddRecipientButton = new RelayCommand(this.AddRecipientButtonPressed, param => this.CanAddRecipient);
            CanDeleteSelected = true;
            DeleteSelectedButton = new RelayCommand(this.DeleteSelectedButtonPressed, param => this.CanDeleteSelected);
            CanSendTestEmail = true;
            SendTestEmailButton = new RelayCommand(this.SendTestEmailButtonPressed, param => this.CanSendTestEmail);
            CanSaveConfiguration = true;
            SaveConfigurationButton = new RelayCommand(this.SaveConfigurationButtonPressed, param => this.CanSaveConfiguration);
            
            #endregion
        }

        public void LoadViewModel(ChangePageEventArgs args, EmailConfig email, Action<EmailConfig> RefreshEmailConfig)
        {
            // The page arguments must carry at least two strings: index 0 is the user name and
            // index 1 the privilege, the same order ChangePageBack sends back.
            Username = args.StringProperties[0];
            Privilege = args.StringProperties[1];

            SMTPServer = email.SmtpServer;
            // The items are copied into a new collection, so adding or deleting recipients leaves
            // email.Recipients untouched until a save builds a new list.
            Recipients = new ObservableCollection<string>(email.Recipients);
            Port = email.Port.ToString();
            EnableSSL = email.IsSSL;
            EmailAddress = email.Address;
            EmailPassword = email.Password;
            Subject = email.Subject;
            Body = email.Body;
            IsAlertEmail = email.IsAlertEmail;
            RefreshEmail = RefreshEmailConfig;

        }

        #region UIProperties
        public void AddRecipientButtonPressed(object param)
        {
            // Adds the box's text as it stands and then clears the box, so the list can hold empty
            // or repeated entries.
            Recipients.Add(NewRecipient);
            NewRecipient = "";
        }

        public void DeleteSelectedButtonPressed(object param)
        {
            // A selection that is not a string, or no selection at all, yields null and the delete
            // does nothing.
            string recipient = SelectedRecipient as string;
            if (!string.IsNullOrEmpty(recipient))
            {
                // Remove drops only the first equal entry, so if an address was added twice, one
                // copy remains.
                Recipients.Remove(recipient);

            }
        }

        public void OnSelectedRecipientChanged(object param)
        {

        }

        public void SendTestEmailButtonPressed(object param)
        {      
            try
            {
                // MailAddress throws on a malformed address, which lands in the catch below; the
                // same address also serves as display name and as the login user name.
                MailAddress fromAddress = new MailAddress(EmailAddress, EmailAddress);

                MailAddress toAddress;
                String fromPassword = EmailPassword;
                String subject = Subject;
               
                // One client serves every message, and disposing it at the end of the block closes
                // its connection.
                using (SmtpClient smtp = new SmtpClient
                {
                    Host = this.SMTPServer,
                    Port = int.Parse(Port),
                    EnableSsl = this.EnableSSL,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(fromAddress.Address, fromPassword)
                })
                {
                    // Each recipient gets a separate message, so no one sees the other addresses.
                    // A failure partway stops the loop: earlier recipients have already been sent
                    // mail, yet only the error box appears.
                    foreach (String recipient in Recipients)
                    {
                        toAddress = new MailAddress(recipient, recipient);
                        using (var message = new MailMessage(fromAddress, toAddress)
                        {
                            Subject = subject,
                            Body = Body
                        })

                        smtp.Send(message);
                    }
                }

                // Also reached when the list is empty, in which case no mail went out.
                MessageBox.Show("Test Email has been sent to recipients.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            
            catch
            {
                // Every exception, whether from parsing, address format, authentication or
                // delivery, ends in this same message.
                MessageBox.Show("Could not configure outgoing email with the specified configurations. Please reenter the information properly.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void SaveConfigurationButtonPressed(object param)
        {
            MessageBoxResult answer = MessageBox.Show("Are you sure you want to override the saved configurations?", "Attention", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Only an explicit No cancels; with YesNo buttons the only other result is Yes.
            if (answer == MessageBoxResult.No)
                return;

            //Save to Database using the DBUtil Class
            bool saved;
            using (DBUtil connection = new DBUtil())
            {
                connection.Establish_DB_Connection();
                connection.Begin_Transaction();

                // Both tables are emptied first, so a completed save leaves one configuration row
                // and exactly the recipients now in the list; a failed one leaves both as they were.
                string sql = "DELETE FROM EmailRecipients";
                connection.Establish_DB_Command(sql);
                connection.Execute_SQL();
                sql = "DELETE FROM EmailConfiguration";
                connection.Establish_DB_Command(sql);
                connection.Execute_SQL();
                
                try
                {
                    // Execute_SQL shows and logs a failure of this column change instead of
                    // throwing, and the save is then rolled back at the commit below.
                    sql = "ALTER TABLE EmailConfiguration ALTER COLUMN Password nvarchar(400) NOT NULL";
                    connection.Establish_DB_Command(sql);
                    connection.Execute_SQL();
            

                }
                catch
                {

                }

                // Port is stored as the text typed in the box rather than as a parsed number, and
                // the password goes in encrypted through CryptographyUtils.
                sql = "INSERT INTO EmailConfiguration(SMTPServer, Port, IsSSL, Address, Password, Subject, Body, IsAlertEmail) VALUES (@smtp, @port, @isssl, @add, @pass, @subject, @body, @isalertemail)";
                connection.Establish_DB_Command(sql);
                connection.CmdToExecute.Parameters.AddWithValue("@smtp", SMTPServer);
                connection.CmdToExecute.Parameters.AddWithValue("@port", Port);
                connection.CmdToExecute.Parameters.AddWithValue("@isssl", EnableSSL);
                connection.CmdToExecute.Parameters.AddWithValue("@add", EmailAddress);
                connection.CmdToExecute.Parameters.AddWithValue("@pass", CryptographyUtils.Encrypt(EmailPassword));
                connection.CmdToExecute.Parameters.AddWithValue("@subject", Subject);
                connection.CmdToExecute.Parameters.AddWithValue("@body", Body);
                connection.CmdToExecute.Parameters.AddWithValue("@isalertemail", IsAlertEmail);
                
                connection.Execute_SQL();

                // One insert per list entry, in list order; an empty list leaves the recipients
                // table empty.
                foreach (String recipient in Recipients)
                {
                    sql = "INSERT INTO EmailRecipients(Recipient) VALUES (@rec)";
                    connection.Establish_DB_Command(sql);
                    connection.CmdToExecute.Parameters.AddWithValue("@rec", recipient);
                    connection.Execute_SQL();
                }
                // Commit_Transaction reports success as a bool, and the connection is closed
                // whatever it returns.
                saved = connection.Commit_Transaction();
                connection.Close_DB_Connection();
            }
            // After a failed commit, no success box appears and RefreshEmail is not called.
            if (!saved)
                return;
            
            MessageBox.Show("Email configuration saved successfully.", "Success!", MessageBoxButton.OK, MessageBoxImage.Information);

            // The new config is built from the page's values rather than read back from the
            // database, so it carries the plaintext password, not the encrypted one that was
            // stored.
            EmailConfig emailConfig = new EmailConfig();
            emailConfig.SmtpServer = this.SMTPServer;
            int portNumber;
            // TryParse leaves 0 when the text is not a number, so "587" gives 587 and "abc" gives
            // 0, while the database already holds the text as typed.
            Int32.TryParse(this.Port, out portNumber);
            emailConfig.Port = portNumber;
            emailConfig.IsSSL = this.EnableSSL;
            emailConfig.Address = this.EmailAddress;
            emailConfig.Password = this.EmailPassword;
            emailConfig.Subject = this.Subject;
            emailConfig.Body = this.Body;
            emailConfig.IsAlertEmail = IsAlertEmail;
            // ToList copies the items, so later edits on this page do not change the list passed
            // on.
            emailConfig.Recipients = Recipients.ToList<string>();
            
            // Relies on LoadViewModel having stored the callback; before that it is null and this
            // call throws.
            RefreshEmail(emailConfig);     
        }

        public void ChangePageBack(object parameter)
        {
            ChangePageEventArgs changePage = new ChangePageEventArgs();
            changePage.NextPage = typeof(Intro);
            // Sends the user name and privilege back in the order LoadViewModel reads them, index
            // 0 then index 1.
            changePage.StringProperties = new string[] { this.Username, this.Privilege };
            OnChangePage(changePage);
        }
        #endregion

        #region UIProperties for Email Window
        public ICommand BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }
        public String NewRecipient
        {
            get { return newRecipient; }
            set { SetField(ref newRecipient, value, "NewRecipient"); }
        }
        public ICommand AddRecipientButton
        {
            get { return addRecipientButton; }
            set { addRecipientButton = value; }
        }
        public Boolean CanAddRecipient
        {
            get { return canAddRecipient; }
            set { canAddRecipient = value; }
        }
        public ObservableCollection<string> Recipients
        {
            get { return recipients; }
            set
            {
                SetField(ref recipients, value, "Recipients");
                // A null collection is stored and announced but gets no handler.
                if (value == null) return;
                // Each assigned collection gets a handler that reports the whole Recipients
                // property as changed on any add or remove, so bindings that watch the property
                // rather than the collection also refresh.
                recipients.CollectionChanged += (sender, args) =>
                {
                    OnPropertyChanged("Recipients");
                };
            }
        }
        public object SelectedRecipient
        {
            get { return selectedRecipient; }
            set
            {
                SetField(ref selectedRecipient, value, "SelectedRecipient");
            }
        }
        public ICommand DeleteSelectedButton
        {
            get { return deleteSelectedButton; }
            set { deleteSelectedButton = value; }
        }
        public Boolean CanDeleteSelected
        {
            get { return canDeleteSelected; }
            set { canDeleteSelected = value; }
        }
        public String SMTPServer
        {
            get { return smtpServer; }
            set { SetField(ref smtpServer, value, "SMTPServer"); }
        }
        public String Port
        {
            get { return port; }
            set { SetField(ref port, value, "Port"); }
        }
        public Boolean EnableSSL
        {
            get { return enableSSL; }
            set { SetField(ref enableSSL, value, "EnableSSL"); }
        }
        public String EmailAddress
        {
            get { return emailAddress; }
            set { SetField(ref emailAddress, value, "EmailAddress"); }
        }
        public String EmailPassword
        {
            get { return emailPassword; }
            set { SetField(ref emailPassword, value, "EmailPassword"); }
        }
        public String Subject
        {
            get { return subject; }
            set { SetField(ref subject, value, "Subject"); }
        }
        public String Body
        {
            get { return body; }
            set { SetField(ref body, value, "Body"); }
        }
        public ICommand SendTestEmailButton
        {
            get { return sendTestEmailButton; }
            set { SetField(ref sendTestEmailButton, value, "SendTestEmailButton"); }
        }
        public Boolean CanSendTestEmail
        {
            get { return canSendTestEmail; }
            set { canSendTestEmail = value; }
        }
        public ICommand SaveConfigurationButton
        {
            get { return saveConfigurationButton; }
            set { SetField(ref saveConfigurationButton, value, "SaveConfiguration"); }
        }
        public bool CanSaveConfiguration
        {
            get { return canSaveConfiguration; }
            set { canSaveConfiguration = value; }
        }

        public bool IsAlertEmail { get => isAlertEmail; set => SetField(ref isAlertEmail, value, "IsAlertEmail"); }

        public Action<EmailConfig> RefreshEmail
        {
            get { return refreshEmail; }
            set { refreshEmail = value; }
        }
        #endregion

    }
}
