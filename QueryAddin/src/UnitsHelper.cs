using System;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI.Controls;
using Extensibility;

namespace QueryAddin
{
    /// <summary>
    /// Class for helping the identify dialog - dealing with identify locations and measurments.
    /// </summary>
    public static class UnitsHelper
    {
        /// <summary>
        /// Get a string representation of the location of a map point in the given identify units.
        /// If the units is set to none, the function returns the x y string representation for the location in the current units:
        /// form: "X.X Y.Y". E.g. "1000.23 567.45".
        /// </summary>
        /// <param name="pt">The map point whose location should be converted to a string.</param>
        /// <param name="iuTarget">The target identify unit.</param>
        /// <returns>The location string</returns>
        public static string GetLocationString(MapPoint pt, IdentifyUnits iuTarget)
        {
            string sTxt = pt.X.ToString("N3") + " " + pt.Y.ToString("N3");
            if (iuTarget == IdentifyUnits.None)
                return sTxt;

            SpatialReference sr = pt.SpatialReference;
            if (sr == null)
                return sTxt;
            LinearUnit lu = sr.Unit as LinearUnit;
            if (lu == null)
                return sTxt;

            // Check the core units
            bool bProject = false;
            double unitToMeter = lu.ToMeters(1);
            bool bIsMeters = (lu.FromMeters(1) == 1);
            bool bIsFeet = (Math.Floor(unitToMeter * 10000) / 10000 == 0.3048);
            bool bOutIsMeters = false;
            double x = 0;
            double y = 0;

            switch (iuTarget)
            {
                case IdentifyUnits.Feet:
                    if (bIsFeet)
                        return sTxt;
                    x = lu.ConvertTo(LinearUnits.Feet, pt.X);
                    y = lu.ConvertTo(LinearUnits.Feet, pt.Y);
                    break;
                case IdentifyUnits.Meters:
                    if (bIsMeters)
                        return sTxt;
                    x = lu.ToMeters(pt.X);
                    y = lu.ToMeters(pt.Y);
                    break;
                case IdentifyUnits.DD:
                    bProject = true;
                    break;
                case IdentifyUnits.DMS:
                    bProject = true;
                    bOutIsMeters = true;
                    break;
            }
            if (bProject)
            {
                MapPoint outPt = GeometryEngine.Project(pt, SpatialReferences.Wgs84) as MapPoint;
                x = outPt.X;
                y = outPt.Y;
            }
            if (!bOutIsMeters)
                sTxt = x.ToString("N3") + " " + y.ToString("N3");
            else
                sTxt = GeometryHelper.ToDMS(x, true) + " " + GeometryHelper.ToDMS(y, false);
            return sTxt;
        }

