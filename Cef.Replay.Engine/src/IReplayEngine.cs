using System;
using System.Collections.Generic;
using Cef.Replay.Model;

namespace Cef.Replay.Engine
{
    /// <summary>
    /// ReplayEngine interface 
    /// </summary>
    public interface IReplayEngine
    {
        /// <summary>
        ///  parameters
        /// </summary> 
        Dictionary<string, object> Parameters { get; }

        /// <summary>
        /// Gets Record for playing. 
        /// </summary>
        IRecord Record { get; }
        /// <summary>
        /// Gets a value indicating whether is playing. 
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// Gets Last started time 
        /// </summary>
        DateTime? LastStartTime { get; }
        /// <summary>
        /// Gets Last stopped time 
        /// </summary>
        DateTime? LastStopTime { get; }

        /// <summary>
        /// Extra milliseconds waited after each non-wait command before the next one plays.
        /// </summary>
        int PlayInterval { get; }

        #region Basic Actions

        void Start();

        void Pause();

        /// <summary>
        /// Resumes playback, starting at the given command if it is in the record, else at the
        /// current position.
        /// </summary>
        void Continue(IRecordCommand command = null);

        void Stop();
        #endregion

        #region Events
        /// <summary>
        /// Indicates the start.
        /// </summary>
        event EventHandler ReplayStarted;
        /// <summary>
        /// Indicates the pause.
        /// </summary>
        event EventHandler ReplayPaused;
        /// <summary>
        /// Indicates the stop.
        /// </summary>
        event EventHandler ReplayStopped;

        /// <summary>
        /// Raised before each command, wait commands included.
        /// </summary>
        event EventHandler<ReplayCommandEventArgs> PlayingCommand;
        /// <summary>
        /// Raised after each command, before the engine moves to the next one.
        /// </summary>
        event EventHandler<ReplayCommandEventArgs> CommandPlayed;
        #endregion
    }
}
