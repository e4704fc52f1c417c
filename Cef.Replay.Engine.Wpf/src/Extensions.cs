/*
 * Screenshots a CefSharp WPF browser to PNG files, reads and restores browser and window sizes,
 * and feeds synthetic mouse and keyboard input to a browser host. The screenshot methods run on a
 * pool thread and reach the control only through Application.Current.Dispatcher.Invoke. A
 * visible-page shot renders the control's Image content through a VisualBrush. A full-page shot
 * measures the document with script, enlarges the control, and writes the bitmap CEF delivers in a
 * Rendering event. Typing turns Windows virtual key codes into characters through
 * KeyCodeExtensions, whose IsChar decides whether a WM_CHAR message follows the key-down.
 */
using Cef.Replay.Imaging;
using CefSharp;
using CefSharp.Internals;
using CefSharp.Wpf;
using CefSharp.Wpf.Rendering;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Cef.Replay.Model;

namespace Cef.Replay.Engine.Wpf
{
    /// <summary>
    /// Extension methods on IWpfWebBrowser and IBrowserHost; the browser ones act only when the
    /// instance is a ChromiumWebBrowser.
    /// </summary>
    public static class WebBrowserExtensions
    {        
        /// <summary>
        /// A relative name is placed in the user's temp folder, and ".png" is added unless the name
        /// already contains it anywhere: "shot" becomes "&lt;temp&gt;\shot.png", while "a.png.bak"
        /// is kept as it is.
        /// </summary>
        static string BuildScreenshotName(string screenshotName)
        {
            var outputFileName = screenshotName;
            if (Path.IsPathRooted(screenshotName) == false)
                outputFileName = Path.Combine(Path.GetTempPath(), screenshotName);
            if (outputFileName.IndexOf(".png") == -1)
                outputFileName += ".png";
            return outputFileName;
        }

