/*
 * Per-instance state shared between RecorderPipeClient's public calls and its pipe thread. Replies
 * are keyed by the request object, and RecorderPipeRequest does not override equality, so each
 * lookup matches by reference.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;

namespace Cef.MyRecorder.Pipe.Client
{
    internal class RecorderPipeContext
    {
        public RecorderPipeContext()
        {
            Requests = new ConcurrentQueue<RecorderPipeRequest>();
            Responses = new ConcurrentDictionary<RecorderPipeRequest, string>();
        }

        public string AppPath { get; set; }
        public Process ServerProcess { get; set; }
        public bool WasServerProcessRunning { get; set; }
        public NamedPipeClientStream PipeStream { get; set; }

        /// <summary>
        /// True for launched and attached processes alike; SetupContext launches only when it is
        /// false.
        /// </summary>
        public bool IsOpened
        {
            get { return ServerProcess != null; }
        }

        public string PipeName { get; set; }

        public ConcurrentQueue<RecorderPipeRequest> Requests { get; private set; }
        public ConcurrentDictionary<RecorderPipeRequest, string> Responses { get; private set; }
    }

    internal class RecorderPipeRequest
    {
        public string Command { get; set; }
        public string Parameter { get; set; }
    }
}
