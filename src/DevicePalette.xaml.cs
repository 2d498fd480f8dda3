using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace HealthMonitor
{
    /// <summary>
    /// The devices not yet on the map. One is dragged out with a DeviceImageAdorner following the
    /// pointer, while icon placement is allowed; dropped on a MapIconCanvas, it moves from the
    /// unplaced to the placed icons at the place it was dropped.
    /// </summary>
    public partial class DevicePalette : UserControl
    {
        public static readonly DependencyProperty UnplacedIconsProperty =
            DependencyProperty.Register("UnplacedIcons", typeof(ObservableCollection<IconData>), typeof(DevicePalette));

        public static readonly DependencyProperty PlacedIconsProperty =
            DependencyProperty.Register("PlacedIcons", typeof(ObservableCollection<IconData>), typeof(DevicePalette));

        public static readonly DependencyProperty AllowIconPlacementProperty =
            DependencyProperty.Register("AllowIconPlacement", typeof(bool), typeof(DevicePalette));

        private IconData draggedIcon;
        private Point dragStart;
        private AdornerDecorator dragArea;
        private DeviceImageAdorner dragAdorner;

        public DevicePalette()
        {
            InitializeComponent();
        }

        public ObservableCollection<IconData> UnplacedIcons
        {
            get { return (ObservableCollection<IconData>)GetValue(UnplacedIconsProperty); }
            set { SetValue(UnplacedIconsProperty, value); }
        }

        public ObservableCollection<IconData> PlacedIcons
        {
            get { return (ObservableCollection<IconData>)GetValue(PlacedIconsProperty); }
            set { SetValue(PlacedIconsProperty, value); }
        }

        public bool AllowIconPlacement
        {
            get { return (bool)GetValue(AllowIconPlacementProperty); }
            set { SetValue(AllowIconPlacementProperty, value); }
        }

        private void Palette_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement pressed = e.OriginalSource as FrameworkElement;
            draggedIcon = pressed == null ? null : pressed.DataContext as IconData;
            dragStart = e.GetPosition(this);
        }

        /// <summary>
        /// Starts the drag once the pointer has moved past the system's drag distance, then moves
        /// the adorner with it.
        /// </summary>
        private void Palette_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragAdorner != null)
            {
                dragAdorner.UpdatePosition(e.GetPosition(dragArea.Child));
                return;
            }

            if (draggedIcon == null || e.LeftButton != MouseButtonState.Pressed || !AllowIconPlacement)
                return;

            Vector moved = e.GetPosition(this) - dragStart;
            if (Math.Abs(moved.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) <= SystemParameters.MinimumVerticalDragDistance)
                return;

            dragArea = DraggableExtender.FindAncestor<AdornerDecorator>(this);
            if (dragArea == null)
                return;

            dragAdorner = new DeviceImageAdorner(dragArea.Child, draggedIcon.DeviceType);
            dragArea.AdornerLayer.Add(dragAdorner);
            dragAdorner.UpdatePosition(e.GetPosition(dragArea.Child));
            CaptureMouse();
        }

        /// <summary>
        /// Drops the dragged device where the adorner's frame is, if that is on the map.
        /// </summary>
        private void Palette_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IconData icon = draggedIcon;
            draggedIcon = null;
            if (dragAdorner == null)
                return;

            dragArea.AdornerLayer.Remove(dragAdorner);
            dragAdorner = null;
            ReleaseMouseCapture();
            e.Handled = true;

            HitTestResult hit = VisualTreeHelper.HitTest(dragArea.Child, e.GetPosition(dragArea.Child));
            MapIconCanvas canvas = hit == null ? null : DraggableExtender.FindAncestor<MapIconCanvas>(hit.VisualHit);
            if (canvas == null)
                return;

            // The frame DeviceImageAdorner draws starts 25 left of and 30 above the pointer.
            Point drop = e.GetPosition(canvas);
            drop.Offset(-25, -30);
            Point placement = canvas.PositionWithRespectToBackground(drop);

            UnplacedIcons.Remove(icon);
            icon.IsPlaced = true;
            icon.PlacementX = placement.X;
            icon.PlacementY = placement.Y;
            PlacedIcons.Add(icon);
        }
    }

    //Helper class used to help with Drag-Drop in the Canvas
    public class DraggableExtender : DependencyObject
    {
        #region Private Static Fields

        /// <summary>
        /// Attached property; setting it to true on an element wires up mouse handlers that let it
        /// be dragged inside its parent Canvas.
        /// </summary>
        public static readonly DependencyProperty CanDragProperty =
            DependencyProperty.RegisterAttached("CanDrag", typeof(bool)
            , typeof(DraggableExtender)
            , new UIPropertyMetadata(false, OnChangeCanDragProperty));

        #endregion // Private Static Fields
        #region Private Fields

        /// <summary>
        /// Drag state is static and shared by all draggable elements, so only one drag can be in
        /// progress at a time.
        /// </summary>
        private static bool isDragging = false;

        #endregion // Private Fields

        #region Public Methods

        public static void SetCanDrag(UIElement element, bool value)
        {
            element.SetValue(CanDragProperty, value);
        }
        /// <summary>
        /// The second parameter is ignored; it only matches the getter's call shape.
        /// </summary>
        public static bool GetCanDrag(UIElement element, bool o)
        {
            return (bool)element.GetValue(CanDragProperty);
        }

        #endregion // Public Methods

        #region Private Methods

        private static void OnChangeCanDragProperty
            (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null) return;
            if (e.NewValue == e.OldValue) return;

            // Handlers are attached on true and detached on false, so toggling does not stack
            // duplicate handlers.
            if ((bool)e.NewValue)
            {
                element.PreviewMouseDown += element_PreviewMouseDown;
                element.PreviewMouseUp += element_PreviewMouseUp;
                element.PreviewMouseMove += element_PreviewMouseMove;
            }
            else
            {
                element.PreviewMouseDown -= element_PreviewMouseDown;
                element.PreviewMouseUp -= element_PreviewMouseUp;
                element.PreviewMouseMove -= element_PreviewMouseMove;
            }
        }
        /// <summary>
        /// Drag state kept between mouse down and mouse up: grab offset within the element, start
        /// point in the parent, and whether the release counted as a click.
        /// </summary>
        static Point offset;
        static Point InitialPos;
        static bool clicked;
        private static void element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on a button inside the element are left to the button and do not start a
            // drag.
            if (HasParentOfType<System.Windows.Controls.Button>(e.OriginalSource as DependencyObject))
            {
                return;
            }

            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            isDragging = true;
            // Capture keeps move and up events flowing to this element even when the pointer
            // leaves it.
            element.CaptureMouse();

            // the (e.GetPosition()) on both offset and InitialPos use difference references
            offset = e.GetPosition(element);
            InitialPos = e.GetPosition(element.Parent as UIElement);


            // Marking the event handled stops controls underneath from reacting to the same press.
            e.Handled = true;
        }

        private static void element_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // If not dragging, then return.
            if (!isDragging)
                return;

            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            Canvas canvas = element.Parent as Canvas;
            if (canvas == null)
            {
                return;
            }

            // Store the position of the mouse on the canvas into a Point object
            Point newPos = e.GetPosition(canvas);

            // Perform an "Offset" operation on the Point object.
            // This is so that the Point object corresponds to the top left corner of the rendering 
            // of the Element
            newPos.Offset(-offset.X, -offset.Y);
            // Example: pointer at (200,150) on the canvas with a grab offset of (20,10) puts the
            // element's top left at (180,140), so it does not jump under the cursor.
            element.SetValue(Canvas.LeftProperty, newPos.X);
            element.SetValue(Canvas.TopProperty, newPos.Y);
        }

        private static void element_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A press that started no drag (one on a button inside the element) ends none either.
            if (!isDragging)
            {
                return;
            }

            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Capture is released and dragging cleared before any later return, so a drop outside
            // a MapIconCanvas still ends the drag.
            element.ReleaseMouseCapture();

            isDragging = false;

            MapIconCanvas canvas = element.Parent as MapIconCanvas;
            if (canvas == null)
            {
                return;
            }

            Point currentPos = e.GetPosition(element.Parent as UIElement);
            Point pointerInElement = e.GetPosition(element);
            Point location = new Point();
            // Top left of the element in parent coordinates, by the same offset rule used while
            // moving.
            location.X = currentPos.X - pointerInElement.X;
            location.Y = currentPos.Y - pointerInElement.Y;

            Vector diff = InitialPos - currentPos;
            // Movement within the system drag threshold on both axes counts as a click, which
            // toggles the icon's details instead of only moving it.
            if (!(Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance) && !(Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                clicked = true;
            }

            CustomMapPanningZoom customMapPanningZoom = FindAncestor<CustomMapPanningZoom>(e.OriginalSource as DependencyObject);
            if (customMapPanningZoom != null)
            {
                MapIcon mapIcon = FindAncestor<MapIcon>(e.OriginalSource as DependencyObject);
                if (mapIcon != null)
                {
                    // If there was a previous icon placed and it was focused then we want to make note that it is no longer focused.
                    // we need to also check to see if the previous focused icon is the same as the current icon or not. If it IS then 
                    // we don't want to expand out the infopanel again, just update it. If it's a different icon then set the other icons's
                    // IsExpanded to false
                    if (!String.IsNullOrEmpty(customMapPanningZoom.FocusedIconIP))
                    {
                        foreach (MapIcon icon in customMapPanningZoom.PlacedIcons)
                        {
                            if (icon.IPAddress == customMapPanningZoom.FocusedIconIP)
                            {
                                icon.IsIconFocused = false;
                                if (mapIcon != icon) { icon.IsExpanded = false; }
                            }
                        }
                    }
                    // The flag is reset after use so a later real drag does not toggle the icon.
                    if (clicked)
                    {
                        mapIcon.IsExpanded = !mapIcon.IsExpanded;
                        clicked = false;
                    }

                    
                    mapIcon.IsIconFocused = true;
                    customMapPanningZoom.FocusedIconIP = mapIcon.IPAddress;
                    // The new focus is recorded before the selection command runs so handlers see
                    // the current icon.
                    customMapPanningZoom.SelectedIconChanged.Execute(null);
                    // Stored placement is converted relative to the map background so it survives
                    // panning and zooming.
                    Point placement = canvas.PositionWithRespectToBackground(location);
                    mapIcon.PlacementX = placement.X;
                    mapIcon.PlacementY = placement.Y;
                    mapIcon.UpdateSource(mapIcon);
                }
            }
        }
        /// <summary>
        /// Walks up the visual tree from the start element itself; returns null when no such
        /// ancestor exists. A null start throws in VisualTreeHelper.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current)
        where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }
        #endregion // Private Methods

        /// <summary>
        /// Checks only true ancestors, not the start element itself; a null start yields false.
        /// </summary>
        static bool HasParentOfType<T>(DependencyObject child) where T : DependencyObject
        {
            if (child == null)
                return false;

            var parent = VisualTreeHelper.GetParent(child);
            if (parent is T)
                return true;
            else
            {
                return HasParentOfType<T>(parent);
            }
        }
    }
}
