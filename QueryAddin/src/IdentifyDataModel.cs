/*
 * Declares option sets for identify and find; the web identify set has no Layer choice for picking
 * one layer.
 */
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;

namespace QueryAddin
{
    public enum IdentifyOption
    {
        Topmost,
        Visible,
        All,
        Layer
    }
    public enum WebIdentifyOption
    {
        Topmost,
        Visible,
        All
    }
    public enum FindOption
    {
        Visible,
        All,
        Layer
    }

}
