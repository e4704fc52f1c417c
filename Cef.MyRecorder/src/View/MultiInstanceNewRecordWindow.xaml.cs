using System.Windows;
using MahApps.Metro.Controls;

namespace Cef.MyRecorder.View
{
    public partial class MultiInstanceNewRecordWindow : MetroWindow
    {
        #region Constructor

        public MultiInstanceNewRecordWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Event

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // OK is enabled only while the view model reports no error for Filepath and Address.
            this.DialogResult = true;
        }

        #endregion
    }
}
