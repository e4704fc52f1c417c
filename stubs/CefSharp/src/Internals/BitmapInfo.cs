// Stand-in for CefSharp, the embedded Chromium browser, which is not rebuilt here: the description
// of a rendered frame and the Windows key messages the host takes.
namespace CefSharp.Internals
{
    public abstract class BitmapInfo
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public int BytesPerPixel { get; set; }
    }

    public enum WM
    {
        KEYDOWN = 0x0100,
        KEYUP = 0x0101,
        CHAR = 0x0102
    }
}
