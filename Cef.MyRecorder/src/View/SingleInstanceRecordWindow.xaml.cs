/*
 * Code-behind for a recording window that adds view-only behaviour on top of its bound view model.
 * Presses on bare Grid background bound to SingleInstanceRecordViewModel drag the window or switch
 * it between normal and maximized. Collapsing the command expander saves the pane width and closes
 * its column, and expanding opens it again. Other handlers keep the selected command visible,
 * re-apply imageRecPopup's topmost state when browser mouse capture changes, and finish inline
 * renaming of records.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cef.MyRecorder.Control;
using Cef.MyRecorder.ViewModel;
using MahApps.Metro.Controls;

namespace Cef.MyRecorder.View
{
    public partial class SingleInstanceRecordWindow : MetroWindow
    {
        #region Field

        /// <summary>
        /// Command pane width saved on collapse; null until the first collapse, so an expand before
        /// that leaves the column width unchanged.
        /// </summary>
        private double? lastExpanderWidth;

        private SingleInstanceRecordViewModel vm;

        #endregion

        #region Constructor

        public SingleInstanceRecordWindow()
        {
            InitializeComponent();
            // Only while imageRecPopup is open, its topmost state is switched off and back on each
            // time the browser's mouse capture changes, so the state is applied again rather than
            // left as it was.
            this.browserTabCtl.BrowserMouseCaptureChanged += (s, a) =>
            {
                if (this.imageRecPopup.IsOpen)
                {
                    this.imageRecPopup.SetTopmostState(false);
                    this.imageRecPopup.SetTopmostState(true);
                }
            };
        }

        #endregion

        #region Event

        private void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as FrameworkElement;
            // Only presses that land directly on a Grid bound to the window view model count;
            // presses on controls or elements with another data context are ignored.
            if (!(source is Grid) || !(source.DataContext is SingleInstanceRecordViewModel))
                return;

            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove needs the left button held down, so presses with other buttons are
                // ignored.
                this.DragMove();
            }
        }

        private void MetroWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as FrameworkElement;
            if (!(source is Grid) || !(source.DataContext is SingleInstanceRecordViewModel))
                return;

            // A Minimized window is left as it is; only Normal and Maximized swap.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
        }

        private void CommandList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (commandList.SelectedItem != null)
            {
                commandList.ScrollIntoView(commandList.SelectedItem);
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.lastExpanderWidth = commandPane.ActualWidth;
            // Auto width with MaxWidth 0 shrinks the column to nothing; Expander_Expanded must
            // lift MaxWidth again or the column stays closed.
            this.lastColumnDef.Width = new GridLength(0, GridUnitType.Auto);
            this.lastColumnDef.MaxWidth = 0;
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (this.lastExpanderWidth.HasValue)
                this.lastColumnDef.Width = new GridLength(this.lastExpanderWidth.Value);
            this.lastColumnDef.MaxWidth = Double.PositiveInfinity;
        }

        /// <summary>
        /// The cast assumes this is attached to a ListBoxItem; focusing anything inside an item,
        /// such as its rename box, selects that item.
        /// </summary>
        private void AvailableRecord_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ((ListBoxItem)sender).IsSelected = true;
        }

        private void Text_Edit_Part_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt != null)
            {
                if (string.IsNullOrWhiteSpace(txt.SelectedText))
                    txt.SelectAll();
            }

            // Marked handled whether or not the sender is a TextBox, so the double-click is not
            // processed further.
            e.Handled = true;
        }

        private void Text_Edit_Part_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt == null) return;

            var rec = txt.DataContext as RecordViewModel;
            if (rec != null)
            {
                // A blank name falls back to the file name from RecordFilePath, so
                // "C:\rec\demo.json" gives "demo"; rename mode ends in either case.
                if (string.IsNullOrWhiteSpace(rec.RecordFileName))
                    rec.RecordFileName = Path.GetFileNameWithoutExtension(rec.RecordFilePath);

                rec.IsRenaming = false;
            }
        }

        #endregion
    }
}
