/*
 * Carries one download's state from BrowserTabDownloadHandler to listeners; setting IsDownloading
 * to false cancels a new download.
 */
using System;

namespace Cef.MyRecorder.View
{
    public class BrowserTabDownloadRequestEventArgs : EventArgs
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string DownloadFilePath { get; set; }
        public int DownloadProgress { get; set; }
        public bool IsDownloading { get; set; }
    }
}
