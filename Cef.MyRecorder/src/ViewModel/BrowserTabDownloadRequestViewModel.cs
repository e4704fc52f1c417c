/*
 * Holds one download request for binding: an id, a URL, a display name and a progress value. Each
 * setter goes through MvvmLight's Set, which raises a change notification only when the new value
 * differs from the old one.
 */
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    public class BrowserTabDownloadRequestViewModel : ViewModelBase
    {
        /// <summary>
        /// Only Id and Url are set here, so Name starts as null and DownloadProgress as 0 until
        /// they are assigned.
        /// </summary>
        public BrowserTabDownloadRequestViewModel(int id, string url)
        {
            Id = id;
            Url = url;
        }

        public int Id
        {
            get { return _id; }
            set { Set(ref _id, value); }
        }

        public string Name
        {
            get { return _name;  }
            set { Set(ref _name, value); }
        }

        public string Url
        {
            get { return _url; }
            set { Set(ref _url, value); }
        }

        public int DownloadProgress
        {
            get { return _downloadProgress; }
            set { Set(ref _downloadProgress, value); }
        }

        int _id;
        string _url;
        string _name;
        int _downloadProgress;
    }
}
