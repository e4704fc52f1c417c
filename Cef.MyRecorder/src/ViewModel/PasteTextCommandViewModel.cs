using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="PasteTextCommand"/> model internal for internal data binding.
    /// </summary>
    public class PasteTextCommandViewModel : RecordCommandViewModel<PasteTextCommand>
    {
        public PasteTextCommandViewModel(PasteTextCommand command)
            : base(command)
        { }

        public string Text
        {
            // Returns an empty string when no command is wrapped.
            get { return Command != null ? Command.Text : string.Empty; }
        }
    }
}
