/*
 * Turns stored records and their commands into view models, and loads records from JSON or
 * compressed files. ToViewModel maps each command type to its view model. The InitializeFromRecord
 * overloads copy record fields into a multi-instance or single-instance view model, resolve
 * relative image paths against the configured image directory, and append the converted commands
 * to the mouse list or the image list depending on the recording mode. FromCompressedFile extracts
 * an archive into a temporary folder, copies its JSON into the save directory and its images into
 * a per-record image folder, then loads the copied JSON through FromFile.
 */
namespace Cef.MyRecorder.ViewModel
{
    #region Using Namespaces

    using Microsoft.Win32;
    using Cef.MyRecorder.Service;
    using Cef.Replay.Model;
    using Cef.Replay.Model.Extensions;
    using log4net;
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    #endregion

    public static class ViewModelExtensions
    {

        /// <summary>
        /// The type tests run in order and the first match wins. A command of none of the listed
        /// types falls back to the generic RecordCommandViewModel.
        /// </summary>
        public static RecordCommandViewModel ToViewModel(this IRecordCommand command)
        {
            if (command is NavigateCommand)
                return new NavigateCommandViewModel(command as NavigateCommand);
            if (command is ParameterCommand)
                return new ParameterCommandViewModel(command as ParameterCommand);
            if (command is WindowSizeCommand)
                return new WindowSizeCommandViewModel(command as WindowSizeCommand);
            if (command is SelectboxCommand)
                return new SelectboxCommandViewModel(command as SelectboxCommand);
            if (command is MouseCommand)
            {
                // Mouse commands split by Mode: wheel commands get their own view model, and every
                // other mode shares MouseCommandViewModel.
                if ((command as MouseCommand).Mode == MouseCommandKind.Wheel)
                    return new MouseWheelCommandViewModel(command as MouseCommand);
                else
                    return new MouseCommandViewModel(command as MouseCommand);
            }
            if (command is TypeCharCommand)
                return new TypeCharCommandViewModel(command as TypeCharCommand);
            if (command is TypeTextCommand)
                return new TypeTextCommandViewModel(command as TypeTextCommand);
            if (command is ScreenshotCommand)
                return new ScreenshotCommandViewModel(command as ScreenshotCommand);
            if (command is DownloadCommand)
                return new DownloadCommandViewModel(command as DownloadCommand);
            if (command is SelectFileToUploadCommand)
                return new SelectFileToUploadCommandViewModel(command as SelectFileToUploadCommand);
            if (command is CopyTextCommand)
                return new CopyTextCommandViewModel(command as CopyTextCommand);
            if (command is PasteTextCommand)
                return new PasteTextCommandViewModel(command as PasteTextCommand);
            if (command is ImageCommand)
                return new ImageCommandViewModel(command as ImageCommand);

            return new RecordCommandViewModel(command);
        }

        /// <summary>
        /// Unlike FromFile, this leaves the record's Name unset.
        /// </summary>
        public static void InitializeFromFile(this MultiInstanceRecordViewModel viewModel, string file)
        {
            var record = new Record();

            record.FromJsonFile(file);

            viewModel.InitializeFromRecord(record);
        }

