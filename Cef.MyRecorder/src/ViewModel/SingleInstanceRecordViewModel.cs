using System.IO;
using Cef.MyRecorder.Service;
using Cef.Replay.Model;
using Cef.Replay.Model.Extensions;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// The record view model of the single-instance window: the record and replay of
    /// MultiInstanceRecordViewModel, with the saved records list, the save dialog and the settings.
    /// </summary>
    public class SingleInstanceRecordViewModel : MultiInstanceRecordViewModel
    {
        private bool _showUserMovementsOnReplay;

        /// <summary>
        /// Starts on the start page, in Edit mode and in the default recording mode.
        /// </summary>
        public SingleInstanceRecordViewModel()
        {
            var cfgSrv = ServiceLocator.ApplicationConfigurationService;

            Filepath = string.Format("Record_{0:yyyyMMdd}_{0:HHmmss}", CreationDate);
            RecordingMode = cfgSrv.GetDefaultRecordingMode();
            EditMode = RecordEditMode.Edit;
            ShowUserMovementsOnReplay = cfgSrv.GetShowUserMovementsOnReplay();
            Address = cfgSrv.GetStartupPageUrl();

            RecordWatcher = new RecordWatcherViewModel();
            RecordWatcher.OpenRecordRequested += (s, r) => OpenRecord(r.Record);

            ShowApplicationConfigurationDialogCommand = new RelayCommand(ShowApplicationConfigurationDialog);
        }

        /// <summary>
        /// An opened record is ready to replay; with autostart its replay starts once its page has
        /// loaded.
        /// </summary>
        public void OpenRecord(Record record, bool autostart = false)
        {
            this.InitializeFromRecord(record, autostart);
            EditMode = RecordEditMode.Replay;
        }

        /// <summary>
        /// A stopped recording is offered for saving.
        /// </summary>
        public override void StopRecordOrReplay()
        {
            var wasRecording = IsRecording;

            base.StopRecordOrReplay();

            if (wasRecording)
                SaveRecord();
        }

        /// <summary>
        /// Asks for the name, then saves the record into the save directory as a .xkts archive with
        /// its images, which the records list shows.
        /// </summary>
        public override void SaveRecord()
        {
            var name = Filepath;
            if (!ServiceLocator.WindowService.ShowSaveDontSaveRecordDialog(ref name))
                return;

            Filepath = name;
            base.SaveRecord();

            (ReplayableRecord as Record).ToCompressedFile(Path.Combine(ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true), Filepath + ".xkts"));
        }

        /// <summary>
        /// Once the settings are applied, their folders exist and reach the engines and the records
        /// list.
        /// </summary>
        public void ShowApplicationConfigurationDialog()
        {
            if (ServiceLocator.WindowService.ShowApplicationConfigurationDialog() != true)
                return;

            ServiceLocator.ApplicationConfigurationService.CheckAndCreateDirectories();
            ApplySettings();
            ShowUserMovementsOnReplay = ServiceLocator.ApplicationConfigurationService.GetShowUserMovementsOnReplay();
            RecordWatcher.Reset();
        }

        /// <summary>
        /// Stops a replay, without asking to save, and stops watching the save directory.
        /// </summary>
        public override void Cleanup()
        {
            base.StopRecordOrReplay();
            RecordWatcher.Dispose();

            base.Cleanup();
        }

        public RecordWatcherViewModel RecordWatcher { get; private set; }

        public bool ShowUserMovementsOnReplay
        {
            get { return _showUserMovementsOnReplay; }
            private set { Set(ref _showUserMovementsOnReplay, value); }
        }

        public RelayCommand ShowApplicationConfigurationDialogCommand { get; private set; }
    }
}
