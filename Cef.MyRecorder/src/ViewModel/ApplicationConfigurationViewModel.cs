/*
 * Loads the application settings from the configuration service into bindable properties and lets
 * a dialog edit them through property changes and three folder pickers. It then writes them back
 * as strings keyed by setting name. The constructor reads each value once and turns the
 * image-search timeout from milliseconds into seconds. ApplyAndClose saves every setting in one
 * pass, sets ChangesMade and closes. All three folder pickers share one rule: a folder under the
 * user documents folder is stored relative to it, and any other folder as a full path.
 */
using Cef.MyRecorder.Service;
using Cef.Replay.Engine.Wpf;
using GalaSoft.MvvmLight.Command;
using System;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// Edits a copy of the settings read at construction. Nothing is stored until ApplyAndClose;
    /// closing any other way discards the edits.
    /// </summary>
    public class ApplicationConfigurationViewModel : ClosableViewModel
    {
        #region Constructor

        public ApplicationConfigurationViewModel()
        {
            // None of the commands has a can-execute check, so their buttons are always enabled.
            this.ApplyCommand = new RelayCommand(ApplyAndClose);
            this.OpenSelectSaveDirectoryDialogCommand = new RelayCommand(OpenSelectSaveDirectoryDialog);
            this.OpenSelectImageDirectoryDialogCommand = new RelayCommand(OpenSelectImageDirectoryDialog);
            this.OpenSelectDownloadDirectoryDialogCommand = new RelayCommand(OpenSelectDownloadDirectoryDialog);

            // The service is fetched once and reused for every read below.
            var appSettingSvc = ServiceLocator.ApplicationConfigurationService;
            // Fields are set directly rather than through the properties, so no change
            // notifications are raised while the view model is built.
            this._saveDirectory = appSettingSvc.GetSaveDirectory(true);
            this._imageDirectory = appSettingSvc.GetImageDirectory(true);
            this._downloadDirectory = appSettingSvc.GetDownloadDirectory(true);
            // The timeout is stored in milliseconds but edited in whole seconds. Integer division
            // truncates: 2500 becomes 2.
            this._findImageTimeout = appSettingSvc.GetFindImageTimeout() / 1000;
            this._defaultRecordingMode = appSettingSvc.GetDefaultRecordingMode();
            this._loggingEnabled = appSettingSvc.GetLoggingEnabled();
            this._showUserMovementsOnReplay = appSettingSvc.GetShowUserMovementsOnReplay();
            this._replaySpeed = appSettingSvc.GetReplaySpeed();
        }

        #endregion

        #region Field

        /// <summary>
        /// Starts false and becomes true only in ApplyAndClose, so a false value after the window
        /// closes means the edits were not applied.
        /// </summary>
        private bool _changesMade;

        private string _saveDirectory;
        private string _imageDirectory;
        private string _downloadDirectory;
        private int _findImageTimeout;
        private RecordRecordingMode _defaultRecordingMode;
        private bool _loggingEnabled;
        private bool _showUserMovementsOnReplay;
        private WpfReplayEngineReplaySpeed _replaySpeed;

        #endregion

        #region Property

        public bool ChangesMade
        {
            get { return this._changesMade; }
            set { Set(ref this._changesMade, value); }
        }

        /// <summary>
        /// Holds whatever the service returned or the picker produced: a path relative to the user
        /// documents folder or a full path.
        /// </summary>
        public string SaveDirectory
        {
            get { return this._saveDirectory; }
            set { Set(ref this._saveDirectory, value); }
        }

        public string ImageDirectory
        {
            get { return this._imageDirectory; }
            set { Set(ref this._imageDirectory, value); }
        }

        public string DownloadDirectory
        {
            get { return this._downloadDirectory; }
            set { Set(ref this._downloadDirectory, value); }
        }

        public int FindImageTimeout
        {
            get { return this._findImageTimeout; }
            set { Set(ref this._findImageTimeout, value); }
        }

        public RecordRecordingMode DefaultRecordingMode
        {
            get { return this._defaultRecordingMode; }
            set { Set(ref this._defaultRecordingMode, value); }
        }

        public bool LoggingEnabled
        {
            get { return this._loggingEnabled; }
            set { Set(ref this._loggingEnabled, value); }
        }

        public bool ShowUserMovementsOnReplay
        {
            get { return this._showUserMovementsOnReplay; }
            set { Set(ref this._showUserMovementsOnReplay, value); }
        }

        public WpfReplayEngineReplaySpeed ReplaySpeed
        {
            get { return this._replaySpeed; }
            set { Set(ref this._replaySpeed, value); }
        }

        #endregion

        #region Command

        public RelayCommand ApplyCommand { get; private set; }

        public RelayCommand OpenSelectSaveDirectoryDialogCommand { get; private set; }

        public RelayCommand OpenSelectImageDirectoryDialogCommand { get; private set; }

        public RelayCommand OpenSelectDownloadDirectoryDialogCommand { get; private set; }

        #endregion

        #region Method

        /// <summary>
        /// Values are saved as they stand, with no checks: a blank directory is stored blank, and a
        /// timeout of 0 is stored as "0".
        /// </summary>
        public void ApplyAndClose()
        {
            // These key strings must match the names the service reads back. Renaming a property
            // does not rename its key.
            ServiceLocator.ApplicationConfigurationService.SaveSetting("SaveDirectory", this.SaveDirectory);
            ServiceLocator.ApplicationConfigurationService.SaveSetting("ImageDirectory", this.ImageDirectory);
            ServiceLocator.ApplicationConfigurationService.SaveSetting("DownloadDirectory", this.DownloadDirectory);
            // Seconds are converted back to milliseconds: 2 becomes "2000". A stored 2500
            // therefore comes back as 2000 after an apply.
            ServiceLocator.ApplicationConfigurationService.SaveSetting("FindImageTimeout", (this.FindImageTimeout * 1000).ToString());
            // Enums and booleans are written with ToString, so the stored text is the member name
            // or True/False.
            ServiceLocator.ApplicationConfigurationService.SaveSetting("DefaultRecordingMode", this.DefaultRecordingMode.ToString());
            ServiceLocator.ApplicationConfigurationService.SaveSetting("LoggingEnabled", this.LoggingEnabled.ToString());
            ServiceLocator.ApplicationConfigurationService.SaveSetting("ShowUserMovementsOnReplay", this.ShowUserMovementsOnReplay.ToString());
            ServiceLocator.ApplicationConfigurationService.SaveSetting("ReplaySpeed", this.ReplaySpeed.ToString());

            // Set before closing so the opener can check it once the window is gone.
            this.ChangesMade = true;
            this.Close();
        }

        /// <summary>
        /// Asks the window service for a folder and, if one is picked, stores it in SaveDirectory,
        /// shortened when it lies under the user documents folder.
        /// </summary>
        public void OpenSelectSaveDirectoryDialog()
        {
            // Read before the dialog opens; this folder plus a separator is the prefix tested
            // below.
            var rootDir = ServiceLocator.ApplicationConfigurationService.GetUserDocDirectory();

            var directory = ServiceLocator.WindowService.ShowSelectDirectoryDialog();

            // A cancelled dialog gives a blank result, and the current value is kept.
            if (!string.IsNullOrWhiteSpace(directory))
            {
                // A folder inside the one that relative settings resolve against is kept relative
                // to it; a folder outside it stays a full path.
                if (directory.StartsWith(rootDir + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    directory = directory.Substring(rootDir.Length + 1);
                // For a root of C:\Docs, a pick of c:\docs\Rec\Shots matches case-insensitively
                // and becomes Rec\Shots once the root's length plus one separator is cut off.
                // Picking C:\Docs itself or C:\DocsOld does not match, so the full path is kept.
                this.SaveDirectory = directory;
            }
        }

        /// <summary>
        /// Same steps as OpenSelectSaveDirectoryDialog, storing the result in ImageDirectory.
        /// </summary>
        public void OpenSelectImageDirectoryDialog()
        {
            var rootDir = ServiceLocator.ApplicationConfigurationService.GetUserDocDirectory();
            var directory = ServiceLocator.WindowService.ShowSelectDirectoryDialog();

            if (!string.IsNullOrWhiteSpace(directory))
            {
                if (directory.StartsWith(rootDir + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    directory = directory.Substring(rootDir.Length + 1);
                this.ImageDirectory = directory;
            }
        }

        /// <summary>
        /// Same steps as OpenSelectSaveDirectoryDialog, storing the result in DownloadDirectory.
        /// </summary>
        public void OpenSelectDownloadDirectoryDialog()
        {
            var rootDir = ServiceLocator.ApplicationConfigurationService.GetUserDocDirectory();
            var directory = ServiceLocator.WindowService.ShowSelectDirectoryDialog();

            if (!string.IsNullOrWhiteSpace(directory))
            {
                if (directory.StartsWith(rootDir + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    directory = directory.Substring(rootDir.Length + 1);
                this.DownloadDirectory = directory;
            }
        }

        #endregion
    }
}
