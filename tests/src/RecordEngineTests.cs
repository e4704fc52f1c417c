/*
 * Checks that RecordEngine keeps each command once, ignores null, and removes only commands it
 * holds. The test uses a minimal subclass and handlers that collect what CommandRecorded and
 * CommandRemoved report.
 */
using System;
using System.Collections.Generic;
using Cef.Replay.Engine;
using Cef.Replay.Model;
using Xunit;

namespace Cef.MyRecorder.Tests
{
    public class RecordEngineTests
    {
        private sealed class ListRecordEngine : RecordEngine
        {
            /// <summary>
            /// This test never calls it, so throwing makes any unexpected call fail the test.
            /// </summary>
            public override IRecord CreateRecord()
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void RecordsWithoutDuplicatesRemovesAndClears()
        {
            var engine = new ListRecordEngine();
            var recorded = new List<IRecordCommand>();
            var removed = new List<IRecordCommand>();
            engine.CommandRecorded += (s, e) => recorded.Add(e.Command);
            engine.CommandRemoved += (s, e) => removed.Add(e.Command);
            var a = new NavigateCommand();
            var b = new MouseCommand();
            var c = new WaitCommand();

            engine.RecordCommand(a);
            engine.RecordCommand(b);
            // Recording a again, or recording null, must neither change Commands nor raise
            // CommandRecorded, so both lists stay a, b, c.
            engine.RecordCommand(a);
            engine.RecordCommand(null);
            engine.RecordCommand(c);
            Assert.Equal(new IRecordCommand[] { a, b, c }, engine.Commands);
            Assert.Equal(new IRecordCommand[] { a, b, c }, recorded);

            engine.RemoveCommand(b);
            // A second removal of b is expected to do nothing: removed gets b only once.
            engine.RemoveCommand(b);
            Assert.Equal(new IRecordCommand[] { a, c }, engine.Commands);

            engine.ClearCommands();
            Assert.Empty(engine.Commands);
            // b comes from RemoveCommand, then a and c come from ClearCommands in list order, so
            // clearing raises CommandRemoved once for each command still held.
            Assert.Equal(new IRecordCommand[] { b, a, c }, removed);
        }
    }
}
