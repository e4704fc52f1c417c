using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="CopyTextCommand"/> model internal for internal data binding.
    /// </summary>
    public class CopyTextCommandViewModel : RecordCommandViewModel<CopyTextCommand>
    {
        public CopyTextCommandViewModel(CopyTextCommand command)
            : base(command)
        { }

        /// <summary>
        /// Returns an empty string when no command is wrapped.
        /// </summary>
        public string Text
        {
            get { return Command != null ? Command.Text : string.Empty; }
        }
    }
}
