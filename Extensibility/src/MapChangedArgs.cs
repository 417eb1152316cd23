using System;
using Esri.ArcGISRuntime.Mapping;

namespace Extensibility
{
    // Event arguments carrying the newly set Map
    public class MapChangedArgs : EventArgs
    {
        public Map Map;
    }
}
