/*
 * Highlights a geometry on a map view by briefly adding graphics to an overlay, optionally after
 * panning or zooming to it. A request is kept in _param until it is flashed. When the viewpoint
 * must change, the flash waits for the map's next completed draw. The flash itself is a short
 * DispatcherTimer sequence that adds the feature graphic, optionally adds crosshair lines, and
 * then removes both. The colour comes from the addin's resource dictionary, with opaque red as the
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI.Controls;
using System.Windows.Threading;
using Extensibility;

namespace QueryAddin
{
    /// <summary>
    /// One flash request: what to show, whether to flash it, whether to draw crosshair lines, and
    /// how to move the view first.
    /// </summary>
    public class FlashParameters
    {
        public Geometry Geometry = null;
        public bool Flash = false;
        public bool ShowFlashLines = false;         //ignored for lines
        public FlashNavigation Navigate = FlashNavigation.None;
    }
    public class FlashHelper
    {
        /// <summary>
        /// Resource key looked up in the QueryAddin resource dictionary for the flash colour.
        /// </summary>
        const string ColorResourceKey = "QueryAddin.FlashColor";

        MapView _mv;
        GraphicsOverlay _ov;
        System.Drawing.Color _color;
        /// <summary>
        /// Target map scale when zooming to a geometry with no width and no height, such as a
        /// single point.
        /// </summary>
        double _dPointScale = 1000.0;

        /// <summary>
        /// The pending request. Flash replaces it, and FlashGeometry clears it once it is used.
        /// </summary>
        FlashParameters _param = null;

        public FlashHelper(MapView mv, GraphicsOverlay ov, double dPointScale = 1000.0)
        {
            _mv = mv;
            _ov = ov;
            _dPointScale = dPointScale;

            bool bDefault = true;
            //Try to get color from the addin resources
            System.Windows.ResourceDictionary rd = Extensibility.ResourceHelper.GetResources("QueryAddin");
            // Only a WPF Color resource is accepted; anything else falls back to red.
            if (rd.Contains(ColorResourceKey))
            {
                object res = rd[ColorResourceKey];
                if (res is System.Windows.Media.Color)
                {
                    _color = Extensibility.ResourceHelper.ConvertColor((System.Windows.Media.Color)res);
                    bDefault = false;
                }
            }
            if (bDefault)
            {
                _color = System.Drawing.Color.FromArgb(255, 255, 0, 0);
            }
        }

#region Interface methods
        /// <summary>
        /// Null, missing or empty geometries are ignored. With navigation, the flash runs only
        /// after the new view has finished drawing.
        /// </summary>
        public void Flash(FlashParameters param)
        {
            if (param == null) return;
            if (param.Geometry == null) return;
            if (param.Geometry.IsEmpty) return;

            _param = param;
            if (_param.Navigate != FlashNavigation.None)
            {
                Navigate();
                //if navigate necessary, then Flash called in event
            }
            else
                FlashGeometry();
        }
#endregion Interface methods

#region event handler
        /// <summary>
        /// Unsubscribes itself, so it handles only the first completed draw after one navigation.
        /// </summary>
        void MapView_DrawStatusChanged(object sender, Esri.ArcGISRuntime.UI.DrawStatusChangedEventArgs e)
        {
            if (e.Status != DrawStatus.Completed) return;
            _mv.DrawStatusChanged -= MapView_DrawStatusChanged;
            FlashGeometry();
        }
#endregion event handler

        /// <summary>
        /// Computes the target extent. If it is within a pixel of the current view, no redraw would
        /// come, so it flashes at once.
        /// </summary>
        private void Navigate()
        {
            Envelope env = _mv.VisibleArea.Extent;
            Envelope envNew = null;

            if (_param == null) return;


            if (_param.Navigate == FlashNavigation.Pan) envNew = GetPanExtent();
            else envNew = GetZoomExtent();
            if (envNew == null) return;

            if (Equals(envNew, env))
            {
                FlashGeometry();
            }
            else
            {
                // The handler is attached before the viewpoint changes, so the completed draw
                // can't be missed.
                _mv.DrawStatusChanged += MapView_DrawStatusChanged;
                _mv.SetViewpointAsync(new Esri.ArcGISRuntime.Mapping.Viewpoint(envNew));
            }
        }


        private void FlashGeometry()
        {
            if (_param == null) return;
            // Flash false makes the request navigation-only, and the request is dropped.
            if (_param.Flash == false)
            {
                _param = null;
                return;
            }

            bool bFlashLines = _param.ShowFlashLines;


            Envelope envMap = _mv.VisibleArea.Extent;
            Geometry geom = _param.Geometry;
            // The geometry is projected into the map's spatial reference so the extent test and
            // the graphics line up with the view.
            if (!envMap.SpatialReference.Equals(geom.SpatialReference))
                geom = GeometryEngine.Project(_param.Geometry, envMap.SpatialReference);

            _param = null;      //set this here in case of return

            // A geometry entirely outside the visible area shows nothing.
            if (GeometryEngine.Disjoint(envMap, geom.Extent)) return;

            Graphic grFeat = GetGeomGraphic(geom);
            Graphic grLines = null;
            if (bFlashLines) grLines = GetFlashLinesGraphic(geom, envMap);

            // Ticks come every 100 ms. Tick 1 adds the feature, tick 4 adds the lines or ends, and
            // tick 5 removes everything. So the feature shows for about 400 ms with lines, or
            // about 300 ms without them.
            int iCounter = 0;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Tick += (s, args) =>
            {
                bool bGotoEnd = false;
                switch (iCounter)
                {
                    case 0:
                        _ov.Graphics.Add(grFeat);
                        break;
                    case 3:             //add flashlines on toggle        //4th tick
                        if (bFlashLines)
                            _ov.Graphics.Add(grLines);
                        else
                            bGotoEnd = true;
                        break;
                    case 4:             //5th tick
                        bGotoEnd = true;
                        break;
                }
                iCounter++;
                if (bGotoEnd)
                {
                    _ov.Graphics.Remove(grFeat);
                    if (bFlashLines)
                        _ov.Graphics.Remove(grLines);
                    timer.Stop();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Keeps the current view size and centres it on the centre of the geometry's extent.
        /// </summary>
        private Envelope GetPanExtent()
        {
            Envelope env = _mv.VisibleArea.Extent;
            Geometry geom = GeometryEngine.Project(_param.Geometry, env.SpatialReference);

            MapPoint ptCenter = geom.Extent.GetCenter();
            EnvelopeBuilder eb = new EnvelopeBuilder(env);
            eb.CenterAt(ptCenter);
            return eb.ToGeometry();
        }

        private Envelope GetZoomExtent()
        {
            Envelope env = _mv.VisibleArea.Extent;
            Geometry geom = GeometryEngine.Project(_param.Geometry, env.SpatialReference);

            Envelope extent = geom.Extent;
            EnvelopeBuilder eb = new EnvelopeBuilder(extent.SpatialReference);
            if (extent.Width > 0.0 && extent.Height > 0.0)
            {
                eb.ReplaceGeometry(extent);
                eb.Expand(1.1);
                return eb.ToGeometry();
            }

            eb.ReplaceGeometry(_mv.VisibleArea.Extent);
            eb.CenterAt(extent.GetCenter());
            double dExpand = 1.0;
            double dX = extent.Width * 1.1 / eb.Width;
            double dY = extent.Height * 1.1 / eb.Height;
            if (dY > dX) dExpand = dY;
            else dExpand = dX;
            if (dExpand == 0) dExpand = _dPointScale / _mv.MapScale;
            eb.Expand(dExpand);

            return eb.ToGeometry();
        }

        /// <summary>
        /// Two envelopes count as equal when they share a spatial reference and each of the four
        /// bounds differs by no more than one pixel in map units.
        /// </summary>
        private bool Equals(Envelope env1, Envelope env2)
        {
            double dTol = _mv.UnitsPerPixel;

            if (!env1.SpatialReference.IsEqual(env2.SpatialReference)) return false;

            double[] dVals1 = new double[] { env1.XMin, env1.YMin, env1.XMax, env1.YMax };
            double[] dVals2 = new double[] { env2.XMin, env2.YMin, env2.XMax, env2.YMax };
            for(int i = 0; i < 4; i++)
            {
                double d1 = dVals1[i];
                double d2 = dVals2[i];

                if (Math.Abs(d2 - d1) > dTol) return false;
            }
            return true;
        }

        /// <summary>
        /// Points and multipoints get 16-size circle markers, and polylines get 4-wide lines.
        /// Polygons get a fill with a 4-wide outline. Any other geometry type is drawn as its
        /// extent envelope.
        /// </summary>
        private Graphic GetGeomGraphic(Geometry geom)
        {
            Geometry g = geom;
            Symbol smbl;
            if (g is MapPoint || g is Multipoint) {
                SimpleMarkerSymbol sms = new SimpleMarkerSymbol();
                sms.Color = _color;
                sms.Style = SimpleMarkerSymbolStyle.Circle;
                sms.Size = 16.0;
                smbl = sms;
            }
            else if (g is Polyline)
            {
                SimpleLineSymbol sls = new SimpleLineSymbol();
                sls.Color = _color;
                sls.Width = 4.0;
                smbl = sls;
            }
            else
            {          //Polygons
                if (!(g is Polygon)) g = geom.Extent;       //Catch other shapes like toast rolls
                SimpleFillSymbol sfs = new SimpleFillSymbol();
                sfs.Color = _color;
                SimpleLineSymbol sls = new SimpleLineSymbol();
                sls.Color = _color;
                sls.Width = 4.0;
                sfs.Outline = sls;
                smbl = sfs;
            }

            Graphic retval = new Graphic();
            retval.Geometry = g;
            retval.Symbol = smbl;
            return retval;
        }

        /// <summary>
        /// Builds a two-part crosshair through the geometry's centre: one horizontal and one
        /// vertical line, each spanning the whole visible extent.
        /// </summary>
        private Graphic GetFlashLinesGraphic(Geometry geom, Envelope envExtent)
        {
            MapPoint ptCenter = GeometryHelper.GetCenter(geom);

            PolylineBuilder pb = new PolylineBuilder(envExtent.SpatialReference);

            pb.AddPart(new List<LineSegment>());
            pb.AddPoint(envExtent.XMin, ptCenter.Y);
            pb.AddPoint(envExtent.XMax, ptCenter.Y);
            pb.AddPart(new List<LineSegment>());
            pb.AddPoint(ptCenter.X, envExtent.YMin);
            pb.AddPoint(ptCenter.X, envExtent.YMax);

            Polyline p = pb.ToGeometry();

            Graphic retval = new Graphic();
            retval.Geometry = p;
            SimpleLineSymbol sls = new SimpleLineSymbol();
            sls.Color = _color;
            sls.Width = 2.0;
            retval.Symbol = sls;
            return retval;
            
        }
    }
}
