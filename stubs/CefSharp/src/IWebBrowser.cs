// Stand-in for CefSharp, the embedded Chromium browser, which is not rebuilt here: the browser
// and its host accept navigation and input but have no page and no script engine.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser
    {
        string Address { get; }

        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        void Load(string url);

        void Reload(bool ignoreCache);

        IBrowser GetBrowser();

        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public interface IBrowser
    {
        bool CanGoBack { get; }

        bool CanGoForward { get; }

        void GoBack();

        void GoForward();

        void Reload(bool ignoreCache);

        IBrowserHost GetHost();
    }

    public interface IBrowserHost
    {
        void SendMouseClickEvent(int x, int y, MouseButtonType mouseButtonType, bool mouseUp, int clickCount, CefEventFlags modifiers);

        void SendMouseMoveEvent(int x, int y, bool mouseLeave, CefEventFlags modifiers);

        void SendMouseWheelEvent(int x, int y, int deltaX, int deltaY, CefEventFlags modifiers);

        void SendKeyEvent(int message, int wParam, int lParam);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }

    public enum MouseButtonType
    {
        Left,
        Middle,
        Right
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; private set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
    }

    public class StatusMessageEventArgs : EventArgs
    {
    }

    public class LoadErrorEventArgs : EventArgs
    {
    }
}
