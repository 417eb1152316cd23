/*
 * Chooses whether identify results are shown as a tree or a flat list.
 */
using System.Collections.Generic;

using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;

namespace QueryAddin
{
    public enum ResultCollectionType
    {
        Tree,
        List
    }
}
