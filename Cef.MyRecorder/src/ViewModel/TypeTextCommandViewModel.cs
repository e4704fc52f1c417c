using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="TypeTextCommand"/> model internal for internal data binding.
    /// </summary>
    [DebuggerDisplay("TypeTextCommand")]
    public class TypeTextCommandViewModel : RecordCommandViewModel<TypeTextCommand>
    {
        public TypeTextCommandViewModel(TypeTextCommand command)
            : base(command)
        { }
    }
}
