using System.Collections.Generic;

using Esri.ArcGISRuntime.Data;

namespace QueryAddin
{
    /// <summary>
    /// A field as the query and identify code shows it: its name, alias and type, and the names of
    /// its coded values (from a coded value domain or from subtypes), keyed by code.
    /// </summary>
    public class QueryFieldInfo
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public FieldType Type { get; set; }
        public Dictionary<string, string> CodedValues { get; set; }
    }
}
