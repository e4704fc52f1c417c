using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="NavigateCommand"/> model internal for internal data binding.
    /// </summary>
    [DebuggerDisplay("NavigateCommand")]
    public class NavigateCommandViewModel : RecordCommandViewModel<NavigateCommand>
    {
        public NavigateCommandViewModel(NavigateCommand command)
            : base(command)
        { }

        public string Url
        {
            // Returns an empty string when no command is wrapped.
            get { return Command != null ? Command.Url : string.Empty; }
        }
    }
}
