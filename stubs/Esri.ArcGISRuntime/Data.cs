// Stand-in for the mapping runtime's data types (Esri.ArcGISRuntime.Data): features, fields and
// tables hold their values; tables read no files or services and so hold no rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Data
{
    public enum FieldType { Int16, Int32, GlobalID, Guid, Float32, Float64, Date, Text, OID, Geometry, Blob, Raster, Xml }

    public class Field
    {
        public Field(FieldType fieldType, string name, string alias, int length)
            : this(fieldType, name, alias, length, null, true, true) { }
        /// <summary>
        /// The isEditable and isNullable arguments are dropped here, and so is length, and none of
        /// them is exposed. The runtime's Field keeps them as IsEditable, IsNullable and Length.
        /// </summary>
        public Field(FieldType fieldType, string name, string alias, int length, Domain domain, bool isEditable, bool isNullable)
        {
            FieldType = fieldType; Name = name; Alias = alias; Domain = domain;
        }
        public FieldType FieldType { get; }
        public string Name { get; }
        public string Alias { get; }
        public Domain Domain { get; }
    }

    public abstract class Domain
    {
        /// <summary>
        /// The name and field type are dropped here, while the runtime's Domain exposes them as
        /// Name and FieldType.
        /// </summary>
        protected Domain(string name, FieldType fieldType) { }
    }

    public class CodedValue
    {
        public CodedValue(object code, string name) { Code = code; Name = name; }
        public object Code { get; }
        public string Name { get; }
    }

    public class CodedValueDomain : Domain
    {
        public CodedValueDomain(string name, FieldType fieldType, IEnumerable<CodedValue> codedValues) : base(name, fieldType)
        {
            CodedValues = codedValues.ToList();
        }
        public IReadOnlyList<CodedValue> CodedValues { get; }
    }

    public class FeatureSubtype
    {
        public FeatureSubtype(object code, string name) { Code = code; Name = name; }
        public object Code { get; }
        public string Name { get; }
    }

    /// <summary>A row of a feature table: attributes and an optional geometry.</summary>
    public class Feature
    {
        internal Feature(FeatureTable table, IEnumerable<KeyValuePair<string, object>> attributes, Geometry.Geometry geometry)
        {
            FeatureTable = table;
            Geometry = geometry;
            if (attributes != null)
                foreach (var kv in attributes) Attributes[kv.Key] = kv.Value;
        }
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
        public Geometry.Geometry Geometry { get; set; }
        public FeatureTable FeatureTable { get; }
    }

    /// <summary>A feature of a service or geodatabase table; its attachments are those its table holds for it.</summary>
    public class ArcGISFeature : Feature, ILoadable
    {
        internal ArcGISFeature(ArcGISFeatureTable table, IEnumerable<KeyValuePair<string, object>> attributes, Geometry.Geometry geometry)
            : base(table, attributes, geometry) { }

        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;

        /// <summary>
        /// This marks the feature loaded at once and reads nothing. The runtime instead fetches the
        /// feature's full set of attributes from its table's source.
        /// </summary>
        public Task LoadAsync()
        {
            LoadStatus = LoadStatus.Loaded;
            return Task.FromResult(0);
        }

        /// <summary>The stand-in reads no attachment store: a feature has none.</summary>
        public Task<IReadOnlyList<Attachment>> GetAttachmentsAsync()
        {
            return Task.FromResult<IReadOnlyList<Attachment>>(new List<Attachment>());
        }
    }

    public class Attachment
    {
        public string Name { get; internal set; }
        public string ContentType { get; internal set; }
        public long Size { get; internal set; }
        /// <summary>
        /// This always gives a new empty stream, whereas the runtime fetches the bytes stored for
        /// the attachment.
        /// </summary>
        public Task<System.IO.Stream> FetchDataAsync() => Task.FromResult<System.IO.Stream>(new System.IO.MemoryStream());
    }

    public enum SpatialRelationship { Intersects }
    public enum QueryFeatureFields { LoadAll }

    public class QueryParameters
    {
        public Geometry.Geometry Geometry { get; set; }
        public SpatialRelationship SpatialRelationship { get; set; } = SpatialRelationship.Intersects;
        public string WhereClause { get; set; } = "";
        public IList<long> ObjectIds { get; } = new List<long>();
        public bool ReturnGeometry { get; set; } = true;
    }

    public class FeatureQueryResult : IEnumerable<Feature>
    {
        private readonly List<Feature> _features;
        internal FeatureQueryResult(IEnumerable<Feature> features) { _features = features.ToList(); }
        public IEnumerator<Feature> GetEnumerator() => _features.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RelatedQueryParameters
    {
        /// <summary>
        /// The relationship passed in is ignored here; the runtime's parameters keep it as
        /// RelationshipInfo to pick the related table to query.
        /// </summary>
        public RelatedQueryParameters(ArcGISServices.RelationshipInfo relationshipInfo) { }
    }

    public class RelatedFeatureQueryResult : FeatureQueryResult
    {
        internal RelatedFeatureQueryResult(ArcGISFeatureTable relatedTable, IEnumerable<Feature> features) : base(features) { RelatedTable = relatedTable; }
        public ArcGISFeatureTable RelatedTable { get; }
    }
}

namespace Esri.ArcGISRuntime.Data
{
    /// <summary>A tile cache or tile package on disk; the stand-in does not read its tiles.</summary>
    public class TileCache : LoadableBase
    {
        public TileCache(string path)
        {
            Name = System.IO.Path.GetFileNameWithoutExtension(path.TrimEnd('\\', '/'));
        }
        internal string Name { get; }
    }

    /// <summary>A table of features; the stand-in reads no data source, so a query finds no rows.</summary>
    public abstract class FeatureTable : LoadableBase
    {
        public string TableName { get; set; }
        public string DisplayName { get; set; }
        public GeometryType GeometryType { get; protected set; } = GeometryType.Unknown;
        /// <summary>
        /// In this stub the list is internal and nothing fills it, so ObjectIdField finds no OID
        /// field and gives null. The runtime's Fields is public and filled when the table loads.
        /// </summary>
        internal IReadOnlyList<Field> Fields { get; } = new List<Field>();
        public bool IsPopupEnabled { get; set; }
        public Mapping.Popups.PopupDefinition PopupDefinition { get; set; }

        public virtual Feature CreateFeature(IEnumerable<KeyValuePair<string, object>> attributes, Geometry.Geometry geometry)
        {
            return new Feature(this, attributes, geometry);
        }

        public Task<FeatureQueryResult> QueryFeaturesAsync(QueryParameters parameters)
        {
            return Task.FromResult(new FeatureQueryResult(new List<Feature>()));
        }
    }

    public abstract class ArcGISFeatureTable : FeatureTable
    {
        public long ServiceLayerId { get; protected set; } = -1;
        public string ObjectIdField => Fields.FirstOrDefault(f => f.FieldType == FieldType.OID)?.Name;
        public ArcGISServices.ArcGISFeatureLayerInfo LayerInfo { get; protected set; } = new ArcGISServices.ArcGISFeatureLayerInfo();
        public bool HasAttachments => LayerInfo.HasAttachments;

        public override Feature CreateFeature(IEnumerable<KeyValuePair<string, object>> attributes, Geometry.Geometry geometry)
        {
            return new ArcGISFeature(this, attributes, geometry);
        }

        public Task<FeatureQueryResult> QueryFeaturesAsync(QueryParameters parameters, QueryFeatureFields queryFeatureFields)
        {
            return QueryFeaturesAsync(parameters);
        }

        /// <summary>
        /// This finds no related rows, whereas the runtime queries the table on the other side of
        /// the relationship and returns one result per related table.
        /// </summary>
        public Task<IReadOnlyList<RelatedFeatureQueryResult>> QueryRelatedFeaturesAsync(ArcGISFeature feature, RelatedQueryParameters parameters)
        {
            return Task.FromResult<IReadOnlyList<RelatedFeatureQueryResult>>(new List<RelatedFeatureQueryResult>());
        }
    }

    /// <summary>A feature service table; the stand-in sends no request, so it loads with no fields or rows.</summary>
    public class ServiceFeatureTable : ArcGISFeatureTable
    {
        public ServiceFeatureTable(Uri uri)
        {
            // A service layer's URL ends with its layer id.
            long id;
            if (uri != null && long.TryParse(uri.AbsolutePath.TrimEnd('/').Split('/').Last(), out id)) ServiceLayerId = id;
        }
    }

    public class GeodatabaseFeatureTable : ArcGISFeatureTable
    {
        public bool UseAdvancedSymbology { get; set; } = true;
    }
}
