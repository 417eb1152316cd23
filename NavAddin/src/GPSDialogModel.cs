/*
 * The GPS window: looks for a serial NMEA receiver through GPSLocationProvider, makes it the data
 * source of the map's location display and shows its readings as they change. Shutting down stops
 * and disposes the provider.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Esri.ArcGISRuntime.Location;

using Extensibility;

namespace NavAddin
{
    /// <summary>
    /// Model of the GPS window. At most one window exists at a time through _current, and the
    /// readings below are copied from the provider on each location change.
    /// </summary>
    public class GPSDialogModel : IWindowContent, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Open and cleared by ShutDown, so the next Open after a shutdown creates a new
        /// window.
        /// </summary>
        private static GPSDialogModel _current;
        /// <summary>
        /// Non-null from the start of a search until it fails or the window shuts down. While it is
        /// set, Open does not start another search.
        /// </summary>
        private GPSLocationProvider _gps;

        private string _sPort = "";
        private string _sStatus = "";
        /// <summary>
        /// Every reading stays NaN, and NumSat stays 0, until the first LocationChanged arrives.
        /// </summary>
        private double _dLatitude = double.NaN;
        private double _dLongitude = double.NaN;
        private double _dVelocity = double.NaN;
        private double _dCourse = double.NaN;
        private double _dPDOP = double.NaN;
        private double _dHDOP = double.NaN;
        private int _iNumSat = 0;

        /// <summary>
        /// Opens the window once and starts the receiver; later calls show the window again, and
        /// search again when no receiver was found.
        /// </summary>
        public static async void Open()
        {
            GPSDialogModel model = _current;
            if (model == null)
            {
                model = new GPSDialogModel();
                _current = model;
                MapApplication.Current.CreateChildWindow("NavAddin", "GPSDialog", model);
            }
            // Shown on every call, so reopening a hidden window brings it back.
            model.ShowWindow?.Invoke(model, new EventArgs());
            if (model._gps != null) return;

            model.Status = "Searching for a GPS receiver...";
            // Assigned before the await, so a second Open during the search returns at the check
            // above instead of starting another provider.
            model._gps = new GPSLocationProvider();
            bool bFound = await model._gps.InitializeAsync();
            if (!bFound)
            {
                // Disposing the provider and clearing the field lets a later Open search again.
                model._gps.Dispose();
                model._gps = null;
                model.Status = "No GPS receiver found.";
                MapApplication.Current.Message("No GPS receiver found.");
                return;
            }
            model.Port = model._gps.SerialPortName;
            model._gps.LocationChanged += model.GPS_LocationChanged;
            var ld = NavViewExt.Current.LocationDisplay;
            // The map's location display now follows this receiver. ShutDown undoes this only
            // while the display still uses this provider.
            ld.DataSource = model._gps;
            ld.IsEnabled = true;
            model.Status = model._gps.Status;
        }

        #region Public Properties

        public string Port { get { return _sPort; } private set { _sPort = value; RaisePropertyChanged(); } }
        public string Status { get { return _sStatus; } private set { _sStatus = value; RaisePropertyChanged(); } }
        public double Latitude { get { return _dLatitude; } private set { _dLatitude = value; RaisePropertyChanged(); } }
        public double Longitude { get { return _dLongitude; } private set { _dLongitude = value; RaisePropertyChanged(); } }
        public double Velocity { get { return _dVelocity; } private set { _dVelocity = value; RaisePropertyChanged(); } }
        public double Course { get { return _dCourse; } private set { _dCourse = value; RaisePropertyChanged(); } }
        public double PDOP { get { return _dPDOP; } private set { _dPDOP = value; RaisePropertyChanged(); } }
        public double HDOP { get { return _dHDOP; } private set { _dHDOP = value; RaisePropertyChanged(); } }
        public int NumSat { get { return _iNumSat; } private set { _iNumSat = value; RaisePropertyChanged(); } }

        #endregion

        #region IWindowContent

        public string Title { get { return "GPS"; } }
        public event EventHandler<EventArgs> ShowWindow;
        public event EventHandler<EventArgs> HideWindow;

        public async void ShutDown()
        {
            // Cleared only while it still points here, so shutting down an older model cannot drop
            // a newer one.
            if (_current == this) _current = null;
            GPSLocationProvider gps = _gps;
            // The field is cleared before the awaited stop, so LocationChanged events that arrive
            // meanwhile are ignored by the null check in GPS_LocationChanged.
            _gps = null;
            if (gps == null) return;
            gps.LocationChanged -= GPS_LocationChanged;
            var ld = NavViewExt.Current.LocationDisplay;
            // Another data source set on the display in the meantime is left alone.
            if (ld.DataSource == gps)
            {
                ld.IsEnabled = false;
                ld.DataSource = null;
            }
            // The provider is stopped before it is disposed.
            await gps.StopAsync();
            gps.Dispose();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The Location argument is not used. All readings come from the provider, and each setter
        /// raises PropertyChanged for the view.
        /// </summary>
        private void GPS_LocationChanged(object sender, Location e)
        {
            GPSLocationProvider gps = _gps;
            if (gps == null) return;
            Status = gps.Status;
            Latitude = gps.Latitude;
            Longitude = gps.Longitude;
            Velocity = gps.Velocity;
            Course = gps.Course;
            PDOP = gps.PDOP;
            HDOP = gps.HDOP;
            NumSat = gps.NumSat;
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }
    }
}
