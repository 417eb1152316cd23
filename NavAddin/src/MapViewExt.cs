/*
 * Attaches to a MapView as a behavior and exposes what the view shows as bindable dependency
 * properties: the current map scale and a text readout of the coordinate under the mouse.
 * Draw-completed and navigation-completed events feed CheckScale. It copies a valid scale into
 * MapScale and, on the first one, marks the map ready; mouse tracking and both image exports do
 * nothing until then. The readout uses map units, decimal degrees or degrees-minutes-seconds, as
 * chosen through SetCoordinateUnits. The most recently attached instance is reachable through
 * Current.
 */
namespace NavAddin {
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Interactivity;
    using Esri.ArcGISRuntime.Data;
    using Esri.ArcGISRuntime.UI;
    using Esri.ArcGISRuntime.Mapping;
    using Esri.ArcGISRuntime.UI.Controls;
    using Esri.ArcGISRuntime.Geometry;
    using Extensibility;

    public class MapViewExt : Behavior<MapView>
    {
        public static readonly DependencyProperty MapCoordinateTextProperty = DependencyProperty.Register(
            "MapCoordinateText", typeof(string), typeof(MapViewExt), new PropertyMetadata());
        public static readonly DependencyProperty MapScaleProperty = DependencyProperty.Register(
            "MapScale", typeof(double), typeof(MapViewExt));
        /// <summary>
        /// Becomes true at the first scale CheckScale accepts and is not reset anywhere in this
        /// class.
        /// </summary>
        private bool _bMapReady = false;
        private enum CoordinateUnits { MapUnits, DD, DMS };
        private CoordinateUnits _units = CoordinateUnits.MapUnits;

        public static MapViewExt Current { get; private set; } = null;

        protected override void OnAttached()
        {
            base.OnAttached();
            Current = this;

            AssociatedObject.DrawStatusChanged += AssociatedObject_DrawStatusChanged;
            AssociatedObject.NavigationCompleted += AssociatedObject_NavigationCompleted;
            AssociatedObject.MouseMove += AssociatedObject_MouseMove;
        }
        #region Public properties
        public string MapCoordinateText
        {
            get
            {
                return (string)GetValue(MapCoordinateTextProperty);
            }
            set
            {
                SetValue(MapCoordinateTextProperty, value);
            }
        }
        public double MapScale
        {
            get
            {
                return (double)GetValue(MapScaleProperty);
            }
            set
            {
                SetValue(MapScaleProperty, value);
            }
        }

        /// <summary>
        /// Renders the view through MapExportHelper and writes a BMP, replacing any existing file
        /// at sOutFile. It returns false silently when the map is not ready or the path is empty,
        /// and reports any exception as a user message instead of throwing.
        /// </summary>
        public async Task<bool> ExportMap(string sOutFile)
        {
            if (!_bMapReady) return false;
            if (string.IsNullOrEmpty(sOutFile)) return false;
            try
            {
                ImageSource src = await MapExportHelper.GetMapImage(AssociatedObject);
                var bmpEncoder = new BmpBitmapEncoder();
                bmpEncoder.Frames.Add(BitmapFrame.Create(src as BitmapSource));
                using (System.IO.Stream strOut = new System.IO.FileStream(sOutFile, System.IO.FileMode.Create))
                {
                    bmpEncoder.Save(strOut);
                }
                MapApplication.Current.Message("File saved.");
                return true;
            }
            catch (Exception ex)
            {
                string sMsg = "Could not export map:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return false;
            }
        }

        /// <summary>
        /// Same rendering path as ExportMap, but puts the image on the clipboard.
        /// </summary>
        public async Task<bool> CopyMap()
        {
            if (!_bMapReady) return false;
            try
            {
                ImageSource src = await MapExportHelper.GetMapImage(AssociatedObject);
                Clipboard.SetImage(src as BitmapSource);
                MapApplication.Current.Message("Map copied.");
                return true;
            }
            catch (Exception ex)
            {
                MapApplication.Current.Error("Could not copy map:\n" + ex.Message);
                return false;
            }
        }
        #endregion
        #region Event handlers
        private void AssociatedObject_DrawStatusChanged(object sender, DrawStatusChangedEventArgs e)
        {
            if (e.Status != DrawStatus.Completed) return;
            // The map view may report this off the UI thread; the dependency properties are set on it.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => AssociatedObject_DrawStatusChanged(sender, e)));
                return;
            }
            CheckScale();
        }

        private void AssociatedObject_NavigationCompleted(object sender, EventArgs e)
        {
            // Unlike the draw handler, this calls CheckScale directly without switching threads.
            CheckScale();
        }

