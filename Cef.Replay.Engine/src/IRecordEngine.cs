using System;
using System.Collections.Generic;
using Cef.Replay.Model;

namespace Cef.Replay.Engine
{
    /// <summary>
    /// Builds a list of recorded commands and raises events whenever one is added or removed.
    /// </summary>
    public interface IRecordEngine
    {
        /// <summary>
        ///  parameters
        /// </summary>
        Dictionary<string, object> Parameters { get; }

        /// <summary>
        /// Commands in the order they were recorded; each appears at most once.
        /// </summary>
        IEnumerable<IRecordCommand> Commands { get; }

        int CommandCount { get; }

        /// <summary>
        ///  record a command
        /// </summary>
        void RecordCommand(IRecordCommand command);

        /// <summary>
        ///  remove a command
        /// </summary>
        void RemoveCommand(IRecordCommand command);

        /// <summary>
        ///  clear commands
        /// </summary>
        void ClearCommands();

        /// <summary>
        ///  create a record
        /// </summary>
        IRecord CreateRecord();


        /// <summary>
        ///  a command record action event
        /// </summary>
        event EventHandler<RecordEngineEventArgs> CommandRecorded;
        /// <summary>
        ///  a command removed event
        /// </summary>
        event EventHandler<RecordEngineEventArgs> CommandRemoved;
    } 
}