        /// <summary>
        /// Get a linear unit corresponding to the given spatial reference, only if the units is standard: meters or feet with same conversion factor as in ArcGIS.
        /// - This function is required since there are some slight differences in the conversion factors    
        /// between AGS and ArcPro, and the difference is bigger for SPs with non-linear ones (e.g. State Plane).
        /// The function returns: true if the input SR has a standard units, false if not.
        /// </summary>
        /// <param name="sr">The spatial reference.</param>
        /// <param name="lu">The linear unit, only if returned value is true.</param>
        /// <returns></returns>
        public static bool GetStandardLinearUnit(SpatialReference sr, out LinearUnit lu)
        {
            lu = null;
            if (sr == null)
                return false;
            lu = sr.Unit as LinearUnit;
            if (lu == null)
                return false;
            if (lu.UnitId > -1)
                return true;
            double unitToMeter = lu.ToMeters(1);
            if (unitToMeter == 1)
            {
                lu = LinearUnits.Meters;
                return true;
            }
            else if (Math.Floor(unitToMeter * 10000) / 10000 == 0.3048)
            {
                lu = LinearUnits.Feet;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get a string label for a measurement of a geometry.
        /// </summary>
        /// <param name="g">The geometry.</param>
        /// <param name="mluOut">The output linear units for length measurements.</param>
        /// <param name="mauOut">The output linear units for area measurements.</param>
        /// <returns>The string label.</returns>
        public static string GetMeasureFeatureLabel(Geometry g, MeasureLinearUnit mluOut, MeasureAreaUnit mauOut)
        {
            Measurement m = GetMeasureLength(g, mluOut);
            double dLen = m.Value;
            if (dLen == 0)
                return null;
            m = GetMeasureArea(g, mauOut);
            double dArea = m.Value;

            string sTxt = null;
            if (g.Dimension == GeometryDimension.Curve)
                sTxt = "L:" + dLen.ToString("N0");
            else if (g.Dimension >= GeometryDimension.Area)
                sTxt = "P:" + dLen.ToString("N0") + "\nA:" + dArea.ToString("N0");
            return sTxt;
        }

        /// <summary>
        /// Get a length measurement for a geometry in the specified linear units.
        /// </summary>
        /// <param name="g">The geometry.</param>
        /// <param name="mluOut">The output linear units.</param>
        /// <returns>The output measurement.</returns>
        public static Measurement GetMeasureLength(Geometry g, MeasureLinearUnit mluOut)
        {
            Measurement m = default(Measurement);
            m.Value = 0;
            m.Units = "";
            if (g == null)
                return m;
            if (g.IsEmpty)
                return m;
            if (g.Dimension < GeometryDimension.Curve)
                return m;

            double len = 0;
            LinearUnit lu = null;
            SpatialReference sr = g.SpatialReference;
            if (sr.IsGeographic)
            {
                len = GeometryEngine.LengthGeodetic(g, null, GeodeticCurveType.Geodesic);
                lu = LinearUnits.Meters;
            }
            else
            {
                len = GeometryEngine.Length(g);
                lu = sr.Unit as LinearUnit;
            }
            if (len == 0)
                return m;
            if (lu == null)
            {
                m.Value = len;
                return m;
            }
            MeasureLinearUnit mluIn = new MeasureLinearUnit(lu);
            m.Value = mluIn.ConvertTo(len, mluOut);
            m.Units = mluOut.Name;
            return m;
        }

        /// <summary>
        /// Get an area measurement for a geometry in the specified area units.
        /// </summary>
        /// <param name="g">The geometry.</param>
        /// <param name="mauOut">The output area units.</param>
        /// <returns>The output measurement.</returns>
        public static Measurement GetMeasureArea(Geometry g, MeasureAreaUnit mauOut)
        {
            Measurement m = default(Measurement);
            m.Value = 0;
            m.Units = "";
            if (g == null)
                return m;
            if (g.IsEmpty)
                return m;
            if (g.Dimension < GeometryDimension.Area)
                return m;

            double area = 0;
            MeasureAreaUnit mauIn = null;
            SpatialReference sr = g.SpatialReference;
            if (sr.IsGeographic)
            {
                area = GeometryEngine.AreaGeodetic(g, null, GeodeticCurveType.Geodesic);
                mauIn = new MeasureAreaUnit(AreaUnits.SquareMeters);
            }
            else
            {
                area = GeometryEngine.Area(g);
                if (GetStandardLinearUnit(sr, out LinearUnit lu) == true)
                    mauIn = new MeasureAreaUnit(AreaUnit.CreateFromLinearUnit(lu));
            }
            if (area == 0)
                return m;
            if (mauIn == null)
            {
                m.Value = area;
                return m;
            }
            m.Value = mauIn.ConvertTo(area, mauOut);
            m.Units = mauOut.Name;
            return m;
        }
    }

    /// <summary>
    /// A class for sotring a measure linear unit.
    /// Used for handling not standard units, such as decimeters and ares, which are not stored as map unit (Unit ID == -1). 
    /// </summary>
    public class MeasureLinearUnit
    {
        #region Class Members

        private LinearUnit _lu;
        private bool _bDecimeters = false;
        #endregion Class Members

        #region Constructors

        /// <summary>
        /// Constructor from MeasureLinearUnits enum.
        /// </summary>
        /// <param name="unit">The unit name.</param>
        public MeasureLinearUnit(MeasureLinearUnits unit)
        {
            switch (unit)
            {
                case MeasureLinearUnits.Centimeters:
                    _lu = LinearUnits.Centimeters;
                    break;
                case MeasureLinearUnits.Decimeters:
                    _bDecimeters = true;
                    _lu = LinearUnits.Meters;
                    break;
                case MeasureLinearUnits.Feet:
                    _lu = LinearUnits.Feet;
                    break;
                case MeasureLinearUnits.Inches:
                    _lu = LinearUnits.Inches;
                    break;
                case MeasureLinearUnits.Kilometers:
                    _lu = LinearUnits.Kilometers;
                    break;
                case MeasureLinearUnits.Meters:
                    _lu = LinearUnits.Meters;
                    break;
                case MeasureLinearUnits.Miles:
                    _lu = LinearUnits.Miles;
                    break;
                case MeasureLinearUnits.Millimeters:
                    _lu = LinearUnits.Millimeters;
                    break;
                case MeasureLinearUnits.NauticalMiles:
                    _lu = LinearUnits.NauticalMiles;
                    break;
                case MeasureLinearUnits.Yards:
                    _lu = LinearUnits.Yards;
                    break;
            }
        }

        /// <summary>
        /// Constructor from LinearUnits.
        /// </summary>
        /// <param name="lu">The linear unit enum.</param>
        public MeasureLinearUnit(LinearUnit lu)
        {
            _lu = lu;
        }

        #endregion Constructors

        #region Public Methods and Properties

        /// <summary>
        /// Ge the unit's name.
        /// </summary>
        public string Name
        {
            get
            {
                if (_bDecimeters)
                    return "Decimeters";
                else
                    return _lu.Name;
            }
        }

        /// <summary>
        /// Convert input distance in this linear unit to output distance in another linear unit.
        /// </summary>
        /// <param name="inDistance">The input distance.</param>
        /// <param name="outUnit">The target linear unit.</param>
        /// <returns></returns>
        public double ConvertTo(double inDistance, MeasureLinearUnit outUnit)
        {
            if (outUnit == null)
                return inDistance;
            double outDistance = _lu.ConvertTo(outUnit._lu, inDistance);
            if (_bDecimeters)
                outDistance /= 10.0;
            if (outUnit._bDecimeters)
                outDistance *= 10.0;
            return outDistance;
        }

        #endregion Public Methods and Properties
    }

    /// <summary>
    /// A class for sotring a measure area unit.
    /// Used for handling not standard units, such as aers, which are not stored as map unit (Unit ID == -1). 
    /// </summary>
    public class MeasureAreaUnit
    {
        #region Class Members

        private AreaUnit _au;
        private bool _bAres = false;
        #endregion Class Members

        #region Constructors

        /// <summary>
        /// Constructor from MeasureAreaUnits enum.
        /// </summary>
        /// <param name="unit">The unit name.</param>
        public MeasureAreaUnit(MeasureAreaUnits unit)
        {
            switch (unit)
            {
                case MeasureAreaUnits.SquareKilometers:
                    _au = AreaUnits.SquareKilometers;
                    break;
                case MeasureAreaUnits.Hectares:
                    _au = AreaUnits.Hectares;
                    break;
                case MeasureAreaUnits.Ares:
                    _bAres = true;
                    _au = AreaUnits.SquareMeters;
                    break;
                case MeasureAreaUnits.SquareMeters:
                    _au = AreaUnits.SquareMeters;
                    break;
                case MeasureAreaUnits.SquareMiles:
                    _au = AreaUnits.SquareMiles;
                    break;
                case MeasureAreaUnits.Acres:
                    _au = AreaUnits.Acres;
                    break;
                case MeasureAreaUnits.SquareYards:
                    _au = AreaUnits.SquareYards;
                    break;
                case MeasureAreaUnits.SquareFeet:
                    _au = AreaUnits.SquareFeet;
                    break;
            }
        }

        /// <summary>
        /// Constructor from AreaUnits.
        /// </summary>
        /// <param name="au">The area unit enum.</param>
        public MeasureAreaUnit(AreaUnit au)
        {
            _au = au;
        }

        #endregion Constructors

        #region Public Methods and Properties

        /// <summary>
        /// Ge the unit's name.
        /// </summary>
        public string Name
        {
            get
            {
                if (_bAres)
                    return "Ares";
                else
                    return _au.Name;
            }
        }

        /// <summary>
        /// Convert input area in this area unit to output area in another area unit.
        /// </summary>
        /// <param name="inArea">The input area.</param>
        /// <param name="outUnit">The target area unit.</param>
        /// <returns></returns>
        public double ConvertTo(double inArea, MeasureAreaUnit outUnit)
        {
            if (outUnit == null)
                return inArea;
            double outArea = _au.ConvertTo(outUnit._au, inArea);
            if (_bAres)
                outArea *= 100.0;
            if (outUnit._bAres)
                outArea /= 100.0;
            return outArea;
        }

        #endregion Public Methods and Properties
    }
}