        public static Task<string> TakeVisiblePageScreenshotAsync(this IWpfWebBrowser browser, string screenshotName)
        {
            // The body runs on a pool thread, so each touch of the control is marshalled to the UI
            // thread with Dispatcher.Invoke.
            return Task<string>.Factory.StartNew(() =>
            {
                var chromium = browser as ChromiumWebBrowser;
                if (chromium == null || chromium.IsDisposed)
                    return null;

                Image content = null;
                double actualHeight = 0;
                double actualWidth = 0;

                // The control's Content is cast to Image, so other content throws here; the render
                // size is copied out for use off the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    content = (Image)chromium.Content;
                    actualHeight = content.RenderSize.Height;
                    actualWidth = content.RenderSize.Width;
                });

                if (content == null)
                    return null;

                var outputFilePath = BuildScreenshotName(screenshotName);

                // An existing file of that name is deleted first, so a stale image is not left
                // behind when nothing new is written.
                if (File.Exists(outputFilePath))
                    File.Delete(outputFilePath);

                // With a zoom of 1 the bitmap matches the render size; a larger zoom would enlarge
                // the image through the ScaleTransform below.
                var zoom = 1d;
                var renderHeight = actualHeight * zoom;
                var renderWidth = actualWidth * zoom;

                // When either size is zero nothing is written, and the path is still returned.
                if (renderHeight > 0 && renderWidth > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Sizes are truncated to whole pixels, and the bitmap uses 96 DPI, so one
                        // device-independent unit gives one pixel.
                        var bmp = new RenderTargetBitmap(
                           (int)renderWidth,
                           (int)renderHeight, // Height
                           96,  // DpiX
                           96,  // DpiY
                           PixelFormats.Pbgra32);

                        var dv = new DrawingVisual();

                        var brush = new VisualBrush(content);
                        
                        using (var ctx = dv.RenderOpen())
                        {
                            ctx.PushTransform(new ScaleTransform(zoom, zoom));
                            // The window background is drawn under the brush so transparent parts
                            // of the page come out in that colour rather than transparent.
                            ctx.DrawRectangle(SystemColors.WindowBrush, null, new Rect(new Point(0, 0), new Point(actualWidth, actualHeight)));
                            ctx.DrawRectangle(brush, null, new Rect(new Point(0, 0), new Point(actualWidth, actualHeight)));
                        }

                        bmp.Render(dv);

                        // Encoding happens inside the same Invoke because the RenderTargetBitmap
                        // belongs to the UI thread.
                        using (var fs = File.Create(outputFilePath))
                        {
                            var encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bmp));
                            encoder.Save(fs);
                        }

                    });
                }

                return outputFilePath;
            });
        }

        /// <summary>
        /// Copies the frame CEF wrote into its shared memory section straight into a PNG; a null
        /// info writes nothing.
        /// </summary>
        static void GenerateFullPageBitmap(InteropBitmapInfo cefBitmapInfo, string outputFilePath)
        {
            if (cefBitmapInfo == null)
                return;

            // Bytes per row, for example 1200 pixels at 4 bytes each gives a stride of 4800.
            var stride = cefBitmapInfo.Width * cefBitmapInfo.BytesPerPixel;

            // The section is read from offset 0 as Bgra32 with the width, height and stride given
            // by CEF.
            BitmapSource bitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromMemorySection(cefBitmapInfo.FileMappingHandle, cefBitmapInfo.Width, cefBitmapInfo.Height, PixelFormats.Bgra32, stride, 0);

            using (var fileStream = new System.IO.FileStream(outputFilePath, System.IO.FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(fileStream);
            }
        }

        public static Task<string> TakeFullPageScreenshotAsync(this IWpfWebBrowser browser, string screenshotName)
        {
            return Task<string>.Factory.StartNew(() =>
            {
                var chromium = browser as ChromiumWebBrowser;
                if (chromium == null || chromium.IsDisposed)
                    return null;

                var outputFilePath = BuildScreenshotName(screenshotName);

                if (File.Exists(outputFilePath))
                    File.Delete(outputFilePath);

                var actualWidth = 0;
                var actualHeight = 0;
                var width = 0;
                var height = 0;

                var isLoading = false;
                var isLoaded = false;

                // The control size and the document size are read in a single UI-thread call.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    isLoading = chromium.IsLoading;
                    isLoaded = chromium.IsLoaded;

                    var content = (Image)chromium.Content;
                    actualWidth = (int)content.RenderSize.Width;
                    actualHeight = (int)content.RenderSize.Height;

                    // The page size is the larger of the scroll and offset size of the body, or of
                    // the root element when there is no body.
                    var widthTask = chromium.EvaluateScriptAsync("(function() { var doc = (document.body || document.documentElement); return Math.max( doc.scrollWidth, doc.offsetWidth); })();");
                    widthTask.Wait();

                    var heightTask = chromium.EvaluateScriptAsync("(function() { var doc = (document.body || document.documentElement); return Math.max( doc.scrollHeight, doc.offsetHeight); })();");
                    heightTask.Wait();

                    // Both results are converted to int; when either is zero and the width script
                    // reported a message, that message is raised as an exception.
                    width = Convert.ToInt32(widthTask.Result.Result);
                    height = Convert.ToInt32(heightTask.Result.Result);

                    if ((width == 0 || height == 0) && !string.IsNullOrWhiteSpace(widthTask.Result.Message))
                    {
                        throw new InvalidOperationException(widthTask.Result.Message);
                    }

                });

                // A page that already fits the control needs no resize, so no new frame comes:
                // the visible page is then the whole page.
                if (width <= actualWidth && height <= actualHeight)
                    return TakeVisiblePageScreenshotAsync(browser, screenshotName).Result;

                // The event is set from the Rendering handler, which releases this pool thread.
                var waitHandle = new AutoResetEvent(false);
                var renderCount = 3;
                var written = false;
                EventHandler<CefSharp.Wpf.RenderingEventArgs> renderingHandler = null;
                renderingHandler = (sender, e) =>
                {
                    // Every Rendering event after the handler is attached counts, whatever caused
                    // it; the third one is kept.
                    renderCount--;
                    if (renderCount == 0)
                    {
                        chromium.Rendering -= renderingHandler;

                        // This runs in the Rendering handler, so the bitmap is copied while CEF's
                        // shared memory section still holds that frame. A failed write is
                        // returned as no path, and the wait below ends either way.
                        try
                        {
                            GenerateFullPageBitmap(e.BitmapInfo as InteropBitmapInfo, outputFilePath);
                            written = true;
                        }
                        catch (Exception)
                        {
                        }

                        waitHandle.Set();
                    }
                };

                // The handler is attached before the resize so that frames caused by the resize
                // cannot be missed.
                chromium.Rendering += renderingHandler;

                // Only a dimension the page exceeds is set; for an 800 by 600 control and an 800
                // by 2400 page only Height becomes 2400.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (width > actualWidth)
                        chromium.Width = width;

                    if (height > actualHeight)
                        chromium.Height = height;
                });

                // This blocks until the third render, with no timeout.
                waitHandle.WaitOne();
                waitHandle.Dispose();

                // Clearing the local values, in place of setting the old sizes back, hands the
                // control's size to layout again.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (height > actualHeight)
                        chromium.ClearValue(FrameworkElement.HeightProperty);

                    if (width > actualWidth)
                        chromium.ClearValue(FrameworkElement.WidthProperty);
                });

                // Null tells the caller that the bitmap write failed.
                return written ? outputFilePath : null;
            });
        }

        /// <summary>
        /// Chooses the full-page capture when fullscreen is true and the visible-area capture
        /// otherwise.
        /// </summary>
        public static Task<string> TakeScreenshotAsync(this IWpfWebBrowser browser, string screenshotName, bool fullscreen = false)
        {
            if (fullscreen)
                return TakeFullPageScreenshotAsync(browser, screenshotName);
            else
                return TakeVisiblePageScreenshotAsync(browser, screenshotName);
        }

        /// <summary>
        /// Returns the rendered size of the control, or 0 by 0 when the browser is not a
        /// ChromiumWebBrowser.
        /// </summary>
        public static Size Size(this IWpfWebBrowser browser)
        {
            var size = new Size(0, 0);

            var chromium = browser as ChromiumWebBrowser;
            if (chromium != null)
            {
                size.Width = chromium.ActualWidth;
                size.Height = chromium.ActualHeight;
            }

            return size;
        }

        /// <summary>
        /// Snapshot of control and window sizes, truncated to int, with the window state stored as
        /// its enum value; window fields keep their defaults when the control has no window.
        /// </summary>
        public static WindowSizeCommand CreateWindowSizeCommand(this IWpfWebBrowser browser)
        {
            var command = new WindowSizeCommand();

            var chromium = browser as ChromiumWebBrowser;
            if (chromium != null)
            {
                command.BrowserWidth = (int)chromium.ActualWidth;
                command.BrowserHeight = (int)chromium.ActualHeight;

                var window = System.Windows.Window.GetWindow(chromium);
                if (window != null)
                {
                    command.WindowWidth = (int)window.ActualWidth;
                    command.WindowHeight = (int)window.ActualHeight;
                    command.WindowState = (int)window.WindowState;
                }
            }

            return command;
        }

        /// <summary>
        /// Applies only the window part of the command: a maximized state is restored without
        /// sizes, and any other state gives a normal window of the recorded size. The browser sizes
        /// in the command are not used.
        /// </summary>
        public static void UpdateFrom(this IWpfWebBrowser browser, WindowSizeCommand command)
        {
            if (command == null)
                return;

            var chromium = browser as ChromiumWebBrowser;
            var window = System.Windows.Window.GetWindow(chromium);
            if (window != null)
            {
                if (command.WindowState == (int)System.Windows.WindowState.Maximized)
                {
                    window.WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {
                    // The state is set to Normal before the sizes, so the Width and Height set
                    // next apply to a window that is not maximized.
                    window.WindowState = System.Windows.WindowState.Normal;
                    window.Width = command.WindowWidth;
                    window.Height = command.WindowHeight;
                }
            }
        }

        #region Simulation de la souris
        /// <summary>
        /// In SendMouseClickEvent the boolean marks a release, so false here is a press, sent with
        /// a click count of 1 and no modifier keys.
        /// </summary>
        public static void SimulateMouseDown(this IBrowserHost host, int x, int y, MouseButtonType button)
        {
            if (host == null)
                return;

            host.SendMouseClickEvent(x, y, button, false, 1, CefEventFlags.None);
        }

        public static void SimulateMouseUp(this IBrowserHost host, int x, int y, MouseButtonType button)
        {
            if (host == null)
                return;

            host.SendMouseClickEvent(x, y, button, true, 1, CefEventFlags.None);
        }

        /// <summary>
        /// A click is a press followed by a release at the same point with the same button.
        /// </summary>
        public static void SimulateMouseClick(this IBrowserHost host, int x, int y, MouseButtonType button = MouseButtonType.Left)
        {
            if (host == null)
                return;

            host.SendMouseClickEvent(x, y, button, false, 1, CefEventFlags.None);
            host.SendMouseClickEvent(x, y, button, true, 1, CefEventFlags.None);
        }

        public static void SimulateMouseMove(this IBrowserHost host, int x, int y)
        {
            if (host == null)
                return;

            // The false argument marks the move as one that does not leave the view.
            host.SendMouseMoveEvent(x, y, false, CefEventFlags.None);
        }

        public static void SimulateMouseWheel(this IBrowserHost host, int x, int y, int delta)
        {
            if (host == null)
                return;

            // The delta is sent as vertical scroll, with 0 for horizontal.
            host.SendMouseWheelEvent(x, y, 0, delta, CefEventFlags.None);
        }

        /// <summary>
        /// Sends key-down and key-up with the virtual key code, plus a WM_CHAR for codes IsChar
        /// accepts. For 65 with uppercase false the messages are KEYDOWN 65, CHAR 'a', KEYUP 65.
        /// </summary>
        public static void SimulateTypeChar(this IBrowserHost host, int charCode, bool uppercase = false)
        {
            if (host == null)
                return;
            
            // ToChar is called without shift, so a digit-row key yields its unshifted symbol
            // before the case change below.
            var c = charCode.ToChar();

            if (charCode.IsChar())
            {
                if (!uppercase)
                    c = c.ToString().ToLower()[0];
                else
                    c = c.ToString().ToUpper()[0];
               
                // KEYDOWN and KEYUP carry the key code, and only CHAR the character.
                host.SendKeyEvent((int)WM.KEYDOWN, charCode, 0);
                // Tab (9) passes IsChar as whitespace but is sent without a CHAR message.
                if (charCode != 8 && charCode != 9)
                    host.SendKeyEvent((int)WM.CHAR, c, 0);
                host.SendKeyEvent((int)WM.KEYUP, charCode, 0);
                
            }
            else 
            {
                // Keys that type nothing, such as Enter or the arrows, get only the down and up
                // messages.
                host.SendKeyEvent((int)WM.KEYDOWN, charCode, 0);
                host.SendKeyEvent((int)WM.KEYUP, charCode, 0);
            }
        }

        /// <summary>
        /// Sends each UTF-16 code unit of the text as a WM_CHAR alone, with no key-down or key-up.
        /// </summary>
        public static void SimulateTypeText(this IBrowserHost host, string text, bool uppercase = false)
        {
            if (host == null || string.IsNullOrEmpty(text))
                return;

            // Upper-casing is culture-invariant, unlike the ToLower and ToUpper used in
            // SimulateTypeChar.
            if (uppercase)
                text = text.ToUpperInvariant();

            foreach (var c in text) 
            {
                host.SendKeyEvent((int)WM.CHAR, c, 0);
            }
        }
        #endregion
    }

   
    /// <summary>
    /// Maps Windows virtual key codes to the characters this code expects them to type.
    /// </summary>
    public static class KeyCodeExtensions
    {
        public static char ToChar(this int keyCode, bool shiftPressed = false)
        {
            // By default the code itself is the character, lowered when shift is off, so 65 gives
            // 'a' and 32 a space.
            var c = (char)keyCode;
            if (!shiftPressed)
                c = char.ToLowerInvariant(c);

            // The digit-row keys give their digit only with shift, and an accented letter or
            // symbol without it. Numeric-keypad codes 96 to 105 become '0' to '9' by subtracting
            // 48, for example 96 minus 48 gives '0', and other listed codes are fixed punctuation.
            // Any code not listed keeps the default from above.
            if (keyCode == 48)
                c = shiftPressed ? '0' : 'à';
            else if (keyCode == 49)
                c = shiftPressed ? '1' : '&';
            else if (keyCode == 50)
                c = shiftPressed ? '2' : 'é';
            else if (keyCode == 51)
                c = shiftPressed ? '3' : '"';
            else if (keyCode == 52)
                c = shiftPressed ? '4' : '\'';
            else if (keyCode == 53)
                c = shiftPressed ? '5' : '(';
            else if (keyCode == 54)
                c = shiftPressed ? '6' : '-';
            else if (keyCode == 55)
                c = shiftPressed ? '7' : 'è';
            else if (keyCode == 56)
                c = shiftPressed ? '8' : '_';
            else if (keyCode == 57)
                c = shiftPressed ? '9' : 'ç';
            else if (keyCode >= 96 && keyCode <= 105)
                c = (char)(keyCode - 48);
            else if (keyCode == 106)
                c = '*';
            else if (keyCode == 107)
                c = '+';
            else if (keyCode == 109)
                c = '-';
            else if (keyCode == 110)
                c = '.';
            else if (keyCode == 111)
                c = '/';
            else if (keyCode == 186)
                c = shiftPressed ? '£' : '$';
            else if (keyCode == 187)
                c = '=';
            else if (keyCode == 188)
                c = shiftPressed ? '?' : ',';
            else if (keyCode == 190)
                c = shiftPressed ? '.' : ';';
            else if (keyCode == 191)
                c = shiftPressed ? '/' : ':';
            else if (keyCode == 192)
                c = shiftPressed ? '%' : 'ù';
            else if (keyCode == 219)
                c = ')';
            else if (keyCode == 220)
                c = shiftPressed ? 'µ' : '*';
            else if (keyCode == 221)
                c = shiftPressed ? '¨' : '^';
            else if (keyCode == 222)
                c = '²';
            else if (keyCode == 223)
                c = shiftPressed ? '§' : '!';
            else if (keyCode == 226)
                c = shiftPressed ? '>' : '<';        
        
            return c;
        }

        /// <summary>
        /// True when the key code types a visible character or white space, and false for control
        /// and navigation keys.
        /// </summary>
        public static bool IsChar(this int keyCode)
        {
            // Page Up to Delete (33 to 46, the arrows among them) and F1 to F24 (112 to 135) type
            // nothing, though their codes map to punctuation, symbols or letters: Delete gives '.'
            // and F1 'p'.
            if ((keyCode >= 33 && keyCode <= 46) || (keyCode >= 112 && keyCode <= 135))
                return false;

            // For example 65 gives 'a' and is accepted, while 16 gives a control character and is
            // refused.
            var c = keyCode.ToChar();
            // Enter (13) is excluded from whitespace.
            return (char.IsLetterOrDigit(c) ||
               (keyCode != 13 &&
                char.IsWhiteSpace(c)) ||
               char.IsPunctuation(c) ||
               char.IsSymbol(c));
        }
    }

   
}
