/*
 * Passes an upload path, filled by RequestingUpload listeners or set to the picked file.
 */
using System;

namespace Cef.MyRecorder.View
{
    public class BrowserTabUploadRequestEventArgs : EventArgs
    {
        public string UploadFilePath { get; set; }
    }
}
