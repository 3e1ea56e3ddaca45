using System.Configuration;

namespace ixdeVex.Properties
{
    /// <summary>
    /// The user's settings, kept between runs.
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
        public string BenchmarkLogLocation
        {
            get { return (string)this["BenchmarkLogLocation"]; }
            set { this["BenchmarkLogLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSerial
        {
            get { return (string)this["LastSerial"]; }
            set { this["LastSerial"] = value; }
        }
    }
}
