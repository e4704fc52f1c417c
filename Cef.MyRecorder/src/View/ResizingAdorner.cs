using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Adorner that draws four draggable corner thumbs on a Canvas child so the user can resize it;
    /// the element must sit in a Canvas for the left and top edge moves to work.
    /// </summary>
    public class ResizingAdorner : Adorner
    {    
        private VisualCollection _visualChildren;
        private Thumb _topLeft, _topRight, _bottomLeft, _bottomRight;

        public ResizingAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // The collection must exist before BuildAdornerCorner runs, since each thumb is added
            // to it.
            _visualChildren = new VisualCollection(this);
            BuildAdornerCorner(ref _topLeft, Cursors.SizeNWSE);
            BuildAdornerCorner(ref _topRight, Cursors.SizeNESW);
            BuildAdornerCorner(ref _bottomLeft, Cursors.SizeNESW);
            BuildAdornerCorner(ref _bottomRight, Cursors.SizeNWSE);

            _bottomLeft.DragDelta += new DragDeltaEventHandler(HandleBottomLeft);
            _bottomRight.DragDelta += new DragDeltaEventHandler(HandleBottomRight);
            _topLeft.DragDelta += new DragDeltaEventHandler(HandleTopLeft);
            _topRight.DragDelta += new DragDeltaEventHandler(HandleTopRight);
        }

        /// <summary>
        /// Creates a thumb only if the field is still null, so calling it twice for one corner
        /// never adds a duplicate visual.
        /// </summary>
        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            if (cornerThumb != null)
                return;

            cornerThumb = new Thumb();
            cornerThumb.Cursor = customizedCursor;

            // A 10 by 10 thumb also sets the smallest size a drag can shrink the element to.
            cornerThumb.Height = cornerThumb.Width = 10;
            cornerThumb.Opacity = 0.4;
            cornerThumb.Background = new SolidColorBrush(Colors.MediumBlue);
            _visualChildren.Add(cornerThumb);
        }

        /// <summary>
        /// Bottom-right drag grows width and height directly, because the top-left anchor stays
        /// fixed.
        /// </summary>
        private void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb dragThumb = sender as Thumb;

            if (adornedElement == null || dragThumb == null) return;

            FrameworkElement parentElement = adornedElement.Parent as FrameworkElement;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(adornedElement);

            // Change the size by the amount the user drags the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, dragThumb.DesiredSize.Width);
            adornedElement.Height = Math.Max(args.VerticalChange + adornedElement.Height, dragThumb.DesiredSize.Height);
        }

        private void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb dragThumb = sender as Thumb;

            if (adornedElement == null || dragThumb == null) return;

            FrameworkElement parentElement = adornedElement.Parent as FrameworkElement;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(adornedElement);

            // Change the size by the amount the user drags the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, dragThumb.DesiredSize.Width);
            // Dragging the top edge down by 20 turns height 100 into 80; moving Top by -(80 - 100)
            // = +20 keeps the bottom edge in place.
            double height = adornedElement.Height;
            double newHeight = Math.Max(adornedElement.Height - args.VerticalChange, dragThumb.DesiredSize.Height);
            double top = Canvas.GetTop(adornedElement);
            adornedElement.Height = newHeight;
            // Uses the clamped height, not the raw delta, so once the minimum is hit the element
            // stops moving instead of sliding away.
            Canvas.SetTop(adornedElement, top - (newHeight - height));
        }

        private void HandleTopLeft(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb dragThumb = sender as Thumb;

            if (adornedElement == null || dragThumb == null) return;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(adornedElement);

            // Change the size by the amount the user drags the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            double width = adornedElement.Width;
            // Left-edge drag: a change of -15 widens 100 to 115 and shifts Left by -15, so the
            // right edge stays where it was.
            double newWidth = Math.Max(adornedElement.Width - args.HorizontalChange, dragThumb.DesiredSize.Width);
            double left = Canvas.GetLeft(adornedElement);
            adornedElement.Width = newWidth;
            Canvas.SetLeft(adornedElement, left - (newWidth - width));

            double height = adornedElement.Height;
            double newHeight = Math.Max(adornedElement.Height - args.VerticalChange, dragThumb.DesiredSize.Height);
            double top = Canvas.GetTop(adornedElement);
            adornedElement.Height = newHeight;
            Canvas.SetTop(adornedElement, top - (newHeight - height));
        }

        private void HandleBottomLeft(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb dragThumb = sender as Thumb;

            if (adornedElement == null || dragThumb == null) return;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(adornedElement);

            // Change the size by the amount the user drags the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            adornedElement.Height = Math.Max(args.VerticalChange + adornedElement.Height, dragThumb.DesiredSize.Height);

            // Width is handled after height here; the two axes are independent, so the order does
            // not change the result.
            double width = adornedElement.Width;
            double newWidth = Math.Max(adornedElement.Width - args.HorizontalChange, dragThumb.DesiredSize.Width);
            double left = Canvas.GetLeft(adornedElement);
            adornedElement.Width = newWidth;
            Canvas.SetLeft(adornedElement, left - (newWidth - width));
        }

        /// <summary>
        /// Centres each thumb on a corner of the adorned element by offsetting it half its own
        /// size, e.g. a 10-wide thumb starts at -5.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double desiredWidth = AdornedElement.DesiredSize.Width;
            double desiredHeight = AdornedElement.DesiredSize.Height;
            // adornerWidth & adornerHeight are used for placement as well.
            double adornerWidth = this.DesiredSize.Width;
            double adornerHeight = this.DesiredSize.Height;

            _topLeft.Arrange(new Rect(-adornerWidth / 2, -adornerHeight / 2, adornerWidth, adornerHeight));
            _topRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, -adornerHeight / 2, adornerWidth, adornerHeight));
            _bottomLeft.Arrange(new Rect(-adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));
            _bottomRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));

            return finalSize;
        }

        /// <summary>
        /// An unset Width or Height is NaN, and NaN plus any drag delta stays NaN, so the measured
        /// size is copied in first.
        /// </summary>
        private void EnforceSize(FrameworkElement adornedElement)
        {
            // Equals is used because NaN == NaN is false in C#, while Equals treats two NaN values
            // as equal.
            if (adornedElement.Width.Equals(Double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (adornedElement.Height.Equals(Double.NaN))
                adornedElement.Height = adornedElement.DesiredSize.Height;

            FrameworkElement parent = adornedElement.Parent as FrameworkElement;
            if (parent != null)
            {
                // Caps the element at its parent's current size so a drag cannot push it past the
                // container.
                adornedElement.MaxHeight = parent.ActualHeight;
                adornedElement.MaxWidth = parent.ActualWidth;
            }
        }

        // Override the VisualChildrenCount and GetVisualChild properties to interface with the adorner's visual collection.
        protected override int VisualChildrenCount { get { return _visualChildren.Count; } }
        /// <summary>
        /// Index must be below VisualChildrenCount, which is always four after construction.
        /// </summary>
        protected override Visual GetVisualChild(int index) { return _visualChildren[index]; }
    }
}
