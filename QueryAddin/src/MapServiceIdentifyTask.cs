using System.Collections.Generic;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;

namespace QueryAddin
{
    /// <summary>
    /// Contains identify parameters for WebTableLayer features.
    /// </summary>
    public class WebIdentifyParameters
    {
        /// <summary>
        /// Area to identify
        /// </summary>
        public Geometry Geometry;
        
        /// <summary>
        /// Determines how to identify layers.
        /// </summary>
        public WebIdentifyOption Layers;

        /// <summary>
        /// Identifies layers when identify option is specified.
        /// </summary>
        public List<long> LayerIds;

        /// <summary>
        /// Screen pixel tolerance.
        /// </summary>
        public int Tolerance;

        /// <summary>
        /// Extent of displayed map.
        /// </summary>
        public Envelope MapExtent;

        /// <summary>
        /// Extent of displayed map in pixels.
        /// </summary>
        public double DisplayHeight;

        /// <summary>
        /// Extent of displayed map in pixels.
        /// </summary>
        public double DisplayWidth;

        /// <summary>
        /// Resolution of displayed map.
        /// </summary>
        public double DPI = 96;

        /// <summary>
        /// Return identified shape geometry.
        /// </summary>
        public bool ReturnGeometry = true;
    }

    /// <summary>
    /// The set of find options supported by ESRI
    public class WebFindParameters
    {
        public string SearchText;
        public bool Contains;
        public List<string> Fields;
        public List<long> Layers;
        public bool ReturnGeometry = true;
    }

    /// <summary>
    /// The subset of results returned by find
    /// </summary>
    public class WebFindResult
    {
        public Feature Feature;
        public string FoundFieldName;
        public string Value;
    }

}
