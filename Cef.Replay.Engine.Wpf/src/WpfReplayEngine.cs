using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Cef.Replay.Engine;
using Cef.Replay.Imaging;
using Cef.Replay.Model;
using CefSharp;
using CefSharp.Internals;
using CefSharp.Wpf;

namespace Cef.Replay.Engine.Wpf
{
    /// <summary>
    /// Defines the replay engine speed mode.
    /// </summary>
    public enum WpfReplayEngineReplaySpeed
    {
        /// <summary>
        /// The numeric values matter because ReplaySpeed parses the stored parameter with
        /// Enum.TryParse, which also accepts these numbers.
        /// </summary>
        Fast = 0,
        Medium = 1,
        Slow = 2
    }

    /// <summary>
    /// Implements the WPF browser replay engine for <see cref="IRecord" />.
    /// </summary>
    public class WpfReplayEngine : ConsoleReplayEngine
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfReplayEngine"/> class.
        /// </summary>
        public WpfReplayEngine()
        {
            ResetParameters();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Releases allocated resources.
        /// </summary>
        /// <param name="disposing"><strong>true</strong> to release both managed and unmanaged resources; <strong>false</strong> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                Browser = null;
                Parameters.Clear();
            }
        }

        /// <summary>
        /// Sets parameters to default values.
        /// </summary>
        public void ResetParameters()
        {
            Parameters.Clear();
            // Both directories default to the folder holding this assembly.
            Parameters.Add("DownloadDirectory", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            Parameters.Add("ImageDirectory", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            Parameters.Add("FindImageCommandTimeout", 3000); // total find action timeout here (in ms)
            Parameters.Add("SearchImageInWholePage", false); // when false scan the visible area only
            Parameters.Add("ReplaySpeedMode", WpfReplayEngineReplaySpeed.Slow);
        }

        /// <summary>
        /// Starts the replay.
        /// </summary>
        public override void Start()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (null == Browser) return;
                // First() throws if the record has no commands. Replay that starts with a
                // navigation is deferred until that page has loaded.
                var firstCommand = Record.Commands.First() as NavigateCommand;
                if (null != firstCommand) ReloadAndStart(firstCommand.Url);
                else base.Start();
            });
        }

        /// <summary>
        /// Stops the replay.
        /// </summary>
        public override void Stop()
        {
            // Clearing this lets later navigate commands load pages again once replay is stopped.
            _shouldSkipNav = false;
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A replay stopped while its first page loads does not start when the load ends.
                if (null != Browser) Browser.LoadingStateChanged -= HandleBrowserLoadingState;
                base.Stop();
            });
        }

        /// <summary>
        /// Plays the specified parameter command.
        /// </summary>
        /// <param name="parameterCommand">The parameter command.</param>
        protected override void PlayParameterCommand(ParameterCommand parameterCommand)
        {
            base.PlayParameterCommand(parameterCommand);

            if (null == parameterCommand || string.IsNullOrEmpty(parameterCommand.Name)) return;

            if ("DeleteAllCookies".Equals(parameterCommand.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                // Passing null for both the URL and the cookie name deletes every cookie in the
                // global store. This parameter name is never stored in Parameters.
                CefSharp.Cef.GetGlobalCookieManager().DeleteCookiesAsync(null, null);
            }
            else if (!Parameters.ContainsKey(parameterCommand.Name))
            {
                Parameters.Add(parameterCommand.Name, parameterCommand.Value);
            }
            else
            {
                Parameters[parameterCommand.Name] = parameterCommand.Value;
            }
        }

        /// <summary>
        /// Plays the specified mouse command.
        /// </summary>
        /// <param name="mouseCommand">The mouse command.</param>
        protected override void PlayMouseCommand(MouseCommand mouseCommand)
        {
            if (null == mouseCommand || mouseCommand.Mode == MouseCommandKind.None || null == Host || IsDisposed)
                return;

            base.PlayMouseCommand(mouseCommand);

            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (mouseCommand.Mode)
                {
                    case MouseCommandKind.Move:
                        Host.SimulateMouseMove(mouseCommand.X.Value, mouseCommand.Y.Value);
                        break;

                    case MouseCommandKind.Down:
                        Host.SimulateMouseDown(mouseCommand.X.Value, mouseCommand.Y.Value, (MouseButtonType)mouseCommand.Button.Value);
                        break;

                    case MouseCommandKind.Up:
                        Host.SimulateMouseUp(mouseCommand.X.Value, mouseCommand.Y.Value, (MouseButtonType)mouseCommand.Button.Value);
                        break;

                    case MouseCommandKind.Click:
                        Host.SimulateMouseClick(mouseCommand.X.Value, mouseCommand.Y.Value, (MouseButtonType)mouseCommand.Button.Value);
                        break;

                    case MouseCommandKind.DoubleClick:
                        // A double click is sent as two single clicks in a row.
                        Host.SimulateMouseClick(mouseCommand.X.Value, mouseCommand.Y.Value, (MouseButtonType)mouseCommand.Button.Value);
                        Host.SimulateMouseClick(mouseCommand.X.Value, mouseCommand.Y.Value, (MouseButtonType)mouseCommand.Button.Value);
                        break;

                    case MouseCommandKind.Wheel:
                        Host.SimulateMouseWheel(mouseCommand.X.Value, mouseCommand.Y.Value, mouseCommand.Delta.Value);
                        break;
                }
            });
        }

        /// <summary>
        /// Plays the specified download command.
        /// </summary>
        /// <param name="downloadCommand">The download command.</param>
        protected override void PlayDownloadCommand(DownloadCommand downloadCommand)
        {
            if (null == downloadCommand) return;

            string downloadFilename = Path.GetFileName(downloadCommand.File);
            string downloadTempFilename = Path.Combine(Path.GetTempPath(), downloadFilename);
            string destinationPath = Path.Combine(DownloadDirectory, downloadFilename);
            // The file is redirected only when the download directory differs from the temp
            // folder. The download command keeps only the file name from the recorded path.
            if (destinationPath != downloadTempFilename) downloadCommand.File = destinationPath;

            base.PlayDownloadCommand(downloadCommand);
        }

        private Task<ImageDetectionMatch> FindImageAsync(ImageCommand imageCommand, CancellationToken token)
        {
            return Task<ImageDetectionMatch>.Factory.StartNew(() =>
            {
                ImageDetectionMatch result = null;

                // Bounded to 100 paths: if the search falls behind, Add in the capture loop blocks
                // until a path is taken, so screenshots cannot pile up without limit.
                var pathBuffer = new BlockingCollection<string>(100);

                var searchTask = Task.Run(() =>
                {
                    while (null == result && !pathBuffer.IsCompleted && !token.IsCancellationRequested)
                    {
                        string path = null;

                        try
                        {
                            // FirstOrDefault on a BlockingCollection enumerates a snapshot without
                            // removing anything, so a path is only taken once its file exists.
                            // When the buffer is empty it returns null and the loop polls again.
                            path = pathBuffer.FirstOrDefault();
                            // Take removes the head item, which is the same path just peeked
                            // because this task is the only consumer. It throws
                            // InvalidOperationException once adding is complete and the buffer is
                            // empty, and the empty catch below lets the while condition end the
                            // loop.
                            path = !string.IsNullOrWhiteSpace(path) && File.Exists(path) ? pathBuffer.Take(token) : null;
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }

                        if (!string.IsNullOrWhiteSpace(path))
                        {
                            result = ImageDetection.FindMatches(path, imageCommand.Image, imageCommand.ConfidenceLevel)
                                .OrderByDescending(m => m.Similarity).FirstOrDefault();
                            // Each screenshot is deleted once it has been searched, whether or not
                            // it matched, so temp files do not build up across polls.
                            if (File.Exists(path)) File.Delete(path);
                        }
                    }

                    // The copy drains paths still queued after adding completed or the first loop
                    // ended. Unlike the first loop, it does not check that each file exists before
                    // searching it.
                    var pathBufferCopy = pathBuffer.ToList();
                    while (null == result && pathBufferCopy.Any() && !token.IsCancellationRequested)
                    {
                        var path = pathBufferCopy[0];
                        pathBufferCopy.RemoveAt(0);

                        if (!string.IsNullOrWhiteSpace(path))
                        {
                            result = ImageDetection.FindMatches(path, imageCommand.Image, imageCommand.ConfidenceLevel)
                                .OrderByDescending(m => m.Similarity).FirstOrDefault();
                            if (File.Exists(path)) File.Delete(path);
                        }
                    }
                });

                var captureTask = Task.Run(() =>
                {
                    do
                    {
                        // The name includes milliseconds so that captures taken 250 ms apart do
                        // not overwrite each other, for example "replay_20240101_134501123.png".
                        var screenshotFilename = string.Format("replay_{0:yyyyMMdd}_{0:HHmmssfff}.png", DateTime.Now);
                        string tempPath = string.Empty;

                        try
                        {
                            var screenshotTask = Browser.TakeScreenshotAsync(screenshotFilename, SearchImageInWholePage);
                            screenshotTask.Wait();
                            tempPath = screenshotTask.Result;
                            if (!string.IsNullOrWhiteSpace(tempPath))
                            {
                                // Add takes the token, so a capture blocked on a full buffer is
                                // released when the outer timeout cancels the search.
                                pathBuffer.Add(tempPath, token);
                            }

                            // Polls about four times a second. Wait(token) throws on cancellation,
                            // and the catch below ends the loop.
                            Task.Delay(250).Wait(token);
                        }
                        catch (Exception)
                        {
                            // Any failure, including cancellation, stops capturing. CompleteAdding
                            // still runs below, so the search loop can end once the buffer is
                            // empty.
                            break;
                        }
                    } while (null == result && !token.IsCancellationRequested);

                    // Marks the buffer complete so IsCompleted can become true and the search loop
                    // can exit.
                    pathBuffer.CompleteAdding();
                });

                try
                {
                    // Only the search task is awaited, and result is read after it ends. The
                    // capture task keeps running until result is set, the token is cancelled or a
                    // screenshot fails.
                    searchTask.Wait();
                }
                catch (AggregateException)
                {
                }

                return result;
            });
        }

        /// <summary>
        /// Plays the specified image command.
        /// </summary>
        /// <param name="imageCommand">The image command.</param>
        protected override void PlayImageCommand(ImageCommand imageCommand)
        {
            var host = Host;
            if (null == imageCommand || null == host)
                return;

            base.PlayImageCommand(imageCommand);

            if (!string.IsNullOrWhiteSpace(imageCommand.Image))
            {
                using (var findSrc = new CancellationTokenSource())
                {
                    var findTask = FindImageAsync(imageCommand, findSrc.Token);
                    // Wait returns after FindImageCommandTimeout ms even if the search has not
                    // finished. The token is then cancelled, in every case, so both inner tasks
                    // stop.
                    findTask.Wait(FindImageCommandTimeout);
                    findSrc.Cancel();

                    // On timeout the coordinates are cleared. mouseX and mouseY then fall to 0,
                    // and a Click is skipped by the check below.
                    if (!findTask.IsCompleted)
                    {
                        imageCommand.X = null;
                        imageCommand.Y = null;
                        imageCommand.Width = null;
                        imageCommand.Height = null;
                    }
                    else if (null != findTask.Result)
                    {
                        imageCommand.X = (int)findTask.Result.X;
                        imageCommand.Y = (int)findTask.Result.Y;
                        imageCommand.Width = findTask.Result.Width;
                        imageCommand.Height = findTask.Result.Height;
                    }
                }
            }

            int screenLocX = 0;
            int screenLocY = 0;
            int screenWidth = 0;
            int screenHeight = 0;

            if (imageCommand.X.HasValue) screenLocX = imageCommand.X.Value;
            if (imageCommand.Y.HasValue) screenLocY = imageCommand.Y.Value;
            if (imageCommand.Width.HasValue) screenWidth = imageCommand.Width.Value;
            if (imageCommand.Height.HasValue) screenHeight = imageCommand.Height.Value;

            // The click goes to the centre of the matched box. For example, X=100, Width=40 gives
            // mouseX=120.
            int mouseX = screenLocX + screenWidth / 2;
            int mouseY = screenLocY + screenHeight / 2;

            Application.Current.Dispatcher.Invoke(() =>
            {
                var sendKeysString = imageCommand.Value ?? string.Empty;

                switch (imageCommand.Mode)
                {
                    case ImageCommandKind.Click:
                        // 0,0 means no location was found, so the click is skipped. TypeAndImage
                        // mode below clicks without this check.
                        if (mouseX > 0 || mouseY > 0)
                        {
                            host.SimulateMouseClick(mouseX, mouseY, MouseButtonType.Left);
                        }

                        break;

                    case ImageCommandKind.Type:
                    case ImageCommandKind.TypeAndImage:
                        if (imageCommand.Mode == ImageCommandKind.TypeAndImage)
                        {
                            host.SimulateMouseClick(mouseX, mouseY, MouseButtonType.Left);
                        }

                        var sb = new StringBuilder();
                        foreach (char c in sendKeysString)
                        {
                            // "{" starts a key token. Any plain text gathered so far is typed
                            // first so that the typing order is kept.
                            if (c == '{')
                            {
                                if (sb.Length > 0)
                                {
                                    host.SimulateTypeText(sb.ToString(), false);
                                    sb.Clear();
                                }

                                sb.Append(c);
                            }
                            else if (c == '}' && sb.Length > 1)
                            {
                                // Spaces are removed and the text is upper-cased, so "{ tab ,
                                // enter }" becomes the tokens TAB and ENTER.
                                var keyCmds = sb.ToString().Substring(1).Replace(" ", string.Empty).ToUpper().Split(',');
                                // If none of the listed keys is present, the whole "{...}" is
                                // typed literally. Once any listed key matches, tokens that are
                                // not recognised are skipped without a sound.
                                if (keyCmds.Any(cmd => cmd.Equals("BACK") || cmd.Equals("TAB") || cmd.Equals("ENTER") || cmd.Equals("LEFT") || cmd.Equals("UP") || cmd.Equals("RIGHT") || cmd.Equals("DOWN")))
                                {
                                    foreach (var keyCmd in keyCmds)
                                    {
                                        if (keyCmd.Equals("BACK")) host.SimulateTypeChar(8, false);
                                        else if (keyCmd.Equals("TAB")) host.SimulateTypeChar(9, false);
                                        else if (keyCmd.Equals("ENTER")) host.SimulateTypeChar(13, false);
                                        else if (keyCmd.Equals("LEFT")) host.SimulateTypeChar(37, false);
                                        else if (keyCmd.Equals("UP")) host.SimulateTypeChar(38, false);
                                        else if (keyCmd.Equals("RIGHT")) host.SimulateTypeChar(39, false);
                                        else if (keyCmd.Equals("DOWN")) host.SimulateTypeChar(40, false);
                                    }
                                }
                                else host.SimulateTypeText(sb.ToString() + "}", false);

                                sb.Clear();
                            }
                            else sb.Append(c);
                        }

                        // Types any text left over, including a "{" that was never closed, as
                        // literal text.
                        if (sb.Length > 0)
                        {
                            host.SimulateTypeText(sb.ToString(), false);
                            sb.Clear();
                        }

                        break;

                    case ImageCommandKind.Scroll:
                        if (!string.IsNullOrWhiteSpace(imageCommand.Value))
                        {
                            // The sign of the recorded value is flipped before it is sent as the
                            // wheel delta. For example, "120" is sent as -120. A value that is not
                            // a number makes Convert throw.
                            host.SimulateMouseWheel(mouseX, mouseY, Convert.ToInt32(imageCommand.Value) * -1);
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Plays the specified navigate command.
        /// </summary>
        /// <param name="navigateCommand">The navigate command.</param>
        protected override void PlayNavigateCommand(NavigateCommand navigateCommand)
        {
            if (null == navigateCommand || string.IsNullOrWhiteSpace(navigateCommand.Url) || null == Browser)
                return;

            base.PlayNavigateCommand(navigateCommand);

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!_shouldSkipNav)
                {
                    Browser.Load(navigateCommand.Url);
                }
                _shouldSkipNav = false;
            });
        }

        /// <summary>
        /// Plays the specified screenshot command.
        /// </summary>
        /// <param name="screenshotCommand">The screenshot command.</param>
        protected override void PlayScreenshotCommand(ScreenshotCommand screenshotCommand)
        {
            if (null == screenshotCommand || string.IsNullOrWhiteSpace(screenshotCommand.File) || null == Browser)
                return;

            base.PlayScreenshotCommand(screenshotCommand);

            var filename = Path.GetFileName(screenshotCommand.File);
            // The replay waits until the file is in place. A capture that fails or gives no file,
            // or a move that fails, leaves no screenshot and the replay goes on.
            try
            {
                var tempPath = Browser.TakeScreenshotAsync(filename, screenshotCommand.Mode == ScreenshotCommandMode.Full).Result;
                var destPath = Path.Combine(DownloadDirectory, filename);
                if (!string.IsNullOrWhiteSpace(tempPath) && destPath != tempPath)
                {
                    // File.Move fails if the target exists, so any older screenshot with the same
                    // name is deleted first.
                    if (File.Exists(destPath)) File.Delete(destPath);
                    File.Move(tempPath, destPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Plays the specified window command.
        /// </summary>
        /// <param name="windowCommand">The window command.</param>
        protected override void PlayWindowSizeCommand(WindowSizeCommand windowCommand)
        {
            if (null == windowCommand) return;

            base.PlayWindowSizeCommand(windowCommand);

            Application.Current.Dispatcher.Invoke(() =>
            {
                Browser.UpdateFrom(windowCommand);
            });
        }

        private void SetActiveElementValue(string value)
        {
            if (null != Browser)
            {
                // Backslash is escaped first so that the escapes added afterwards are not doubled.
                // Quotes and newlines are escaped so the value stays inside the single-quoted JS
                // string literal.
                var escapedValue = (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
                // The value is set only when the active element has a value property, even an
                // empty one.
                var task = Browser.EvaluateScriptAsync($"(function() {{ if(document.activeElement && document.activeElement.value !== undefined){{ document.activeElement.value = '{escapedValue}'; return true; }} return false; }})();");
                task.Wait();
            }
        }

        /// <summary>
        /// Plays the specified set selectbox command.
        /// </summary>
        /// <param name="setSelectboxCommand">The set selectbox command.</param>
        protected override void PlaySetSelectboxCommand(SelectboxCommand setSelectboxCommand)
        {
            if (null == setSelectboxCommand || null == Browser) return;

            base.PlaySetSelectboxCommand(setSelectboxCommand);

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Two clicks: one opens the select box and the other closes it, so the element has
                // focus before its value is set by script.
                Host.SimulateMouseClick(setSelectboxCommand.X.Value, setSelectboxCommand.Y.Value, (MouseButtonType)setSelectboxCommand.Button.Value);
                Host.SimulateMouseClick(setSelectboxCommand.X.Value, setSelectboxCommand.Y.Value, (MouseButtonType)setSelectboxCommand.Button.Value);

                SetActiveElementValue(setSelectboxCommand.Value);
            });
        }

        /// <summary>
        /// Plays the specified type char command.
        /// </summary>
        /// <param name="typeCommand">The type char command.</param>
        protected override void PlayTypeCharCommand(TypeCharCommand typeCommand)
        {
            if (null == typeCommand || null == Browser) return;

            base.PlayTypeCharCommand(typeCommand);

            // Key code 20 is Caps Lock, so each press flips the shift state used for all later
            // typing.
            if (typeCommand.KeyCode == 20) _capitalLetterHit = !_capitalLetterHit;

            Application.Current.Dispatcher.Invoke(() =>
            {
                Host.SimulateTypeChar(typeCommand.KeyCode, _capitalLetterHit);
            });
        }

        /// <summary>
        /// Plays the specified type text command.
        /// </summary>
        /// <param name="typeCommand">The type text command.</param>
        protected override void PlayTypeTextCommand(TypeTextCommand typeCommand)
        {
            if (null == typeCommand || null == Browser) return;

            base.PlayTypeTextCommand(typeCommand);

            Application.Current.Dispatcher.Invoke(() => { Host.SimulateTypeText(typeCommand.Text, _capitalLetterHit); });
        }

        /// <summary>
        /// Plays the specified paste text command.
        /// </summary>
        /// <param name="command">The paste text command.</param>
        protected override void PlayPasteTextCommand(PasteTextCommand command)
        {
            if (null == command || null == Browser) return;

            base.PlayPasteTextCommand(command);

            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var c in command.Text)
                {
                    // Each character is sent as a Windows WM_CHAR message only: key-down and
                    // key-up take key codes, and a character's code there is another key ('.'
                    // is Delete).
                    Host.SendKeyEvent((int)WM.CHAR, c, 0);
                }
            });
        }

        private void HandleBrowserLoadingState(object sender, LoadingStateChangedEventArgs e)
        {
            if (!e.IsLoading)
            {
                Browser.LoadingStateChanged -= HandleBrowserLoadingState;
                base.Start();
            }
        }

        /// <summary>
        /// Reload the current content and starts the replay after the specified URL has been loaded.
        /// </summary>
        /// <param name="url">The URL to load before replay.</param>
        public void ReloadAndStart(string url)
        {
            Stop();

            Application.Current.Dispatcher.Invoke(() =>
            {
                // While this is set, the next navigate command loads nothing and clears it: the
                // first URL is already being loaded here, and loading it again would restart it.
                _shouldSkipNav = true;

                // The handler removes itself on the first state where loading has finished and
                // then starts the base replay. This makes sure replay begins only after the page
                // has loaded.
                Browser.LoadingStateChanged += HandleBrowserLoadingState;

                // Reload(true) is used when the browser is already on the URL, because Load of the
                // same address might not raise a new loading cycle.
                if (Browser.Address == url) Browser.Reload(true);
                else Browser.Load(url);
            });
        }

        /// <summary>
        /// Raises the Playing event.
        /// </summary>
        /// <param name="command">The command played.</param>
        protected override void RaisePlayingCommand(IRecordCommand command)
        {
            if (command is ImageCommand || command is TypeTextCommand || command is TypeCharCommand)
            {
                // The delay is set only for image and typing commands. RaiseCommandPlayed resets
                // it to 0 so other commands run with no delay.
                if (ReplaySpeed == WpfReplayEngineReplaySpeed.Fast) PlayInterval = 0;
                else if (ReplaySpeed == WpfReplayEngineReplaySpeed.Medium) PlayInterval = 300;
                else if (ReplaySpeed == WpfReplayEngineReplaySpeed.Slow) PlayInterval = 2000;
            }

            base.RaisePlayingCommand(command);
        }

        /// <summary>
        /// Raises the CommandPlayed event.
        /// </summary>
        /// <param name="command">The command played.</param>
        protected override void RaiseCommandPlayed(IRecordCommand command)
        {
            if (command is ImageCommand || command is TypeTextCommand || command is TypeCharCommand)
            {
                PlayInterval = 0;
            }

            base.RaiseCommandPlayed(command);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the web browser hosting the visited pages.
        /// </summary>
        /// <value>The web browser hosting the visited pages.</value>
        public IWpfWebBrowser Browser
        {
            get
            {
                return _browser;
            }
			set
			{
				// Setting the same instance again does nothing. No events are hooked or unhooked
				// here.
				if (_browser == value) return;
                _browser = value;
			}
        }

        /// <summary>
        /// Gets the web browser host hosting the visited pages.
        /// </summary>
        /// <value>The web browser host hosting the visited pages.</value>
        protected IBrowserHost Host => Browser?.GetBrowser().GetHost();

        /// <summary>
        /// Gets or sets the downloads directory into where files are downloaded.
        /// </summary>
        /// <value>The downloads directory into where files are downloaded.</value>
        public string DownloadDirectory
        {
            get { return (string)Parameters["DownloadDirectory"]; }
            set { Parameters["DownloadDirectory"] = value; }
        }

        /// <summary>
        /// Gets or sets the images directory from where images are read.
        /// </summary>
        /// <value>The directory from where images are read.</value>
        public string ImageDirectory
        {
            get { return (string)Parameters["ImageDirectory"]; }
            set { Parameters["ImageDirectory"] = value; }
        }

        /// <summary>
        /// Gets or sets the search image operation timeout.
        /// </summary>
        /// <value>The search image operation timeout.</value>
        public int FindImageCommandTimeout
        {
            get { return Convert.ToInt32(Parameters["FindImageCommandTimeout"]); }
            set { Parameters["FindImageCommandTimeout"] = value; }
        }

        /// <summary>
        /// Gets or sets the search image inside the whole page screenshot boolean flag.
        /// </summary>
        /// <value>The search image inside the whole page screenshot boolean flag.</value>
        public bool SearchImageInWholePage
        {
            get { return Convert.ToBoolean(Parameters["SearchImageInWholePage"]); }
            set { Parameters["SearchImageInWholePage"] = value; }
        }

        /// <summary>
        /// Gets or sets the replay engine speed mode.
        /// </summary>
        /// <value>The replay engine speed mode.</value>
        public WpfReplayEngineReplaySpeed ReplaySpeed
        {
            get
            {
                var defaultValue = WpfReplayEngineReplaySpeed.Slow;

                if (Parameters.ContainsKey("ReplaySpeedMode"))
                {
                    // If the stored value cannot be parsed, TryParse sets defaultValue to the
                    // enum's zero value, which is Fast, not Slow.
                    Enum.TryParse(Parameters["ReplaySpeedMode"].ToString(), true, out defaultValue);
                }

                return defaultValue;
            }
            set { Parameters["ReplaySpeedMode"] = value; }
        }

        #endregion

        #region Fields

        private IWpfWebBrowser _browser;
        private bool _capitalLetterHit;
        private bool _shouldSkipNav;

        #endregion
    }

    /// <summary>
    /// Provides all available parameters names for recording engine.
    /// </summary>
    public static class WpfEngineParameters
    {
        /// <summary>
        /// Specifies the automatically appended wait commands option.
        /// </summary>
        /// <value>The automatically appended wait commands option.</value>
        public const string AutoAppendWaitCommandsParameterName = "AutoAppendWaitCommands";

        /// <summary>
        /// Specifies the navigate delay option.
        /// </summary>
        /// <value>The navigate delay option.</value>
        public const string NavigateWaitDelayParameterName = "NavigateWaitDelay";

        /// <summary>
        /// Specifies the type char aggregation option.
        /// </summary>
        /// <value>The type char aggregation option.</value>
        public const string AggregateTypeCharCommandsParameterName = "AggregateTypeCharCommands";

        /// <summary>
        /// Specifies the aggregate mouse command to select option.
        /// </summary>
        /// <value>The aggregate mouse command to select option.</value>
        public const string AggregateMouseCommandToSelectCommandParameterName = "AggregateMouseCommandToSelectCommand";

        /// <summary>
        /// Specifies the download directory parameter name.
        /// </summary>
        /// <value>The download directory parameter name.</value>
        public const string DownloadDirectoryParameterName = "DownloadDirectory";

        /// <summary>
        /// Specifies the images directory parameter name.
        /// </summary>
        /// <value>The images directory parameter name.</value>
        public const string ImageDirectoryParameterName = "ImageDirectory";

        /// <summary>
        /// Specifies the image search operation timeout parameter name.
        /// </summary>
        /// <value>The search image operation timeout parameter name.</value>
        public const string FindImageCommandTimeoutParameterName = "FindImageCommandTimeout";

        /// <summary>
        /// Specifies the search image inside the whole page screenshot boolean flag.
        /// </summary>
        /// <value>The search image inside the whole page screenshot boolean flag.</value>
        public const string SearchImageInWholePageParameterName = "SearchImageInWholePage";

        /// <summary>
        /// Specifies the delete all cookie value of parameter name command.
        /// </summary>
        /// <value>The parameter name command.</value>
        public const string DeleteAllCookiesParameterName = "DeleteAllCookies";

        /// <summary>
        /// Specifies the replay engine speed mode.
        /// </summary>
        /// <value>The replay engine speed mode parameter name.</value>
        public const string ReplaySpeedModeParameterName = "ReplaySpeedMode";
    }
}
