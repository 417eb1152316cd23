// Stand-in for the mapping runtime's GeometryEngine (Esri.ArcGISRuntime.Geometry): planar length and
// area are computed here; topological operations hand on to NetTopologySuite; Project converts
// between WGS84 (4326) and Web Mercator (3857) with the spherical formulas.
using System;
using System.Collections.Generic;
using System.Linq;
using Nts = NetTopologySuite.Geometries;

namespace Esri.ArcGISRuntime.Geometry
{
    public static class GeometryEngine
    {
        private const double EarthRadius = 6378137.0;
        private static readonly Nts.GeometryFactory Factory = new Nts.GeometryFactory();

        #region Projection

        /// <summary>
        /// This supports only geographic to Web Mercator and back, and takes any geographic input
        /// as WGS84 degrees on a sphere. Every other pair throws ArgumentException, whereas the
        /// runtime projects between any pair of supported spatial references.
        /// </summary>
        public static Geometry Project(Geometry geometry, SpatialReference outputSpatialReference)
        {
            if (geometry == null) return null;
            var from = geometry.SpatialReference;
            if (from == null || outputSpatialReference == null || from.Equals(outputSpatialReference))
                return geometry;
            Func<MapPoint, MapPoint> map;
            if (from.IsGeographic && IsWebMercator(outputSpatialReference))
                map = ToWebMercator;
            else if (IsWebMercator(from) && outputSpatialReference.IsGeographic)
                map = ToWgs84;
            else
                throw new ArgumentException("Projection from " + from + " to " + outputSpatialReference + " is not supported.");
            return geometry.MapPoints(map, outputSpatialReference);
        }

        private static bool IsWebMercator(SpatialReference sr) => sr.Wkid == 3857 || sr.Wkid == 102100 || sr.Wkid == 900913;

