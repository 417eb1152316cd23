/*
 * Tests for the web utilities that call a map service's REST endpoints for identify, find, layer
 * description, query and related records, and for the helper that turns a map's image layers into
 * queryable layers. Each test starts a local HTTP server that answers service paths with fixed
 * JSON and records every request's query string. The assertions check both how responses become
 * features and which parameters the requests carried.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using QueryAddin;
using Xunit;

namespace RTReader.Tests
{
    /// <summary>
    /// A map service on 127.0.0.1 that answers each path with fixed JSON and records the queries.
    /// </summary>
    internal sealed class LocalMapService : IDisposable
    {
        /// <summary>
        /// Listener and answer table; the recorded queries are appended from the serving task, so
        /// each add is done under a lock on the list.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _answers;
        private readonly List<NameValueCollection> _queries = new List<NameValueCollection>();

        /// <summary>
        /// Answers are keyed by the path after the service root, so "" is the service itself and
        /// "/1/query" a sublayer's query.
        /// </summary>
        public LocalMapService(Dictionary<string, string> answers)
        {
            _answers = answers;
            // Binding a TCP listener to port 0 makes the system pick a free port, which is
            // released and then handed to the HTTP listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/arcgis/rest/services/City/MapServer";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            // Serving runs on the thread pool until the listener is closed.
            Task.Run(Serve);
        }

        public string Url { get; }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once the listener is closed; returning here is what ends
                // the loop after Dispose.
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                lock (_queries) _queries.Add(ctx.Request.QueryString);
                // Removes the service root so the rest of the path matches the answer keys.
                string path = ctx.Request.Url.AbsolutePath.Replace("/arcgis/rest/services/City/MapServer", "");
                string body;
                // Unknown paths get a 404 with an empty body, so a test can make a call fail by
                // leaving its path out.
                if (!_answers.TryGetValue(path, out body)) { ctx.Response.StatusCode = 404; body = ""; }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// Returns the query parameters of the i-th request in arrival order as a name-to-value
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> Query(int i)
        {
            NameValueCollection q = _queries[i];
            return q.AllKeys.ToDictionary(k => k, k => q[k]);
        }

        public void Dispose() => _listener.Close();
    }

    public class WebUtilitiesTests
    {
        private static readonly SpatialReference Sr = new SpatialReference(3857);

        [Fact]
        public async Task IdentifyGroupsFeaturesByLayer()
        {
            // Two results from layer 1 and one from layer 0; the first parcel's rings omit a
            // spatial reference, and the last result has no geometry.
            var answers = new Dictionary<string, string>
            {
                ["/identify"] = "{\"results\":[" +
                    "{\"layerId\":1,\"layerName\":\"Parcels\",\"attributes\":{\"OBJECTID\":\"7\",\"OWNER\":\"Smith\"},\"geometry\":{\"rings\":[[[0,0],[0,10],[10,10],[10,0]]]}}," +
                    "{\"layerId\":0,\"layerName\":\"Roads\",\"attributes\":{\"NAME\":\"Main\"},\"geometry\":{\"paths\":[[[0,0],[5,5]]],\"spatialReference\":{\"wkid\":3857}}}," +
                    "{\"layerId\":1,\"layerName\":\"Parcels\",\"attributes\":{\"OBJECTID\":\"8\"}}]}"
            };
            using (var service = new LocalMapService(answers))
            {
                var param = new WebIdentifyParameters
                {
                    Geometry = new MapPoint(5, 5, Sr),
                    Layers = WebIdentifyOption.Visible,
                    LayerIds = new List<long> { 0, 1 },
                    Tolerance = 3,
                    MapExtent = new Envelope(0, 0, 100, 50, Sr),
                    DisplayWidth = 200,
                    DisplayHeight = 100
                };
                // Results are expected grouped by layer id, keeping response order inside each
                // group.
                Dictionary<long, List<Feature>> results = await WebUtilities.Identify(service.Url, param);

                Assert.Equal(2, results[1].Count);
                Assert.Equal("Smith", results[1][0].Attributes["OWNER"]);
                var parcel = Assert.IsType<Polygon>(results[1][0].Geometry);
                // The 10 by 10 ring gives area 100, and the parcel gets wkid 3857 even though its
                // JSON has no spatial reference.
                Assert.Equal(100, GeometryEngine.Area(parcel), 9);
                Assert.Equal(3857, parcel.SpatialReference.Wkid);
                Assert.IsType<Polyline>(results[0][0].Geometry);
                Assert.Null(results[1][1].Geometry);
                // Each feature's table carries the sublayer id it came from.
                Assert.Equal(1, ((ArcGISFeatureTable)results[1][0].FeatureTable).ServiceLayerId);

                var q = service.Query(0);
                // The request joins the visibility option with the ids, sends the extent as
                // xmin,ymin,xmax,ymax and the display as width,height plus 96.
                Assert.Equal("visible:0,1", q["layers"]);
                Assert.Equal("esriGeometryPoint", q["geometryType"]);
                Assert.Equal("0,0,100,50", q["mapExtent"]);
                Assert.Equal("200,100,96", q["imageDisplay"]);
                Assert.Equal("json", q["f"]);
            }
        }

        [Fact]
        public async Task FailedRequestsGiveEmptyIdentifyAndNullFind()
        {
            // Only find has an answer, and it is an error body; identify gets a 404.
            var answers = new Dictionary<string, string> { ["/find"] = "{\"error\":{\"code\":400,\"message\":\"Invalid layers\"}}" };
            using (var service = new LocalMapService(answers))
            {
                var param = new WebIdentifyParameters { Geometry = new MapPoint(5, 5, Sr), MapExtent = new Envelope(0, 0, 1, 1, Sr) };
                // A failed identify is expected to give an empty dictionary, while a find whose
                // response is an error gives null.
                Assert.Empty(await WebUtilities.Identify(service.Url, param));
                Assert.Null(await WebUtilities.Find(service.Url, new WebFindParameters { SearchText = "x" }));
            }
        }

        [Fact]
        public async Task FindReadsFoundFieldAndValue()
        {
            var answers = new Dictionary<string, string>
            {
                ["/find"] = "{\"results\":[{\"layerId\":2,\"foundFieldName\":\"NAME\",\"value\":\"Main St\",\"attributes\":{\"NAME\":\"Main St\"},\"geometry\":{\"x\":1,\"y\":2}}]}"
            };
            using (var service = new LocalMapService(answers))
            {
                // Contains is sent as "true", and the field and layer lists are joined with
                // commas.
                var param = new WebFindParameters { SearchText = "Main", Contains = true, Fields = new List<string> { "NAME" }, Layers = new List<long> { 2, 3 } };
                Dictionary<long, List<WebFindResult>> results = await WebUtilities.Find(service.Url, param);
                WebFindResult r = results[2].Single();
                Assert.Equal("NAME", r.FoundFieldName);
                Assert.Equal("Main St", r.Value);
                Assert.Equal(2, ((MapPoint)r.Feature.Geometry).Y);
                var q = service.Query(0);
                Assert.Equal("Main", q["searchText"]);
                Assert.Equal("true", q["contains"]);
                Assert.Equal("NAME", q["searchFields"]);
                Assert.Equal("2,3", q["layers"]);
            }
        }

        /// <summary>
        /// Layer description with a display field, attachments, a subtype field and its types, a
        /// relationship to table 5, distinct support, and fields that include a coded value domain
        /// and a date.
        /// </summary>
        private const string ParcelsLayer = "{\"id\":1,\"name\":\"Parcels\",\"type\":\"Feature Layer\",\"displayField\":\"OWNER\",\"hasAttachments\":true," +
            "\"typeIdField\":\"KIND\",\"types\":[{\"id\":1,\"name\":\"Private\"}]," +
            "\"relationships\":[{\"id\":0,\"name\":\"Owners\",\"relatedTableId\":5}]," +
            "\"advancedQueryCapabilities\":{\"supportsDistinct\":true}," +
            "\"fields\":[{\"name\":\"OBJECTID\",\"type\":\"esriFieldTypeOID\",\"alias\":\"OBJECTID\"}," +
            "{\"name\":\"OWNER\",\"type\":\"esriFieldTypeString\",\"alias\":\"Owner\",\"length\":50}," +
            "{\"name\":\"KIND\",\"type\":\"esriFieldTypeSmallInteger\",\"alias\":\"Kind\"}," +
            "{\"name\":\"ZONE\",\"type\":\"esriFieldTypeString\",\"alias\":\"Zone\",\"domain\":{\"type\":\"codedValue\",\"name\":\"Zones\",\"codedValues\":[{\"name\":\"Residential\",\"code\":\"R\"}]}}," +
            "{\"name\":\"BUILT\",\"type\":\"esriFieldTypeDate\",\"alias\":\"Built\"}]}";

        [Fact]
        public async Task SublayerDescriptionBecomesQueryableInfo()
        {
            // Sublayer 9 is a group layer, which is expected to give info with no service info.
            var answers = new Dictionary<string, string> { ["/1"] = ParcelsLayer, ["/9"] = "{\"id\":9,\"name\":\"Group\",\"type\":\"Group Layer\"}" };
            using (var service = new LocalMapService(answers))
            {
                WebSublayerInfo info = await WebUtilities.GetSublayerInfo(service.Url, 1);
                Assert.True(info.SupportsDistinct);
                Assert.Equal("Parcels", info.ServiceInfo.ServiceLayerName);
                Assert.True(info.ServiceInfo.HasAttachments);
                // The relationship's related table id is read from the description.
                Assert.Equal(5, info.ServiceInfo.RelationshipInfos[0].RelatedTableId);

                Assert.Null((await WebUtilities.GetSublayerInfo(service.Url, 9)).ServiceInfo);
            }
        }

        [Fact]
        public async Task QueryAndRelatedRecords()
        {
            var answers = new Dictionary<string, string>
            {
                ["/1/query"] = "{\"spatialReference\":{\"wkid\":102100,\"latestWkid\":3857}," +
                    "\"fields\":[{\"name\":\"OBJECTID\",\"type\":\"esriFieldTypeOID\"},{\"name\":\"BUILT\",\"type\":\"esriFieldTypeDate\"}]," +
                    "\"features\":[{\"attributes\":{\"OBJECTID\":7,\"BUILT\":86400000},\"geometry\":{\"x\":10,\"y\":20}}]}",
                ["/1/queryRelatedRecords"] = "{\"relatedRecordGroups\":[{\"objectId\":7,\"relatedRecords\":[{\"attributes\":{\"NAME\":\"Smith\"}},{\"attributes\":{\"NAME\":\"Jones\"}}]}]}"
            };
            using (var service = new LocalMapService(answers))
            {
                var info = new WebSublayerInfo { MapServiceUrl = service.Url, SublayerId = 1 };
                var env = new Envelope(0, 0, 50, 50, Sr);
                // Passing an envelope as the filter sends it as envelope geometry with an
                // intersects relation and asks for all fields.
                List<Feature> features = await WebUtilities.Query(new WebQueryParameters { SublayerInfo = info, Where = "OWNER = 'A'" }, env);
                Feature f = features.Single();
                // Date fields arrive as milliseconds since the Unix epoch: 86400000 ms is one day,
                // so 2 January 1970 UTC.
                Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), f.Attributes["BUILT"]);
                Assert.Equal(3857, f.Geometry.SpatialReference.Wkid);
                var q = service.Query(0);
                Assert.Equal("OWNER = 'A'", q["where"]);
                Assert.Equal("*", q["outFields"]);
                Assert.Equal("esriGeometryEnvelope", q["geometryType"]);
                Assert.Equal("esriSpatialRelIntersects", q["spatialRel"]);
                Assert.Contains("\"xmax\":50", q["geometry"]);

                var rel = new WebQueryRelatedParameters { SublayerInfo = info, ObjectIds = new List<long> { 7 }, RelationshipId = 0 };
                // The related features are expected on a table whose service layer id is the
                // related table id passed in, here 5.
                List<Feature> related = await WebUtilities.QueryRelated(rel, 5);
                Assert.Equal(new[] { "Smith", "Jones" }, related.Select(r => (string)r.Attributes["NAME"]));
                Assert.Equal(5, ((ArcGISFeatureTable)related[0].FeatureTable).ServiceLayerId);
                q = service.Query(1);
                Assert.Equal("7", q["objectIds"]);
                Assert.Equal("0", q["relationshipId"]);
            }
        }
    
        [Fact]
        public async Task MapLayersBecomeQueryableLayers()
        {
            var answers = new Dictionary<string, string>
            {
                [""] = "{\"spatialReference\":{\"wkid\":102100,\"latestWkid\":3857}," +
                    "\"layers\":[{\"id\":8,\"name\":\"Land\",\"parentLayerId\":-1,\"defaultVisibility\":true},{\"id\":1,\"name\":\"Parcels\",\"parentLayerId\":8,\"defaultVisibility\":true}]}",
                ["/1"] = ParcelsLayer,
                ["/1/query"] = "{\"features\":[{\"attributes\":{\"OBJECTID\":7,\"OWNER\":\"Smith\"}}]}",
                ["/1/queryRelatedRecords"] = "{\"relatedRecordGroups\":[{\"objectId\":7,\"relatedRecords\":[{\"attributes\":{\"NAME\":\"Smith\"}}]}]}"
            };
            using (var service = new LocalMapService(answers))
            {
                var mapLayer = new Esri.ArcGISRuntime.Mapping.ArcGISMapImageLayer(new Uri(service.Url));
                var map = new Esri.ArcGISRuntime.Mapping.Map();
                map.OperationalLayers.Add(mapLayer);
                // A group layer in the map is also passed to the helper; the single result shows
                // that only the parcel sublayer becomes a queryable layer.
                map.OperationalLayers.Add(new Esri.ArcGISRuntime.Mapping.GroupLayer());

                var helper = new BasicQueryLayerHelper();
                List<IQueryableLayer> layers = await helper.GetQueryableLayers(map);
                IQueryableLayer parcels = layers.Single();
                Assert.Equal("Parcels", parcels.DisplayName);
                Assert.Equal("OWNER", parcels.DisplayField);
                Assert.True(parcels.HasAttachments);
                Assert.True(parcels.IsVisible(5000));
                // Hiding the image layer's one top-level sublayer, the group above the parcels,
                // makes the parcels report invisible at the same scale.
                mapLayer.Sublayers.Single().IsVisible = false;
                Assert.False(parcels.IsVisible(5000));

                Feature f = (await parcels.Query("OWNER = 'Smith'")).Single();
                Assert.Equal("Smith", f.Attributes["OWNER"]);
                // The related results are named after the relationship in the layer description.
                List<QueryRelatedResult> related = await parcels.GetRelatedFeatures(f);
                Assert.Equal("Owners", related.Single().Name);
                Assert.Equal("Smith", related.Single().RelatedFeatures.Single().Attributes["NAME"]);
            }
        }
    }
}
