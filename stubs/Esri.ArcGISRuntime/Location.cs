// Stand-in for the mapping runtime's location types (Esri.ArcGISRuntime.Location and the view's
// LocationDisplay): a data source that is started and stopped and reports locations, and a display
// that follows the data source it is given.
using System;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Location
{
    public class Location
    {
        public Location(MapPoint position, double horizontalAccuracy, double velocity, double course, bool isLastKnown)
        {
            Position = position; HorizontalAccuracy = horizontalAccuracy; Velocity = velocity; Course = course; IsLastKnown = isLastKnown;
        }
        public MapPoint Position { get; }
        public double HorizontalAccuracy { get; }
        public double Velocity { get; }
        public double Course { get; }
        public bool IsLastKnown { get; }
    }

    public abstract class LocationDataSource
    {
        public bool IsStarted { get; private set; }
        public event EventHandler<Location> LocationChanged;

        public async Task StartAsync()
        {
            if (IsStarted) return;
            await OnStartAsync();
            IsStarted = true;
        }

        public async Task StopAsync()
        {
            if (!IsStarted) return;
            await OnStopAsync();
            IsStarted = false;
        }

        protected abstract Task OnStartAsync();
        protected abstract Task OnStopAsync();

        protected void UpdateLocation(Location location)
        {
            LocationChanged?.Invoke(this, location);
        }
    }
}

namespace Esri.ArcGISRuntime.UI
{
    using Esri.ArcGISRuntime.Location;

    /// <summary>Shows the locations of its data source on the view (the stand-in keeps the last one).</summary>
    public class LocationDisplay
    {
        private LocationDataSource _source;
        private bool _bEnabled;

        public LocationDataSource DataSource
        {
            get { return _source; }
            set
            {
                if (_source != null) _source.LocationChanged -= Source_LocationChanged;
                _source = value;
                if (_source != null) _source.LocationChanged += Source_LocationChanged;
            }
        }

        public Esri.ArcGISRuntime.Location.Location Location { get; private set; }

        /// <summary>Enabling starts the data source; disabling stops it.</summary>
        public bool IsEnabled
        {
            get { return _bEnabled; }
            set
            {
                _bEnabled = value;
                if (_source == null) return;
                if (value) _ = _source.StartAsync();
                else _ = _source.StopAsync();
            }
        }

        private void Source_LocationChanged(object sender, Esri.ArcGISRuntime.Location.Location e)
        {
            Location = e;
        }
    }
}
