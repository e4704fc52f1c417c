/*
 * Code-behind for a user control that does nothing beyond loading its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Cef.MyRecorder.View
{
    public partial class UserMovementControlView : UserControl
    {
        #region Constructor

        public UserMovementControlView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
