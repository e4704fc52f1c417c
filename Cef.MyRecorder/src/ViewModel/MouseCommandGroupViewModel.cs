/*
 * Groups mouse commands under one list entry. The constructor's command becomes both the base
 * Command and the first element of GroupedCommands. Mode reports the first grouped command's mode,
 * or None if the collection has been emptied.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="MouseCommand"/> model internal for internal data binding.
    /// </summary>
    public class MouseCommandGroupViewModel : RecordCommandViewModel<MouseCommand>
    {
        public MouseCommandGroupViewModel(MouseCommand firstCommand)
            : base(firstCommand)
        {
            GroupedCommands = new ObservableCollection<MouseCommand>();
            GroupedCommands.Add(firstCommand);
        }

        public MouseCommandKind Mode
        {
            get
            {
                return GroupedCommands.Any() ? GroupedCommands[0].Mode : MouseCommandKind.None;
            }
        }

        public ObservableCollection<MouseCommand> GroupedCommands { get; private set; }
    }
}
