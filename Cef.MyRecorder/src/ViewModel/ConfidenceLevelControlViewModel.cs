/*
 * Backs a dialog that tests an image against the current browser view. It lets the user pick an
 * image file, screenshots the browser, runs ImageDetection.FindMatches at ConfidenceLevel and
 * lists the distinct matches in CheckResults. When EditedCommand is set, its image and confidence
 * level seed ImagePath and ConfidenceLevel, and ApplyEditedCommandChanges writes them back before
 * closing. IsChecking gates both commands: the Browser, ImagePath and IsChecking setters call
 * RaiseCanExecuteChanged, so bound controls query CanStartCheck and CanOpenSelectImageDialog
 * again. IsCheckingPerformed turns true only after a check finishes, and it is cleared when a new
 * check starts or a new image is chosen.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Cef.MyRecorder.Service;
using Cef.Replay.Engine.Wpf;
using Cef.Replay.Imaging;
using Cef.Replay.Model;
using CefSharp.Wpf;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel
{
    public class ConfidenceLevelControlViewModel : ClosableViewModel
    {
        public ConfidenceLevelControlViewModel()
        {
            CheckResults = new ObservableCollection<ImageDetectionMatch>();

            OpenSelectImageDialogCommand = new RelayCommand(OpenSelectImageDialog, CanOpenSelectImageDialog);
            StartCheckCommand = new RelayCommand(StartCheck, CanStartCheck);
            ApplyEditedCommandChangesCommand = new RelayCommand(ApplyEditedCommandChanges);
        }

        public bool CanOpenSelectImageDialog()
        {
            return !IsChecking;
        }

        public void OpenSelectImageDialog()
        {
            // no image selection while checking
            if (IsChecking) return;

            // The dialog opens in the configured image directory, and its result replaces
            // ImagePath directly. If that result is null or blank, the fallback below restores the
            // edited command's image.
            var initialDirectory = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);
            ImagePath = ServiceLocator.WindowService.ShowOpenImageDialog(initialDirectory);
            
            // HACK: For now ImagePath never should be null or empty
            if (EditedCommand != null && string.IsNullOrWhiteSpace(ImagePath))
            {
                ImagePath = EditedCommand.Image;
            }

            // Results found for the previous image no longer apply, so the list and the performed
            // flag are reset.
            CheckResults.Clear();
            IsCheckingPerformed = false;
        }


        public bool CanStartCheck()
        {
            return !IsChecking && Browser != null && !string.IsNullOrWhiteSpace(ImagePath);
        }


        /// <summary>
        /// Runs as async void from the command. The guard repeats CanStartCheck because the method
        /// can also be called directly while a check is already running.
        /// </summary>
        public async void StartCheck()
        {
            if (!CanStartCheck()) return;

            IsCheckingPerformed = false;
            // IsChecking is set before the first await, so both commands report disabled during
            // capture and detection.
            IsChecking = true;
            CheckResults.Clear();

            string screenshotPath = string.Empty;
            try
            {
                // Captures the current browser view to a PNG named after the current time. The
                // returned path is kept outside the try so the finally block can delete the file.
                screenshotPath = await Browser.TakeScreenshotAsync(string.Format("detection_{0:yyyyMMdd}_{0:HHmmss}.png", DateTime.Now), false);

                // Matches are sorted by Similarity, highest first, so that when two lie close
                // together the loop below keeps the more similar one.
                var matches = ImageDetection.FindMatches(screenshotPath, ImagePath, ConfidenceLevel)
                    .OrderByDescending(m => m.Similarity)
                    .ToList();


                // Remove nearest to improve performance of player
                foreach (var match in matches)
                {
                    // A match is dropped if an already kept match lies within 5 on both axes after
                    // the difference is rounded. For example, with (100, 200) kept, a new (103.4,
                    // 196) differs by 3 and 4 and is skipped, while (106, 200) differs by 6 and is
                    // added.
                    var nearest = CheckResults.FirstOrDefault(cr => (Math.Abs(Math.Round(cr.X - match.X)) <= 5) && (Math.Abs(Math.Round(cr.Y - match.Y)) <= 5));
                    if (nearest != null)
                    {
                        continue;
                    }

                    CheckResults.Add(match);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, so execution continues after the
                // finally block to the flag updates.
                ServiceLocator.LoggingService.Error(ex);
            }
            finally
            {
                // Remove directly check screenshot again
                if (!string.IsNullOrWhiteSpace(screenshotPath) && File.Exists(screenshotPath))
                {
                    File.Delete(screenshotPath);
                }
            }

            // Reached after success or after a logged failure, so the controls re-enable and
            // IsCheckingPerformed turns true in both cases.
            IsChecking = false;
            IsCheckingPerformed = true;
        }

        public void ApplyEditedCommandChanges()
        {
            // Changes are written back only when there is a command and a non-blank path. The
            // dialog closes in every case, which raises Closing and Closed through
            // ClosableViewModel.
            if (EditedCommand != null && !string.IsNullOrWhiteSpace(ImagePath))
            {
                EditedCommand.Image = ImagePath;
                EditedCommand.ConfidenceLevel = ConfidenceLevel;
            }

            Close();
        }


        /// <summary>
        /// Browser to check
        /// </summary>
        public ChromiumWebBrowser Browser
        {
            get { return _browser; }
            set
            {
                Set(ref _browser, value);

                OpenSelectImageDialogCommand.RaiseCanExecuteChanged();
                StartCheckCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Path of the image
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                Set(ref _imagePath, value);
                
                OpenSelectImageDialogCommand.RaiseCanExecuteChanged();
                StartCheckCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Confidence level to find image
        /// </summary>
        public float ConfidenceLevel
        {
            get { return _confidenceLevel; }
            set { Set(ref _confidenceLevel, value); }
        }

        /// <summary>
        /// Determines whether a check is currently performed
        /// </summary>
        public bool IsChecking
        {
            get { return _isChecking;}
            private set
            {
                Set(ref _isChecking, value);

                OpenSelectImageDialogCommand.RaiseCanExecuteChanged();
                StartCheckCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Lets an empty CheckResults after a finished check be told apart from a check that has
        /// not run yet.
        /// </summary>
        public bool IsCheckingPerformed
        {
            get { return _isCheckingPerformed;}
            private set { Set(ref _isCheckingPerformed, value); }
        }


        /// <summary>
        /// Gets the check results
        /// </summary>
        public ObservableCollection<ImageDetectionMatch> CheckResults { get; private set; }

        /// <summary>
        /// Command to edit
        /// </summary>
        public ImageCommand EditedCommand
        {
            get { return _editedCommand; }
            set
            {
                // Assigning the same instance again returns early, so ImagePath and
                // ConfidenceLevel keep any edits that have not been applied.
                if (_editedCommand == value) return;

                _editedCommand = value;

                if (_editedCommand != null)
                {
                    ImagePath = _editedCommand.Image;
                    ConfidenceLevel = _editedCommand.ConfidenceLevel;
                }
                else
                {
                    // Clearing the command resets the fields to an empty path and the default 0.5
                    // confidence, matching the field initializer.
                    ImagePath = string.Empty;
                    ConfidenceLevel = 0.5f;
                }

                // Uses value rather than the ImagePath or ConfidenceLevel setters, so the flag
                // reflects only whether a command is attached.
                HasEditedCommand = value != null;
            }
        }

        public bool HasEditedCommand
        {
            get { return _hasEditedCommand; }
            private set { Set(ref _hasEditedCommand, value); }
        }
        
        /// <summary>
        /// Command to open the dialog to select the image to find on screen
        /// </summary>
        public RelayCommand OpenSelectImageDialogCommand { get; private set; }

        /// <summary>
        /// Command to start the check for the image on screen
        /// </summary>
        public RelayCommand StartCheckCommand { get; private set; }

        /// <summary>
        /// Created without a can-execute predicate, so it stays enabled even while a check is
        /// running.
        /// </summary>
        public RelayCommand ApplyEditedCommandChangesCommand { get; private set; }

        ChromiumWebBrowser _browser;
        string _imagePath;
        float _confidenceLevel = 0.5f;
        bool _isChecking;
        bool _isCheckingPerformed;
        ImageCommand _editedCommand;
        bool _hasEditedCommand;
    }
}
