using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="TypeCharCommand"/> model internal for internal data binding.
    /// </summary>
    [DebuggerDisplay("TypeCharCommand")]
    public class TypeCharCommandViewModel : RecordCommandViewModel<TypeCharCommand>
    {
        public TypeCharCommandViewModel(TypeCharCommand command)
            : base(command)
        { }
    }
}
