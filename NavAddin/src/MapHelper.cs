/*
 * Loads a map into the application's map view from an XML description and fills the map model's
 * base and operational table-of-contents lists. A web map comes from a URL, a basic map is built
 * one child element at a time, and a mobile map package path is wrapped in a one-layer basic-map
 * element. For basic maps, ProcessBasicMap creates the static staging collections. Each Add*
 * method adds its layer to the new Map and stages a TocEntry through GetTOC. Once the map is set
 * and loaded, the staged entries become TocDataItems in the model and the staging collections are
 * set back to null, so the Add* methods only work while ProcessBasicMap is running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.IO;

using Extensibility;

using System.Drawing;
using System.Windows;
using System.Windows.Media;

using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;

namespace NavAddin
{
    public static class MapHelper
    {
        // Used to configure map loading
        public static readonly bool PreserveGroupLayers = true;

        /// <summary>
        /// Pairs a table-of-contents item with its layer content between the time a layer is added
        /// and the time the map has loaded.
        /// </summary>
        private class TocEntry
        {
            public TocDataItem Item;
            public ILayerContent Layer;
            /// <summary>
            /// A fresh GUID for each entry, used as the key into _MobileMapLayers.
            /// </summary>
            public string ID = Guid.NewGuid().ToString();
            /// <summary>
            /// Stays at -1 unless GetTOC reads an ExpansionLevel attribute, whose default is also
            /// -1.
            /// </summary>
            public int ExpansionLevel = -1;
        }

        /// <summary>
        /// These staging collections are non-null only during ProcessBasicMap. _MobileMapLayers
        /// maps a TocEntry ID to a dictionary of that package's layers keyed by layer Id.
        /// </summary>
        private static List<TocEntry> _BaseLayers;
        private static List<TocEntry> _OperationalLayers;
        private static Dictionary<string, Dictionary<string, Layer>> _MobileMapLayers;

        public static void OpenSimpleTestMap()
        {
            // Clears the model and shows a streets basemap with no table-of-contents items before
            // listeners are notified.
            MapModelExt.Current.BaseLayers.Clear();
            MapModelExt.Current.OperationalLayers.Clear();

            Map myMap = new Map(Basemap.CreateStreets());
            AppViewExt.Current.SetMap(myMap);

            MapModelExt.Current.NotifyMapLoaded();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Errors from ProcessWebMap are
        /// reported here, and the status reads OK only when no exception escaped.
        /// </summary>
        public static async void OpenWebMap(XElement xMap)
        {
            MapApplication.Current.Status("Initializing map...", true);

            try
            {
                await ProcessWebMap(xMap);
            }
            catch (Exception ex)
            {
                string sMsg = "Error loading map:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return;
            }

            MapApplication.Current.Status("OK", false);
        }

        public static async void OpenBasicMapAsync(XElement xMap)
        {
            MapApplication.Current.Status("Initializing map...", true);

            try
            {
                await ProcessBasicMap(xMap);
            }
            catch (Exception ex)
            {
                string sMsg = "Error loading map:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return;
            }

            MapApplication.Current.Status("OK", false);
        }

        public static async void OpenMobileMapPackage(string sPath)
        {
            MapApplication.Current.Status("Initializing map...", true);

            try
            {
                // Builds the same element a configuration would supply: the first map of the
                // package, its basemap added, and the entry expanded at level 0.
                XElement xMap = new XElement("Map");
                xMap.SetAttributeValue("Type", "BasicMap");

                XElement xLayer = new XElement("MobileMapPackageLayer");
                xLayer.SetAttributeValue("Path", sPath);
                xLayer.SetAttributeValue("MapIndex", "0");
                xLayer.SetAttributeValue("AddBasemap", "True");
                xLayer.SetAttributeValue("IsExpanded", "True");
                xLayer.SetAttributeValue("ExpansionLevel", "0");
                xMap.Add(xLayer);

                await ProcessBasicMap(xMap);
            }
            catch (Exception ex)
            {
                string sMsg = "Error loading map:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return;
            }

            MapApplication.Current.Status("OK", false);
        }

        private static async Task ProcessWebMap(XElement xMap)
        {
            // Background is parsed by the WPF ColorConverter, so named colors such as Red and hex
            // forms such as #FF0000 are accepted; an unparsable value throws to the caller. White
            // is the default.
            System.Drawing.Color colorBackground = System.Drawing.Color.White;
            XAttribute xBackground = xMap.Attribute("Background");
            if (xBackground != null)
            {
                System.Windows.Media.Color colWPF = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(xBackground.Value);
                colorBackground = Extensibility.ResourceHelper.ConvertColor(colWPF);
            }
            BackgroundGrid bg = new BackgroundGrid() { Color = colorBackground, GridLineColor = System.Drawing.Color.Transparent };
            AppViewExt.Current.MapBackground = bg;

            XAttribute xUrl = xMap.Attribute("Url");
            // Without Url, only the background changes; the current map stays and no load
            // notification is sent.
            if (xUrl == null) return;

            Uri uri = new Uri(xUrl.Value);
            Map MyMap = new Map(uri);
            // The map is given to the view before it loads. Its basemap and operational layers are
            // only enumerated after LoadAsync, when the web map's content is available.
            AppViewExt.Current.SetMap(MyMap);
            await MyMap.LoadAsync();

            MapModelExt.Current.BaseLayers.Clear();
            MapModelExt.Current.OperationalLayers.Clear();

            // Only top-level layers get items. Each is loaded first and then wrapped with
            // expansion level -1.
            foreach (Layer lyr in MyMap.Basemap.BaseLayers)
            {
                TocDataItem tocItem = new TocDataItem(!PreserveGroupLayers);
                await lyr.LoadAsync();
                await tocItem.SetLayer(lyr, -1, 0);
                MapModelExt.Current.BaseLayers.Add(tocItem);
            }

            foreach (Layer lyr in MyMap.OperationalLayers)
            {
                TocDataItem tocItem = new TocDataItem(!PreserveGroupLayers);
                await lyr.LoadAsync();
                await tocItem.SetLayer(lyr, -1, 0);
                MapModelExt.Current.OperationalLayers.Add(tocItem);
            }

            MapModelExt.Current.NotifyMapLoaded();
        }

        private static async Task ProcessBasicMap(XElement xMap)
        {
            Map MyMap = new Map();

            System.Drawing.Color colorBackground = System.Drawing.Color.White;
            XAttribute xBackground = xMap.Attribute("Background");
            if (xBackground != null)
            {
                System.Windows.Media.Color colWPF = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(xBackground.Value);
                colorBackground = Extensibility.ResourceHelper.ConvertColor(colWPF);
            }
            BackgroundGrid bg = new BackgroundGrid() { Color = colorBackground, GridLineColor = System.Drawing.Color.Transparent };
            AppViewExt.Current.MapBackground = bg;

            XAttribute xMaxScale = xMap.Attribute("MaxScale");
            // Scale attributes use the invariant culture, so "5000.5" parses the same on any
            // system locale.
            if (xMaxScale != null) MyMap.MaxScale = Convert.ToDouble(xMaxScale.Value, CultureInfo.InvariantCulture);

            XAttribute xMinScale = xMap.Attribute("MinScale");
            if (xMinScale != null) MyMap.MinScale = Convert.ToDouble(xMinScale.Value, CultureInfo.InvariantCulture);

            XAttribute xRefScale = xMap.Attribute("RefScale");
            if (xRefScale != null) MyMap.ReferenceScale = Convert.ToDouble(xRefScale.Value, CultureInfo.InvariantCulture);

            // Rotation is disabled unless RotationEnabled is "True". When it is enabled, the
            // view's interaction options are left as they were.
            bool bRotationEnabled = false;
            XAttribute xRotation = xMap.Attribute("RotationEnabled");
            if (xRotation != null) bRotationEnabled = Convert.ToBoolean(xRotation.Value);
            if (!bRotationEnabled)
            {
                MapViewInteractionOptions opt = new MapViewInteractionOptions();
                opt.IsRotateEnabled = false;
                AppViewExt.Current.InteractionOptions = opt;
            }

            XAttribute xExtent = xMap.Attribute("Extent");
            SpatialReference srExtent = null;

            // Fresh staging collections for this load; the Add* methods append to them.
            _BaseLayers = new List<TocEntry>();
            _OperationalLayers = new List<TocEntry>();
            _MobileMapLayers = new Dictionary<string, Dictionary<string, Layer>>();

            // Child elements are handled in document order, and unrecognised names are ignored.
            // The table of contents therefore follows the order of the configuration.
            foreach (XElement xLayer in xMap.Elements())
            {
                SpatialReference sr = null;

                // Proceed to add the appropriate layer
                switch (xLayer.Name.LocalName)
                {
                    case "TileCacheLayer":
                        sr = await AddTileCacheLayer(MyMap, xLayer);
                        break;
                    case "MobileMapPackageLayer":
                        sr = await AddMobileMapPackageLayer(MyMap, xLayer);
                        break;
                    case "WebBaseImageLayer":
                        sr = await AddMapImageLayer(MyMap, xLayer, true);
                        break;                    
                    case "WebMapImageLayer":
                        sr = await AddMapImageLayer(MyMap, xLayer, false);
                        break;
                    case "WebFeatureLayer":
                        sr = await AddWebFeatureLayer(MyMap, xLayer);
                        break;
                }

                // The extent uses the spatial reference of the first layer that loaded. For
                // example, if a tile cache fails and returns null, the next layer's reference is
                // used.
                if (srExtent == null && sr != null)
                    srExtent = sr;

                sr = null;
            }

            // Returns before the map is set, so the view and the model keep their previous
            // content.
            if (srExtent == null)
            {
                MapApplication.Current.Error("No map layers.");
                return;
            }

            if (xExtent != null)
            {
                // Extent is "xmin ymin xmax ymax", separated by commas, spaces or both. For
                // example, "0, 0 100,50" gives four tokens. Fewer than four tokens throws, and the
                // exception is reported by the calling Open method.
                string[] Tok = xExtent.Value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Envelope envExtent = new Envelope(Convert.ToDouble(Tok[0], CultureInfo.InvariantCulture), Convert.ToDouble(Tok[1], CultureInfo.InvariantCulture), Convert.ToDouble(Tok[2], CultureInfo.InvariantCulture), Convert.ToDouble(Tok[3], CultureInfo.InvariantCulture), srExtent);
                MyMap.InitialViewpoint = new Viewpoint(envExtent);
            }

            // The table of contents is built only after the map has loaded, so each item sees
            // loaded layers.
            AppViewExt.Current.SetMap(MyMap);
            await MyMap.LoadAsync();

            MapModelExt.Current.BaseLayers.Clear();
            MapModelExt.Current.OperationalLayers.Clear();

            foreach (TocEntry entry in _BaseLayers)
            {
                await entry.Item.SetLayer(entry.Layer, entry.ExpansionLevel, 0);
                MapModelExt.Current.BaseLayers.Add(entry.Item);
            }

            foreach (TocEntry entry in _OperationalLayers)
            {
                // Any Layer, including the GroupLayer built for a mobile map package, is wrapped
                // directly. A MobileLayerTree is not a Layer, so its subitems are built from the
                // package's layer dictionary instead.
                if (entry.Layer is Layer)
                    await entry.Item.SetLayer(entry.Layer, entry.ExpansionLevel, 0);
                else
                {
                    ILayerContent ilc = entry.Layer;
                    MobileLayerTree mltMap = ilc as MobileLayerTree;
                    if (mltMap != null)
                    {
                        Dictionary<string, Layer> Layers = _MobileMapLayers[entry.ID];
                        // Subitems get one level less than the entry. For example, ExpansionLevel
                        // 0 from OpenMobileMapPackage passes -1.
                        int iLevel = entry.ExpansionLevel - 1;
                        List<TocDataItem> subitems = await MobileMapHelper.GetTOC(mltMap, Layers, iLevel);
                        entry.Item.SetSubitems(subitems, true);
                    }
                }
                MapModelExt.Current.OperationalLayers.Add(entry.Item);
            }

            // Dropping the staging collections stops a later call from appending to entries of
            // this load.
            _BaseLayers = null;
            _OperationalLayers = null;
            _MobileMapLayers = null;

            MapModelExt.Current.NotifyMapLoaded();
        }

        private static async Task<SpatialReference> AddTileCacheLayer(Map MyMap, XElement xLayer)
        {
            try
            {
                // A missing Path attribute throws here and is reported through the catch like any
                // other load failure.
                string sPath = xLayer.Attribute("Path").Value;
                if (!Directory.Exists(sPath) && !File.Exists(sPath))
                {
                    MapApplication.Current.Error("Not found:" + sPath);
                    return null;
                }

                // A cache that fails the check returns null without a message from this method, so
                // it adds no layer and plays no part in the extent.
                if (!TileCacheHelper.CheckTileCache(sPath))
                    return null;

                TileCache tc = new TileCache(sPath);
                // The prefixed GUID keeps the Id unique. GetTOC may still replace it with the
                // element's ID attribute.
                ArcGISTiledLayer lyr = new ArcGISTiledLayer(tc) { Id = "TILE_" + Guid.NewGuid().ToString() };
                // Loading before the return makes SpatialReference available to the caller.
                await lyr.LoadAsync();
                MyMap.Basemap.BaseLayers.Add(lyr);

                TocEntry entry = GetTOC(xLayer, lyr);
                if (entry != null)
                    _BaseLayers.Add(entry);

                return lyr.SpatialReference;
            }
            catch (Exception ex)
            {
                string sMsg = "Could not load tile package or cache:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return null;
            }
        }

        private static async Task<SpatialReference> AddMapImageLayer(Map MyMap, XElement xLayer, bool bBasemap)
        {
            try
            {
                string sUrl = xLayer.Attribute("Url").Value;

                ArcGISMapImageLayer lyr = new ArcGISMapImageLayer(new Uri(sUrl)) { Id = "MAP_" + Guid.NewGuid().ToString() };

                await lyr.LoadAsync();

                // The same flag picks both the map collection and the staging list, so the layer
                // and its entry always go to the same side.
                if (bBasemap)
                    MyMap.Basemap.BaseLayers.Add(lyr);
                else
                    MyMap.OperationalLayers.Add(lyr);

                TocEntry entry = GetTOC(xLayer, lyr);
                if (entry != null)
                {
                    if (bBasemap)
                        _BaseLayers.Add(entry);
                    else
                        _OperationalLayers.Add(entry);
                }

                return lyr.SpatialReference;
            }
            catch (Exception ex)
            {
                string sMsg = "Could not load web layer:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return null;
            }
        }

        private static async Task<SpatialReference> AddWebFeatureLayer(Map MyMap, XElement xLayer)
        {
            try
            {
                string sUrl = xLayer.Attribute("Url").Value;

                ServiceFeatureTable sfTab = new ServiceFeatureTable(new Uri(sUrl));
                await sfTab.LoadAsync();
                // A service without geometry is a table. It goes into Map.Tables, gets no
                // table-of-contents entry, and its null result leaves it out of the extent choice.
                if (sfTab.GeometryType == GeometryType.Unknown)
                {
                    MyMap.Tables.Add(sfTab);
                    return null;  // skip table
                }

                FeatureLayer fLyr = new FeatureLayer(sfTab) { Id = "WEB_" + Guid.NewGuid().ToString() };
                await fLyr.LoadAsync();
                MyMap.OperationalLayers.Add(fLyr);

                TocEntry entry = GetTOC(xLayer, fLyr);
                if (entry != null)
                    _OperationalLayers.Add(entry);

                return fLyr.SpatialReference;
            }
            catch (Exception ex)
            {
                string sMsg = "Could not load web layer:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return null;
            }
        }

        private static async Task<SpatialReference> AddMobileMapPackageLayer(Map MyMap, XElement xLayer)
        {
            // Layer names listed under DisableAdvancedSymbology are read before the try block. A
            // child without a Name attribute throws out to the calling Open method and stops the
            // whole load.
            HashSet<string> DisableList = new HashSet<string>();
            XElement xDisableList = xLayer.Element("DisableAdvancedSymbology");
            if (xDisableList != null)
            {
                foreach (XElement xLayerName in xDisableList.Elements())
                {
                    XAttribute xName = xLayerName.Attribute("Name");
                    DisableList.Add(xName.Value);
                }
            }

            // Map the mobile map package contents to one operational layer, and possibly a basemap layer, plus tables
            List<MobileLayerTree> MapEntries = null;
            MobileBasemapLayer baseLayer = null;
            List<FeatureTable> MapTables = new List<FeatureTable>();

            SpatialReference sr;

            List<Layer> MapLayers;
            try
            {
                XAttribute xPath = xLayer.Attribute("Path");
                if (xPath == null) return null;
                string sPath = xPath.Value;

                int iMapIndex = 0;

                MobileMapPackage mmpk = await MobileMapPackage.OpenAsync(sPath);
                IReadOnlyList<Map> MapList = mmpk.Maps;
                // MapIndex is read only when the package holds more than one map; otherwise the
                // first map is used. An index out of range throws and is reported below.
                if (MapList.Count > 1)
                {
                    XAttribute xMapIndex = xLayer.Attribute("MapIndex");
                    if (xMapIndex != null)
                        iMapIndex = Convert.ToInt32(xMapIndex.Value);
                }
                Map map = MapList[iMapIndex];

                sr = map.SpatialReference;

                // Writing the package title into the element means GetTOC later finds a
                // DisplayName even when the configuration gave none.
                XAttribute xDisplayName = xLayer.Attribute("DisplayName");
                if (xDisplayName == null)
                    xLayer.SetAttributeValue("DisplayName", mmpk.Item.Title);

                if (PreserveGroupLayers)
                {
                    // Move current layers to a list
                    MapLayers = new List<Layer>();
                    // Layers are detached from the package's map so they can be added to the new
                    // map. ToList takes a copy first, so removal does not disturb the loop.
                    foreach (Layer lyr in map.OperationalLayers.ToList())
                    {
                        map.OperationalLayers.Remove(lyr);
                        MapLayers.Add(lyr);
                    }
                }
                else
                {
                    // Parse to TOC
                    MapResult result = MobileMapHelper.ParseMap(map);
                    MapLayers = result.Layers;
                    MapEntries = result.TreeEntries;
                }

                // Symbology is changed while the layers are still detached, before any of them is
                // added to the new map.
                CheckLayers(MapLayers, DisableList);

                if (map.Basemap.BaseLayers.Count > 0)
                {
                    // Only the first basemap layer is taken. If it is not a MobileBasemapLayer,
                    // baseLayer stays null and no basemap is added.
                    Layer lyr = map.Basemap.BaseLayers[0];
                    map.Basemap.BaseLayers.Remove(lyr);
                    baseLayer = lyr as MobileBasemapLayer;
                }

                // Tables are detached and re-added to the new map below, like the layers.
                foreach (FeatureTable fTab in map.Tables.ToList())
                {
                    map.Tables.Remove(fTab);
                    MapTables.Add(fTab);
                }
            }
            catch (Exception ex)
            {
                string sMsg = "Could not load mobile map package:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return null;
            }

            bool bLegend = true;
            XAttribute xLegend = xLayer.Attribute("Legend");
            if (xLegend != null)
                bLegend = Convert.ToBoolean(xLegend.Value);

            Dictionary<string, Layer> MobileMapLayers = null;
            ILayerContent pLayer;

            if (PreserveGroupLayers)
            {
                // Create a map parent with mobile map content and other map content
                GroupLayer glParent = new GroupLayer() { Id = Guid.NewGuid().ToString() };
                foreach (Layer lyr in MapLayers)
                    glParent.Layers.Add(lyr);

                MyMap.OperationalLayers.Add(glParent);

                pLayer = glParent;
            }
            else
            {
                MobileMapLayers = new Dictionary<string, Layer>();
                foreach (Layer lyr in MapLayers)
                {
                    MyMap.OperationalLayers.Add(lyr);
                    // Layers are keyed by Id for MobileMapHelper.GetTOC. If two layers share an
                    // Id, the later one wins.
                    MobileMapLayers[lyr.Id] = lyr;
                }

                MobileLayerTree mltParent = new MobileLayerTree();
                foreach (MobileLayerTree mltChild in MapEntries)
                    mltParent.Sublayers.Add(mltChild);

                pLayer = mltParent;
            }

            foreach (FeatureTable fTab in MapTables)
                MyMap.Tables.Add(fTab);

            bool bBasemap = false;
            XAttribute xBasemap = xLayer.Attribute("AddBasemap");
            if (xBasemap != null)
                bBasemap = Convert.ToBoolean(xBasemap.Value);
            // AddBasemap only counts when the package actually supplied a MobileBasemapLayer.
            bBasemap = bBasemap && (baseLayer != null);  // makes this follow remaining logic

            // Add basemap layer
            if (bBasemap)
                MyMap.Basemap.BaseLayers.Add(baseLayer);
                
            // Update TOC
            if (!bLegend)
                return sr;

            // Legend was already checked to be true, so GetTOC returns an entry here rather than
            // null.
            TocEntry entry = GetTOC(xLayer, pLayer);
            _OperationalLayers.Add(entry);
            if (!PreserveGroupLayers)
                _MobileMapLayers[entry.ID] = MobileMapLayers;

            if (bBasemap)
            {
                // The basemap entry is built from the same element. Any ID, DisplayName,
                // visibility or scale attributes are therefore applied to the basemap layer as
                // well.
                entry = GetTOC(xLayer, baseLayer);
                _BaseLayers.Add(entry);
            }

            return sr;
        }

        // Get TOC if layer element active
        private static TocEntry GetTOC(XElement xLayer, ILayerContent pLayer)
        {
            // Legend defaults to true; when it is false, the layer stays in the map with no
            // table-of-contents entry.
            bool bLegend = true;
            XAttribute xLegend = xLayer.Attribute("Legend");
            if (xLegend != null)
                bLegend = Convert.ToBoolean(xLegend.Value);
            if (!bLegend)
                return null;

            // True for any Layer, not only group layers. In that case the attributes are applied
            // to the layer itself; other content, such as a MobileLayerTree, gets them on its
            // item.
            bool bGrouplayer = pLayer is Layer;

            string sID = null;
            XAttribute xID = xLayer.Attribute("ID");
            if (xID != null)
                sID = xID.Value;

            string sName = null;
            XAttribute xName = xLayer.Attribute("DisplayName");
            if (xName != null)
                sName = xName.Value;
            bool? bVisible = null;
            XAttribute xVisible = xLayer.Attribute("IsVisible");
            if (xVisible != null)
                bVisible = Convert.ToBoolean(xVisible.Value);
            double? dMinScale = null;
            XAttribute xMinScale = xLayer.Attribute("MinScale");
            if (xMinScale != null)
                dMinScale = Convert.ToDouble(xMinScale.Value, CultureInfo.InvariantCulture);
            double? dMaxScale = null;
            XAttribute xMaxScale = xLayer.Attribute("MaxScale");
            if (xMaxScale != null)
                dMaxScale = Convert.ToDouble(xMaxScale.Value, CultureInfo.InvariantCulture);
            bool bExpanded = false;
            XAttribute xExpanded = xLayer.Attribute("IsExpanded");
            if (xExpanded != null)
                bExpanded = Convert.ToBoolean(xExpanded.Value);
            // ExpansionLevel is stored on the entry for SetLayer or MobileMapHelper.GetTOC; -1 is
            // used when it is absent.
            int iLevel = -1;
            XAttribute xLevel = xLayer.Attribute("ExpansionLevel");
            if (xLevel != null)
                iLevel = Convert.ToInt32(xLevel.Value);

            if (bGrouplayer)
            {
                Layer lyr = pLayer as Layer;

                // Empty ID or DisplayName values are ignored, so the layer keeps its generated Id
                // or existing name.
                if (!string.IsNullOrEmpty(sID)) lyr.Id = sID;
                if (!string.IsNullOrEmpty(sName)) lyr.Name = sName;
                if (bVisible.HasValue) lyr.IsVisible = bVisible.Value;
                if (dMinScale.HasValue) lyr.MinScale = dMinScale.Value;
                if (dMaxScale.HasValue) lyr.MaxScale = dMaxScale.Value;
            }

            TocDataItem item = new TocDataItem(!PreserveGroupLayers);

            if (!bGrouplayer)
            {
                if (!string.IsNullOrEmpty(sName)) item.DisplayName = sName;
                // For non-Layer content the item starts checked unless IsVisible says otherwise.
                if (!bVisible.HasValue) bVisible = true;
                item.IsChecked = bVisible.Value;
                if (dMinScale.HasValue) item.MinScale = dMinScale.Value;
                if (dMaxScale.HasValue) item.MaxScale = dMaxScale.Value;
            }
            // Expansion is set on the item for every kind of content; it defaults to collapsed.
            item.IsExpanded = bExpanded;

            TocEntry entry = new TocEntry() { Item = item, ExpansionLevel = iLevel, Layer = pLayer };

            return entry;
        }

        private static void CheckLayers(List<Layer> Layers, HashSet<string> DisableList)
        {
            // Walks the layer tree depth-first. Only feature layers whose name is in the list are
            // changed, and other layer types are passed over.
            foreach (Layer lyr in Layers)
            {
                GroupLayer grp = lyr as GroupLayer;
                if (grp != null)
                {
                    // Group layers are searched recursively through a copy of their child list.
                    CheckLayers(grp.Layers.ToList(), DisableList);
                    continue;
                }
                FeatureLayer fl = lyr as FeatureLayer;
                if (fl != null)
                {
                    if (!DisableList.Contains(lyr.Name))
                        continue;

                    // Only tables opened from a geodatabase have the advanced-symbology switch,
                    // and it is turned off here for the listed layers.
                    GeodatabaseFeatureTable gdb = fl.FeatureTable as GeodatabaseFeatureTable;
                    gdb.UseAdvancedSymbology = false;
                }
            }
        }
    }
}
