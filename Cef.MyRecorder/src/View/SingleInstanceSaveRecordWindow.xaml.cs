using System.Windows;
using MahApps.Metro.Controls;

namespace Cef.MyRecorder.View
{
    public partial class SingleInstanceSaveRecordWindow : MetroWindow
    {
        #region Constructor

        /// <summary>
        /// The name box starts with the given name. Don't save (IsCancel) ends the dialog with false.
        /// </summary>
        public SingleInstanceSaveRecordWindow(string name)
        {
            InitializeComponent();

            this.fileNameText.Text = name;
            this.fileNameText.SelectAll();
        }

        #endregion

        #region Property

        /// <summary>
        /// The name typed by the user, set when Save is pressed.
        /// </summary>
        public string FileName { get; private set; }

        #endregion

        #region Event

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.FileName = this.fileNameText.Text;
            this.DialogResult = true;
        }

        #endregion
    }
}
