using System.Configuration;

namespace Welnetec.Database {
    // Settings of the larger program, from the appSettings of the running program's config file,
    // one key per setting type and property: "SMS.ServerName", "SMS.Port". A missing key leaves the property null.
    public class ExternalSettings {
        public enum ExternalSettingType {
            SMS
        }

        /// <summary>
        /// The settings are read once, here; later edits to the file are not seen by this instance.
        /// </summary>
        public ExternalSettings(ExternalSettingType SettingType) {
            // The file itself, not ConfigurationManager.AppSettings: under Mono, System.Web's proxies swap that out.
            KeyValueConfigurationCollection locSettings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            ServerName = locSettings[SettingType + ".ServerName"]?.Value;
            // Port is kept as the raw text and never parsed.
            Port = locSettings[SettingType + ".Port"]?.Value;
        }

        public string ServerName { get; private set; }

        public string Port { get; private set; }
    }
}