        public static void InitializeFromRecord(this MultiInstanceRecordViewModel viewModel, Record record)
        {
            // If either argument is null, the method does nothing and raises no error.
            if (record == null || viewModel == null)
                return;

            viewModel.Filepath = record.Filepath;
            viewModel.CreationDate = record.CreationDate;
            // The mode is inferred from content: a single MouseCommand makes it Mouse; otherwise
            // it is Image, and that includes a record with no commands.
            viewModel.RecordingMode = record.Commands.Any(r => r is MouseCommand) ? RecordRecordingMode.Mouse : RecordRecordingMode.Image;
            viewModel.ReplayableRecord = record;

            // An empty record leaves Address and the command lists as they were.
            if (record.Commands.Any())
            {
                #region Initialize URL

                // Address is set only when the first command is a navigation; a navigation
                // anywhere later is ignored here.
                var navigateCmd = record.Commands.First() as NavigateCommand;

                if (navigateCmd != null)
                    viewModel.Address = navigateCmd.Url;

                #endregion

                #region Initialize Image Directory property

                // This overload resolves images against the root image directory itself, while the
                // single-instance overload uses a subfolder named after the record.
                var imageDirectory = ServiceLocator.ApplicationConfigurationService.GetImageDirectory();

                #endregion

                #region Initialize Recorded Commands

                var commands = record.Commands.ToList();

                foreach (var cmd in commands)
                {
                    if (cmd is ImageCommand)
                    {
                        var imageCmd = cmd as ImageCommand;

                        if (!String.IsNullOrWhiteSpace(imageCmd.Image)
                            && !Path.IsPathRooted(imageCmd.Image))
                        {
                            // This changes the command inside the record, so ReplayableRecord,
                            // which is the same record object, also sees the absolute path. For
                            // example, "shot1.png" with an image directory of C:\Docs\Images
                            // becomes C:\Docs\Images\shot1.png.
                            imageCmd.Image = Path.Combine(imageDirectory, imageCmd.Image);
                        }
                    }

                    var viewModelCmd = cmd.ToViewModel();

                    // All commands go into a single list, chosen by the mode computed above.
                    if (viewModel.RecordingMode == RecordRecordingMode.Mouse)
                    {
                        viewModel.AppendMouseRecordingCommands(viewModelCmd);
                    }
                    else
                    {
                        viewModel.AppendImageRecordingCommands(viewModelCmd);
                    }
                }

                #endregion
            }
        }

