/*
 * Records a browser session as a list of replay commands, reshaping raw input before it is stored.
 * Every incoming command enters through RecordCommand, which seeds an empty record with a navigate
 * and a window-size command, inserts timed wait commands and routes key and mouse events to the
 * aggregation helpers. Printable keystrokes collect in one text command that is flushed when any
 * other kind of event arrives, and Ctrl+C or Ctrl+V becomes a clipboard command. A mouse down on a
 * select element opens a pending select command, which an Enter key or a later mouse up completes
 * by reading the element's value through script. The private fields hold this state between calls,
 * and the Enter path changes it from inside a dispatcher callback.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using CefSharp;
using CefSharp.Wpf;

using Cef.Replay.Model;

using System.Windows;
using System.Reflection;
using System.IO;
using System.Windows.Controls;

namespace Cef.Replay.Engine.Wpf {
    public class WpfRecordEngine : RecordEngine {

        public IWpfWebBrowser Browser { get; set; }
        /// <summary>
        /// Yields null while no browser is attached, including after Dispose(true) clears Browser.
        /// </summary>
        protected IBrowserHost Host { get { return Browser != null ? Browser.GetBrowser().GetHost() : null; } }

        /// <summary>
        /// Seeds the defaults. The typed properties below read and write the same entries through
        /// Convert, while NavigateWaitDelay is read with a direct (int) cast, so replacing that
        /// entry with a non-int value makes the cast throw.
        /// </summary>
        public WpfRecordEngine() : base() {
            Parameters.Add("AutoAppendWaitCommands", true);
            Parameters.Add("NavigateWaitDelay", 1000);
            Parameters.Add("AggregateTypeCharCommands", true);
            Parameters.Add("AggregateMouseCommandToSelectCommand", true);
            // Defaults to the folder of the executing assembly.
            Parameters.Add("DownloadDirectory", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            Parameters.Add("FindImageCommandTimeout", 3000);
        }

        // destructor
        ~WpfRecordEngine() {
            Dispose(false);
        }

        /// <summary>
        /// DateTime.Now is read separately for Filepath and CreationDate, so the two can differ
        /// slightly. Cast throws InvalidCastException if any stored command is not a RecordCommand.
        /// </summary>
        public override IRecord CreateRecord() {
            return new Record() { 
                Filepath = string.Format("Command_{0:yyyyMMdd}_{0:HHmmss}", DateTime.Now), 
                CreationDate = DateTime.Now, 
                Commands = Commands.Cast<RecordCommand>().ToList() 
            };
        }

        public bool AutoAppendWaitCommands {
            get {
                return Convert.ToBoolean(Parameters["AutoAppendWaitCommands"]);
            }
            set {
                Parameters["AutoAppendWaitCommands"] = value;
            }
        }

        public bool AggregateTypeCharCommands {
            get {
                return Convert.ToBoolean(Parameters["AggregateTypeCharCommands"]);
            }
            set {
                Parameters["AggregateTypeCharCommands"] = value;
            }
        }

        public bool AggregateMouseCommandToSelectCommand {
            get {
                return Convert.ToBoolean(Parameters["AggregateMouseCommandToSelectCommand"]);
            }
            set {
                Parameters["AggregateMouseCommandToSelectCommand"] = value;
            }
        }

        public string DownloadDirectory {
            get {
                return Convert.ToString(Parameters["DownloadDirectory"]);
            }
            set {
                Parameters["DownloadDirectory"] = value;
            }
        }

        #region Private methods

        /// <summary>
        /// Blocks the caller until the script returns. HTML tagName is upper-case, hence the
        /// lowercase comparison. On a failed script the error message is compared instead, which
        /// normally yields false.
        /// </summary>
        private bool IsActiveElementSelectElement() {
            if (Browser != null) {
                Task<JavascriptResponse> task = Browser.EvaluateScriptAsync("(function() { return document.activeElement? document.activeElement.tagName : 'body'; })();");
                task.Wait();

                if (!task.IsFaulted) {
                    string tagname = (task.Result.Success ? (task.Result.Result == null ? string.Empty : task.Result.Result.ToString()) : task.Result.Message);
                    return tagname.ToLowerInvariant() == "select";
                }
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string when there is no browser, the script fails or the result is
        /// null.
        /// </summary>
        private string GetActiveElementValue() {
            if (Browser == null)
                return string.Empty;

            Task<JavascriptResponse> task = Browser.EvaluateScriptAsync("(function() { return (document.activeElement && document.activeElement.value) ? document.activeElement.value : ''; })();");
            task.Wait();

            return (task.IsFaulted || !task.Result.Success ? string.Empty : (task.Result.Result == null ? string.Empty : task.Result.Result.ToString()));
        }

        /// <summary>
        /// Every command recorded through here refreshes the timestamp that the next automatic wait
        /// delay is measured from.
        /// </summary>
        private void RecordCommandInternal(IRecordCommand command) {
            base.RecordCommand(command);
            this._lastCommandInsertedDate = DateTime.Now;
        }

        /// <summary>
        /// Records straight through the base, so flushing text does not refresh the wait timestamp.
        /// The buffer is cleared in every case, even when it was empty. With AutoAppendWaitCommands
        /// on, a fixed 500 ms wait follows the text.
        /// </summary>
        private void CheckAndAppendBufferedText() {
            if (_charCommandBuffer != null && !string.IsNullOrEmpty(_charCommandBuffer.Text)) {
                base.RecordCommand(_charCommandBuffer);
                if (AutoAppendWaitCommands) base.RecordCommand(new WaitCommand() { Delay = 500 });
            }
            _charCommandBuffer = null;
        }

        private void ProcessTypeCharCommand(TypeCharCommand charCommand) {
            if (_selectboxProcessing) {
                if (charCommand.KeyCode == 13) {
                    // The value lookup blocks on a script call, so it runs on a worker task.
                    // Recording and clearing the select state go back through the dispatcher. Keys
                    // other than Enter are discarded while a select box is open. The task keeps its
                    // own reference, as another Enter or a mouse up may clear the buffer meanwhile.
                    var selectboxBuffer = _selectboxBuffer;
                    Task.Factory.StartNew(() => {
                        selectboxBuffer.Value = GetActiveElementValue();

                        Application.Current.Dispatcher.Invoke(() => {
                            _selectboxProcessingLastCommand = charCommand;
                            RecordCommandInternal(selectboxBuffer);
                            _selectboxProcessing = false;
                            _selectboxBuffer = null;
                        });
                    });
                }
            }
            else if (charCommand.ControlKeyPressed) {
                // Ctrl+C and Ctrl+V are recorded with the clipboard text as it is at the moment
                // the key is recorded. Other Ctrl combinations pass through unchanged.
                if (charCommand.KeyCode == 67) {
                    string text = Clipboard.GetText();
                    RecordCommandInternal(new CopyTextCommand() { Text = text });
                }
                else if (charCommand.KeyCode == 86) {
                    string text = Clipboard.GetText();
                    RecordCommandInternal(new PasteTextCommand() { Text = text });
                }
                else {
                    RecordCommandInternal(charCommand);
                }
            }
            else if (AggregateTypeCharCommands) {
                if (_charCommandBuffer == null) {
                    _charCommandBuffer = new TypeTextCommand();
                }

                // Example: a, b, then Enter produces a TypeTextCommand "ab", an optional 500 ms
                // wait, and then the Enter key command itself.
                if (KeyCodeExtensions.IsChar(charCommand.KeyCode)) {
                    this._charCommandBuffer.Text += KeyCodeExtensions.ToChar(charCommand.KeyCode, charCommand.ShiftKeyPressed).ToString();
                }
                else {
                    CheckAndAppendBufferedText();
                    RecordCommandInternal(charCommand);
                }
            }
            else {
                RecordCommandInternal(charCommand);
            }
        }

        /// <summary>
        /// Select-box aggregation: a down on a focused select element records nothing yet and
        /// stores the position and current value in a pending SelectboxCommand.
        /// </summary>
        private void ProcessMouseCommand(MouseCommand mouseCommand) {
            if (AggregateMouseCommandToSelectCommand) {
                if (mouseCommand.Mode == MouseCommandKind.Down) {
                    if (IsActiveElementSelectElement() && !_selectboxProcessing) {
                        _selectboxProcessing = true;
                        this._selectboxBuffer = new SelectboxCommand() {
                            Button = mouseCommand.Button,
                            X = mouseCommand.X,
                            Y = mouseCommand.Y,
                            // value = document.activeElement.value
                            Value = GetActiveElementValue()
                        };
                    }
                    else {
                        RecordCommandInternal(mouseCommand);
                    }
                }
                else if (_selectboxProcessing) {
                    // The pick only counts when both coordinates differ from the down position.
                    // Example: a down at (100,40) and an up at (100,85) is ignored, while an up at
                    // (120,85) completes the command. Non-up events are dropped while a select is
                    // pending.
                    if (this._selectboxBuffer != null && mouseCommand.Mode == MouseCommandKind.Up && mouseCommand.X != this._selectboxBuffer.X && mouseCommand.Y != this._selectboxBuffer.Y) {
                        _selectboxProcessingLastCommand = mouseCommand;
                        _selectboxBuffer.Value = GetActiveElementValue();
                        RecordCommandInternal(_selectboxBuffer);
                        _selectboxProcessing = false;
                        this._selectboxBuffer = null;
                    }
                }
                else {
                    // The first mouse event after a select that was finished by mouse is skipped
                    // unless both coordinates differ from the finishing event. The marker is then
                    // cleared either way.
                    if (_selectboxProcessingLastCommand != null && _selectboxProcessingLastCommand is MouseCommand) {
                        MouseCommand bufferMouseCommand = _selectboxProcessingLastCommand as MouseCommand;

                        if (mouseCommand.X != bufferMouseCommand.X && mouseCommand.Y != bufferMouseCommand.Y) {
                            RecordCommandInternal(mouseCommand);
                        }

                        _selectboxProcessingLastCommand = null;
                    }
                    else {
                        RecordCommandInternal(mouseCommand);
                    }
                }
            }
            else {
                RecordCommandInternal(mouseCommand);
            }
        }

        #endregion Private methods

        #region IRecordEngine members

        /// <summary>
        /// Incoming waits are discarded, because this method generates its own.
        /// </summary>
        public override void RecordCommand(IRecordCommand command) {
            if (command is WaitCommand)
                return;
            
            // An empty record first gets a navigate command. It is the incoming navigate, or the
            // browser's current address when the first command is something else, followed by a
            // window-size command.
            if (this[0] == null) {
                if (!(command is NavigateCommand)) {
                    RecordCommandInternal(new NavigateCommand() { Url = (Browser == null ? string.Empty : Browser.Address) });
                }
                else {
                    RecordCommandInternal(command);
                }

                base.RecordCommand(Browser.CreateWindowSizeCommand());
            }

            IRecordCommand lastCommand = this[CommandCount - 1];

            // At most one wait is inserted between stored commands. After a navigate, the delay is
            // the fixed NavigateWaitDelay. Otherwise it is the elapsed time since the last command
            // passed through RecordCommandInternal; for example, 2350 ms after a click gives a
            // 2350 ms wait. While keystrokes are being buffered the last stored command stays a
            // wait, so no further waits are added.
            if (AutoAppendWaitCommands && (lastCommand as WaitCommand) == null) {
                if (lastCommand is NavigateCommand) {
                    base.RecordCommand(new WaitCommand() { Delay = (int)Parameters["NavigateWaitDelay"] });
                }
                else {
                    int delay = (int)(DateTime.Now - this._lastCommandInsertedDate).TotalMilliseconds;
                    base.RecordCommand(new WaitCommand() { Delay = delay });
                }
            }

            // Key events go to the aggregator without a flush so that text can keep accumulating.
            // Mouse and other events flush the buffered text first. A navigate command that is not
            // the first one is not recorded here.
            if (command is TypeCharCommand) {
                ProcessTypeCharCommand(command as TypeCharCommand);
            }
            else if (command is MouseCommand) {
                CheckAndAppendBufferedText();
                ProcessMouseCommand(command as MouseCommand);
            }
            else if (!(command is NavigateCommand)) {
                CheckAndAppendBufferedText();
                RecordCommandInternal(command);
            }
        }

        #endregion IRecordEngine members

        /// <summary>
        /// The wait immediately before the command is removed as well. Example: in [Navigate, Wait,
        /// Click], removing Click first deletes the Wait at index 1, and the base then removes
        /// Click.
        /// </summary>
        public override void RemoveCommand(IRecordCommand command) {
            int idx = _commands.IndexOf(command);

            if (idx == -1)
                return;

            if (idx > 0) {
                if (_commands[idx - 1] is WaitCommand) {
                    _commands.RemoveAt(idx - 1);
                }
            }

            base.RemoveCommand(command);
        }

        #region IDisposable members

        /// <summary>
        /// Standard dispose pattern. Only the managed path does work, and it detaches the browser.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);           
        }
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                Browser = null;
            }
        }

        #endregion IDisposable members

        #region Private fields

        /// <summary>
        /// Set only by RecordCommandInternal and used to size the automatic waits.
        /// </summary>
        private DateTime _lastCommandInsertedDate;
        /// <summary>
        /// Pending typed text. It is null when nothing is buffered.
        /// </summary>
        private TypeTextCommand _charCommandBuffer;
        private SelectboxCommand _selectboxBuffer;
        /// <summary>
        /// True from a mouse down on a select element until Enter or a qualifying mouse up
        /// completes it.
        /// </summary>
        private bool _selectboxProcessing = false;
        /// <summary>
        /// The event that completed the last select. It is used to filter the next mouse event.
        /// </summary>
        private RecordCommand _selectboxProcessingLastCommand;

        #endregion Private fields
    }
}
