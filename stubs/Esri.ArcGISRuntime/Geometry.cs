// Stand-in for the mapping runtime's geometry types (Esri.ArcGISRuntime.Geometry): plain planar
// geometry. Sizes, centres, builders and unit conversions are computed here; topological operations
// hand on to NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using Nts = NetTopologySuite.Geometries;

namespace Esri.ArcGISRuntime.Geometry
{
    public enum GeometryType { Unknown = -1, Point = 1, Envelope = 2, Polyline = 3, Polygon = 4, Multipoint = 5 }

    public enum GeometryDimension { Point = 0, Curve = 1, Area = 2 }

    public abstract class Geometry
    {
        protected Geometry(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }
        public abstract bool IsEmpty { get; }
        public abstract GeometryType GeometryType { get; }
        public abstract Envelope Extent { get; }
        /// <summary>Only straight segments are built here.</summary>
        public bool HasCurves => false;

        public GeometryDimension Dimension
        {
            get
            {
                switch (GeometryType)
                {
                    case GeometryType.Polyline: return GeometryDimension.Curve;
                    case GeometryType.Polygon:
                    case GeometryType.Envelope: return GeometryDimension.Area;
                    default: return GeometryDimension.Point;
                }
            }
        }

        internal abstract IEnumerable<MapPoint> AllPoints { get; }
        internal abstract Geometry MapPoints(Func<MapPoint, MapPoint> map, SpatialReference sr);
    }

    public class MapPoint : Geometry
    {
        /// <summary>
        /// This constructor is internal here and leaves the spatial reference null, while the
        /// runtime offers MapPoint(x, y) as a public constructor.
        /// </summary>
        internal MapPoint(double x, double y) : this(x, y, null) { }
        public MapPoint(double x, double y, SpatialReference spatialReference) : base(spatialReference)
        {
            X = x; Y = y;
        }

        public double X { get; }
        public double Y { get; }
        public override bool IsEmpty => double.IsNaN(X) || double.IsNaN(Y);
        public override GeometryType GeometryType => GeometryType.Point;
        public override Envelope Extent => new Envelope(X, Y, X, Y, SpatialReference);
        internal override IEnumerable<MapPoint> AllPoints { get { yield return this; } }
        internal override Geometry MapPoints(Func<MapPoint, MapPoint> map, SpatialReference sr)
        {
            var p = map(this);
            return new MapPoint(p.X, p.Y, sr);
        }
    }

    public class Envelope : Geometry
    {
        public Envelope(double x1, double y1, double x2, double y2, SpatialReference spatialReference) : base(spatialReference)
        {
            XMin = Math.Min(x1, x2); XMax = Math.Max(x1, x2);
            YMin = Math.Min(y1, y2); YMax = Math.Max(y1, y2);
        }

