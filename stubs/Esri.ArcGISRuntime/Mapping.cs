// Stand-in for the mapping runtime's maps and layers (Esri.ArcGISRuntime.Mapping): maps, basemaps
// and layers hold their properties and collections; data sources load empty, but for a map image
// layer, which reads its service's description.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Mapping
{
    public class Viewpoint
    {
        public Viewpoint(Geometry.Geometry targetExtent) { TargetGeometry = targetExtent; TargetScale = double.NaN; }
        public Viewpoint(MapPoint center, double scale) { TargetGeometry = center; TargetScale = scale; }
        internal Geometry.Geometry TargetGeometry { get; }
        internal double TargetScale { get; }
    }

    public class Map : LoadableBase
    {
        public Map() { }
        public Map(Basemap basemap) { Basemap = basemap; }
        /// <summary>A web map: the stand-in reads no portal, so it loads empty.</summary>
        public Map(Uri webMapUri) { }

        /// <summary>
        /// A new map here starts with an empty basemap, where the runtime's parameterless map has a
        /// null basemap. AllLayers and SpatialReference both read Basemap.BaseLayers, so setting
        /// Basemap to null makes them throw.
        /// </summary>
        public Basemap Basemap { get; set; } = new Basemap();
        public LayerCollection OperationalLayers { get; } = new LayerCollection();
        public IList<FeatureTable> Tables { get; } = new ObservableCollection<FeatureTable>();
        internal IEnumerable<Layer> AllLayers => Basemap.BaseLayers.Concat(OperationalLayers);
        public Viewpoint InitialViewpoint { get; set; }
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public double ReferenceScale { get; set; }

        /// <summary>That of its initial viewpoint, else that of its first layer that has one.</summary>
        public SpatialReference SpatialReference
        {
            get { return InitialViewpoint?.TargetGeometry?.SpatialReference ?? AllLayers.Select(l => l.SpatialReference).FirstOrDefault(sr => sr != null); }
        }

        /// <summary>Loading loads the layers; without an initial viewpoint the map starts at its layers' full extent.</summary>
        protected override async Task OnLoadAsync()
        {
            foreach (var layer in AllLayers.ToList())
            {
                try { await layer.LoadAsync(); }
                catch (Exception) { }
            }
            if (InitialViewpoint == null)
            {
                var extent = AllLayers.Select(l => l.FullExtent).FirstOrDefault(e => e != null);
                if (extent != null) InitialViewpoint = new Viewpoint(extent);
            }
        }
    }

    public class Basemap : LoadableBase
    {
        private static readonly Envelope WorldWebMercator = new Envelope(-20037508.3428, -19971868.8804, 20037508.3428, 19971868.8804, SpatialReferences.WebMercator);

        internal Basemap() { }
        internal Basemap(Layer baseLayer) { BaseLayers.Add(baseLayer); }

        public LayerCollection BaseLayers { get; } = new LayerCollection();

        /// <summary>A world street basemap: one tiled layer in Web Mercator. No tiles are fetched.</summary>
        public static Basemap CreateStreets()
        {
            var layer = new ArcGISTiledLayer((Uri)null) { Name = "World Street Map" };
            layer.SetSource(SpatialReferences.WebMercator, WorldWebMercator);
            return new Basemap(layer);
        }
    }

    public class Item
    {
        public string Title { get; set; }
    }

    /// <summary>A mobile map package: the stand-in does not read the package format, so it opens with no maps.</summary>
    public class MobileMapPackage : LoadableBase
    {
        private MobileMapPackage(string path)
        {
            // The title is the file name without its extension, whereas the runtime takes it from
            // the item description stored in the package.
            Item = new Item { Title = System.IO.Path.GetFileNameWithoutExtension(path) };
        }

        public Item Item { get; }
        public IReadOnlyList<Map> Maps { get; } = new List<Map>();

        public static async Task<MobileMapPackage> OpenAsync(string path)
        {
            if (!System.IO.File.Exists(path) && !System.IO.Directory.Exists(path))
                throw new System.IO.FileNotFoundException("Mobile map package not found.", path);
            var mmpk = new MobileMapPackage(path);
            await mmpk.LoadAsync();
            return mmpk;
        }
    }

    #region Layers

    public interface ILayerContent
    {
        string Name { get; }
        bool IsVisible { get; set; }
        bool CanChangeVisibility { get; }
        IReadOnlyList<ILayerContent> SublayerContents { get; }
        bool IsVisibleAtScale(double scale);
    }

    public class LayerCollection : ObservableCollection<Layer>
    {
    }

    public abstract class Layer : LoadableBase, ILayerContent
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "";
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public bool CanChangeVisibility => true;
        internal Envelope FullExtent { get; private set; }
        public SpatialReference SpatialReference { get; private set; }
        public virtual IReadOnlyList<ILayerContent> SublayerContents => new List<ILayerContent>();

        public bool IsVisible { get; set; } = true;

        /// <summary>Visible at a scale between its minimum (the smallest scale, 0 for none) and maximum (0 for none).</summary>
        public bool IsVisibleAtScale(double scale)
        {
            if (MinScale > 0 && scale > MinScale) return false;
            if (MaxScale > 0 && scale < MaxScale) return false;
            return true;
        }

        internal void SetSource(SpatialReference spatialReference, Envelope fullExtent)
        {
            SpatialReference = spatialReference;
            FullExtent = fullExtent;
        }

        public Layer Clone()
        {
            var copy = (Layer)MemberwiseClone();
            copy.Id = Guid.NewGuid().ToString();
            return CloneParts(copy);
        }

        protected virtual Layer CloneParts(Layer copy) => copy;
    }

    public class GroupLayer : Layer
    {
        public LayerCollection Layers { get; private set; } = new LayerCollection();
        public override IReadOnlyList<ILayerContent> SublayerContents => Layers.Cast<ILayerContent>().ToList();

        protected override async Task OnLoadAsync()
        {
            foreach (var layer in Layers.ToList()) await layer.LoadAsync();
        }

        protected override Layer CloneParts(Layer copy)
        {
            var group = (GroupLayer)copy;
            group.Layers = new LayerCollection();
            foreach (var layer in Layers) group.Layers.Add(layer.Clone());
            return group;
        }
    }

    /// <summary>A tiled layer from a tile cache or a service; no tiles are read.</summary>
    public class ArcGISTiledLayer : Layer
    {
        /// <summary>
        /// The URI is dropped and loading reads no service, so the layer has no spatial reference
        /// or full extent unless SetSource supplies them. The runtime keeps the URI as the layer's
        /// source and reads the service's description on load.
        /// </summary>
        public ArcGISTiledLayer(Uri uri) { }
        public ArcGISTiledLayer(TileCache tileCache) { Name = tileCache.Name; }
    }

    /// <summary>The basemap layer of a mobile map package.</summary>
    public class MobileBasemapLayer : Layer
    {
    }

    public class FeatureLayer : Layer, Popups.IPopupSource
    {
        public Popups.PopupDefinition PopupDefinition { get; set; }
        public bool IsPopupEnabled { get; set; } = true;

        public FeatureLayer(FeatureTable featureTable)
        {
            FeatureTable = featureTable;
            Name = featureTable.DisplayName ?? featureTable.TableName ?? "";
        }

        public FeatureTable FeatureTable { get; }
        public string DefinitionExpression { get; set; } = "";

        protected override Task OnLoadAsync() => FeatureTable.LoadAsync();
    }

    /// <summary>
    /// A map service layer. Loading reads the service's description (its URL with ?f=json): its spatial
    /// reference, full extent and sublayers; a failed request fails the load. Nothing is drawn.
    /// </summary>
    public class ArcGISMapImageLayer : Layer
    {
        public ArcGISMapImageLayer(Uri uri) { Source = uri; }
        public Uri Source { get; }
        public IList<ArcGISSublayer> Sublayers { get; } = new ObservableCollection<ArcGISSublayer>();
        public override IReadOnlyList<ILayerContent> SublayerContents => Sublayers.Cast<ILayerContent>().ToList();

        protected override async Task OnLoadAsync()
        {
            string json;
            using (var client = new WebClient())
                json = await client.DownloadStringTaskAsync(Source.ToString().TrimEnd('/') + "?f=json");
            var service = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json) as Dictionary<string, object>;
            if (service == null || service.ContainsKey("error"))
                throw new WebException("The map service gave no description: " + Source);

            var sr = ReadSpatialReference(service.TryGetValue("spatialReference", out object o) ? o : null);
            if (service.TryGetValue("fullExtent", out o) && o is Dictionary<string, object> ext)
            {
                var extSr = ReadSpatialReference(ext.TryGetValue("spatialReference", out o) ? o : null) ?? sr;
                SetSource(sr ?? extSr, new Envelope(Number(ext, "xmin"), Number(ext, "ymin"), Number(ext, "xmax"), Number(ext, "ymax"), extSr));
            }
            else SetSource(sr, null);

            // Each sublayer goes under its parent (parentLayerId), or at the top for -1.
            var layers = (service.TryGetValue("layers", out o) ? o as object[] : null) ?? new object[0];
            var byId = new Dictionary<long, ArcGISMapImageSublayer>();
            foreach (Dictionary<string, object> l in layers)
            {
                byId[(long)Number(l, "id")] = new ArcGISMapImageSublayer((long)Number(l, "id"))
                {
                    Name = l.TryGetValue("name", out o) ? Convert.ToString(o, CultureInfo.InvariantCulture) : "",
                    IsVisible = !l.TryGetValue("defaultVisibility", out o) || Convert.ToBoolean(o, CultureInfo.InvariantCulture),
                    MinScale = Number(l, "minScale"),
                    MaxScale = Number(l, "maxScale")
                };
            }
            foreach (Dictionary<string, object> l in layers)
            {
                var sub = byId[(long)Number(l, "id")];
                if (l.TryGetValue("parentLayerId", out o) && o != null && byId.TryGetValue(Convert.ToInt64(o, CultureInfo.InvariantCulture), out var parent))
                    parent.Sublayers.Add(sub);
                else Sublayers.Add(sub);
            }
        }

        private static double Number(Dictionary<string, object> d, string key)
        {
            return d.TryGetValue(key, out object o) && o != null ? Convert.ToDouble(o, CultureInfo.InvariantCulture) : 0;
        }

        private static SpatialReference ReadSpatialReference(object o)
        {
            var d = o as Dictionary<string, object>;
            if (d == null) return null;
            if (d.TryGetValue("latestWkid", out o) || d.TryGetValue("wkid", out o))
                return new SpatialReference(Convert.ToInt32(o, CultureInfo.InvariantCulture));
            return null;
        }
    }

    /// <summary>A layer of a map service, as the service lists it.</summary>
    public abstract class ArcGISSublayer : LoadableBase, ILayerContent
    {
        public long Id { get; set; }
        public string Name { get; set; } = "";
        public bool IsVisible { get; set; } = true;
        internal double MinScale { get; set; }
        internal double MaxScale { get; set; }
        public bool CanChangeVisibility => true;
        public IList<ArcGISSublayer> Sublayers { get; } = new ObservableCollection<ArcGISSublayer>();
        public IReadOnlyList<ILayerContent> SublayerContents => Sublayers.Cast<ILayerContent>().ToList();

        public bool IsVisibleAtScale(double scale)
        {
            if (MinScale > 0 && scale > MinScale) return false;
            if (MaxScale > 0 && scale < MaxScale) return false;
            return true;
        }
    }

    public class ArcGISMapImageSublayer : ArcGISSublayer
    {
        internal ArcGISMapImageSublayer(long id) { Id = id; }
    }

    /// <summary>How a layer is labelled; the stand-in draws no labels.</summary>
    public class LabelDefinition
    {
        private LabelDefinition() { }
        /// <summary>
        /// The JSON is not read or checked, whereas the runtime parses it into the definition's
        /// properties.
        /// </summary>
        public static LabelDefinition FromJson(string json) => new LabelDefinition();
    }

    #endregion
}
