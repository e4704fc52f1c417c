using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using Cef.Replay.Engine.Wpf;
using Cef.Replay.Model;
using CefSharp.Wpf;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// Captures a region of the browser as an image, raises CommandAdded with it, then performs the
    /// chosen action on the live browser.
    /// </summary>
    public class ImageRecordingControlViewModel : ViewModelBase
    {
        public ImageRecordingControlViewModel()
        {
            AddCommand = new RelayCommand(Add, CanAdd);

            // Every ImageCommandKind except None is offered, so CanAdd holds for any entry chosen
            // from this list.
            var allowedActions = Enum.GetValues(typeof(ImageCommandKind)).Cast<ImageCommandKind>().ToList();
            allowedActions.Remove(ImageCommandKind.None);

            AllowedActions = new ObservableCollection<ImageCommandKind>(allowedActions);

            SelectedAction = AllowedActions.FirstOrDefault(aa => aa == ImageCommandKind.Click);

            // The default region is 300 by 150. These setters also place the center mark.
            ImageWidth = 300;
            ImageHeight = 150;
        }

        /// <summary>
        /// Takes a screenshot and crops the screenshot
        /// </summary>
        private async Task<string> TakeImageAndCropAsync()
        {
            // Returns null when there is no browser or the region has zero size. If an error
            // occurs during capture, it is logged and null is returned as well.
            if (Browser == null) return null;

            // Prepare values to crop
            int x = (int)Math.Max(ImageX, 0);
            // Negative origins are clamped to 0. All four values are truncated to whole pixels.
            int y = (int)Math.Max(ImageY, 0);
            int w = (int)ImageWidth;
            int h = (int)ImageHeight;

            // HACK: If everything is hidden, return 
            if (w == 0 || h == 0) return null;

            // Set path of your screenshot file
            string imageDirectory = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);
            // Builds a short name prefix: the schemes are removed, dots and slashes are dropped,
            // and at most 10 characters are kept. For example, ab.cd/efghijkl becomes abcdefghij.
            string address = Browser.Address.Replace("http://", string.Empty).Replace("https://", string.Empty).Replace(".", string.Empty).Replace("/", string.Empty);
            if (address.Length > 10) address = address.Substring(0, 10);
            // The time down to milliseconds keeps repeated captures from sharing a name. If the
            // file already exists, its path is returned without a new capture.
            string screenshotName = string.Format("{0}-{1:yyyyMMdd}-{1:HHmmssfff}.png", address, DateTime.Now);
            string screenshotPath = Path.Combine(imageDirectory, screenshotName);

            if (!File.Exists(screenshotPath))
            {
                try
                {
                    // Take a screenshot with the path just defined
                    screenshotPath = await Browser.TakeScreenshotAsync(screenshotPath, false);

                    // Adjust width and height, so browser root use initial dimensions of screenshot (Browser screen may be scaled)
                    var src = new BitmapImage();
                    src.BeginInit();
                    src.UriSource = new Uri(screenshotPath, UriKind.Absolute);
                    // OnLoad reads the whole file and releases it. This matters because the same
                    // file is truncated and rewritten below.
                    src.CacheOption = BitmapCacheOption.OnLoad;
                    src.EndInit();

                    // The region is clipped to the right and bottom edges of the screenshot. For
                    // example, x 900 and w 300 on a width of 1000 gives w 100.
                    if (x + w > src.Width) w = (int)src.Width - x;
                    if (y + h > src.Height) h = (int)src.Height - y;

                    // Crop it
                    var cropped = new CroppedBitmap(src, new System.Windows.Int32Rect(x, y, w, h));

                    // Save cropped
                    using (var fileStream = new FileStream(screenshotPath, FileMode.Truncate))
                    {
                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(cropped));
                        encoder.Save(fileStream);
                    }

                    // Set attribute to hidden, so this file will not be shown anywhere
                    var fileInfo = new FileInfo(screenshotPath);
                    // Adds the Hidden attribute while keeping the existing attributes.
                    fileInfo.Attributes |= FileAttributes.Hidden;
                }
                catch (Exception ex)
                {
                    ServiceLocator.LoggingService.Error(ex); 
                    screenshotPath = null;
                }
            }

            return screenshotPath;
        }

        /// <summary>
        /// Performs the selected action at the center of the region through the browser host. No
        /// image search is done here.
        /// </summary>
        private void SimulateCommand()
        {
            if (Browser == null) return;

            var host = Browser.GetBrowser().GetHost();

            // Calculate center in cropped image which should be clicked
            int imageX = (int)ImageX;
            int imageY = (int)ImageY;
            int imageWidth = (int)ImageWidth;
            int imageHeight = (int)ImageHeight;

            // Integer center. For example, x 10 and width 300 give 160.
            int centerX = imageX + (imageWidth / 2);
            int centerY = imageY + (imageHeight / 2);

            // Perform simulation of command on active browser from control
            string typedValue = TypedValue ?? string.Empty;

            switch (SelectedAction)
            {
                case ImageCommandKind.Click:
                    host.SimulateMouseClick(centerX, centerY);
                    break;

                // Both kinds type TypedValue. Only TypeAndImage clicks the center first.
                case ImageCommandKind.TypeAndImage:
                case ImageCommandKind.Type:
                    if (SelectedAction == ImageCommandKind.TypeAndImage)
                    {
                        host.SimulateMouseClick(centerX, centerY);
                    }


                    // Plain text is sent as text, while {NAME} or {NAME1, NAME2} sends keys. For
                    // example, abc{TAB}def{ENTER} types abc, Tab, def, Enter.
                    var sbKey = new StringBuilder();

                    foreach (var c in typedValue)
                    {
                        if (c == '{')
                        {
                            // Text collected before the brace is sent first, so keys keep their
                            // position in the sequence.
                            if (sbKey.Length > 0)
                            {
                                host.SimulateTypeText(sbKey.ToString());
                                sbKey.Clear();
                            }

                            sbKey.Append(c);
                            continue;
                        }

                        // With nothing between the braces, {} is not a key group and is typed as
                        // literal text, as is a closing brace with no opening brace before it.
                        if (c == '}' && sbKey.Length > 1 && sbKey[0] == '{')
                        {
                            // Key names ignore case and spaces. Names other than the seven below
                            // are skipped without error.
                            string[] keys = sbKey.ToString().Substring(1).Replace(" ", string.Empty).ToUpper().Split(',');
                            foreach (var key in keys)
                            {
                                if (key.Equals("BACK")) host.SimulateTypeChar(KeyBack);
                                else if (key.Equals("TAB")) host.SimulateTypeChar(KeyTab);
                                else if (key.Equals("ENTER")) host.SimulateTypeChar(KeyEnter);
                                else if (key.Equals("LEFT")) host.SimulateTypeChar(KeyLeft);
                                else if (key.Equals("UP")) host.SimulateTypeChar(KeyUp);
                                else if (key.Equals("RIGHT")) host.SimulateTypeChar(KeyRight);
                                else if (key.Equals("DOWN")) host.SimulateTypeChar(KeyDown);
                            }

                            sbKey.Clear();
                        }
                        else
                        {
                            sbKey.Append(c);
                        }
                    }

                    // Remaining text is sent at the end, including an unclosed {... which is typed
                    // literally.
                    if (sbKey.Length > 0)
                    {
                        host.SimulateTypeText(sbKey.ToString());
                        sbKey.Clear();
                    }
                    break;
                case ImageCommandKind.Scroll:
                    int moveY = 0;
                    if (!string.IsNullOrWhiteSpace(TypedValue))
                    {
                        if (Int32.TryParse(TypedValue, out moveY))
                        {                            
                            // The wheel delta is the negated TypedValue, so 3 scrolls with -3. A
                            // value that is not an integer does nothing.
                            host.SimulateMouseWheel(centerX, centerY, moveY * -1);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only None disables adding.
        /// </summary>
        private bool CanAdd()
        {
            return SelectedAction != ImageCommandKind.None;
        }

        /// <summary>
        /// Adds an image command
        /// </summary>
        public async void Add()
        {
            // The region is captured before the action is simulated, so the image shows the page
            // before the action changes it.
            if (!CanAdd()) return;

            string screenshotPath = await TakeImageAndCropAsync();
            // Only Type needs no image; the other actions add nothing without one.
            if (screenshotPath == null && SelectedAction != ImageCommandKind.Type) return;

            // Provide correct values of typed value
            string value = string.IsNullOrWhiteSpace(TypedValue) ? null : TypedValue;
            string comment = string.IsNullOrWhiteSpace(TypedComment) ? null : TypedComment;

            if (SelectedAction == ImageCommandKind.Scroll)
            {
                int intValue = 0;
                // For Scroll, a value that is not an integer is stored as "0".
                if (!Int32.TryParse(TypedValue, out intValue)) value = "0";
            }

            // Create an add event
            RaiseCommandAdded(new ImageRecordingControlEventArgs
            {
                Mode = SelectedAction, 
                TypedValue = value,
                TypedComment = comment,
                Image = screenshotPath,
                ConfidenceLevel = ConfidenceLevel,
                ImageX = ImageX,
                ImageY = ImageY,
                ImageWidth = ImageWidth,
                ImageHeight = ImageHeight
            });

            // Simulate the command on the browser (code does not know the result of the add, so we simulate it in all cases)
            SimulateCommand();
        }


        /// <summary>
        /// Adjust the browser to work with
        /// </summary>
        public ChromiumWebBrowser Browser
        {
            get { return _activeBrowser; }
            set { Set(ref _activeBrowser, value); }
        }

        /// <summary>
        /// The allowed actions for an image
        /// </summary>
        public ObservableCollection<ImageCommandKind> AllowedActions { get; private set; }

        /// <summary>
        /// Gets or sets a selected action
        /// </summary>
        public ImageCommandKind SelectedAction
        {
            get { return _selectedAction; }
            set
            {
                Set(ref _selectedAction, value);
                
                AddCommand.RaiseCanExecuteChanged();
            }
        }

        ChromiumWebBrowser _activeBrowser;
        ImageCommandKind _selectedAction;

        /// <summary>
        /// Confidence level of image recognition
        /// </summary>
        public float ConfidenceLevel
        {
            get { return _confidenceLevel;}
            set { Set(ref _confidenceLevel, value);}
        }

        /// <summary>
        /// Gets or sets the typed value
        /// </summary>
        public string TypedValue
        {
            get { return _typedValue; }
            set { Set(ref _typedValue, value); }
        }

        public string TypedComment
        {
            get { return _typedComment;}
            set { Set(ref _typedComment, value);}
        }

        /// <summary>
        /// Horizontal position of image screenshot
        /// </summary>
        public double ImageX
        {
            get { return _imageX; }
            set
            {
                Set(ref _imageX, value);

                // Keeps the center mark centered on the region. For example, ImageX 10, width 300
                // and mark 40 give 140. Changing the mark size does not move it.
                CenterMarkX = value + ImageWidth/2 - CenterMarkWidth / 2;
            }
        }

        /// <summary>
        /// Vertical position of image screenshot
        /// </summary>
        public double ImageY
        {
            get { return _imageY; }
            set
            {
                Set(ref _imageY, value);

                // Same as for X. For example, ImageY 20, height 150 and mark 40 give 75.
                CenterMarkY = value + ImageHeight/2 - CenterMarkHeight / 2;
            }
        }

        /// <summary>
        /// Width of image screenshot
        /// </summary>
        public double ImageWidth
        { 
            get { return _imageWidth; }
            set
            {
                Set(ref _imageWidth, value);

                CenterMarkX = ImageX + value /2 - CenterMarkWidth / 2;
            }
        }

        /// <summary>
        /// Height of image screenshot
        /// </summary>
        public double ImageHeight
        { 
            get { return _imageHeight; }
            set
            {
                Set(ref _imageHeight, value);

                CenterMarkY = ImageY + value / 2 - CenterMarkHeight / 2;
            }
        }
        
        double _imageX;
        double _imageY;
        double _imageWidth;
        double _imageHeight;

        /// <summary>
        /// Determines whether to show the mark of the center
        /// </summary>
        public bool ShowCenterMark
        {
            get { return _showCenterMark; }
            set { Set(ref _showCenterMark, value); }
        }

        /// <summary>
        /// Width of the center mark
        /// </summary>
        public double CenterMarkWidth 
        {
            get { return _centerMarkWidth; }
            set { Set(ref _centerMarkWidth, value); }
        }

        /// <summary>
        /// Height of the center mark
        /// </summary>
        public double CenterMarkHeight 
        {
            get { return _centerMarkHeight; }
            set { Set(ref _centerMarkHeight, value); }
        }

        /// <summary>
        /// Depends of ImageX and ImageWidth
        /// </summary>
        public double CenterMarkX
        {
            get { return _centerMarkX; }
            set { Set(ref _centerMarkX, value); }
        }

        /// <summary>
        /// Depends ImageY and ImageHeight
        /// </summary>
        public double CenterMarkY
        {
             get { return _centerMarkY; }
            set { Set(ref _centerMarkY, value); }
        }
        
        string _typedValue;
        string _typedComment;
        float _confidenceLevel = 0.5f;
        bool _showCenterMark = true;
        double _centerMarkWidth = 40;
        double _centerMarkHeight = 40;
        double _centerMarkX;
        double _centerMarkY;

        /// <summary>
        /// Windows virtual-key codes sent by SimulateTypeChar for the named keys in TypedValue.
        /// </summary>
        const int KeyBack = 8;
        const int KeyTab = 9;
        const int KeyEnter = 13;
        const int KeyLeft = 37;
        const int KeyUp = 38;
        const int KeyRight = 39;
        const int KeyDown = 40;

        /// <summary>
        /// Command to add an image command
        /// </summary>
        public RelayCommand AddCommand { get; private set; }

        /// <summary>
        /// Occurs when the command has been added
        /// </summary>
        public event EventHandler<ImageRecordingControlEventArgs> CommandAdded;

        private void RaiseCommandAdded(ImageRecordingControlEventArgs args)
        {
            // The handler is copied to a local so it cannot become null between the check and the
            // call.
            var handler = CommandAdded;
            if (handler != null) handler(this, args);
        }
    }
}
