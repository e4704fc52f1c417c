using System;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// The image command chosen in the image recording control, with its captured region.
    /// </summary>
    public class ImageRecordingControlEventArgs : EventArgs
    {
        public ImageCommandKind Mode { get; set; }
        public string TypedValue { get; set; }
        public string TypedComment { get; set; }
        public string Image { get; set; }
        public float ConfidenceLevel { get; set; }
        public double ImageX { get; set; }
        public double ImageY { get; set; }
        public double ImageWidth { get; set; }
        public double ImageHeight { get; set; }
    }
}
