using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;


namespace JSONEditor
{
    public partial class ExtractWizardWindow : MetroWindow
    {
        /// <summary>
        /// Holds both the editable values and the "Old" snapshot taken when the dialog opened.
        /// Change detection and backup keys compare against that snapshot.
        /// </summary>
        private ExtractWizardModel model;
        private MainViewModel mainViewModel;
        int commandIndex;
        private bool imageDataChanged;

        public bool ImageDataChanged
        {
            // True if the flag was set, if any Rectangle is on the canvas, or if the name or
            // confidence differs from the originals. Setting false never hides drawn rectangles or
            // edited details.
            get { return imageDataChanged || RectanglesDrawn() || ImageDetailsChanged(); }
            set { this.imageDataChanged = value; }
        }

        /// <summary>
        /// Set by the screenshot, browse and script-image paths. In OkayButton_Click it selects
        /// which backup rules apply.
        /// </summary>
        public bool ReplaceOptionChosen { get; set; }

        // For updating the backup image in the ExtractImageWindow
        public byte[] newBackupImage { get; set; }


        #region Resizing and moving rectangles code

        /// <summary>
        /// startPoint anchors a rectangle being drawn. _startPoint below anchors a rectangle being
        /// dragged. They are updated by different handlers and must stay separate.
        /// </summary>
        private Point startPoint;
        private Rectangle rect;
        private System.Windows.Documents.AdornerLayer aLayer;

        /// <summary>
        /// _isDown is set only when a press lands on a canvas child. _isDragging becomes true once
        /// the pointer passes the system drag threshold.
        /// </summary>
        private bool _isDown;
        private bool _isDragging;
        private bool selected = false;
        private UIElement selectedElement;
        private Point _startPoint;
        private double _originalLeft;
        private double _originalTop;

        #endregion

        public ExtractWizardWindow()
        {
            InitializeComponent();
        }

        public ExtractWizardWindow(string imageName, string[] keys, byte[] imageData, decimal imageConfidence, int commandIndex, MainViewModel mainViewModel)
        {
            // The model constructor decodes imageData, so data that cannot be decoded throws
            // before the window is built.
            this.model = new ExtractWizardModel(imageName, keys, imageData, imageConfidence);

            InitializeComponent();

            this.DataContext = model;

            this.commandIndex = commandIndex;
            this.mainViewModel = mainViewModel;

            // Escape closes without writing anything to mainViewModel, the same as Cancel.
            this.AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(HandleKeyDownEvent));
        }
        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        #region Drag and Drop rectangle code
        private void Window1_MouseLeave(object sender, MouseEventArgs e)
        {
            // Ending the drag here keeps a rectangle from jumping to the cursor if the button is
            // released outside the window.
            StopDragging();
            e.Handled = true;
        }

        /// <summary>
        /// Hooked to both the window's MouseLeftButtonUp and the canvas's PreviewMouseLeftButtonUp,
        /// so a release ends a drag wherever it happens.
        /// </summary>
        private void DragFinishedMouseHandler(object sender, MouseButtonEventArgs e)
        {
            StopDragging();
        }

        /// <summary>
        /// Only the drag flags are cleared. The element keeps its new position and stays selected
        /// with its adorner.
        /// </summary>
        private void StopDragging()
        {
            if (_isDown)
            {
                _isDown = false;
                _isDragging = false;
            }
        }

