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
        {
            FieldType = fieldType; Name = name; Alias = alias; Length = length;
        }
        public FieldType FieldType { get; }
        public string Name { get; }
        public string Alias { get; }
        public int Length { get; }
    }
}

namespace Esri.ArcGISRuntime.Data
{
    /// <summary>A tile cache or tile package on disk; the stand-in does not read its tiles.</summary>
    public class TileCache : LoadableBase
    {
        public TileCache(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileNameWithoutExtension(path.TrimEnd('\\', '/'));
        }
        public string Path { get; }
        public string Name { get; }
    }

    /// <summary>A table of features; the stand-in reads no data source, so a table holds the rows added to it.</summary>
    public abstract class FeatureTable : LoadableBase
    {
        public string TableName { get; set; }
        public string DisplayName { get; set; }
        public GeometryType GeometryType { get; protected set; } = GeometryType.Unknown;
        public SpatialReference SpatialReference { get; protected set; }
        public Envelope Extent { get; protected set; }
        public IReadOnlyList<Field> Fields { get; protected set; } = new List<Field>();
        public bool HasGeometry => GeometryType != GeometryType.Unknown;
        public Mapping.FeatureLayer Layer { get; internal set; }
    }

    public abstract class ArcGISFeatureTable : FeatureTable
    {
    }

    /// <summary>A feature service table; the stand-in sends no request, so it loads with no fields or rows.</summary>
    public class ServiceFeatureTable : ArcGISFeatureTable
    {
        public ServiceFeatureTable(Uri uri) { Source = uri; }
        public Uri Source { get; }
    }

    public class GeodatabaseFeatureTable : ArcGISFeatureTable
    {
        public bool UseAdvancedSymbology { get; set; } = true;
    }
}
