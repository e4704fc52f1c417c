// Stand-in for CefSharp, the embedded Chromium browser, which is not rebuilt here: the control
// shows an empty image, fetches no page and runs no script, and drops the input sent to its host.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CefSharp.Internals;

namespace CefSharp.Wpf
{
    public interface IWpfWebBrowser : IWebBrowser
    {
    }

    public class RenderingEventArgs : EventArgs
    {
        public RenderingEventArgs(BitmapInfo bitmapInfo)
        {
            BitmapInfo = bitmapInfo;
        }

        public BitmapInfo BitmapInfo { get; private set; }
    }

    public class ChromiumWebBrowser : ContentControl, IWpfWebBrowser, IDisposable
    {
        /// <summary>
        /// A new address loads its page, as Load does.
        /// </summary>
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).Load((string)e.NewValue)));

        private readonly StandInBrowser _browser;

        public ChromiumWebBrowser()
        {
            Content = new Image();
            _browser = new StandInBrowser(this);
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public bool IsLoading { get; private set; }

        public bool IsDisposed { get; private set; }

        public IDialogHandler DialogHandler { get; set; }

        public IDownloadHandler DownloadHandler { get; set; }

        public IKeyboardHandler KeyboardHandler { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<StatusMessageEventArgs> StatusMessage;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<RenderingEventArgs> Rendering;

        /// <summary>
        /// Takes the address and then, as a finished load would, raises the start of loading, the
        /// end of the main frame and the end of loading, after the caller has hooked its handlers.
        /// </summary>
        public void Load(string url)
        {
            // A new address comes back here through its property's change.
            if (Address != url)
            {
                Address = url;
                return;
            }

            IsLoading = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
                IsLoading = false;
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
                LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
            }));
        }

        public void Reload(bool ignoreCache)
        {
            Load(Address);
        }

        public IBrowser GetBrowser()
        {
            return _browser;
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No script engine: the Chromium browser is not part of this build." });
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// The page area takes the mouse over its whole size, as the browser's surface does.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new Rect(RenderSize).Contains(hitTestParameters.HitPoint) ? new PointHitTestResult(this, hitTestParameters.HitPoint) : null;
        }

        /// <summary>
        /// The browser behind the control: it keeps no history and its host drops mouse and key
        /// input, as there is no page to receive them.
        /// </summary>
        private class StandInBrowser : IBrowser, IBrowserHost
        {
            private readonly ChromiumWebBrowser _control;

            public StandInBrowser(ChromiumWebBrowser control)
            {
                _control = control;
            }

            public bool CanGoBack => false;

            public bool CanGoForward => false;

            public void GoBack()
            {
            }

            public void GoForward()
            {
            }

            public void Reload(bool ignoreCache)
            {
                _control.Reload(ignoreCache);
            }

            public IBrowserHost GetHost()
            {
                return this;
            }

            public void SendMouseClickEvent(int x, int y, MouseButtonType mouseButtonType, bool mouseUp, int clickCount, CefEventFlags modifiers)
            {
            }

            public void SendMouseMoveEvent(int x, int y, bool mouseLeave, CefEventFlags modifiers)
            {
            }

            public void SendMouseWheelEvent(int x, int y, int deltaX, int deltaY, CefEventFlags modifiers)
            {
            }

            public void SendKeyEvent(int message, int wParam, int lParam)
            {
            }
        }
    }
}
