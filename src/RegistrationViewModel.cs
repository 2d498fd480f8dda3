/*
 * Checks a serial number and licence key typed on the registration page and records them once both
 * pass. The Register command runs RegisterPressed, which reads the SerialNumber and LicenseKey
 * properties the page binds to. It verifies the serial number and stores it with its fingerprint
 * in Settings, then decodes and verifies the key. Only after both pass does it append them to
 * CONFIG.INI, store the key and move to the sign-out page. Any failure sets
 * RegistrationErrorMessage and returns early.
 */
using System;
using System.IO;
using System.Windows.Input;
using HealthMonitor.Properties;

namespace HealthMonitor
{
    /// <summary>
    /// View model for the registration page. A serial number and licence key that the program's
    /// own checks accept are written to Config\CONFIG.INI, where the start code reads them.
    /// </summary>
    class RegistrationViewModel : BaseViewModel
    {
        public RegistrationViewModel()
        {
            Register = new RelayCommand(RegisterPressed);
        }

        private ICommand register;
        public ICommand Register
        {
            get { return register; }
            set { register = value; }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set { SetField(ref serialNumber, value); }
        }

        private string licenseKey;
        public string LicenseKey
        {
            get { return licenseKey; }
            set { SetField(ref licenseKey, value); }
        }

        private string registrationErrorMessage;
        public string RegistrationErrorMessage
        {
            get { return registrationErrorMessage; }
            set { SetField(ref registrationErrorMessage, value); }
        }

        private void RegisterPressed(object parameter)
        {
            // Null counts as empty and the outer spaces are trimmed, so " ABC " is checked and
            // stored as "ABC".
            string sn = (SerialNumber ?? "").Trim();
            string key = (LicenseKey ?? "").Trim();

            if (!ApplicationViewModel.VerifySerialNumber(sn))
            {
                RegistrationErrorMessage = "The serial number is not valid.";
                return;
            }

            // The fingerprint is set as the start code sets it for a serial number.
            Settings.Default["SerialNumber"] = sn;
            // These two settings are written before the key is checked, so a rejected key still
            // leaves them set.
            Settings.Default["FingerPrint"] = Convert.ToBase64String(ApplicationViewModel.GenerateUniqueHash(sn));

            bool isValid;
            // A key that is not Base64, such as "abc!", makes FromBase64String throw, and any
            // exception here counts as an invalid key, so the user sees the message rather than an
            // error.
            try
            {
                isValid = ApplicationViewModel.VerifyLicenseKey(Convert.FromBase64String(key));
            }
            catch
            {
                isValid = false;
            }
            if (!isValid)
            {
                RegistrationErrorMessage = "The licence key is not valid for this serial number and computer.";
                return;
            }

            string configFile = AppDomain.CurrentDomain.BaseDirectory + "\\Config\\CONFIG.INI";
            // Each entry is a name, a '|' and a value on its own line. Every successful
            // registration appends again rather than replacing.
            File.AppendAllText(configFile, "\nSerialNumber|" + sn + "\nLicenseKey|" + key + "\n");
            Settings.Default["LicenseKey"] = key;
            RegistrationErrorMessage = "";
            ChangePageToSignOut(null);
        }
    }
}