        public static void InitializeFromRecord(this SingleInstanceRecordViewModel viewModel, Record record, bool autostart = false)
        {
            if (record == null || viewModel == null)
                return;

            // The view model's Filepath is the record's name, which the save dialog proposes and
            // the saved file and image names are built from.
            viewModel.Filepath = record.Name;
            viewModel.CreationDate = record.CreationDate;
            viewModel.RecordingMode = record.Commands.Any(r => r is MouseCommand) ? RecordRecordingMode.Mouse : RecordRecordingMode.Image;
            viewModel.ReplayableRecord = record;

            // Does autostart the recording
            viewModel._autostart = autostart;

            // Clear previously recorded commands
            viewModel.RecordedCommands.Clear();

            if (record.Commands.Any())
            {
                #region Initialize URL

                var navigateCmd = record.Commands.First() as NavigateCommand;

                if (navigateCmd != null)
                    viewModel.Address = navigateCmd.Url;

                #endregion

                #region Initialize Image Directory property

                var imagesRootDir = ServiceLocator.ApplicationConfigurationService.GetImageDirectory();
                // A record named "Login" gets its images from <image directory>\Login, the folder
                // FromCompressedFile copies an archive's images into.
                var imageDirectory = Path.Combine(imagesRootDir, record.Name);

                #endregion

                #region Initialize Recorded Commands

                var commands = record.Commands.ToList();

                foreach (var cmd in commands)
                {
                    if (cmd is ImageCommand)
                    {
                        var imageCmd = cmd as ImageCommand;

                        if (!String.IsNullOrWhiteSpace(imageCmd.Image)
                            && !Path.IsPathRooted(imageCmd.Image))
                        {
                            // Rooted paths and blank values are left unchanged; only relative
                            // image names are joined to the record's image folder.
                            imageCmd.Image = Path.Combine(imageDirectory, imageCmd.Image);
                        }
                    }

                    var viewModelCmd = cmd.ToViewModel();

                    if (viewModel.RecordingMode == RecordRecordingMode.Mouse)
                    {
                        viewModel.AppendMouseRecordingCommands(viewModelCmd);
                    }
                    else
                    {
                        viewModel.AppendImageRecordingCommands(viewModelCmd);
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Creates a Record object from a JSON file.
        /// </summary>
        /// <param name="path">JSON file path.</param>
        /// <returns>A Record object instance.</returns>
        public static Record FromFile(this string path)
        {
            var record = new Record();

            record.FromJsonFile(path);

            // Name is the file name without its extension, so "C:\Saved\Login.json" gives "Login".
            record.Name = Path.GetFileNameWithoutExtension(path);

            return record;
        }
        
        /// <summary>
        /// Creates a Record object from a compressed file.
        /// </summary>
        /// <param name="path">Compressed file path.</param>
        /// <returns>A Record object instance.</returns>
        public static Record FromCompressedFile(this string path)
        {
            // A null or blank path returns null instead of a record.
            if (String.IsNullOrWhiteSpace(path))
                return null;

            var name = Path.GetFileNameWithoutExtension(path);
            var saveDirectory = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory();
            var imagesRootDir = ServiceLocator.ApplicationConfigurationService.GetImageDirectory();
            var extension = Path.GetExtension(path);

            // Only the exact, case-sensitive extension ".xkts" is extracted; any other path is
            // loaded directly as JSON.
            if (extension == ".xkts")
            {
                // Temp directory to store the Zip content
                var tempName = name + "_" + Guid.NewGuid().ToString();
                // The temporary folder sits next to the archive, and the GUID suffix keeps it
                // apart from other extractions of the same archive.
                string tempDirPath = Path.Combine(Path.GetDirectoryName(path), tempName);

                if (Directory.Exists(tempDirPath))
                    Directory.Delete(tempDirPath, true);

                // The temp directory is removed even when the extraction or a copy fails.
                try
                {
                    ZipFile.ExtractToDirectory(path, tempDirPath);

                    // Make Dir Hidden
                    DirectoryInfo tempDir = new DirectoryInfo(tempDirPath);
                    tempDir.Attributes |= FileAttributes.Hidden;

                    // Copy JSON files to Saved directory
                    foreach (var f in Directory.GetFiles(tempDirPath, "*.json", SearchOption.TopDirectoryOnly))
                    {
                        // Every top-level JSON file is copied to the same target name, so with
                        // several JSON files the last one copied wins and path points to it.
                        // Login.xkts, for example, becomes <save directory>\Login_<guid>.json.
                        string targetPath = Path.Combine(saveDirectory, tempName + ".json");

                        if (File.Exists(targetPath))
                            File.Delete(targetPath);

                        File.Copy(f, targetPath, true);

                        // Load it
                        path = targetPath;
                    }
                
                    // Make File Hidden
                    if (File.Exists(path))
                    {
                        FileInfo savedRecordFile = new FileInfo(path);
                        // The copied record file is marked hidden, as the temporary folder was.
                        savedRecordFile.Attributes |= FileAttributes.Hidden;
                    }

                    #region Init image directory property

                    // The image folder uses the archive name without the GUID, which matches the
                    // folder the single-instance InitializeFromRecord reads images from.
                    string imageDirectory = Path.Combine(imagesRootDir, name);

                    // Check if image directory exists
                    if (!Directory.Exists(imageDirectory))
                    {
                        Directory.CreateDirectory(imageDirectory);
                    }

                    #endregion

                    // Move png files to Image directory (so the relative path works)
                    foreach (var image in Directory.GetFiles(tempDirPath, "*.*", SearchOption.TopDirectoryOnly).Where(f=>f.EndsWith(".png") || f.EndsWith(".jpg")))
                    {
                        var imageFile = Path.GetFileName(image);
                        var targetImagePath = Path.Combine(imageDirectory, imageFile);

                        File.Copy(image, targetImagePath, true);
                    }
                }
                finally
                {
                    // Clean up
                    if (Directory.Exists(tempDirPath))
                    {
                        Directory.Delete(tempDirPath, true);
                    }
                }
            }

            // FromFile names the record after the copied file, which includes the GUID, so Name is
            // reset to the archive name to keep image lookups on the <image directory>\<name>
            // folder.
            var record = FromFile(path);

            record.Name = name;

            return record;
        }
    }
}
