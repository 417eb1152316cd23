/*
 * One helper per map image layer, kept in Instances by the layer's id. It makes a
 * WebQueryableLayer for each queryable sublayer and answers their queries over the map service's
 * REST interface through WebUtilities, caching each sublayer's description.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;

namespace QueryAddin
{
    /// <summary>
    /// Only GetQueryableLayers creates instances, because the constructor is private. Sublayer
    /// descriptions and tables are cached per sublayer id for the helper's lifetime.
    /// </summary>
    public class WebQueryLayerHelper
    {
        /// <summary>
        /// Keyed by the map image layer's Id; later calls for the same id reuse the helper and its
        /// caches.
        /// </summary>
        public static Dictionary<string, WebQueryLayerHelper> Instances { get; } = new Dictionary<string, WebQueryLayerHelper>();

        private readonly ArcGISMapImageLayer _lyr;
        /// <summary>
        /// Holds every fetched description, including the placeholders left by failed fetches.
        /// </summary>
        private readonly Dictionary<long, WebSublayerInfo> _SublayerInfos = new Dictionary<long, WebSublayerInfo>();
        private readonly Dictionary<long, ServiceFeatureTable> _SublayerTables = new Dictionary<long, ServiceFeatureTable>();

        private WebQueryLayerHelper(ArcGISMapImageLayer lyr)
        {
            _lyr = lyr;
        }

        public string MapImageLayerId { get { return _lyr.Id; } }
        /// <summary>
        /// The trailing slash is trimmed so that appending "/" and an id gives a clean path: a
        /// source ending in "MapServer/" becomes "MapServer", and sublayer 3 becomes "MapServer/3".
        /// </summary>
        public string ServiceUrl { get { return _lyr.Source.ToString().TrimEnd('/'); } }

        /// <summary>
        /// A WebQueryableLayer for each queryable sublayer of the map image layer, in its order.
        /// </summary>
        public static async Task<List<IQueryableLayer>> GetQueryableLayers(ArcGISMapImageLayer lyr)
        {
            List<IQueryableLayer> Layers = new List<IQueryableLayer>();
            try
            {
                // If the layer fails to load, an empty list is returned instead of an exception.
                if (lyr.LoadStatus != LoadStatus.Loaded) await lyr.LoadAsync();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("WebQueryLayerHelper: " + ex.Message);
                return Layers;
            }

            WebQueryLayerHelper wh;
            // A helper already stored for this id is kept, together with the layer object it was
            // created for.
            if (!Instances.TryGetValue(lyr.Id, out wh))
            {
                wh = new WebQueryLayerHelper(lyr);
                Instances[lyr.Id] = wh;
            }
            // Top-level sublayers are walked in order and awaited one at a time, so the list
            // follows the layer's tree.
            foreach (ArcGISSublayer sub in lyr.Sublayers)
                await wh.AddQueryableLayers(Layers, sub);
            return Layers;
        }

        /// <summary>
        /// The service's description of the sublayer, fetched once.
        /// </summary>
        public async Task<WebSublayerInfo> GetSublayerInfo(long iID)
        {
            WebSublayerInfo wsInfo;
            if (_SublayerInfos.TryGetValue(iID, out wsInfo)) return wsInfo;
            try
            {
                wsInfo = await WebUtilities.GetSublayerInfo(ServiceUrl, iID);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("WebQueryLayerHelper.GetSublayerInfo: " + ex.Message);
                // On failure, a placeholder with the URL and id but no ServiceInfo is cached, so
                // the fetch is not retried. Callers check ServiceInfo for null.
                wsInfo = new WebSublayerInfo { MapServiceUrl = ServiceUrl, SublayerId = iID };
            }
            _SublayerInfos[iID] = wsInfo;
            return wsInfo;
        }

        public async Task<ServiceFeatureTable> GetSublayerTable(long iID)
        {
            ServiceFeatureTable sfTab;
            if (_SublayerTables.TryGetValue(iID, out sfTab)) return sfTab;
            // A load failure reaches the caller and leaves nothing cached, so a later call tries
            // again.
            sfTab = new ServiceFeatureTable(new Uri(ServiceUrl + "/" + iID));
            await sfTab.LoadAsync();
            _SublayerTables[iID] = sfTab;
            return sfTab;
        }

        /// <summary>
        /// Whether the map image layer and every group above the sublayer show at the scale.
        /// </summary>
        public bool ParentVisible(long iID, double dScale)
        {
            if (!_lyr.IsVisible || !_lyr.IsVisibleAtScale(dScale)) return false;
            List<ArcGISSublayer> Path = new List<ArcGISSublayer>();
            // A sublayer id not found in the tree does not hide the sublayer on account of its
            // parents.
            if (!FindPath(_lyr.Sublayers, iID, Path)) return true;
            // The path ends with the sublayer itself, so only its ancestors are checked: for
            // [Group A, Group B, sublayer 5], only A and B are tested.
            foreach (ArcGISSublayer parent in Path.Take(Path.Count - 1))
            {
                if (!parent.IsVisible || !parent.IsVisibleAtScale(dScale)) return false;
            }
            return true;
        }

        public async Task<List<Feature>> QueryGeneral(WebQueryableLayer wqLyr, string sWhere = null, Geometry geom = null)
        {
            // The Where clause is the given one when set; without it, "1=1" selects everything
            // when there is no geometry, and null leaves the geometry as the only filter.
            WebQueryParameters param = new WebQueryParameters
            {
                SublayerInfo = wqLyr.Info,
                Where = !string.IsNullOrEmpty(sWhere) ? sWhere : (geom == null ? "1=1" : null),
                OutFields = new List<string> { "*" },
                ReturnGeometry = true
            };
            try
            {
                return await WebUtilities.Query(param, geom);
            }
            catch (Exception ex)
            {
                // A failed query returns an empty list, which looks the same as no matches.
                Debug.WriteLine("WebQueryLayerHelper.QueryGeneral: " + ex.Message);
                return new List<Feature>();
            }
        }

        /// <summary>
        /// The distinct values of the field, sorted; the service reduces them when it can.
        /// </summary>
        public async Task<List<string>> QueryUniqueValues(WebQueryableLayer wqLyr, string sField, string sWhereClause = null)
        {
            // Distinct values are requested only when the sublayer supports them; otherwise every
            // record comes back, and the HashSet removes duplicates in both cases.
            WebQueryParameters param = new WebQueryParameters
            {
                SublayerInfo = wqLyr.Info,
                Where = string.IsNullOrEmpty(sWhereClause) ? "1=1" : sWhereClause,
                OutFields = new List<string> { sField },
                ReturnGeometry = false,
                ReturnUnique = wqLyr.Info.SupportsDistinct
            };
            HashSet<string> Values = new HashSet<string>();
            try
            {
                foreach (Feature feat in await WebUtilities.Query(param))
                {
                    object val;
                    // Missing and null values are skipped, and values are compared as strings.
                    if (feat.Attributes.TryGetValue(sField, out val) && val != null) Values.Add(val.ToString());
                }
            }
            catch (Exception ex)
            {
                // Values gathered before a failure, often none, are still returned.
                Debug.WriteLine("WebQueryLayerHelper.QueryUniqueValues: " + ex.Message);
            }
            List<string> UniqueValues = Values.ToList();
            // The values are sorted as strings, not numbers, so "10" comes before "9".
            UniqueValues.Sort();
            return UniqueValues;
        }

        /// <summary>
        /// The records related to the feature through each relationship of its sublayer.
        /// </summary>
        public async Task<List<QueryRelatedResult>> QueryRelated(ArcGISFeature feat)
        {
            List<QueryRelatedResult> RelatedResults = new List<QueryRelatedResult>();
            ArcGISFeatureTable fTab = feat.FeatureTable as ArcGISFeatureTable;
            if (fTab == null) return RelatedResults;
            // The sublayer's description is found through the feature table's ServiceLayerId.
            WebSublayerInfo wsInfo = await GetSublayerInfo(fTab.ServiceLayerId);
            if (wsInfo.ServiceInfo == null) return RelatedResults;

            // The object id comes from the service's OID field and is parsed through its string
            // form, so any numeric type works. A missing field, a missing value or a non-numeric
            // value gives an empty result.
            Field fldOID = wsInfo.ServiceInfo.Fields.FirstOrDefault(f => f.FieldType == FieldType.OID);
            object oOID;
            long iOID;
            if (fldOID == null || !feat.Attributes.TryGetValue(fldOID.Name, out oOID) || oOID == null) return RelatedResults;
            if (!long.TryParse(oOID.ToString(), out iOID)) return RelatedResults;

            // One request is sent per relationship; a relationship that fails or returns no
            // records is skipped, and the rest still run.
            foreach (var relInfo in wsInfo.ServiceInfo.RelationshipInfos)
            {
                WebQueryRelatedParameters param = new WebQueryRelatedParameters
                {
                    SublayerInfo = wsInfo,
                    ObjectIds = new List<long> { iOID },
                    RelationshipId = relInfo.Id,
                    OutFields = new List<string> { "*" }
                };
                List<Feature> Features;
                try
                {
                    Features = await WebUtilities.QueryRelated(param, relInfo.RelatedTableId);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("WebQueryLayerHelper.QueryRelated: " + ex.Message);
                    continue;
                }
                if (Features.Count == 0) continue;

                // The related table's description comes from the cache when it has been fetched
                // before.
                WebSublayerInfo relTable = await GetSublayerInfo(relInfo.RelatedTableId);
                QueryRelatedResult qrResult = new QueryRelatedResult
                {
                    Name = string.IsNullOrEmpty(relInfo.Name) ? relTable.ServiceInfo?.ServiceLayerName : relInfo.Name,
                    IsPopupEnabled = false,
                    RelatedFeatures = Features
                };
                // Without a description, the result carries no field infos or display field.
                if (relTable.ServiceInfo != null)
                {
                    qrResult.Fields = WebQueryableLayer.GetQueryFieldInfos(relTable.ServiceInfo);
                    qrResult.DisplayField = string.IsNullOrEmpty(relTable.ServiceInfo.DisplayFieldName)
                        ? BasicQueryLayerHelper.GetDefaultDisplayField(qrResult.Fields) : relTable.ServiceInfo.DisplayFieldName;
                }
                RelatedResults.Add(qrResult);
            }
            return RelatedResults;
        }

        private async Task AddQueryableLayers(List<IQueryableLayer> Layers, ArcGISSublayer sub)
        {
            // Group sublayers are not added themselves: only the leaves beneath them, in order,
            // are considered.
            if (sub.Sublayers.Count > 0)
            {
                foreach (ArcGISSublayer child in sub.Sublayers)
                    await AddQueryableLayers(Layers, child);
                return;
            }
            ArcGISMapImageSublayer misLyr = sub as ArcGISMapImageSublayer;
            // Leaves that are not map image sublayers are skipped.
            if (misLyr == null) return;
            WebQueryableLayer wqLyr = await WebQueryableLayer.CreateFromSublayer(misLyr, this);
            // Sublayers for which CreateFromSublayer returns null are left out.
            if (wqLyr != null) Layers.Add(wqLyr);
        }

        /// <summary>
        /// A depth-first search. On true, Path holds the chain from the top-level sublayer down to
        /// the match; on false, every entry added during the search has been removed again.
        /// </summary>
        private static bool FindPath(IEnumerable<ArcGISSublayer> Sublayers, long iID, List<ArcGISSublayer> Path)
        {
            foreach (ArcGISSublayer sub in Sublayers)
            {
                Path.Add(sub);
                if (sub.Id == iID || FindPath(sub.Sublayers, iID, Path)) return true;
                Path.RemoveAt(Path.Count - 1);
            }
            return false;
        }
    }
}
