// Stand-in for the mapping runtime's map control (Esri.ArcGISRuntime.UI.Controls): a WPF Control
// that draws nothing. It keeps a viewpoint (centre and scale) and converts between screen and map
// positions from it; a click is a tap at the map position under the mouse, and taps feed the
// sketch editor while it is enabled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;

namespace Esri.ArcGISRuntime.UI.Controls
{
    /// <summary>
    /// Only the map location is carried here; the runtime's input event arguments also give the
    /// screen Position of the input.
    /// </summary>
    public sealed class GeoViewInputEventArgs : EventArgs
    {
        internal GeoViewInputEventArgs(MapPoint location) { Location = location; }
        public MapPoint Location { get; }
        public bool Handled { get; set; }
    }

    /// <summary>The elements shown over the view, each at its ViewOverlayAnchor.</summary>
    public class OverlayItemsControl : ItemsControl
    {
        internal OverlayItemsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(OverlayPanel)));
        }

        internal GeoView Owner { get; set; }
        internal OverlayPanel Panel { get; set; }
    }

    /// <summary>Places each element at the screen position of its anchor, by its alignment.</summary>
    internal class OverlayPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            var owner = ItemsControl.GetItemsOwner(this) as OverlayItemsControl;
            if (owner != null) owner.Panel = this;
            foreach (UIElement child in InternalChildren)
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var view = (ItemsControl.GetItemsOwner(this) as OverlayItemsControl)?.Owner as MapView;
            foreach (UIElement child in InternalChildren)
            {
                var anchor = GeoView.GetViewOverlayAnchor(child);
                Point pt = view == null || anchor == null ? new Point(double.NaN, double.NaN) : view.LocationToScreen(anchor);
                Size size = child.DesiredSize;
                if (double.IsNaN(pt.X) || double.IsNaN(pt.Y))
                {
                    child.Arrange(new Rect(new Point(-size.Width - 1, -size.Height - 1), size));
                    continue;
                }
                var fe = child as FrameworkElement;
                double left = pt.X, top = pt.Y;
                switch (fe?.HorizontalAlignment ?? HorizontalAlignment.Center)
                {
                    case HorizontalAlignment.Left: left -= size.Width; break;
                    case HorizontalAlignment.Center:
                    case HorizontalAlignment.Stretch: left -= size.Width / 2; break;
                }
                switch (fe?.VerticalAlignment ?? VerticalAlignment.Center)
                {
                    case VerticalAlignment.Top: top -= size.Height; break;
                    case VerticalAlignment.Center:
                    case VerticalAlignment.Stretch: top -= size.Height / 2; break;
                }
                child.Arrange(new Rect(new Point(left, top), size));
            }
            return finalSize;
        }
    }

    /// <summary>What an identify found in a layer (its features, and for a service its sublayers).</summary>
    public class IdentifyLayerResult
    {
        /// <summary>
        /// Only GeoElements and SublayerResults exist here, and the identify leaves both empty; the
        /// runtime's result also gives the layer content, popups and an error.
        /// </summary>
        internal IdentifyLayerResult() { }
        public IReadOnlyList<Data.Feature> GeoElements { get; } = new List<Data.Feature>();
        public IReadOnlyList<IdentifyLayerResult> SublayerResults { get; } = new List<IdentifyLayerResult>();
    }

    public abstract class GeoView : Control
    {
        private const double DefaultViewWidth = 800, DefaultViewHeight = 600;

        /// <summary>
        /// Registered as private here, whereas the runtime exposes ViewOverlayAnchorProperty as a
        /// public field.
        /// </summary>
        private static readonly DependencyProperty ViewOverlayAnchorProperty = DependencyProperty.RegisterAttached(
            "ViewOverlayAnchor", typeof(MapPoint), typeof(GeoView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        static GeoView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GeoView), new FrameworkPropertyMetadata(typeof(GeoView)));
        }

        /// <summary>The overlays are the view's one visual child, above its background.</summary>
        protected GeoView()
        {
            Overlays.Owner = this;
            AddVisualChild(Overlays);
            AddLogicalChild(Overlays);
        }

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => Overlays;

        protected override Size MeasureOverride(Size constraint)
        {
            Overlays.Measure(constraint);
            return new Size();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Overlays.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>No map is drawn: the view is its background colour, so that it takes the mouse.</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var color = (this as MapView)?.BackgroundGrid?.Color ?? System.Drawing.Color.White;
            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            drawingContext.DrawRectangle(brush, null, new Rect(RenderSize));
        }

        public static void SetViewOverlayAnchor(UIElement element, MapPoint value) => element.SetValue(ViewOverlayAnchorProperty, value);
        public static MapPoint GetViewOverlayAnchor(UIElement element) => (MapPoint)element.GetValue(ViewOverlayAnchorProperty);

        public GraphicsOverlayCollection GraphicsOverlays { get; } = new GraphicsOverlayCollection();
        public OverlayItemsControl Overlays { get; } = new OverlayItemsControl();

        /// <summary>Moves the overlays to the current positions of their anchors.</summary>
        protected void UpdateOverlays() => Overlays.Panel?.InvalidateArrange();
        public SelectionProperties SelectionProperties { get; set; } = new SelectionProperties();

        public event EventHandler<DrawStatusChangedEventArgs> DrawStatusChanged;
        public event EventHandler NavigationCompleted;
        public event EventHandler SpatialReferenceChanged;
        public event EventHandler<GeoViewInputEventArgs> GeoViewTapped;
        public event EventHandler<GeoViewInputEventArgs> GeoViewDoubleTapped;

        /// <summary>The view's size in device-independent pixels, a default before it is laid out.</summary>
        protected double ViewWidth => ActualWidth > 0 ? ActualWidth : DefaultViewWidth;
        protected double ViewHeight => ActualHeight > 0 ? ActualHeight : DefaultViewHeight;

        /// <summary>The stand-in draws nothing: the exported image is blank, at the view's size.</summary>
        public Task<RuntimeImage> ExportImageAsync()
        {
            int w = (int)Math.Round(ViewWidth), h = (int)Math.Round(ViewHeight);
            return Task.FromResult(new RuntimeImage(new byte[w * h * 4], w, h));
        }

        /// <summary>
        /// Navigation completes at once; drawing completes later on the dispatcher, after a caller
        /// awaiting the navigation has gone on.
        /// </summary>
        protected void RaiseNavigation()
        {
            UpdateOverlays();
            DrawStatusChanged?.Invoke(this, new DrawStatusChangedEventArgs(DrawStatus.InProgress));
            NavigationCompleted?.Invoke(this, EventArgs.Empty);
            Dispatcher.BeginInvoke(new Action(() => DrawStatusChanged?.Invoke(this, new DrawStatusChangedEventArgs(DrawStatus.Completed))),
                DispatcherPriority.Background);
        }

        protected void RaiseSpatialReferenceChanged() => SpatialReferenceChanged?.Invoke(this, EventArgs.Empty);

        protected abstract MapPoint ScreenToMap(Point screenPoint);

        /// <summary>Raises GeoViewTapped for a click at the position; returns whether a handler took it.</summary>
        protected bool RaiseTapped(Point position)
        {
            var args = new GeoViewInputEventArgs(ScreenToMap(position));
            GeoViewTapped?.Invoke(this, args);
            if (!args.Handled) OnTapped(args);
            return args.Handled;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var pos = e.GetPosition(this);
            var args = new GeoViewInputEventArgs(ScreenToMap(pos));
            GeoViewDoubleTapped?.Invoke(this, args);
            if (!args.Handled) OnDoubleTapped(args);
        }

        protected virtual void OnTapped(GeoViewInputEventArgs e) { }
        protected virtual void OnDoubleTapped(GeoViewInputEventArgs e) { }
    }

    public class MapView : GeoView
    {
        /// <summary>Pixels per inch, and metres per inch, relating a view's units per pixel to its scale.</summary>
        private const double Dpi = 96, MetersPerInch = 0.0254, MetersPerDegree = 111319.49079327357;

        private Map _map;
        private MapPoint _center;
        private double _scale = double.NaN;

        public MapView()
        {
            Focusable = true;
            SketchEditor = new SketchEditor();
        }

        public Map Map
        {
            get { return _map; }
            set
            {
                _map = value;
                var sr = value?.SpatialReference ?? value?.InitialViewpoint?.TargetGeometry?.SpatialReference;
                if (!SpatialReference.IsEqual(sr, SpatialReference))
                {
                    SpatialReference = sr;
                    RaiseSpatialReferenceChanged();
                }
            }
        }

        public SpatialReference SpatialReference { get; private set; }
        public SketchEditor SketchEditor { get; set; }
        private BackgroundGrid _grid = new BackgroundGrid();

        public BackgroundGrid BackgroundGrid
        {
            get { return _grid; }
            set { _grid = value; InvalidateVisual(); }
        }
        public LocationDisplay LocationDisplay { get; } = new LocationDisplay();
        public MapViewInteractionOptions InteractionOptions { get; set; } = new MapViewInteractionOptions();
        public double MapScale => _scale;

        /// <summary>Map units covered by one device-independent pixel at the current scale.</summary>
        public double UnitsPerPixel
        {
            get
            {
                if (double.IsNaN(_scale) || SpatialReference == null) return double.NaN;
                return _scale * MetersPerInch / Dpi / MetersPerUnit;
            }
        }

        public Polygon VisibleArea
        {
            get
            {
                if (_center == null || double.IsNaN(_scale)) return null;
                double w = ViewWidth * UnitsPerPixel / 2, h = ViewHeight * UnitsPerPixel / 2;
                return new Polygon(new Envelope(_center.X - w, _center.Y - h, _center.X + w, _center.Y + h, SpatialReference).AllPoints.ToList(), SpatialReference);
            }
        }

        private double MetersPerUnit => SpatialReference != null && SpatialReference.IsGeographic ? MetersPerDegree : 1;

        /// <summary>
        /// Moves the view to the viewpoint once the dispatcher has laid out and rendered what is
        /// pending. As in the runtime, drawing completes after the viewpoint is set.
        /// </summary>
        public async Task<bool> SetViewpointAsync(Viewpoint viewpoint)
        {
            if (viewpoint == null) return false;
            await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Background);
            if (SpatialReference == null)
            {
                SpatialReference = viewpoint.TargetGeometry.SpatialReference;
                RaiseSpatialReferenceChanged();
            }
            var target = GeometryEngine.Project(viewpoint.TargetGeometry, SpatialReference);
            if (target is MapPoint pt)
            {
                _center = pt;
                if (!double.IsNaN(viewpoint.TargetScale)) _scale = viewpoint.TargetScale;
                else if (double.IsNaN(_scale)) _scale = 1000000;
            }
            else
            {
                var env = target.Extent;
                _center = env.GetCenter();
                double upp = Math.Max(env.Width / ViewWidth, env.Height / ViewHeight);
                if (upp <= 0 || double.IsNaN(upp)) upp = double.IsNaN(UnitsPerPixel) ? 1 : UnitsPerPixel;
                _scale = upp * MetersPerUnit * Dpi / MetersPerInch;
            }
            RaiseNavigation();
            return true;
        }

        /// <summary>A new size keeps the centre and scale and shows a new visible area.</summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (_center != null) RaiseNavigation();
        }

        public Task<bool> SetViewpointScaleAsync(double scale)
        {
            if (_center == null) return Task.FromResult(false);
            return SetViewpointAsync(new Viewpoint(_center, scale));
        }

        public MapPoint ScreenToLocation(Point screenPoint) => ScreenToMap(screenPoint);

        /// <summary>The stand-in's layers hold no features, so an identify finds nothing.</summary>
        public Task<IdentifyLayerResult> IdentifyLayerAsync(Layer layer, Point screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults)
        {
            return Task.FromResult(new IdentifyLayerResult());
        }

        public Point LocationToScreen(MapPoint mapPoint)
        {
            if (_center == null) return new Point(double.NaN, double.NaN);
            var p = (MapPoint)GeometryEngine.Project(mapPoint, SpatialReference);
            double upp = UnitsPerPixel;
            return new Point(ViewWidth / 2 + (p.X - _center.X) / upp, ViewHeight / 2 - (p.Y - _center.Y) / upp);
        }

        protected override MapPoint ScreenToMap(Point screenPoint)
        {
            if (_center == null) return null;
            double upp = UnitsPerPixel;
            return new MapPoint(_center.X + (screenPoint.X - ViewWidth / 2) * upp, _center.Y - (screenPoint.Y - ViewHeight / 2) * upp, SpatialReference);
        }

        protected override void OnTapped(GeoViewInputEventArgs e)
        {
            if (SketchEditor.TakesInput && !SketchEditor.IsDragMode && e.Location != null) SketchEditor.AddPoint(e.Location);
        }

        #region Mouse: a click is a tap; a drag pans, or draws a box or a freehand sketch

        private Point? _ptDown;
        private MapPoint _centerDown;
        private bool _bDragged;
        private int _iClickCount;

        /// <summary>
        /// Only left-button clicks and drags are handled; unlike the runtime's MapView, the mouse
        /// wheel does not zoom here.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _ptDown = e.GetPosition(this);
            _iClickCount = e.ClickCount;
            _centerDown = _center;
            _bDragged = false;
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_ptDown == null || e.LeftButton != MouseButtonState.Pressed || _center == null) return;
            var down = _ptDown.Value;
            var pos = e.GetPosition(this);
            if (!_bDragged && Math.Abs(pos.X - down.X) < 4 && Math.Abs(pos.Y - down.Y) < 4) return;
            bool bFirst = !_bDragged;
            _bDragged = true;
            if (SketchEditor.TakesInput && SketchEditor.IsDragMode)
            {
                if (SketchEditor.IsFreehand)
                {
                    if (bFirst) SketchEditor.AddPoint(ScreenToMap(down));
                    SketchEditor.AddPoint(ScreenToMap(pos));
                }
                return;
            }
            double upp = UnitsPerPixel;
            _center = new MapPoint(_centerDown.X - (pos.X - down.X) * upp, _centerDown.Y + (pos.Y - down.Y) * upp, SpatialReference);
            UpdateOverlays();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            var down = _ptDown;
            _ptDown = null;
            if (down == null) return;
            var pos = e.GetPosition(this);
            if (!_bDragged)
            {
                // The second click of a double-click is the double tap, not another tap.
                if (_iClickCount < 2) RaiseTapped(pos);
                return;
            }
            if (SketchEditor.TakesInput && SketchEditor.IsDragMode)
            {
                if (SketchEditor.IsFreehand)
                    SketchEditor.CompleteCommand.Execute(null);
                else
                {
                    SketchEditor.AddPoint(ScreenToMap(down.Value));
                    SketchEditor.AddPoint(ScreenToMap(pos));
                }
                return;
            }
            if (_center != _centerDown) RaiseNavigation();
        }

        #endregion

        protected override void OnDoubleTapped(GeoViewInputEventArgs e)
        {
            if (SketchEditor.IsEnabled && SketchEditor.CompleteCommand.CanExecute(null)) SketchEditor.CompleteCommand.Execute(null);
        }
    }
}
