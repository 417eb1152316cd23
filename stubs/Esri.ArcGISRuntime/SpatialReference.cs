// Stand-in for the mapping runtime's spatial references and units (Esri.ArcGISRuntime.Geometry):
// a spatial reference is its WKID; a unit is its factor to metres (or square metres, or radians).
using System;

namespace Esri.ArcGISRuntime.Geometry
{
    public class SpatialReference : IEquatable<SpatialReference>
    {
        public SpatialReference(int wkid)
        {
            Wkid = wkid;
        }

        public int Wkid { get; }
        /// <summary>
        /// Only these three WKIDs count as geographic, whereas the runtime decides from the
        /// coordinate system itself, so any other geographic WKID is treated here as projected.
        /// </summary>
        public bool IsGeographic => Wkid == 4326 || Wkid == 4269 || Wkid == 4267;
        /// <summary>
        /// Every projected reference reports metres here, while the runtime gives the reference's
        /// own linear unit, such as feet for a reference defined in feet.
        /// </summary>
        public Unit Unit => IsGeographic ? (Unit)AngularUnits.Degrees : LinearUnits.Meters;

        public bool IsEqual(SpatialReference other) => Equals(other);
        public bool Equals(SpatialReference other) => other != null && other.Wkid == Wkid;
        public override bool Equals(object obj) => Equals(obj as SpatialReference);
        public override int GetHashCode() => Wkid;
        public static bool IsEqual(SpatialReference a, SpatialReference b) => ReferenceEquals(a, b) || (a != null && a.Equals(b));
        public override string ToString() => "WKID " + Wkid;
    }

    public static class SpatialReferences
    {
        public static SpatialReference Wgs84 { get; } = new SpatialReference(4326);
        internal static SpatialReference WebMercator { get; } = new SpatialReference(3857);
    }

    /// <summary>A unit: its id (-1 for one of no standard) and its plural name.</summary>
    public abstract class Unit
    {
        protected Unit(int id, string name)
        {
            UnitId = id; Name = name;
        }
        public int UnitId { get; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class LinearUnit : Unit
    {
        internal LinearUnit(int id, string name, double metersPerUnit) : base(id, name)
        {
            MetersPerUnit = metersPerUnit;
        }
        internal double MetersPerUnit { get; }
        public double ToMeters(double value) => value * MetersPerUnit;
        public double FromMeters(double value) => value / MetersPerUnit;
        public double ConvertTo(LinearUnit toUnit, double value) => toUnit.FromMeters(ToMeters(value));
    }

    public static class LinearUnits
    {
        public static LinearUnit Centimeters { get; } = new LinearUnit(1033, "Centimeters", 0.01);
        public static LinearUnit Feet { get; } = new LinearUnit(9002, "Feet", 0.3048);
        public static LinearUnit Inches { get; } = new LinearUnit(109008, "Inches", 0.0254);
        public static LinearUnit Kilometers { get; } = new LinearUnit(9036, "Kilometers", 1000);
        public static LinearUnit Meters { get; } = new LinearUnit(9001, "Meters", 1);
        public static LinearUnit Miles { get; } = new LinearUnit(9093, "Miles", 1609.344);
        public static LinearUnit Millimeters { get; } = new LinearUnit(1025, "Millimeters", 0.001);
        public static LinearUnit NauticalMiles { get; } = new LinearUnit(9030, "Nautical Miles", 1852);
        public static LinearUnit Yards { get; } = new LinearUnit(9096, "Yards", 0.9144);
    }

    public class AreaUnit : Unit
    {
        internal AreaUnit(int id, string name, double squareMetersPerUnit) : base(id, name)
        {
            SquareMetersPerUnit = squareMetersPerUnit;
        }
        internal double SquareMetersPerUnit { get; }
        public double ConvertTo(AreaUnit toUnit, double value) => value * SquareMetersPerUnit / toUnit.SquareMetersPerUnit;

        /// <summary>The square of a linear unit; a unit of no standard (its UnitId is -1).</summary>
        public static AreaUnit CreateFromLinearUnit(LinearUnit unit)
        {
            return new AreaUnit(-1, "Square " + unit.Name, unit.MetersPerUnit * unit.MetersPerUnit);
        }
    }

    public static class AreaUnits
    {
        public static AreaUnit Acres { get; } = new AreaUnit(109402, "Acres", 4046.8564224);
        public static AreaUnit Hectares { get; } = new AreaUnit(109401, "Hectares", 10000);
        public static AreaUnit SquareFeet { get; } = new AreaUnit(109405, "Square Feet", 0.09290304);
        public static AreaUnit SquareKilometers { get; } = new AreaUnit(109414, "Square Kilometers", 1e6);
        public static AreaUnit SquareMeters { get; } = new AreaUnit(109404, "Square Meters", 1);
        public static AreaUnit SquareMiles { get; } = new AreaUnit(109413, "Square Miles", 2589988.110336);
        public static AreaUnit SquareYards { get; } = new AreaUnit(109442, "Square Yards", 0.83612736);
    }

    public class AngularUnit : Unit
    {
        internal AngularUnit(int id, string name, double radiansPerUnit) : base(id, name)
        {
            RadiansPerUnit = radiansPerUnit;
        }
        internal double RadiansPerUnit { get; }
        public double FromRadians(double value) => value / RadiansPerUnit;
    }

    public static class AngularUnits
    {
        public static AngularUnit Degrees { get; } = new AngularUnit(9102, "Degrees", Math.PI / 180);
    }

    public enum GeodeticCurveType { Geodesic = 0 }
}
