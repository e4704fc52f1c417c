/*
 * Exposes a SelectFileToUploadCommand's file path read-only, giving an empty string instead of
 * failing when no command is wrapped.
 */
using Cef.Replay.Model;
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    public class SelectFileToUploadCommandViewModel : RecordCommandViewModel<SelectFileToUploadCommand>
    {
        public SelectFileToUploadCommandViewModel(SelectFileToUploadCommand command)
            : base(command)
        {
        }

        public string File
        {
            get { return Command == null ? string.Empty : Command.File; }
        }
    }
}
