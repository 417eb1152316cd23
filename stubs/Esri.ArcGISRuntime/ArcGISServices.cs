// Stand-in for the mapping runtime's service descriptions (Esri.ArcGISRuntime.ArcGISServices): plain
// holders of what a service says about a layer.
using System.Collections.Generic;
using Esri.ArcGISRuntime.Data;

namespace Esri.ArcGISRuntime.ArcGISServices
{
    public class RelationshipInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long RelatedTableId { get; set; }
    }

    public class ArcGISFeatureLayerInfo
    {
        public string ServiceLayerName { get; set; }
        public string DisplayFieldName { get; set; }
        public bool HasAttachments { get; set; }
        public IReadOnlyList<Field> Fields { get; set; } = new List<Field>();
        public string SubtypeField { get; set; }
        public IReadOnlyList<FeatureSubtype> FeatureSubtypes { get; set; } = new List<FeatureSubtype>();
        public IReadOnlyList<RelationshipInfo> RelationshipInfos { get; set; } = new List<RelationshipInfo>();
    }

    /// <summary>What a map service says about one of its layers.</summary>
    public class ArcGISMapServiceSublayerInfo : ArcGISFeatureLayerInfo
    {
    }
}
