// Stand-in for CefSharp, the embedded Chromium browser, which is not rebuilt here: a rendered
// frame held in a shared memory section.
using System;
using CefSharp.Internals;

namespace CefSharp.Wpf.Rendering
{
    public class InteropBitmapInfo : BitmapInfo
    {
        public IntPtr FileMappingHandle { get; set; }
    }
}
