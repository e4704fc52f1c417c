using Cef.Replay.Model;
using Cef.MyRecorder.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Security.Permissions;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// Watches for new record files in the specified record path
    /// Also implements functionality to open a record file in Explorer and delete the record
    /// </summary>
    public sealed class RecordWatcherViewModel : ViewModelBase, IDisposable
    {
        #region Constructors
        public RecordWatcherViewModel()
        {
            AvailableRecords = new ObservableCollection<RecordViewModel>();
            // Follows every change of the list, the scan's and the watcher's alike.
            AvailableRecords.CollectionChanged += (s, e) => HasAvailableRecords = AvailableRecords.Any();

            EditRecordCommand = new RelayCommand(OpenRecordFileInExplorer);
            OpenSelectedRecordCommand = new RelayCommand(OpenSelectedRecord);
            DeleteRecordCommand = new RelayCommand(DeleteRecordFileInExplorer);

            // Must run last, because it clears AvailableRecords and so needs the collection to
            // exist.
            Reset();
        }

        ~RecordWatcherViewModel()
        {
            // Passes false, so the finalizer only sets IsDisposed; the watcher is unhooked only
            // through Dispose().
            Dispose(disposing: false);
        }
        #endregion

        #region Private

        private bool _hasAvailableRecords;

        private RecordViewModel _selectedAvailableRecord;
        private FileSystemWatcher _availableRecordWatcher;

        private void AppendAvailableRecord(string recordFilePath)
        {
            if (String.IsNullOrWhiteSpace(recordFilePath)) return;

            var fi = new FileInfo(recordFilePath);
            // Reading attributes touches the file system and can throw; the watcher handlers catch
            // around this call.
            if (fi.Attributes.HasFlag(FileAttributes.Hidden)) return;

            // Deduplicates by exact path, so the initial scan and a later Created event for the
            // same file add only one entry.
            if (!AvailableRecords.Any(rvm => rvm.RecordFilePath == recordFilePath))
            {
                AvailableRecords.Add(new RecordViewModel(recordFilePath));
            }
        }

        private void RemoveAvailableRecord(string recordFilePath)
        {
            if (String.IsNullOrWhiteSpace(recordFilePath)) return;
            var recordVM = AvailableRecords.FirstOrDefault(lr => lr.RecordFilePath == recordFilePath);
            if (recordVM != null)
            {
                AvailableRecords.Remove(recordVM);
            }
        }

        private void CheckAvailableRecords()
        {
            var saveDirectory = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true);
            var imageDirectory = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);

            if (!Directory.Exists(saveDirectory)) return;

            // Compressed records are listed before plain ".json" ones.
            var recordFiles = Directory.GetFiles(saveDirectory, "*.xkts");
            foreach (var recordFilePath in recordFiles)
            {
                AppendAvailableRecord(recordFilePath);
            }

            var recordFilesPlain = Directory.GetFiles(saveDirectory, "*.json");
            foreach (var recordFilePath in recordFilesPlain)
            {
                AppendAvailableRecord(recordFilePath);
            }
        }

        /// <summary>
        /// Checks for available records whether there is something new we need to append to the dropdown
        /// or if a record file got deleted.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void HandleAvailableRecordsWatcherChanged(object source, FileSystemEventArgs e)
        {
            // Watcher events arrive on worker threads, and the bound collection must change on the
            // UI thread. Invoke blocks the watcher thread until this finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The watcher filter is "*.*", so record extensions are checked here.
                if (!e.FullPath.EndsWith(".json") && !e.FullPath.EndsWith(".xkts")) return;

                // There is a hard time when creating a record file
                // File cannot be open exclusivly here, because recorder itself still has it open in some cases
                // so we need to check for any errors here
                try
                {
                    // Changed events also reach this handler and match neither branch.
                    if (e.ChangeType == WatcherChangeTypes.Created) // Add the file if it already got created
                    {
                        AppendAvailableRecord(e.FullPath);
                    }
                    else if (e.ChangeType == WatcherChangeTypes.Deleted) // Remove the file if it got deleted
                    {
                        // Skips the removal when a file of the same name already exists again.
                        if (!File.Exists(e.FullPath))
                        {
                            RemoveAvailableRecord(e.FullPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ServiceLocator.LoggingService.Error(ex);
                }
            });
        }

        private void HandleAvailableRecordsWatcherRenamed(object sender, RenamedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Filters on the old name, so a file renamed to a record extension from another
                // extension is not added here.
                if (!e.OldName.EndsWith(".json") && !e.OldName.EndsWith(".xkts")) return;

                // The old entry is always dropped; a new entry is created only when the target
                // ends in a record extension.
                RemoveAvailableRecord(e.OldFullPath);

                if (e.FullPath.EndsWith(".xkts") || e.FullPath.EndsWith(".json"))
                    AppendAvailableRecord(e.FullPath);
            });
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private void SetupAvailableRecordsWatcher()
        {
            // Makes the call a no-op while a watcher exists; Reset disposes first, so a changed
            // save directory is picked up.
            if (_availableRecordWatcher != null) return;
            _availableRecordWatcher = new FileSystemWatcher
            {
                Path = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true),
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
                Filter = "*.*",
            };
            _availableRecordWatcher.Created += HandleAvailableRecordsWatcherChanged;
            _availableRecordWatcher.Changed += HandleAvailableRecordsWatcherChanged;
            _availableRecordWatcher.Deleted += HandleAvailableRecordsWatcherChanged;
            _availableRecordWatcher.Renamed += HandleAvailableRecordsWatcherRenamed;
            _availableRecordWatcher.EnableRaisingEvents = true;
        }

        private void DisposeAvailableRecordsWatcher()
        {
            if (_availableRecordWatcher != null)
            {
                // Stops events before the handlers are unhooked and the watcher is disposed.
                _availableRecordWatcher.EnableRaisingEvents = false;
                _availableRecordWatcher.Created -= HandleAvailableRecordsWatcherChanged;
                _availableRecordWatcher.Changed -= HandleAvailableRecordsWatcherChanged;
                _availableRecordWatcher.Deleted -= HandleAvailableRecordsWatcherChanged;
                _availableRecordWatcher.Renamed -= HandleAvailableRecordsWatcherRenamed;
                _availableRecordWatcher.Dispose();
                _availableRecordWatcher = null;
            }
        }
        #endregion

        #region Public

        /// <summary>
        /// Opens the record file in the explorer
        /// </summary>
        public void OpenRecordFileInExplorer()
        {
            if (SelectedAvailableRecord == null) return;

            try
            {
                // Opens the file with the application the shell associates with its extension.
                System.Diagnostics.Process.Start(SelectedAvailableRecord.RecordFilePath);
            }
            catch (Exception e)
            {
                ServiceLocator.LoggingService.Error(e);
            }
        }

        /// <summary>
        /// Deletes the record file
        /// </summary>
        public void DeleteRecordFileInExplorer()
        {
            if (SelectedAvailableRecord == null) return;

            if (ServiceLocator.WindowService.ShowYesNoDialog($"Do you really want to delete the script '{SelectedAvailableRecord.RecordFileName}'", "Confirm"))
            {
                try
                {
                    if (File.Exists(SelectedAvailableRecord.RecordFilePath))
                    {
                        File.Delete(SelectedAvailableRecord.RecordFilePath);
                        // Removes the entry at once; the later Deleted event then finds nothing
                        // and does nothing.
                        RemoveAvailableRecord(SelectedAvailableRecord.RecordFilePath);
                        // Runs only when the file existed; otherwise the entry and the selection
                        // stay.
                        SelectedAvailableRecord = null;
                    }
                }
                catch (Exception e)
                {
                    ServiceLocator.LoggingService.Error(e);
                }
            }

        }

        /// <summary>
        /// Opens a selected record in the recorder for further investigation and editing
        /// </summary>
        public void OpenSelectedRecord()
        {
            // Reading Record parses the file. An unreadable file raises no event and leaves the
            // error on the record view model.
            if (SelectedAvailableRecord == null || SelectedAvailableRecord.Record == null) return;
            RaiseOpenRecordRequested(SelectedAvailableRecord);
        }

        /// <summary>
        /// Reinitializes the available records and rebuilds the available records watcher
        /// </summary>
        public void Reset()
        {
            // Order matters: the scan runs before the watcher starts, so files created in between
            // appear only after the next Reset.
            AvailableRecords.Clear();

            DisposeAvailableRecordsWatcher();

            CheckAvailableRecords();
            SetupAvailableRecordsWatcher();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Holds all avialable records discovered in the record path
        /// </summary>
        public ObservableCollection<RecordViewModel> AvailableRecords { get; private set; }

        /// <summary>
        /// Notifies listeners if any available records exist
        /// </summary>
        public bool HasAvailableRecords
        {
            get { return _hasAvailableRecords; }
            private set { Set(ref _hasAvailableRecords, value); }
        }

        /// <summary>
        /// Holds the currently selected available record
        /// </summary>
        public RecordViewModel SelectedAvailableRecord
        {
            get { return _selectedAvailableRecord; }
            set { Set(ref _selectedAvailableRecord, value); }
        }
        #endregion

        #region Relay Commands

        /// <summary>
        /// Reveals a record file in explorer for the current available record
        /// </summary>
        public RelayCommand EditRecordCommand { get; private set; }

        /// <summary>
        /// Deletes the record file of the current available record
        /// </summary>
        public RelayCommand DeleteRecordCommand { get; private set; }

        /// <summary>
        /// Opens the currently selected record directly in the recorder
        /// </summary>
        public RelayCommand OpenSelectedRecordCommand { get; private set; }
        #endregion

        #region Events
        private void RaiseOpenRecordRequested(RecordViewModel record)
        {
            // Copies the delegate so an unsubscribe on another thread cannot null it between the
            // check and the call.
            var eh = OpenRecordRequested; if (eh != null) eh(this, record);
        }

        public event EventHandler<RecordViewModel> OpenRecordRequested;
        #endregion

        #region Disposable
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Safe to call twice, because the watcher teardown checks for null.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose directory watching
                DisposeAvailableRecordsWatcher();
                AvailableRecords.Clear();
            }

            // Flag as already disposed
            IsDisposed = true;
        }
        #endregion
    }
}
