using System;
using System.Windows;
using System.Windows.Controls;
using Cef.MyRecorder.ViewModel;
using MahApps.Metro.Controls;

namespace Cef.MyRecorder.View
{
    public partial class MultiInstanceRecordWindow : MetroWindow
    {
        #region Field

        private MultiInstanceRecordViewModel vm;

        #endregion

        #region Constructor

        public MultiInstanceRecordWindow()
        {
            InitializeComponent();
            this.browserTabCtl.BrowserMouseCaptureChanged += (s, a) =>
            {
                // Same as the single-instance window: keeps the open popup above the browser.
                if (this.imageRecPopup.IsOpen)
                {
                    this.imageRecPopup.SetTopmostState(false);
                    this.imageRecPopup.SetTopmostState(true);
                }
            };

            // The view model is assigned after construction.
            this.DataContextChanged += MultiInstanceRecordWindow_DataContextChanged;
            this.Closed += MultiInstanceRecordWindow_Closed;
        }

        #endregion

        #region Event

        private void MultiInstanceRecordWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.vm != null)
                this.vm.Closed -= ViewModel_Closed;

            this.vm = DataContext as MultiInstanceRecordViewModel;

            if (this.vm != null)
                this.vm.Closed += ViewModel_Closed;
        }

        private void ViewModel_Closed(object sender, EventArgs e)
        {
            // The view model is already closed, so closing the window must not close it again.
            this.vm.Closed -= ViewModel_Closed;
            this.vm = null;

            Close();
        }

        private void MultiInstanceRecordWindow_Closed(object sender, EventArgs e)
        {
            // Closing the window closes its view model, which stops any recording or replay.
            if (this.vm != null)
            {
                this.vm.Closed -= ViewModel_Closed;
                this.vm.CloseCommand.Execute(null);
            }
        }

        private void CommandList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (commandList.SelectedItem != null)
            {
                commandList.ScrollIntoView(commandList.SelectedItem);
            }
        }

        #endregion
    }
}
