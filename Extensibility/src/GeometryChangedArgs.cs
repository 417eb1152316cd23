/*
 * Event arguments that carry a single ArcGIS geometry, null by default.
 */
using System;
using System.Windows;

namespace Extensibility
{
    public class GeometryChangedArgs : EventArgs
    {
        public Esri.ArcGISRuntime.Geometry.Geometry Geometry = null;

        public GeometryChangedArgs()
        {
        }

    }
}
