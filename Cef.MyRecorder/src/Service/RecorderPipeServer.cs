using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using Cef.MyRecorder.ViewModel;

namespace Cef.MyRecorder.Service
{
    /// <summary>
    /// Answers RecorderPipeClient when the recorder is started with "-p &lt;pipeName&gt;". Each
    /// request line "command|parameter" gets one answer line "command|parameter|code|message";
    /// a negative code is an error and the message its reason (-1 unknown command or failure, -2
    /// record not found, -3 record not loading, -4 replay failed, -5 no page to search).
    /// </summary>
    public class RecorderPipeServer
    {
        private readonly string _pipeName;

        private RecorderPipeServer(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Serves the pipe in the background when the arguments hold "-p &lt;pipeName&gt;", and
        /// appends "processId,pipeName" to the temp file "pipenames" so that a client can attach.
        /// </summary>
        public static void Start(string[] args)
        {
            var index = Array.IndexOf(args, "-p");
            if (index < 0 || index + 1 >= args.Length) return;

            var server = new RecorderPipeServer(args[index + 1]);
            File.AppendAllText(Path.GetTempPath() + "pipenames", Process.GetCurrentProcess().Id + "," + server._pipeName + Environment.NewLine);

            var thread = new Thread(server.Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// One client and one request at a time; when a client goes away the pipe waits for the
        /// next one.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                using (var pipeStream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1))
                {
                    pipeStream.WaitForConnection();
                    try
                    {
                        using (var streamReader = new StreamReader(pipeStream))
                        using (var streamWriter = new StreamWriter(pipeStream) { AutoFlush = true })
                        {
                            string request;
                            while ((request = streamReader.ReadLine()) != null)
                            {
                                var requestStrings = request.Split(new[] { '|' }, 2);
                                var command = requestStrings[0];
                                var parameter = requestStrings.Length > 1 ? requestStrings[1] : string.Empty;

                                string message;
                                var code = Answer(command, parameter, out message);
                                // The answer is one line, so line breaks in a message are flattened.
                                streamWriter.WriteLine(command + "|" + parameter + "|" + code + "|" + (message ?? string.Empty).Replace("\r", " ").Replace("\n", " "));

                                // Close ends the client's session: the client ends a recorder
                                // it started itself, an attached one runs on for the next one.
                                if (command == "Close") break;
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // The client went away
                    }
                }
            }
        }

        private int Answer(string command, string parameter, out string message)
        {
            message = string.Empty;
            try
            {
                switch (command)
                {
                    case "Open":
                        WaitUntilReady();
                        return 0;
                    case "Close":
                        return 0;
                    case "Echo":
                        message = parameter;
                        return 0;
                    case "SetVariable":
                        var variable = parameter.Split('\x0001');
                        OnUi(vm => { vm.SetReplayParameter(variable[0], variable.Length > 1 ? variable[1] : null); return 0; });
                        return 0;
                    case "Play":
                        return Play(parameter, out message);
                    case "SearchImage":
                        return SearchImage(parameter, out message);
                    default:
                        message = $"Unknown command '{command}'";
                        return -1;
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.LoggingService.Error(ex);
                message = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Loads the record as the records list does, replays it in the window and answers when the
        /// replay has stopped: 0, or -4 with the message of the failing row.
        /// </summary>
        private int Play(string parameter, out string message)
        {
            message = string.Empty;

            // A .json or .xkts path, or the name of a record in the save directory (archives first,
            // as the records list shows them)
            var saveDirectory = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory();
            var recordFilePath = new[] { parameter, parameter + ".xkts", parameter + ".json" }
                .Select(f => Path.Combine(saveDirectory, f))
                .FirstOrDefault(File.Exists);
            if (recordFilePath == null)
            {
                message = $"Record '{parameter}' not found";
                return -2;
            }

            using (var replayStopped = new ManualResetEventSlim())
            {
                EventHandler<EventArgs> handleReplayStopped = (s, e) => replayStopped.Set();
                var loadError = OnUi(vm =>
                {
                    var recordViewModel = new RecordViewModel(recordFilePath);
                    var record = recordViewModel.Record;
                    if (record == null) return recordViewModel.ErrorText;

                    vm.OpenRecord(record, true);
                    vm.ReplayStopped += handleReplayStopped;
                    return null;
                });
                if (loadError != null)
                {
                    message = $"Record '{parameter}' does not load: {loadError}";
                    return -3;
                }

                WaitUntilReady();

                // A record that opens no page of its own replays on the page already loaded.
                var replayStarted = OnUi(vm =>
                {
                    if (vm._autostart)
                    {
                        vm._autostart = false;
                        vm.StartReplaying();
                    }
                    return vm.IsReplaying || replayStopped.IsSet;
                });
                if (replayStarted) replayStopped.Wait();

                var failedCommand = OnUi(vm =>
                {
                    vm.ReplayStopped -= handleReplayStopped;
                    return vm.RecordedCommands.FirstOrDefault(rc => rc.OnError);
                });
                if (!replayStarted)
                {
                    message = "Unable to start the replay";
                    return -4;
                }
                if (failedCommand != null)
                {
                    message = failedCommand.OnErrorMessage;
                    return -4;
                }
            }
            return 0;
        }

        /// <summary>
        /// Checks the image on the page as the confidence level wizard does and answers the number
        /// of distinct matches.
        /// </summary>
        private int SearchImage(string parameter, out string message)
        {
            message = string.Empty;

            var search = parameter.Split('\x0001');
            var confidenceLevel = float.Parse(search[1], CultureInfo.CurrentCulture);

            using (var checkPerformed = new ManualResetEventSlim())
            {
                var check = OnUi(vm =>
                {
                    var confidenceLevelCheck = new ConfidenceLevelControlViewModel
                    {
                        Browser = vm.ConfidenceLevelTesting.Browser,
                        ImagePath = search[0],
                        ConfidenceLevel = confidenceLevel
                    };
                    if (!confidenceLevelCheck.CanStartCheck()) return null;

                    confidenceLevelCheck.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == "IsCheckingPerformed" && confidenceLevelCheck.IsCheckingPerformed) checkPerformed.Set();
                    };
                    confidenceLevelCheck.StartCheck();
                    return confidenceLevelCheck;
                });
                if (check == null)
                {
                    message = "No page to search";
                    return -5;
                }

                checkPerformed.Wait();
                return OnUi(vm => check.CheckResults.Count);
            }
        }

        /// <summary>
        /// The window is ready once it is loaded and its first tab has loaded its page.
        /// </summary>
        private static void WaitUntilReady()
        {
            while (!OnUi(vm => Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded
                               && vm.BrowserTabs.Any() && vm.BrowserTabs.First().IsLoaded))
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Runs on the UI thread with the window's view model.
        /// </summary>
        private static T OnUi<T>(Func<SingleInstanceRecordViewModel, T> func)
        {
            return Application.Current.Dispatcher.Invoke(() => func(((ViewModelLocator)Application.Current.Resources["Locator"]).SingleInstance));
        }
    }
}
