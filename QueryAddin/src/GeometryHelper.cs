using Esri.ArcGISRuntime.Geometry;
using System;

namespace QueryAddin
{
    public static class GeometryHelper
    {
        /// <summary>
        /// This routine returns a compass direction for a polyline segment, e.g. "N 45° W". The angle of the segment is measured
        /// from east, then turned into a quadrant string.
        /// </summary>
        /// <param name="seg">Segment to examine.</param>
        /// <returns>A bearing, e.g. "N 10° W".</returns>
        public static string Bearing(Segment seg)
        {
            MapPoint p1 = seg.StartPoint;
            MapPoint p2 = seg.EndPoint;
            System.Text.StringBuilder sbRet = new System.Text.StringBuilder();

            // the segment defines the bearing, e.g. 5°
            double dX = p2.X - p1.X;
            double dY = p2.Y - p1.Y;
            int iBearing = (int)AngularUnits.Degrees.FromRadians(Math.Atan2(dY, dX));
            if (iBearing < 0)
            {
                iBearing = Math.Abs(iBearing);
                sbRet.Append("S");
            }
            else
            {
                sbRet.Append("N");
            }

            // adjust the bearing to make it quadrant-specific, accounting for directional string as we go
            // N->E, S->E, S->W, N->W
            if (iBearing > 90)
            {
                iBearing = iBearing - 90;
                sbRet.Append(" " + iBearing.ToString() + "° W");
            }
            else if (iBearing < 90)
            {
                iBearing = 90 - iBearing;
                sbRet.Append(" " + iBearing.ToString() + "° E");
            }

            return sbRet.ToString();
        }

        /// <summary>
        /// Return the physical center of a graphic. 
        /// </summary>
        /// <param name="g">The geometry to center on.</param>
        public static MapPoint GetCenter(Geometry g)
        {
            if (g == null)
                return null;

            if (g.IsEmpty)
                return null;

            // for a line, it's the halfway point along the line
            if (g is Polyline)
            {
                Polyline line = (Polyline)g;

                // force curves to be gone; assume it's straight lines now, so the geodesic is "well defined"
                if (g.HasCurves)
                    line = (Polyline)GeometryEngine.Generalize(g, 1.0, true);

                double d = GeometryEngine.Length(line) / 2.0;
                return GeometryEngine.CreatePointAlong(line, d);
            }

            // for a polygon, it can be anywhere, so use the centroid
            else if (g is Polygon)
            {
                Polygon poly = (Polygon)g;

                // force curves to be gone; see above
                if (g.HasCurves)
                    poly = (Polygon)GeometryEngine.Generalize(g, 1.0, true);

                return GeometryEngine.LabelPoint(poly);
            }

            // default
            return g.Extent.GetCenter();
        }

        /// <summary>
        /// Convert a number in decimal to a string representation of the same in degrees minutes and seconds. 
        /// </summary>
        /// <param name="d">Decimal to convert.</param>
        /// <param name="bIsLongitude">True if this is a longitude; false if it's a latitude.</param>
        /// <returns>String representation of this value in degrees minutes and seconds</returns>
        public static string ToDMS(double d, bool bIsLongitude)
        {
            int iDegrees = (int)Math.Floor(Math.Abs(d));
            string strRet = iDegrees.ToString() + "°";

            double dMinutes = (Math.Abs(d) - iDegrees) * 60.0;
            int iMinutes = (int)Math.Floor(Math.Abs(dMinutes));
            strRet += iMinutes.ToString() + "'";

            double dSeconds = (dMinutes - iMinutes) * 60.0;
            strRet += dSeconds.ToString("N3") + "\"";

            if (bIsLongitude)
            {
                if (d < 0)
                    strRet += "W";
                else
                    strRet += "E";
            }
            else
            {
                if (d < 0)
                    strRet += "S";
                else
                    strRet += "N";
            }

            return strRet;
        }
        /// <summary>
        /// Convert a geographic coordinate in DMS to decimal. 
        /// </summary>
        /// <param name="sDegrees">The value in DMS to be converted.</param>
        public static double FromDMS(string sDegrees)
        {
            double dRet = 0;
            string sDeg = sDegrees.ToUpper();

            bool bNeg = sDeg.Contains("W") || sDeg.Contains("S");
            char[] delims = {'°', '\'', '"', 'W', 'E', 'S', 'N', ' '};
            string[] nums = sDeg.Split(delims);

            int iDenom = 0;
            foreach (string s in nums)
            {
                if (s == "")
                {
                    continue;
                }

                double d;
                bool b = double.TryParse(s, out d);
                if (!b)
                    return double.NaN;

                switch (iDenom)
                {
                    case 0:
                        // A leading minus makes the whole value negative, like W or S.
                        if (s.StartsWith("-")) bNeg = true;
                        dRet += Math.Abs(d);
                        break;
                    case 1:
                        dRet += (d / 60);
                        break;
                    case 2:
                        dRet += (d / 3600);
                        break;
                }

                ++iDenom;
            }

            if (bNeg)
                dRet = -dRet;

            return dRet;
        }
    }
}
