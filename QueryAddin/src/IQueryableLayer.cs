using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Mapping.Popups;
using Esri.ArcGISRuntime.Mapping;

namespace QueryAddin
{
    public interface IQueryableLayer
    {
        // dynamic properties (already loaded when IQueryableLayer object is created)
        // ESRI          Type                                PopupDefinition
        // Service       WebQueryableLayer                   ArcGISSublayerFeatureTable.PopupDefinition
        // Local         LocalQueryableLayer                 FeatureLayer.PopupDefinition
        string DisplayName { get; }
        string LayerID { get; }
        bool IsVisible(double dScale);
        bool IsPopupEnabled { get; }
        PopupDefinition PopupDefinition { get; }
        string DisplayField { get; }
        IReadOnlyList<QueryFieldInfo> Fields { get; }

        // dynamic querying (IO bound)
        Task<List<Feature>> Query(string sWhere = null, Geometry geom = null);

        // attachments and relationships (json fetched on demand if not in-memory)
        // ESRI          Type                                HasAttachments
        // Service       WebQueryableLayer                   ArcGISMapServiceSublayerInfo.HasAttachments
        // Local         LocalQueryableLayer                 FeatureLayer.TableDefinition.HasAttachments
        bool HasAttachments { get; }
        Task<List<Attachment>> GetAttachments(Feature feat);
        Task<List<QueryRelatedResult>> GetRelatedFeatures(Feature feat);
        Task<List<string>> GetUniqueValues(string sField, string sWhereClause = null);
    }

    public struct QueryRelatedResult
    {
        public string Name;
        public bool IsPopupEnabled;
        public PopupDefinition PopupDefinition;
        public string DisplayField;
        public List<QueryFieldInfo> Fields;
        public List<Feature> RelatedFeatures;
    }

}
