using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Cef.MyRecorder.View;
using Cef.MyRecorder.ViewModel;
using CefSharp.Wpf;

namespace Cef.MyRecorder.Control
{
    /// <summary>
    /// Shows the BrowserTabs of its record view model, one ChromiumWebBrowser per tab, and passes
    /// each browser's handler and mouse events on to its BrowserTabViewModel.
    /// </summary>
    public class BrowserTabControl : TabControl
    {
        #region Constructor

        public BrowserTabControl()
        {
            this.DisplayMemberPath = "Address";
            this.SetBinding(ItemsSourceProperty, new Binding("BrowserTabs"));
            this.SetBinding(SelectedItemProperty, new Binding("SelectedBrowserTab"));
        }

        #endregion

        #region Event

        public event EventHandler BrowserMouseCaptureChanged;

        #endregion

        #region Method

        /// <summary>
        /// Each tab gets its browser once, when its tab item is made.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var tab = item as BrowserTabViewModel;
            if (tab == null)
                return;

            // The tab's address follows the page the browser shows.
            var browser = new ChromiumWebBrowser();
            browser.SetBinding(ChromiumWebBrowser.AddressProperty, new Binding("Address") { Source = tab, Mode = BindingMode.TwoWay });

            // The handlers are called on the browser's own threads; their events reach the view
            // model on the UI thread.
            var dialogHandler = new BrowserTabDialogHandler();
            dialogHandler.RequestingUpload += (s, a) => Dispatcher.Invoke(() => tab.RaiseRequestingUpload(a));
            dialogHandler.UploadRequested += (s, a) => Dispatcher.Invoke(() => tab.RaiseUploadRequested(a));
            var downloadHandler = new BrowserTabDownloadHandler();
            downloadHandler.DownloadRequested += (s, a) => Dispatcher.Invoke(() => tab.RaiseDownloadRequested(a));
            downloadHandler.DownloadProgressed += (s, a) => Dispatcher.Invoke(() => tab.RaiseDownloadProgressed(a));
            var keyboardHandler = new BrowserTabKeyboardHandler();
            keyboardHandler.KeyPressed += (s, a) => Dispatcher.Invoke(() => tab.RaiseKeyPressed(a));
            var lifespanHandler = new BrowserTabLifespanHandler();
            lifespanHandler.NewTabRequested += (s, a) => Dispatcher.Invoke(() => tab.RaiseNewTabRequested(a));

            browser.DialogHandler = dialogHandler;
            browser.DownloadHandler = downloadHandler;
            browser.KeyboardHandler = keyboardHandler;
            browser.LifeSpanHandler = lifespanHandler;
            browser.MenuHandler = new BrowserTabMenuHandler();

            // Preview events, as the browser marks the mouse events it handles itself.
            browser.PreviewMouseDown += (s, a) => tab.RaiseMouseDown(new BrowserTabMouseEventArgs { Position = a.GetPosition(browser), Button = (int)a.ChangedButton });
            browser.PreviewMouseUp += (s, a) => tab.RaiseMouseUp(new BrowserTabMouseEventArgs { Position = a.GetPosition(browser), Button = (int)a.ChangedButton });
            browser.PreviewMouseMove += (s, a) => tab.RaiseMouseMove(new BrowserTabMouseEventArgs { Position = a.GetPosition(browser) });
            browser.PreviewMouseDoubleClick += (s, a) => tab.RaiseMouseDoubleClick(new BrowserTabMouseEventArgs { Position = a.GetPosition(browser), Button = (int)a.ChangedButton });
            browser.PreviewMouseWheel += (s, a) => tab.RaiseMouseWheel(new BrowserTabMouseEventArgs { Position = a.GetPosition(browser), Delta = a.Delta });
            browser.IsMouseCapturedChanged += (s, a) =>
            {
                tab.RaiseBrowserMouseCaptureChanged(EventArgs.Empty);
                BrowserMouseCaptureChanged?.Invoke(this, EventArgs.Empty);
            };

            tab.Browser = browser;
            ((TabItem)element).Content = browser;
        }

        /// <summary>
        /// A removed tab's browser is disposed with it.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            ((((TabItem)element).Content) as ChromiumWebBrowser)?.Dispose();

            base.ClearContainerForItemOverride(element, item);
        }

        #endregion
    }
}
