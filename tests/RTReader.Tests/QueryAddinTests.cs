/*
 * Tests for the query add-in's unit conversion, geometry measuring, coordinate text and DMS
 * parsing, the identify window's step command, identify engine failure handling and the field-info
 * helpers. Each test builds small in-memory geometries, features or field lists and checks the
 * public results against worked values. The internal step-command helper is reached through
 * reflection and must be initialized before its CanExecute and Execute are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping.Popups;
using QueryAddin;
using Xunit;

namespace RTReader.Tests
{
    public class QueryAddinTests
    {
        /// <summary>
        /// Projected reference shared by most tests; the assertions below read its coordinates as
        /// meters, so a 100-unit square has a 400 m perimeter.
        /// </summary>
        private static readonly SpatialReference Sr = new SpatialReference(3857);

        [Fact]
        public void LinearUnitsConvertIncludingDecimeters()
        {
            // Worked values: 2.5 m is 25 dm and back again, and 0.3048 km is 304.8 m, which is
            // 1000 ft, all checked to nine decimals.
            var m = new MeasureLinearUnit(MeasureLinearUnits.Meters);
            var dm = new MeasureLinearUnit(MeasureLinearUnits.Decimeters);
            var ft = new MeasureLinearUnit(MeasureLinearUnits.Feet);
            Assert.Equal(25, m.ConvertTo(2.5, dm), 9);
            Assert.Equal(2.5, dm.ConvertTo(25, m), 9);
            Assert.Equal(1000, new MeasureLinearUnit(MeasureLinearUnits.Kilometers).ConvertTo(0.3048, ft), 9);
            Assert.Equal("Decimeters", dm.Name);
            Assert.Equal("Feet", ft.Name);
        }

        [Fact]
        public void AreaUnitsConvertIncludingAres()
        {
            // Worked values: 1000 m² is 10 ares, and 100 ares is 1 hectare.
            var m2 = new MeasureAreaUnit(MeasureAreaUnits.SquareMeters);
            var ares = new MeasureAreaUnit(MeasureAreaUnits.Ares);
            var ha = new MeasureAreaUnit(MeasureAreaUnits.Hectares);
            Assert.Equal(10, m2.ConvertTo(1000, ares), 9);
            Assert.Equal(1000, ares.ConvertTo(10, m2), 9);
            Assert.Equal(1, ares.ConvertTo(100, ha), 9);
            Assert.Equal("Ares", ares.Name);
        }

        /// <summary>
        /// Builds a closed square with its corner at the origin, so the tests can trace area and
        /// perimeter by hand.
        /// </summary>
        private static Polygon Square(double side) =>
            new Polygon(new[] { new MapPoint(0, 0, Sr), new MapPoint(0, side, Sr), new MapPoint(side, side, Sr), new MapPoint(side, 0, Sr) }, Sr);

        [Fact]
        public void MeasuresOfGeometries()
        {
            // A 300-400 leg gives a 500 m line, which is 0.5 km; a polyline has no area, so its
            // area measure is expected to be 0.
            var line = new Polyline(new[] { new MapPoint(0, 0, Sr), new MapPoint(300, 400, Sr) }, Sr);
            Measurement len = UnitsHelper.GetMeasureLength(line, new MeasureLinearUnit(MeasureLinearUnits.Kilometers));
            Assert.Equal(0.5, len.Value, 9);
            Assert.Equal("Kilometers", len.Units);
            Assert.Equal(0, UnitsHelper.GetMeasureArea(line, new MeasureAreaUnit(MeasureAreaUnits.SquareMeters)).Value);

            // A 100 m square is 10000 m², which is 1 hectare; its length is measured as the 400 m
            // perimeter.
            Measurement area = UnitsHelper.GetMeasureArea(Square(100), new MeasureAreaUnit(MeasureAreaUnits.Hectares));
            Assert.Equal(1, area.Value, 9);
            Assert.Equal(400, UnitsHelper.GetMeasureLength(Square(100), new MeasureLinearUnit(MeasureLinearUnits.Meters)).Value, 9);
            // The label puts the perimeter after "P:" and the area after "A:" on a second line,
            // both formatted with no decimals in the current culture.
            Assert.Equal("P:" + 400.ToString("N0") + "\nA:" + 10000.ToString("N0"), UnitsHelper.GetMeasureFeatureLabel(Square(100),
                new MeasureLinearUnit(MeasureLinearUnits.Meters), new MeasureAreaUnit(MeasureAreaUnits.SquareMeters)));
            // A point has no length, so 0 is expected rather than an exception.
            Assert.Equal(0, UnitsHelper.GetMeasureLength(new MapPoint(1, 1, Sr), new MeasureLinearUnit(MeasureLinearUnits.Meters)).Value);
        }

        [Fact]
        public void GeographicLengthIsGeodesic()
        {
            var wgs = SpatialReferences.Wgs84;
            // One degree of latitude along a meridian is about 111 km on the ellipsoid; the range
            // check passes only if the length is measured geodesically on the geographic
            // coordinates.
            var line = new Polyline(new[] { new MapPoint(0, 0, wgs), new MapPoint(0, 1, wgs) }, wgs);
            double km = UnitsHelper.GetMeasureLength(line, new MeasureLinearUnit(MeasureLinearUnits.Kilometers)).Value;
            Assert.InRange(km, 110, 112);
        }

        [Fact]
        public void LocationInUnits()
        {
            var pt = new MapPoint(1000, 2000, Sr);
            // Meter output is "x y" with three decimals; 1000 m is about 3280.84 ft, so the feet
            // string starts with that value at two decimals.
            Assert.Equal(1000.ToString("N3") + " " + 2000.ToString("N3"), UnitsHelper.GetLocationString(pt, IdentifyUnits.Meters));
            Assert.StartsWith(3280.84.ToString("N2"), UnitsHelper.GetLocationString(pt, IdentifyUnits.Feet));
            // A Web Mercator point projected from known longitude and latitude lets the DD and DMS
            // formats be checked against those degrees.
            var geo = (MapPoint)GeometryEngine.Project(new MapPoint(-122.505, 45.255, SpatialReferences.Wgs84), Sr);
            Assert.Equal((-122.505).ToString("N3") + " " + 45.255.ToString("N3"), UnitsHelper.GetLocationString(geo, IdentifyUnits.DD));
            // 0.505° is 30.3', which is 30'18", and 0.255° is 15.3', which is 15'18"; the
            // hemisphere letter replaces the sign.
            Assert.Equal("122°30'" + 18.ToString("N3") + "\"W 45°15'" + 18.ToString("N3") + "\"N", UnitsHelper.GetLocationString(geo, IdentifyUnits.DMS));
            // Parsing accepts either a trailing W or a leading minus sign, and both give the same
            // negative longitude.
            Assert.Equal(-122.505, GeometryHelper.FromDMS("122°30'18\"W"), 9);
            Assert.Equal(-122.505, GeometryHelper.FromDMS("-122°30'18\""), 9);
        }

        /// <summary>
        /// Builds an identify result named by Value, holding a new feature from an unloaded service
        /// table, and nests any given results as its related records.
        /// </summary>
        private static IdentifyResult Feature(string name, params IdentifyResult[] related)
        {
            var table = new ServiceFeatureTable(new Uri("http://127.0.0.1/arcgis/rest/services/x/MapServer/0"));
            var r = new IdentifyResult { Value = name, Feature = table.CreateFeature(new Dictionary<string, object>(), null) };
            if (related.Length > 0) r.RelatedRecords = new ObservableCollection<IdentifyResult>(related);
            return r;
        }

        /// <summary>
        /// Creates the helper through its nonpublic constructor and calls Initialize with the
        /// result collection and the tree flag before any command use; the tests then drive it only
        /// through ICommand.
        /// </summary>
        private static ICommand ListHelper(ObservableCollection<IdentifyResult> results, bool bTree)
        {
            // IdentifyListHelper is internal to the add-in; the identify window uses it as its step command.
            Type t = typeof(IdentifyResult).Assembly.GetType("QueryAddin.IdentifyListHelper");
            object helper = Activator.CreateInstance(t, true);
            t.GetMethod("Initialize").Invoke(helper, new object[] { results, bTree });
            return (ICommand)helper;
        }

        [Fact]
        public void StepsThroughTreeFeatures()
        {
            // Tree: a layer node holding feature a, which has a related record a1, and feature b.
            var a = Feature("a", Feature("a1"));
            var layer = new IdentifyResult { Value = "Layer", RelatedRecords = new ObservableCollection<IdentifyResult> { a, Feature("b") } };
            var results = new ObservableCollection<IdentifyResult>();
            ICommand cmd = ListHelper(results, true);
            int changed = 0;
            // Counts CanExecuteChanged so the test can check that adding a result is observed
            // through the collection's change event.
            cmd.CanExecuteChanged += (s, e) => changed++;
            results.Add(layer);
            Assert.Equal(1, changed);

            // At the start there is nothing before the current position, so Previous is disabled
            // while Next is enabled.
            Assert.False(cmd.CanExecute("Previous"));
            Assert.True(cmd.CanExecute("Next"));
            // In this tree, Next selects a1, a's related record, so stepping goes down into
            // related records; Last then selects b, and the layer node stays unselected.
            cmd.Execute("Next");
            Assert.True(a.RelatedRecords[0].IsSelected);
            cmd.Execute("Last");
            Assert.True(layer.RelatedRecords[1].IsSelected);
            Assert.False(layer.IsSelected);
        }

        [Fact]
        public void StepsThroughListAndFollowsSelection()
        {
            var results = new ObservableCollection<IdentifyResult>();
            ICommand cmd = ListHelper(results, false);
            // With a single feature there is nowhere to step, so Next is disabled.
            results.Add(Feature("a"));
            Assert.False(cmd.CanExecute("Next"));
            results.Add(Feature("b"));
            results.Add(Feature("c"));
            var helper = cmd.GetType();
            // ItemSelected moves the current position to the item picked in the window, here the
            // last one, so Last becomes disabled and First enabled.
            helper.GetMethod("ItemSelected").Invoke(cmd, new object[] { results[2] });
            Assert.False(cmd.CanExecute("Last"));
            Assert.True(cmd.CanExecute("First"));
            // Previous from the third item selects the second.
            cmd.Execute("Previous");
            Assert.True(results[1].IsSelected);
            // An unknown command name is refused, and so is any command when the helper was
            // initialized with a null collection.
            Assert.False(cmd.CanExecute("Unknown"));
            Assert.False(ListHelper(null, false).CanExecute("Next"));
        }

        /// <summary>
        /// Layer stub whose query, attachment, related-feature and unique-value calls each throw
        /// synchronously instead of returning a faulted task.
        /// </summary>
        private class FailingLayer : IQueryableLayer
        {
            public string DisplayName => "Parcels";
            public string LayerID => "1";
            public bool IsVisible(double dScale) => true;
            public bool IsPopupEnabled => false;
            public PopupDefinition PopupDefinition => null;
            public string DisplayField => null;
            public IReadOnlyList<QueryFieldInfo> Fields => new List<QueryFieldInfo>();
            public Task<List<Feature>> Query(string sWhere = null, Geometry geom = null) => throw new InvalidOperationException("Service down");
            public bool HasAttachments => true;
            public Task<List<Attachment>> GetAttachments(Feature feat) => throw new InvalidOperationException("Service down");
            public Task<List<QueryRelatedResult>> GetRelatedFeatures(Feature feat) => throw new InvalidOperationException("Service down");
            public Task<List<string>> GetUniqueValues(string sField, string sWhereClause = null) => throw new InvalidOperationException("Service down");
        }

        /// <summary>
        /// The failing query is expected to reach the caller as InvalidOperationException, and
        /// afterwards IsBusy must be false so the engine can take another identify.
        /// </summary>
        [Fact]
        public async Task IdentifyEngineIsFreeAgainAfterAFailedQuery()
        {
            // A configured query layer helper may hand the engine layers whose queries fail.
            var engine = new IdentifyEngine();
            engine.Initialize(new List<IQueryableLayer> { new FailingLayer() }, ResultCollectionType.Tree);
            await Assert.ThrowsAsync<InvalidOperationException>(() => engine.IdentifyFeature(new FailingLayer(), Feature("a").Feature, false));
            Assert.False(engine.IsBusy);
        }

        /// <summary>
        /// Builds field infos whose alias equals their name, one per (type, name) pair.
        /// </summary>
        private static List<QueryFieldInfo> Infos(params (FieldType type, string name)[] fields) =>
            fields.Select(f => new QueryFieldInfo { Name = f.name, Alias = f.name, Type = f.type }).ToList();

        [Fact]
        public void DefaultDisplayFieldPrefersNamedText()
        {
            // The cases show the order: a text field named with NAME beats other text, then the
            // first text field, then the OID field, then the first field, and no fields give null.
            Assert.Equal("ROAD_NAME", BasicQueryLayerHelper.GetDefaultDisplayField(Infos((FieldType.OID, "OBJECTID"), (FieldType.Text, "CODE"), (FieldType.Text, "ROAD_NAME"))));
            Assert.Equal("CODE", BasicQueryLayerHelper.GetDefaultDisplayField(Infos((FieldType.OID, "OBJECTID"), (FieldType.Text, "CODE"))));
            Assert.Equal("OBJECTID", BasicQueryLayerHelper.GetDefaultDisplayField(Infos((FieldType.Float64, "LEN"), (FieldType.OID, "OBJECTID"))));
            Assert.Equal("LEN", BasicQueryLayerHelper.GetDefaultDisplayField(Infos((FieldType.Float64, "LEN"))));
            Assert.Null(BasicQueryLayerHelper.GetDefaultDisplayField(Infos()));
        }

        [Fact]
        public void FieldInfosTakeCodedValuesAndSubtypes()
        {
            // SURFACE carries a coded value domain; KIND has none and is used as the subtype field
            // below.
            var domain = new CodedValueDomain("Surface", FieldType.Int32, new[] { new CodedValue(1, "Paved"), new CodedValue(2, "Gravel") });
            var fields = new List<Field>
            {
                new Field(FieldType.OID, "OBJECTID", "", 4),
                new Field(FieldType.Int32, "SURFACE", "Surface", 4, domain, true, true),
                new Field(FieldType.Int16, "KIND", "Kind", 2)
            };
            var subtypes = new[] { new FeatureSubtype(1, "Main"), new FeatureSubtype(2, "Side") };

            // The subtype field name is matched regardless of case, and an empty alias falls back
            // to the field name.
            List<QueryFieldInfo> infos = BasicQueryLayerHelper.GetQueryFieldInfos(fields, "kind", subtypes);
            Assert.Equal("OBJECTID", infos[0].Alias);
            // Coded values are keyed by the code as a string: domain code 2 maps to its domain
            // name, and subtype code 2 to its subtype name.
            Assert.Equal("Gravel", infos[1].CodedValues["2"]);
            Assert.Equal("Side", infos[2].CodedValues["2"]);

            // A subtype field with its own domain keeps the domain's names.
            infos = BasicQueryLayerHelper.GetQueryFieldInfos(fields, "Surface", subtypes);
            // With the subtype field set to SURFACE, its domain names are kept over the subtype
            // names, and KIND, now a plain field, has no coded values.
            Assert.Equal("Paved", infos[1].CodedValues["1"]);
            Assert.Null(infos[2].CodedValues);
        }

        /// <summary>
        /// Minimal popup source so a popup definition can be passed to the field-info helper.
        /// </summary>
        private class PopupSource : IPopupSource
        {
            public PopupDefinition PopupDefinition { get; set; }
            public bool IsPopupEnabled { get; set; }
        }

        [Fact]
        public void PopupLimitsTheFields()
        {
            var info = new ArcGISFeatureLayerInfo
            {
                Fields = new List<Field> { new Field(FieldType.OID, "OBJECTID", "", 4), new Field(FieldType.Text, "NAME", "Name", 50) }
            };
            var pdef = new PopupDefinition();
            // The popup lists NAME and a field the layer lacks; only fields present in both are
            // expected to survive, so OBJECTID and MISSING are dropped.
            pdef.Fields.Add(new PopupField { FieldName = "NAME" });
            pdef.Fields.Add(new PopupField { FieldName = "MISSING" });
            List<QueryFieldInfo> infos = BasicQueryLayerHelper.GetQueryFieldInfos(info, new PopupSource { PopupDefinition = pdef });
            Assert.Equal(new[] { "Name" }, infos.Select(i => i.Alias));
            // Without a popup source every layer field is returned.
            Assert.Equal(2, BasicQueryLayerHelper.GetQueryFieldInfos(info).Count);
        }
    }
}
