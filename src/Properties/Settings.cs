using System.Configuration;

namespace HealthMonitor.Properties
{
    /// <summary>
    /// The program's settings, read and written through Settings.Default["key"]. The registration
    /// key's modulus and exponent ship empty.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string NetObserverPath
        {
            get { return (string)this["NetObserverPath"]; }
            set { this["NetObserverPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string connectionString
        {
            get { return (string)this["connectionString"]; }
            set { this["connectionString"] = value; }
        }

        /// <summary>
        /// The password of the database file, a setting so that an installation can choose its
        /// own before the database is made; the default is the one older databases have.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("admin")]
        public string DatabasePassword
        {
            get { return (string)this["DatabasePassword"]; }
            set { this["DatabasePassword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SerialNumber
        {
            get { return (string)this["SerialNumber"]; }
            set { this["SerialNumber"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FingerPrint
        {
            get { return (string)this["FingerPrint"]; }
            set { this["FingerPrint"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LicenseKey
        {
            get { return (string)this["LicenseKey"]; }
            set { this["LicenseKey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RegistrationKeyMod
        {
            get { return (string)this["RegistrationKeyMod"]; }
            set { this["RegistrationKeyMod"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RegistrationKeyExp
        {
            get { return (string)this["RegistrationKeyExp"]; }
            set { this["RegistrationKeyExp"] = value; }
        }
    }
}
