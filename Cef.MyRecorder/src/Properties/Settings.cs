namespace Cef.MyRecorder.Properties
{
    using System.Configuration;

    /// <summary>
    /// The user settings, all strings; ApplicationConfigurationService reads and saves them by name.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Folder of the saved records, relative to the folder GetUserDocDirectory makes in the user's documents unless rooted.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Records")]
        public string SaveDirectory
        {
            get { return (string)this["SaveDirectory"]; }
            set { this["SaveDirectory"] = value; }
        }

        /// <summary>
        /// Folder of the reference images and screenshots, relative like SaveDirectory.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Images")]
        public string ImageDirectory
        {
            get { return (string)this["ImageDirectory"]; }
            set { this["ImageDirectory"] = value; }
        }

        /// <summary>
        /// Folder the downloaded files are moved to, relative like SaveDirectory.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Downloads")]
        public string DownloadDirectory
        {
            get { return (string)this["DownloadDirectory"]; }
            set { this["DownloadDirectory"] = value; }
        }

        /// <summary>
        /// Image search timeout, in milliseconds.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("3000")]
        public string FindImageTimeout
        {
            get { return (string)this["FindImageTimeout"]; }
            set { this["FindImageTimeout"] = value; }
        }

        /// <summary>
        /// Recording mode the recorder starts in: Mouse or Image.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Mouse")]
        public string DefaultRecordingMode
        {
            get { return (string)this["DefaultRecordingMode"]; }
            set { this["DefaultRecordingMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public string LoggingEnabled
        {
            get { return (string)this["LoggingEnabled"]; }
            set { this["LoggingEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public string ShowUserMovementsOnReplay
        {
            get { return (string)this["ShowUserMovementsOnReplay"]; }
            set { this["ShowUserMovementsOnReplay"] = value; }
        }

        /// <summary>
        /// Fast, Medium or Slow.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Slow")]
        public string ReplaySpeed
        {
            get { return (string)this["ReplaySpeed"]; }
            set { this["ReplaySpeed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("https://recorder-home.example/install/")]
        public string InstallOrUpdatePageUrl
        {
            get { return (string)this["InstallOrUpdatePageUrl"]; }
            set { this["InstallOrUpdatePageUrl"] = value; }
        }
    }
}
