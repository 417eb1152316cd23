/*
 * Wraps one sublayer of a map image service as a queryable layer. The factories fetch the
 * sublayer's service info through a shared WebQueryLayerHelper and return null when there is none.
 * Otherwise they copy the name, fields, attachment flag and display field from that info. The same
 * helper then serves every query, unique-value lookup, related query and table lookup. Attachment
 * and related queries need an ArcGISFeature, so a plain feature is first re-fetched from the
 * sublayer table by its object id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Threading.Tasks;

using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Mapping.Popups;
using Esri.ArcGISRuntime.ArcGISServices;

namespace QueryAddin
{
    public class WebQueryableLayer : BasicQueryableLayer, IWebQueryableLayer
    {
        /// <summary>
        /// Shared helper for the owning map image layer; each query is delegated to it with this
        /// layer as context.
        /// </summary>
        private WebQueryLayerHelper _wh = null;
        public string MapImageLayerId { get; private set; }
        public Int64 SublayerId { get; private set; }
        public WebSublayerInfo Info { get; private set; }
        public static async Task<WebQueryableLayer> CreateFromSublayer(ArcGISMapImageSublayer subLyr, WebQueryLayerHelper wh)
        {
            // this is used when we already have an ArcGISMapImageSublayer instance (such as in a TOC with sublayers)
            // create suitable WebQueryableLayer before populating with service properties

            Int64 iID = subLyr.Id;
            // Null from the id-based factory passes straight through when the sublayer has no
            // service info.
            WebQueryableLayer wqLyr = await CreateFromSublayerId(iID, wh);
            if (wqLyr == null) return null;

            // Attaching the live sublayer gives CheckVisibility something to test; instances built
            // from an id alone report not visible while none is attached.
            wqLyr._pLyr = subLyr;
            return wqLyr;
        } 
        public static async Task<WebQueryableLayer> CreateFromSublayerId(Int64 iID, WebQueryLayerHelper wh)
        {
            // create suitable WebQueryableLayer object before populating with service properties
            // null return value means not-suitable for Query

            WebSublayerInfo wsInfo = await wh.GetSublayerInfo(iID);
            ArcGISMapServiceSublayerInfo slInfo = wsInfo.ServiceInfo;
            // A missing ServiceInfo marks the sublayer as not queryable and yields null.
            if (slInfo == null) return null;

            WebQueryableLayer wqLyr = new WebQueryableLayer();
            wqLyr.MapImageLayerId = wh.MapImageLayerId;
            wqLyr.SublayerId = iID;
            wqLyr.Info = wsInfo;

            wqLyr._wh = wh;
            wqLyr._sName = slInfo.ServiceLayerName;
            // A fresh GUID on every call, so two wrappers of the same sublayer get different ids,
            // while SublayerId stays the same for both.
            wqLyr._sID = Guid.NewGuid().ToString();  // unique string of character and hyphens
            wqLyr.HasAttachments = slInfo.HasAttachments;
            
            // Fields
            wqLyr._Fields = GetQueryFieldInfos(slInfo);
            
            // DisplayField
            string sDisplayField = slInfo.DisplayFieldName; // drafting shapes return empty string
            // A null or empty display field name falls back to the default chosen from the fields.
            if (!string.IsNullOrEmpty(sDisplayField))
                wqLyr._sDisplayField = sDisplayField;
            else
                wqLyr._sDisplayField = BasicQueryLayerHelper.GetDefaultDisplayField(wqLyr._Fields);

            return wqLyr;
        }

        // static methods
        public static List<QueryFieldInfo> GetQueryFieldInfos(ArcGISMapServiceSublayerInfo slInfo)
        {
            return BasicQueryLayerHelper.GetQueryFieldInfos(slInfo.Fields, slInfo.SubtypeField, slInfo.FeatureSubtypes);
        }

        // interface implimentations
        protected async override Task<List<Feature>> QueryGeneral(string sWhere = null, Geometry geom = null)
        {
            return await _wh.QueryGeneral(this, sWhere, geom);
        }

        protected async override Task<List<string>> QueryUniqueValues(string sField, string sWhereClause = null)
        {
            return await _wh.QueryUniqueValues(this, sField, sWhereClause);
        }
        protected async override Task<List<Attachment>> QueryAttachments(Feature feat)
        {
            // When the service reports no attachments, the result is an empty list and no request
            // is made.
            if (!Info.ServiceInfo.HasAttachments)
                return new List<Attachment>();

            // An ArcGISFeature can be queried directly; any other feature is first matched to a
            // table row.
            if (feat is ArcGISFeature)
                return await BasicQueryLayerHelper.QueryAttachments((ArcGISFeature)feat);

            // create ArcGISFeature from feat for attachment query
            ArcGISFeature agFeat = await GetArcGISFeature(feat);
            // Returns null, not an empty list, when the feature cannot be matched to a table row.
            if (agFeat == null) return null;

            return await BasicQueryLayerHelper.QueryAttachments(agFeat);
        }

        protected async override Task<List<QueryRelatedResult>> QueryRelated(Feature feat)
        {
            // A sublayer without relationships returns an empty list without any request.
            if (Info.ServiceInfo.RelationshipInfos.Count == 0)
                return new List<QueryRelatedResult>();

            if (feat is ArcGISFeature)
                return await _wh.QueryRelated((ArcGISFeature)feat);

            // create ArcGISFeature from feat
            ArcGISFeature agFeat = await GetArcGISFeature(feat);
            if (agFeat == null) return null;

            return await _wh.QueryRelated(agFeat);
        }
        protected override bool CheckVisibility(double dScale)
        {
            // Checks run in order: no live sublayer, sublayer hidden, scale NaN or not positive,
            // then outside the sublayer's scale range. Only after all of these is the helper asked
            // about the parent sublayers. For example, a scale of 0 returns false before
            // IsVisibleAtScale is called.
            if (_pLyr == null) return false;
            else if (_pLyr.IsVisible == false) return false;
            else if (double.IsNaN(dScale)) return false;
            else if (dScale <= 0) return false;
            else if (_pLyr.IsVisibleAtScale(dScale) == false) return false;
            else return _wh.ParentVisible(SublayerId, dScale);
        }
        /// <summary>
        /// Re-fetches the feature from the sublayer's ServiceFeatureTable by object id, with
        /// geometry and all fields loaded.
        /// </summary>
        private async Task<ArcGISFeature> GetArcGISFeature(Feature feat)
        {
            ServiceFeatureTable sfTab = await _wh.GetSublayerTable(SublayerId);
            string sOIDField = sfTab.ObjectIdField;
            if (!feat.Attributes.ContainsKey(sOIDField)) return null;

            long iOID = -1; 
            // The id is parsed from its text form, so 42 stored as an int or as the string "42"
            // both give 42. A missing field or a value that does not parse gives null.
            if (!long.TryParse(feat.Attributes[sOIDField].ToString(), out iOID)) return null;

            // query
            QueryParameters qp = new QueryParameters();
            qp.ObjectIds.Add(iOID);
            qp.ReturnGeometry = true;
            FeatureQueryResult fqResult = await sfTab.QueryFeaturesAsync(qp, QueryFeatureFields.LoadAll);

            // Returns the first row of the result; when no row matches the id, the loop is skipped
            // and the method returns null.
            foreach (ArcGISFeature agFeat in fqResult)
                return agFeat;

            return null;
        }
    }
}
