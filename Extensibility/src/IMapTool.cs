using System.Linq;

using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI.Controls;


namespace Extensibility
{
    #region MapTool Implementation

    public interface IMapTool
    {
        string ID { get; }
        ToolConfiguration Configuration { get; }

        void Activate();
        void Deactivate();

        /// <summary>
        /// Notification from Map Tool to its client, of its progress.
        /// </summary>
        /// <param name="g"></param>
        void NotifyProgress(Geometry g);

        /// <summary>
        /// Notification from Map Tool to its client, with the results.
        /// </summary>
        /// <param name="g"></param>
        void NotifyComplete(Geometry g);

        
    }

   #endregion
}
