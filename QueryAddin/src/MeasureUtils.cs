/*
 * Declares the measuring vocabulary: whether a line, an area or a feature is measured, a
 * Measurement that pairs a number with its unit text, and the unit choices for identify locations,
 * lengths and areas. Each unit enum begins with None.
 */
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.ArcGISServices;

namespace QueryAddin
{
    public enum MeasureType
    {
        Line,
        Area,
        Feature
    }
    public struct Measurement
    {
        /// <summary>
        /// Units is free text, not one of the unit enums below.
        /// </summary>
        public double Value;
        public string Units;
    }
    public enum IdentifyUnits
    {
        None,
        Feet,
        Meters,
        DD,
        DMS,
    }
    public enum MeasureLinearUnits
    {
        None,
        Kilometers,
        Meters,
        Decimeters,
        Centimeters,
        Millimeters,
        Miles,
        NauticalMiles,
        Yards,
        Feet,
        Inches,
    }
    public enum MeasureAreaUnits
    {
        None,
        SquareKilometers,
        Hectares,
        Ares,
        SquareMeters,
        SquareMiles,
        Acres,
        SquareYards,
        SquareFeet,
    }
}
