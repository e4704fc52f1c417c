namespace Cef.MyRecorder.Service
{
    #region Using Namespaces

    using Cef.MyRecorder.ViewModel;
    using Cef.Replay.Engine.Wpf;

    #endregion

    public interface IApplicationConfigurationService
    {
        void SaveSetting(string key, string value);

        string GetStartupPageUrl();

        string GetApplicationDirectory();

        void CheckAndCreateDirectories();

        string GetUserDocDirectory();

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
