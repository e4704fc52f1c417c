using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Cef.Replay.Model;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A <see cref="DownloadCommand"/> model internal for internal data binding.
    /// </summary>
    public class DownloadCommandViewModel : RecordCommandViewModel<DownloadCommand>
    {
        public DownloadCommandViewModel(DownloadCommand command)
            : base(command)
        {
            OpenDirectoryCommand = new RelayCommand(OpenDirectoryInExplorer);

            if (Command != null)
            {                
                // When the command has no file name, one is derived from the URL. A URL ending in
                // /files/report.pdf?v=2 gives report.pdf; a URL that is not absolute gives its
                // last segment.
                if (string.IsNullOrWhiteSpace(Command.File))
                {
                    Uri uriResult;
                    Command.File = Uri.TryCreate(Command.Url, UriKind.Absolute, out uriResult) ? Path.GetFileName(uriResult.LocalPath) : (Command.Url ?? string.Empty).Split('/').Last();
                }                
            }            
        }

        /// <summary>
        /// Opens a folder through Process.Start. Does nothing when File is blank.
        /// </summary>
        public void OpenDirectoryInExplorer()
        {
            if (string.IsNullOrWhiteSpace(File)) return;

            // A rooted path opens its own folder. A relative path opens the folder of the
            // executing assembly.
            if (Path.IsPathRooted(File))
            {
                // Absolut path
                Process.Start(Path.GetDirectoryName(File));
            } else
            {
                // File path is relative so use directory of the executing assembly
                Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
        }

        public string Url
        {
            get { return Command != null ? Command.Url : string.Empty; }
        }

        public string File
        {
            get { return Command != null ? Command.File : string.Empty; }
        }

        public DownloadCommandStoreFileMode StoreFile
        {
            // Returns No when no command is wrapped.
            get { return Command != null ? Command.StoreFile : DownloadCommandStoreFileMode.No; }
        }

        public RelayCommand OpenDirectoryCommand { get; private set; }
    }
}
