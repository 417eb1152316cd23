/*
 * Holds one matched value with its field name, feature and source layer. LayerName is copied from
 * the layer's DisplayName when the object is built, so the layer must be non-null. HasGeometry is
 * false when the feature or its geometry is missing or empty.
 */
using System;
using Esri.ArcGISRuntime.Data;
namespace QueryAddin
{
    public class FindResult
    {
        public String Value { get; private set; }
        public String LayerName { get; private set; }
        public String FieldName { get; private set; }
        public bool HasGeometry
        {
            get
            {
                if (Feature == null) return false;
                if (Feature.Geometry == null) return false;
                if (Feature.Geometry.IsEmpty) return false;
                return true;
            }
        }
        public Feature Feature { get; private set; }
        public IQueryableLayer Layer { get; private set; }
        public FindResult(string val, string fieldName, Feature feat, IQueryableLayer pLyr)
        {
            Value = val;
            LayerName = pLyr.DisplayName;
            FieldName = fieldName;
            Feature = feat;
            Layer = pLyr;
        }
    }
}
