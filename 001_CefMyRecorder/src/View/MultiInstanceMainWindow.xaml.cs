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
    }
}
