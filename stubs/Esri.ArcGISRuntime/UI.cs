// Stand-in for the mapping runtime's view types (Esri.ArcGISRuntime.UI): graphics, overlays and the
// sketch editor hold and build geometry; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// Graphics, overlays and view options that only store their values, with a SketchEditor that
    /// builds geometry from the points it is given. Unlike the ArcGIS Runtime editor, it has no
    /// vertex editing after drawing: once started, it only adds points, undoes the last point,
    /// completes or cancels.
    /// </summary>
    public class Graphic
    {
        public Graphic() { }
        public Graphic(Geometry.Geometry geometry, Symbol symbol) { Geometry = geometry; Symbol = symbol; }
        public Geometry.Geometry Geometry { get; set; }
        public Symbol Symbol { get; set; }
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
    }

    public class GraphicCollection : ObservableCollection<Graphic>
    {
    }

    public class GraphicsOverlay
    {
        public string Id { get; set; }
        public GraphicCollection Graphics { get; } = new GraphicCollection();
        public IList<Mapping.LabelDefinition> LabelDefinitions { get; } = new List<Mapping.LabelDefinition>();
        public bool LabelsEnabled { get; set; }
    }

    public class GraphicsOverlayCollection : ObservableCollection<GraphicsOverlay>
    {
    }

    public class SelectionProperties
    {
        public Color Color { get; set; } = Color.Cyan;
    }

    public class BackgroundGrid
    {
        public Color Color { get; set; } = Color.White;
        public Color GridLineColor { get; set; } = Color.LightGray;
    }

    public class MapViewInteractionOptions
    {
        public bool IsRotateEnabled { get; set; } = true;
    }

    public enum DrawStatus { InProgress = 0, Completed = 1 }

    public sealed class DrawStatusChangedEventArgs : EventArgs
    {
        internal DrawStatusChangedEventArgs(DrawStatus status) { Status = status; }
        public DrawStatus Status { get; }
    }

    /// <summary>An image the view exports: its pixels in 32-bit BGRA rows.</summary>
    public sealed class RuntimeImage
    {
        internal RuntimeImage(byte[] pixels, int width, int height) { Pixels = pixels; Width = width; Height = height; }
        internal byte[] Pixels { get; }
        internal int Width { get; }
        internal int Height { get; }
    }

    public static class RuntimeImageExtensions
    {
        /// <summary>The image as a WPF bitmap.</summary>
        public static Task<System.Windows.Media.ImageSource> ToImageSourceAsync(this RuntimeImage image)
        {
            var bmp = System.Windows.Media.Imaging.BitmapSource.Create(image.Width, image.Height, 96, 96,
                System.Windows.Media.PixelFormats.Bgra32, null, image.Pixels, image.Width * 4);
            return Task.FromResult<System.Windows.Media.ImageSource>(bmp);
        }
    }

    #region Sketch

    public enum SketchCreationMode { Point, Polyline, FreehandLine, FreehandPolygon, Rectangle, Square, Circle }
    public enum SketchResizeMode { None, Stretch }
    public enum SketchVertexEditMode { InteractionEdit }

    public class SketchEditConfiguration
    {
        public bool AllowMove { get; set; } = true;
        public bool AllowRotate { get; set; } = true;
        public bool AllowVertexEditing { get; set; } = true;
        public bool RequireSelectionBeforeDrag { get; set; }
        public SketchResizeMode ResizeMode { get; set; } = SketchResizeMode.Stretch;
        public SketchVertexEditMode VertexEditMode { get; set; } = SketchVertexEditMode.InteractionEdit;
    }

    public class SketchStyle
    {
        public Symbol FeedbackFillSymbol { get; set; } = new SimpleFillSymbol(SimpleFillSymbolStyle.Solid, Color.FromArgb(64, Color.Gray), null);
        public Symbol FeedbackLineSymbol { get; set; } = new SimpleLineSymbol(SimpleLineSymbolStyle.Dash, Color.Gray, 1);
        public Symbol FeedbackVertexSymbol { get; set; } = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.Gray, 5);
        public Symbol FillSymbol { get; set; } = new SimpleFillSymbol(SimpleFillSymbolStyle.Solid, Color.FromArgb(64, Color.Blue), null);
        public Symbol LineSymbol { get; set; } = new SimpleLineSymbol(SimpleLineSymbolStyle.Solid, Color.Blue, 2);
        public Symbol MidVertexSymbol { get; set; } = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.White, 5);
        public Symbol RotateSymbol { get; set; } = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.Blue, 8);
        public Symbol ScaleSymbol { get; set; } = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Square, Color.Blue, 8);
        public Symbol SelectedMidVertexSymbol { get; set; } = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Circle, Color.Cyan, 5);
        public Symbol SelectedVertexSymbol { get; set; } = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Square, Color.Cyan, 8);
        public bool ShowNumbersForVertices { get; set; }
        public Symbol TransformBoxSymbol { get; set; } = new SimpleLineSymbol(SimpleLineSymbolStyle.Dash, Color.Gray, 1);
        public Symbol VertexSymbol { get; set; } = new SimpleMarkerSymbol(SimpleMarkerSymbolStyle.Square, Color.Blue, 8);
        public Symbol VertexTextSymbol { get; set; } = new TextSymbol();
    }

    public sealed class GeometryChangedEventArgs : EventArgs
    {
        internal GeometryChangedEventArgs(Geometry.Geometry newGeometry) { NewGeometry = newGeometry; }
        public Geometry.Geometry NewGeometry { get; }
    }

    /// <summary>
    /// Builds a geometry from the points it is given (by its AddCommand or by the view's taps) until
    /// it is completed or cancelled.
    /// </summary>
    public class SketchEditor
    {
        private readonly List<MapPoint> _points = new List<MapPoint>();
        private TaskCompletionSource<Geometry.Geometry> _tcs;

        /// <summary>
        /// The constructor is internal here, so code outside this assembly cannot create a
        /// SketchEditor, while ArcGIS Runtime gives it a public constructor.
        /// </summary>
        internal SketchEditor()
        {
            AddCommand = new SketchCommand(p => IsActive && p is MapPoint, p => AddPoint((MapPoint)p));
            UndoCommand = new SketchCommand(p => IsActive && _points.Count > 0, p => { _points.RemoveAt(_points.Count - 1); RaiseChanged(); });
            CompleteCommand = new SketchCommand(p => IsActive && Geometry != null, p => Finish(false));
            CancelCommand = new SketchCommand(p => IsActive, p => Finish(true));
        }

        public SketchStyle Style { get; set; } = new SketchStyle();
        public SketchEditConfiguration EditConfiguration { get; set; } = new SketchEditConfiguration();
        internal SketchCreationMode? CreationMode { get; private set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public Geometry.Geometry Geometry { get; private set; }
        internal SpatialReference SpatialReference { get; set; }
        internal bool IsActive => _tcs != null;

        /// <summary>Whether the view's taps and drags go to the sketch: only while it is started and enabled.</summary>
        internal bool TakesInput => IsActive && IsEnabled;

        /// <summary>Modes drawn by dragging: boxes and shapes from two corners, and freehand lines.</summary>
        internal bool IsDragMode => IsFreehand || CreationMode == SketchCreationMode.Rectangle || CreationMode == SketchCreationMode.Square
            || CreationMode == SketchCreationMode.Circle;

        internal bool IsFreehand => CreationMode == SketchCreationMode.FreehandLine || CreationMode == SketchCreationMode.FreehandPolygon;

        public ICommand AddCommand { get; }
        public ICommand UndoCommand { get; }
        public ICommand CompleteCommand { get; }
        public ICommand CancelCommand { get; }

        public event EventHandler<GeometryChangedEventArgs> GeometryChanged;

        /// <summary>
        /// drawAndEdit is ignored here, unlike ArcGIS Runtime, where false makes the task complete
        /// as soon as the shape is drawn.
        /// </summary>
        public Task<Geometry.Geometry> StartAsync(SketchCreationMode creationMode, bool drawAndEdit = true)
        {
            return StartAsync(creationMode, EditConfiguration);
        }

        /// <summary>
        /// The editConfiguration argument is not stored, so it has no effect here, while ArcGIS
        /// Runtime applies it to the sketch being started.
        /// </summary>
        public Task<Geometry.Geometry> StartAsync(SketchCreationMode creationMode, SketchEditConfiguration editConfiguration)
        {
            if (_tcs != null) Finish(true);
            CreationMode = creationMode;
            _points.Clear();
            Geometry = null;
            _tcs = new TaskCompletionSource<Geometry.Geometry>();
            return _tcs.Task;
        }

        internal void AddPoint(MapPoint point)
        {
            _points.Add(point);
            RaiseChanged();
            var mode = CreationMode;
            bool twoCorner = IsDragMode && !IsFreehand;
            // The task completes by itself on the first point in Point mode and on the second
            // corner in Rectangle, Square and Circle modes, even though StartAsync defaults
            // drawAndEdit to true; with that setting, ArcGIS Runtime keeps the shape open for
            // editing until CompleteCommand runs.
            if (mode == SketchCreationMode.Point || (twoCorner && _points.Count == 2))
                Finish(false);
        }

        private void Finish(bool cancel)
        {
            var tcs = _tcs;
            _tcs = null;
            CreationMode = null;
            if (tcs == null) return;
            if (cancel) tcs.TrySetCanceled();
            else tcs.TrySetResult(Geometry);
        }

        private void RaiseChanged()
        {
            Geometry = Build();
            GeometryChanged?.Invoke(this, new GeometryChangedEventArgs(Geometry));
        }

        private Geometry.Geometry Build()
        {
            if (_points.Count == 0) return null;
            var sr = _points[0].SpatialReference ?? SpatialReference;
            switch (CreationMode)
            {
                case SketchCreationMode.Point:
                    return _points[_points.Count - 1];
                case SketchCreationMode.Polyline:
                case SketchCreationMode.FreehandLine:
                    return _points.Count < 2 ? null : new Polyline(_points.ToList(), sr);
                case SketchCreationMode.Rectangle:
                case SketchCreationMode.Square:
                case SketchCreationMode.Circle:
                    if (_points.Count < 2) return null;
                    var a = _points[0];
                    var b = _points[_points.Count - 1];
                    if (CreationMode != SketchCreationMode.Rectangle)
                    {
                        double side = Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
                        b = new MapPoint(a.X + (b.X < a.X ? -side : side), a.Y + (b.Y < a.Y ? -side : side), sr);
                    }
                    if (CreationMode != SketchCreationMode.Circle)
                        return new Polygon(new Envelope(a.X, a.Y, b.X, b.Y, sr).AllPoints.ToList(), sr);
                    // The circle inscribed in the dragged square, as a ring of 64 points.
                    double cx = (a.X + b.X) / 2, cy = (a.Y + b.Y) / 2, r = Math.Abs(b.X - a.X) / 2;
                    return new Polygon(Enumerable.Range(0, 64).Select(i => new MapPoint(
                        cx + r * Math.Cos(i * Math.PI / 32), cy + r * Math.Sin(i * Math.PI / 32), sr)).ToList(), sr);
                default:
                    return _points.Count < 3 ? null : new Polygon(_points.ToList(), sr);
            }
        }

        private sealed class SketchCommand : ICommand
        {
            private readonly Func<object, bool> _canExecute;
            private readonly Action<object> _execute;
            public SketchCommand(Func<object, bool> canExecute, Action<object> execute) { _canExecute = canExecute; _execute = execute; }
            public event EventHandler CanExecuteChanged { add { CommandManager.RequerySuggested += value; } remove { CommandManager.RequerySuggested -= value; } }
            public bool CanExecute(object parameter) => _canExecute(parameter);
            public void Execute(object parameter) { if (CanExecute(parameter)) _execute(parameter); }
        }
    }

    #endregion
}
