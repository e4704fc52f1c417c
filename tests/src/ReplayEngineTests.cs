/*
 * Drives ConsoleReplayEngine through start, pause, continue, stop and record changes, and observes
 * it only through its events. Player subscribes to every event and writes down the commands that
 * start, the commands that finish, and the sequence of started/paused/stopped events. Playback
 * runs on another thread, so the handlers set the wait handles that WaitPaused and WaitStopped
 * block on. Each test starts the engine, waits, then compares those lists with the record's
 * commands by reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Cef.Replay.Engine;
using Cef.Replay.Model;
using Xunit;
using Record = Cef.Replay.Model.Record;

namespace Cef.MyRecorder.Tests
{
    public class ReplayEngineTests
    {
        /// <summary>
        /// Bounds every wait, so an engine that never pauses or stops fails the test instead of
        /// hanging the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// A ConsoleReplayEngine whose events are written down; it pauses once when pauseAt starts.
        /// </summary>
        private sealed class Player : IDisposable
        {
            public readonly ConsoleReplayEngine Engine;
            /// <summary>
            /// A command that appears here but not in Played has started but not finished.
            /// </summary>
            public readonly List<IRecordCommand> Playing = new List<IRecordCommand>();
            public readonly List<IRecordCommand> Played = new List<IRecordCommand>();
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// This handle also serves as a one-shot flag, so Pause is requested only the first
            /// time pauseAt plays and a later Continue or restart can pass it.
            /// </summary>
            private readonly ManualResetEventSlim _paused = new ManualResetEventSlim();
            /// <summary>
            /// Set on every ReplayStopped and reset by WaitStopped, so consecutive WaitStopped
            /// calls match consecutive stops.
            /// </summary>
            private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim();

            public Player(IRecord record, IRecordCommand pauseAt = null, ConsoleReplayEngine engine = null)
            {
                // A test can pass a subclass such as SlowEngine here; record is used only when no
                // engine is given.
                Engine = engine ?? new ConsoleReplayEngine(record);
                Engine.ReplayStarted += (s, e) => Events.Add("started");
                Engine.ReplayPaused += (s, e) => Events.Add("paused");
                Engine.ReplayStopped += (s, e) => { Events.Add("stopped"); _stopped.Set(); };
                Engine.PlayingCommand += (s, e) =>
                {
                    Playing.Add(e.Command);
                    // Pause is requested during PlayingCommand, yet the tests expect the command
                    // to finish and reach Played before the engine counts as paused.
                    if (e.Command == pauseAt && !_paused.IsSet) Engine.Pause();
                };
                Engine.CommandPlayed += (s, e) =>
                {
                    Played.Add(e.Command);
                    if (e.Command == pauseAt) _paused.Set();
                };
            }

            public void WaitPaused()
            {
                Assert.True(_paused.Wait(Timeout));
                // The timer thread still moves past the paused command after CommandPlayed.
                Thread.Sleep(100);
                Assert.True(Engine.IsPaused);
            }

            public void WaitStopped()
            {
                Assert.True(_stopped.Wait(Timeout));
                // Without the reset, the next WaitStopped would return at once on the stop that
                // was already seen.
                _stopped.Reset();
            }

            public void Dispose()
            {
                Engine.Dispose();
            }
        }

        /// <summary>
        /// An engine with a play interval, as the WPF engine sets one for its replay speed.
        /// </summary>
        private sealed class SlowEngine : ConsoleReplayEngine
        {
            public SlowEngine(IRecord record) : base(record)
            {
                // With three commands, two gaps of 200 ms give about 400 ms, so
                // CommandsArePlayedThePlayIntervalApart asserts at least 390 ms to allow a little
                // timer slack.
                PlayInterval = 200;
            }
        }

        private static Record Navigations(int count)
        {
            // The index suffix makes every URL different, and the cast lets Select produce the
            // List<RecordCommand> that Record.Commands holds.
            return new Record { Commands = Enumerable.Range(0, count).Select(i => (RecordCommand)new NavigateCommand { Url = "https://example.org/" + i }).ToList() };
        }

        [Fact]
        public void PlaysEveryCommandInOrder()
        {
            var record = new Record
            {
                Commands =
                {
                    new NavigateCommand { Url = "https://example.org/" },
                    new WindowSizeCommand { WindowWidth = 800, WindowHeight = 600 },
                    new MouseCommand { Mode = MouseCommandKind.Click, X = 1, Y = 2 },
                    new WaitCommand { Delay = 150 },
                    new SelectboxCommand { Mode = MouseCommandKind.Click, Value = "option" },
                    new TypeTextCommand { Text = "hello" },
                    new ImageCommand { Mode = ImageCommandKind.Find, Image = "button.png" }
                }
            };

            using (var player = new Player(record))
            {
                player.Engine.Start();
                player.WaitStopped();

                Assert.Equal<IRecordCommand>(record.Commands, player.Playing);
                Assert.Equal<IRecordCommand>(record.Commands, player.Played);
                // A run that is never paused raises only a start and a stop.
                Assert.Equal(new[] { "started", "stopped" }, player.Events);
                Assert.False(player.Engine.IsPlaying);
            }
        }

        [Theory]
        [InlineData(99, false)]
        [InlineData(100, true)]
        public void WaitsUnder100MsAreNotWaited(int delay, bool waited)
        {
            Record record = Navigations(1);
            // Ten waits come before one navigation. At 100 ms each they total 1000 ms and clear
            // the 900 ms bound; at 99 ms they are expected to be skipped entirely, so the run
            // finishes well below it.
            record.Commands.InsertRange(0, Enumerable.Range(0, 10).Select(i => new WaitCommand { Delay = delay }));

            using (var player = new Player(record))
            {
                Stopwatch watch = Stopwatch.StartNew();
                player.Engine.Start();
                player.WaitStopped();

                Assert.Equal(waited, watch.ElapsedMilliseconds >= 900);
            }
        }

        [Fact]
        public void CommandsArePlayedThePlayIntervalApart()
        {
            Record record = Navigations(3);

            using (var player = new Player(record, engine: new SlowEngine(record)))
            {
                Stopwatch watch = Stopwatch.StartNew();
                player.Engine.Start();
                player.WaitStopped();

                Assert.Equal<IRecordCommand>(record.Commands, player.Played);
                Assert.True(watch.ElapsedMilliseconds >= 390);
            }
        }

        [Fact]
        public void PauseThenContinueFromGivenCommand()
        {
            Record record = Navigations(4);
            List<RecordCommand> c = record.Commands;

            using (var player = new Player(record, pauseAt: c[1]))
            {
                player.Engine.Start();
                player.WaitPaused();
                // Playback resumes at c[3] and skips c[2]; resuming raises ReplayStarted a second
                // time, as the expected events show.
                player.Engine.Continue(c[3]);
                player.WaitStopped();

                Assert.Equal<IRecordCommand>(new[] { c[0], c[1], c[3] }, player.Played);
                Assert.Equal(new[] { "started", "paused", "started", "stopped" }, player.Events);
            }
        }

        [Fact]
        public void StopWhilePausedStartsOverFromFirstCommand()
        {
            Record record = Navigations(3);
            List<RecordCommand> c = record.Commands;

            using (var player = new Player(record, pauseAt: c[1]))
            {
                player.Engine.Start();
                player.WaitPaused();
                player.Engine.Stop();
                // Stopping while paused is expected to clear IsPaused at once, before the
                // ReplayStopped event is even awaited.
                Assert.False(player.Engine.IsPaused);
                player.WaitStopped();
                // The new run begins at c[0] rather than at the paused position, so c[0] and c[1]
                // appear twice in Played.
                player.Engine.Start();
                player.WaitStopped();

                Assert.Equal<IRecordCommand>(new[] { c[0], c[1], c[0], c[1], c[2] }, player.Played);
                Assert.Equal(new[] { "started", "paused", "stopped", "started", "stopped" }, player.Events);
            }
        }

        [Fact]
        public void StopDuringACommandStartsOverFromFirstCommand()
        {
            Record record = Navigations(2);
            List<RecordCommand> c = record.Commands;

            using (var player = new Player(record))
            {
                // As the recorder does when an image is not found and a loop is left to play.
                player.Engine.CommandPlayed += (s, e) =>
                {
                    // This runs once, when c[0] finishes: the first run stops after one command
                    // and the restart plays both. After the restart Played.Count exceeds one, so
                    // there is no further restart.
                    if (player.Played.Count == 1) { player.Engine.Stop(); player.Engine.Start(); }
                };
                player.Engine.Start();
                player.WaitStopped();
                // The second wait covers the stop at the end of the restarted run.
                player.WaitStopped();

                Assert.Equal<IRecordCommand>(new[] { c[0], c[0], c[1] }, player.Played);
            }
        }

        [Fact]
        public void RecordSetWhilePausedStartsOverFromFirstCommand()
        {
            Record record = Navigations(3);
            Record shorter = Navigations(1);
            List<RecordCommand> c = record.Commands;

            using (var player = new Player(record, pauseAt: c[1]))
            {
                player.Engine.Start();
                player.WaitPaused();
                // After Record is replaced while paused, Start plays the new record from its first
                // command instead of resuming the old one.
                player.Engine.Record = shorter;
                player.Engine.Start();
                player.WaitStopped();

                Assert.Equal<IRecordCommand>(new[] { c[0], c[1], shorter.Commands[0] }, player.Played);
            }
        }

        [Fact]
        public void RecordWithoutCommandsDoesNotStart()
        {
            using (var player = new Player(new Record()))
            {
                // With no commands, Start is expected to raise no event and to leave IsPlaying
                // false, so nothing has to be waited for.
                player.Engine.Start();

                Assert.False(player.Engine.IsPlaying);
                Assert.Empty(player.Events);
            }
        }
    }
}
