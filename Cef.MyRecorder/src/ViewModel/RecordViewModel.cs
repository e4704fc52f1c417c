using Cef.Replay.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// Decorates the Record.
    /// It provides information about its validity
    /// and additional Commands you can execute on it
    /// </summary>
    public sealed class RecordViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Constructors
        /// <summary>
        /// Only wires the rename toggle; the public constructor chains here so the command always
        /// exists.
        /// </summary>
        private RecordViewModel()
        {
            EnableRenameCommand = new RelayCommand(() =>
            {
                IsRenaming = !IsRenaming;
            });
        }

        public RecordViewModel(string recordFilePath)
            : this()
        {
            RecordFilePath = recordFilePath;

            // Writes the field directly so construction never triggers RenameRecordFile, which
            // would read and move the file.
            _recordFileName = Path.GetFileNameWithoutExtension(recordFilePath);
            // ".xkts" files go through the compressed loader, every other extension through the
            // plain one.
            _isCompressed = recordFilePath.EndsWith(".xkts");

            // Assumed valid until a load fails; nothing is read from disk here.
            IsValid = true;
        }
        #endregion

        #region Privates
        private string _recordFileName;
        private bool _isCompressed;
        private bool _isRenaming;
        private bool _isValid;
        private string _errorText;
        #endregion

        #region Private Functions
        /// <summary>
        /// Loads the record data from the record file
        /// </summary>
        /// <returns>Record instance</returns>
        private Record LoadRecordData()
        {
            // Stays null on any failure, so callers test for null instead of catching.
            Record record = null;

            try
            {
                if (_isCompressed)
                {
                    record = ViewModelExtensions.FromCompressedFile(RecordFilePath);
                }
                else
                {
                    record = ViewModelExtensions.FromFile(RecordFilePath);
                }
                IsValid = true;
            }
            catch (JsonReaderException jre)
            {
                ErrorText = $"Invalid or missing character found at line {jre.LineNumber}, position {jre.LinePosition}, after command {jre.Path} property";
                IsValid = false;
            }
            catch (Exception e)
            {
                ErrorText = e.Message;
                IsValid = false;
            }

            return record;
        }

        /// <summary>
        /// Renames the record file to the current record file name
        /// </summary>
        private void RenameRecordFile()
        {
            // Parses the file first, so an unreadable record is never moved; this also refreshes
            // IsValid and ErrorText.
            var record = LoadRecordData();
            // A blank name, or one that fails validation such as "..\x", keeps the file at its old
            // path, although the field keeps the typed value.
            if (record == null || String.IsNullOrWhiteSpace(RecordFileName) || this["RecordFileName"] != null) return;

            var currentPath = RecordFilePath;
            // Keeps the old folder and extension: "login" on "C:\rec\old.xkts" becomes
            // "C:\rec\login.xkts".
            var newPath = Path.Combine(Path.GetDirectoryName(RecordFilePath), RecordFileName + Path.GetExtension(RecordFilePath));
            if (currentPath == newPath) return;

            try
            {
                // On any failure, such as an existing target file, RecordFilePath keeps the old
                // path and the error is shown.
                File.Move(currentPath, newPath);
                RecordFilePath = newPath;
            }
            catch (Exception e)
            {
                ErrorText = e.Message;
                IsValid = false;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The path for the record file
        /// </summary>
        public string RecordFilePath { get; private set; }

        /// <summary>
        /// The filename for the record
        /// Changing the value results in a filename change of the physical file, too
        /// </summary>
        public string RecordFileName
        {
            get { return _recordFileName; }
            set
            {
                Set(ref _recordFileName, value);
                // Runs on every assignment, including each one pushed by a bound text box.
                RenameRecordFile();
            }
        }

        /// <summary>
        /// Determines if the current loaded record file is valid and can be used for comparisson or not
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            private set { Set(ref _isValid, value); }
        }

        /// <summary>
        /// Holds the error text, just in case the current record is not valid to give the user a hint what exactly was wrong
        /// </summary>
        public string ErrorText
        {
            get { return _errorText; }
            set { Set(ref _errorText, value); }
        }

        /// <summary>
        /// The record instance itself referenced by the RecordFilePath
        /// Does not serialize the record automatically, just loads it from disk!
        /// </summary>
        public Record Record
        {
            get
            {
                // Not cached: every read parses the file again and updates IsValid and ErrorText.
                var record = LoadRecordData();
                if (record != null && _isCompressed && File.Exists(record.Filepath))
                {
                    // File was uncompressed
                    File.Delete(record.Filepath);
                }
                return record;
            }
        }

        /// <summary>
        /// Controlls if the record is currently beeing renamed
        /// </summary>
        public bool IsRenaming
        {
            get { return _isRenaming; }
            set { Set(ref _isRenaming, value); }
        }
        #endregion

        #region Relay Commands
        /// <summary>
        /// Command to enable the rename mode
        /// </summary>
        public RelayCommand EnableRenameCommand { get; private set; }
        #endregion

        #region IDataErrorInfo Impl
        public string Error
        {
            get
            {
                // Only per-property errors are reported through the indexer.
                return null;
            }
        }

        public string this[string propertyName]
        {
            get
            {
                string result = null;
                // Only RecordFileName is validated; every other property reports no error.
                if (propertyName == "RecordFileName")
                {
                    // A whitespace-only name passes this check, but RenameRecordFile still skips
                    // it.
                    if (string.IsNullOrEmpty(RecordFileName))
                        result = "Please enter a Name";
                    else if (RecordFileName.Contains("<") || RecordFileName.Contains(">") || RecordFileName.Contains("\"") || RecordFileName.Contains("\\") || RecordFileName.Contains("/") || RecordFileName.Contains(":") || RecordFileName.Contains("#") || RecordFileName.Contains("|") || RecordFileName.Contains("?") || RecordFileName.Contains("*") || RecordFileName.Contains("&") || RecordFileName.Contains("@"))
                    {
                        result = "Characters <>\"\\/:#|?*&@ are not allowed";
                    }
                }
                return result;
            }
        }
        #endregion
    }
}
