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
