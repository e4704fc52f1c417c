/*
 * Answers the browser's file-chooser requests for uploads. It first asks RequestingUpload
 * listeners for a path, and a path they supply goes straight to the page. Otherwise a WPF
 * open-file dialog is shown, and a chosen path is passed to the browser and then announced through
 * UploadRequested.
 */
using CefSharp;
using Microsoft.Win32;
using System;
using System.Windows;

namespace Cef.MyRecorder.View
{
    public class BrowserTabDialogHandler : IDialogHandler
    {
        public bool OnFileDialog(IWebBrowser browserControl, IBrowser browser, CefFileDialogMode mode, string title, string defaultFilePath, System.Collections.Generic.List<string> acceptFilters, int selectedAcceptFilter, IFileDialogCallback callback)
        {
            // Listeners fill UploadFilePath on these args to answer without a dialog; a null,
            // empty or whitespace path falls through to the picker.
            var args = new BrowserTabUploadRequestEventArgs();
            RaiseRequestingUpload(args);

            if (!String.IsNullOrWhiteSpace(args.UploadFilePath))
            {
                callback.Continue(selectedAcceptFilter, new System.Collections.Generic.List<string>() { args.UploadFilePath });
            }
            else
            {
                var dialog = new OpenFileDialog();
                // The page's accept filters are ignored: the picker offers every file, and
                // selectedAcceptFilter is handed back unchanged.
                dialog.Filter = "All files (*.*)|*.*";

                if (dialog.ShowDialog() == true)
                {
                    callback.Continue(selectedAcceptFilter, new System.Collections.Generic.List<string>() { dialog.FileName });
                    // Raised only for paths picked in the dialog, after the browser has received
                    // them; paths supplied through RequestingUpload are not announced again.
                    RaiseUploadRequested(new BrowserTabUploadRequestEventArgs() { UploadFilePath = dialog.FileName });
                }
                else
                {
                    // An empty list of paths cancels the page's file request.
                    callback.Continue(selectedAcceptFilter, new System.Collections.Generic.List<string>());
                }
            }
            // Always returns true, so the browser never shows its own dialog; a cancelled picker
            // cancels the callback.
            return true;
        }

        /// <summary>
        /// Listeners run synchronously, so any path they set is in args when OnFileDialog reads it.
        /// </summary>
        protected void RaiseRequestingUpload(BrowserTabUploadRequestEventArgs args)
        {
            var handler = RequestingUpload;
            if (handler != null) handler(this, args);
        }

        protected void RaiseUploadRequested(BrowserTabUploadRequestEventArgs args)
        {
            var handler = UploadRequested;
            if (handler != null) handler(this, args);
        }

        public event EventHandler<BrowserTabUploadRequestEventArgs> RequestingUpload;
        public event EventHandler<BrowserTabUploadRequestEventArgs> UploadRequested;
    }
}
