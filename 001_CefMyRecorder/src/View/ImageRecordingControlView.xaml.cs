using System.Windows.Controls;

namespace Cef.MyRecorder.View
{
    public partial class ImageRecordingControlView : UserControl
    {
        #region Constructor

        /// <summary>
        /// This view's content comes entirely from its XAML. Its DataContext is an
        /// ImageRecordingControlViewModel set by the hosting window.
        /// </summary>
        public ImageRecordingControlView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
