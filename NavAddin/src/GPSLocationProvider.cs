/*
 * Finds the first serial port that sends GPRMC sentences and keeps it configured, then polls it
 * every two seconds while the location source is started. Each poll parses an RMC sentence for
 * time, validity, position, speed and course, and a GSA sentence for dilution of precision and
 * satellite count. The parsed values are stored in the public properties, which UpdateLocation
 * turns into a Location for the base data source and for LocationChanged subscribers.
 * InitializeAsync must succeed before OnStartAsync does anything, because the port only exists
 * after a successful probe.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Location;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace NavAddin
{
  internal class GPSLocationProvider : LocationDataSource, IDisposable
  {

    /// <summary>
    /// Serial settings shared by TestPort and IntInitialize, so the probe and the working port use
    /// the same 4800 baud, 8 data bits, no parity, one stop bit that NMEA 0183 receivers send at.
    /// </summary>
    private const int MyBaudRate = 4800;
    private const int MyDataBits = 8;
    private const Parity MyParity = Parity.None;
    private const StopBits MyStopBits = StopBits.One;
    /// <summary>
    /// Bounds every ReadTo call; when it runs out, the read throws and the callers treat that as no
    /// data.
    /// </summary>
    private const int MyReadTimeout = 1000; // milliseconds

    /// <summary>
    /// Stays null until IntInitialize finds a port; start and stop check Initialized and Dispose
    /// checks for null before using it.
    /// </summary>
    private SerialPort _SerialPort;
    public bool Initialized { get; private set; }
    public string SerialPortName { get; private set; }
    public string Status { get; private set; }
    public double Longitude { get; private set; }
    public double Latitude { get; private set; }
    public double Velocity { get; private set; }
    public double Course { get; private set; }
    public double PDOP { get; private set; }
    public double HDOP { get; private set; }
    public int NumSat { get; private set; }

    private SpatialReference _srGeo = SpatialReferences.Wgs84;

    private DispatcherTimer _Timer;

    public GPSLocationProvider()
    {
      // NaN marks that there has been no fix yet; ReadAndProcess compares later readings against
      // these values.
      Initialized = false;
      Longitude = double.NaN;
      Latitude = double.NaN;
      Status = "N/A";

      // The timer starts disabled and belongs to the dispatcher of the thread that builds this
      // object; only OnStartAsync starts it.
      _Timer = new DispatcherTimer();
      _Timer.Interval = TimeSpan.FromSeconds(2);
      _Timer.Tick += _Timer_Tick;
      _Timer.IsEnabled = false;

    }

    public async Task<bool> InitializeAsync()
    {
      if (Initialized) return true;
      // Probing runs on a pool thread because each port's ReadTo can block for up to the read
      // timeout; the result is read from Initialized afterwards.
      Task t = Task.Factory.StartNew(() =>
      {
        this.IntInitialize();
      }
      );
      await t;
      return Initialized;
    }

    public event EventHandler<Location> LocationChanged;

    /// <summary>
    /// If no port was found, starting completes without opening anything or running the timer.
    /// </summary>
    protected override Task OnStartAsync()
    {
      return Task.Factory.StartNew(() =>
      {
        if (Initialized)
        {
          _SerialPort.Open();
          _Timer.Start();
        }
      }
     );
    }
 
    protected override Task OnStopAsync()
    {
      return Task.Factory.StartNew(() =>
      {
        if (Initialized)
        {
          _Timer.Stop();
          _SerialPort.Close();
        }
      }
     );
    }

    public void Dispose()
    {
      // https://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.110).aspx
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Stops the timer, then closes the port before disposing it.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        _Timer.Stop();
        if(_SerialPort != null)
        {
          if (_SerialPort.IsOpen)
            _SerialPort.Close();
          _SerialPort.Dispose();
        }
      }
    }

    private void UpdateLocation()
    {

      // https://gis.stackexchange.com/questions/276576/constructing-a-location-with-the-arcgis-runtime-sdk-for-net
      // For GPS NMEA / serial port data we basically can omit velocity and course, and use new Location constructor:
      // Geometry.Location(Esri.ArcGISRuntime.Geometry.MapPoint, double, double, double, bool)

      //  +position 
      //  +horizontalAccuracy    The accuracy of position (in meter) specified with a 95% confidence level.Set it to 0 if the accuracy is unknown.
      //  +velocity              The velocity correspondent to the position in meters / second.Set it to 0 if the velocity is unknown.
      //  +course                The value of the course relative to the north in degree [0, 360).Set it to NaN if the course is unknown.
      //  +hasSpeed              The boolean that indicates whether the position has velocity information.

      double vel = 0.01;
      // NaN fails the greater-than test, so a missing or zero speed becomes 0.01 m/s.
      if (Velocity > 0)
        vel = Velocity;
      double hAccuracy = 0;
      if (!double.IsNaN(HDOP))
        hAccuracy = HDOP;
      double crs = 0;
      if (!double.IsNaN(Course))
        crs = Course;

      MapPoint pt = new MapPoint(Longitude, Latitude, _srGeo);
      // The flag is true when the point lacks a latitude or longitude, e.g. after an RMC sentence
      // with empty position fields.
      bool bHasSpeed = double.IsNaN(pt.X) || double.IsNaN(pt.Y);
      // Only points with both coordinates are remembered, so _ptLast is always the last complete
      // position.
      if (!bHasSpeed) _ptLast = pt;
      Location loc = new Location(pt, hAccuracy, vel, crs, bHasSpeed);
      bool bUpd = true;
      Location loc1 = loc;
      // Without coordinates, the base source gets the last complete point, or no update at all if
      // none has been seen yet.
      if (bHasSpeed)
      {
        if (_ptLast == null)
          bUpd = false;
        else
          loc1 = new Location(_ptLast, hAccuracy, vel, crs, bHasSpeed);
      }
      if (bUpd) this.UpdateLocation(loc1);

      // Raise event
      if (LocationChanged == null) return;
      // Subscribers get loc, not loc1, so their point can hold NaN coordinates.
      LocationChanged(this,loc);
    }

    // We keep the point of the last valid location (w. position Lon, Lat) in _ptLast variable
    private MapPoint _ptLast;

    private void IntInitialize()
    {
      string sPort = "";
      
      // Get a list of serial port names.
      string[] aPorts = SerialPort.GetPortNames();
      foreach(string s in aPorts)
      {
        if (!TestPort(s)) continue;

        sPort = s;
        break;
      }

      // No port sent GPRMC within its timeout, so Initialized stays false.
      if (sPort == "") return;

      // The probed port was closed again in TestPort; this is a fresh instance with the same
      // settings, opened later by OnStartAsync.
      _SerialPort = new SerialPort(sPort);
      _SerialPort.BaudRate = MyBaudRate;
      _SerialPort.DataBits = MyDataBits;
      _SerialPort.Parity = MyParity;
      _SerialPort.StopBits = MyStopBits;
      _SerialPort.ReadTimeout = MyReadTimeout; // milliseconds
      SerialPortName = sPort;

      Initialized = true;
    }

    private bool TestPort(string sPort)
    {
      bool bSuccess = false;
      SerialPort sp = new SerialPort(sPort);
      sp.BaudRate = MyBaudRate;
      sp.DataBits = MyDataBits;
      sp.Parity = MyParity;
      sp.StopBits = MyStopBits;
      sp.ReadTimeout = MyReadTimeout; // milliseconds

      bool bOpened = false;
      try
      {
        sp.Open();
      }
      catch
      {
        bOpened = true;
      }
      // Any exception from Open or a port that is still not open rejects the port.
      if (bOpened || !sp.IsOpen)
      {
        sp.Close();
        return false;
      }

      // Assume it is a failure prior to all success criteria
      bSuccess = false;
      try
      {
        sp.DiscardInBuffer();
        // Succeeds as soon as the text GPRMC arrives within the read timeout; otherwise ReadTo
        // throws and the port is rejected.
        string sData = sp.ReadTo("GPRMC");

        bSuccess = true;
      }
      catch
      {
        bSuccess = false;
      }

      sp.Close();
      return bSuccess;
    }

    // TIMER _____________________________________________________

    private Task _Poll;

    private void _Timer_Tick(object sender, EventArgs e)
    {
      // Serial reads block, so each tick hands the work to a pool thread; UpdateLocation and
      // LocationChanged therefore run off the dispatcher thread. A tick that comes while the last
      // poll still reads is skipped, so only one thread reads the port.
      if (_Poll != null && !_Poll.IsCompleted) return;
      _Poll = Task.Factory.StartNew(() =>
      {
      this.ReadAndProcess();
      }
    );
    }
    /// <summary>
    /// NaN never equals NaN, so when the position stays invalid the early return never fires and a
    /// GSA sentence is read and an update is sent on every tick.
    /// </summary>
    private void ReadAndProcess()
    {
      // save data for future compairson
      double nLonBak = Longitude;
      double nLatBak = Latitude;

      string sRMC = GetSentence("GPRMC");

      // If we don't have RMC to read - return
      if (sRMC == "")
        return;

      // Parse RMC
      ParseGPRMC(sRMC);

      // if No new position is available further processing is not "meaningful"
      if (Longitude == nLonBak && Latitude == nLatBak)
        return;

      // Parse GSA
      string sGSA = GetSentence("GPGSA");
      // The GSA sentence is read after the RMC one because the buffer is discarded inside each
      // GetSentence call.
      ParseGPGSA(sGSA);

      // Notify other processes that updated position is available
      UpdateLocation();

    }
    private string GetSentence(string sPrefix)
    {
        string sData = "";
        try
        {
          // Discarding first ensures the sentence is read from data that arrives after this call
          // rather than from older buffered data.
          _SerialPort.DiscardInBuffer();
          // Skip to the requested sentence, then read the rest of it up to the next $
          sData = _SerialPort.ReadTo(sPrefix);
          // Reads up to the next sentence start, so for the sample in ParseGPRMC the result is
          // "$GPRMC,123519,A,...,W*6A" plus the line ending.
          sData = _SerialPort.ReadTo("$");
          sData = "$" + sPrefix + sData;
        }
        catch
        {
          sData = "";
        }
        return sData;
  }
    private void ParseGPRMC(string sGPRMC)
    {
      // Initialize Values, which are not updated, if data is invalid
      // otherwise we might have last valid data mixed with newer undefined values
      Latitude = double.NaN;
      // Every field is reset first, so a field that fails to parse stays NaN instead of keeping
      // the previous reading.
      Longitude = double.NaN;
      Velocity = double.NaN;
      Course = double.NaN;

      // Expects at least nine fields; an empty string has one field and indexing it throws. The
      // time field is empty until the receiver has a fix.
      string[] asStr = sGPRMC.Split(',');

      // ----- Time
      string sT = asStr[1];
      string sTime = "";
      if (sT.Length >= 6)
        sTime = sT.Substring(0, 2) + ":" + sT.Substring(2, 2) + ":" + sT.Substring(4, 2);
      // ----- Validity
      sT = asStr[2];
      // Validity:
      // A = Valid position
      // V = NAV receiver Warning
      // consider anything but A as Warning
      if (sT == "A")
        sTime += "; Valid";
      else
        sTime += "; Warning";
      Status = sTime;

      // https://en.wikibooks.org/wiki/NMEA_0183#Latitude_and_Longitude
      double nVal = 0;
      double nD = 0;
      double nM = 0;
      // ----- Latitude
      sT = asStr[3];
      if (double.TryParse(sT, NumberStyles.Float, CultureInfo.InvariantCulture, out nVal))
      {
        // ddmm.mmm becomes degrees: 4807.038 gives floor(48.07038) = 48 degrees and 7.038 minutes,
        // so 48 + 7.038/60 = 48.1173.
        nD = Math.Floor(nVal / 100.0);
        nM = nVal - 100 * nD;
        Latitude = nD + nM / 60;

        // ----- Latitude Hemisphere
        sT = asStr[4];
        if (sT == "S")
          Latitude = -Latitude;
      }

      // ----- Longitude
      sT = asStr[5];
      if (double.TryParse(sT, NumberStyles.Float, CultureInfo.InvariantCulture, out nVal))
      {
        nD = Math.Floor(nVal / 100.0);
        nM = nVal - 100 * nD;
        Longitude = nD + nM / 60;

        // ----- Longitude Hemisphere
        sT = asStr[6];
        if (sT == "W")
          Longitude = -Longitude;
      }

      // ----- Velocity
      sT = asStr[7];
      // Knots become metres per second: 22.4 knots is 22.4 × 1852 m / 3600 s ≈ 11.52 m/s.
      if (double.TryParse(sT, NumberStyles.Float, CultureInfo.InvariantCulture, out nVal))
        Velocity = LinearUnits.NauticalMiles.ToMeters(nVal) / 3600.0;

      // ----- Course Angle
      sT = asStr[8];
      // The track angle is stored unchanged in degrees; when it is missing the value stays NaN and
      // UpdateLocation sends 0 instead.
      if (double.TryParse(sT, NumberStyles.Float, CultureInfo.InvariantCulture, out nVal))
        Course = nVal;


/* https://www.gpsinformation.org/dale/nmea.htm#RMC
 * RMC - NMEA has its own version of essential gps pvt (position, velocity, time) data.
 * It is called RMC, The Recommended Minimum, which will look similar to:
 * $GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A
 * Where: RMC Recommended Minimum sentence C 
 *
 * 123519 Fix taken at 12:35:19 UTC
 *
 * A Status A=active or V=Void.
 * 
 * 4807.038,N Latitude 48 deg 07.038' N
 * 
 * 01131.000,E Longitude 11 deg 31.000' E 
 * 
 * 022.4 Speed over the ground in knots 
 * 
 * 084.4 Track angle in degrees True 
 * 
 * 230394 Date - 23rd of March 1994 
 * 
 * 003.1,W Magnetic Variation *6A The checksum data, always begins with *
 */
    }
    private void ParseGPGSA(string sGPGSA)
    {
    
      // Initialize (to None and Zero), which will not be updated, if data is invalid
      PDOP = double.NaN;
      // A sentence with fewer than seventeen fields, such as the empty one of a read that timed
      // out, leaves these values unset.
      HDOP = double.NaN;
      NumSat = 0;

      // $GPGSA,A,3,07,20,13,11,22,08,15,24,26,,,,2.0,1.0,1.8*3C<CR><LF>
      string[] asStr = sGPGSA.Split(',');
      if (asStr.Length < 17) return;

      // Fix - field 15 - PDOP
      if (double.TryParse(asStr[15], NumberStyles.Float, CultureInfo.InvariantCulture, out double PDOpFix))
        PDOP = PDOpFix;

      // Fix - field 16 - HDOP
      if (double.TryParse(asStr[16], NumberStyles.Float, CultureInfo.InvariantCulture, out double HDOpFix))
        HDOP = HDOpFix;

      // Sattelites - fileds 3 - 14 - NumSat
      for (int i = 3; i < 15; i++)
      {
        // For the sample sentence, fields 3 to 11 hold satellite ids and field 12 is empty, so
        // counting stops with NumSat = 9, PDOP = 2.0 and HDOP = 1.0.
        string sSat = asStr[i];
        if (string.IsNullOrEmpty(sSat))
          return;

        NumSat++;
      }
    }
  }

}