        private void Window1_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDown)
            {
                // A drag starts only once movement on either axis exceeds the system minimum, so a
                // plain click selects without nudging.
                if ((_isDragging == false) &&
                    ((Math.Abs(e.GetPosition(canvas).X - _startPoint.X) >
                        SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(e.GetPosition(canvas).Y - _startPoint.Y) >
                        SystemParameters.MinimumVerticalDragDistance)))
                    _isDragging = true;

                if (_isDragging)
                {
                    Point position = System.Windows.Input.Mouse.GetPosition(canvas);
                    // Keeps the grab point under the cursor. With the press at (100,50) on a
                    // rectangle at left 80, top 40, a pointer at (110,55) gives left 90, top 45.
                    Canvas.SetTop(selectedElement, position.Y - (_startPoint.Y - _originalTop));
                    Canvas.SetLeft(selectedElement, position.X - (_startPoint.X - _originalLeft));
                }
            }
        }

        private void Window1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere outside a canvas child deselects. Index 0 is the ResizingAdorner
            // added when the element was selected.
            if (selected)
            {
                selected = false;
                if (selectedElement != null)
                {
                    aLayer.Remove(aLayer.GetAdorners(selectedElement)[0]);
                    selectedElement = null;
                }
            }
        }

        /// <summary>
        /// This preview handler runs before Canvas_MouseDown. Marking a hit on a child as handled
        /// stops that press from starting a new rectangle. It also keeps the window handler from
        /// removing the adorner just added.
        /// </summary>
        private void myCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (selected)
                {
                    selected = false;
                    if (selectedElement != null)
                    {
                        aLayer.Remove(aLayer.GetAdorners(selectedElement)[0]);
                        selectedElement = null;
                    }
                }

                // A press on the bare canvas falls through to Canvas_MouseDown and starts drawing.
                if (e.Source != canvas)
                {
                    _isDown = true;
                    _startPoint = e.GetPosition(canvas);
                    selectedElement = e.Source as UIElement;
                    // Left and Top are read back from values set when the rectangle was drawn.
                    _originalLeft = Canvas.GetLeft(selectedElement);
                    _originalTop = Canvas.GetTop(selectedElement);
                    aLayer = AdornerLayer.GetAdornerLayer(selectedElement as Visual);
                    aLayer.Add(new Cef.MyRecorder.View.ResizingAdorner(selectedElement));
                    selected = true;
                    // An exception before this line is swallowed without setting Handled, so the
                    // press then reaches Canvas_MouseDown.
                    e.Handled = true;
                }
            }
            catch { }
        }

        #endregion

        #region Drawing rectangle code
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                startPoint = e.GetPosition(this.canvas);

                // The stroke colour is the only find/extract marker that survives into the PNG
                // saved on OK.
                System.Windows.Media.Brush rectangleStroke = (bool)this.FindRadioButton.IsChecked
                    ? new System.Windows.Media.BrushConverter().ConvertFrom("#00FF00") as SolidColorBrush // Green
                    : new System.Windows.Media.BrushConverter().ConvertFrom("#FE1492") as SolidColorBrush; // Magenta


                // Items "1" to "5" sit at indexes 0 to 4, so the index plus one equals the shown
                // width.
                int lineThickness = this.LineWidthComboBox.SelectedIndex + 1;

                // No size is set yet. A press with no movement leaves a zero-size rectangle, which
                // Canvas_MouseUp discards.
                rect = new Rectangle
                {
                    Stroke = rectangleStroke,
                    StrokeThickness = lineThickness
                };
                // Keeps thin strokes on whole pixels instead of blurring them across two.
                rect.SnapsToDevicePixels = true;

                Canvas.SetLeft(rect, startPoint.X);
                Canvas.SetTop(rect, startPoint.Y);
                canvas.Children.Add(rect);
            }
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // rect is null after a rectangle is finished, so moving with the button held does not
            // resize a completed one.
            if (e.LeftButton != MouseButtonState.Pressed || rect == null)
                return;

            var pos = e.GetPosition(this.canvas);

            // Normalised so dragging up or left also works. A start at (50,40) and pointer at
            // (20,60) give left 20, top 40, width 30, height 20.
            var x = Math.Min(pos.X, startPoint.X);
            var y = Math.Min(pos.Y, startPoint.Y);

            var w = Math.Max(pos.X, startPoint.X) - x;
            var h = Math.Max(pos.Y, startPoint.Y) - y;

            rect.Width = w;
            rect.Height = h;


            Canvas.SetLeft(rect, x);
            Canvas.SetTop(rect, y);
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // If no rectangle is in progress, rect is null and the resulting exception is
                // swallowed by the catch.
                if (e.ChangedButton == MouseButton.Left)
                {
                    // Handles clicks
                    if (rect.ActualWidth < 5 && rect.ActualHeight < 5)
                    {
                        // Only shapes under 5 px in both directions are dropped. A 3 x 100
                        // rectangle is kept.
                        canvas.Children.Remove(rect);
                        return;
                    }

                    // A transparent fill makes the interior hit-testable, so right-click and drag
                    // work inside the rectangle, not just on its stroke.
                    rect.Fill = new SolidColorBrush(Colors.Transparent);

                    // Add context menu items to each rectangle
                    rect.ContextMenu = new System.Windows.Controls.ContextMenu();

                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = "Delete rectangle";
                    rect.ContextMenu.Items.Add(menuItem);

                    ((MenuItem)rect.ContextMenu.Items[0]).Click += new RoutedEventHandler(DeleteRectangleMenuItem_Click);

                    // Clearing rect detaches the finished rectangle from Canvas_MouseMove.
                    rect = null;
                }
            }
            catch { }
        }

        private void DeleteRectangleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The item's Parent is the context menu, and its PlacementTarget is the rectangle that
            // opened it.
            System.Windows.Controls.ContextMenu contextMenu = (System.Windows.Controls.ContextMenu)((MenuItem)e.Source).Parent;
            var rectangle = (Rectangle)contextMenu.PlacementTarget;
            canvas.Children.Remove(rectangle);
        }

        private void CreateSaveBitmap()
        {
            // Renders the background image and every drawn rectangle into one PNG, so the
            // rectangles become part of the stored image. The canvas size is bound to ImageWidth
            // and ImageHeight, so the bitmap matches the image's pixel size.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)this.canvas.Width,
                (int)this.canvas.Height,
                Globals.mydpivalue,
                Globals.mydpivalue,
                PixelFormats.Pbgra32);

            // needed otherwise the image output is black
            canvas.Measure(new System.Windows.Size((int)canvas.Width, (int)canvas.Height));
            // Arranging at (0,0) puts the canvas at the bitmap origin, so the render is not
            // shifted by its place in the window.
            canvas.Arrange(new Rect(new System.Windows.Size((int)canvas.Width, (int)canvas.Height)));

            bitmap.Render(canvas);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);

            // This also updates the canvas background through the ImageData binding.
            this.model.ImageData = stream.ToArray();
        }
        #endregion

        #region Checkbox & button events
        /// <summary>
        /// Event handler when the Remove Additional Rectangles button is clicked
        /// </summary>
        private void RemoveAllRectanglesButton_Click(object sender, RoutedEventArgs e)
        {
            // Need to check if a backup image even exists to switch back to, otherwise throw error message
            if (!mainViewModel.backupImages.ContainsKey(model.OldImageName + model.OldImageExtension + ".BKUP"))
            {
                // The backup key uses the name and extension from when the dialog opened, so edits
                // in the name box do not affect the lookup.
                System.Windows.MessageBox.Show("A backup image does not exist for this image.", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Reset image and image details
            this.model.ImageData = mainViewModel.backupImages[model.OldImageName + model.OldImageExtension + ".BKUP"];
            // The size is read again so the canvas and border fit the restored image.
            using (System.Drawing.Image picture = System.Drawing.Image.FromStream(new System.IO.MemoryStream(this.model.ImageData)))
            {
                this.model.ImageWidth = picture.Width;
                this.model.ImageHeight = picture.Height;
            }

            // The drawn rectangles go too, so OK does not render them onto the restored image.
            // A selected one is deselected first, as a click on the window would.
            Window1_MouseLeftButtonDown(sender, null);
            canvas.Children.Clear();

            // Forces OK to store the restored data even if nothing else changed.
            ImageDataChanged = true;
        }

        private bool RectanglesDrawn()
        {
            // Only rectangles are ever added to the canvas, so any child of that type counts as
            // drawn.
            for (int i = 0; i < this.canvas.Children.Count; i++)
            {
                if (this.canvas.Children[i] is Rectangle)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Method to make a check to see if the image details have been changed. 
        /// Updates the check by show be true since the model stores the original image details.
        /// </summary>
        private bool ImageDetailsChanged()
        {
            // Only the name and confidence are compared. A new extension alone does not count
            // here.
            return model.OldImageConfidence != model.ImageConfidence ||
                model.OldImageName != model.ImageName;
        }

        /// <summary>
        /// Cancel button clicked event
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Event for when draw on screenshot checkbox is checked. Enables draw options.
        /// </summary>
        private void drawChkBox_Checked(object sender, RoutedEventArgs e)
        {
            this.FindRadioButton.IsEnabled = true;
            this.ExtractRadioButton.IsEnabled = true;
            this.LineWidthComboBox.IsEnabled = true;
        }

        /// <summary>
        /// Event for when draw on screenshot checkbox is unchecked. Disables draw options.
        /// </summary>
        private void drawChkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.FindRadioButton.IsEnabled = false;
            this.ExtractRadioButton.IsEnabled = false;
            this.LineWidthComboBox.IsEnabled = false;
        }

        /// <summary>
        /// Event for when take screenshot button is clicked.
        /// </summary>
        private void takeScreenshotButton_Click(object sender, RoutedEventArgs e)
        {
            System.Drawing.Image snippedImage = SnippingTool.Snip();

            // A null result leaves the image and all flags unchanged.
            if (snippedImage != null)
            {
                System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();
                byte[] imageData = (byte[])converter.ConvertTo(snippedImage, typeof(byte[]));

                this.model.ImageData = imageData;
                this.model.ImageExtension = ".png";
                this.model.ImageWidth = snippedImage.Width;
                this.model.ImageHeight = snippedImage.Height;
                snippedImage.Dispose();
                this.model.ImageConfidence = (decimal)this.ConfidenceNumericUpDown.Value;

                ImageDataChanged = true;
                ReplaceOptionChosen = true;

                // Keeps the unmarked replacement so OK can store it as the backup if rectangles
                // are then drawn over it.
                this.newBackupImage = imageData;
            }
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.gif, *.png) | *.jpg; *.jpeg; *.jpe; *.gif; *.png";

            if (dlg.ShowDialog() == true)
            {
                // Set image properties
                this.model.ImageData = File.ReadAllBytes(dlg.FileName);
                // SafeFileName has no directory. "logo.png" gives extension ".png" and name
                // "logo".
                this.model.ImageExtension = System.IO.Path.GetExtension(dlg.SafeFileName);
                this.model.ImageName = dlg.SafeFileName.Replace(this.model.ImageExtension, "");

                using (System.Drawing.Image picture = System.Drawing.Image.FromStream(new System.IO.MemoryStream(this.model.ImageData)))
                {
                    this.model.ImageWidth = picture.Width;
                    this.model.ImageHeight = picture.Height;
                }

                ImageDataChanged = true;
                ReplaceOptionChosen = true;

                this.newBackupImage = model.ImageData;
            }
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items come from model.Keys and are looked up directly in mainViewModel.images.
            string imageName = ScriptImageNamesComboBox.SelectedItem.ToString();

            // The chosen image replaces the current one
            this.model.ImageData = this.mainViewModel.images[imageName];
            this.model.ImageExtension = System.IO.Path.GetExtension(imageName); //As suggested by MSDN
            this.model.ImageName = imageName.Replace(this.model.ImageExtension, "");
            
            using (System.Drawing.Image picture = System.Drawing.Image.FromStream(new System.IO.MemoryStream(this.model.ImageData)))
            {
                this.model.ImageWidth = picture.Width;
                this.model.ImageHeight = picture.Height;
            }

            FileNameTextBox.Text = this.model.ImageName;
            ImageDataChanged = true;
            ReplaceOptionChosen = true;
            // As with the other replace paths, the unmarked data is kept as the candidate backup.
            newBackupImage = model.ImageData;
        }

        /// <summary>
        /// Window for when Okay button clicked to save the image and close the dialog window.
        /// </summary>
        private void OkayButton_Click(object sender, RoutedEventArgs e)
        {
            // Must run first so model.ImageData already contains the drawn rectangles before
            // anything is stored. The unmarked data is kept for the case that nothing is stored.
            byte[] unmarkedImageData = model.ImageData;
            CreateSaveBitmap();

            Command editedCommand;

            // Saving the image back to MainViewModel for the Extract Image command

            if(mainViewModel.images.ContainsKey(model.ImageName + model.ImageExtension))  
            {
                // Save the unmarked image under its old name before you replace the images dictionary value
                byte[] oldBackupImage = mainViewModel.images[model.OldImageName + model.OldImageExtension];

                // The result decides whether the overwrite prompt is shown. The edited command is
                // passed along.
                bool checkForDuplicate = mainViewModel.checkDuplicateImageName(this.model.ImageName + this.model.ImageExtension, this.mainViewModel.Commands.ElementAt(commandIndex));

                if(ImageDataChanged)
                {
                    if (checkForDuplicate)
                    {
                        bool overwrite = false;
                        string message = "An image already exits with the same name. Do you want to overwrite it?";
                        string caption = "Notification";


                        // Determine whether image is overwriting current image or replacing data for another image

                        // Overwrite image - existing image and backup
                        Dispatcher.Invoke(() =>
                        {
                            // overwrite stays false unless showMessage returns true.
                            overwrite = mainViewModel.showMessage(message, caption, MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" });
                        }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                        // Found the duplicate image name does the user want to overwrite it?
                        if (overwrite)
                        {
                            // overwrite the image name in each command with the image data provided
                            mainViewModel.reloadImageToCommands(this.model.ImageName + this.model.ImageExtension, this.model.ImageData, this.model.ImageConfidence);
                        }
                        else
                        {
                            // Declining returns before any dictionary or command is changed, and
                            // the dialog stays open with the rectangles still on the unmarked
                            // image.
                            this.model.ImageData = unmarkedImageData;
                            return;
                        }
                    }

                    // Change existing image, use existing backup image if available
                    mainViewModel.images[model.ImageName + model.ImageExtension] = model.ImageData;
                    mainViewModel.imageReplaced = true;

                    // Replacement path: at most one old backup is removed, checking the new name
                    // first. A new backup is stored only if rectangles were drawn over the
                    // replacement.
                    if (ReplaceOptionChosen)
                    {
                        // Store new backup image only if rectangles were drawn on new image or
                        // Only move/reinstate the backup image if image name has changed and backup image exits

                        // remove any old backup images if they exist
                        if (mainViewModel.backupImages.ContainsKey(model.ImageName + model.ImageExtension + ".BKUP"))
                        {
                            mainViewModel.backupImages.Remove(model.ImageName + model.ImageExtension + ".BKUP");
                        }
                        else if (mainViewModel.backupImages.ContainsKey(model.OldImageName + model.OldImageExtension + ".BKUP"))
                        {
                            mainViewModel.backupImages.Remove(model.OldImageName + model.OldImageExtension + ".BKUP");
                        }

                        if (RectanglesDrawn())
                        {
                            mainViewModel.backupImages.Add(model.ImageName + model.ImageExtension + ".BKUP", newBackupImage);
                        }
                    }
                    else
                    {
                        // This happens if image data was changed by rectangles drawn on existing image
                        // Store replacement image in the backupImages dictionary
                        if (RectanglesDrawn() &&
                            ((model.ImageName == model.OldImageName && !mainViewModel.backupImages.ContainsKey(model.ImageName + model.ImageExtension + ".BKUP")) ||
                                (model.ImageName != model.OldImageName && !mainViewModel.backupImages.ContainsKey(model.OldImageName + model.OldImageExtension + ".BKUP"))))
                        {
                            // oldBackupImage holds this image's entry as it was before the
                            // assignment above, so the unmarked image becomes the backup. It
                            // replaces any backup of the image that a new name overwrites.
                            mainViewModel.backupImages[model.ImageName + model.ImageExtension + ".BKUP"] = oldBackupImage;
                        }
                        // This next one happens if rectangles were drawn and the image name changed while a backup exists under the old name
                        else if (RectanglesDrawn() && model.ImageName != model.OldImageName && mainViewModel.backupImages.ContainsKey(model.OldImageName + model.OldImageExtension + ".BKUP"))
                        {
                            // Moves the backup from the old key to the new one.
                            mainViewModel.backupImages[model.ImageName + model.ImageExtension + ".BKUP"] = mainViewModel.backupImages[model.OldImageName + model.OldImageExtension + ".BKUP"];
                            mainViewModel.backupImages.Remove(model.OldImageName + model.OldImageExtension + ".BKUP");
                        }
                    }
                }

            }
            else
            {
                // New image - provide backup image data for rectangles drawn, otherwise make sure a backup exists if image name changes

                mainViewModel.images.Add(model.ImageName + model.ImageExtension, model.ImageData);

                // In this branch the images entry is added even when nothing changed. In the
                // branch above, the existing entry is only rewritten when ImageDataChanged.
                if (ImageDataChanged)
                {
                    if (ReplaceOptionChosen)
                    {
                        // remove any old backup images if they exist
                        if (mainViewModel.backupImages.ContainsKey(model.ImageName + model.ImageExtension + ".BKUP"))
                        {
                            mainViewModel.backupImages.Remove(model.ImageName + model.ImageExtension + ".BKUP");
                        }
                        else if (mainViewModel.backupImages.ContainsKey(model.OldImageName + model.OldImageExtension + ".BKUP"))
                        {
                            mainViewModel.backupImages.Remove(model.OldImageName + model.OldImageExtension + ".BKUP");
                        }

                        if (RectanglesDrawn())
                        {
                            mainViewModel.backupImages.Add(model.ImageName + model.ImageExtension + ".BKUP", newBackupImage);
                        }  
                    }
                    else
                    {
                        // Store replacement image in the backupImages dictionary
                        if (RectanglesDrawn() &&
                            ((model.ImageName == model.OldImageName && !mainViewModel.backupImages.ContainsKey(model.ImageName + model.ImageExtension + ".BKUP")) ||
                                (model.ImageName != model.OldImageName && !mainViewModel.backupImages.ContainsKey(model.OldImageName + model.OldImageExtension + ".BKUP"))))
                        {
                            // Image name and image name of the backup image are the same
                            // OR the image names are different but the backup image name doesn't exist
                            // I.e. change the backup image name to the image name
                            mainViewModel.backupImages.Add(model.ImageName + model.ImageExtension + ".BKUP", mainViewModel.images[model.OldImageName + model.OldImageExtension]);
                        }
                        // This next one happens if the image name changed and a backup exists under the old name
                        else if (model.ImageName != model.OldImageName && mainViewModel.backupImages.ContainsKey(model.OldImageName + model.OldImageExtension + ".BKUP"))
                        {
                            // Copies the backup under the new key. The entry under the old key is
                            // left in place.
                            mainViewModel.backupImages.Add(model.ImageName + model.ImageExtension + ".BKUP", mainViewModel.backupImages[model.OldImageName + model.OldImageExtension + ".BKUP"]);
                        }
                    }
                }
            }
            

            // Then update arguments for each command value that uses the image (if there are more than 1) - not a Text command though
            editedCommand = mainViewModel.Commands.ElementAt(commandIndex);

            // Every property that carries an image name gets the new key and data. The Confidence
            // property gets the dialog's value.
            foreach (Property value in editedCommand.Values)
            {
                if (value.ImageName != null && value.ImageName != "")
                {
                    value.ImageName = this.model.ImageName + this.model.ImageExtension;
                    value.PropertyValue = this.model.ImageData;
                }

                if (value.PropertyName == "Confidence")
                {
                    value.PropertyValue = this.model.ImageConfidence;
                }
            }

            // Remove the command since it was the one edited
            mainViewModel.Commands.RemoveAt(commandIndex);
            // Insert edited command back
            mainViewModel.Commands.Insert(commandIndex, editedCommand);

            this.Close();
        }
        #endregion
    }

    /// <summary>
    /// Bound as the window's DataContext. Every setter raises PropertyChanged so the canvas, labels
    /// and border follow the values.
    /// </summary>
    public class ExtractWizardModel : System.ComponentModel.INotifyPropertyChanged
    {
        private byte[] imageData;
        public byte[] ImageData
        {
            get
            {
                return imageData;
            }

            set
            {
                imageData = value;
                NotifyPropertyChanged("ImageData");
            }
        }

        private string imageName;
        public string ImageName
        {
            get
            {
                return imageName;
            }

            set
            {
                imageName = value;
                NotifyPropertyChanged("ImageName");
            }
        }

        /// <summary>
        /// OldImageName, OldImageExtension and OldImageConfidence are set only in the constructor
        /// and act as the baseline for change checks and backup keys.
        /// </summary>
        public string OldImageName { get; set; }
        public string OldImageExtension;

        private string imageExtension;
        public string ImageExtension
        {
            get
            {
                return imageExtension;
            }

            set
            {
                imageExtension = value;
                NotifyPropertyChanged("ImageExtension");
            }
        }

        public decimal OldImageConfidence;
        private decimal imageConfidence;
        public decimal ImageConfidence
        {
            get
            {
                return imageConfidence;
            }

            set
            {
                imageConfidence = value;
                NotifyPropertyChanged("ImageConfidence");
            }
        }

        private string[] keys;
        public string[] Keys
        {
            // There is no setter, so the script-image list is fixed for the dialog's lifetime.
            get { return keys; }
        }

        private int imageWidth;
        public int ImageWidth
        {
            get { return imageWidth; }
            set
            {
                imageWidth = value;
                NotifyPropertyChanged("ImageWidth");
                // BorderWidth is derived from ImageWidth, so it is announced too.
                NotifyPropertyChanged("BorderWidth");
            }
        }

        private int imageHeight;
        public int ImageHeight
        {
            get { return imageHeight; }
            set
            {
                imageHeight = value;
                NotifyPropertyChanged("ImageHeight");
                // BorderHeight is derived from ImageHeight, so it is announced too.
                NotifyPropertyChanged("BorderHeight");
            }
        }

        /// <summary>
        /// A 200 px wide image gives a 205 px border. The 1 px border lines use 2 of those pixels.
        /// </summary>
        public int BorderWidth { get { return this.ImageWidth + 5; } }
        public int BorderHeight { get { return this.ImageHeight + 5; } }

        public ExtractWizardModel(string imageName, string[] keys, byte[] imageData, decimal imageConfidence)
        {
            // imageName must carry an extension. "button.png" gives ".png" and "button". Replace
            // strips every occurrence of the extension text, not only the trailing one.
            ImageExtension = System.IO.Path.GetExtension(imageName);
            ImageName = imageName.Replace(ImageExtension, "");
            OldImageName = ImageName;
            OldImageConfidence = imageConfidence;
            OldImageExtension = ImageExtension;

            this.keys = keys;
            ImageData = imageData;

            // Decoded with System.Drawing only to read the pixel size. Undecodable data throws
            // here.
            using (System.Drawing.Image picture = System.Drawing.Image.FromStream(new System.IO.MemoryStream(imageData)))
            {
                ImageWidth = picture.Width;
                ImageHeight = picture.Height;
            }
            ImageConfidence = imageConfidence;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the handler to a local means an unsubscribe between the check and the call
            // cannot cause a null call.
            System.ComponentModel.PropertyChangedEventHandler changed = PropertyChanged;

            if (changed != null)
            {
                changed(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
