/*
 * Drives an external recorder executable over a named pipe. Each opened instance gets a context
 * holding its pipe, its process and a request queue, and a background thread per context writes
 * "command|parameter" lines and reads one reply line per request. Public calls pick a context (by
 * guid, else the one used last), check that its process is alive, enqueue a request and poll until
 * the queue empties or the timeout passes, then report through ErrorCode and GetLastError. Open
 * has to succeed before other calls find a context. Close ends the current context and falls back
 * to another with a pipe reference.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cef.MyRecorder.Pipe.Client
{
    public class RecorderPipeClient : IDisposable
    {
        /// <summary>
        /// Context every public call works on; a guid argument that matches an opened context
        /// switches it, an unknown or blank guid keeps the previous one.
        /// </summary>
        private RecorderPipeContext _lastCreatedContext;
        /// <summary>
        /// Keyed by pipe name, which doubles as the instance id exposed by OpenedInstanceIds and
        /// accepted as guid.
        /// </summary>
        private Dictionary<string, RecorderPipeContext> _openedContexts;

        private string _lastError;

        public RecorderPipeClient(string recorderApplicationPath)
        {
            _openedContexts = new Dictionary<string, RecorderPipeContext>();
            AppPath = recorderApplicationPath;
        }

        /// <summary>
        /// Dispose(false) only sets IsDisposed, so finalization touches no pipe or process.
        /// </summary>
        ~RecorderPipeClient()
        {
            Dispose(false);
        }

        #region Static Methods

        /// <summary>
        /// Only the last line of the temp "pipenames" file is read, as "pid,pipeName": "1234,abc"
        /// gives (1234, "abc"). A blank last line yields null even when earlier lines hold entries.
        /// </summary>
        private static Tuple<int, string> FindActiveInstanceInformation()
        {
            Tuple<int, string> result = null;

            var tempPath = Path.GetTempPath();
            var pipenamesFilePath = tempPath + "pipenames";
            if (File.Exists(pipenamesFilePath))
            {
                var lastLine = File.ReadAllLines(pipenamesFilePath).LastOrDefault();
                if (!string.IsNullOrWhiteSpace(lastLine))
                {
                    var infos = lastLine.Split(',');
                    result = new Tuple<int, string>(int.Parse(infos[0]), infos[1]);
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Resets ErrorCode to 0, then sets -20 when there is no current context or process and -10
        /// when the process has exited; callers return false on any nonzero code.
        /// </summary>
        private void ContextCheck(RecorderPipeContext context)
        {
            ErrorCode = 0;
            if (_lastCreatedContext == null || _lastCreatedContext.ServerProcess == null)
            {
                ErrorCode = -20;
                _lastError = "No application found or created";
                return;
            }
            if (_lastCreatedContext.ServerProcess != null && _lastCreatedContext.ServerProcess.HasExited)
            {
                ErrorCode = -10;
                _lastError = "Application closed";
                return;
            }
        }

        /// <summary>
        /// Launches the executable with "-p &lt;pipeName&gt;" only when no process is attached yet,
        /// then connects within 10 seconds. A missing pipe name or executable leaves the context
        /// unset; any failure clears it (ending a process started here), so that ContextCheck
        /// reports it.
        /// </summary>
        private static void SetupContext(RecorderPipeContext context)
        {
            if (string.IsNullOrEmpty(context.PipeName) || !File.Exists(context.AppPath)) return;

            try
            {
                if (!context.IsOpened)
                {
                    context.ServerProcess = new Process
                    {
                        StartInfo =
                        {
                            FileName = context.AppPath,
                            Arguments = "-p " + context.PipeName,
                            UseShellExecute = false
                        }
                    };
                    context.ServerProcess.Start();
                }

                context.PipeStream = new NamedPipeClientStream(context.PipeName);
                context.PipeStream.Connect(10000);
            }
            catch (Exception)
            {
                CleanupContext(context, true);
            }
        }

        /// <summary>
        /// Kills the process only when this client launched it (WasServerProcessRunning false) and
        /// swallows every error. With full, the references are cleared, so ContextCheck later
        /// reports -20 and the pipe thread's loop condition fails.
        /// </summary>
        private static void CleanupContext(RecorderPipeContext context, bool full = false)
        {
            try
            {
                if (context.PipeStream != null)
                {
                    context.PipeStream.Close();
                    context.PipeStream.Dispose();
                }

                if (!context.WasServerProcessRunning && context.ServerProcess != null && !context.ServerProcess.HasExited)
                {
                    context.ServerProcess.Kill();
                    context.ServerProcess.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (full)
                {
                    context.PipeStream = null;
                    context.ServerProcess = null;
                }
            }
        }

        /// <summary>
        /// Runs once per context. It returns at once unless both the pipe and the process are set,
        /// in which case the queue never drains and the waiting caller hits its timeout.
        /// </summary>
        private static void PipeThread(object parameter)
        {
            var context = parameter as RecorderPipeContext;
            if (context == null || context.PipeStream == null || context.ServerProcess == null) return;

            try
            {
                using (var streamWriter = new StreamWriter(context.PipeStream))
                {
                    streamWriter.AutoFlush = true;
                    using (var streamReader = new StreamReader(context.PipeStream))
                    {
                        // Polls every 10 ms until the process exits or the references are cleared;
                        // cleanup without full then closes the pipe.
                        while (context.PipeStream != null && context.ServerProcess != null && !context.ServerProcess.HasExited)
                        {
                            Thread.Sleep(10);
                            if (context.Requests.Any())
                            {
                                RecorderPipeRequest request;
                                // Peek rather than dequeue, so WaitProcessing still sees the
                                // request pending while the exchange runs.
                                context.Requests.TryPeek(out request);

                                var command = request.Command;
                                var requestParameter = request.Parameter;
                                if (!string.IsNullOrWhiteSpace(command))
                                {
                                    // "Echo" with "hi" is sent as "Echo|hi"; the reply is read as
                                    // "command|parameter|code|message".
                                    var requestString = command + "|" + requestParameter;
                                    var responseString = string.Empty;

                                    try
                                    {
                                        streamWriter.WriteLine(requestString);
                                        responseString = streamReader.ReadLine();
                                        // The end of the stream is a recorder that went away too.
                                        if (responseString == null) throw new EndOfStreamException();
                                        if (!string.IsNullOrEmpty(responseString))
                                        {
                                            var responseStrings = responseString.Split('|');
                                            var rst = responseStrings[1];
                                        }
                                    }
                                    catch (IOException)
                                    {
                                        // Synthesized in the reply layout with code -221, so Play
                                        // and SearchImage parse it as a failure with a message.
                                        responseString = command + "|" + requestParameter + "|-221|App closed by user";
                                    }
                                    finally
                                    {
                                        // Recorded and dequeued in finally, so the queue drains
                                        // even when the exchange throws. The reply is stored under
                                        // the same request object the caller holds, before the
                                        // queue shows it done.
                                        context.Responses.TryAdd(request, responseString);
                                        context.Requests.TryDequeue(out request);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                CleanupContext(context, false);
            }
        }

        /// <summary>
        /// Returns true on timeout. It waits for the whole queue to empty, not just the latest
        /// request, checking every 100 ms.
        /// </summary>
        private static bool WaitProcessing(RecorderPipeContext context, int timeout)
        {
            using (var cts = new CancellationTokenSource())
            {
                var task = Task.Factory.StartNew(() =>
                {
                    while (!cts.IsCancellationRequested)
                    {
                        RecorderPipeRequest recorderPipeRequest;
                        if (!context.Requests.TryPeek(out recorderPipeRequest)) break;

                        Task.Delay(100).Wait();
                    }
                    return true;
                }, cts.Token);

                // Wait returns false when the time runs out; the cancel then ends the polling
                // loop.
                var timedOut = !task.Wait(timeout);
                cts.Cancel();
                return timedOut;
            }
        }

        /// <summary>
        /// With newInstance, a fresh GUID pipe name is used and the executable launched. Otherwise
        /// the instance in the pipenames file is attached, reused without a new thread if already
        /// known; without that file the current context, if any, gets the Open request.
        /// </summary>
        public bool Open(bool newInstance = true, int timeout = 60000)
        {
            var toOpen = false;
            if (!newInstance)
            {
                var info = FindActiveInstanceInformation();
                if (info != null && !string.IsNullOrWhiteSpace(info.Item2))
                {
                    if (_openedContexts.ContainsKey(info.Item2))
                    {
                        _lastCreatedContext = _openedContexts[info.Item2];
                    }
                    else
                    {
                        // Matched by executable file name and the pid from the file; no match
                        // leaves ServerProcess null, which ContextCheck reports as -20.
                        var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(AppPath));
                        _lastCreatedContext = new RecorderPipeContext
                        {
                            AppPath = AppPath,
                            PipeName = info.Item2,
                            ServerProcess = processes.FirstOrDefault(r => r.Id == info.Item1),
                            WasServerProcessRunning = true
                        };
                        _openedContexts.Add(_lastCreatedContext.PipeName, _lastCreatedContext);
                        toOpen = true;
                    }
                }
            }
            else
            {
                _lastCreatedContext = new RecorderPipeContext
                {
                    AppPath = AppPath,
                    PipeName = Guid.NewGuid().ToString()
                };
                // Registered before setup, so a failed setup still leaves the id in
                // OpenedInstanceIds.
                _openedContexts.Add(_lastCreatedContext.PipeName, _lastCreatedContext);
                toOpen = true;
            }
            if (toOpen)
            {
                // Runs synchronously; the thread starts even after a failed setup and then exits
                // at once.
                SetupContext(_lastCreatedContext);

                var thread = new Thread(PipeThread) { IsBackground = true };
                thread.Start(_lastCreatedContext);
            }
            ContextCheck(_lastCreatedContext);
            if (ErrorCode != 0 || _lastCreatedContext == null) return false;

            // No parameter, so the wire line is "Open|".
            _lastCreatedContext.Requests.Enqueue(new RecorderPipeRequest { Command = "Open" });
            if (WaitProcessing(_lastCreatedContext, timeout))
            {
                ErrorCode = -1;
                _lastError = "Fail to start";
            }
            return ErrorCode == 0;
        }

        /// <summary>
        /// Sends Close, then cleans up and unregisters the context even on timeout.
        /// </summary>
        public bool Close(string guid = null, int timeout = 60000)
        {
            if (!string.IsNullOrWhiteSpace(guid))
            {
                if (_openedContexts.ContainsKey(guid))
                {
                    _lastCreatedContext = _openedContexts[guid];
                }
            }
            ContextCheck(_lastCreatedContext);
            if (ErrorCode != 0) return false;

            _lastCreatedContext.Requests.Enqueue(new RecorderPipeRequest { Command = "Close" });
            if (WaitProcessing(_lastCreatedContext, timeout))
            {
                ErrorCode = -1;
                _lastError = "Failed to close";
            }
            // Without full, an attached process survives and only the pipe is closed.
            CleanupContext(_lastCreatedContext);
            _openedContexts.Remove(_lastCreatedContext.PipeName);
            if (_openedContexts.Any(oc => oc.Value.PipeStream != null))
            {
                // Picks the last remaining context whose pipe reference is still set as the new
                // current one.
                _lastCreatedContext = _openedContexts.LastOrDefault(oc => oc.Value.PipeStream != null).Value;
            }
            else
            {
                _lastCreatedContext = null;
            }

            return ErrorCode == 0;
        }

        /// <summary>
        /// Success only means the request was processed in time; the reply is not inspected.
        /// </summary>
        public bool SetVariable(string key, string value, string guid = null, int timeout = 60000)
        {
            if (!string.IsNullOrWhiteSpace(guid))
            {
                if (_openedContexts.ContainsKey(guid))
                {
                    _lastCreatedContext = _openedContexts[guid];
                }
            }
            ContextCheck(_lastCreatedContext);
            if (ErrorCode != 0) return false;

            // Key and value travel in one parameter joined by "\x0001".
            _lastCreatedContext.Requests.Enqueue(new RecorderPipeRequest { Command = "SetVariable", Parameter = key + "\x0001" + value });
            if (WaitProcessing(_lastCreatedContext, timeout))
            {
                ErrorCode = -1;
                _lastError = "SetVariable Timed out";
            }
            return ErrorCode == 0;
        }

        public bool Play(string script, string guid = null, int timeout = 60000)
        {
            if (!string.IsNullOrWhiteSpace(guid))
            {
                if (_openedContexts.ContainsKey(guid))
                {
                    _lastCreatedContext = _openedContexts[guid];
                }
            }
            ContextCheck(_lastCreatedContext);
            if (ErrorCode != 0) return false;

            // The request object is kept because it is the key for its reply.
            var request = new RecorderPipeRequest { Command = "Play", Parameter = script };
            _lastCreatedContext.Requests.Enqueue(request);
            if (WaitProcessing(_lastCreatedContext, timeout))
            {
                ErrorCode = -1;
                _lastError = "Play Timed out";
            }
            else
            {
                // Present here because the pipe thread stores the reply before dequeuing.
                var responseString = _lastCreatedContext.Responses[request];
                if (!string.IsNullOrWhiteSpace(responseString))
                {
                    // The reply echoes the script, which may hold '|' itself, so it is cut out
                    // before the split, and the message keeps its own '|'.
                    var splits = responseString.Remove(request.Command.Length + 1, (script ?? string.Empty).Length).Split(new[] { '|' }, 4);
                    // Command "Play", script "x|y", reply "Play|x|y|-5|bad|thing": removing 3
                    // chars at index 5 gives "Play||-5|bad|thing", split into "Play", "", "-5",
                    // "bad|thing", so ErrorCode becomes -5.
                    var code = int.Parse(splits[2]);
                    // Zero or positive codes leave ErrorCode at 0.
                    if (code < 0)
                    {
                        ErrorCode = code;
                        _lastError = splits[3];
                    }
                }
            }
            return ErrorCode == 0;
        }

        public bool Echo(string text, string guid = null, int timeout = 60000)
        {
            if (!string.IsNullOrWhiteSpace(guid))
            {
                if (_openedContexts.ContainsKey(guid))
                {
                    _lastCreatedContext = _openedContexts[guid];
                }
            }
            ContextCheck(_lastCreatedContext);
            if (ErrorCode != 0) return false;

            _lastCreatedContext.Requests.Enqueue(new RecorderPipeRequest { Command = "Echo", Parameter = text });
            if (WaitProcessing(_lastCreatedContext, timeout))
            {
                ErrorCode = -1;
                _lastError = "Echo Timed out";
            }
            return ErrorCode == 0;
        }

        public bool SearchImage(string imageFilePath, float confidenceLevel, out int count, string guid = null, int timeout = 60000)
        {
            count = 0;
            if (!string.IsNullOrWhiteSpace(guid))
            {
                if (_openedContexts.ContainsKey(guid))
                {
                    _lastCreatedContext = _openedContexts[guid];
                }
            }
            ContextCheck(_lastCreatedContext);
            if (ErrorCode != 0) return false;

            // The float is turned into text with the current culture, so 0.8 may travel as "0.8"
            // or "0,8".
            var request = new RecorderPipeRequest { Command = "SearchImage", Parameter = imageFilePath + "\x0001" + confidenceLevel };
            _lastCreatedContext.Requests.Enqueue(request);
            if (WaitProcessing(_lastCreatedContext, timeout))
            {
                ErrorCode = -1;
                _lastError = "SearchImage Timed out";
            }
            else
            {
                var responseString = _lastCreatedContext.Responses[request];
                if (!string.IsNullOrWhiteSpace(responseString))
                {
                    // Reply "SearchImage|P|3|ok" (P being the sent parameter) loses P at index 12,
                    // leaving "SearchImage||3|ok", so code is 3.
                    var splits = responseString.Remove(request.Command.Length + 1, request.Parameter.Length).Split(new[] { '|' }, 4);
                    var code = int.Parse(splits[2]);
                    if (code < 0)
                    {
                        ErrorCode = code;
                        _lastError = splits[3];
                    }
                    else
                    {
                        // A nonnegative code is taken as the match count.
                        count = code;
                    }
                }
            }
            return ErrorCode == 0;
        }

        public string GetLastError()
        {
            return _lastError;
        }

        public string AppPath { get; private set; }

        /// <summary>
        /// 0 on success, -20 no context or process, -10 process exited, -1 timeout, or a negative
        /// code from a reply.
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Live view of the dictionary keys, so it changes as instances open and close.
        /// </summary>
        public IEnumerable<string> OpenedInstanceIds
        {
            get { return _openedContexts.Keys; }
        }

        #region IDisposable

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Attached instances get a Close request through Close with its 60 s default, which also
        /// moves the current context. Instances launched here are cleaned up fully, killing the
        /// process without sending Close.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed && _openedContexts.Any())
            {
                foreach (var openedContext in _openedContexts.ToList())
                {
                    if (openedContext.Value.WasServerProcessRunning)
                    {
                        Close(openedContext.Value.PipeName);
                    }
                    else
                    {
                        CleanupContext(openedContext.Value, true);
                    }
                }
                _openedContexts.Clear();
            }

            IsDisposed = true;
        }

        #endregion
    }
}
