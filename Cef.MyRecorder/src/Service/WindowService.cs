/*
 * Opens the application's windows and standard dialogs on behalf of view models, so the view
 * models do not touch WPF or Windows Forms UI types themselves. Custom windows are owned by the
 * main window. Modal windows return ShowDialog's nullable result, while the record window opens
 * modeless and is found again later by its DataContext in FocusRecordWindow. File dialogs return
 * null, or an empty list, when the user cancels.
 */
namespace Cef.MyRecorder.Service
{
    #region Using Namespaces

    using Cef.MyRecorder.View;
    using Cef.MyRecorder.ViewModel;
    using Cef.Replay.Model;
    using Cef.Replay.Model.Extensions;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using WinForms = System.Windows.Forms;

    #endregion

    public sealed class WindowService : IWindowService
    {
         public bool? ShowMultiInstanceNewRecordDialog(MultiInstanceRecordViewModel dataContext)
        {
            var wnd = new MultiInstanceNewRecordWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = dataContext,
            };

            // The window is modal: this call blocks until it closes and returns the window's
            // DialogResult, which may be true, false or null.
            return wnd.ShowDialog();
        }

        public IEnumerable<MultiInstanceRecordViewModel> ShowOpenMultiInstanceRecordDialog()
        {
            // Cancelling the dialog returns this empty list, never null.
            var dataContexts = new List<MultiInstanceRecordViewModel>(0);

            var dlg = new OpenFileDialog
            {
                DefaultExt = ".json",
                Multiselect = true,
                Filter = "JSON file (.json)|*.json",
            };

            var result = dlg.ShowDialog();

            if (result == true)
            {
                // Each selected file is loaded into a new Record and wrapped in a view model. An
                // exception from any file propagates, so none of the models built so far are
                // returned.
                foreach (var filename in dlg.FileNames)
                {
                    var record = new Record();

                    record.FromJsonFile(filename);

                    var model = new MultiInstanceRecordViewModel(false);

                    model.InitializeFromRecord(record);

                    dataContexts.Add(model);
                }
            }

            return dataContexts;
        }

        public void ShowMultiInstanceRecordWindow(MultiInstanceRecordViewModel dataContext)
        {
            var wnd = new MultiInstanceRecordWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = dataContext
            };

            // Show is modeless and returns at once; FocusRecordWindow finds this window again
            // later through its DataContext.
            wnd.Show();
        }

        public void FocusRecordWindow(MultiInstanceRecordViewModel dataContext)
        {
            if (dataContext == null)
                return;

            // DataContext is typed as object, so == compares references here, and the first open
            // window bound to this exact view model is chosen. If no window matches, nothing
            // happens.
            var wnd = Application.Current.Windows
                .OfType<Window>().Where(w => w.DataContext == dataContext)
                .FirstOrDefault();

            if (wnd != null)
            {
                // The window is restored first so that it is visible once activated.
                if (wnd.WindowState == WindowState.Minimized)
                {
                    wnd.WindowState = WindowState.Normal;
                }

                wnd.Activate();
            }
        }
       
        public string ShowOpenImageDialog(string initialDirectory)
        {
            string fileName = null;

            var dlg = new OpenFileDialog
            {
                DefaultExt = ".png",
                Multiselect = false,
                InitialDirectory = initialDirectory,
                Filter = "Image file (.png, *.jpg)|*.png;*.jpg",
            };

            var result = dlg.ShowDialog();

            if (result == true)
            {
                fileName = dlg.FileName;
            }

            // Stays null if the user cancels.
            return fileName;
        }

        public bool ShowYesNoDialog(string message, string caption)
        {
            var result = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Any result other than Yes counts as false.
            return result == MessageBoxResult.Yes;
        }

        public bool? ShowApplicationConfigurationDialog()
        {
            // A new view model is created for each opening, so edits from an earlier opening do
            // not carry over.
            var wnd = new ApplicationConfigurationWindow
            {
                Owner = Application.Current.MainWindow,
                DataContext = new ApplicationConfigurationViewModel()
            };

            return wnd.ShowDialog();
        }

        public string ShowSelectDirectoryDialog()
        {
            var dlg = new WinForms.FolderBrowserDialog
            {
                SelectedPath = Environment.CurrentDirectory,
                ShowNewFolderButton = true,
                Description = "Select a directory"
            };

            if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                return dlg.SelectedPath;
            }

            return null;
        }

        /// <summary>
        /// name is both input and output: it is prefilled into the window and replaced with the
        /// window's FileName only when the user confirms. Otherwise it is left as passed, and a
        /// null dialog result counts as false.
        /// </summary>
        public bool ShowSaveDontSaveRecordDialog(ref string name)
        {
            var wnd = new SingleInstanceSaveRecordWindow(name)
            {
                Owner = Application.Current.MainWindow
            };

            var result = wnd.ShowDialog();

            if (result.HasValue && result.Value)
            {
                name = wnd.FileName;
            }

            return result.HasValue && result.Value;
        }
    }
}
