/*
 * Plain data holders with public fields and set defaults, carrying workspace, sublayer and query
 * settings; WebQueryParameters and WebQueryRelatedParameters each refer to a WebSublayerInfo,
 * which can in turn hold a WebTableLayerParameter.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;

namespace QueryAddin
{
    /// <summary>
    /// Helper class to store layer parameters.
    /// </summary>
    public class WebTableLayerParameter
    {
        public string WorkspaceId;
        public string DataSourceName;
        /// <summary>
        /// Starts at 0x8000 (32768) until a caller assigns it.
        /// </summary>
        public long LayerId = 0x8000;
    }

    /// <summary>
    /// Helper class to store sublayer information.
    /// </summary>
    public class WebSublayerInfo
    {
        public string MapServiceUrl;
        public long SublayerId = -1;
        public WebTableLayerParameter TableLayerParameter;
        /// <summary>
        /// Both capability flags start false, so callers must set them explicitly.
        /// </summary>
        public bool SupportsDistinct = false;
        public bool SupportsPagination = false;
        public ArcGISMapServiceSublayerInfo ServiceInfo;
   }

    /// <summary>
    /// Helper class for executing queries.
    /// </summary>
    public class WebQueryParameters
    {
        public WebSublayerInfo SublayerInfo;
        public string Where;
        /// <summary>
        /// These lists start null; callers must create them.
        /// </summary>
        public List<long> ObjectIds;
        public List<string> OutFields;
        public bool ReturnGeometry = true;
        public bool ReturnUnique = false;
    }

    /// <summary>
    /// Like WebQueryParameters but without Where and ReturnUnique, and with a RelationshipId.
    /// </summary>
    public class WebQueryRelatedParameters
    {
        public WebSublayerInfo SublayerInfo;
        public List<long> ObjectIds;
        public long RelationshipId;
        public List<string> OutFields;
        public bool ReturnGeometry = true;
    }
}
