// Stand-in for the mapping runtime's location types (Esri.ArcGISRuntime.Location and the view's
// LocationDisplay): a data source that is started and stopped, and a display that starts and stops
// the data source it is given. Nothing is drawn, so the locations a source reports are not kept.
using System;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Location
{
    public class Location
    {
        public Location(MapPoint position, double horizontalAccuracy, double velocity, double course, bool isLastKnown)
        {
        }
    }

    public abstract class LocationDataSource
    {
        private bool _bStarted;

        internal async Task StartAsync()
        {
            if (_bStarted) return;
            await OnStartAsync();
            _bStarted = true;
        }

        public async Task StopAsync()
        {
            if (!_bStarted) return;
            await OnStopAsync();
            _bStarted = false;
        }

        protected abstract Task OnStartAsync();
        protected abstract Task OnStopAsync();

        /// <summary>The display draws nothing, so a new location goes nowhere.</summary>
        protected void UpdateLocation(Location location)
        {
        }
    }
}

namespace Esri.ArcGISRuntime.UI
{
    using Esri.ArcGISRuntime.Location;

    /// <summary>Shows the locations of its data source on the view (the stand-in draws nothing).</summary>
    public class LocationDisplay
    {
        private bool _bEnabled;

        public LocationDataSource DataSource { get; set; }

        /// <summary>Enabling starts the data source; disabling stops it.</summary>
        public bool IsEnabled
        {
            get { return _bEnabled; }
            set
            {
                _bEnabled = value;
                if (DataSource == null) return;
                if (value) _ = DataSource.StartAsync();
                else _ = DataSource.StopAsync();
            }
        }
    }
}
