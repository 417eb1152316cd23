/*
 * Builds queryable-layer wrappers for the layers and tables of a map, and provides static query
 * helpers over ArcGIS feature tables. GetQueryableLayers walks the operational layers from last to
 * first. It reuses cached wrappers, flattens group layers through GetQueryableLayersFromGroup and
 * ProcessSublayer, hands map image layers to WebQueryLayerHelper and wraps feature layers. It then
 * wraps the map's ArcGIS feature tables. The GetQueryFieldInfos overloads turn layer fields into
 * QueryFieldInfo objects, with coded values taken from domains or subtypes. The query helpers
 * catch exceptions, write them to debug output and return whatever list they had built, often
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Mapping.Popups;
using Extensibility;

namespace QueryAddin
{
    public class BasicQueryLayerHelper : IQueryLayerHelper
    {
        /// <summary>
        /// Compared for exact equality with an exception message in QueryGeneral; only that exact
        /// text triggers the user-facing curve error.
        /// </summary>
        private const string CurveError = "Not implemented: operation does not support curves yet";

        /// <summary>
        /// Cache that lives as long as this helper. Feature layers are keyed by layer Id and tables
        /// by "TableName;ServiceLayerId". Group layers, map image layers and failed wrappers are
        /// never stored, so they are rebuilt on every call.
        /// </summary>
        private Dictionary<String, IQueryableLayer> _QueryableLayers = new Dictionary<string, IQueryableLayer>();
        /// <summary>
        /// Replaced with a new list on each GetQueryableLayers call, so a list returned by an
        /// earlier call is not changed by later calls.
        /// </summary>
        private List<IQueryableLayer> _LayerList;

        /// <summary>
        /// Creates a List of IQueryableLayer from the layers in a (web)map. The IQueryableLayers are retrieved from a dictionary cache. If the dictionary
        /// does not have them an IQueryableLayer will be created and added to the dictionary.
        /// </summary>
        public async Task<List<IQueryableLayer>> GetQueryableLayers(Map map)
        {
            _LayerList = new List<IQueryableLayer>();

            List<Layer> OpLayers = map.OperationalLayers.ToList();
            int iCount = OpLayers.Count;
            // Iterates from the last operational layer to the first, so the returned list starts
            // with the last layer in the collection.
            for (int i = (iCount - 1); i > -1; i--)
            {
                Layer lyr = OpLayers[i];

                string sID = lyr.Id;
                // A group layer's Id is never added to the cache, so this shortcut only applies to
                // feature layers wrapped on an earlier call.
                if (_QueryableLayers.ContainsKey(sID))
                {
                    _LayerList.Add(_QueryableLayers[sID]);
                    continue;
                }

                if (lyr is GroupLayer)
                {
                    IReadOnlyList<IQueryableLayer> Layers = await GetQueryableLayersFromGroup((GroupLayer)lyr);
                    foreach (IQueryableLayer pLyr in Layers) _LayerList.Add(pLyr);
                }
                else if (lyr is ArcGISMapImageLayer)
                {
                    IReadOnlyList<IQueryableLayer> Layers = await WebQueryLayerHelper.GetQueryableLayers((ArcGISMapImageLayer)lyr);
                    foreach (IQueryableLayer pLyr in Layers) _LayerList.Add(pLyr);
                }
                else if (lyr is FeatureLayer)
                {
                    BasicQueryableLayer bqLyr = await BasicQueryableLayer.CreateFromFeatureLayer((FeatureLayer)lyr);
                    // A null wrapper is skipped and not cached, so it is attempted again on the
                    // next call.
                    if (bqLyr == null) continue;
                    _LayerList.Add(bqLyr);
                    _QueryableLayers[sID] = bqLyr;
                }
                else
                {
                    Debug.WriteLine("BasicQueryLayerHelper layer not supported: " + lyr.Name);
                }
            }

            List<FeatureTable> FeaturTables = map.Tables.ToList();
            foreach (FeatureTable fTab in FeaturTables)
            {
                // Only ArcGISFeatureTable instances can be wrapped; other table types are skipped
                // silently.
                if (!(fTab is ArcGISFeatureTable)) continue;

                ArcGISFeatureTable afTab = (ArcGISFeatureTable)fTab;

                // Tables have no layer Id, so the key combines name and service layer id, e.g.
                // table "Owners" with service layer id 3 gives "Owners;3".
                string sID = afTab.TableName + ";" + afTab.ServiceLayerId.ToString();

                if (_QueryableLayers.ContainsKey(sID))
                {
                    _LayerList.Add(_QueryableLayers[sID]);
                    continue;
                }

                IQueryableLayer pLyr = await BasicQueryableLayer.CreateFromFeatureTable(afTab, null);
                _LayerList.Add(pLyr);
                _QueryableLayers[sID] = pLyr;
            }

            return _LayerList;
        }
        /// <summary>
        /// Builds a list of QueryFieldInfo and does the same for coded value domains
        /// </summary>
        public static List<QueryFieldInfo> GetQueryFieldInfos
        (
            IReadOnlyList<Field> Fields,
            String sSubtypeField = null,
            IReadOnlyList<FeatureSubtype> Subtypes = null
        )
        {
            // Uppercased once so the subtype field can be matched case-insensitively against each
            // field's name or alias.
            string sField = String.IsNullOrEmpty(sSubtypeField) ? null : sSubtypeField.ToUpper();

            List<QueryFieldInfo> QueryFieldInfos = new List<QueryFieldInfo>();
            QueryFieldInfo qfSubField = null;
            foreach (Field fld in Fields)
            {
                QueryFieldInfo qfInfo = new QueryFieldInfo { Name = fld.Name };
                // The alias falls back to the field name, so Alias is always set before it is
                // uppercased below.
                if (String.IsNullOrEmpty(fld.Alias)) qfInfo.Alias = fld.Name;
                else qfInfo.Alias = fld.Alias;
                qfInfo.Type = fld.FieldType;
                if (fld.Domain is CodedValueDomain)
                {
                    Dictionary<String, String> dict = new Dictionary<String, string>();
                    CodedValueDomain cvDomain = (CodedValueDomain)fld.Domain;
                    IReadOnlyList<CodedValue> CodedValues = cvDomain.CodedValues;
                    // Codes are keyed by their string form; if two codes have the same string, the
                    // later name overwrites the earlier one.
                    foreach (CodedValue cv in CodedValues) dict[cv.Code.ToString()] = cv.Name;
                    qfInfo.CodedValues = dict;
                }
                QueryFieldInfos.Add(qfInfo);
                // Without a subtype field name, every field is added and no subtype field is
                // chosen. Otherwise the last field whose name or alias matches becomes qfSubField.
                if (String.IsNullOrEmpty(sSubtypeField)) continue;
                else if (qfInfo.Name.ToUpper() != sField && qfInfo.Alias.ToUpper() != sField) continue;
                qfSubField = qfInfo;
            }
            // Subtype codes are used only if a matching field was found, it has no coded value
            // domain of its own, and the subtype list is non-empty. For example, a field "SUBTYPE"
            // with no domain and subtypes 1 "Main" and 2 "Lateral" ends up with CodedValues
            // {"1":"Main","2":"Lateral"}.
            if (qfSubField == null) return QueryFieldInfos;
            if (qfSubField.CodedValues != null) return QueryFieldInfos;
            if (Subtypes == null) return QueryFieldInfos;
            if (Subtypes.Count == 0) return QueryFieldInfos;
            Dictionary<String, String> dictSubs = new Dictionary<string, string>();
            foreach (FeatureSubtype fs in Subtypes) dictSubs[fs.Code.ToString()] = fs.Name;

            qfSubField.CodedValues = dictSubs;

            return QueryFieldInfos;
        }
        /// <summary>
        /// The flInfo will provide the name of the subtype field and all the fields in the layer.
        /// The coded value domains will be compiled so a <See cref="QueryFieldInfo"/> can be created 
        /// with fields NOT associated with any subtype and access to subtype coded values
        /// </summary>
        /// <param name="pPopupSrc">Optional imbedded popup object that can elminate fields from being queried</param>
        public static List<QueryFieldInfo> GetQueryFieldInfos(ArcGISFeatureLayerInfo flInfo, IPopupSource pPopupSrc = null)
        {
            // Without a popup definition, all of the layer's fields are used.
            IReadOnlyList < Field > Fields = flInfo.Fields;
            if (pPopupSrc != null)
            {
                PopupDefinition pDef = pPopupSrc.PopupDefinition;
                if (pDef != null)
                {
                    // Popup field names are matched against layer field names exactly, including
                    // case.
                    Dictionary<String, Field> hSet = new Dictionary<string, Field>();
                    foreach (Field fld in flInfo.Fields) hSet[fld.Name] = fld;

                    List<Field> Flds = new List<Field>();
                    // The result follows the popup's field order. Popup fields that are missing
                    // from the layer are dropped. Layer fields that the popup does not list are
                    // also dropped, including the subtype field, which then gets no subtype codes.
                    foreach (PopupField pField in pDef.Fields)
                    {
                        String sFieldName = pField.FieldName;
                        if (!hSet.ContainsKey(sFieldName)) continue;
                        Flds.Add(hSet[sFieldName]);
                    }
                    Fields = Flds.AsReadOnly();
                }
            }
            return GetQueryFieldInfos(Fields, flInfo.SubtypeField, flInfo.FeatureSubtypes);
        }
        /// <summary>
        /// Returns the first text field that has "NAME" within it's field name <para/>
        /// If no such field exists then the first text field is returned <para/>
        /// If no such field exists then the first "short" or object id field will be returned <para/>
        /// If no such field exists then the first field name will be returned
        /// </summary>
        public static String GetDefaultDisplayField(List<QueryFieldInfo> Fields)
        {
            // The "NAME" test is case-insensitive, so a text field "OwnerName" is picked before
            // any other text field. Int16 is the "short" type named in the summary. An empty list
            // returns null.
            if (Fields == null) return null;
            foreach (QueryFieldInfo qf in Fields)
            {
                if (qf.Type != FieldType.Text) continue;
                if (qf.Name.ToUpper().Contains("NAME")) return qf.Name;
            }
            foreach (QueryFieldInfo qf in Fields)
            {
                if (qf.Type == FieldType.Text) return qf.Name;
            }
            foreach (QueryFieldInfo qf in Fields)
            {
                if (qf.Type == FieldType.Int16 || qf.Type == FieldType.OID) return qf.Name;
            }
            if (Fields.Count > 0) return Fields[0].Name;
            return null;
        }

        /// <summary>
        /// Converts a <See cref="RelatedFeatureQueryResult"/> to a <See cref="QueryRelatedResult"/> because
        /// it is easier to work with in terms of setting the name and retrieving information about the set.
        /// </summary>
        public static QueryRelatedResult CreateQueryRelatedResult(RelatedFeatureQueryResult relResult)
        {
            ArcGISFeatureTable rTab = relResult.RelatedTable;
            ArcGISFeatureLayerInfo flInfo = rTab.LayerInfo;

            // Popup information and display field plus fields are mutually exclusive: exactly one
            // pair is filled in below, and the other stays null.
            QueryRelatedResult qrResult = new QueryRelatedResult
            {
                Name = rTab.TableName,
                IsPopupEnabled = false,
                PopupDefinition = null,
                DisplayField = null,
                Fields = null
            };
            if (rTab.IsPopupEnabled && rTab.PopupDefinition != null)
            {
                qrResult.IsPopupEnabled = true;
                qrResult.PopupDefinition = rTab.PopupDefinition;
            }
            else
            {
                qrResult.DisplayField = flInfo.DisplayFieldName;
                // No popup source is passed, so every field of the related layer is included.
                qrResult.Fields = GetQueryFieldInfos(flInfo);
            }
            qrResult.RelatedFeatures = new List<Feature>();
            // Only ArcGISFeature results are kept; other feature types in the result are dropped.
            foreach (ArcGISFeature f in relResult.OfType<ArcGISFeature>()) qrResult.RelatedFeatures.Add(f);

            return qrResult;
        }

        /// <summary>
        /// Performs a query using a where cluase <paramref name="sWhere"/> and a geometry <paramref name="geom"/>
        /// </summary>
        public static async Task<List<Feature>> QueryGeneral(ArcGISFeatureTable fTab, string sWhere, Geometry geom)
        {
            List<Feature> Features = new List<Feature>();

            QueryParameters qp = new QueryParameters();
            bool bSpatial = false;
            // The geometry is applied only when the table has a known geometry type; otherwise
            // geom is ignored and the query uses attributes only.
            if (fTab.GeometryType != GeometryType.Unknown && geom != null)
            {
                qp.Geometry = geom;
                qp.SpatialRelationship = SpatialRelationship.Intersects;
                bSpatial = true;
            }
            // "1 = 1" is used only when there is neither a where clause nor a spatial filter, so
            // the query returns all features rather than having no criteria. A spatial-only query
            // has no where clause.
            if (!String.IsNullOrEmpty(sWhere)) qp.WhereClause = sWhere;
            else if (!bSpatial) qp.WhereClause = "1 = 1";

            // Failures are not rethrown; the caller receives the features collected so far, which
            // is empty if the query call itself fails.
            try
            {
                IEnumerable<Feature> Results = await fTab.QueryFeaturesAsync(qp);
                if (Results == null) return Features;

                foreach (ArcGISFeature feat in Results.OfType<ArcGISFeature>()) Features.Add(feat);
            }
            catch (Exception excep)
            {
                string sMsg = "BasicQueryLayerHelper.QueryGeneral: " + excep.Message;
                Debug.WriteLine(sMsg);
                // Besides the debug message, the user sees an error only for the exact curve
                // message.
                if (excep.Message == CurveError) MapApplication.Current.Error("Curve geometry encountered.");
            }

            return Features;
        }
        /// <summary>
        /// Collects the hash set of values based on key <paramref name="sFieldName"/> and then
        /// returns them as a list. If the list has more than 1 entry the values are sorted.
        /// </summary>
        public static async Task<List<String>> QueryUniqueValues(ArcGISFeatureTable fTab, string sFieldName, string sWhereClause)
        {
            List<String> UniqueValues = new List<String>();
            try
            {
                // An empty or null clause is replaced with "1 = 1", so every feature in the table
                // is fetched and the distinct values are computed locally.
                string sWhere = "1 = 1";
                if (!String.IsNullOrEmpty(sWhereClause)) sWhere = sWhereClause;
                QueryParameters qp = new QueryParameters { WhereClause = sWhere };

                IEnumerable<Feature> Results = await fTab.QueryFeaturesAsync(qp);
                if (Results == null) return UniqueValues;

                HashSet<String> UniqueValueSet = new HashSet<string>();
                foreach (Feature feat in Results)
                {
                    object val = feat.Attributes[sFieldName];
                    // Null attribute values are skipped, and each value is compared by its
                    // ToString form, so 5 and "5" collapse into one entry.
                    if (val != null) UniqueValueSet.Add(val.ToString());
                }
                UniqueValues = UniqueValueSet.ToList();
                // The values are sorted as strings, not as numbers: "10" comes before "9".
                if (UniqueValues.Count > 1) UniqueValues.Sort();
            }
            catch (Exception excep)
            {
                string sMsg = "BasicQueryLayerHelper.QueryUniqueValues: " + excep.Message;
                Debug.WriteLine(sMsg);
            }
            return UniqueValues;
        }
        /// <summary>
        /// Retrieves a set of (possibly empty) <see cref="Attachment"/> object for feature <paramref name="feat"/>
        /// </summary>
        public static async Task<List<Attachment>> QueryAttachments(ArcGISFeature feat)
        {
            List<Attachment> Attachments = new List<Attachment>();
            // An empty list is returned for a null feature, a feature not from an
            // ArcGISFeatureTable, a table without attachments, or a failed request.
            if (feat == null) return Attachments;

            FeatureTable fTable = feat.FeatureTable;
            ArcGISFeatureTable fTab = fTable as ArcGISFeatureTable;
            if (fTab == null) return Attachments;

            if (!fTab.HasAttachments) return Attachments;

            try
            {
                IReadOnlyList < Attachment > AttachmentResults = await feat.GetAttachmentsAsync();
                if (AttachmentResults != null)
                {
                    foreach (Attachment att in AttachmentResults) Attachments.Add(att);
                }
            }
            catch (Exception excep)
            {
                string sMsg = "BasicQueryLayerHelper.QueryAttachments: " + excep.Message;
                Debug.WriteLine(sMsg);
            }

            return Attachments;
        }
        /// <summary>
        /// Retrieves the relationship and associated features for feature <paramref name="feat"/>
        /// </summary>
        public static async Task<List<QueryRelatedResult>> QueryRelated(ArcGISFeature feat)
        {
            List<QueryRelatedResult> RelatedResults = new List<QueryRelatedResult>();
            if (feat == null) return RelatedResults;

            FeatureTable fTable = feat.FeatureTable;
            ArcGISFeatureTable fTab = fTable as ArcGISFeatureTable;
            if (fTab == null) return RelatedResults;

            // Each relationship is queried separately, so a failure is logged and skips only that
            // relationship.
            foreach (RelationshipInfo relInfo in fTab.LayerInfo.RelationshipInfos)
            {
                RelatedQueryParameters param = new RelatedQueryParameters(relInfo);

                IReadOnlyList<RelatedFeatureQueryResult> relResults = null;
                try
                {
                    relResults = await fTab.QueryRelatedFeaturesAsync(feat, param);
                }
                catch (Exception excep)
                {
                    String sMsg = "BasicQueryLayerHelper.QueryRelated: " + excep.Message;
                    Debug.WriteLine(sMsg);
                }
                if (relResults == null) continue;
                if (relResults.Count == 0) continue;

                // Only the first result set from each call is converted; any further entries in
                // relResults are ignored.
                RelatedResults.Add(CreateQueryRelatedResult(relResults[0]));
                relResults = null;
            }
            return RelatedResults;
        }

        /// <summary>
        /// Recursive function that extracts queryable layers from a Group Layer
        /// </summary>
        private static async Task<IReadOnlyList<IQueryableLayer>> GetQueryableLayersFromGroup(GroupLayer gLyr)
        {
            // Sublayers are reversed to match the top-level ordering. Nested groups are flattened
            // depth-first into one list. Nothing found here is cached.
            List<IQueryableLayer> Layers = new List<IQueryableLayer>();
            List<Layer> Sublayers = new List<Layer>();
            foreach (Layer lyr in gLyr.Layers) Sublayers.Add(lyr);

            Sublayers.Reverse();
            foreach (Layer lyr in Sublayers) await ProcessSublayer(Layers, lyr);

            return Layers.AsReadOnly();
        }
        /// <summary>
        /// Appends to the caller's list instead of returning one, so results from recursive calls
        /// accumulate in order.
        /// </summary>
        private static async Task ProcessSublayer(List<IQueryableLayer> Layers, Layer lyr)
        {
            GroupLayer gLyr = lyr as GroupLayer;
            if (gLyr != null)
            {
                IReadOnlyList<IQueryableLayer> Sublayers = await GetQueryableLayersFromGroup(gLyr);
                Layers.AddRange(Sublayers);
                return;
            }
            FeatureLayer fLyr = lyr as FeatureLayer;
            if (fLyr == null)
            {
                Debug.WriteLine("BasicQueryLayerHelper layer not supported: " + lyr.Name);
                return;
            }
            BasicQueryableLayer bqLyr = await BasicQueryableLayer.CreateFromFeatureLayer((FeatureLayer)lyr);
            // A failed wrapper is dropped, matching the behaviour for feature layers at the top
            // level.
            if (bqLyr == null) return;
            Layers.Add(bqLyr);
        }
    }
}
