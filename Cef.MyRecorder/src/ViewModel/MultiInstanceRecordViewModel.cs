/*
 * Records a user's actions in embedded Chromium browser tabs as a list of commands and replays
 * them, for a WPF screen. Mouse, key, download and new-tab events from the tabs, and captures from
 * the image recording control, are passed to a record engine. That engine's CommandRecorded and
 * CommandRemoved events build and prune the RecordedCommands rows: consecutive mouse moves or
 * wheels are grouped, and wait commands are folded into the previous row's wait time. A replay
 * hands the saved record, or one created by the record engine, to a replay engine; its events
 * select the playing row, run a one-second counter for image searches, flag an image that was not
 * found and restart the replay for each remaining loop. The selected tab's browser is shared by
 * both engines and both image controls, and setting IsRecording, IsReplaying, CanRecord or
 * CanReplay refreshes the CanExecute state of every relay command.
 */
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using Cef.Replay.Engine;
using Cef.Replay.Engine.Wpf;
using Cef.Replay.Imaging;
using Cef.Replay.Model;
using Cef.Replay.Model.Extensions;
using CefSharp;
using CefSharp.Wpf;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Threading;
namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// Filepath is the base name for the saved JSON file, the moved image captures, the screenshots
    /// and the log lines, so the IDataErrorInfo indexer below keeps path characters out of it.
    /// </summary>
    public class MultiInstanceRecordViewModel : ClosableViewModel, IDataErrorInfo
    {
        private string _filepath;
        private string _address;
        private RecordRecordingMode _recordingMode;
        private RecordEditMode _editMode;
        /// <summary>
        /// Replay loop state. _replayLoopCount is the requested number of runs, _remainingLoopCount
        /// counts down while replaying and _currentLoopIndex is the 1-based run shown to the user.
        /// With 3 loops: remaining 3 and index 1; after the first stop, remaining 2 and index 2;
        /// after the second, remaining 1 and index 3; after the third, index goes back to 1 and
        /// remaining to 3.
        /// </summary>
        private int _replayLoopCount = 1;
        private int _currentLoopIndex = 1;
        private int _remainingLoopCount = 1;
        private WpfRecordEngine _recordEngine;
        private WpfReplayEngine _replayEngine;
        private BrowserTabViewModel _selectedTab;
        private RecordCommandViewModel _selectedRecordedCommand;
        private bool _canReplay;
        private bool _isReplaying;
        private bool _canRecord;
        private bool _isRecording;
        private bool _showConfidenceLevelWizard;
        /// <summary>
        /// Set from the constructor argument and cleared the first time it triggers a replay in
        /// BrowserTabPropertyChanged, so it starts at most one replay.
        /// </summary>
        internal bool _autostart;
        /// <summary>
        /// While an image command with an image file is playing, this ticks once a second and shows
        /// on the selected row the time elapsed since _imageCommandThrottleStartDate.
        /// </summary>
        private DispatcherTimer _imageCommandThrottle;
        private DateTime _imageCommandThrottleStartDate;
        /// <summary>
        /// Holds the last played DownloadCommand until a download request with the same URL arrives
        /// during replay and uses it up.
        /// </summary>
        private DownloadCommand _lastDownloadCommand;
        public MultiInstanceRecordViewModel(bool autostart = false)
        {
            // Written into the saved record by SaveRecord, so a record keeps the time its view
            // model was created.
            CreationDate = DateTime.Now;
            //
            // Record engine
            //
            _recordEngine = new WpfRecordEngine();
            // Each command the engine records or removes is mirrored as a row in RecordedCommands
            // by these handlers.
            _recordEngine.CommandRecorded += HandleRecordEngineCommandRecorded;
            _recordEngine.CommandRemoved += HandleRecordEngineCommandRemoved;
            //
            // Replay engine
            //
            _replayEngine = new WpfReplayEngine();
            // These handlers select the playing row, detect images that were not found, log the
            // run and chain the replay loops.
            _replayEngine.PlayingCommand += HandleReplayEnginePlayingCommand;
            _replayEngine.CommandPlayed += HandleReplayEngineCommandPlayed;
            _replayEngine.ReplayStarted += HandleReplayEngineReplayStarted;
            _replayEngine.ReplayStopped += HandleReplayEngineReplayStopped;
            // Both engines must exist before this call, because ApplySettings writes into the
            // parameters of each.
            ApplySettings();
            //
            // Image command throttle (allow intermediate display)
            //
            _imageCommandThrottle = new DispatcherTimer();
            // One-second ticks, so the WaitSince counter on an image row advances in whole
            // seconds.
            _imageCommandThrottle.Interval = new TimeSpan(0, 0, 1);
            _imageCommandThrottle.Tick += HandleImageCommandThrottleTick;
            //
            // Misc initializations
            //
            RecordedCommands = new ObservableCollection<RecordCommandViewModel>();
            BrowserTabs = new ObservableCollection<BrowserTabViewModel>();
            ImageRecording = new ImageRecordingControlViewModel();
            ImageRecording.CommandAdded += HandleImageCommandAdded;
            ConfidenceLevelTesting = new ConfidenceLevelControlViewModel();
            // Closing the wizard from inside its own control hides it through the same flag that
            // the toggle command flips.
            ConfidenceLevelTesting.Closed += (s, e) => ShowConfidenceLevelWizard = false;
            // Each image row can open the confidence level check for its command.
            RecordedCommands.CollectionChanged += (s, e) =>
            {
                // NewItems is null for removals and resets, hence the empty array; only image rows
                // added to the list get the handler that opens the confidence level wizard.
                foreach (var icvm in (e.NewItems ?? new object[0]).OfType<ImageCommandViewModel>())
                    icvm.ConfidenceLevelRequested += HandleConfidenceLevelRequested;
            };
            // Each relay command pairs an action with its predicate; the predicates are read again
            // only when CheckCommandsCanExecute raises CanExecuteChanged.
            RecordCommand = new RelayCommand(
                StartRecording,
                CanStartRecording
                );
            ReplayCommand = new RelayCommand(
                StartReplaying,
                CanStartReplaying
                );
            StopCommand = new RelayCommand(
                StopRecordOrReplay,
                CanStopRecordOrReplay
                );
            TakeScreenshotCommand = new RelayCommand(
                TakeScreenshot,
                CanTakeScreenshot
                );
            SaveRecordCommand = new RelayCommand(
                SaveRecord,
                CanSaveRecord
                );
            // This predicate also requires that no recording is running and that a loaded tab is
            // selected, while the ShowHideConfidenceLevelWizard method checks only the recording
            // mode.
            ShowHideConfidenceLevelWizardCommand = new RelayCommand(
                ShowHideConfidenceLevelWizard,
                () => RecordingMode == RecordRecordingMode.Image
                      && !IsRecording
                      && SelectedBrowserTab != null && SelectedBrowserTab.IsLoaded
                );
            // The flag is acted on once the only tab has finished loading, so a replay never
            // starts before its browser exists.
            _autostart = autostart;
        }
        /// <summary>
        /// Both engines get the same download directory and image search timeout from the
        /// settings, the replay engine also its speed. Called again once the settings are applied.
        /// </summary>
        public void ApplySettings()
        {
            var cfgSrv = ServiceLocator.ApplicationConfigurationService;
            (_recordEngine.Parameters)["DownloadDirectory"] = cfgSrv.GetDownloadDirectory(true);
            (_recordEngine.Parameters)["FindImageCommandTimeout"] = cfgSrv.GetFindImageTimeout();
            (_replayEngine.Parameters)["DownloadDirectory"] = cfgSrv.GetDownloadDirectory(true);
            (_replayEngine.Parameters)["FindImageCommandTimeout"] = cfgSrv.GetFindImageTimeout();
            _replayEngine.ReplaySpeed = cfgSrv.GetReplaySpeed();
        }
        /// <summary>
        /// The wizard works on the command of the row that asked for it; the flag is set to true
        /// even if the wizard is already shown, so repeated requests only change the edited
        /// command.
        /// </summary>
        private void HandleConfidenceLevelRequested(object sender, ImageCommandViewModelEventArgs e)
        {
            ConfidenceLevelTesting.EditedCommand = e.Command;
            ShowConfidenceLevelWizard = true;
        }
        /// <summary>
        /// A running record or replay is stopped first, so the replay engine is halted and the tabs
        /// can navigate again before the base class closes.
        /// </summary>
        public override void Close()
        {
            if (IsRecording || IsReplaying)
            {
                StopRecordOrReplay();
            }

            base.Close();
        }
        /// <summary>
        /// A WaitCommand gets no row of its own: its Delay, in milliseconds, becomes the WaitTime
        /// of the last row. A delay of 1500 gives a WaitTime of 1.5 seconds. The wait is dropped
        /// when the list is empty or when the last row is a mouse group.
        /// </summary>
        private void AppendWaitTimeFrom(RecordCommandViewModel vm)
        {
            if (!(vm.Command is WaitCommand))
                return;

            var last = RecordedCommands.LastOrDefault();
            if (last != null && !(last is MouseCommandGroupViewModel))
            {
                last.WaitTime = new TimeSpan(0, 0, 0, 0, (vm.Command as WaitCommand).Delay);
            }
        }
        /// <summary>
        /// Wait commands are folded into the previous row. Move and Wheel commands are grouped: a
        /// command joins the group at the end of the list if that group has the same mode,
        /// otherwise it starts a new group. Move, Move, Wheel, Move gives three group rows holding
        /// two, one and one commands. Down, Up and any other command get their own row.
        /// </summary>
        internal void AppendMouseRecordingCommands(RecordCommandViewModel vm)
        {
            if (vm.Command is WaitCommand)
            {
                AppendWaitTimeFrom(vm);
            }
            else
            if (vm is MouseCommandViewModel)
            {
                // cas simple : command est un SimpleMouseCommand
                var mvm = vm as MouseCommandViewModel;
                if (mvm.Mode == MouseCommandKind.Move || mvm.Mode == MouseCommandKind.Wheel)
                {
                    // Peut-on grouper avec la précédente ?
                    var last = RecordedCommands.Last() as MouseCommandGroupViewModel;
                    // A previous row that is not a group gives null after the cast, so a new group
                    // starts.
                    if (last != null && last.Mode == mvm.Mode)
                    {
                        // The group stores the underlying MouseCommand; the view model created for
                        // it is not kept.
                        last.GroupedCommands.Add(vm.Command as MouseCommand);
                    }
                    else
                    {
                        // sinon : nouveau groupe
                        RecordedCommands.Add(new MouseCommandGroupViewModel(vm.Command as MouseCommand));
                    }
                }
                else
                {
                    RecordedCommands.Add(vm);
                }
            }
            else
            {
                RecordedCommands.Add(vm);
            }
        }
        /// <summary>
        /// Image mode does no grouping: every command except a wait gets its own row.
        /// </summary>
        internal void AppendImageRecordingCommands(RecordCommandViewModel vm)
        {
            if (vm.Command is WaitCommand)
            {
                AppendWaitTimeFrom(vm);
            }
            else RecordedCommands.Add(vm);
        }


        /// <summary>
        /// Rows are added only while IsRecording is true; any other recorded command gets no row.
        /// The mode decides between mouse grouping and plain appending.
        /// </summary>
        private void HandleRecordEngineCommandRecorded(object sender, RecordEngineEventArgs e)
        {
            RecordCommandViewModel vm = e.Command.ToViewModel();
            if (IsRecording)
            {
                if (RecordingMode == RecordRecordingMode.Mouse)
                {
                    AppendMouseRecordingCommands(vm);
                }
                else
                {
                    AppendImageRecordingCommands(vm);
                }

                // The last row is selected so the list follows the newest command; after a folded
                // wait, that is the row that received the wait time.
                SelectedRecordedCommand = RecordedCommands.LastOrDefault();
            }
        }
        /// <summary>
        /// The removed command is looked up either as a row's own command or inside a mouse group.
        /// A plain row is removed; for a group, only that command leaves the group, and the group
        /// row stays even if it becomes empty.
        /// </summary>
        private void HandleRecordEngineCommandRemoved(object sender, RecordEngineEventArgs e)
        {
            RecordCommandViewModel vm = RecordedCommands
                 .FirstOrDefault(rc => rc.Command == e.Command
                    || (rc is MouseCommandGroupViewModel && (rc as MouseCommandGroupViewModel).GroupedCommands.Contains(e.Command)));
            if (vm != null)
            {
                if (!(vm is MouseCommandGroupViewModel))
                {
                    RecordedCommands.Remove(vm);
                }
                else
                {
                    (vm as MouseCommandGroupViewModel).GroupedCommands.Remove(e.Command as MouseCommand);
                }
            }
        }
        /// <summary>
        /// WaitSince shows the time since the image search began; a tick 3 seconds after the start
        /// shows 00:00:03. Nothing happens when the selected row is not an image row.
        /// </summary>
        private void HandleImageCommandThrottleTick(object sender, EventArgs e)
        {
            if (SelectedRecordedCommand is ImageCommandViewModel)
            {
                (SelectedRecordedCommand as ImageCommandViewModel).WaitSince = DateTime.Now - _imageCommandThrottleStartDate;
            }
        }
        /// <summary>
        /// The playing command is found the same way as in the removal handler, so a grouped mouse
        /// command selects its group row. Any counter left running from the previous command is
        /// stopped first, and the row is selected last; CommandPlayed relies on that selection when
        /// it flags an image that was not found.
        /// </summary>
        private void HandleReplayEnginePlayingCommand(object sender, ReplayCommandEventArgs e)
        {
            RecordCommandViewModel vm = RecordedCommands.FirstOrDefault(rc => rc.Command == e.Command
                  || (rc is MouseCommandGroupViewModel && (rc as MouseCommandGroupViewModel).GroupedCommands.Contains(e.Command)));
            if (vm != null)
            {
                if (_imageCommandThrottle.IsEnabled)
                {
                    _imageCommandThrottle.Stop();
                }
                if (e.Command is ImageCommand)
                {
                    ImageCommandViewModel imgVM = vm as ImageCommandViewModel;
                    // TimeSpan.MinValue marks a wait time that was never set; it is replaced by
                    // the engine's FindImageCommandTimeout in milliseconds, so 5000 shows as 5
                    // seconds.
                    if (imgVM.WaitTime == TimeSpan.MinValue)
                    {
                        imgVM.WaitTime = new TimeSpan(0, 0, 0, 0, _replayEngine.FindImageCommandTimeout);
                    }
                    // Only commands with an image file start the counter; a Type command has none,
                    // so nothing is searched and no counter runs.
                    if (!string.IsNullOrWhiteSpace(imgVM.Image))
                    {
                        imgVM.WaitSince = new TimeSpan(0, 0, 0);
                        _imageCommandThrottleStartDate = DateTime.Now;
                        _imageCommandThrottle.Start();
                    }
                }

                SelectedRecordedCommand = vm;
            }
        }
        private void HandleReplayEngineCommandPlayed(object sender, ReplayCommandEventArgs e)
        {
            if (e.Command is DownloadCommand)
            {
                // Kept for BrowserTabDownloadRequested, which may answer the browser's next
                // download request for this URL during replay.
                _lastDownloadCommand = e.Command as DownloadCommand;
            }
            else
            if (e.Command is ImageCommand)
            {
                var icmd = e.Command as ImageCommand;
                // A played image command that still has an image file but no X and Y is treated as
                // "image not found": the selected row is flagged and the replay stops with its
                // remaining loops, so that ReplayStopped finds the flag. This relies on
                // PlayingCommand having already selected that row.
                if (!string.IsNullOrWhiteSpace(icmd.Image) && icmd.X == null && icmd.Y == null)
                {
                    SelectedRecordedCommand.OnError = true;
                    SelectedRecordedCommand.OnErrorMessage = $"Unable to find image '{Path.GetFileName(icmd.Image)}'";

                    _remainingLoopCount = 1;
                    _replayEngine.Stop();
                    _imageCommandThrottle.Stop();
                }
            }
        }
        /// <summary>
        /// The log line names the record by Filepath with the .json extension that the saved file
        /// carries.
        /// </summary>
        private void HandleReplayEngineReplayStarted(object sender, EventArgs e)
        {
            ServiceLocator.LoggingService.Info($"{Filepath}.json replay started");

            RaiseReplayStarted();
        }
        /// <summary>
        /// The first row still flagged from this run decides the log line: OK when none is flagged,
        /// otherwise KO with that row's zero-based index, its command type and its message. The
        /// counter stops, the flags are updated, and the loop state decides whether another run
        /// starts.
        /// </summary>
        private void HandleReplayEngineReplayStopped(object sender, EventArgs e)
        {
            RecordCommandViewModel cmd = RecordedCommands.FirstOrDefault(rc => rc.OnError);
            if (cmd == null)
            {
                ServiceLocator.LoggingService.Info($"{Filepath}.json replay stopped (OK)");
            }
            else
            {
                string msg = $"command #{RecordedCommands.IndexOf(cmd)} of type {cmd.Command.Type} : {cmd.OnErrorMessage}";
                ServiceLocator.LoggingService.Info($"{Filepath}.json replay stopped (KO){Environment.NewLine}{msg}");
            }

            // The counter of the last searched image stops with the replay.
            _imageCommandThrottle.Stop();
            IsReplaying = false;
            CanReplay = RecordedCommands.Count > 0;

            // replay viewmodel
            if (_remainingLoopCount > 1)
            {
                // Another loop starts only through StartReplaying, which checks CanStartReplaying
                // again, so it runs only while there are rows and the selected tab is loaded.
                CurrentLoopIndex++;
                _remainingLoopCount--;
                StartReplaying();
            }
            else
            {
                // After the last loop, the counters are reset so the next replay runs
                // ReplayLoopCount times again, the tabs can navigate again, and ReplayStopped is
                // raised once for the whole set of loops.
                CurrentLoopIndex = 1;
                _remainingLoopCount = ReplayLoopCount;
                foreach (BrowserTabViewModel tab in BrowserTabs)
                {
                    tab.CanNavigate = true;
                }
                RaiseReplayStopped();
            }

        }

        /// <summary>
        /// The record engine, the replay engine and both image controls all work on the selected
        /// tab's browser, and all four are given null when no tab is selected.
        /// </summary>
        private void CheckAndPlugBrowser()
        {
            if (SelectedBrowserTab != null)
            {
                _recordEngine.Browser = SelectedBrowserTab.Browser;
                _replayEngine.Browser = SelectedBrowserTab.Browser;
                ImageRecording.Browser = SelectedBrowserTab.Browser;
                ConfidenceLevelTesting.Browser = SelectedBrowserTab.Browser;
            }
            else
            {
                _recordEngine.Browser = null;
                _replayEngine.Browser = null;
                ImageRecording.Browser = null;
                ConfidenceLevelTesting.Browser = null;
            }
        }
        /// <summary>
        /// Recording needs Edit mode (which sets CanRecord), no running recording and a selected
        /// tab whose page has loaded.
        /// </summary>
        private bool CanStartRecording()
        {
            return CanRecord && !IsRecording && SelectedBrowserTab != null && SelectedBrowserTab.IsLoaded;
        }
        public void StartRecording()
        {

            if (!CanStartRecording())
                return;

            // IsRecording is set before the first navigation is recorded, because
            // HandleRecordEngineCommandRecorded adds rows only while it is true.
            IsRecording = true;
            foreach (BrowserTabViewModel tab in BrowserTabs.ToList())
            {
                tab.CanNavigate = false;
            }

            // An empty list begins with a navigation to the selected tab's address, so a replay
            // starts from the same page; resuming a non-empty list adds none.
            if (RecordedCommands.Count == 0)
            {
                _recordEngine.RecordCommand(new NavigateCommand { Url = SelectedBrowserTab.Address });
            }
        }
        /// <summary>
        /// Replay needs CanReplay (Replay mode, or rows left after a stop), no running replay and a
        /// loaded selected tab.
        /// </summary>
        private bool CanStartReplaying()
        {
            return CanReplay && !IsReplaying && SelectedBrowserTab != null && SelectedBrowserTab.IsLoaded;
        }
        public void StartReplaying()
        {
            if (!CanStartReplaying())
                return;

            IsReplaying = true;

            // remove tabs while keeping 1st tab, which is selected first so that the engines leave
            // the browsers disposed below
            SelectedBrowserTab = BrowserTabs.First();
            // ToList copies the tabs, so they can be removed from BrowserTabs during the loop;
            // Skip(1) keeps the first tab.
            foreach (BrowserTabViewModel tab in BrowserTabs.ToList().Skip(1))
            {
                DisposeTab(tab);
                BrowserTabs.Remove(tab);
            }

            // replay viewmodel
            foreach (BrowserTabViewModel tab in BrowserTabs.ToList())
            {
                tab.CanNavigate = false;
            }
            // Flags from an earlier run are cleared, so ReplayStopped reports only errors from
            // this run.
            foreach (RecordCommandViewModel vm in RecordedCommands.Where(rc => rc.OnError))
            {
                vm.OnError = false;
                vm.OnErrorMessage = string.Empty;
            }

            // A record saved by SaveRecord or set from outside takes precedence; otherwise the
            // record engine's CreateRecord result is replayed.
            _replayEngine.Record = ReplayableRecord ?? _recordEngine.CreateRecord();
            _replayEngine.Start();
        }
        private bool CanStopRecordOrReplay()
        {
            return IsRecording || IsReplaying;
        }
        public virtual void StopRecordOrReplay()
        {
            if (!IsRecording && !IsReplaying)
                return;

            // Only the replay engine needs stopping; recording ends through the flag, which every
            // input handler checks. The user's stop also ends the remaining loops.
            if (IsReplaying)
            {
                _remainingLoopCount = 1;
                _replayEngine.Stop();
            }
            foreach (BrowserTabViewModel tab in BrowserTabs)
            {
                tab.CanNavigate = true;
            }

            // Both flags are cleared whichever was set, and CanReplay becomes true when rows
            // exist, even in Edit mode where EditMode had set it to false.
            IsRecording = false;
            IsReplaying = false;
            CanReplay = RecordedCommands.Count > 0;
        }
        private bool CanTakeScreenshot()
        {
            return SelectedBrowserTab != null && SelectedBrowserTab.IsLoaded;
        }
        /// <summary>
        /// fullscreen is fixed at true, so every recorded screenshot has the Full mode. The capture
        /// is written under the image directory, with Filepath as the base of its path. Errors from
        /// the capture are logged and not rethrown, which matters because the method is async void
        /// and an escaping exception would not reach the caller.
        /// </summary>
        public async void TakeScreenshot()
        {

            if (!CanTakeScreenshot()) return;

            var fullscreen = true;
            var dirScreenshots = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);
            string screenshotPath = null;
            try
            {
                screenshotPath = await SelectedBrowserTab.Browser.TakeScreenshotAsync(Path.Combine(dirScreenshots, Filepath), fullscreen);
            }
            catch (Exception ex)
            {
                ServiceLocator.LoggingService.Error(ex);
            }
            // A failed capture gives no file, so nothing is recorded or opened.
            if (string.IsNullOrWhiteSpace(screenshotPath)) return;

            // While recording, the screenshot becomes a command of the record; otherwise the
            // folder holding it is opened through the shell.
            if (IsRecording)
            {
                _recordEngine.RecordCommand(new ScreenshotCommand
                {
                    File = screenshotPath,
                    Mode = fullscreen ? ScreenshotCommandMode.Full : ScreenshotCommandMode.Partial
                });
            }
            else
            {
                Process.Start(Path.GetDirectoryName(screenshotPath));
            }
        }
        private bool CanSaveRecord()
        {
            return RecordedCommands.Count > 0;
        }
        /// <summary>
        /// Builds the record from the record engine, clears the coordinates found by image search,
        /// stamps it with Filepath and CreationDate, writes it as JSON under Filepath in the save
        /// directory and keeps it as the record for the following replays.
        /// </summary>
        public virtual void SaveRecord()
        {
            if (!CanSaveRecord())
                return;

            var record = _recordEngine.CreateRecord() as Record;
            if (record != null)
            {
                // In the saved JSON, image paths are reduced to the file name by ImageCommand itself;
                // the record kept for replay keeps the full paths, so its images are still found.
                // Only Type, which has no image, keeps its recorded coordinates; the other modes
                // have X and Y cleared and get them from the image search.
                foreach (ImageCommand rc in record.Commands.OfType<ImageCommand>())
                {
                    if (!(rc.Mode == ImageCommandKind.Type))
                    {
                        rc.X = null;
                        rc.Y = null;
                    }
                }
                record.Filepath = Filepath;
                record.CreationDate = CreationDate;

                record.ToJsonFile(Path.Combine(ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true), Filepath), true);
            };

            // When the cast gives null, nothing is written and ReplayableRecord becomes null, so
            // StartReplaying falls back to a fresh CreateRecord.
            ReplayableRecord = record;
        }
        /// <summary>
        /// Sets a replay parameter for the following replays, as a played ParameterCommand does.
        /// </summary>
        public void SetReplayParameter(string name, object value)
        {
            (_replayEngine.Parameters)[name] = value;
        }
        /// <summary>
        /// Toggles the wizard; the guard checks only that the recording mode is Image.
        /// </summary>
        public void ShowHideConfidenceLevelWizard()
        {
            if (!CanShowHideConfidenceLevelWizard)
                return;

            ShowConfidenceLevelWizard = !ShowConfidenceLevelWizard;
        }
        /// <summary>
        /// The relay commands do not re-read their predicates by themselves, so each change to a
        /// state that the predicates read (recording, replay, mode, tab loading) calls this to
        /// refresh the buttons.
        /// </summary>
        private void CheckCommandsCanExecute()
        {
            RecordCommand.RaiseCanExecuteChanged();
            ReplayCommand.RaiseCanExecuteChanged();
            StopCommand.RaiseCanExecuteChanged();
            TakeScreenshotCommand.RaiseCanExecuteChanged();
            SaveRecordCommand.RaiseCanExecuteChanged();
            ShowHideConfidenceLevelWizardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Ignored unless recording. The recorded X and Y are the centre of the captured rectangle:
        /// ImageX 100 and ImageWidth 50 give X 125. Only the TypeAndImage, Scroll and Type modes
        /// keep the typed value, and Type keeps no image.
        /// </summary>
        private void HandleImageCommandAdded(object sender, ImageRecordingControlEventArgs e)
        {
            if (!IsRecording)
                return;

            // Failures while moving or deleting the capture are swallowed. The finally block
            // records the command in every case. e.Image is changed only once the move has
            // succeeded, so a failed move records the capture where it still is.
            try
            {
                //
                // Store final image
                //
                string oldfile = e.Image;
                string olddir = Path.GetDirectoryName(e.Image);
                string dir = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);
                // The new name is the capture's file name with "tmp_" replaced by Filepath plus
                // "_", in the image directory: tmp_1.png with Filepath "login" becomes
                // login_1.png.
                string newfile = Path.Combine(dir, Path.GetFileName(e.Image)
                                                      .Replace("tmp_", Filepath + "_"));
                //
                // If image comparison, store extracted image
                // 
                if (e.Mode != ImageCommandKind.Type)
                {
                    // File.Move fails when the target file already exists; the catch below then
                    // leaves the capture at its temporary path, and that path is the one recorded.
                    File.Move(oldfile, newfile);
                    e.Image = newfile;
                }
                else
                {
                    // A Type command matches no image, so its capture is deleted instead of kept.
                    File.Delete(oldfile);
                }
            }
            catch (Exception)
            {
                //do nothing 
            }
            finally
            {
                //
                // RecordEngine
                //
                _recordEngine.RecordCommand(new ImageCommand
                {
                    // Image
                    Image = (e.Mode != ImageCommandKind.Type) ? e.Image : null,
                    // Mode
                    Mode = e.Mode,
                    // Value
                    Value = (e.Mode == ImageCommandKind.TypeAndImage || e.Mode == ImageCommandKind.Scroll || e.Mode == ImageCommandKind.Type) ? e.TypedValue : null,
                    // Confidence
                    ConfidenceLevel = e.ConfidenceLevel,
                    // Comment
                    Comment = e.TypedComment,
                    X = (int)(e.ImageX + e.ImageWidth / 2d),
                    Y = (int)(e.ImageY + e.ImageHeight / 2d)
                });
            }
        }
        /// <summary>
        /// Reacts only to a tab's IsLoaded becoming true: the browser is plugged in again and the
        /// buttons are refreshed, because every start predicate checks IsLoaded.
        /// </summary>
        private void BrowserTabPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var tab = sender as BrowserTabViewModel;
            if (tab != null)
            {
                if (e.PropertyName == "IsLoaded")
                {
                    if (tab.IsLoaded)
                    {
                        CheckAndPlugBrowser();
                        CheckCommandsCanExecute();

                        //
                        // Autostart
                        //
                        if (BrowserTabs.Count == 1 && _autostart && EditMode == RecordEditMode.Replay)
                        {
                            _autostart = false;
                            StartReplaying();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A new-tab request opens the address in a new tab and, while recording, is recorded as a
        /// plain navigation.
        /// </summary>
        private void BrowserTabNewTabRequested(object sender, BrowserTabNewTabRequestedEventArgs e)
        {
            // AddTab also selects the new tab, so the engines and image controls move to it.
            AddTab(e.Address);
            if (IsRecording)
                _recordEngine.RecordCommand(new NavigateCommand { Url = e.Address });
        }

        /// <summary>
        /// Used unchanged as a path component when saving, so an invalid name is reported through
        /// the indexer but still stored.
        /// </summary>
        public string Filepath
        {
            get
            {

                return _filepath;
            }
            set { Set(ref _filepath, value); }
        }
        /// <summary>
        /// Outside the designer, setting the address replaces every tab with one new tab at that
        /// address, which becomes the selected tab.
        /// </summary>
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                Set(ref _address, value);

                if (!IsInDesignMode)
                {
                    RemoveAllTabs();
                    AddTab(value);
                }
            }
        }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Mouse mode asks the record engine to add wait commands automatically and to aggregate
        /// typed characters; Image mode turns both off. The buttons are refreshed because the
        /// wizard command depends on the mode.
        /// </summary>
        public RecordRecordingMode RecordingMode
        {
            get
            {
                return _recordingMode;
            }
            set
            {
                Set(ref _recordingMode, value);

                (_recordEngine.Parameters)["AutoAppendWaitCommands"] = value == RecordRecordingMode.Mouse;
                (_recordEngine.Parameters)["AggregateTypeCharCommands"] = value == RecordRecordingMode.Mouse;
                CheckCommandsCanExecute();
            }
        }
        /// <summary>
        /// Edit allows recording and not replaying, Replay the reverse; any other value leaves
        /// CanRecord and CanReplay as they were.
        /// </summary>
        public RecordEditMode EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                Set(ref _editMode, value);
                if (value == RecordEditMode.Edit)
                {
                    CanReplay = false;
                    CanRecord = true;
                }
                else if (value == RecordEditMode.Replay)
                {
                    CanReplay = true;
                    CanRecord = false;
                }
            }
        }
        /// <summary>
        /// During a replay, the new count does not touch the running loops; it takes effect when
        /// the last loop resets _remainingLoopCount to ReplayLoopCount.
        /// </summary>
        public int ReplayLoopCount
        {
            get
            {
                return _replayLoopCount;
            }
            set
            {
                Set(ref _replayLoopCount, value);
                if (!IsReplaying)
                {
                    _remainingLoopCount = value;
                }
            }
        }
        /// <summary>
        /// Changed only by the loop handling in HandleReplayEngineReplayStopped, so the screen can
        /// show which run is playing.
        /// </summary>
        public int CurrentLoopIndex
        {
            get
            {
                return _currentLoopIndex;
            }
            private set
            {
                Set(ref _currentLoopIndex, value);
            }
        }
        public ObservableCollection<RecordCommandViewModel> RecordedCommands
        {
            get;
            private set;
        }
        public RecordCommandViewModel SelectedRecordedCommand
        {
            get
            {
                return _selectedRecordedCommand;
            }
            set
            {
                if (_selectedRecordedCommand == value)
                    return;

                Set(ref _selectedRecordedCommand, value);
            }
        }
        public ObservableCollection<BrowserTabViewModel> BrowserTabs
        {
            get;
            private set;
        }
        /// <summary>
        /// Only the selected tab has its DownloadRequested handler attached; it is moved when the
        /// selection changes. Mouse and key handlers are attached to every tab by AddTab. The
        /// browser is re-plugged between detaching and attaching the handler.
        /// </summary>
        public BrowserTabViewModel SelectedBrowserTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                if (_selectedTab == value)
                    return;

                if (_selectedTab != null)
                {
                    // selected tab lost focus
                    _selectedTab.DownloadRequested -= BrowserTabDownloadRequested;
                }

                Set(ref _selectedTab, value);
                CheckAndPlugBrowser();

                if (_selectedTab != null)
                {
                    // selected tab got focus
                    _selectedTab.DownloadRequested += BrowserTabDownloadRequested;
                }
            }
        }
        public ImageRecordingControlViewModel ImageRecording
        {
            get;
            private set;
        }
        public ConfidenceLevelControlViewModel ConfidenceLevelTesting
        {
            get;
            private set;
        }
        /// <summary>
        /// Each of these four state setters calls CheckCommandsCanExecute, so a button's state
        /// follows the value as soon as it is set.
        /// </summary>
        public bool IsReplaying
        {
            get
            {
                return _isReplaying;
            }
            private set
            {
                Set(ref _isReplaying, value);

                CheckCommandsCanExecute();
            }
        }
        public bool CanReplay
        {
            get
            {
                return _canReplay;
            }
            private set
            {
                Set(ref _canReplay, value);

                CheckCommandsCanExecute();
            }
        }
        public bool IsRecording
        {
            get
            {
                return _isRecording;
            }
            private set
            {
                Set(ref _isRecording, value);

                CheckCommandsCanExecute();
            }
        }
        public bool CanRecord
        {
            get
            {
                return _canRecord;
            }
            private set
            {
                Set(ref _canRecord, value);

                CheckCommandsCanExecute();
            }
        }
        /// <summary>
        /// Set by SaveRecord, or from outside; StartReplaying uses it in preference to the record
        /// engine's CreateRecord.
        /// </summary>
        public IRecord ReplayableRecord
        {
            get;
            set;
        }
        /// <summary>
        /// Reads only the recording mode, unlike the command predicate set in the constructor.
        /// </summary>
        public bool CanShowHideConfidenceLevelWizard
        {
            get
            {
                return RecordingMode == RecordRecordingMode.Image;
            }
        }
        public bool ShowConfidenceLevelWizard
        {
            get
            {
                return _showConfidenceLevelWizard;
            }
            private set
            {
                Set(ref _showConfidenceLevelWizard, value);
            }
        }
        public RelayCommand RecordCommand
        {
            get;
            private set;
        }
        public RelayCommand ReplayCommand
        {
            get;
            private set;
        }
        public RelayCommand StopCommand
        {
            get;
            private set;
        }
        public RelayCommand TakeScreenshotCommand
        {
            get;
            private set;
        }
        public RelayCommand SaveRecordCommand
        {
            get;
            private set;
        }
        public RelayCommand ShowHideConfidenceLevelWizardCommand
        {
            get;
            private set;
        }

        // Evenements

        public event EventHandler<EventArgs> ReplayStarted;
        /// <summary>
        /// The handler is copied to a local first, so a handler removed between the null check and
        /// the call does not cause a null reference.
        /// </summary>
        protected void RaiseReplayStarted()
        {
            var temp = ReplayStarted;
            if (temp != null)
                temp(this, EventArgs.Empty);
        }

        /// <summary>
        /// ReplayStarted is raised from each engine start, once per loop, whereas ReplayStopped is
        /// raised only after the last loop, or after a stop that ends the loops.
        /// </summary>
        public event EventHandler<EventArgs> ReplayStopped;
        protected void RaiseReplayStopped()
        {
            var temp = ReplayStopped;
            if (temp != null)
                temp(this, EventArgs.Empty);
        }


        /// <summary>
        /// Detaches every handler that AddTab attached before disposing the tab; DownloadRequested
        /// is managed by the SelectedBrowserTab setter instead.
        /// </summary>
        private void DisposeTab(BrowserTabViewModel tab)
        {
            if (tab == null)
                return;
            tab.MouseWheel -= BrowserTabMouseWheel;
            tab.MouseDown -= BrowserTabMouseDown;
            tab.MouseUp -= BrowserTabMouseUp;
            tab.MouseDoubleClick -= BrowserTabMouseDoubleClick;
            tab.MouseMove -= BrowserTabMouseMove;
            tab.KeyPressed -= BrowserTabKeyPressed;
            tab.PropertyChanged -= BrowserTabPropertyChanged;
            tab.NewTabRequested -= BrowserTabNewTabRequested;
            tab.Dispose();
        }
        /// <summary>
        /// The selection is cleared first, so the engines and controls drop the browser and the
        /// download handler is detached before any tab is disposed.
        /// </summary>
        private void RemoveAllTabs()
        {
            SelectedBrowserTab = null;
            foreach (BrowserTabViewModel tab in BrowserTabs.ToList())
                DisposeTab(tab);
            BrowserTabs.Clear();
        }
        /// <summary>
        /// Attaches the tab's handlers, adds it to the list and selects it, which plugs its browser
        /// into the engines.
        /// </summary>
        private void AddTab(string address)
        {
            var bvm = new BrowserTabViewModel(address, true);

            bvm.PropertyChanged += BrowserTabPropertyChanged;
            bvm.NewTabRequested += BrowserTabNewTabRequested;

            bvm.MouseDown += BrowserTabMouseDown;
            bvm.MouseUp += BrowserTabMouseUp;
            bvm.MouseDoubleClick += BrowserTabMouseDoubleClick;
            bvm.MouseMove += BrowserTabMouseMove;
            bvm.KeyPressed += BrowserTabKeyPressed;
            bvm.MouseWheel += BrowserTabMouseWheel;

            BrowserTabs.Add(bvm);
            SelectedBrowserTab = bvm;
        }
        private void BrowserTabDownloadRequested(object sender, BrowserTabDownloadRequestEventArgs e)
        {
            if (IsRecording)
            {
                // While recording, the user's answer decides both whether the file is downloaded
                // now and which StoreFile mode is recorded. The file name comes from the URL's
                // local path when no target path is set, otherwise from that path, the name the
                // file is stored under. A URL ending in /a.pdf?v=2 gives a.pdf.
                e.IsDownloading = ServiceLocator.WindowService.ShowYesNoDialog("Do you really want to download this file?", "Confirm download");

                var downloadUri = new Uri(e.Url);
                _recordEngine.RecordCommand(new DownloadCommand
                {
                    Url = e.Url,
                    File = string.IsNullOrWhiteSpace(e.DownloadFilePath) ? Path.GetFileName(downloadUri.LocalPath) : Path.GetFileName(e.DownloadFilePath),
                    StoreFile = e.IsDownloading
                         ? DownloadCommandStoreFileMode.Yes
                         : DownloadCommandStoreFileMode.No
                });
            }
            else 
            if (IsReplaying)
            {
                // During replay, a request is answered only when its URL equals that of the last
                // played DownloadCommand; that command is used once, and any other request is left
                // as the browser sent it.
                if (_lastDownloadCommand != null && _lastDownloadCommand.Url == e.Url)
                {
                    e.IsDownloading = _lastDownloadCommand.StoreFile == DownloadCommandStoreFileMode.Yes;
                    e.DownloadFilePath = _lastDownloadCommand.File;
                    _lastDownloadCommand = null;
                }
            }
        }
        /// <summary>
        /// Mouse down, up, move and wheel are recorded only in Mouse mode. Convert.ToInt32 rounds
        /// to the nearest integer, with halves going to the even value, so 10.5 gives 10 and 11.5
        /// gives 12.
        /// </summary>
        private void BrowserTabMouseDown(object sender, BrowserTabMouseEventArgs e)
        {
            if (!IsRecording)
                return;

            if (RecordingMode == RecordRecordingMode.Mouse)
            {
                _recordEngine.RecordCommand(new MouseCommand
                {
                    Mode = MouseCommandKind.Down,
                    Button = e.Button,
                    X = Convert.ToInt32(e.Position.X),
                    Y = Convert.ToInt32(e.Position.Y)
                });
            }
        }
        private void BrowserTabMouseUp(object sender, BrowserTabMouseEventArgs e)
        {
            if (!IsRecording)
                return;

            if (RecordingMode == RecordRecordingMode.Mouse)
            {
                _recordEngine.RecordCommand(new MouseCommand
                {
                    Mode = MouseCommandKind.Up,
                    Button = e.Button,
                    X = Convert.ToInt32(e.Position.X),
                    Y = Convert.ToInt32(e.Position.Y)
                });
            }
        }
        private void BrowserTabMouseDoubleClick(object sender, BrowserTabMouseEventArgs e)
        {
            if (!IsRecording)
                return;
        }
        private void BrowserTabMouseMove(object sender, BrowserTabMouseEventArgs e)
        {
            if (!IsRecording)
                return;

            if (RecordingMode == RecordRecordingMode.Mouse)
            {
                _recordEngine.RecordCommand(new MouseCommand
                {
                    Mode = MouseCommandKind.Move,
                    X = Convert.ToInt32(e.Position.X),
                    Y = Convert.ToInt32(e.Position.Y)
                });
            }
        }
        /// <summary>
        /// A wheel command carries the scroll Delta as well as the position; consecutive wheels are
        /// grouped by AppendMouseRecordingCommands.
        /// </summary>
        private void BrowserTabMouseWheel(object sender, BrowserTabMouseEventArgs e)
        {
            if (!IsRecording)
                return;

            if (RecordingMode == RecordRecordingMode.Mouse)
            {
                _recordEngine.RecordCommand(new MouseCommand
                {
                    Mode = MouseCommandKind.Wheel,
                    X = Convert.ToInt32(e.Position.X),
                    Y = Convert.ToInt32(e.Position.Y),
                    Delta = e.Delta
                });
            }
        }
        /// <summary>
        /// Shift, Control and Alt (Menu) pressed alone are not recorded, because their state is
        /// carried by the flags of the next key's TypeCharCommand.
        /// </summary>
        private void BrowserTabKeyPressed(object sender, BrowserTabKeyboardEventArgs e)
        {
            if (!IsRecording)
                return;

            if (RecordingMode == RecordRecordingMode.Mouse)
            {
                if (e.KeyCode == (int)KeyCode.ShiftKey
                    || e.KeyCode == (int)KeyCode.ControlKey
                    || e.KeyCode == (int)KeyCode.Menu)
                    return;

                _recordEngine.RecordCommand(new TypeCharCommand
                {
                    KeyCode = e.KeyCode,
                    ControlKeyPressed = e.ControlKey,
                    ShiftKeyPressed = e.ShiftKey,
                    AltKeyPressed = e.AltKey
                });
            }
        }

        /// <summary>
        /// No error for the object as a whole; validation is reported per property through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// A null result means the property is valid. Filepath must be non-empty and contain none
        /// of the listed characters, since it becomes part of file names; Address must be non-empty
        /// and match the URL pattern, whose http or https scheme is optional. Other property names
        /// are always valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "Filepath")
                {
                    if (string.IsNullOrEmpty(Filepath))
                        result = "Please enter a Name";
                    else if (Filepath.Contains("<") || Filepath.Contains(">") || Filepath.Contains("\"") || Filepath.Contains("\\")
                                || Filepath.Contains("/") || Filepath.Contains(":") || Filepath.Contains("#") || Filepath.Contains("|")
                                || Filepath.Contains("?") || Filepath.Contains("*") || Filepath.Contains("&") || Filepath.Contains("@"))
                    {
                        result = "Characters <>\"\\/:#|?*&@ are not allowed";
                    }

                }
                else if (columnName == "Address")
                {
                    if (string.IsNullOrEmpty(Address))
                    {
                        result = "Please enter an address";
                    }
                    else
                    {
                        bool isValidUrl = Regex.IsMatch(Address, @"^(http(s)?://)?([\w-]+.)+[\w-]+(/[\w- ./?%&=])?$");
                        if (!isValidUrl)
                            result = "Please enter a valid url";
                    }
                }
                return result;
            }
        }
    }
}
