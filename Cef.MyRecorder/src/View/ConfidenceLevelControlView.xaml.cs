using System.Windows.Controls;

namespace Cef.MyRecorder.View
{
    public partial class ConfidenceLevelControlView : UserControl
    {
        #region Constructor

        /// <summary>
        /// This view's content comes entirely from its XAML. Its DataContext is a
        /// ConfidenceLevelControlViewModel set by the hosting window.
        /// </summary>
        public ConfidenceLevelControlView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
