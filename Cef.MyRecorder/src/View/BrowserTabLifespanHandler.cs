/*
 * Blocks popup windows and turns each popup request into a NewTabRequested event carrying the
 * target URL; the other lifespan callbacks keep the default behaviour.
 */
using CefSharp;
using System;

namespace Cef.MyRecorder.View
{
    public class BrowserTabLifespanHandler : ILifeSpanHandler
    {
        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // Returning false lets the browser close normally.
            return false;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // Returning true cancels the popup, so newBrowser stays null; listeners decide whether
            // to open the address elsewhere.
            newBrowser = null;
            RaiseNewTabRequested(new BrowserTabNewTabRequestedEventArgs { Address = targetUrl });
            return true;
        }

        public void RaiseNewTabRequested(BrowserTabNewTabRequestedEventArgs args)
        {
            var handler = NewTabRequested;
            if (handler != null) handler(this, args);
        }

        public event EventHandler<BrowserTabNewTabRequestedEventArgs> NewTabRequested;
    }
}