        private void AssociatedObject_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_bMapReady) return;
            // A null location leaves the last readout in place.
            MapPoint pt = AssociatedObject.ScreenToLocation(e.GetPosition(AssociatedObject));
            if (pt == null) return;
            // Formatting:
            string sCoordText = "";
            string sUnitText = "";
            string sFormat = "N2";
            switch (_units)
            {
                case CoordinateUnits.MapUnits:
                    sUnitText = GetUnitText(AssociatedObject);
                    // A unit named Degrees gets six decimals instead of two.
                    if (sUnitText == "Degrees") sFormat = "N6";
                    sCoordText = pt.X.ToString(sFormat) + "   " + pt.Y.ToString(sFormat) + "  " + sUnitText;
                    break;
                case CoordinateUnits.DD:
                    sUnitText = "Degrees";
                    sFormat = "N6";
                    // DD always projects to WGS84 whatever the view's spatial reference, and skips
                    // the update if projection gives no point.
                    MapPoint ptDD = GeometryEngine.Project(
                        pt, SpatialReferences.Wgs84) as MapPoint;
                    if (ptDD == null) return;
                    sCoordText = ptDD.X.ToString(sFormat) + "   " + ptDD.Y.ToString(sFormat) + "  " + sUnitText;
                    break;
                case CoordinateUnits.DMS:
                    sCoordText = GetDMS(pt);
                    break;

            }
            // Only the DMS branch can produce empty text, when projection fails; the previous
            // readout is kept, not blanked.
            if (string.IsNullOrEmpty(sCoordText)) return;
            this.MapCoordinateText = sCoordText;
        }

        #endregion
        #region Private functions

        /// <summary>
        /// Ignores NaN, non-positive and unchanged scales, so MapScale is written only on a real
        /// change. The ready flag is set on the first such write.
        /// </summary>
        private void CheckScale()
        {
            double dScale = AssociatedObject.MapScale;
            if (double.IsNaN(dScale)) return;
            if (dScale <= 0) return;
            if (this.MapScale == dScale) return;
            this.MapScale = dScale;
            if (_bMapReady) return;
            _bMapReady = true;
        }

        /// <summary>
        /// Prefers the unit's own name. When the name is empty, a linear unit is recognised by its
        /// factor to metres. The foot test truncates to four decimals, so a factor of 0.3048006096
        /// becomes 0.3048 and reads as Feet; anything else gives an empty label.
        /// </summary>
        private string GetUnitText(MapView mv)
        {
            SpatialReference sr = mv.SpatialReference;
            if (sr == null) return "";
            Unit unit = sr.Unit;
            if (unit == null) return "";
            if (!string.IsNullOrEmpty(unit.Name)) return unit.Name;
            // Unit name is empty
            LinearUnit lu = unit as LinearUnit;
            if (lu == null) return "";
            double factor = lu.ToMeters(1);
            if (factor == 1) return "Meters";
            if (Math.Floor(factor * 10000) / 10000 == 0.3048) return "Feet";
            return "";
        }

        private string GetDMS(MapPoint pt)
        {
            MapPoint ptMapUnits = GeometryEngine.Project(
                pt, SpatialReferences.Wgs84) as MapPoint;
            if (ptMapUnits == null) return "";
            return ToDMS(ptMapUnits.X, true) + " " + ToDMS(ptMapUnits.Y, false);
        }

        /// <summary>
        /// Splits the absolute value into whole degrees, whole minutes and fractional seconds, and
        /// uses the sign only to choose the hemisphere letter. For example, -122.5 as a longitude
        /// gives 122°30'0.000"W.
        /// </summary>
        private string ToDMS(double d, bool bIsLongitude)
        {
            int iDeg = (int)(Math.Floor(Math.Abs(d)));
            string sDMS = iDeg.ToString() + "°";
            double dMin = (Math.Abs(d) - iDeg) * 60;
            int iMin = (int)Math.Floor(Math.Abs(dMin));
            sDMS += iMin.ToString() + "'";
            double dSec = (dMin - iMin) * 60;
            sDMS += dSec.ToString("N3") + "\"";
            if (bIsLongitude)
            {
                if (d < 0) sDMS += "W";
                else sDMS += "E";
            }
            else
            {
                if (d < 0) sDMS += "S";
                else sDMS += "N";
            }
            return sDMS;
        }


        #endregion
        /// <summary>
        /// Unrecognised values leave the current mode unchanged; a new mode shows on the next mouse
        /// move.
        /// </summary>
        public void SetCoordinateUnits(string sParam)
        {
            switch(sParam)
            {
                case "MapUnits":
                    _units = CoordinateUnits.MapUnits;
                    break;
                case "DD":
                    _units = CoordinateUnits.DD;
                    break;
                case "DMS":
                    _units = CoordinateUnits.DMS;
                    break;
            }
        }
    }
}
