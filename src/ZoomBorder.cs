using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HealthMonitor
{
    /// <summary>
    /// A border whose child can be panned and zoomed: dragging with the left button moves the
    /// child, the wheel zooms it about the pointer. Presses that a child marks handled (an icon
    /// being dragged) do not pan.
    /// </summary>
    public class ZoomBorder : Border
    {
        private Point origin;
        private Point start;

        public ZoomBorder()
        {
            MouseWheel += OnMouseWheel;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseMove += OnMouseMove;
        }

        /// <summary>
        /// A new child gets the scale and translation the border works on.
        /// </summary>
        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (value != null && value != base.Child)
                {
                    TransformGroup group = new TransformGroup();
                    group.Children.Add(new ScaleTransform());
                    group.Children.Add(new TranslateTransform());
                    value.RenderTransform = group;
                    value.RenderTransformOrigin = new Point(0, 0);
                }

                base.Child = value;
            }
        }

        private ScaleTransform Scale
        {
            get { return (ScaleTransform)((TransformGroup)Child.RenderTransform).Children[0]; }
        }

        private TranslateTransform Translate
        {
            get { return (TranslateTransform)((TransformGroup)Child.RenderTransform).Children[1]; }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Child == null)
                return;

            // The point under the pointer stays where it is while the scale changes.
            double zoom = e.Delta > 0 ? 1.2 : 1 / 1.2;
            Point relative = e.GetPosition(Child);

            Translate.X -= relative.X * Scale.ScaleX * (zoom - 1);
            Translate.Y -= relative.Y * Scale.ScaleY * (zoom - 1);
            Scale.ScaleX *= zoom;
            Scale.ScaleY *= zoom;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Child == null)
                return;

            start = e.GetPosition(this);
            origin = new Point(Translate.X, Translate.Y);
            Cursor = Cursors.Hand;
            CaptureMouse();
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Child == null)
                return;

            ReleaseMouseCapture();
            Cursor = Cursors.Arrow;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Child == null || !IsMouseCaptured)
                return;

            Vector moved = start - e.GetPosition(this);
            Translate.X = origin.X - moved.X;
            Translate.Y = origin.Y - moved.Y;
        }
    }
}
