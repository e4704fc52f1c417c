namespace Cef.Replay.Imaging
{
    /// <summary>
    /// One placement of the reference image in the source image: its top-left corner, its size and
    /// the score of that placement.
    /// </summary>
    public class ImageDetectionMatch
    {
        public float Similarity { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
