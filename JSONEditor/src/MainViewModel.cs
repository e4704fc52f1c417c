using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JSONEditor
{
    /// <summary>
    /// The open record as rows of Commands. A record is a .json file, or a .xkts zip holding the
    /// JSON and its images: { "CreationDate", "Commands": [ { "Type", "Comment", ... } ] }, each
    /// command's Type tag being a Command's CommandName and each of its properties the Values entry
    /// of the same name.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by App from the command line before the main window is built.
        /// </summary>
        public static bool openFileOnStartup = false;
        public static string openFileOnStartupFilePath;

        /// <summary>
        /// The record's images by file name, and the unmarked copies the extract wizard keeps under
        /// the image name plus ".BKUP".
        /// </summary>
        public Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
        public Dictionary<string, byte[]> backupImages = new Dictionary<string, byte[]>();
        /// <summary>
        /// Set by the extract wizard when it wrote an image that other commands may share.
        /// </summary>
        public bool imageReplaced = false;

        private ObservableCollection<Command> commands = new ObservableCollection<Command>();
        private string filePath;
        private JToken creationDate;
        /// <summary>
        /// Copies of the rows as they were after the last change; they become the undo state when
        /// the next change is made.
        /// </summary>
        private ObservableCollection<Command> currentState;

        public MainViewModel()
        {
            UndoRedoStack.Clear();

            if (openFileOnStartup)
                openFile(openFileOnStartupFilePath);
        }

        public ObservableCollection<Command> Commands
        {
            get
            {
                return commands;
            }
            set
            {
                commands = value;
                OnPropertyChanged("Commands");
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        #region open & save

        public void openFile(string path)
        {
            try
            {
                images.Clear();
                backupImages.Clear();
                string json;

                if (Path.GetExtension(path) == ".xkts")
                {
                    // The archive holds the record's JSON beside its images.
                    json = null;
                    using (ZipArchive archive = ZipFile.OpenRead(path))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            using (Stream stream = entry.Open())
                            {
                                if (Path.GetExtension(entry.Name) == ".json")
                                    json = new StreamReader(stream).ReadToEnd();
                                else
                                    images[entry.Name] = Util.ReadFully(stream);
                            }
                        }
                    }
                }
                else
                {
                    json = File.ReadAllText(path);
                }

                JObject record = parseJson(json);
                List<JObject> recordCommands = record["Commands"].Children<JObject>().ToList();

                // A plain JSON record names its images; they are read from its own folder.
                if (Path.GetExtension(path) != ".xkts")
                {
                    foreach (JObject recordCommand in recordCommands)
                    {
                        string imageName = (string)recordCommand["Image"];
                        if (imageName != null && File.Exists(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), imageName)))
                            images[imageName] = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), imageName));
                    }
                }

                List<Command> loaded = new List<Command>();
                foreach (JObject recordCommand in recordCommands)
                {
                    Command command = toCommand(recordCommand);
                    command.CommandIndex = loaded.Count;
                    loaded.Add(command);
                }

                creationDate = record["CreationDate"];
                Commands = groupCommands(loaded);
                FilePath = path;
                UndoRedoStack.Clear();
                currentState = cloneCommands(Commands);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The record could not be opened: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes the rows back to the file they came from, group members in place of their header.
        /// </summary>
        public void saveFile()
        {
            if (FilePath == null)
                return;

            try
            {
                Dictionary<string, byte[]> recordImages = new Dictionary<string, byte[]>();
                JArray recordCommands = new JArray();

                foreach (Command command in recordCommandList())
                {
                    JObject recordCommand = toJson(command, recordImages);
                    // A command kept as JSON still takes its image along.
                    string imageName = (string)recordCommand["Image"];
                    if (imageName != null && !recordImages.ContainsKey(imageName) && images.ContainsKey(imageName))
                        recordImages[imageName] = images[imageName];
                    recordCommands.Add(recordCommand);
                }

                string json = new JObject { { "CreationDate", creationDate }, { "Commands", recordCommands } }.ToString(Formatting.Indented);

                if (Path.GetExtension(FilePath) == ".xkts")
                {
                    File.Delete(FilePath);
                    using (ZipArchive archive = ZipFile.Open(FilePath, ZipArchiveMode.Create))
                    {
                        using (StreamWriter writer = new StreamWriter(archive.CreateEntry(Path.GetFileNameWithoutExtension(FilePath) + ".json").Open()))
                            writer.Write(json);

                        foreach (KeyValuePair<string, byte[]> image in recordImages)
                        {
                            using (Stream stream = archive.CreateEntry(image.Key).Open())
                                stream.Write(image.Value, 0, image.Value.Length);
                        }
                    }
                }
                else
                {
                    File.WriteAllText(FilePath, json);
                    foreach (KeyValuePair<string, byte[]> image in recordImages)
                        File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), image.Key), image.Value);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The record could not be saved: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Dates and date-like texts are kept as written.
        /// </summary>
        private static JObject parseJson(string json)
        {
            return JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
        }

        /// <summary>
        /// The record names the confidence "ConfidenceLevel"; every other value has the name of
        /// its property.
        /// </summary>
        private static string recordPropertyName(Property property)
        {
            return property.PropertyName == "Confidence" ? "ConfidenceLevel" : property.PropertyName;
        }

        /// <summary>
        /// One command of each type, to read the Type tag and mode each type is saved with.
        /// </summary>
        private static readonly Dictionary<CommandsEnum, Command> layouts = Enum.GetValues(typeof(CommandsEnum)).Cast<CommandsEnum>()
            .Where(kind => kind != CommandsEnum.Unknown).ToDictionary(kind => kind, kind => new Command() { CommandEnum = kind });

        /// <summary>
        /// Picks the command type whose CommandName is the Type tag (and, for images, whose mode is
        /// the Mode) and fills its Values. A command no type lays out, or whose values do not all
        /// fit its type's fields, becomes an Unknown row holding its JSON.
        /// </summary>
        private Command toCommand(JObject recordCommand)
        {
            string type = (string)recordCommand["Type"];
            string mode = (string)recordCommand["Mode"];
            CommandsEnum kind = layouts.FirstOrDefault(layout => layout.Value.CommandName == type && (type != "Image" || layout.Value.CommandMode.ToString() == mode)).Key;

            if (kind != CommandsEnum.Unknown)
            {
                Command command = new Command();
                command.CommandEnum = kind;

                try
                {
                    // Up, Down and Over add the Button field, so the mode is set before the values.
                    if (kind == CommandsEnum.Mouse)
                        command.CommandMode = (MouseModes)Enum.Parse(typeof(MouseModes), mode);

                    if (recordCommand.Properties().Any(field => field.Name != "Type" && field.Name != "Comment" && field.Name != "Mode" && !command.Values.Any(property => recordPropertyName(property) == field.Name)))
                        throw new FormatException();

                    foreach (Property property in command.Values)
                    {
                        JToken token = recordCommand[recordPropertyName(property)];
                        if (token == null)
                            continue;

                        switch (property.PropertyType)
                        {
                            case CheckType.IntegerTextBox:
                                property.PropertyValue = (int)token;
                                break;
                            case CheckType.NumericUpDown:
                                property.PropertyValue = (decimal)token;
                                break;
                            case CheckType.Image:
                                property.ImageName = (string)token;
                                property.PropertyValue = images.ContainsKey(property.ImageName) ? images[property.ImageName] : null;
                                break;
                            default:
                                property.PropertyValue = (string)token;
                                // A name the combo box does not list leaves the command unknown.
                                if (property is ComboBox && !string.Equals(Convert.ToString(property.PropertyValue), (string)token, StringComparison.OrdinalIgnoreCase))
                                    throw new FormatException();
                                break;
                        }
                    }

                    command.Comment = (string)recordCommand["Comment"];
                    return command;
                }
                catch (Exception)
                {
                }
            }

            Command unknown = new Command();
            unknown.CommandEnum = CommandsEnum.Unknown;
            unknown.CommandName = type;
            unknown.Comment = (string)recordCommand["Comment"];
            JObject json = (JObject)recordCommand.DeepClone();
            json.Remove("Comment");
            unknown.Values.Add(new TextBox() { PropertyName = "JSON", PropertyValue = json.ToString() });
            return unknown;
        }

        /// <summary>
        /// The command in the record format; the images it uses are added to recordImages.
        /// </summary>
        private static JObject toJson(Command command, Dictionary<string, byte[]> recordImages)
        {
            JObject recordCommand;

            if (CommandsEnum.Unknown.Equals(command.CommandEnum))
            {
                recordCommand = parseJson((string)command.Values[0].PropertyValue);
            }
            else
            {
                recordCommand = new JObject { { "Type", command.CommandName } };

                // Image and Selectbox commands carry their mode on the command; Mouse and
                // Screenshot have it among their values.
                if (command.CommandName == "Image" || command.CommandName == "Selectbox")
                    recordCommand["Mode"] = command.CommandMode.ToString();

                foreach (Property property in command.Values)
                {
                    switch (property.PropertyType)
                    {
                        case CheckType.IntegerTextBox:
                            recordCommand[recordPropertyName(property)] = (int)property.PropertyValue;
                            break;
                        case CheckType.NumericUpDown:
                            recordCommand[recordPropertyName(property)] = (decimal)property.PropertyValue;
                            break;
                        case CheckType.Image:
                            recordCommand[recordPropertyName(property)] = property.ImageName;
                            if (property.PropertyValue != null)
                                recordImages[property.ImageName] = (byte[])property.PropertyValue;
                            break;
                        default:
                            // A text never set is left out, as the record leaves out what it lacks.
                            if (property.PropertyValue != null)
                                recordCommand[recordPropertyName(property)] = property.PropertyValue.ToString();
                            break;
                    }
                }
            }

            recordCommand.Remove("Comment");
            if (!string.IsNullOrEmpty(command.Comment))
                recordCommand["Comment"] = command.Comment;

            return recordCommand;
        }

        #endregion

        #region groups

        private static bool isGroupable(Command command)
        {
            return CommandsEnum.Wait.Equals(command.CommandEnum) ||
                (CommandsEnum.Mouse.Equals(command.CommandEnum) && MouseModes.Move.Equals(command.CommandMode));
        }

        /// <summary>
        /// Each run of two or more Mouse Move and Wait commands goes under one collapsed header row.
        /// </summary>
        private static ObservableCollection<Command> groupCommands(List<Command> commands)
        {
            ObservableCollection<Command> rows = new ObservableCollection<Command>();
            List<Command> run = new List<Command>();

            // The null at the end closes the last run.
            foreach (Command command in commands.Concat(new Command[] { null }))
            {
                if (command != null && isGroupable(command))
                {
                    run.Add(command);
                    continue;
                }

                if (run.Count > 1)
                {
                    Command header = new Command() { IsGroupHeader = "True", RowMode = RowModes.Expand, GroupMembers = run };
                    header.Values.Add(new ExpandButton());
                    foreach (Command member in run)
                        member.GroupHeaderCommand = header;
                    rows.Add(header);
                }
                else
                {
                    foreach (Command member in run)
                        rows.Add(member);
                }

                run = new List<Command>();
                if (command != null)
                    rows.Add(command);
            }

            return rows;
        }

        /// <summary>
        /// A collapsed header gets its members shown as the rows after it; an expanded one takes
        /// them away again.
        /// </summary>
        public void toggleGroup(Command header)
        {
            int index = Commands.IndexOf(header);
            header.Values.Clear();

            if (header.RowMode == RowModes.Expand)
            {
                foreach (Command member in header.GroupMembers)
                    Commands.Insert(++index, member);
                header.RowMode = RowModes.Collapse;
                header.Values.Add(new CollapseButton());
            }
            else
            {
                foreach (Command member in header.GroupMembers)
                    Commands.Remove(member);
                header.RowMode = RowModes.Expand;
                header.Values.Add(new ExpandButton());
            }

            // Undo goes back to the values, not to the other row mode.
            currentState = cloneCommands(Commands);
        }

        /// <summary>
        /// The commands of the record in order: a collapsed group holds its members only in
        /// GroupMembers, an expanded one shows them as rows.
        /// </summary>
        private IEnumerable<Command> recordCommandList()
        {
            foreach (Command command in Commands)
            {
                if (command.IsGroupHeader != "True")
                    yield return command;
                else if (command.RowMode == RowModes.Expand)
                    foreach (Command member in command.GroupMembers)
                        yield return member;
            }
        }

        #endregion

        #region undo & redo

        /// <summary>
        /// Clones of the rows; the members of each group are cloned once and joined to the header's
        /// clone, whether they are shown as rows or not.
        /// </summary>
        private static ObservableCollection<Command> cloneCommands(IEnumerable<Command> rows)
        {
            ObservableCollection<Command> clones = new ObservableCollection<Command>();
            Command header = null;

            foreach (Command row in rows)
            {
                Command clone = row.clone();

                if (clone.IsGroupHeader == "True")
                {
                    header = clone;
                    clone.GroupMembers = clone.RowMode == RowModes.Expand ? row.GroupMembers.Select(member => member.clone()).ToList() : new List<Command>();
                    foreach (Command member in clone.GroupMembers)
                        member.GroupHeaderCommand = clone;
                }
                else if (clone.GroupHeaderCommand != null)
                {
                    clone.GroupHeaderCommand = header;
                    header.GroupMembers.Add(clone);
                }

                clones.Add(clone);
            }

            return clones;
        }

        /// <summary>
        /// Called after a row was edited: the state before the edit becomes the undo state.
        /// </summary>
        public void commitChange()
        {
            // The Mode value of a Mouse row is edited like any value; the command's mode follows
            // it, which adds or removes the Button field.
            foreach (Command command in Commands.Where(c => CommandsEnum.Mouse.Equals(c.CommandEnum)))
            {
                if (!command.Values[0].PropertyValue.Equals(command.CommandMode))
                    command.CommandMode = (System.Enum)command.Values[0].PropertyValue;
            }

            if (currentState != null)
                UndoRedoStack.addToUndoStack(currentState);
            currentState = cloneCommands(Commands);
        }

        public void undo()
        {
            if (UndoRedoStack.undoStackIsEmpty())
                return;

            Commands = UndoRedoStack.popFromUndoStack(Commands);
            currentState = cloneCommands(Commands);
        }

        public void redo()
        {
            if (UndoRedoStack.redoStackIsEmpty())
                return;

            Commands = UndoRedoStack.popFromRedoStack(Commands);
            currentState = cloneCommands(Commands);
        }

        #endregion

        #region extract wizard

        /// <summary>
        /// Opens the extract wizard on the image of an image command.
        /// </summary>
        public void openExtractWizard(Command command)
        {
            Property image = command.Values.First(p => p.PropertyType == CheckType.Image);
            Property confidence = command.Values.First(p => p.PropertyName == "Confidence");
            byte[] imageData = image.PropertyValue as byte[] ?? Util.imageToByteArray(Properties.Resources.NewPhoto);

            // A command made in the editor brings its placeholder image, which the record's images
            // do not hold yet.
            if (!images.ContainsKey(image.ImageName))
                images.Add(image.ImageName, imageData);

            // The wizard puts the command back into Commands when OK stores its changes.
            bool edited = false;
            NotifyCollectionChangedEventHandler onEdited = (sender, e) => edited = true;
            Commands.CollectionChanged += onEdited;
            imageReplaced = false;

            ExtractWizardWindow wizard = new ExtractWizardWindow(image.ImageName, images.Keys.ToArray(), imageData, (decimal)confidence.PropertyValue, Commands.IndexOf(command), this);
            wizard.Owner = Application.Current.MainWindow;
            wizard.ShowDialog();

            Commands.CollectionChanged -= onEdited;

            // Other rows may show an image that was overwritten: they are drawn again.
            if (imageReplaced)
                Commands = new ObservableCollection<Command>(Commands);
            if (edited)
                commitChange();
        }

        /// <summary>
        /// True when a command other than the given one uses an image of this name.
        /// </summary>
        public bool checkDuplicateImageName(string imageName, Command command)
        {
            return recordCommandList().Any(c => c != command && c.Values.Any(p => p.PropertyType == CheckType.Image && p.ImageName == imageName));
        }

        /// <summary>
        /// Gives every command that uses the image the new data and confidence.
        /// </summary>
        public void reloadImageToCommands(string imageName, byte[] imageData, decimal confidence)
        {
            foreach (Command command in recordCommandList().Where(c => c.Values.Any(p => p.PropertyType == CheckType.Image && p.ImageName == imageName)))
            {
                command.setImageValueForProperty(imageData, imageName);
                command.setValueForProperty("Confidence", confidence);
            }
        }

        /// <summary>
        /// Asks the user; true when the affirmative button was pressed.
        /// </summary>
        public bool showMessage(string message, string caption, MessageDialogStyle style, MetroDialogSettings settings)
        {
            // Shown over the window that asks, the extract wizard when it is open.
            MetroWindow owner = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault(window => window.IsActive) ?? (MetroWindow)Application.Current.MainWindow;
            return owner.ShowModalMessageExternal(caption, message, style, settings) == MessageDialogResult.Affirmative;
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
