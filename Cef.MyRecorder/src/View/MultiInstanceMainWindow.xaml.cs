/*
 * Starts new multi-instance records and reopens saved ones from the main window, handing each view
 * model to the window service. A new record starts in edit mode and gets a record window only
 * after the new-record dialog returns true. Each record picked in the open dialog is matched by
 * file path against the record windows already open: a match is focused, and anything else is
 * switched to replay mode and shown in a window of its own.
 */
using System.Linq;
using System.Windows;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.ViewModel;
using MahApps.Metro.Controls;

namespace Cef.MyRecorder.View
{
    public partial class MultiInstanceMainWindow : MetroWindow
    {
        #region Constructor

        /// <summary>
        /// This window's content comes entirely from its XAML.
        /// </summary>
        public MultiInstanceMainWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Event

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = new MultiInstanceRecordViewModel { EditMode = RecordEditMode.Edit };

            // A false or null dialog result drops the new view model without opening a window.
            if (ServiceLocator.WindowService.ShowMultiInstanceNewRecordDialog(vm) == true)
            {
                ServiceLocator.WindowService.ShowMultiInstanceRecordWindow(vm);
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var vm in ServiceLocator.WindowService.ShowOpenMultiInstanceRecordDialog())
            {
                // A record whose file is already open in a record window is focused, not opened
                // twice.
                var openVm = Application.Current.Windows.OfType<MultiInstanceRecordWindow>()
                    .Select(w => w.DataContext as MultiInstanceRecordViewModel)
                    .FirstOrDefault(o => o != null && o.Filepath == vm.Filepath);

                if (openVm != null)
                {
                    ServiceLocator.WindowService.FocusRecordWindow(openVm);
                }
                else
                {
                    vm.EditMode = RecordEditMode.Replay;
                    ServiceLocator.WindowService.ShowMultiInstanceRecordWindow(vm);
                }
            }
        }

        #endregion
    }
}
