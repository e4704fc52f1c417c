using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="MouseCommand"/> model internal for internal data binding.
    /// </summary>
    public class MouseWheelCommandViewModel : MouseCommandViewModel
    {
        public MouseWheelCommandViewModel(MouseCommand command)
            : base(command)
        { }

        public int? Delta
        {
            // Without a command, the delta is 0, not null.
            get { return Command != null ? Command.Delta : 0; }
        }
    }
}
