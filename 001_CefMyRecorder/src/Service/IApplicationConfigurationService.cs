namespace Cef.MyRecorder.Service
{
    #region Using Namespaces

    using Cef.MyRecorder.ViewModel;
    using Cef.Replay.Engine.Wpf;
    using System.Collections.Generic;

    #endregion

    public interface IApplicationConfigurationService
    {
        Dictionary<string, string> GetApplicationSettings();

        string GetApplicationVersion();

        string GetSetting(string key);

        void SaveSetting(string key, string value);

        string GetStartupPageUrl();

        string GetInstallOrUpdatePageUrl();

        string GetApplicationDirectory();

        void CheckAndCreateDirectories();

        string GetUserDocDirectory();

        void CheckAndCreateDirectory(string key);

        string GetSaveDirectory(bool absolute = true);

        string GetImageDirectory(bool absolute = true);

        string GetDownloadDirectory(bool absolute = true);

        RecordRecordingMode GetDefaultRecordingMode();

        WpfReplayEngineReplaySpeed GetReplaySpeed();

        int GetFindImageTimeout();

        bool GetLoggingEnabled();

        bool GetShowUserMovementsOnReplay();
    }
}
