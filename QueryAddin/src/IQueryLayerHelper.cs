/*
 * Contract for gathering, asynchronously, the queryable layers of a map.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Esri.ArcGISRuntime.Mapping;

namespace QueryAddin
{
    public interface IQueryLayerHelper
    {
        Task<List<IQueryableLayer>> GetQueryableLayers(Map map);
    }
}
