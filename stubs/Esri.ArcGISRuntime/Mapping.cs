// Stand-in for the mapping runtime's maps and layers (Esri.ArcGISRuntime.Mapping): maps, basemaps
// and layers hold their properties and collections; data sources load empty.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Mapping
{
    public enum ViewpointType { CenterAndScale = 0, BoundingGeometry = 1 }

    public class Viewpoint
    {
        public Viewpoint(Geometry.Geometry targetExtent) { TargetGeometry = targetExtent; TargetScale = double.NaN; }
        public Viewpoint(MapPoint center, double scale) { TargetGeometry = center; TargetScale = scale; }
        public Viewpoint(double latitude, double longitude, double scale)
            : this(new MapPoint(longitude, latitude, SpatialReferences.Wgs84), scale) { }
        public Geometry.Geometry TargetGeometry { get; }
        public double TargetScale { get; }
        public double Rotation => 0;
    }

    public class Map : LoadableBase
    {
        public Map() { }
        public Map(SpatialReference spatialReference) { _sr = spatialReference; }
        public Map(Basemap basemap) { Basemap = basemap; }

        private SpatialReference _sr;

        public Basemap Basemap { get; set; }
        public Viewpoint InitialViewpoint { get; set; }

        /// <summary>The map's own, else that of its initial viewpoint, else Web Mercator when it has a basemap.</summary>
        public SpatialReference SpatialReference
        {
            get { return _sr ?? InitialViewpoint?.TargetGeometry?.SpatialReference ?? (Basemap != null ? SpatialReferences.WebMercator : null); }
        }
    }

    public class Basemap : LoadableBase
    {
        public Basemap() { }
    }
}
