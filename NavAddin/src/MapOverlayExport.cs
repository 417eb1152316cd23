using System.Windows.Controls;
using Esri.ArcGISRuntime.Geometry;

namespace NavAddin
{
    /// <summary>
    /// A map view overlay made into an image for export: the image, its anchor on the map and the
    /// map point of its top left corner.
    /// </summary>
    public class MapOverlayExport
    {
        public Image OverlayImage { get; set; }
        public MapPoint Anchor { get; set; }
        public MapPoint TopLeft { get; set; }
    }
}
