/*
 * Handles browser downloads. The first update for a URL is offered to DownloadRequested listeners,
 * which may cancel it, and later updates are forwarded as DownloadProgressed. The file name chosen
 * for each URL is kept in a concurrent map that OnBeforeDownload also reads, so a URL seen before
 * reuses its stored name. At 100 percent the file is moved into the configured download directory
 * after a short, cancellable delay on a worker task.
 */
using Cef.MyRecorder.Service;
using CefSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Cef.MyRecorder.View
{
    public class BrowserTabDownloadHandler : IDownloadHandler
    {
        /// <summary>
        /// Maps a download URL to the file name or path used for it; entries stay for the handler's
        /// lifetime.
        /// </summary>
        private ConcurrentDictionary<string, string> _downloadRequestMapper;
        /// <summary>
        /// Holds the pending move per URL; it is a plain Dictionary, so every access goes through
        /// syncRoot, including from the move tasks.
        /// </summary>
        private Dictionary<string, CancellationTokenSource> _downloadRequestCancellation;

        public BrowserTabDownloadHandler()
        {
            _downloadRequestMapper = new ConcurrentDictionary<string, string>();
            _downloadRequestCancellation = new Dictionary<string, CancellationTokenSource>();
        }

        /// <summary>
        /// Guards _downloadRequestCancellation and the check-then-write on the map in
        /// OnBeforeDownload.
        /// </summary>
        private readonly object syncRoot = new object();

        public void OnBeforeDownload(IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // With a disposed callback nothing is done, and the download is not continued here.
            if (!callback.IsDisposed)
            {
                lock (syncRoot)
                {
                    if (_downloadRequestMapper.ContainsKey(downloadItem.Url))
                    {
                        // A blank stored entry takes the browser's suggested name; a filled one
                        // overrides the suggestion, so the download is saved under the stored
                        // name.
                        if (string.IsNullOrWhiteSpace(_downloadRequestMapper[downloadItem.Url]))
                        {
                            _downloadRequestMapper[downloadItem.Url] = (downloadItem.SuggestedFileName);
                        }
                        else
                        {
                            downloadItem.SuggestedFileName = _downloadRequestMapper[downloadItem.Url];
                        }
                    }
                }

                // Continue's false means no save dialog is shown; using disposes the callback once
                // it has been answered.
                using (callback)
                {
                    callback.Continue(downloadItem.SuggestedFileName, false);
                }
            }
        }

        public void OnDownloadUpdated(IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            if (string.IsNullOrWhiteSpace(downloadItem.SuggestedFileName))
            {
                var url = new Uri(downloadItem.Url);
                downloadItem.SuggestedFileName = Path.GetFileName(url.LocalPath);
            }

            var args = new BrowserTabDownloadRequestEventArgs()
            {
                Id = downloadItem.Id,
                Url = downloadItem.Url,
                DownloadFilePath = downloadItem.SuggestedFileName,
                DownloadProgress = downloadItem.PercentComplete,
                IsDownloading = true
            };

            // Progress 0 (or below 0 when the total size is unknown) marks a new download; the
            // first update for a URL registers it and asks listeners whether to go on.
            if (downloadItem.PercentComplete <= 0)
            {
                // TryAdd registers the URL before listeners run, so DownloadRequested fires once
                // per URL even if several zero-progress updates follow.
                if (!_downloadRequestMapper.ContainsKey(downloadItem.Url))
                {
                    _downloadRequestMapper.TryAdd(downloadItem.Url, downloadItem.SuggestedFileName);
                    RaiseDownloadRequested(args);
                    // A listener sets IsDownloading to false to cancel; the URL stays in the map
                    // either way.
                    if (!args.IsDownloading)
                        callback.Cancel();
                }
                else if (!string.IsNullOrWhiteSpace(args.DownloadFilePath))
                {
                    // Later zero-progress updates for a known URL refresh the stored name, unless
                    // it is blank.
                    _downloadRequestMapper[downloadItem.Url] = args.DownloadFilePath;
                }
            }
            else if (_downloadRequestMapper.ContainsKey(downloadItem.Url))
            {
                // The stored name wins over this update's name, so progress events and the move
                // use the name fixed earlier.
                if (!string.IsNullOrWhiteSpace(_downloadRequestMapper[downloadItem.Url]))
                {
                    args.DownloadFilePath = _downloadRequestMapper[downloadItem.Url];
                }

                RaiseDownloadProgressed(args);

                // Only an exact 100 triggers the move; unknown-size downloads never reach it here.
                if (downloadItem.PercentComplete == 100)
                {
                    // The target keeps only the file name.
                    string destPath = Path.Combine(ServiceLocator.ApplicationConfigurationService.GetDownloadDirectory(true), Path.GetFileName(args.DownloadFilePath));

                    // A file already at the target path is left where it is.
                    if (destPath != args.DownloadFilePath)
                    {
                        // Each later update at 100 percent cancels the pending move and schedules
                        // a new one, so only the latest runs. The map is shared with the moves,
                        // which run on worker threads.
                        CancellationToken token;
                        lock (syncRoot)
                        {
                            if (_downloadRequestCancellation.ContainsKey(downloadItem.Url))
                            {
                                _downloadRequestCancellation[args.Url].Cancel();
                                _downloadRequestCancellation.Remove(args.Url);
                            }

                            _downloadRequestCancellation.Add(downloadItem.Url, new CancellationTokenSource());
                            token = _downloadRequestCancellation[args.Url].Token;
                        }
                        // The 500 ms delay gives the browser time to release the file before it is
                        // moved; a cancelled delay moves nothing.
                        var task = Task.Delay(500, token).ContinueWith((o) =>
                        {
                            // Runs only after an uncancelled delay; a source already moved or
                            // absent ends the task quietly.
                            if (!File.Exists(args.DownloadFilePath)) return;
                            try
                            {
                                // An existing file at the target is replaced.
                                if (File.Exists(destPath)) File.Delete(destPath);
                                File.Move(args.DownloadFilePath, destPath);
                                // The token entry is dropped only after a successful move; on
                                // failure it stays until the next 100 percent update replaces it.
                                lock (syncRoot) _downloadRequestCancellation.Remove(args.Url);
                            }
                            catch (Exception ex)
                            {
                                //  Prob the file is locked by the browser; a later update at 100
                                //  percent, if any, tries again
                                ServiceLocator.LoggingService.Error(ex);
                            }

                        }, TaskContinuationOptions.OnlyOnRanToCompletion);
                    }
                }
            }
        }

        private void RaiseDownloadRequested(BrowserTabDownloadRequestEventArgs args)
        {
            var handler = DownloadRequested;
            if (handler != null) handler(this, args);
        }

        private void RaiseDownloadProgressed(BrowserTabDownloadRequestEventArgs args)
        {
            var handler = DownloadProgressed;
            if (handler != null) handler(this, args);
        }

        public event EventHandler<BrowserTabDownloadRequestEventArgs> DownloadRequested;
        public event EventHandler<BrowserTabDownloadRequestEventArgs> DownloadProgressed;
    }
}
