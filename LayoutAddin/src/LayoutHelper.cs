/*
 * Builds a printable page for a configured layout from the current main map. OpenLayout creates
 * the layout's UserControl by type name and makes a second MapView that copies the main map's
 * viewpoint, layers, graphics and overlays. It shows both through a new LayoutModel in a child
 * window. Once the copied view finishes its first navigation, scale properties are recomputed from
 * its scale. Export and print first replace the live map in the layout with a rendered image, then
 * lay out the control at page size, output it and restore its zoom transform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using Extensibility;
using NavAddin;

namespace LayoutAddin
{
  public class LayoutHelper
  {
    #region Members

    private MapView _MainMapView = null;
    
    private Layout _Layout = null;

    private LayoutModel _Model = null;

    private UserControl _LayoutControl = null;

    private MapView _MapView = null;

    private List<MapOverlayExport> _Overlays = null;

    /// <summary>
    /// Cached snapshot of the copied map; null means GenerateImage still has to render one for the
    /// current layout.
    /// </summary>
    private System.Windows.Controls.Image _Image = null;

    #endregion


    #region Public Properties

      public UserControl LayoutControl { get { return _LayoutControl; } }

    #endregion


    #region Constructor

      public LayoutHelper(MapView MainMapView)
      {
        _MainMapView = MainMapView;
      }

    #endregion


    #region Public Functions

      public void OpenLayout(Layout layout)
      {
        _Model = null;
        _Layout = layout;
        _Overlays = null;
        _Image = null;
        // Unhooks the previous control so its Loaded event no longer zooms the new model.
        if (_LayoutControl != null)
        {
          _LayoutControl.Loaded -= Layout_Loaded;
          _LayoutControl = null;
        }

        // Search in LayoutAddin aspect for a UserControl in the layout's name

        String sAssemblyName = ResourceHelper.ViewAssemblies["LayoutAddin"];
        String sTypeName = layout.Name;
        // layout.Name must name a UserControl type in that assembly. If none is created, the
        // method stops with _Model null, so both event handlers return early.
        _LayoutControl = ConfigHelper.CreateInstance(sAssemblyName, sTypeName, "") as UserControl;

        if (_LayoutControl == null) return;
        _LayoutControl.Loaded += Layout_Loaded;

        // Set up the mapview for the layout

        double dScale = _MainMapView.MapScale;
        // The copy keeps the main map's scale and the center of its visible extent.
        Envelope env = _MainMapView.VisibleArea.Extent;
        MapPoint p = env.GetCenter();
        Viewpoint vp = new Viewpoint(p, dScale);
        _MapView = new MapView();
        _MapView.NavigationCompleted += MapView_NavigationCompleted;
        _MapView.BackgroundGrid = _MainMapView.BackgroundGrid;
        _MapView.Map = new Map();
        _MapView.Map.MaxScale = _MainMapView.Map.MaxScale;
        _MapView.Map.MinScale = _MainMapView.Map.MinScale;
        _MapView.Map.ReferenceScale = _MainMapView.Map.ReferenceScale;
        _MapView.Map.InitialViewpoint = vp;

        foreach (Layer lyr in _MainMapView.Map.Basemap.BaseLayers)
          _MapView.Map.Basemap.BaseLayers.Add(CopyLayer(lyr));

        foreach (Layer lyr in _MainMapView.Map.OperationalLayers)
          _MapView.Map.OperationalLayers.Add(CopyLayer(lyr));
        
        // At a minimum, create a reference to each graphic.

        foreach (GraphicsOverlay gro in _MainMapView.GraphicsOverlays)
        {
          GraphicsOverlay go = new GraphicsOverlay();
          _MapView.GraphicsOverlays.Add(go);
          // Each copy keeps only geometry and symbol; other graphic settings are not carried over.
          foreach (Graphic gr in gro.Graphics)
          {
            Graphic g = new Graphic(gr.Geometry, gr.Symbol);
            go.Graphics.Add(g);
          }
        }
        
        // Overlay images come pre-rendered from the main view and are placed at the same anchors
        // in the copy.
        _Overlays = MapExportHelper.GetMapOverlays(_MainMapView);
        foreach (MapOverlayExport me in _Overlays)
        {
          System.Windows.Controls.Image img = me.OverlayImage;
          GeoView.SetViewOverlayAnchor(img, me.Anchor);
          _MapView.Overlays.Items.Add(img);
        }

        // Layout_Loaded and MapView_NavigationCompleted return early while _Model is null, so it
        // is assigned before the window shows and before navigation starts.
        _Model = new LayoutModel(this);
        MapApplication.Current.CreateChildWindow("LayoutAddin", "LayoutView", _Model);
        // Set after the window is created; Open raises the change notice again so the view picks
        // it up.
        _Model.MapViewContainerContent = _MapView;
        _Model.Open(layout);
        // Navigation starts last, so NavigationCompleted fills in scale texts once this view
        // reports its scale.
        _MapView.SetViewpointAsync(vp);
      }

      /// <summary>
      /// Returns "1:" plus the scale when there is no PageUnit parameter. Returns an empty string
      /// when no distance unit is found or the page unit is not Inch, Point, Millimeter or
      /// Centimeter. Otherwise returns how far one page unit reaches on the ground.
      /// </summary>
      public string GetScaleText(LayoutProperty prop)
      {
        // What scale are the maps displayed at?

        double dScreenScale = _MapView.MapScale;
        
        // Printsize unit?

        string sPageUnit = "";
        if (prop.Parameters.ContainsKey("PageUnit")) sPageUnit = prop.Parameters["PageUnit"];
        if (string.IsNullOrEmpty(sPageUnit)) return "1:" + dScreenScale.ToString("N0");

        // Distance unit?

        string sDistanceUnit = "";
        LinearUnit luDist = null;
        if (prop.Parameters.ContainsKey("DistanceUnit"))
        {
          sDistanceUnit = prop.Parameters["DistanceUnit"];
          luDist = GetLinearUnit(sDistanceUnit);
        }
        else
        {
          // Without a DistanceUnit parameter the map's spatial reference unit is used; an angular
          // unit gives null here and so an empty result.
          luDist = _MapView.SpatialReference.Unit as LinearUnit;
          if (luDist != null) sDistanceUnit = GetUnitName(luDist);
        }
        if (luDist == null) return "";
        
        // Calculate distance covered by each page unit at the same scale as the displayed maps
        
        double dDistance = 0;
        // Example: at scale 24,000 with page unit Inch and distance unit Feet, 24,000 inches
        // convert to 2,000 feet, giving "One Inch = 2,000 Feet". A point is taken as 1/72 inch and
        // a centimeter as ten millimeters.
        switch (sPageUnit)
        {
          case "Inch":
            dDistance = LinearUnits.Inches.ConvertTo(luDist, dScreenScale);
            break;
          case "Point":
            dDistance = LinearUnits.Inches.ConvertTo(luDist, dScreenScale) / 72d;
            break;
          case "Millimeter":
            dDistance = LinearUnits.Millimeters.ConvertTo(luDist, dScreenScale);
            break;
          case "Centimeter":
            dDistance = LinearUnits.Millimeters.ConvertTo(luDist, dScreenScale) * 10d;
            break;
          default:
            break;
        }
        if (dDistance == 0) return "";
        
        // Format the text
        string sText = "One " + sPageUnit + " = " + dDistance.ToString("N0") + " " + sDistanceUnit;
        return sText;
      }

      public async void ExportLayout()
      {
        await GenerateImage();

        // While bExportPDF is true, output goes to the local print queue named "Microsoft Print to
        // PDF" and the method returns before the XPS path.
        if (bExportPDF)
        {
          try
          {
            using (LocalPrintServer ps = new LocalPrintServer())
            using (PrintQueue pq = new PrintQueue(ps, "Microsoft Print to PDF"))
            {
              System.Windows.Controls.PrintDialog PDialog = new System.Windows.Controls.PrintDialog();
              PDialog.PrintQueue = pq;
              PrintPage(PDialog);
            }
          }
          catch (Exception ex)
          {
            string sError = "Could not print to PDF:\n";
            sError += ex.Message;
            MapApplication.Current.Error(sError);
          }
          return;
        }


        string sOutputPath = DialogHelper.GetOutputFile("xps", null);
        if (String.IsNullOrEmpty(sOutputPath)) return;

        // The zoom transform is removed while writing so the page is laid out at PageWidth by
        // PageHeight rather than at the on-screen zoom. It is restored afterwards.
        Transform tr = _LayoutControl.LayoutTransform;
        _LayoutControl.LayoutTransform = null;
        Size size = new Size(_Layout.PageWidth, _Layout.PageHeight);
        _LayoutControl.Measure(size);
        _LayoutControl.Arrange(new Rect(size));
        //Save the LayoutControl as XPS
        Uri uri = new Uri(sOutputPath);
        Package package = Package.Open(uri.LocalPath, FileMode.Create);
        XpsDocument doc = new XpsDocument(package);
        XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);       
        writer.Write(_LayoutControl);
        doc.Close();
        package.Close();
        _LayoutControl.LayoutTransform = tr;
        MapApplication.Current.Message("File created.");
      }

      public async void PrintLayout()
      {
        await GenerateImage();
        System.Windows.Controls.PrintDialog PDialog = new System.Windows.Controls.PrintDialog();
        if (PDialog.ShowDialog() != true) return;
        PrintPage(PDialog);
      }

    #endregion


      #region Private Functions

      private void Layout_Loaded(object sender, RoutedEventArgs e)
      {
        if (_Model == null) return;
        // Fitting needs the view size, which the view reports through the model's width and height
        // commands.
        _Model.ZoomToFit();
      }

      private void MapView_NavigationCompleted(object sender, EventArgs e)
      {
        if (_Model == null) return;
        // Unsubscribes so scale texts are computed after the first navigation only, not on every
        // pan or zoom.
        _MapView.NavigationCompleted -= MapView_NavigationCompleted;

        foreach (LayoutProperty prop in _Layout.Properties)
        {
          if (prop.Type != LayoutPropertyType.Scale) continue;
          _Model.LayoutProperties[prop.Name] = GetScaleText(prop);
        }
      }

      private string GetUnitName(LinearUnit lu)
      {
        // Without a name, one meter per unit gives "Meters" and a meter value of 0.3048 when cut
        // to four decimals gives "Feet"; anything else gives an empty name.
        if (!string.IsNullOrEmpty(lu.Name)) return lu.Name;
        double dMeters = lu.ToMeters(1);
        if (dMeters == 1) return "Meters";
        else if (Math.Floor(dMeters * 10000d) / 10000d == 0.3048) return "Feet";
        else return "";
      }

      private LinearUnit GetLinearUnit(string sUnitName)
      {
        // Names must match exactly, in plural form such as "Feet" or "Nautical Miles"; any other
        // name yields null and so an empty scale text.
        switch (sUnitName)
        {
          case "Feet":
            return LinearUnits.Feet;
          case "Inches":
            return LinearUnits.Inches;
          case "Kilometers":
            return LinearUnits.Kilometers;
          case "Meters":
            return LinearUnits.Meters;
          case "Miles":
            return LinearUnits.Miles;
          case "Millimeters":
            return LinearUnits.Millimeters;
          case "Nautical Miles":
            return LinearUnits.NauticalMiles;
          case "Yards":
            return LinearUnits.Yards;
          default:
            return null;
        }
      }

      private Layer CopyLayer(Layer lyrIn)
      {
        // The definition expression is set again from the source, either on the layer itself or,
        // for group layers, on each feature sublayer in FixSublayers.
        Layer lyrOut = lyrIn.Clone();
        
        GroupLayer grpOut = lyrOut as GroupLayer;
        if (grpOut != null)
        {
          FixSublayers(grpOut, lyrIn as GroupLayer);
          return lyrOut;
        }

        FeatureLayer fLyrOut = lyrOut as FeatureLayer;
        if (fLyrOut == null) return lyrOut;
        FeatureLayer fLyrIn = lyrIn as FeatureLayer;
        fLyrOut.DefinitionExpression = fLyrIn.DefinitionExpression;
        
        return lyrOut;
      }

      private void FixSublayers(GroupLayer grpOut, GroupLayer grpIn)
      {
        int iLayerCount = grpOut.Layers.Count;
        // Sublayers of clone and source are paired by index, so both groups must hold the same
        // layers in the same order.
        for (int l = 0; l < iLayerCount; l++)
        {
          Layer lyrOut = grpOut.Layers[l];
          Layer lyrIn = grpIn.Layers[l];

          GroupLayer gsOut = lyrOut as GroupLayer;
          if (gsOut != null)
          {
            FixSublayers(gsOut, lyrIn as GroupLayer);
            continue;
          }

          FeatureLayer fLyrOut = lyrOut as FeatureLayer;
          if (fLyrOut == null) continue;
          FeatureLayer fLyrIn = lyrIn as FeatureLayer;
          fLyrOut.DefinitionExpression = fLyrIn.DefinitionExpression;

        }
      }

      /// <summary>
      /// Prints the page at its own size, as the XPS export does, not at the view's zoom.
      /// </summary>
      private void PrintPage(System.Windows.Controls.PrintDialog PDialog)
      {
        // The previous transform is put back after printing so the on-screen zoom is kept.
        Transform tr = _LayoutControl.LayoutTransform;
        _LayoutControl.LayoutTransform = null;
        Size size = new Size(_Layout.PageWidth, _Layout.PageHeight);
        _LayoutControl.Measure(size);
        _LayoutControl.Arrange(new Rect(size));
        PDialog.PrintVisual(_LayoutControl, _Layout.DisplayName);
        _LayoutControl.LayoutTransform = tr;
      }

      private async Task GenerateImage()
      {
        // Runs once per opened layout; OpenLayout resets _Image so each layout renders its own
        // snapshot.
        if (_Image != null) return;
        double dWidth = _MapView.ActualWidth;
        double dHeight = _MapView.ActualHeight;
        System.Windows.Media.ImageSource src = await MapExportHelper.GetMapImage(_MapView);
        // The image takes the map view's current on-screen size and replaces the live MapView as
        // the model's map content, so later exports and prints reuse it.
        _Image = new System.Windows.Controls.Image() { Height = dHeight, Width = dWidth, Source = src };
        _Model.MapViewContainerContent = _Image;
      }

      #endregion

      /// <summary>
      /// Selects the PDF print queue over XPS file output in ExportLayout.
      /// </summary>
      private static bool bExportPDF = true;
  }
}
