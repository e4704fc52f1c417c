/*
 * Command models one editable command row: a kind held as an enum, a mode, a name, a comment and
 * an observable list of Property editors in Values whose layout depends on the kind. Assigning
 * CommandEnum rebuilds Values for the new kind. Between the image kinds Click, ClickRight,
 * ClickType, Find and Extract it trims or extends the list in place, so the Image and Confidence
 * entries at positions 0 and 1 survive. The CommandMode setter then adds or removes a Button entry
 * for Mouse rows. Grouping state (header flag, header reference, member list and a summary text)
 * sits alongside, and changes are reported through PropertyChanged and PropertyChanging for data
 * binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JSONEditor
{
    public class Command : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Copied by clone; nothing else in this class reads or writes it.
        /// </summary>
        public bool commandSet = false;
        private System.Enum _commandEnum;
        private string _commandName;
        private System.Enum _commandMode;
        private string _comment;
        /// <summary>
        /// The header flag is kept as the text "True" or "False" rather than a bool, and starts as
        /// "False".
        /// </summary>
        private string _isGroupHeader = "False";
        private RowModes _rowMode = RowModes.Expand;
        private Command _groupHeaderCommand;
        /// <summary>
        /// Only a scratch buffer: the GroupInfo getter overwrites it on every read.
        /// </summary>
        private string _groupInfo = "";
        /// <summary>
        /// Copied by clone but otherwise unused; GroupCount reads GroupMembers.Count instead.
        /// </summary>
        private int _groupCount = 0;
        /// <summary>
        /// Starts at -1 until a caller assigns an index.
        /// </summary>
        private int _commandIndex = -1;
        /// <summary>
        /// Starts as an empty list, so a new command reports a GroupCount of 0.
        /// </summary>
        private List<Command> _groupMembers = new List<Command>();

        /// <summary>
        /// Only Values is created here; CommandEnum, CommandName and CommandMode stay null until
        /// assigned, so the kind must be set before the row is usable.
        /// </summary>
        public Command()
        {
            Values = new ObservableCollection<Property>();
        }

        public string IsGroupHeader
        {
            get
            {
                return _isGroupHeader;
            }
            set
            {
                _isGroupHeader = value;
                OnPropertyChanged("IsGroupHeader");
            }
        }

        /// <summary>
        /// Yields "True" only for the five image kinds. Casting the boxed enum to CommandsEnum
        /// throws when no kind is set yet or when it holds another enum type, and the catch turns
        /// both cases into "False".
        /// </summary>
        public string IsImageCommand
        {
            get
            {
                try
                {
                    if ((CommandsEnum)_commandEnum == CommandsEnum.Click || (CommandsEnum)_commandEnum == CommandsEnum.ClickRight || (CommandsEnum)_commandEnum == CommandsEnum.ClickType || (CommandsEnum)_commandEnum == CommandsEnum.Find || (CommandsEnum)_commandEnum == CommandsEnum.Extract)
                        return "True";

                    return "False";
                }
                catch
                {
                    return "False";
                }
            }
        }

        public RowModes RowMode
        {
            get
            {
                return _rowMode;
            }
            set
            {
                _rowMode = value;
                OnPropertyChanged("RowMode");
            }
        }

        /// <summary>
        /// The getter rebuilds the text from the members on every read, so a value stored through
        /// the setter is replaced on the next get. Example: three members including a Mouse row in
        /// Move mode and a Wait row give "Mouse Move and Wait (3)"; an empty group gives "(0)".
        /// </summary>
        public string GroupInfo
        {
            get
            {
                bool containsMouseMove = false;
                bool containsWait = false;

                foreach (Command c in GroupMembers)
                {
                    // The mode is cast to MouseModes only after the kind test succeeds, which
                    // relies on Mouse rows holding MouseModes values as the Mouse branch of
                    // CommandEnum sets up. A member without a kind makes the first cast throw.
                    if ((CommandsEnum)c.CommandEnum == CommandsEnum.Mouse && (MouseModes)c.CommandMode == MouseModes.Move)
                    {
                        containsMouseMove = true;
                        break;
                    }
                }

                foreach (Command c in GroupMembers)
                {
                    if ((CommandsEnum)c.CommandEnum == CommandsEnum.Wait)
                    {
                        containsWait = true;
                        break;
                    }
                }

                if (containsMouseMove && containsWait)
                    _groupInfo = "Mouse Move and Wait ";
                else if (containsWait)
                    _groupInfo = "Wait ";
                else if (containsMouseMove)
                    _groupInfo = "Mouse Move ";
                else
                    _groupInfo = "";

                // The member count is always appended, even when no label text was chosen.
                _groupInfo += "(" + GroupCount + ")";
                return _groupInfo;
            }
            set
            {
                _groupInfo = value;
                OnPropertyChanged("GroupInfo");
            }
        }

        public int CommandIndex
        {
            get
            {
                return _commandIndex;
            }
            set
            {
                _commandIndex = value;
                OnPropertyChanged("CommandIndex");
            }
        }

        /// <summary>
        /// Assigning a kind resets CommandName and usually Values to the layout that kind needs,
        /// then notifies listeners.
        /// </summary>
        public System.Enum CommandEnum
        {
            get
            {
                return _commandEnum;
            }
            set
            {
                // Raised before the field changes, so PropertyChanging listeners still see the old
                // kind and old Values.
                OnPropertyChanging("CommandEnum");
                System.Enum oldValue = _commandEnum;
                _commandEnum = value;

                // A first assignment has no old kind; treating it as Unknown keeps the
                // CommandsEnum casts below from failing and routes the image cases to their full
                // rebuild.
                if (oldValue == null)
                    oldValue = CommandsEnum.Unknown;

                // Cases match on the enum member's name, not its value. A name not listed here
                // leaves CommandName and Values untouched, but the change events below still fire.
                // _commandEnum is already the new kind here, so the CommandMode setter called in
                // some cases sees the new kind.
                switch (_commandEnum.ToString())
                {
                    case "Open":
                        CommandName = "Navigate";
                        TextBox url = new TextBox() { PropertyName = "Url", PropertyValue = "" };
                        Values.Clear();
                        Values.Add(url);
                        break;

                    case "Size":
                        CommandName = "WindowSize";
                        Values.Clear();
                        Values.Add(new IntegerTextBox() { PropertyName = "WindowWidth", PropertyValue = 0 });
                        Values.Add(new IntegerTextBox() { PropertyName = "WindowHeight", PropertyValue = 0 });
                        Values.Add(new IntegerTextBox() { PropertyName = "WindowState", PropertyValue = 0 });
                        Values.Add(new IntegerTextBox() { PropertyName = "BrowserWidth", PropertyValue = 0 });
                        Values.Add(new IntegerTextBox() { PropertyName = "BrowserHeight", PropertyValue = 0 });
                        break;

                    case "Wait":
                        CommandName = "Wait";
                        Values.Clear();
                        Values.Add(new IntegerTextBox() { PropertyName = "Delay", PropertyValue = 0 });
                        break;

                    case "Mouse":
                        CommandName = "Mouse";
                        // CommandMode has to be set before the ComboBox is built, because the
                        // ComboBox takes its initial value from it. The field is set, as the
                        // CommandMode setter would insert into or remove from the old values.
                        _commandMode = MouseModes.Move;
                        Values.Clear();
                        // The mode ComboBox starts at MouseModes.Move, matching the field set just
                        // above, so the layout is Mode, X, Y with no Button entry.
                        Values.Add(new ComboBox("MouseModes") { PropertyName = "Mode", PropertyValue = CommandMode });
                        Values.Add(new IntegerTextBox() { PropertyName = "X", PropertyValue = 0 });
                        Values.Add(new IntegerTextBox() { PropertyName = "Y", PropertyValue = 0 });
                        break;

                    case "Scroll":
                        CommandName = "Image";
                        // The CommandMode setter changes Values only for Mouse rows, so here it
                        // just records the mode.
                        CommandMode = ImageModes.Scroll;
                        Values.Clear();
                        Values.Add(new TextBox() { PropertyName = "Value", PropertyValue = "" });
                        break;


                    // Image layouts share Image at 0 and Confidence at 1; ClickType adds Value at
                    // 2, and Extract adds Method and Position at 2 and 3. Example: going from
                    // ClickType, [Image, Confidence, Value] loses index 2 and becomes [Image,
                    // Confidence].
                    case "Click":
                        CommandName = "Image";
                        CommandMode = ImageModes.Click;

                        if ((CommandsEnum)oldValue == CommandsEnum.ClickType || (CommandsEnum)oldValue == CommandsEnum.ClickRight)
                        {
                            Values.RemoveAt(2);
                            break;
                        }

                        // Find already has the bare two-entry image layout, so nothing changes and
                        // the chosen image is kept.
                        if ((CommandsEnum)oldValue == CommandsEnum.Find)
                            break;

                        if ((CommandsEnum)oldValue == CommandsEnum.Extract)
                        {
                            // Removing index 2 twice drops Method and then Position, because
                            // Position shifts down to index 2 after the first removal.
                            Values.RemoveAt(2);
                            Values.RemoveAt(2);
                            break;
                        }

                        // From any non-image kind the list is rebuilt with a placeholder picture,
                        // a random five-character .png name and a confidence of 0.5.
                        Values.Clear();
                        Values.Add(new Image() { PropertyName = "Image", PropertyValue = Util.imageToByteArray(JSONEditor.Properties.Resources.NewPhoto), ImageName = Util.RandomString(5) + ".png" });
                        Values.Add(new NumericUpDown() { PropertyName = "Confidence", PropertyValue = 0.5M });
                        break;

                    // Same transitions as Click, with ClickType and Click the kinds that carry an
                    // extra entry to drop.
                    case "ClickRight":
                        CommandName = "Image";
                        CommandMode = ImageModes.ClickRight;

                        if ((CommandsEnum)oldValue == CommandsEnum.ClickType || (CommandsEnum)oldValue == CommandsEnum.Click)
                        {
                            Values.RemoveAt(2);
                            break;
                        }

                        if ((CommandsEnum)oldValue == CommandsEnum.Find)
                            break;

                        if ((CommandsEnum)oldValue == CommandsEnum.Extract)
                        {
                            Values.RemoveAt(2);
                            Values.RemoveAt(2);
                            break;
                        }

                        Values.Clear();
                        Values.Add(new Image() { PropertyName = "Image", PropertyValue = Util.imageToByteArray(JSONEditor.Properties.Resources.NewPhoto), ImageName = Util.RandomString(5) + ".png" });
                        Values.Add(new NumericUpDown() { PropertyName = "Confidence", PropertyValue = 0.5M });
                        break;

                    // From a two-entry image layout only the Value box is inserted at index 2;
                    // from Extract the Method and Position entries are removed first so Value
                    // lands right after Confidence.
                    case "ClickType":
                        CommandName = "Image";
                        CommandMode = ImageModes.TypeAndImage;

                        if ((CommandsEnum)oldValue == CommandsEnum.Click || (CommandsEnum)oldValue == CommandsEnum.ClickRight || (CommandsEnum)oldValue == CommandsEnum.Find)
                        {
                            Values.Insert(2, new TextBox() { PropertyName = "Value", PropertyValue = "" });
                            break;
                        }

                        if ((CommandsEnum)oldValue == CommandsEnum.Extract)
                        {
                            Values.RemoveAt(2);
                            Values.RemoveAt(2);
                            Values.Insert(2, new TextBox() { PropertyName = "Value", PropertyValue = "" });
                            break;
                        }

                        Values.Clear();
                        Values.Add(new Image() { PropertyName = "Image", PropertyValue = Util.imageToByteArray(JSONEditor.Properties.Resources.NewPhoto), ImageName = Util.RandomString(5) + ".png" });
                        Values.Add(new NumericUpDown() { PropertyName = "Confidence", PropertyValue = 0.5M });
                        Values.Add(new TextBox() { PropertyName = "Value", PropertyValue = "" });

                        break;

                    // Click and ClickRight share Find's two-entry layout, so only the ClickType
                    // and Extract extras need removing.
                    case "Find":
                        CommandName = "Image";
                        CommandMode = ImageModes.Find;

                        if ((CommandsEnum)oldValue == CommandsEnum.Click || (CommandsEnum)oldValue == CommandsEnum.ClickRight)
                            break;

                        if ((CommandsEnum)oldValue == CommandsEnum.ClickType)
                        {
                            Values.RemoveAt(2);
                            break;
                        }

                        if ((CommandsEnum)oldValue == CommandsEnum.Extract)
                        {
                            Values.RemoveAt(2);
                            Values.RemoveAt(2);
                            break;
                        }

                        Values.Clear();
                        Values.Add(new Image() { PropertyName = "Image", PropertyValue = Util.imageToByteArray(JSONEditor.Properties.Resources.NewPhoto), ImageName = Util.RandomString(5) + ".png" });
                        Values.Add(new NumericUpDown() { PropertyName = "Confidence", PropertyValue = 0.5M });
                        break;

                    // Method and Position are appended after Confidence as text, defaulting to
                    // "OCR" and "0".
                    case "Extract":
                        CommandName = "Image";
                        CommandMode = ImageModes.Extract;

                        if ((CommandsEnum)oldValue == CommandsEnum.Click || (CommandsEnum)oldValue == CommandsEnum.ClickRight || (CommandsEnum)oldValue == CommandsEnum.Find)
                        {
                            Values.Add(new TextBox() { PropertyName = "Method", PropertyValue = "OCR" });
                            Values.Add(new TextBox() { PropertyName = "Position", PropertyValue = "0" });
                            break;
                        }

                        if ((CommandsEnum)oldValue == CommandsEnum.ClickType)
                        {
                            // The ClickType Value box at index 2 is dropped first so Method and
                            // Position follow Confidence directly.
                            Values.RemoveAt(2);
                            Values.Add(new TextBox() { PropertyName = "Method", PropertyValue = "OCR" });
                            Values.Add(new TextBox() { PropertyName = "Position", PropertyValue = "0" });
                            break;
                        }

                        Values.Clear();
                        Values.Add(new Image() { PropertyName = "Image", PropertyValue = Util.imageToByteArray(JSONEditor.Properties.Resources.NewPhoto), ImageName = Util.RandomString(5) + ".png" });
                        Values.Add(new NumericUpDown() { PropertyName = "Confidence", PropertyValue = 0.5M });
                        Values.Add(new TextBox() { PropertyName = "Method", PropertyValue = "OCR" });
                        Values.Add(new TextBox() { PropertyName = "Position", PropertyValue = "0" });
                        break;

                    case "Set":
                        CommandName = "Parameter";
                        Values.Clear();
                        // The parameter name ComboBox starts on SetModes.DownloadDirectory.
                        Values.Add(new ComboBox("SetModes") { PropertyName = "Name", PropertyValue = SetModes.DownloadDirectory });
                        Values.Add(new TextBox() { PropertyName = "Value", PropertyValue = "" });
                        break;

                    case "Type":
                        CommandName = "TypeText";
                        Values.Clear();
                        Values.Add(new TextBox() { PropertyName = "Text", PropertyValue = "" });
                        break;

                    case "Javascript":
                        CommandName = "Javascript";
                        Values.Clear();
                        Values.Add(new TextBox() { PropertyName = "JS", PropertyValue = "" });
                        break;

                    case "Screenshot":
                        CommandName = "Screenshot";
                        Values.Clear();
                        Values.Add(new TextBox() { PropertyName = "File", PropertyValue = "" });
                        Values.Add(new ComboBox("ScreenshotModes") { PropertyName = "Mode", PropertyValue = ScreenshotModes.Full });
                        break;

                    case "Select":
                        CommandName = "Selectbox";
                        // The kind is already Select at this point, so the CommandMode setter
                        // leaves Values alone and the full rebuild below sets the layout.
                        CommandMode = ImageModes.None;
                        Values.Clear();
                        Values.Add(new IntegerTextBox() { PropertyName = "Button", PropertyValue = 0 });
                        Values.Add(new IntegerTextBox() { PropertyName = "X", PropertyValue = 0 });
                        Values.Add(new IntegerTextBox() { PropertyName = "Y", PropertyValue = 0 });
                        Values.Add(new TextBox() { PropertyName = "Value", PropertyValue = "" });
                        break;

                    case "Download":
                        CommandName = "Download";
                        Values.Clear();
                        Values.Add(new TextBox() { PropertyName = "Url", PropertyValue = "" });
                        Values.Add(new TextBox() { PropertyName = "File", PropertyValue = "" });
                        Values.Add(new TextBox() { PropertyName = "StoreFile", PropertyValue = "Yes" });
                        break;

                    case "Upload":
                        CommandName = "SelectFileToUpload";
                        Values.Clear();
                        Values.Add(new TextBox() { PropertyName = "File", PropertyValue = "" });
                        break;
                }

                // IsImageCommand is derived from the kind, so bound views need a separate notice
                // to refresh it.
                OnPropertyChanged("CommandEnum");
                OnPropertyChanged("IsImageCommand");
            }
        }

        /// <summary>
        /// Unlike most setters here, this one raises no PropertyChanged.
        /// </summary>
        public string CommandName
        {
            get
            {
                return _commandName;
            }
            set
            {
                _commandName = value;
            }
        }

        /// <summary>
        /// Raises no change event. For a Mouse row the layout is [Mode, X, Y]; switching from Move
        /// to Up, Down or Over inserts Button at index 1 giving [Mode, Button, X, Y], and switching
        /// back to Move removes index 1. Moves among Up, Down and Over change nothing, and the
        /// first assignment, with no old mode, never touches Values. Modes are compared by their
        /// names.
        /// </summary>
        public System.Enum CommandMode
        {
            get
            {
                return _commandMode;
            }
            set
            {
                System.Enum oldMode = _commandMode;
                _commandMode = value;

                if (oldMode != null)
                {
                    if ((CommandsEnum)CommandEnum == CommandsEnum.Mouse)
                    {
                        if (oldMode.ToString() == "Move")
                        {
                            if (_commandMode.ToString() == "Up" || _commandMode.ToString() == "Down" || _commandMode.ToString() == "Over")
                            {
                                Values.Insert(1, new IntegerTextBox() { PropertyName = "Button", PropertyValue = 0 });
                                return;
                            }
                        }

                        if (_commandMode.ToString() == "Move")
                        {
                            if (oldMode.ToString() == "Up" || oldMode.ToString() == "Down" || oldMode.ToString() == "Over")
                            {
                                Values.RemoveAt(1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The setters above edit this list by fixed positions, so code that replaces or reorders
        /// it must keep the layout they expect.
        /// </summary>
        public ObservableCollection<Property> Values { get; set; }

        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public Command GroupHeaderCommand
        {
            get
            {
                return _groupHeaderCommand;
            }
            set
            {
                _groupHeaderCommand = value;
                OnPropertyChanged("GroupHeaderCommand");
            }
        }

        /// <summary>
        /// Derived from the member list on each read and never announced through PropertyChanged.
        /// </summary>
        public int GroupCount
        {
            get
            {
                return GroupMembers.Count;
            }
        }

        public List<Command> GroupMembers
        {
            get
            {
                return _groupMembers;
            }
            set
            {
                _groupMembers = value;
                OnPropertyChanged("GroupMembers");
            }
        }

        /// <summary>
        /// Fields are copied directly, bypassing the setters, so Values is not rebuilt and the
        /// kind-change logic does not run; each Property is cloned through its own clone method.
        /// GroupHeaderCommand and the GroupMembers list are shared by reference, so adding a member
        /// through one copy shows up in the other. Event subscribers are not carried over.
        /// </summary>
        public Command clone()
        {
            Command clone = new Command();
            clone.commandSet = commandSet;
            clone._commandEnum = _commandEnum;
            clone._commandMode = _commandMode;
            clone._commandName = _commandName;
            clone._comment = _comment;
            clone._groupInfo = _groupInfo;
            clone._isGroupHeader = _isGroupHeader;
            clone._rowMode = _rowMode;
            clone._groupHeaderCommand = _groupHeaderCommand;
            clone._groupCount = _groupCount;
            clone._commandIndex = _commandIndex;
            // Goes through the setter, but the new object has no subscribers yet, so no one sees
            // the event.
            clone.GroupMembers = GroupMembers;

            foreach (Property p in Values)
            {
                clone.Values.Add(p.clone());
            }

            return clone;
        }

        /// <summary>
        /// Every entry whose name matches exactly, case included, receives the value; no match
        /// leaves Values unchanged, and the value's type is not checked here.
        /// </summary>
        public void setValueForProperty(string PropertyName, object PropertyValue)
        {
            foreach (Property p in Values)
            {
                if (p.PropertyName == PropertyName)
                {
                    p.PropertyValue = PropertyValue;
                }
            }
        }

        /// <summary>
        /// Targets entries named "Image", which in the image layouts is the entry at index 0, and
        /// sets both the bytes and the file name.
        /// </summary>
        public void setImageValueForProperty(byte[] imageData, string imageName)
        {
            foreach (Property p in Values)
            {
                if (p.PropertyName == "Image")
                {
                    p.PropertyValue = imageData;
                    p.ImageName = imageName;
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Only the CommandEnum setter raises this event; with no subscribers the null check makes
        /// it do nothing.
        /// </summary>
        protected virtual void OnPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising with no subscribers is a no-op thanks to the null check.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
