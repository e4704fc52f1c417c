/*
 * Exposes a SelectboxCommand's chosen value and coordinates read-only for display.
 */
using Cef.Replay.Model;
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    public class SelectboxCommandViewModel : RecordCommandViewModel<SelectboxCommand>
    {
        public SelectboxCommandViewModel(SelectboxCommand command)
            : base(command)
        {
        }

        public string Value
        {
            get { return Command == null ? "undefined" : Command.Value; }
        }

        /// <summary>
        /// Without a command, X and Y read 0 rather than null, although both are nullable, and
        /// Value reads "undefined".
        /// </summary>
        public int? X
        {
            get { return Command == null ? 0 : Command.X; }
        }

        public int? Y
        {
            get { return Command == null ? 0 : Command.Y; }
        }
    }
}
