/*
 * Presents a ParameterCommand's name and value for binding. Without a command, Name falls back to
 * the literal PARAMETER and Value to an integer 0 boxed as object.
 */
using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="ParameterCommand"/> model internal for internal data binding.
    /// </summary>
    [DebuggerDisplay("ParameterCommand")]
    public class ParameterCommandViewModel : RecordCommandViewModel<ParameterCommand>
    {
        public ParameterCommandViewModel(ParameterCommand command)
            : base(command)
        { }

        public string Name
        {
            get { return Command != null ? Command.Name : "PARAMETER"; }
        }

        public object Value
        {
            get { return Command != null ? Command.Value : 0; }
        }
    }
}
