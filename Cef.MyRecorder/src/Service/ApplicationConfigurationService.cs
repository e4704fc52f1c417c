/*
 * Reads the application's user settings into a string dictionary on first use and offers typed
 * getters over it, along with cached lookups of the executable's file version and folder. Every
 * getter goes through GetSetting, which goes through GetApplicationSettings, so the first call
 * takes a snapshot of all settings and later reads come from it. SaveSetting writes to both the
 * snapshot and the persisted settings, which keeps the two in step. Directory settings may be
 * relative, in which case they are resolved against a fixed subfolder of the user's Personal
 * folder. CheckAndCreateDirectories makes sure the three configured directories exist on disk.
 */
namespace Cef.MyRecorder.Service
{
    #region Using Namespaces

    using Cef.MyRecorder.ViewModel;
    using Cef.Replay.Engine.Wpf;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Security.Permissions;

    #endregion

    public class ApplicationConfigurationService : IApplicationConfigurationService
    {
        /// <summary>
        /// Caches filled by their getters on first use. A null value, or a blank one for the two
        /// directory fields, means the value has not been computed yet.
        /// </summary>
        private string _appVersion;
        private Dictionary<string, string> _settings;
        private string _appDirectory;
        private string _userdocDirectory;

        public Dictionary<string, string> GetApplicationSettings()
        {
            // Once the dictionary is built, every caller gets the same instance, so all callers
            // share one snapshot.
            if(_settings != null)
                return _settings;

            _settings = new Dictionary<string, string>();

            foreach (SettingsProperty sp in Properties.Settings.Default.Properties)
            {
                // Each value is stored as its ToString() text, so typed settings such as integers
                // or booleans come back as strings and are parsed again by the getters below.
                _settings.Add(sp.Name, Properties.Settings.Default[sp.Name].ToString());
           }

            return _settings;
        }

        public string GetApplicationVersion()
        {
            // FileVersionInfo.FileVersion can be null when the file has no version resource; the
            // cache then stays null and the lookup is repeated on the next call.
            if (_appVersion == null)
            {
                var assembly = Assembly.GetExecutingAssembly();
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

                _appVersion = fileVersionInfo.FileVersion;
            }

            return _appVersion;
        }

        public string GetSetting(string key)
        {
            var settings = GetApplicationSettings();

            // An unknown key gives null rather than an exception, and callers such as the enum
            // getters pass that null straight on.
            return settings.ContainsKey(key) ? settings[key] : null;
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void SaveSetting(string key, string value)
        {
            var settings = GetApplicationSettings();

            // Only keys that already exist are updated; an unknown key is ignored, so no new
            // setting can be created here.
            if (settings.ContainsKey(key))
            {
                // The chained assignment puts the same value into the cached snapshot and the
                // persisted setting, and Save then writes it to the user configuration.
                Properties.Settings.Default[key] = settings[key] = value;
                Properties.Settings.Default.Save();
            }
        }

        public string GetStartupPageUrl()
        {
            return "https://recorder-home.example/home/" + string.Format("?version={0}", GetApplicationVersion());
        }

        public string GetInstallOrUpdatePageUrl()
        {
            return GetSetting("InstallOrUpdatePageUrl");
        }

        public string GetApplicationDirectory()
        {
            if (String.IsNullOrWhiteSpace(_appDirectory))
            {
                _appDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            return _appDirectory;
        }

        /// <summary>
        /// Validate than directories exist. If not, it will create the paths automatically.
        /// </summary>
        public void CheckAndCreateDirectories()
        {
            // Each call resolves its setting the same way the Get...Directory methods do, so the
            // folders created here match the paths those methods return.
            CheckAndCreateDirectory("SaveDirectory");
            CheckAndCreateDirectory("ImageDirectory");
            CheckAndCreateDirectory("DownloadDirectory");
        }

        public string GetUserDocDirectory()
        {
            if (String.IsNullOrWhiteSpace(_userdocDirectory))
            {
                // Relative directory settings are resolved against this folder, which is built
                // from the Personal special folder plus a fixed subfolder name.
                _userdocDirectory = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Calmeza");
            }

            return _userdocDirectory;
        }

        /// <summary>
        /// Validates that directory exists and it creates it if it doesn't.
        /// </summary>
        /// <param name="key"></param>
        public void CheckAndCreateDirectory(string key)
        {
            string dir = GetSetting(key);

            // A relative value such as "Images" becomes <Personal>\<subfolder>\Images, while a
            // rooted value such as "D:\Shots" is used as it stands.
            if (!Path.IsPathRooted(dir))
                dir = Path.Combine(GetUserDocDirectory(), dir);

            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        public string GetSaveDirectory(bool absolute = true)
        {
            var dir = GetSetting("SaveDirectory");

            // When absolute is false, the stored text is returned unchanged even if it is
            // relative.
            if (absolute && !Path.IsPathRooted(dir))
            {
                dir = Path.Combine(GetUserDocDirectory(), dir);
            }

            return dir;
        }

        public string GetImageDirectory(bool absolute = true)
        {
            var dir = GetSetting("ImageDirectory");

            // Resolved the same way as GetSaveDirectory.
            if (absolute && !Path.IsPathRooted(dir))
            {
                dir = Path.Combine(GetUserDocDirectory(), dir);
            }

            return dir;
        }

        public string GetDownloadDirectory(bool absolute = true)
        {
            var dir = GetSetting("DownloadDirectory");

            if (absolute && !Path.IsPathRooted(dir))
            {
                dir = Path.Combine(GetUserDocDirectory(), dir);
            }

            return dir;
        }

        public RecordRecordingMode GetDefaultRecordingMode()
        {
            // The parse ignores case; a stored name that matches no enum member makes Enum.Parse
            // throw.
            return (RecordRecordingMode)Enum.Parse(typeof(RecordRecordingMode), GetSetting("DefaultRecordingMode"), true);
        }

        public WpfReplayEngineReplaySpeed GetReplaySpeed()
        {
            return (WpfReplayEngineReplaySpeed)Enum.Parse(typeof(WpfReplayEngineReplaySpeed), GetSetting("ReplaySpeed"), true);
        }

        public int GetFindImageTimeout()
        {
            // Convert.ToInt32(null) returns 0, so a missing setting yields 0, while text that is
            // not a number throws a FormatException.
            return Convert.ToInt32(GetSetting("FindImageTimeout"));
        }

        public bool GetLoggingEnabled()
        {
            // A missing setting counts as false through the ?? fallback; Convert.ToBoolean accepts
            // "true" or "false" in any letter case.
            return Convert.ToBoolean(GetSetting("LoggingEnabled") ?? "false");
        }

        public bool GetShowUserMovementsOnReplay()
        {
            return Convert.ToBoolean(GetSetting("ShowUserMovementsOnReplay") ?? "false");
        }
    }
}
