using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Cef.MyRecorder.View
{
    public partial class ImageRecordingControlView : UserControl
    {
        #region Constructor

        /// <summary>
        /// Its DataContext is an ImageRecordingControlViewModel set by the hosting window. The
        /// region gets its corner thumbs once; Loaded comes again each time the popup opens.
        /// </summary>
        public ImageRecordingControlView()
        {
            InitializeComponent();
            this.Loaded += (s, a) =>
            {
                var layer = AdornerLayer.GetAdornerLayer(this.regionThumb);
                if (layer.GetAdorners(this.regionThumb) == null)
                    layer.Add(new ResizingAdorner(this.regionThumb));
            };
        }

        #endregion

        #region Event

        /// <summary>
        /// Moves the region with the mouse; the TwoWay bindings pass the place on to ImageX and ImageY.
        /// </summary>
        private void RegionThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Canvas.SetLeft(this.regionThumb, Canvas.GetLeft(this.regionThumb) + e.HorizontalChange);
            Canvas.SetTop(this.regionThumb, Canvas.GetTop(this.regionThumb) + e.VerticalChange);
        }

        #endregion
    }
}
