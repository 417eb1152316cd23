/*
 * Draws and removes temporary map graphics for a MapView, both as symbols in one GraphicsOverlay
 * and as WPF elements anchored in the view's overlay items. The constructor reads optional styles,
 * colors and symbols from the add-in's resources, falling back to built-in defaults, and attaches
 * a label definition that prints measure text. Callers pass GraphicParameters to ProcessRequest,
 * which routes each action to an add, erase or clear method. Every item is marked with a tag
 * constant, as an attribute key on graphics or as the Tag on overlay elements, so the clear and
 * erase methods can find it later. Map text elements are moved by a drag that MoveMapText starts
 * and MapView_MouseUp ends, sharing the _mtMoving, _tbMoving and saved editor fields.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QueryAddin
{
    public class GraphicHelper
    {
        #region Enums

        /// <summary>
        /// Picks which tagged items ClearGraphics removes; each value maps to one of the tag
        /// constants below.
        /// </summary>
        private enum ClearType
        {
            XY,
            Measure,
            Highlight,
            Text,
        }
        #endregion

        // state
        const string XYTag = "GoToXYResult";
        /// <summary>
        /// Also the attribute name that the label expression in GetMeasureLabelDef reads, so
        /// renaming it changes what measure labels show.
        /// </summary>
        const string MeasureTag = "MeasureResult";
        const string HighlightTag = "Highlight";
        const string TextTag = "MapText";

        /// <summary>
        /// The map view, its graphics overlay and its overlay items collection are all set once in
        /// the constructor and used by every add and clear method.
        /// </summary>
        MapView _mv = null;
        GraphicsOverlay _gLayer = null;
        OverlayItemsControl _overlays = null;
        /// <summary>
        /// Callouts are only added when this style exists; AddXYCallout returns without doing
        /// anything otherwise.
        /// </summary>
        Style _styleCallout = null; // null if not found in resources
        Color _colorXY = Color.Black;
        /// <summary>
        /// Only this symbol's font, size and color are copied into new per-point text symbols, so
        /// each labeled point gets its own text.
        /// </summary>
        TextSymbol _tsXY = null; // shared symbol across all GoTo XY operations
        TextSymbol _tsMeasure = null; // shared symbol across all measure operations
        Color _colorMeasureLabel = Color.Red;
        Color _colorMeasureOutline = Color.White;
        SimpleLineSymbol _symMeasureLine = null;
        SimpleFillSymbol _symMeasurePolygon = null;
        Style _styleMapText = null;
        /// <summary>
        /// The three fields below hold the drag state between MoveMapText and MapView_MouseUp,
        /// which clears them again.
        /// </summary>
        MapTextModel _mtMoving = null;
        TextBlock _tbMoving = null;
        bool _bMoving = false;
        /// <summary>
        /// Sketch editor settings saved when a drag starts and restored when it ends.
        /// </summary>
        bool _bEditorEnabled = false;
        bool _bEditorVisible = false;

        public GraphicHelper(MapView mv, GraphicsOverlay gLayer)
        {
            _mv = mv;
            _gLayer = gLayer;
            _overlays = mv.Overlays;

            // Each lookup below checks that the key exists, and the color ones check the type too,
            // so a missing or mistyped resource leaves the default value in place.
            ResourceDictionary dict = Extensibility.ResourceHelper.GetResources("QueryAddin");

            string sResource = "QueryAddin.GoToXYCalloutStyle";
            if (dict.Contains(sResource))
            {
                var calloutObj = dict[sResource];
                _styleCallout = calloutObj as Style;
            }

            sResource = "QueryAddin.GoToXYColor";
            if (dict.Contains(sResource))
            {
                var colorObj = dict[sResource];
                if (colorObj is Color)
                    _colorXY = (Color)colorObj;
            }

            // use the shared symbol
            _tsXY = Extensibility.ResourceHelper.GetTextSymbol("QueryAddin", "QueryAddin.GoToXYTextStyle");
            // A missing shared text style falls back to 12 pt Arial in the XY color, which may
            // already have come from resources.
            if (_tsXY == null)
            {
                _tsXY = new TextSymbol()
                {
                    FontFamily = "Arial",
                    Size = 12,
                    Color = _colorXY
                };
            }

            sResource = "QueryAddin.MeasureSumLabelColor";
            if (dict.Contains(sResource))
            {
                var colorObj = dict[sResource];
                if (colorObj is Color)
                    _colorMeasureLabel = (Color)colorObj;
            }

            sResource = "MapViewBackground";
            if (dict.Contains(sResource))
            {
                var colorObj = dict[sResource];
                if (colorObj is Color)
                    _colorMeasureOutline = (Color)colorObj;
            }

            // The measure text symbol has to be complete before GetMeasureLabelDef runs at the end
            // of the constructor, because the label definition serializes it.
            _tsMeasure = Extensibility.ResourceHelper.GetTextSymbol("QueryAddin", "QueryAddin.MeasureSumTextStyle");
            if (_tsMeasure == null)
            {
                _tsMeasure = new TextSymbol()
                {
                    FontFamily = "Arial",
                    Size = 12,
                    FontWeight = Esri.ArcGISRuntime.Symbology.FontWeight.Bold,
                    Color = _colorMeasureLabel,
                };
            }
            // The halo is set after the fallback, so it applies to a symbol from resources as well
            // as to the default one, and it uses the map background color to outline the text.
            _tsMeasure.HaloColor = _colorMeasureOutline;
            _tsMeasure.HaloWidth = 2;

            // symbology to make measure graphics highly visible
            _symMeasureLine = Extensibility.ResourceHelper.GetLineSymbol("QueryAddin", "QueryAddin.MeasureSumLineSymbol");
            if (_symMeasureLine == null)
            {
                _symMeasureLine = new SimpleLineSymbol()
                {
                    Style = SimpleLineSymbolStyle.Solid,
                    Color = Color.Red,
                    Width = 2
                };
            }

            // The default polygon symbol has no fill and reuses the measure line as its outline,
            // so a measured area is drawn only by its edge.
            _symMeasurePolygon = Extensibility.ResourceHelper.GetFillSymbol("QueryAddin", "QueryAddin.MeasureSumPolygonSymbol");
            if (_symMeasurePolygon == null)
            {
                _symMeasurePolygon = new SimpleFillSymbol()
                {
                    Style = SimpleFillSymbolStyle.Null,
                    Outline = _symMeasureLine
                };
            }

            // fetch the MapText style
            sResource = "QueryAddin.MapTextStyle";
            if (dict.Contains(sResource))
            {
                var styleObj = dict[sResource];
                _styleMapText = styleObj as Style;
            }

            // have the measure graphics labeled; this is a symbol LabelDefinition on the _gLayer
            LabelDefinition ld = GetMeasureLabelDef();
            // Only graphics that carry the measure attribute get label text from this definition,
            // because its expression returns that attribute.
            _gLayer.LabelDefinitions.Add(ld);
            _gLayer.LabelsEnabled = true;
        }

        /// <summary>
        /// Process a request to do something graphically. 
        /// </summary>
        public void ProcessRequest(GraphicParameters gp)
        {
            // Any action that is not listed below is ignored. Label is used only by the labeled
            // point, callout and measure cases, and MapText only by AddMapText.
            if (_gLayer == null)
                return;

            switch (gp.Action)
            {
                case GraphicAction.AddXYPoint:
                    AddXYGraphic(gp.Geometry, false);
                    break;
                case GraphicAction.AddXYLabeledPoint:
                    AddXYGraphic(gp.Geometry, true, gp.Label);
                    break;
                case GraphicAction.AddXYCallout:
                    AddXYCallout(gp.Geometry, gp.Label);
                    break;
                case GraphicAction.AddMeasure:
                    AddMeasureSumGraphic(gp.Geometry, gp.Label);
                    break;
                case GraphicAction.AddHighlightYellow:
                    AddHighlightGraphic(HighlighterType.Yellow, gp.Geometry);
                    break;
                case GraphicAction.AddHighlightBlue:
                    AddHighlightGraphic(HighlighterType.Blue, gp.Geometry);
                    break;
                case GraphicAction.AddHighlightGreen:
                    AddHighlightGraphic(HighlighterType.Green, gp.Geometry);
                    break;
                case GraphicAction.AddMapText:
                    AddMapText(gp.Geometry, gp.MapText);
                    break;
                case GraphicAction.ClearXY:
                    ClearGraphics(ClearType.XY);
                    break;
                case GraphicAction.EraseHighlightEntire:
                    EraseHighlightGraphics(EraserType.Entire, gp.Geometry);
                    break;
                case GraphicAction.EraseHighlightSmall:
                    EraseHighlightGraphics(EraserType.Small, gp.Geometry);
                    break;
                case GraphicAction.EraseHighlightMedium:
                    EraseHighlightGraphics(EraserType.Medium, gp.Geometry);
                    break;
                case GraphicAction.EraseHighlightLarge:
                    EraseHighlightGraphics(EraserType.Large, gp.Geometry);
                    break;
                case GraphicAction.ClearHighlight:
                    ClearGraphics(ClearType.Highlight);
                    break;
                case GraphicAction.ClearMeasure:
                    ClearGraphics(ClearType.Measure);
                    break;
            }
        }

        /// <summary>
        /// Respond to actions on the MapText model by doing something graphical. 
        /// </summary>
        private void MapTextModel_ActionRequest(object sender, NotifyMapTextActionArgs e)
        {
            // snag the model
            MapTextModel model = sender as MapTextModel;
            // Ignores events whose sender is not a MapTextModel.
            if (model == null)
                return;

            switch (e.Action)
            {
                case MapTextAction.UpdateLayout:
                    UpdateMapTextLayout(model);
                    break;
                case MapTextAction.Move:
                    MoveMapText(model);
                    break;
                case MapTextAction.Delete:
                    DeleteMapText(model);
                    break;
            }
        }

        /// <summary>
        /// Allow a map text element to be moved around the MapView. 
        /// </summary>
        private void MapView_MouseMove(object sender, MouseEventArgs e)
        {
            // Runs only during a drag that MoveMapText started, and moves the element by anchoring
            // it again at the map location under the pointer.
            if (!_bMoving)
                return;
            if (_tbMoving == null)
                return;

            MapPoint mp = _mv.ScreenToLocation(e.GetPosition(_mv));
            GeoView.SetViewOverlayAnchor(_tbMoving, mp);

            // Marking the event handled stops later handlers on the route that use default
            // settings from also acting on this movement.
            e.Handled = true;
        }
        /// <summary>
        /// Ends a drag by unsubscribing both mouse handlers, deselecting the model and clearing the
        /// shared drag fields, so the next MoveMapText starts from a clean state.
        /// </summary>
        private void MapView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_bMoving)
                return;
            _bMoving = false;

            _mv.MouseMove -= MapView_MouseMove;
            _mv.MouseUp -= MapView_MouseUp;
            _mtMoving.MapTextIsSelected = false;
            _mtMoving = null;
            _tbMoving = null;

            // turn editor back on
            e.Handled = true;
            // Restores the sketch editor to the visibility and enabled state saved by MoveMapText,
            // not simply to on.
            var editor = _mv.SketchEditor;
            editor.IsVisible = _bEditorVisible;
            editor.IsEnabled = _bEditorEnabled;
        }

        /// <summary>
        /// Determine the proper value and arcade expression to use when labeling sum info. 
        /// </summary>
        private LabelDefinition GetMeasureLabelDef()
        {
            // Builds the label definition as JSON. The Arcade expression returns the measure
            // attribute of each graphic, the text is placed above the start of the line, and the
            // symbol is the serialized _tsMeasure, so later changes to _tsMeasure do not reach the
            // labels.
            StringBuilder sb = new StringBuilder();

            // arcade requires the $feature. prefix
            sb.Append("{\"labelExpressionInfo\":{\"expression\":\"return $feature." + MeasureTag + ";\"},");
            sb.Append("\"labelPlacement\":\"esriServerLinePlacementAboveStart\",");
            sb.Append("\"symbol\":" + _tsMeasure.ToJson() + "}");

            string s = sb.ToString();
            LabelDefinition ret = LabelDefinition.FromJson(s);

            return ret;
        }

        /// <summary>
        /// Remove existing graphics from the layer. 
        /// </summary>
        private void ClearGraphics(ClearType ct)
        {
            // val is the attribute key that matches graphics, and the two flags choose whether
            // graphics, overlay elements or both are searched.
            string val = null;
            bool bGraphic = false;
            bool bOverlay = false;
            switch (ct)
            {
                case ClearType.XY:
                    val = XYTag;
                    // Clearing XY removes both the point graphics and the callout labels, because
                    // both carry XYTag.
                    bGraphic = bOverlay = true;
                    break;
                case ClearType.Measure:
                    val = MeasureTag;
                    bGraphic = true;
                    break;
                case ClearType.Highlight:
                    val = HighlightTag;
                    bGraphic = true;
                    break;
                case ClearType.Text:
                    val = TextTag;
                    bOverlay = true;
                    break;
            }

            // clear out the graphics layer
            if (bGraphic)
            {
                // Matches are collected first and removed afterward, because removing items from a
                // collection while a foreach walks it would break the enumeration.
                List<Graphic> listGraphic = new List<Graphic>();
                foreach (Graphic g in _gLayer.Graphics)
                {
                    // Only the key is checked, not its value, so XY graphics that store label text
                    // and highlights that store an empty string both match.
                    if (!g.Attributes.ContainsKey(val))
                        continue;

                    listGraphic.Add(g);
                }

                foreach (Graphic g in listGraphic)
                    _gLayer.Graphics.Remove(g);
            }

            // clear out the overlays
            if (bOverlay)
            {
                // Non-FrameworkElement items are skipped, and elements are removed in a second
                // pass for the same enumeration reason as above.
                List<FrameworkElement> feRemove = new List<FrameworkElement>();
                foreach (UIElement item in _overlays.Items)
                {
                    if (!(item is FrameworkElement))
                        continue;

                    FrameworkElement j = (FrameworkElement)item;
                    if (j.Tag.ToString() == XYTag) // only do this with GoTo XY operations
                        feRemove.Add(j);
                }

                foreach (var fe in feRemove)
                    _overlays.Items.Remove(fe);
            }
        }

        /// <summary>
        /// Add the points to the graphics layer. 
        /// </summary>
        private void AddXYGraphic(Geometry geom, bool bLabel, string sLabelText = "")
        {
            // sanity check
            if (_gLayer == null)
                return;

            // A geometry that is not a MapPoint adds nothing.
            MapPoint mp = geom as MapPoint;

            // this should always enter
            if (mp == null)
                return;

            // make the graphic
            Graphic g = new Graphic();

            // The labeled form stacks a 12-pixel circle and a text symbol in one CompositeSymbol,
            // so the text stays with the marker.
            if (bLabel)
            {
                SimpleMarkerSymbol ms = new SimpleMarkerSymbol();
                ms.Style = SimpleMarkerSymbolStyle.Circle;
                ms.Size = 12;
                ms.Color = _colorXY;

                TextSymbol ts = new TextSymbol();
                ts.Text = sLabelText;
                ts.FontFamily = _tsXY.FontFamily;
                ts.Size = _tsXY.Size;
                ts.Color = _tsXY.Color;
                ts.HorizontalAlignment = Esri.ArcGISRuntime.Symbology.HorizontalAlignment.Center;
                ts.VerticalAlignment = Esri.ArcGISRuntime.Symbology.VerticalAlignment.Top;
                // Top-aligned text shifted down by half its size plus one. With size 12 the offset
                // is -(1 + 6) = -7, which puts the label just below the 12-pixel circle's edge.
                ts.OffsetY = -(1 + (ts.Size / 2));

                CompositeSymbol cs = new CompositeSymbol();
                cs.Symbols.Add(ms);
                cs.Symbols.Add(ts);

                g.Symbol = cs;
            }
            else
            {
                SimpleMarkerSymbol ms = new SimpleMarkerSymbol();
                ms.Style = SimpleMarkerSymbolStyle.Circle;
                ms.Size = 12;
                ms.Color = _colorXY;

                g.Symbol = ms;
            }

            // The point is rebuilt from X, Y and spatial reference only, so any Z or M values on
            // the input are not kept.
            g.Geometry = new MapPoint(mp.X, mp.Y, mp.SpatialReference);
            // The tag attribute stores the label text, which is an empty string for unlabeled
            // points, and it is what ClearGraphics uses to find this graphic.
            g.Attributes[XYTag] = sLabelText;
            _gLayer.Graphics.Add(g);
        }
        /// <summary>
        /// Adds a styled WPF Label as a callout anchored to the map point. Its XYTag Tag lets
        /// ClearXY remove it together with the XY point graphics.
        /// </summary>
        private void AddXYCallout(Geometry geom, string sVal)
        {
            // sanity check
            if (_overlays == null)
                return;
            if (_styleCallout == null)
                return;

            MapPoint mp = geom as MapPoint;

            // this should always enter
            if (mp == null)
                return;

            Label lbl = new Label();
            lbl.Style = _styleCallout;
            lbl.Content = sVal;
            lbl.Tag = XYTag;

            GeoView.SetViewOverlayAnchor(lbl, mp);
            _overlays.Items.Add(lbl);
        }
        /// <summary>
        /// Only polylines and polygons are drawn, and any other geometry type returns without
        /// adding anything. The geometry is stored as given, and sVal goes into the measure
        /// attribute that the layer's label definition displays.
        /// </summary>
        private void AddMeasureSumGraphic(Geometry geom, string sVal)
        {
            Symbol sym = null;
            if (geom.GeometryType == GeometryType.Polyline)
                sym = _symMeasureLine;
            else if (geom.GeometryType == GeometryType.Polygon)
                sym = _symMeasurePolygon;
            else
                return;

            Graphic g = new Graphic();
            g.Geometry = geom;
            g.Symbol = sym;
            g.Attributes[MeasureTag] = sVal;
            _gLayer.Graphics.Add(g);
        }
        /// <summary>
        /// The symbol comes from the shared draw symbols, so highlights look like the highlighter
        /// used to draw them. The empty HighlightTag attribute is what clear and erase use to find
        /// highlight graphics.
        /// </summary>
        private void AddHighlightGraphic(HighlighterType ht, Geometry geom)
        {
            Graphic g = new Graphic();
            g.Geometry = geom;
            switch (ht)
            {
                case HighlighterType.Yellow:
                    g.Symbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.HighlightYellow);
                    break;
                case HighlighterType.Blue:
                    g.Symbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.HighlightBlue);
                    break;
                case HighlighterType.Green:
                    g.Symbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.HighlightGreen);
                    break;
            }
            g.Attributes.Add(HighlightTag, "");
            _gLayer.Graphics.Add(g);
        }
        /// <summary>
        /// The Entire eraser removes every highlight graphic that touches the drawn geometry. The
        /// sized erasers instead cut a band out of each highlight, as wide as the eraser's line.
        /// </summary>
        private void EraseHighlightGraphics(EraserType et, Geometry geom)
        {
            Geometry query = geom;
            bool bEntire = (et == EraserType.Entire);

            // fetch the geometry
            if (!bEntire)
            {
                // cut out a buffer around the geometry that's the same size as the eraser line width
                SimpleLineSymbol sln = null;
                switch (et)
                {
                    case EraserType.Small:
                        sln = (SimpleLineSymbol)QueryToolHelper.GetDrawSymbol(QueryToolHelperType.EraseSmall);
                        break;
                    case EraserType.Medium:
                        sln = (SimpleLineSymbol)QueryToolHelper.GetDrawSymbol(QueryToolHelperType.EraseMedium);
                        break;
                    case EraserType.Large:
                        sln = (SimpleLineSymbol)QueryToolHelper.GetDrawSymbol(QueryToolHelperType.EraseLarge);
                        break;
                }
                // The line width is in pixels, so it is turned into map units and halved to give a
                // buffer radius. For example, width 10 at 2.5 units per pixel gives a radius of 10
                // * 2.5 / 2 = 12.5 map units.
                double d = sln.Width;
                query = GeometryEngine.Buffer(geom, d * _mv.UnitsPerPixel / 2);
            }

            // find the (intersection) geometry in the graphics layer
            List<Graphic> listGraphic = new List<Graphic>();
            foreach (Graphic g in _gLayer.Graphics)
            {
                // ignore graphics that aren't highlights (or that don't intersect in geometry)
                if (!g.Attributes.ContainsKey(HighlightTag))
                    continue;
                // Graphics that do not touch the eraser area are left unchanged.
                if (GeometryEngine.Disjoint(g.Geometry, query))
                    continue;

                listGraphic.Add(g);
            }

            // erase all intersections (operating on a new list to not confuse this loop)
            foreach (Graphic g in listGraphic)
            {
                if (bEntire)
                {
                    // remove the graphic from the layer
                    _gLayer.Graphics.Remove(g);
                }
                else
                {
                    // The highlight keeps what lies outside the eraser area, and the graphic stays
                    // in the layer even if nothing is left of its geometry.
                    Geometry diff = GeometryEngine.Difference(g.Geometry, query);
                    g.Geometry = diff;
                }
            }
        }
        /// <summary>
        /// Adds a styled TextBlock anchored at the point and bound to the model through
        /// DataContext. GetMapTextOverlay later finds the element through that binding, and the
        /// ActionRequest subscription routes the model's update, move and delete requests back
        /// here.
        /// </summary>
        private void AddMapText(Geometry geom, MapTextModel mt)
        {
            // sanity check
            if (_overlays == null)
                return;
            if (_styleMapText == null)
                return;

            MapPoint mp = geom as MapPoint;

            // this should always enter
            if (mp == null)
                return;

            // TextTag marks the element as map text so it can be told apart from XY callouts,
            // which use XYTag.
            TextBlock tb = new TextBlock();
            tb.Tag = TextTag;

            tb.Style = _styleMapText;
            tb.DataContext = mt;

            GeoView.SetViewOverlayAnchor(tb, mp);
            _overlays.Items.Add(tb);

            mt.ActionRequest += MapTextModel_ActionRequest;
        }

        /// <summary>
        /// Update the layout for a map text element. 
        /// </summary>
        private void UpdateMapTextLayout(MapTextModel mt)
        {
            // A model with no matching overlay element is ignored.
            var tb = GetMapTextOverlay(mt);
            if (tb == null)
                return;

            // have the textblock do the work
            tb.UpdateLayout();
        }

        /// <summary>
        /// Move a map text onscreen. 
        /// </summary>
        private void MoveMapText(MapTextModel mt)
        {
            // find the MapTextModel/TextBlock pairing
            var tb = GetMapTextOverlay(mt);
            // The model is marked selected and the element is remembered so that MapView_MouseMove
            // can move it until the next mouse-up.
            if (tb == null)
                return;

            // hook up map notifications to do the moving
            _bMoving = true;
            _mtMoving = mt;
            _mtMoving.MapTextIsSelected = true;
            _tbMoving = tb;
            _mv.MouseMove += MapView_MouseMove;
            _mv.MouseUp += MapView_MouseUp;

            // turn off the editor so we don't get confused
            var editor = _mv.SketchEditor;
            // The sketch editor's current state is saved before it is hidden and disabled, so
            // MapView_MouseUp can put back exactly what was there.
            _bEditorVisible = editor.IsVisible;
            editor.IsVisible = false;
            _bEditorEnabled = editor.IsEnabled;
            editor.IsEnabled = false;
        }

        /// <summary>
        /// Remove a map text from the map. 
        /// </summary>
        private void DeleteMapText(MapTextModel mt)
        {
            // shouldn't get anymore notifications
            mt.ActionRequest -= MapTextModel_ActionRequest;

            // find the MapTextModel/TextBlock pairing
            var tb = GetMapTextOverlay(mt);
            if (tb == null)
                return;

            // do what we can to release the model
            tb.DataContext = null;
            _overlays.Items.Remove(tb);
        }

        /// <summary>
        /// Return the overlay panel (TextBlock) associated with a MapTextModel. 
        /// </summary>
        private TextBlock GetMapTextOverlay(MapTextModel mt)
        {
            TextBlock tbFound = null;

            // Matches by model ID rather than by reference, returning the first TextBlock whose
            // bound model has the same ID, or null when none does.
            string sSearch = mt.ID;
            foreach (var item in _overlays.Items)
            {
                TextBlock tb = item as TextBlock;
                if (tb == null)
                    continue;

                var dc = tb.DataContext;
                MapTextModel mtFound = dc as MapTextModel;
                if (mtFound == null)
                    continue;
                if (mtFound.ID != sSearch)
                    continue;

                tbFound = tb;
                break;
            }

            return tbFound;
        }
    }
}
