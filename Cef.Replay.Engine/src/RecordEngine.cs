/*
 * Keeps an ordered list of recorded commands without duplicates, plus a free-form parameter
 * dictionary, and reports each addition or removal through CommandRecorded and CommandRemoved.
 * Subclasses build an IRecord from this state in CreateRecord. Duplicates are judged by
 * List.Contains, so by the command's Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cef.Replay.Model;

namespace Cef.Replay.Engine
{
    /// <summary>
    ///  RecordEngine class
    /// </summary>
    public abstract class RecordEngine : IRecordEngine
    {

        private Dictionary<string, object> _parameters = new Dictionary<string, object>(0);

        /// <summary>
        /// Protected so subclasses can read or change it directly; changes made that way raise no
        /// events.
        /// </summary>
        protected List<IRecordCommand> _commands = new List<IRecordCommand>(0);

        #region Methods

        public abstract IRecord CreateRecord();

        #endregion

        #region Actions

        public virtual void RecordCommand(IRecordCommand command)
        {
            // Null and already-present commands are dropped silently, so the event fires only for
            // a real addition.
            if (command == null || _commands.Contains(command)) { return; }

            _commands.Add(command);

            RaiseCommandRecorded(new RecordEngineEventArgs(command));

        }

        public virtual void RemoveCommand(IRecordCommand command) 
        {
            if (command == null || !_commands.Contains(command)) { return; }

            _commands.Remove(command);

            RaiseCommandRemoved(new RecordEngineEventArgs(command));
        }

        public virtual void ClearCommands() 
        {

            // Iterates a copy because removing from the list being enumerated would throw.
            // CommandRemoved fires once per command, front to back.
            foreach (IRecordCommand command in _commands.ToArray()) 
            {
                _commands.Remove(command);

                RaiseCommandRemoved(new RecordEngineEventArgs(command));
            }
        }

        #endregion

        #region Events
        public event EventHandler<RecordEngineEventArgs> CommandRecorded;

        protected void RaiseCommandRecorded(RecordEngineEventArgs args)
        {
            // Copying the delegate to a local first means a handler unsubscribed on another thread
            // between the check and the call cannot leave it null.
            var handler = CommandRecorded;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        public event EventHandler<RecordEngineEventArgs> CommandRemoved;

        protected void RaiseCommandRemoved(RecordEngineEventArgs args)
        {
            var handler = CommandRemoved;

            if (handler != null)
            {
                handler(this, args);
            }
        }


        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, not a copy, so enumerating it while RecordCommand or
        /// RemoveCommand runs throws.
        /// </summary>
        public IEnumerable<IRecordCommand> Commands 
        {
            get { return _commands; }
        }

        public int CommandCount
        {
            get { return _commands.Count; }
        }

        public Dictionary<string, object> Parameters
        {
            get { return _parameters; }
        }

        public IRecordCommand this[int index]
        {
            // An index out of range reads as null instead of throwing. The setter ignores null and
            // a command already in the list, as RecordCommand does, and throws on a bad index.
            get { return index >= 0 && index < _commands.Count ? _commands[index] : null; }
            set
            {
                if (value == null || _commands.Contains(value)) { return; }

                _commands[index] = value;
            }
        }


        #endregion
    }
}
