/*
 * Draws a drag preview on an adorner layer: a frame image with a device-type icon inside it, both
 * looked up through IconManager and placed around a pointer point. Callers move the preview with
 * UpdatePosition, which stores the point and forces a redraw.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace HealthMonitor
{
    class DeviceImageAdorner : Adorner
    {
        private Point pointerLocation;
        private string deviceType;

        public Point PointerLocation
        {
            get { return pointerLocation; }
            set { pointerLocation = value; }
        }

        public DeviceImageAdorner(UIElement adornedElement, string deviceType) : base(adornedElement)
        {
            // The preview ignores hit tests, so hit tests under the pointer find the element
            // beneath the preview, not the preview itself.
            IsHitTestVisible = false;
            this.deviceType = deviceType;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The frame is 50 wide and 65 tall, starting 25 left of and 30 above the pointer: a
            // pointer at (100,100) gives a frame from (75,70) to (125,135).
            Rect DeviceBoundingRectangle = new Rect(PointerLocation.X - 25, PointerLocation.Y - 30, 50, 65);

            // The icon is 45 square, inset 2.5 from each side of the frame and sharing its top
            // edge.
            Rect ImageBoundingRectangle = new Rect(PointerLocation.X - 22.5, PointerLocation.Y - 30, 45, 45);

            DrawingGroup dg = new DrawingGroup();
            dg.Children.Add(new ImageDrawing(IconManager.GetImage("MovingCanvas"), DeviceBoundingRectangle));
            dg.Children.Add(new ImageDrawing(IconManager.GetImage(deviceType), ImageBoundingRectangle));

            // The group's bounds equal the frame rectangle, so drawing into that same rectangle
            // leaves the images unscaled.
            drawingContext.DrawImage(new DrawingImage(dg), DeviceBoundingRectangle);
        }

        public void UpdatePosition(Point location)
        {
            PointerLocation = location;
            // Setting the point alone does not repaint; this makes OnRender run again with the new
            // position.
            InvalidateVisual();
        }
    }
}
