/*
 * Wraps one ChromiumWebBrowser tab for binding: back, forward and reload commands whose
 * availability combines the browser history, a loaded flag and the CanNavigate switch. Assigning
 * Browser moves five event subscriptions from the old instance to the new one and raises
 * BrowserChanged. Load state comes from LoadingStateChanged and FrameLoadEnd, both passed to the
 * WPF dispatcher so IsLoaded and command refreshes run on the UI thread. Raise methods are called
 * from outside to forward mouse, keyboard, tab, upload and download events to subscribers, and
 * download events also maintain DownloadRequests keyed by Id. Dispose detaches the browser and
 * sets IsDisposed.
 */
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using CefSharp;
using CefSharp.Wpf;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cef.MyRecorder.ViewModel
{
    public class BrowserTabViewModel : ViewModelBase, IDisposable
    {
        #region Field

        private string _address;
        private bool _isLoaded;
        private bool _canNavigate;
        private ChromiumWebBrowser _browser;

        #endregion

        #region Constructor

        public BrowserTabViewModel(string address, bool canNavigate = true)
        {
            // The collection and commands are created before Address and CanNavigate are assigned,
            // because the CanNavigate setter calls RaiseCanExecuteChanged on all three commands
            // and would hit null commands otherwise.
            this.DownloadRequests = new ObservableCollection<BrowserTabDownloadRequestViewModel>();

            this.GoBackCommand = new RelayCommand(GoBack, CanGoBack);
            this.GoForwardCommand = new RelayCommand(GoForward, CanGoForward);
            // Reload is enabled only after loading has finished and while navigation is allowed;
            // it does not check Browser itself, since Reload returns early when there is none.
            this.ReloadCommand = new RelayCommand(Reload, () => (this.IsLoaded && this.CanNavigate));

            this.Address = address;
            this.CanNavigate = canNavigate;
        }

        /// <summary>
        /// Dispose(false) skips the detach branch, so finalization here leaves Browser and
        /// IsDisposed untouched.
        /// </summary>
        ~BrowserTabViewModel()
        {
            Dispose(false);
        }

        #endregion

        #region Property

        public string Address
        {
            get { return this._address; }
            set { Set(ref this._address, value); }
        }

        public bool CanNavigate
        {
            get { return this._canNavigate; }
            set
            {
                Set(ref this._canNavigate, value);
                // All three commands read CanNavigate, so each is told to re-query whenever it
                // changes.
                this.GoBackCommand.RaiseCanExecuteChanged();
                this.GoForwardCommand.RaiseCanExecuteChanged();
                this.ReloadCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsLoaded
        {
            get { return this._isLoaded; }
            // Only set from the dispatcher callbacks for loading state and frame load end.
            private set
            {
                Set(ref this._isLoaded, value);
                this.GoBackCommand.RaiseCanExecuteChanged();
                this.GoForwardCommand.RaiseCanExecuteChanged();
                this.ReloadCommand.RaiseCanExecuteChanged();
            }
        }

        public ChromiumWebBrowser Browser
        {
            get { return this._browser; }
            set
            {
                // Assigning the same instance returns early, so handlers are not detached and
                // reattached and BrowserChanged is not raised.
                if (this._browser == value)
                    return;

                // remove old event handler
                if (this._browser != null)
                {
                    // The old browser is unhooked first so it no longer calls into this view model
                    // after being replaced.
                    this._browser.FrameLoadEnd -= this.BrowserFrameLoadEnd;
                    this._browser.LoadingStateChanged -= this.BrowserLoadingStateChanged;
                    this._browser.ConsoleMessage -= this.HandleBrowserConsoleMessage;
                    this._browser.StatusMessage -= this.HandleBrowserStatusMessage;
                    this._browser.LoadError -= this.HandleBrowserLoadError;
                }

                // set new
                Set<ChromiumWebBrowser>(ref this._browser, value, false);

                // register new event handler
                if (this._browser != null)
                {
                    this._browser.FrameLoadEnd += this.BrowserFrameLoadEnd;
                    this._browser.LoadingStateChanged += this.BrowserLoadingStateChanged;
                    this._browser.ConsoleMessage += this.HandleBrowserConsoleMessage;
                    this._browser.StatusMessage += this.HandleBrowserStatusMessage;
                    this._browser.LoadError += this.HandleBrowserLoadError;
                }

                // Set above raises PropertyChanged for Browser without a Messenger broadcast;
                // BrowserChanged follows once handlers are hooked, and is also raised when Browser
                // becomes null.
                RaiseBrowserChanged(EventArgs.Empty);
            }
        }

        public ObservableCollection<BrowserTabDownloadRequestViewModel> DownloadRequests { get; private set; }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Command

        public RelayCommand GoBackCommand { get; private set; }

        public RelayCommand GoForwardCommand { get; private set; }

        public RelayCommand ReloadCommand { get; private set; }

        #endregion

        #region Event

        public event EventHandler<BrowserTabNewTabRequestedEventArgs> NewTabRequested;
        public event EventHandler<BrowserTabDownloadRequestEventArgs> DownloadRequested;
        public event EventHandler<BrowserTabDownloadRequestEventArgs> DownloadProgressed;
        public event EventHandler<BrowserTabUploadRequestEventArgs> RequestingUpload;
        public event EventHandler<BrowserTabUploadRequestEventArgs> UploadRequested;

        public event EventHandler<BrowserTabMouseEventArgs> MouseDown;
        public event EventHandler<BrowserTabMouseEventArgs> MouseUp;
        public event EventHandler<BrowserTabMouseEventArgs> MouseMove;
        public event EventHandler<BrowserTabMouseEventArgs> MouseClick;
        public event EventHandler<BrowserTabMouseEventArgs> MouseDoubleClick;
        public event EventHandler<BrowserTabMouseEventArgs> MouseWheel;
        public event EventHandler<BrowserTabKeyboardEventArgs> KeyPressed;

        public event EventHandler<EventArgs> BrowserMouseCaptureChanged;
        public event EventHandler<EventArgs> BrowserChanged;

        #endregion

        #region Method

        private bool CanGoBack()
        {
            if (this.Browser == null)
                return false;
            // Without a browser this is false; otherwise the CEF history flag must agree with
            // CanNavigate.
            return this.Browser.GetBrowser().CanGoBack && this.CanNavigate;
        }

        public void GoBack()
        {
            if (this.Browser == null)
                return;

            this.Browser.GetBrowser().GoBack();
        }

        private bool CanGoForward()
        {
            if (this.Browser == null)
                return false;
            return this.Browser.GetBrowser().CanGoForward && this.CanNavigate;
        }

        public void GoForward()
        {
            if (this.Browser == null)
                return;

            this.Browser.GetBrowser().GoForward();
        }

        public void Reload()
        {
            if (this.Browser == null)
                return;

            // Reload(false) reloads without ignoring the cache.
            this.Browser.GetBrowser().Reload(false);
        }

        private void BrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // The browser handlers are hooked from the setter, and every IsLoaded change is posted
            // to Application.Current.Dispatcher so its command refreshes run on the UI thread; the
            // end of loading sets IsLoaded true.
            if (!e.IsLoading)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.IsLoaded = true;}));
            }
            else
            {
                // When a load starts, FrameLoadEnd is hooked again because BrowserFrameLoadEnd
                // unhooks itself, so the first frame finished after each new load marks the tab
                // loaded; IsLoaded is cleared until then.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this._browser != null)
                    {
                        this._browser.FrameLoadEnd += this.BrowserFrameLoadEnd;
                    }
                    this.IsLoaded = false;
                }));
            }
        }

        /// <summary>
        /// Any finished frame sets IsLoaded true and then unhooks this handler until the next load
        /// starts.
        /// </summary>
        private void BrowserFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                this.IsLoaded = true;
                if (this._browser != null)
                {
                    this._browser.FrameLoadEnd -= this.BrowserFrameLoadEnd;
                }
            }));
        }

        private void HandleBrowserConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
        }

        private void HandleBrowserStatusMessage(object sender, StatusMessageEventArgs e)
        {
        }

        private void HandleBrowserLoadError(object sender, LoadErrorEventArgs args)
        {
        }

        /// <summary>
        /// Each Raise method copies the event to a local before the null check, so a subscriber
        /// leaving between check and call cannot cause a null invoke.
        /// </summary>
        public void RaiseNewTabRequested(BrowserTabNewTabRequestedEventArgs args)
        {
            var eh = this.NewTabRequested;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseDownloadRequested(BrowserTabDownloadRequestEventArgs args)
        {
            var eh = this.DownloadRequested;
            if (eh != null)
                eh(this, args);

            // Subscribers are told first; then an entry is added only when IsDownloading is true
            // and no entry with the same Id exists, so repeated requests never duplicate one.
            if (args.IsDownloading == true)
            {
                var downloadRequest = this.DownloadRequests.FirstOrDefault(d => d.Id == args.Id);
                if (downloadRequest == null)
                {
                    this.DownloadRequests.Add(new BrowserTabDownloadRequestViewModel(args.Id, args.Url));
                }
            }
        }

        public void RaiseRequestingUpload(BrowserTabUploadRequestEventArgs args)
        {
            var eh = this.RequestingUpload;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseUploadRequested(BrowserTabUploadRequestEventArgs args)
        {
            var eh = this.UploadRequested;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseDownloadProgressed(BrowserTabDownloadRequestEventArgs args)
        {
            // Unlike RaiseDownloadRequested, the tracked entry is updated before subscribers run,
            // so they see the new name and progress; progress for an Id that was never added is
            // still forwarded but not tracked.
            var downloadRequest = this.DownloadRequests.FirstOrDefault(d => d.Id == args.Id);
            if (downloadRequest != null)
            {
                downloadRequest.Name = args.DownloadFilePath;
                downloadRequest.DownloadProgress = args.DownloadProgress;
            }

            var eh = this.DownloadProgressed;
            if (eh != null)
                eh(this, args);
        }

        /// <summary>
        /// The mouse and keyboard Raise methods are plain relays with no state of their own.
        /// </summary>
        public void RaiseMouseDown(BrowserTabMouseEventArgs args)
        {
            var eh = this.MouseDown;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseMouseUp(BrowserTabMouseEventArgs args)
        {
            var eh = this.MouseUp;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseMouseMove(BrowserTabMouseEventArgs args)
        {
            var eh = this.MouseMove;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseMouseClick(BrowserTabMouseEventArgs args)
        {
            var eh = this.MouseClick;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseMouseDoubleClick(BrowserTabMouseEventArgs args)
        {
            var eh = this.MouseDoubleClick;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseMouseWheel(BrowserTabMouseEventArgs args)
        {
            var eh = this.MouseWheel;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseKeyPressed(BrowserTabKeyboardEventArgs args)
        {
            var eh = this.KeyPressed;
            if (eh != null)
                eh(this, args);
        }

        /// <summary>
        /// Lets outside code forward browser mouse capture changes to whoever shows popups over the
        /// tab.
        /// </summary>
        public void RaiseBrowserMouseCaptureChanged(EventArgs args)
        {
            var eh = this.BrowserMouseCaptureChanged;
            if (eh != null)
                eh(this, args);
        }

        public void RaiseBrowserChanged(EventArgs args)
        {
            var eh = this.BrowserChanged;
            if (eh != null)
                eh(this, args);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // SuppressFinalize keeps the finalizer from running once disposal has happened
            // explicitly.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting Browser to null goes through the setter, which unhooks all five handlers
                // and raises BrowserChanged; the browser itself is not disposed here. A second
                // call finds Browser already null and leaves IsDisposed true.
                this.Browser = null;
                this.IsDisposed = true;
            }
        }

        #endregion

    }
}
