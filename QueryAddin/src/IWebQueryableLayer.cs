/*
 * Links a queryable layer to its web service through the owning map image layer's id, the sublayer
 * id and the fetched sublayer info.
 */
using System;

using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Mapping.Popups;

namespace QueryAddin
{
    public interface IWebQueryableLayer
    {
        string MapImageLayerId { get; }
        Int64 SublayerId { get; }
        WebSublayerInfo Info { get; }
    }

}
