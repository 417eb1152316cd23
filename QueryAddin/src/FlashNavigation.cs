/*
 * Declares three values, None, Pan and Zoom, that the comment below ties to flashing graphics on
 * the map.
 */
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Mapping.Popups;
using Esri.ArcGISRuntime.UI.Controls;

namespace QueryAddin
{
    // Flash Graphics on Map
    public enum FlashNavigation
    {
        None,
        Pan,
        Zoom,
    }
}
