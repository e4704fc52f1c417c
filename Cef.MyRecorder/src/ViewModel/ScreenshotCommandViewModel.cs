/*
 * Wraps a ScreenshotCommand for display: its file path and mode are read-only, and OpenFileCommand
 * passes the file path to Process.Start; a missing command yields an empty path.
 */
using Cef.Replay.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace Cef.MyRecorder.ViewModel
{
    public class ScreenshotCommandViewModel : RecordCommandViewModel<ScreenshotCommand>
    {
        public ScreenshotCommandViewModel(ScreenshotCommand command)
            : base(command)
        {
            OpenFileCommand = new RelayCommand(OpenFileInExplorer);
        }

        public void OpenFileInExplorer()
        {
            // Blank paths are skipped, including the empty string File returns when no command is
            // wrapped.
            if (string.IsNullOrWhiteSpace(File)) return;
            Process.Start(File);
        }

        public string File
        {
            get { return Command == null ? string.Empty : Command.File; }
        }

        public ScreenshotCommandMode Mode
        {
            // A missing command is reported as the model's unset mode, 0.
            get { return Command == null ? default(ScreenshotCommandMode) : Command.Mode; }
        }

        public RelayCommand OpenFileCommand { get; private set; }
    }
}
