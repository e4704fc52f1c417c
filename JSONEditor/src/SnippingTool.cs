using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace JSONEditor
{
    /// <summary>
    /// Lets the user cut a region out of the screen.
    /// </summary>
    static class SnippingTool
    {
        /// <summary>
        /// Shows a still of all screens over the desktop; the region dragged with the left button
        /// is returned as a PNG image. Escape, or a region under 5 px either way, returns null.
        /// </summary>
        public static System.Drawing.Image Snip()
        {
            // The screen is copied in pixels, while the window is laid out in device-independent
            // units.
            DpiScale dpi = VisualTreeHelper.GetDpi(Application.Current.MainWindow);
            System.Drawing.Bitmap screen = new System.Drawing.Bitmap(
                (int)(SystemParameters.VirtualScreenWidth * dpi.DpiScaleX),
                (int)(SystemParameters.VirtualScreenHeight * dpi.DpiScaleY));

            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(screen))
            {
                graphics.CopyFromScreen((int)(SystemParameters.VirtualScreenLeft * dpi.DpiScaleX),
                    (int)(SystemParameters.VirtualScreenTop * dpi.DpiScaleY), 0, 0, screen.Size);
            }

            MemoryStream screenStream = new MemoryStream();
            screen.Save(screenStream, System.Drawing.Imaging.ImageFormat.Png);
            screenStream.Position = 0;

            Canvas canvas = new Canvas { Background = new ImageBrush(BitmapFrame.Create(screenStream)) };
            Rectangle selection = new Rectangle { Stroke = Brushes.Red, StrokeThickness = 1 };
            canvas.Children.Add(selection);

            Window window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                Left = SystemParameters.VirtualScreenLeft,
                Top = SystemParameters.VirtualScreenTop,
                Width = SystemParameters.VirtualScreenWidth,
                Height = SystemParameters.VirtualScreenHeight,
                Cursor = Cursors.Cross,
                Content = canvas
            };

            Point start = new Point();
            Rect region = Rect.Empty;

            window.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                    window.Close();
            };
            canvas.MouseLeftButtonDown += (sender, e) =>
            {
                start = e.GetPosition(canvas);
                canvas.CaptureMouse();
            };
            canvas.MouseMove += (sender, e) =>
            {
                if (!canvas.IsMouseCaptured)
                    return;

                Rect dragged = new Rect(start, e.GetPosition(canvas));
                Canvas.SetLeft(selection, dragged.X);
                Canvas.SetTop(selection, dragged.Y);
                selection.Width = dragged.Width;
                selection.Height = dragged.Height;
            };
            canvas.MouseLeftButtonUp += (sender, e) =>
            {
                canvas.ReleaseMouseCapture();
                region = new Rect(start, e.GetPosition(canvas));
                window.Close();
            };

            window.ShowDialog();

            if (region.IsEmpty || region.Width < 5 || region.Height < 5)
                return null;

            System.Drawing.Rectangle pixels = new System.Drawing.Rectangle(
                (int)(region.X * dpi.DpiScaleX), (int)(region.Y * dpi.DpiScaleY),
                (int)(region.Width * dpi.DpiScaleX), (int)(region.Height * dpi.DpiScaleY));
            pixels.Intersect(new System.Drawing.Rectangle(System.Drawing.Point.Empty, screen.Size));

            using (screen)
            using (System.Drawing.Bitmap snip = screen.Clone(pixels, screen.PixelFormat))
            {
                return Util.bitmapToPngImage(snip);
            }
        }
    }
}
