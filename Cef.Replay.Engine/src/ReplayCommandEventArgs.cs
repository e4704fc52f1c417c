/*
 * Carries the command about to be played, or just played, to PlayingCommand and CommandPlayed
 * handlers.
 */
using System;
using Cef.Replay.Model;

namespace Cef.Replay.Engine
{
    /// <summary>
    ///  ReplayCommandEventArgs
    /// </summary>
    public sealed class ReplayCommandEventArgs : EventArgs
    {
        public ReplayCommandEventArgs(IRecordCommand command)
        {
            Command = command;
        }

        public IRecordCommand Command { get; private set; }

    }
}
