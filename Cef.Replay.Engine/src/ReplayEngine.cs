/*
 * Replays a record's commands one per tick of a System.Timers.Timer, whose Elapsed handler runs on
 * a thread-pool thread. Setting Record snapshots the commands into an array, and Start and
 * Continue create or reuse the timer. Each tick disables the timer, plays the command at the
 * current position through the abstract PlayCommand, sets the delay before the next tick,
 * advances, and re-enables it. Pause halts the timer but keeps the position. Stop, called by hand
 * or after the last command, disposes the timer and rewinds to the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cef.Replay.Model;
using System.Timers;

namespace Cef.Replay.Engine
{
    /// <summary>
    ///  ReplayEngine
    /// </summary>
    public abstract class ReplayEngine : IReplayEngine, IDisposable
    {
        private Dictionary<string, object> _parameters = new Dictionary<string, object>(0);

        private IRecord _record = null;

        /// <summary>
        /// Created lazily by CreateTimer and kept across Pause; only DisposeTimer, called from Stop
        /// and Dispose, sets it back to null.
        /// </summary>
        private Timer _playTimer = null;

        /// <summary>
        /// Snapshot taken in the Record setter, so later changes to the record's command list do
        /// not affect an ongoing replay.
        /// </summary>
        private IRecordCommand[] _playCommands = null;

        /// <summary>
        /// Position of the next command to play; reset to 0 on Stop and when Record is set, but kept
        /// on Pause so Continue resumes there.
        /// </summary>
        private int _playIndex = 0;

        #region Events
        public event EventHandler ReplayStarted;
        protected void RaiseReplayStarted()
        {
            EventHandler handler = ReplayStarted;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler ReplayPaused;
        protected void RaiseReplayPaused()
        {
            EventHandler handler = ReplayPaused;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler ReplayStopped;
        protected void RaiseReplayStopped()
        {
            EventHandler handler = ReplayStopped;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<ReplayCommandEventArgs> PlayingCommand;
        protected virtual void RaisePlayingCommand(IRecordCommand command)
        {

            EventHandler<ReplayCommandEventArgs> handler = PlayingCommand;

            if (handler != null)
            {
                handler(this, new ReplayCommandEventArgs(command));
            }
        }

        public event EventHandler<ReplayCommandEventArgs> CommandPlayed;
        protected virtual void RaiseCommandPlayed(IRecordCommand command)
        {
            EventHandler<ReplayCommandEventArgs> handler = CommandPlayed;

            if (handler != null)
            {
                handler(this, new ReplayCommandEventArgs(command));
            }
        }

        #endregion

        #region Constructor Instantiation
        /// <summary>
        /// Constructor 
        /// </summary>
        public ReplayEngine() { }
        public ReplayEngine(IRecord record)
        {
            Record = record; 
        }

        ~ReplayEngine()
        {
            Dispose(false);
        }
        #endregion



        private void CreateTimer()
        {
            if (_playTimer == null)
            {
                // An interval of 1 ms makes the first command play almost at once; later ticks use
                // the interval set while handling each command.
                _playTimer = new Timer(1.0);

                _playTimer.Elapsed += HandleTimerElapsed;
            }
        }

        private void DisposeTimer() 
        {
            if (_playTimer != null)
            {
                _playTimer.Elapsed -= HandleTimerElapsed;

                _playTimer.Stop();

                _playTimer.Dispose();
                _playTimer = null;
            }
        }

        private void HandleTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that arrives while paused or stopped plays nothing and leaves the position
            // alone.
            if (!IsPlaying) { return; }

            if (_playTimer != null)
            {
                // Disabling the timer for the length of the command keeps a slow command from
                // overlapping with the next tick.
                _playTimer.Enabled = false;
            }

            IRecordCommand command = _playCommands[_playIndex];

            RaisePlayingCommand(command);

            if (command is WaitCommand)
            {
                // Delays under 100 ms collapse to 1 ms: Delay 50 or -5 gives a 1 ms wait, while
                // Delay 250 holds the next command back 250 ms.
                int delay = Math.Max((command as WaitCommand).Delay, 1);
                if(delay<100)   delay = 1;               
                if (_playTimer != null) _playTimer.Interval = delay;
            }
            else
            {
                PlayCommand(command);   
                // Other commands wait PlayInterval plus 1 ms before the next one; with
                // PlayInterval 0 that is 1 ms.
                if (_playTimer != null) _playTimer.Interval =(1 + PlayInterval);
            }

            RaiseCommandPlayed(command);

            // A Stop during the command disposed this tick's timer and reset the position.
            if (sender != _playTimer) { return; }

            _playIndex++;
			
            // Past the end of the array, or at a null entry, nextCommand is null and Stop runs.
            // Stop disposes the timer and clears the field, so the re-enable below is skipped.
            IRecordCommand nextCommand = _playCommands.Length > _playIndex ? _playCommands[_playIndex] : null;

            if (nextCommand == null) { Stop(); }            

            if(_playTimer != null)
            {
                _playTimer.Enabled = true;
            }            
        }

        #region Basic Actions

        public virtual void Start()
        {
            // Start needs at least one command loaded through Record, and it does not reset
            // _playIndex; a start after Pause resumes from the paused step.
            if (IsPlaying || _playCommands == null || _playCommands.Length == 0) { return; }

            IsPlaying = true;
            IsPaused = false;

            LastStartTime = DateTime.Now;

            CreateTimer();

            if (_playTimer != null) _playTimer.Start();

            RaiseReplayStarted();
        }

        public virtual void Pause()
        {
            if (!IsPlaying) { return; }

            IsPlaying = false;
            IsPaused = true;

            LastStopTime = DateTime.Now;

            if (_playTimer != null) _playTimer.Stop();

            RaiseReplayPaused();
        }
        /// <summary>
        /// The optional command moves the position to its index in the snapshot; a command that is
        /// not found is ignored and play resumes where it stopped. Unlike Start, this does not
        /// update LastStartTime, though ReplayStarted is still raised.
        /// </summary>
        public virtual void Continue(IRecordCommand command = null)
        {
            if (IsPlaying || _playCommands == null || _playCommands.Length == 0) { return; }

	         if (command != null) {
	                int index = Array.IndexOf(_playCommands, command);
	
	                if (index != -1) _playIndex = index;
	            }

            IsPlaying = true;
            IsPaused = false;

            CreateTimer();

            if (_playTimer != null) _playTimer.Start();

            RaiseReplayStarted();
        }

        public virtual void Stop()
        {
            // Works from either the playing or the paused state, so a paused replay can be stopped
            // and rewound.
            if (!IsPlaying && !IsPaused) { return; }

            IsPlaying = false;
            IsPaused = false;

            LastStopTime = DateTime.Now;

            DisposeTimer();

            _playIndex = 0;

            RaiseReplayStopped();
        }
        #endregion

        #region Properties



        public Dictionary<string, object> Parameters
        {
             get{ return _parameters;}
        }

        public IRecord Record
        {
            get { return _record; }
            set
            {
                // Ignored while playing but allowed while paused, in which case the position
                // rewinds to 0.
                if (IsPlaying) { return; }

                _record = value;

                if (_record != null)
                {
                    _playCommands = _record.Commands.ToArray();
                    _playIndex = 0;
                }
            }
        }

        public bool IsPlaying { get; private set; }

        public bool IsPaused { get; private set; }

        public DateTime? LastStartTime { get; private set; }

        public DateTime? LastStopTime { get; private set; }

        /// <summary>
        /// Extra milliseconds waited after each non-wait command; only subclasses can set it.
        /// </summary>
        public int PlayInterval  { get;  protected set; }

        #endregion

        #region Abstract Methods
        protected abstract void PlayCommand(IRecordCommand command);
        #endregion

        #region IDisposable Instance
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called with false from the finalizer, which only marks the engine disposed and leaves
        /// the timer to its own finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeTimer();
                Record = null;
            }

            IsDisposed = true;
        }
        #endregion
    }
}