        private static MapPoint ToWebMercator(MapPoint p)
        {
            double lat = Math.Max(-85.0511287798, Math.Min(85.0511287798, p.Y));
            double x = EarthRadius * p.X * Math.PI / 180;
            double y = EarthRadius * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360));
            return new MapPoint(x, y);
        }

        private static MapPoint ToWgs84(MapPoint p)
        {
            double lon = p.X / EarthRadius * 180 / Math.PI;
            double lat = (2 * Math.Atan(Math.Exp(p.Y / EarthRadius)) - Math.PI / 2) * 180 / Math.PI;
            return new MapPoint(lon, lat);
        }

        #endregion

        #region Measures

        public static double Length(Geometry geometry)
        {
            var mp = geometry as Multipart;
            if (mp == null) return 0;
            return mp.Parts.Sum(part => PathLength(part.Points, geometry is Polygon));
        }

        public static double Area(Geometry geometry)
        {
            if (geometry is Envelope env) return env.Width * env.Height;
            var poly = geometry as Polygon;
            if (poly == null) return 0;
            // Outer rings and holes wind opposite ways, so their signed areas net out.
            return Math.Abs(poly.Parts.Sum(part => -SignedArea(part.Points)));
        }

        /// <summary>Length in metres over the sphere (haversine between WGS84 vertices).</summary>
        public static double LengthGeodetic(Geometry geometry, LinearUnit lengthUnit, GeodeticCurveType curveType)
        {
            // The curveType argument is ignored: every part is measured along great circles of a
            // sphere. The runtime follows the requested curve type on the ellipsoid.
            var mp = Project(geometry, SpatialReferences.Wgs84) as Multipart;
            if (mp == null) return 0;
            double metres = 0;
            foreach (var part in mp.Parts)
            {
                var pts = part.Points.ToList();
                if (geometry is Polygon && pts.Count > 2) pts.Add(pts[0]);
                for (int i = 1; i < pts.Count; i++)
                    metres += Haversine(pts[i - 1], pts[i]);
            }
            return lengthUnit == null ? metres : lengthUnit.FromMeters(metres);
        }

        /// <summary>Area in square metres over the sphere.</summary>
        public static double AreaGeodetic(Geometry geometry, AreaUnit areaUnit, GeodeticCurveType curveType)
        {
            // The curveType argument is ignored and the Earth is taken as a sphere of radius
            // 6378137 m. The runtime follows the requested curve type on the ellipsoid.
            var poly = Project(geometry, SpatialReferences.Wgs84) as Polygon;
            if (poly == null) return 0;
            double area = 0;
            foreach (var part in poly.Parts)
            {
                var pts = part.Points;
                double sum = 0;
                for (int i = 0; i < pts.Count; i++)
                {
                    var a = pts[i];
                    var b = pts[(i + 1) % pts.Count];
                    sum += ToRad(b.X - a.X) * (2 + Math.Sin(ToRad(a.Y)) + Math.Sin(ToRad(b.Y)));
                }
                area += sum * EarthRadius * EarthRadius / 2;
            }
            area = Math.Abs(area);
            return areaUnit == null ? area : area / areaUnit.SquareMetersPerUnit;
        }

        private static double ToRad(double d) => d * Math.PI / 180;

        private static double Haversine(MapPoint a, MapPoint b)
        {
            double dLat = ToRad(b.Y - a.Y), dLon = ToRad(b.X - a.X);
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(ToRad(a.Y)) * Math.Cos(ToRad(b.Y)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        private static double PathLength(IReadOnlyList<MapPoint> pts, bool closed)
        {
            double len = 0;
            for (int i = 1; i < pts.Count; i++)
                len += Distance(pts[i - 1], pts[i]);
            if (closed && pts.Count > 2)
                len += Distance(pts[pts.Count - 1], pts[0]);
            return len;
        }

        private static double Distance(MapPoint a, MapPoint b) => Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));

        private static double SignedArea(IReadOnlyList<MapPoint> pts)
        {
            double sum = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                var a = pts[i];
                var b = pts[(i + 1) % pts.Count];
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum / 2;
        }

        /// <summary>The point at the given distance along the first path.</summary>
        public static MapPoint CreatePointAlong(Polyline polyline, double distance)
        {
            foreach (var part in polyline.Parts)
            {
                var pts = part.Points;
                for (int i = 1; i < pts.Count; i++)
                {
                    double d = Distance(pts[i - 1], pts[i]);
                    if (distance <= d && d > 0)
                    {
                        double f = distance / d;
                        return new MapPoint(pts[i - 1].X + f * (pts[i].X - pts[i - 1].X), pts[i - 1].Y + f * (pts[i].Y - pts[i - 1].Y), polyline.SpatialReference);
                    }
                    distance -= d;
                }
            }
            return polyline.Parts.LastOrDefault()?.EndPoint;
        }

        internal static Envelope ExtentOf(IEnumerable<MapPoint> points, SpatialReference sr)
        {
            var list = points.ToList();
            if (list.Count == 0) return new Envelope(double.NaN, double.NaN, double.NaN, double.NaN, sr);
            return new Envelope(list.Min(p => p.X), list.Min(p => p.Y), list.Max(p => p.X), list.Max(p => p.Y), sr);
        }

        #endregion

        #region Topology (NetTopologySuite)

        public static Geometry Buffer(Geometry geometry, double distance) => FromNts(ToNts(geometry).Buffer(distance), geometry.SpatialReference);
        public static Geometry Difference(Geometry geometry1, Geometry geometry2) => FromNts(ToNts(geometry1).Difference(ToNts(geometry2)), geometry1.SpatialReference);
        public static bool Disjoint(Geometry geometry1, Geometry geometry2) => ToNts(geometry1).Disjoint(ToNts(geometry2));
        public static MapPoint LabelPoint(Polygon polygon) => (MapPoint)FromNts(ToNts(polygon).InteriorPoint, polygon.SpatialReference);
        /// <summary>
        /// The removeDegenerateParts argument is ignored here. The runtime uses it to drop parts
        /// that generalizing has made degenerate.
        /// </summary>
        public static Geometry Generalize(Geometry geometry, double maxDeviation, bool removeDegenerateParts)
        {
            var g = NetTopologySuite.Simplify.DouglasPeuckerSimplifier.Simplify(ToNts(geometry), maxDeviation);
            return FromNts(g, geometry.SpatialReference);
        }

        internal static Nts.Geometry ToNts(Geometry geometry)
        {
            switch (geometry)
            {
                case MapPoint p:
                    return Factory.CreatePoint(new Nts.Coordinate(p.X, p.Y));
                case Envelope e:
                    return Factory.ToGeometry(new Nts.Envelope(e.XMin, e.XMax, e.YMin, e.YMax));
                case Multipoint m:
                    return Factory.CreateMultiPointFromCoords(m.Points.Select(Coord).ToArray());
                case Polyline l:
                    return Factory.CreateMultiLineString(l.Parts.Where(p => p.PointCount > 1)
                        .Select(p => Factory.CreateLineString(p.Points.Select(Coord).ToArray())).ToArray());
                case Polygon g:
                    return PolygonToNts(g);
            }
            throw new ArgumentException("Unsupported geometry");
        }

        /// <summary>
        /// Each outer ring with its holes: a ring inside another ring is its hole, and a ring inside a
        /// hole is an outer ring again.
        /// </summary>
        private static Nts.Geometry PolygonToNts(Polygon g)
        {
            // Largest first, so that the last earlier ring that covers a ring is the one it lies in.
            var rings = g.Parts.Where(p => p.PointCount > 2).Select(p => Factory.CreatePolygon(Ring(p.Points)))
                .OrderByDescending(r => r.Area).ToList();
            var holes = rings.Select(r => (List<Nts.LinearRing>)null).ToList();
            for (int i = 0; i < rings.Count; i++)
            {
                int parent = -1;
                for (int j = 0; j < i; j++)
                    if (rings[j].Covers(rings[i])) parent = j;
                if (parent >= 0 && holes[parent] != null) holes[parent].Add(rings[i].Shell);
                else holes[i] = new List<Nts.LinearRing>();
            }
            var polygons = Enumerable.Range(0, rings.Count).Where(i => holes[i] != null)
                .Select(i => Factory.CreatePolygon(rings[i].Shell, holes[i].ToArray())).ToArray();
            return polygons.Length == 1 ? (Nts.Geometry)polygons[0] : Factory.CreateMultiPolygon(polygons).Buffer(0);
        }

        private static Nts.Coordinate Coord(MapPoint p) => new Nts.Coordinate(p.X, p.Y);

        private static Nts.Coordinate[] Ring(IReadOnlyList<MapPoint> pts)
        {
            var coords = pts.Select(Coord).ToList();
            if (!coords[0].Equals2D(coords[coords.Count - 1])) coords.Add(coords[0].Copy());
            return coords.ToArray();
        }

        internal static Geometry FromNts(Nts.Geometry g, SpatialReference sr)
        {
            MapPoint P(Nts.Coordinate c) => new MapPoint(c.X, c.Y, sr);
            IEnumerable<MapPoint> Open(Nts.LineString ring) => ring.Coordinates.Take(ring.Coordinates.Length - 1).Select(P);
            switch (g)
            {
                case Nts.Point p:
                    return p.IsEmpty ? new MapPoint(double.NaN, double.NaN, sr) : P(p.Coordinate);
                case Nts.MultiPoint mp:
                    return new Multipoint(mp.Coordinates.Select(P).ToList(), sr);
                case Nts.LineString ls:
                    return new Polyline(new[] { ls.Coordinates.Select(P).ToList() }, sr);
                case Nts.MultiLineString mls:
                    return new Polyline(mls.Geometries.Select(x => x.Coordinates.Select(P).ToList()).ToList(), sr);
                case Nts.Polygon pg:
                    return new Polygon(new[] { pg.Shell }.Concat(pg.Holes).Select(r => Open(r).ToList()).ToList(), sr);
                case Nts.MultiPolygon mpg:
                    return new Polygon(mpg.Geometries.Cast<Nts.Polygon>().SelectMany(x => new[] { x.Shell }.Concat(x.Holes))
                        .Select(r => Open(r).ToList()).ToList(), sr);
            }
            return new Polygon(new List<List<MapPoint>>(), sr);
        }

        #endregion
    }
}
