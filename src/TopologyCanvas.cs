/*
 * Draws a main icon left of centre and a column of connected icons right of centre, each joined to
 * the main icon by a cubic Bézier curve. Replacing either dependency property runs its change
 * callback, which calls ReloadCanvas with the current values of both. ReloadCanvas clears the
 * canvas and rebuilds it from ActualWidth and ActualHeight at that moment. Adding to or removing
 * from the collection itself raises no callback, so only assigning a new collection redraws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HealthMonitor.Helpers;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace HealthMonitor
{
    class TopologyCanvas : Canvas
    { 

        public TopologyIcon MainIcon
        {

            get { return (TopologyIcon)GetValue(MainIconProperty); }
            set { SetValue(MainIconProperty, value); }
        }

        public static readonly DependencyProperty MainIconProperty =
    DependencyProperty.Register("MainIcon", typeof(TopologyIcon), typeof(TopologyCanvas),
                                new UIPropertyMetadata(new PropertyChangedCallback(MainIconChangedHandler)));

        public ObservableCollection<TopologyIcon> ConnectedIconList
        {
            get { return (ObservableCollection<TopologyIcon>)GetValue(ConnectedIconListProperty); }
            set { SetValue(ConnectedIconListProperty, value); }
        }

        public static readonly DependencyProperty ConnectedIconListProperty =
            DependencyProperty.Register("ConnectedIconList", typeof(ObservableCollection<TopologyIcon>), typeof(TopologyCanvas),
                                        new UIPropertyMetadata(new PropertyChangedCallback(ConnectedIconListChangedHandler)));

        /// <summary>
        /// Used as both the width and the height of every icon in the layout.
        /// </summary>
        private double IconWidth { get => 50; }

        public static void MainIconChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TopologyCanvas canvas = (TopologyCanvas)sender;
            // NewValue is null when the property is cleared; ReloadCanvas then draws only the
            // connected icons.
            TopologyIcon iconMain = (TopologyIcon)e.NewValue;
            ReloadCanvas(canvas, iconMain, canvas.ConnectedIconList);
        }

        public static void ConnectedIconListChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            TopologyCanvas canvas = (TopologyCanvas)sender;
            ObservableCollection<TopologyIcon> connectedIcons = (ObservableCollection<TopologyIcon>)e.NewValue;

            // With a null collection no pings start, and ReloadCanvas draws only the main icon.
            if (connectedIcons != null)
            {
                foreach (TopologyIcon c in connectedIcons)
                {
                    // Each device is pinged on a worker thread, so a slow host does not hold up the
                    // redraw; one that does not answer is marked on the UI thread once its ping
                    // ends. A device that answers keeps the status it came with, so an alert's mark
                    // survives the redraw.
                    Task.Run(() =>
                    {
                        if (!PingCheck.IsOnline(c.DeviceName))
                            c.Dispatcher.BeginInvoke(new Action(() => c.DeviceStatus = IconStatus.PendingAlert));
                    });

                }
            }


            ReloadCanvas(canvas, canvas.MainIcon, connectedIcons);
        }

        public static void ReloadCanvas(TopologyCanvas canvas, TopologyIcon mainIcon, ObservableCollection<TopologyIcon> connectedIcons)
        {

            // The same icon objects are added again below, and a UIElement can have only one
            // visual parent, so they must be removed first.
            canvas.Children.Clear();

            // Example, 600 by 400 canvas: centredIconLeft is 275 and mainIconTop 175. The main
            // icon sits at left 150, 2.5 widths left of centre, and curves start at its right
            // edge, x 200, at its vertical middle, y 200.
            double centredIconLeft = (canvas.ActualWidth - canvas.IconWidth) / 2;
            double mainIconTop = (canvas.ActualHeight - canvas.IconWidth) / 2;
            double lineRelativeLeftPoint = centredIconLeft - 2.5 * canvas.IconWidth;
            double lineRelativeTopPoint = mainIconTop;
            double lineConnectedIconTopPoint = mainIconTop + canvas.IconWidth / 2;
            double lineConnectionIconLeft = lineRelativeLeftPoint + canvas.IconWidth;

            if (mainIcon != null)
            {
                canvas.Children.Add(mainIcon);
                SetTop(mainIcon, lineRelativeTopPoint);
                SetLeft(mainIcon, lineRelativeLeftPoint);
                // The high Z-index keeps the main icon above the curves, which are added later and
                // begin at its edge.
                Panel.SetZIndex(mainIcon, 9999);
            }


            if (connectedIcons != null && connectedIcons.Count > 0)
            {

                double rightIconLeft = (canvas.ActualWidth - canvas.IconWidth) / 2 + 2.5 * canvas.IconWidth;
                double firstConnectedIconTopLeft;

                // For odd counts the column is centred on the main icon: with 3 icons the first
                // top is 175 + 1 * 75 = 250, giving 250, 175, 100. With 4 it is 175 + 2 * 75 =
                // 325, giving 325, 250, 175, 100, one step further below than above. The divisions
                // are integer divisions.
                if (connectedIcons.Count % 2 != 0)
                {
                    firstConnectedIconTopLeft = lineRelativeTopPoint + (connectedIcons.Count - 1) / 2 * (canvas.IconWidth * 1.5);
                }
                else
                {
                    firstConnectedIconTopLeft = lineRelativeTopPoint + (connectedIcons.Count / 2) * (canvas.IconWidth * 1.5);
                }


                double[] top = new double[connectedIcons.Count];
                for (int i = 0; i < top.Length; i++)
                {
                    // Index 0 is the lowest icon, and each next one is 75 higher, leaving 25
                    // between icons.
                    top[i] = firstConnectedIconTopLeft - (i * (canvas.IconWidth * 1.5));
                }

                double[,] controlPoint = new double[connectedIcons.Count, 4];

                for (int i = 0; i < controlPoint.GetLength(0); i++)
                {

                    // The start y moves 10% of the way from the main icon's middle toward the
                    // target's top, clamped to ±25. For top 325, the offset is (325 - 200) * 0.1 =
                    // 12.5, so the start is 212.5. For top 500, the offset of 30 is clamped to 25,
                    // giving 225.
                    if ((top[i] - lineConnectedIconTopPoint) * (0.1) > canvas.IconWidth / 2)
                    {
                        controlPoint[i, 0] = lineConnectedIconTopPoint + canvas.IconWidth / 2;
                    }
                    else if ((top[i] - lineConnectedIconTopPoint) * (0.1) < -canvas.IconWidth / 2)
                    {
                        controlPoint[i, 0] = lineConnectedIconTopPoint - canvas.IconWidth / 2;
                    }
                    else
                    {
                        controlPoint[i, 0] = lineConnectedIconTopPoint + (top[i] - lineConnectedIconTopPoint) * (0.1);
                    }

                    // The control points sit 30% and 70% of the way toward the target's top, and
                    // the end is the target's vertical middle.
                    controlPoint[i, 1] = lineConnectedIconTopPoint + (top[i] - lineConnectedIconTopPoint) * (0.3);
                    controlPoint[i, 2] = lineConnectedIconTopPoint + (top[i] - lineConnectedIconTopPoint) * (0.7);
                    controlPoint[i, 3] = top[i] + canvas.IconWidth / 2;

                }

                for (int i = 0; i < connectedIcons.Count; i++)
                {
                    canvas.Children.Add(connectedIcons[i]);
                    SetLeft(connectedIcons[i], rightIconLeft);
                    SetTop(connectedIcons[i], top[i]);

                    // Three points make one cubic Bézier. In the example its control x values are
                    // 237.5 and 337.5, the midpoints on either side of the centre slot, and it
                    // ends at x 400, the left edge of the connected column.
                    PolyBezierSegment lines = new PolyBezierSegment();
                    Point start = new Point(lineConnectionIconLeft, controlPoint[i, 0]);
                    lines.Points.Add(new Point(centredIconLeft - (centredIconLeft - lineConnectionIconLeft) / 2, controlPoint[i, 1]));
                    lines.Points.Add(new Point(((rightIconLeft - centredIconLeft) / 2) + centredIconLeft, controlPoint[i, 2]));
                    lines.Points.Add(new Point(rightIconLeft, controlPoint[i, 3]));

                    Path path = new Path();
                    path.Stroke = Brushes.Black;
                    path.Fill = Brushes.Transparent;
                    path.StrokeThickness = 1;
                    path.Data = new PathGeometry(new PathFigure[] { new PathFigure(start, new PathSegment[] { lines }, false) });
                    canvas.Children.Add(path);
                }
            }
        }
    }
}
