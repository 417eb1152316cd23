/*
 * The map service's REST operations that the query code needs: identify, find, a layer's
 * description, query and related records. Each is an HTTP GET to the service URL with f=json, and
 * the answer is read with JavaScriptSerializer. Each feature is made on a new service feature table
 * for its layer's URL, so that it is an ArcGISFeature with that layer's id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;

using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;

namespace QueryAddin
{
    /// <summary>
    /// All state is the shared client below; the public methods differ in how they fail. Identify
    /// and Find go through TryRequest, so a failed request only gives an empty or null result.
    /// GetSublayerInfo, Query and QueryRelated call Request directly, so network errors and service
    /// error answers reach their callers as exceptions.
    /// </summary>
    public static class WebUtilities
    {
        /// <summary>
        /// One client is created for the whole process and reused by every request rather than made
        /// per call; its GetStringAsync may be called from several awaits at once.
        /// </summary>
        private static readonly HttpClient _Client = new HttpClient();

        #region Public Methods

        /// <summary>
        /// Identifies the features at the geometry in the service's layers, keyed by layer id. An
        /// empty answer or a failed request is an empty dictionary.
        /// </summary>
        public static async Task<Dictionary<long, List<Feature>>> Identify(string sServiceUrl, WebIdentifyParameters param)
        {
            // Topmost gives "top", Visible gives "visible", and any other option gives "all";
            // layer ids are appended after a colon, so Visible with ids 2 and 5 gives
            // "visible:2,5".
            string sOption = param.Layers == WebIdentifyOption.Topmost ? "top" : (param.Layers == WebIdentifyOption.Visible ? "visible" : "all");
            if (param.LayerIds != null && param.LayerIds.Count > 0)
                sOption += ":" + string.Join(",", param.LayerIds);
            // A null map extent is sent as an empty mapExtent value, because Request still appends
            // every key it is given.
            Envelope env = param.MapExtent;
            // Numbers go through Num and the invariant culture, so the decimal separator is a
            // point on any machine; a display of 800 by 600 at 96 dpi gives imageDisplay
            // "800,600,96". The geometry must be non-null, while a null spatial reference only
            // gives an empty sr.
            var args = new Dictionary<string, string>
            {
                ["geometry"] = GeometryToJson(param.Geometry),
                ["geometryType"] = GeometryTypeName(param.Geometry),
                ["sr"] = Wkid(param.Geometry.SpatialReference),
                ["layers"] = sOption,
                ["tolerance"] = param.Tolerance.ToString(CultureInfo.InvariantCulture),
                ["mapExtent"] = env == null ? "" : string.Join(",", new[] { env.XMin, env.YMin, env.XMax, env.YMax }.Select(Num)),
                ["imageDisplay"] = Num(param.DisplayWidth) + "," + Num(param.DisplayHeight) + "," + Num(param.DPI),
                ["returnGeometry"] = param.ReturnGeometry ? "true" : "false"
            };
            // The dictionary is made before the request, so a failed request returns it empty;
            // Find returns null in that case instead.
            var results = new Dictionary<long, List<Feature>>();
            Dictionary<string, object> answer = await TryRequest(sServiceUrl.TrimEnd('/') + "/identify", args, "Identify");
            if (answer == null) return results;

            // List yields nothing when "results" is missing, so an answer without it also gives an
            // empty dictionary.
            foreach (Dictionary<string, object> item in List(answer, "results"))
            {
                // The serializer gives an int, a long or a decimal depending on the number's size,
                // so the id is converted rather than cast.
                long iLayer = Convert.ToInt64(item["layerId"], CultureInfo.InvariantCulture);
                if (!results.ContainsKey(iLayer)) results[iLayer] = new List<Feature>();
                // Identify passes no field list, so date attributes stay as raw numbers; a
                // geometry without its own spatial reference takes the one of the identify
                // geometry.
                results[iLayer].Add(ReadFeature(sServiceUrl, iLayer, item, param.Geometry.SpatialReference, null));
            }
            return results;
        }

        /// <summary>
        /// Finds the search text in the service's layers, keyed by layer id. An empty answer is an
        /// empty dictionary, a failed request null.
        /// </summary>
        public static async Task<Dictionary<long, List<WebFindResult>>> Find(string sServiceUrl, WebFindParameters param)
        {
            // A null layer list is sent as an empty layers value; searchFields is added only when
            // at least one field is given.
            var args = new Dictionary<string, string>
            {
                ["searchText"] = param.SearchText,
                ["contains"] = param.Contains ? "true" : "false",
                ["layers"] = param.Layers == null ? "" : string.Join(",", param.Layers),
                ["returnGeometry"] = param.ReturnGeometry ? "true" : "false"
            };
            if (param.Fields != null && param.Fields.Count > 0)
                args["searchFields"] = string.Join(",", param.Fields);
            // Unlike Identify, a failed request returns null here, so callers can tell a failure
            // from an answer with no matches.
            Dictionary<string, object> answer = await TryRequest(sServiceUrl.TrimEnd('/') + "/find", args, "Find");
            if (answer == null) return null;

            var results = new Dictionary<long, List<WebFindResult>>();
            foreach (Dictionary<string, object> item in List(answer, "results"))
            {
                long iLayer = Convert.ToInt64(item["layerId"], CultureInfo.InvariantCulture);
                if (!results.ContainsKey(iLayer)) results[iLayer] = new List<WebFindResult>();
                results[iLayer].Add(new WebFindResult
                {
                    Feature = ReadFeature(sServiceUrl, iLayer, item, null, null),
                    FoundFieldName = item.ContainsKey("foundFieldName") ? Convert.ToString(item["foundFieldName"], CultureInfo.InvariantCulture) : null,
                    Value = item.ContainsKey("value") ? Convert.ToString(item["value"], CultureInfo.InvariantCulture) : null
                });
            }
            return results;
        }

        /// <summary>
        /// The service's description of a sublayer. ServiceInfo stays null for a layer that has no
        /// fields to query (a group, raster or annotation layer).
        /// </summary>
        public static async Task<WebSublayerInfo> GetSublayerInfo(string sServiceUrl, long iSublayerId)
        {
            // Empty arguments still give a URL ending in "?f=json", the layer's own description.
            Dictionary<string, object> answer = await Request(sServiceUrl.TrimEnd('/') + "/" + iSublayerId, new Dictionary<string, string>());
            // The URL is stored without a trailing slash, so Query and QueryRelated can append "/"
            // plus the id and get one slash; a service URL ending in "/" and sublayer 3 gives
            // ".../3/query".
            var wsInfo = new WebSublayerInfo { MapServiceUrl = sServiceUrl.TrimEnd('/'), SublayerId = iSublayerId };
            // Without advancedQueryCapabilities both flags keep their defaults; a missing key
            // inside it counts as false.
            Dictionary<string, object> caps = Dict(answer, "advancedQueryCapabilities");
            if (caps != null)
            {
                wsInfo.SupportsDistinct = caps.ContainsKey("supportsDistinct") && Convert.ToBoolean(caps["supportsDistinct"]);
                wsInfo.SupportsPagination = caps.ContainsKey("supportsPagination") && Convert.ToBoolean(caps["supportsPagination"]);
            }
            // ReadFields drops fields of unmapped types, so a layer whose fields are all of such
            // types also counts as having none and gets no ServiceInfo.
            List<Field> Fields = ReadFields(answer);
            if (Fields.Count == 0) return wsInfo;

            // Subtype ids are passed as the serializer gave them (for example an int), not
            // converted; a layer without types or relationships gets empty lists.
            wsInfo.ServiceInfo = new ArcGISMapServiceSublayerInfo
            {
                ServiceLayerName = Text(answer, "name"),
                DisplayFieldName = Text(answer, "displayField"),
                HasAttachments = answer.ContainsKey("hasAttachments") && Convert.ToBoolean(answer["hasAttachments"]),
                Fields = Fields,
                SubtypeField = Text(answer, "typeIdField"),
                FeatureSubtypes = List(answer, "types").Cast<Dictionary<string, object>>()
                    .Select(t => new FeatureSubtype(t["id"], Text(t, "name"))).ToList(),
                RelationshipInfos = List(answer, "relationships").Cast<Dictionary<string, object>>()
                    .Select(r => new RelationshipInfo
                    {
                        Id = Convert.ToInt64(r["id"], CultureInfo.InvariantCulture),
                        Name = Text(r, "name"),
                        RelatedTableId = Convert.ToInt64(r["relatedTableId"], CultureInfo.InvariantCulture)
                    }).ToList()
            };
            return wsInfo;
        }

        /// <summary>
        /// The features of a sublayer that meet the where clause, the object ids and the geometry.
        /// </summary>
        public static async Task<List<Feature>> Query(WebQueryParameters param, Geometry geom = null)
        {
            // The sublayer info must come from GetSublayerInfo, which supplies the trimmed service
            // URL and the id used in the query path.
            WebSublayerInfo info = param.SublayerInfo;
            var args = new Dictionary<string, string>
            {
                ["where"] = param.Where ?? "",
                ["outFields"] = param.OutFields == null ? "*" : string.Join(",", param.OutFields),
                ["returnGeometry"] = param.ReturnGeometry ? "true" : "false",
                ["returnDistinctValues"] = param.ReturnUnique ? "true" : "false"
            };
            // objectIds is sent only when at least one id is given, so an empty list does not
            // narrow the query.
            if (param.ObjectIds != null && param.ObjectIds.Count > 0)
                args["objectIds"] = string.Join(",", param.ObjectIds);
            // The geometry's wkid is used both for the input and the output spatial reference, so
            // returned geometries come back in the same system as the filter geometry; the
            // relation is always intersects.
            if (geom != null)
            {
                args["geometry"] = GeometryToJson(geom);
                args["geometryType"] = GeometryTypeName(geom);
                args["inSR"] = Wkid(geom.SpatialReference);
                args["outSR"] = Wkid(geom.SpatialReference);
                args["spatialRel"] = "esriSpatialRelIntersects";
            }
            string sUrl = info.MapServiceUrl + "/" + info.SublayerId + "/query";
            Dictionary<string, object> answer = await Request(sUrl, args);
            // The spatial reference stated in the answer wins; only when it has none is the filter
            // geometry's used, and with neither the features' geometries have none unless their
            // own JSON gives one.
            SpatialReference sr = ReadSpatialReference(Dict(answer, "spatialReference")) ?? geom?.SpatialReference;
            // The fields of the query answer are used to turn date attributes into DateTime
            // values.
            List<Field> Fields = ReadFields(answer);
            return List(answer, "features").Cast<Dictionary<string, object>>()
                .Select(f => ReadFeature(info.MapServiceUrl, info.SublayerId, f, sr, Fields)).ToList();
        }

        /// <summary>
        /// The records related to the given objects through the relationship; they are features of
        /// the related table or layer.
        /// </summary>
        public static async Task<List<Feature>> QueryRelated(WebQueryRelatedParameters param, long iRelatedTableId)
        {
            WebSublayerInfo info = param.SublayerInfo;
            var args = new Dictionary<string, string>
            {
                ["objectIds"] = string.Join(",", param.ObjectIds),
                ["relationshipId"] = param.RelationshipId.ToString(CultureInfo.InvariantCulture),
                ["outFields"] = param.OutFields == null ? "*" : string.Join(",", param.OutFields),
                ["returnGeometry"] = param.ReturnGeometry ? "true" : "false"
            };
            // The request goes to the origin sublayer, but each record is built with
            // iRelatedTableId below, so the features belong to the related table's URL, not the
            // queried one.
            string sUrl = info.MapServiceUrl + "/" + info.SublayerId + "/queryRelatedRecords";
            Dictionary<string, object> answer = await Request(sUrl, args);
            SpatialReference sr = ReadSpatialReference(Dict(answer, "spatialReference"));
            List<Field> Fields = ReadFields(answer);
            var features = new List<Feature>();
            // Records come grouped per origin object id; they are flattened into one list, so the
            // returned features no longer say which origin object they belong to.
            foreach (Dictionary<string, object> group in List(answer, "relatedRecordGroups"))
                foreach (Dictionary<string, object> rec in List(group, "relatedRecords"))
                    features.Add(ReadFeature(info.MapServiceUrl, iRelatedTableId, rec, sr, Fields));
            return features;
        }

        #endregion

        #region Requests

        /// <summary>
        /// The answer of the request, or null when it failed (logged with the calling method's name).
        /// </summary>
        private static async Task<Dictionary<string, object>> TryRequest(string sUrl, Dictionary<string, string> args, string sMethod)
        {
            // Every exception is caught, including the one Request throws for an error object in
            // the answer; only its message is written to the debug output.
            try
            {
                return await Request(sUrl, args);
            }
            catch (Exception excep)
            {
                Debug.WriteLine("WebUtilities." + sMethod + ": " + excep.Message);
                return null;
            }
        }

        private static async Task<Dictionary<string, object>> Request(string sUrl, Dictionary<string, string> args)
        {
            // f=json is always the first parameter; each value is URL-encoded (a where clause "A =
            // 1" becomes "A+%3d+1"), keys are appended as they are, and a null value is sent
            // empty.
            var sb = new StringBuilder(sUrl);
            sb.Append("?f=json");
            foreach (var kv in args)
                sb.Append("&").Append(kv.Key).Append("=").Append(HttpUtility.UrlEncode(kv.Value ?? ""));
            // GetStringAsync throws when the status code is not a success, before any JSON is
            // read.
            string sJson = await _Client.GetStringAsync(sb.ToString());
            // A blank body gives an empty dictionary, which every caller reads as an answer
            // without results.
            if (string.IsNullOrWhiteSpace(sJson)) return new Dictionary<string, object>();
            // The length limit is raised because the serializer's default would reject large
            // answers; a top-level JSON array is not a dictionary, so it also ends up as an empty
            // answer.
            var answer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(sJson) as Dictionary<string, object>;
            if (answer == null) return new Dictionary<string, object>();
            // An answer holding an error object is turned into an exception carrying its message,
            // so callers never read it as data.
            Dictionary<string, object> error = Dict(answer, "error");
            if (error != null)
                throw new Exception("Map service error: " + Text(error, "message"));
            return answer;
        }

        /// <summary>
        /// Gives null for a null dictionary, a missing key or a value that is not a JSON object, so
        /// lookups can be chained without checks.
        /// </summary>
        private static Dictionary<string, object> Dict(Dictionary<string, object> d, string sKey)
        {
            object o;
            if (d == null || !d.TryGetValue(sKey, out o)) return null;
            return o as Dictionary<string, object>;
        }

        /// <summary>
        /// A string is IEnumerable of its chars, so it is excluded explicitly; anything that is not
        /// an array gives an empty array, which lets callers loop without null checks.
        /// </summary>
        private static IEnumerable List(Dictionary<string, object> d, string sKey)
        {
            object o;
            if (d == null || !d.TryGetValue(sKey, out o) || !(o is IEnumerable) || o is string) return new object[0];
            return (IEnumerable)o;
        }

        /// <summary>
        /// Unlike Dict and List, the dictionary itself must not be null; a missing key or a null
        /// value gives null.
        /// </summary>
        private static string Text(Dictionary<string, object> d, string sKey)
        {
            object o;
            if (!d.TryGetValue(sKey, out o) || o == null) return null;
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing or null value gives 0, so a field without "length" gets length 0 and a point
        /// without "y" gets y 0.
        /// </summary>
        private static double Number(Dictionary<string, object> d, string sKey)
        {
            object o;
            if (!d.TryGetValue(sKey, out o) || o == null) return 0;
            return Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "R" round-trips the double, so no digits are lost, and the invariant culture keeps the
        /// point as decimal separator; 2.0 becomes "2" and 0.1 stays "0.1".
        /// </summary>
        private static string Num(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null spatial reference gives an empty string, which Request sends as an empty
        /// parameter.
        /// </summary>
        private static string Wkid(SpatialReference sr)
        {
            return sr == null ? "" : sr.Wkid.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Fields and features

        /// <summary>
        /// Maps the service's field type names to field types; a name not listed here makes
        /// ReadFields skip that field.
        /// </summary>
        private static readonly Dictionary<string, FieldType> FieldTypes = new Dictionary<string, FieldType>
        {
            ["esriFieldTypeSmallInteger"] = FieldType.Int16,
            ["esriFieldTypeInteger"] = FieldType.Int32,
            ["esriFieldTypeSingle"] = FieldType.Float32,
            ["esriFieldTypeDouble"] = FieldType.Float64,
            ["esriFieldTypeString"] = FieldType.Text,
            ["esriFieldTypeDate"] = FieldType.Date,
            ["esriFieldTypeOID"] = FieldType.OID,
            ["esriFieldTypeGeometry"] = FieldType.Geometry,
            ["esriFieldTypeBlob"] = FieldType.Blob,
            ["esriFieldTypeRaster"] = FieldType.Raster,
            ["esriFieldTypeGUID"] = FieldType.Guid,
            ["esriFieldTypeGlobalID"] = FieldType.GlobalID,
            ["esriFieldTypeXML"] = FieldType.Xml
        };

        private static List<Field> ReadFields(Dictionary<string, object> answer)
        {
            var Fields = new List<Field>();
            foreach (Dictionary<string, object> f in List(answer, "fields"))
            {
                FieldType fType;
                // A field with a missing or unmapped type is left out entirely, not added as text.
                if (!FieldTypes.TryGetValue(Text(f, "type") ?? "", out fType)) continue;
                Domain domain = null;
                Dictionary<string, object> d = Dict(f, "domain");
                // Only coded-value domains are read; any other domain type leaves the field
                // without one.
                if (d != null && Text(d, "type") == "codedValue")
                {
                    domain = new CodedValueDomain(Text(d, "name"), fType, List(d, "codedValues").Cast<Dictionary<string, object>>()
                        .Select(cv => new CodedValue(cv["code"], Text(cv, "name"))));
                }
                // The length is truncated to an int and is 0 when the service gives none.
                Fields.Add(new Field(fType, Text(f, "name"), Text(f, "alias"), (int)Number(f, "length"), domain, true, true));
            }
            return Fields;
        }

        /// <summary>
        /// Attributes are copied as given, except that dates are converted when a field list is
        /// passed; the geometry takes its own spatial reference first and sr only as a fallback.
        /// </summary>
        private static Feature ReadFeature(string sServiceUrl, long iLayer, Dictionary<string, object> item, SpatialReference sr, List<Field> Fields)
        {
            var attributes = new Dictionary<string, object>();
            Dictionary<string, object> attr = Dict(item, "attributes");
            if (attr != null)
            {
                foreach (var kv in attr)
                {
                    object oVal = kv.Value;
                    // The field list is searched by exact name for each attribute, so an attribute
                    // whose name differs in case from its field is not converted.
                    Field fld = Fields == null ? null : Fields.FirstOrDefault(x => x.Name == kv.Key);
                    // Dates come as milliseconds since 1970 (UTC).
                    if (fld != null && fld.FieldType == FieldType.Date && oVal != null && !(oVal is string))
                        oVal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToDouble(oVal, CultureInfo.InvariantCulture));
                    // A date field value of 86400000 becomes one day after the start of 1970 UTC;
                    // string and null values are stored unchanged.
                    attributes[kv.Key] = oVal;
                }
            }
            Dictionary<string, object> g = Dict(item, "geometry");
            Geometry geom = g == null ? null : GeometryFromJson(g, ReadSpatialReference(Dict(g, "spatialReference")) ?? sr);
            // A new, unloaded table is created for every feature, so two features of one layer do
            // not share a table object.
            var table = new ServiceFeatureTable(new Uri(sServiceUrl.TrimEnd('/') + "/" + iLayer));
            return table.CreateFeature(attributes, geom);
        }

        #endregion

        #region Geometry JSON

        /// <summary>
        /// latestWkid is preferred over wkid; a reference with neither gives null, so the caller's
        /// fallback is used.
        /// </summary>
        private static SpatialReference ReadSpatialReference(Dictionary<string, object> d)
        {
            if (d == null) return null;
            object o;
            if (!d.TryGetValue("latestWkid", out o) && !d.TryGetValue("wkid", out o)) return null;
            return new SpatialReference(Convert.ToInt32(o, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Envelopes and any other geometry type are named as envelopes, while GeometryToJson
        /// writes "{}" for types it does not match.
        /// </summary>
        private static string GeometryTypeName(Geometry geom)
        {
            switch (geom.GeometryType)
            {
                case GeometryType.Point: return "esriGeometryPoint";
                case GeometryType.Multipoint: return "esriGeometryMultipoint";
                case GeometryType.Polyline: return "esriGeometryPolyline";
                case GeometryType.Polygon: return "esriGeometryPolygon";
                default: return "esriGeometryEnvelope";
            }
        }

        internal static string GeometryToJson(Geometry geom)
        {
            // Only the wkid is written; a point at 1.5, 2 in wkid 4326 gives
            // {"x":1.5,"y":2,"spatialReference":{"wkid":4326}}.
            string sSR = geom.SpatialReference == null ? "" : ",\"spatialReference\":{\"wkid\":" + Wkid(geom.SpatialReference) + "}";
            Func<MapPoint, string> pt = p => "[" + Num(p.X) + "," + Num(p.Y) + "]";
            switch (geom)
            {
                case MapPoint p:
                    return "{\"x\":" + Num(p.X) + ",\"y\":" + Num(p.Y) + sSR + "}";
                case Envelope e:
                    return "{\"xmin\":" + Num(e.XMin) + ",\"ymin\":" + Num(e.YMin) + ",\"xmax\":" + Num(e.XMax) + ",\"ymax\":" + Num(e.YMax) + sSR + "}";
                case Multipoint m:
                    return "{\"points\":[" + string.Join(",", m.Points.Select(pt)) + "]" + sSR + "}";
                // Polygons write their parts as rings and every other multipart as paths; each
                // point is an [x,y] pair, so z and m values are not sent.
                case Multipart mp:
                    string sParts = string.Join(",", mp.Parts.Select(part => "[" + string.Join(",", part.Points.Select(pt)) + "]"));
                    return "{\"" + (geom is Polygon ? "rings" : "paths") + "\":[" + sParts + "]" + sSR + "}";
            }
            // A geometry matching none of the cases becomes an empty JSON object.
            return "{}";
        }

        internal static Geometry GeometryFromJson(Dictionary<string, object> g, SpatialReference sr)
        {
            // The serializer returns JSON arrays as object arrays; only the first two items are
            // read as x and y, so z and m values are dropped.
            Func<object, MapPoint> pt = o =>
            {
                object[] xy = (object[])o;
                return new MapPoint(Convert.ToDouble(xy[0], CultureInfo.InvariantCulture), Convert.ToDouble(xy[1], CultureInfo.InvariantCulture), sr);
            };
            Func<string, List<List<MapPoint>>> parts = sKey => List(g, sKey).Cast<object[]>().Select(part => part.Select(pt).ToList()).ToList();
            // The keys decide the type, checked in this order: x for a point, xmin for an
            // envelope, then points, paths and rings; JSON with none of them gives null.
            if (g.ContainsKey("x"))
                return new MapPoint(Number(g, "x"), Number(g, "y"), sr);
            if (g.ContainsKey("xmin"))
                return new Envelope(Number(g, "xmin"), Number(g, "ymin"), Number(g, "xmax"), Number(g, "ymax"), sr);
            if (g.ContainsKey("points"))
                return new Multipoint(List(g, "points").Cast<object>().Select(pt).ToList(), sr);
            if (g.ContainsKey("paths"))
                return new Polyline(parts("paths"), sr);
            if (g.ContainsKey("rings"))
                return new Polygon(parts("rings"), sr);
            return null;
        }

        #endregion
    }
}
