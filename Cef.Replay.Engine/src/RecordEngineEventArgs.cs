/*
 * Carries the command that was added to or removed from a RecordEngine's list to the
 * CommandRecorded and CommandRemoved handlers.
 */
using Cef.Replay.Model;

namespace Cef.Replay.Engine
{
    /// <summary>
    ///  RecordEngineEventArgs class
    /// </summary>
    public class RecordEngineEventArgs
    {
        public RecordEngineEventArgs(IRecordCommand command)
        {
            Command = command;
        }

        public IRecordCommand Command { get; private set; }
    }
}
