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

        public static SpatialReference Create(int wkid) => new SpatialReference(wkid);

        public int Wkid { get; }
        public bool IsGeographic => Wkid == 4326 || Wkid == 4269 || Wkid == 4267;
        public bool IsProjected => !IsGeographic;
        public Unit Unit => IsGeographic ? (Unit)AngularUnits.Degrees : LinearUnits.Meters;
        public SpatialReference BaseGeographic => IsGeographic ? this : SpatialReferences.Wgs84;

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
        public static SpatialReference WebMercator { get; } = new SpatialReference(3857);
    }

    public abstract class Unit
    {
        protected Unit(int id, string name, string abbreviation, string pluralName)
        {
            UnitId = id; Name = pluralName; Abbreviation = abbreviation; PluralDisplayName = pluralName; DisplayName = name;
        }
        public int WkId => UnitId;
        public int UnitId { get; }
        public string Name { get; }
        public string DisplayName { get; }
        public string PluralDisplayName { get; }
        public string Abbreviation { get; }
        public override string ToString() => Name;
    }

    public enum LinearUnitId
    {
        Centimeters = 1033, Feet = 9002, Inches = 109008, Kilometers = 9036, Meters = 9001,
        Miles = 9093, Millimeters = 1025, NauticalMiles = 9030, Yards = 9096, Other = -1
    }

    public class LinearUnit : Unit
    {
        public LinearUnit(LinearUnitId id, string name, string abbreviation, string pluralName, double metersPerUnit)
            : base((int)id, name, abbreviation, pluralName)
        {
            LinearUnitId = id;
            MetersPerUnit = metersPerUnit;
        }
        public LinearUnitId LinearUnitId { get; }
        public double MetersPerUnit { get; }
        public double ToMeters(double value) => value * MetersPerUnit;
        public double FromMeters(double value) => value / MetersPerUnit;
        public double ConvertTo(LinearUnit toUnit, double value) => toUnit.FromMeters(ToMeters(value));
        public double ConvertFrom(LinearUnit fromUnit, double value) => fromUnit.ConvertTo(this, value);
    }

    public static class LinearUnits
    {
        public static LinearUnit Centimeters { get; } = new LinearUnit(LinearUnitId.Centimeters, "Centimeter", "cm", "Centimeters", 0.01);
        public static LinearUnit Feet { get; } = new LinearUnit(LinearUnitId.Feet, "Foot", "ft", "Feet", 0.3048);
        public static LinearUnit Inches { get; } = new LinearUnit(LinearUnitId.Inches, "Inch", "in", "Inches", 0.0254);
        public static LinearUnit Kilometers { get; } = new LinearUnit(LinearUnitId.Kilometers, "Kilometer", "km", "Kilometers", 1000);
        public static LinearUnit Meters { get; } = new LinearUnit(LinearUnitId.Meters, "Meter", "m", "Meters", 1);
        public static LinearUnit Miles { get; } = new LinearUnit(LinearUnitId.Miles, "Mile", "mi", "Miles", 1609.344);
        public static LinearUnit Millimeters { get; } = new LinearUnit(LinearUnitId.Millimeters, "Millimeter", "mm", "Millimeters", 0.001);
        public static LinearUnit NauticalMiles { get; } = new LinearUnit(LinearUnitId.NauticalMiles, "Nautical Mile", "nm", "Nautical Miles", 1852);
        public static LinearUnit Yards { get; } = new LinearUnit(LinearUnitId.Yards, "Yard", "yd", "Yards", 0.9144);
    }

    public enum AreaUnitId
    {
        Acres = 109402, Hectares = 109401, SquareCentimeters = 109451, SquareDecimeters = 109450, SquareFeet = 109405,
        SquareKilometers = 109414, SquareMeters = 109404, SquareMillimeters = 109452, SquareMiles = 109413, SquareYards = 109442, Other = -1
    }

    public class AreaUnit : Unit
    {
        public AreaUnit(AreaUnitId id, string name, string abbreviation, string pluralName, double squareMetersPerUnit)
            : base((int)id, name, abbreviation, pluralName)
        {
            AreaUnitId = id;
            SquareMetersPerUnit = squareMetersPerUnit;
        }
        public AreaUnitId AreaUnitId { get; }
        public double SquareMetersPerUnit { get; }
        public double ToSquareMeters(double value) => value * SquareMetersPerUnit;
        public double FromSquareMeters(double value) => value / SquareMetersPerUnit;
        public double ConvertTo(AreaUnit toUnit, double value) => toUnit.FromSquareMeters(ToSquareMeters(value));

        /// <summary>The square of a linear unit; a unit of no standard (its UnitId is -1).</summary>
        public static AreaUnit CreateFromLinearUnit(LinearUnit unit)
        {
            return new AreaUnit((AreaUnitId)(-1), "Square " + unit.Name, "sq " + unit.Abbreviation, "Square " + unit.PluralDisplayName,
                unit.MetersPerUnit * unit.MetersPerUnit);
        }
    }

    public static class AreaUnits
    {
        public static AreaUnit Acres { get; } = new AreaUnit(AreaUnitId.Acres, "Acre", "ac", "Acres", 4046.8564224);
        public static AreaUnit Hectares { get; } = new AreaUnit(AreaUnitId.Hectares, "Hectare", "ha", "Hectares", 10000);
        public static AreaUnit SquareFeet { get; } = new AreaUnit(AreaUnitId.SquareFeet, "Square Foot", "sq ft", "Square Feet", 0.09290304);
        public static AreaUnit SquareKilometers { get; } = new AreaUnit(AreaUnitId.SquareKilometers, "Square Kilometer", "sq km", "Square Kilometers", 1e6);
        public static AreaUnit SquareMeters { get; } = new AreaUnit(AreaUnitId.SquareMeters, "Square Meter", "sq m", "Square Meters", 1);
        public static AreaUnit SquareMiles { get; } = new AreaUnit(AreaUnitId.SquareMiles, "Square Mile", "sq mi", "Square Miles", 2589988.110336);
        public static AreaUnit SquareYards { get; } = new AreaUnit(AreaUnitId.SquareYards, "Square Yard", "sq yd", "Square Yards", 0.83612736);
    }

    public class AngularUnit : Unit
    {
        public AngularUnit(int id, string name, string abbreviation, string pluralName, double radiansPerUnit)
            : base(id, name, abbreviation, pluralName)
        {
            RadiansPerUnit = radiansPerUnit;
        }
        public double RadiansPerUnit { get; }
        public double ConvertTo(AngularUnit toUnit, double value) => value * RadiansPerUnit / toUnit.RadiansPerUnit;
        public double ToRadians(double value) => value * RadiansPerUnit;
        public double FromRadians(double value) => value / RadiansPerUnit;
    }

    public static class AngularUnits
    {
        public static AngularUnit Degrees { get; } = new AngularUnit(9102, "Degree", "deg", "Degrees", Math.PI / 180);
        public static AngularUnit Radians { get; } = new AngularUnit(9101, "Radian", "rad", "Radians", 1);
    }

    public enum GeodeticCurveType { Geodesic = 0, Loxodrome = 1, GreatElliptic = 2, NormalSection = 3, ShapePreserving = 4 }
}