        public double XMin { get; }
        public double YMin { get; }
        public double XMax { get; }
        public double YMax { get; }
        public double Width => XMax - XMin;
        public double Height => YMax - YMin;
        public MapPoint GetCenter() => new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);
        public override bool IsEmpty => double.IsNaN(XMin) || double.IsNaN(YMin);
        public override GeometryType GeometryType => GeometryType.Envelope;
        public override Envelope Extent => this;
        internal override IEnumerable<MapPoint> AllPoints
        {
            get
            {
                yield return new MapPoint(XMin, YMin, SpatialReference);
                yield return new MapPoint(XMin, YMax, SpatialReference);
                yield return new MapPoint(XMax, YMax, SpatialReference);
                yield return new MapPoint(XMax, YMin, SpatialReference);
            }
        }
        internal override Geometry MapPoints(Func<MapPoint, MapPoint> map, SpatialReference sr)
        {
            var a = map(new MapPoint(XMin, YMin, SpatialReference));
            var b = map(new MapPoint(XMax, YMax, SpatialReference));
            return new Envelope(a.X, a.Y, b.X, b.Y, sr);
        }
    }

    public class Multipoint : Geometry
    {
        public Multipoint(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(spatialReference)
        {
            Points = points.ToList();
        }
        public IReadOnlyList<MapPoint> Points { get; }
        public override bool IsEmpty => Points.Count == 0;
        public override GeometryType GeometryType => GeometryType.Multipoint;
        public override Envelope Extent => GeometryEngine.ExtentOf(Points, SpatialReference);
        internal override IEnumerable<MapPoint> AllPoints => Points;
        internal override Geometry MapPoints(Func<MapPoint, MapPoint> map, SpatialReference sr)
        {
            return new Multipoint(Points.Select(map).Select(p => new MapPoint(p.X, p.Y, sr)).ToList(), sr);
        }
    }

    /// <summary>A part of a polyline or polygon: a path or ring of points.</summary>
    public class ReadOnlyPart
    {
        /// <summary>
        /// In this stub a part holds its vertices as points. The runtime's ReadOnlyPart is a
        /// read-only list of segments that also exposes its points.
        /// </summary>
        internal ReadOnlyPart(IEnumerable<MapPoint> points)
        {
            Points = points.ToList();
        }
        public IReadOnlyList<MapPoint> Points { get; }
        public int PointCount => Points.Count;
        internal MapPoint EndPoint => Points.LastOrDefault();
    }

    public class ReadOnlyPartCollection : List<ReadOnlyPart>
    {
        internal ReadOnlyPartCollection(IEnumerable<ReadOnlyPart> parts) : base(parts) { }
    }

    public abstract class Segment
    {
        protected Segment(MapPoint start, MapPoint end) { StartPoint = start; EndPoint = end; }
        public MapPoint StartPoint { get; }
        public MapPoint EndPoint { get; }
    }

    /// <summary>The stand-in builds no segments.</summary>
    public class LineSegment : Segment
    {
        private LineSegment() : base(null, null) { }
    }

    public abstract class Multipart : Geometry
    {
        protected Multipart(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(spatialReference)
        {
            Parts = new ReadOnlyPartCollection(parts.Select(p => new ReadOnlyPart(p)));
        }
        public ReadOnlyPartCollection Parts { get; }
        public override bool IsEmpty => Parts.All(p => p.PointCount == 0);
        public override Envelope Extent => GeometryEngine.ExtentOf(AllPoints, SpatialReference);
        internal override IEnumerable<MapPoint> AllPoints => Parts.SelectMany(p => p.Points);
    }

    public class Polyline : Multipart
    {
        public Polyline(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(new[] { points }, spatialReference) { }
        public Polyline(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(parts, spatialReference) { }
        public override GeometryType GeometryType => GeometryType.Polyline;
        internal override Geometry MapPoints(Func<MapPoint, MapPoint> map, SpatialReference sr)
        {
            return new Polyline(Parts.Select(p => p.Points.Select(map).ToList()).ToList(), sr);
        }
    }

    public class Polygon : Multipart
    {
        public Polygon(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(new[] { points }, spatialReference) { }
        public Polygon(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(parts, spatialReference) { }
        public override GeometryType GeometryType => GeometryType.Polygon;
        internal override Geometry MapPoints(Func<MapPoint, MapPoint> map, SpatialReference sr)
        {
            return new Polygon(Parts.Select(p => p.Points.Select(map).ToList()).ToList(), sr);
        }
    }

    /// <summary>A part that a builder edits.</summary>
    public class Part : List<MapPoint>
    {
        /// <summary>
        /// This part is a list of points with no public constructor. The runtime's Part is an
        /// editable list of segments that callers can create themselves, for example with a spatial
        /// reference.
        /// </summary>
        internal Part() { }
        public int PointCount => Count;
        public void AddPoint(MapPoint point) => Add(point);
        public void RemovePoint(int index) => RemoveAt(index);
    }

    public class PartCollection : List<Part>
    {
    }

    public abstract class GeometryBuilder<T> where T : Geometry
    {
        protected GeometryBuilder(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        internal SpatialReference SpatialReference { get; }
        public abstract T ToGeometry();
    }

    public abstract class MultipartBuilder<T> : GeometryBuilder<T> where T : Multipart
    {
        protected MultipartBuilder(SpatialReference spatialReference) : base(spatialReference) { }
        public PartCollection Parts { get; } = new PartCollection();
        public void AddPart(IEnumerable<Segment> segments)
        {
            var part = new Part();
            foreach (var seg in segments)
            {
                if (part.Count == 0) part.Add(seg.StartPoint);
                part.Add(seg.EndPoint);
            }
            Parts.Add(part);
        }
        public void AddPoint(MapPoint point)
        {
            if (Parts.Count == 0) Parts.Add(new Part());
            Parts[Parts.Count - 1].Add(point);
        }
        public void AddPoint(double x, double y) => AddPoint(new MapPoint(x, y, SpatialReference));
        protected IEnumerable<IEnumerable<MapPoint>> PartPoints => Parts.Select(p => p.ToList()).ToList();
    }

    public class PolylineBuilder : MultipartBuilder<Polyline>
    {
        public PolylineBuilder(SpatialReference spatialReference) : base(spatialReference) { }
        public override Polyline ToGeometry() => new Polyline(PartPoints, SpatialReference);
    }

    public class PolygonBuilder : MultipartBuilder<Polygon>
    {
        public PolygonBuilder(SpatialReference spatialReference) : base(spatialReference) { }
        public override Polygon ToGeometry() => new Polygon(PartPoints, SpatialReference);
    }

    public class EnvelopeBuilder : GeometryBuilder<Envelope>
    {
        public EnvelopeBuilder(SpatialReference spatialReference) : base(spatialReference) { }
        public EnvelopeBuilder(Envelope envelope) : base(envelope.SpatialReference)
        {
            SetXY(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax);
        }
        private double XMin { get; set; } = double.NaN;
        private double YMin { get; set; } = double.NaN;
        private double XMax { get; set; } = double.NaN;
        private double YMax { get; set; } = double.NaN;
        public double Width => XMax - XMin;
        public double Height => YMax - YMin;
        private void SetXY(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin; YMin = yMin; XMax = xMax; YMax = yMax;
        }
        public void ReplaceGeometry(Envelope envelope) => SetXY(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax);

        public void CenterAt(MapPoint center)
        {
            double w = Width / 2, h = Height / 2;
            SetXY(center.X - w, center.Y - h, center.X + w, center.Y + h);
        }
        public void Expand(double factor)
        {
            double cx = (XMin + XMax) / 2, cy = (YMin + YMax) / 2;
            double w = Width * factor / 2, h = Height * factor / 2;
            SetXY(cx - w, cy - h, cx + w, cy + h);
        }
        public override Envelope ToGeometry() => new Envelope(XMin, YMin, XMax, YMax, SpatialReference);
    }
}
