/*
 * Wraps an ImageCommand for display in the command list, exposing its mode, image path and typed
 * value, with fallbacks when no command is wrapped. OpenConfidenceLevelCommand opens nothing
 * itself. It raises ConfidenceLevelRequested with the wrapped command, and a subscriber shows the
 * confidence level control.
 */
using System;
using System.Diagnostics;
using Cef.Replay.Model;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="ImageCommand"/> model internal for internal data binding.
    /// </summary>
    [DebuggerDisplay("ImageCommand")]
    public class ImageCommandViewModel : RecordCommandViewModel<ImageCommand>
    {
        public ImageCommandViewModel(ImageCommand command)
            : base(command)
        {
            // WaitSince starts at zero, while WaitTime keeps the TimeSpan.MinValue set by the base
            // constructor.
            WaitSince = TimeSpan.FromMilliseconds(0);

            OpenConfidenceLevelCommand = new RelayCommand(RaiseConfidenceLevelRequested);
        }

        public override void Reset()
        {
 	        base.Reset();
            
            // Reset also notifies the three image properties, because they read through to the
            // command and have no setters of their own to raise changes.
            RaisePropertyChanged("Mode");
            RaisePropertyChanged("Image");
            RaisePropertyChanged("TypedValue");
        }

        private void RaiseConfidenceLevelRequested()
        {
            var handler = ConfidenceLevelRequested;
            // The event args carry the model command rather than this view model, so a handler
            // edits the ImageCommand directly.
            if (handler != null) handler(this, new ImageCommandViewModelEventArgs(Command));
        }

        public ImageCommandKind Mode
        {
            get { return Command != null ? Command.Mode : ImageCommandKind.None; }
        }

        public string Image
        {
            get { return Command != null ? Command.Image : string.Empty; }
        }

        public string TypedValue
        {
            get { return Command != null ? Command.Value : string.Empty; }
        }

        /// <summary>
        /// Command to open the confidence level popup window
        /// </summary>
        public RelayCommand OpenConfidenceLevelCommand { get; set; }

        /// <summary>
        /// Occurs when the command has requested the confidence level control
        /// </summary>
        public event EventHandler<ImageCommandViewModelEventArgs> ConfidenceLevelRequested;
    }

    public class ImageCommandViewModelEventArgs : EventArgs
    {
        public ImageCommandViewModelEventArgs(ImageCommand command)
        {
            Command = command;
        }

        public ImageCommand Command { get; private set; }
    }
}
