using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="WindowSizeCommand"/> model internal for internal data binding.
    /// </summary>
    [DebuggerDisplay("WindowSizeCommand")]
    public class WindowSizeCommandViewModel : RecordCommandViewModel<WindowSizeCommand>
    {
        public WindowSizeCommandViewModel(WindowSizeCommand command)
            : base(command)
        { }
    }
}
