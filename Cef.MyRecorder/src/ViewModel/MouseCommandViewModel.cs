/*
 * Exposes a wrapped MouseCommand's mode and coordinates for binding, returning None or 0 when no
 * command is wrapped.
 */
using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="MouseCommand"/> model internal for internal data binding.
    /// </summary>
    [DebuggerDisplay("MouseCommand")]
    public class MouseCommandViewModel : RecordCommandViewModel<MouseCommand>
    {
        public MouseCommandViewModel(MouseCommand command)
            : base(command)
        { }

        public MouseCommandKind Mode
        {
            get { return Command != null ? Command.Mode : MouseCommandKind.None; }
        }

        public int? X
        {
            // The fallback 0 converts to a non-null int?, so the getter gives 0 rather than null
            // when there is no command.
            get { return Command != null ? Command.X : 0; }
        }

        public int? Y
        {
            get { return Command != null ? Command.Y : 0; }
        }
    }
}
