using System;
using Cef.Replay.Model;
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// Represents a non-generic command model.
    /// </summary>
    public class RecordCommandViewModel : ViewModelBase
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="command">Command</param>
        public RecordCommandViewModel(IRecordCommand command)
        {
            // WaitTime starts at TimeSpan.MinValue, while WaitSince keeps its default of zero.
            Command = command;
            WaitTime = TimeSpan.MinValue;
        }

        /// <summary>
        /// Type and Command read through to the wrapped command and raise no change events of their
        /// own. Reset makes bindings read them again, and subclasses add their own names.
        /// </summary>
        public virtual void Reset()
        {
            RaisePropertyChanged("Type");
            RaisePropertyChanged("Command");
            RaisePropertyChanged("OnError");
            RaisePropertyChanged("OnErrorMessage");
        }            

        /// <summary>
        /// Type of record command
        /// </summary>
        public string Type
        {
            // Returns "Undefined" when no command is wrapped.
            get { return Command != null ? Command.Type : "Undefined"; }
        }

        /// <summary>
        /// Gets or sets a value whether command is currently played
        /// </summary>
        public bool Playing
        {
            get { return _playing; }
            set { Set(ref _playing, value); }
        }

        /// <summary>
        /// Gets or sets since when command is waiting
        /// </summary>
        public TimeSpan WaitSince
        {
            get { return _waitSince; }
            set { Set(ref _waitSince, value); }
        }

        /// <summary>
        /// Gets or sets the time to wait before play
        /// </summary>
        public TimeSpan WaitTime
        {
            get { return _waitTime; }
            set { Set(ref _waitTime, value); }
        }

        /// <summary>
        /// Gets the command
        /// </summary>
        public virtual IRecordCommand Command { get; protected set; }

        /// <summary>
        /// OnError and OnErrorMessage are set from outside. Reset only tells bindings to read them
        /// again.
        /// </summary>
        public bool OnError
        {
            get { return _onError;}
            set { Set(ref _onError, value);}
        }

        public string OnErrorMessage
        {
            get { return _errorMessage;}
            set { Set(ref _errorMessage, value);}
        }

        bool _playing;
        TimeSpan _waitTime;
        TimeSpan _waitSince;
        bool _onError;
        string _errorMessage;
    }

    /// <summary>
    /// Represents a command model for a specific <see cref="IRecordCommand"/> type.
    /// </summary>
    /// <typeparam name="T">Type of <see cref="IRecordCommand"/></typeparam>
    public class RecordCommandViewModel<T> : RecordCommandViewModel
        where T : IRecordCommand
    {
        public RecordCommandViewModel(T command)
            : base(command)
        { }

        /// <summary>
        /// Typed view that hides the base Command and shares its value. The constructor accepts
        /// only T, so the cast holds unless base.Command is set to another type.
        /// </summary>
        public new T Command
        {
            get { return (T)base.Command; }
            private set { base.Command = value; }
        }
    }
}
