/*
 * Lets the user sketch a polyline or polygon on a MapView by tapping vertices, with a trailing
 * vertex that follows the mouse, and returns the finished geometry. Start runs GetGeometry on a
 * worker task, which copies the public settings into private fields, subscribes the map handlers
 * and waits until _bInterrupt is set by a double tap, Complete or Cancel. The tap, move and
 * double-tap handlers grow or edit a PolylineBuilder or PolygonBuilder and keep one Graphic in the
 * overlay in step with it. After the wait the handlers are removed, the graphic leaves the
 * overlay, and the geometry is returned only when completed with enough points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Input;

using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.Symbology;

using System.Threading.Tasks;

namespace Extensibility
{
  public class RubberBandSketch
  {
    #region Constructors

    public RubberBandSketch(MapView mv)
    {
      _mv = mv;

      #region Initialize Graphic Overlay

      // Reuses the last overlay in the collection and creates one only when the view has none, so
      // the overlay may also hold other graphics.
      int iCount = _mv.GraphicsOverlays.Count;
      if (iCount == 0)
      {
        _go = new GraphicsOverlay();
        _mv.GraphicsOverlays.Add(_go);
      }
      else
        _go = _mv.GraphicsOverlays[iCount - 1];

      #endregion Initialize Graphic Overlay

      IsLine = true;
      DrawSymbol = new SimpleLineSymbol
        {
          Style = SimpleLineSymbolStyle.Solid,
          Color = Color.Black,
          Width = 1
        };
      DoubleTapToFinish = true;
      IsBusy = false;
    }

    private RubberBandSketch()
    {
    }

    #endregion Constructors

    #region Private Fields

    MapView _mv;
    GraphicsOverlay _go;

    bool _bLine;
    Symbol _sym;
    bool _bDoubleTap;
    Graphic _gr;
    PolylineBuilder _line;
    PolygonBuilder _poly;
    bool _bComplete;
    bool _bInterrupt;

    #endregion Private Fields

    #region Public Properties

    public bool IsLine { get; set; }

    public Symbol DrawSymbol { get; set; }

    public bool DoubleTapToFinish { get; set; }

    public bool IsBusy { get; private set; }

    #endregion Public Properties

    #region Events


    /// <summary>
    /// GeometryChanged is raised from OnMouseMove to notify listeners
    /// </summary>
    public event EventHandler<GeometryChangedArgs> GeometryChanged;
    #endregion

    #region Public Methods

    /// <summary>
    /// Start is the main entry point for the RubberBandSketch
    /// </summary>
    /// <returns>On completion, GetGeometry will return the sketched Geometry object</returns>
    public async Task<Geometry> Start()
    {
      // Only one sketch runs per instance at a time; IsBusy is set inside GetGeometry and cleared
      // once the wait ends.
      if (IsBusy) throw new Exception("RubberBandSketch is busy.");

      Geometry geom = await Task.Factory.StartNew<Geometry>(() =>
      {
        return GetGeometry();
      });
      return geom;
    }

		public void Complete()
		{
			if (!IsBusy)
				return;
			// Complete and Cancel both end the wait in GetGeometry; _bComplete decides whether the
			// sketch is returned or discarded as null, and either call is ignored when no sketch
			// is running.
			_bComplete = true;
			_bInterrupt = true;
		}

		public void Cancel()
		{
			if (!IsBusy)
				return;
			_bComplete = false;
			_bInterrupt = true;
		}

		#endregion

		#region Private Methods


		/// <summary>
		/// OnGeometryChanged invokes the GeometryChanged event to notify a listner
		/// of mouse movements (and transient Geometry updates)
		/// </summary>
		private void OnGeometryChanged()
    {
      // Reports the builder's current geometry, including the trailing vertex that follows the
      // mouse.
      if (GeometryChanged == null) return;
      Geometry geom = null;
      if (_bLine)
        geom = _line.ToGeometry();
      else
        geom = _poly.ToGeometry();

      GeometryChangedArgs args = new GeometryChangedArgs { Geometry = geom };
      GeometryChanged(this, args);
    }


    /// <summary>
    /// GetGeometry is the main control block for the RubberBandSketch
    /// </summary>
    /// <returns>A Geometry object, null if not made, or null if too few points made</returns>
    private Geometry GetGeometry()
    {
      // Settings are copied once, so changing IsLine or DrawSymbol during a sketch does not affect
      // it.
      _bLine = IsLine;
      _sym = DrawSymbol;
      _bDoubleTap = DoubleTapToFinish;
      IsBusy = true;
      #region Setup Handlers

      _mv.GeoViewTapped += MapView_GeoViewTapped;
      _mv.GeoViewDoubleTapped += MapView_GeoViewDoubleTapped;
      _mv.MouseMove += MapView_MouseMove;
      // Resetting these each run means a Complete or Cancel from an earlier sketch cannot end this
      // one.
      _gr = null;
      _bComplete = false;
      _bInterrupt = false;

      #endregion Setup Handlers

      #region Draw Lines and Text

      // Blocks this worker thread until a double tap, Complete or Cancel sets _bInterrupt.
      while (!_bInterrupt)
      { }

      #endregion Draw Lines and Text

      #region Cleanup Handlers and Graphics

      _mv.GeoViewTapped -= MapView_GeoViewTapped;
      _mv.GeoViewDoubleTapped -= MapView_GeoViewDoubleTapped;
      _mv.MouseMove -= MapView_MouseMove;
      if (_gr != null)
      {
        try
        {
          // If the sketch graphic is the only one it clears the collection; otherwise only that
          // graphic is removed, leaving other graphics in the overlay. Errors are logged and the
          // geometry is still returned.
          if (_go.Graphics.Count == 1)
            _go.Graphics.Clear();
          else
            _go.Graphics.Remove(_gr);
          _gr = null;
        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine("RubberBandSketch ERROR: " + ex.Message);
        }
      }

      IsBusy = false;

      #endregion Cleanup Handlers and Graphics

      #region Convert Graphics to Geometry and Return for Use

      Geometry geom = null;
      if (_bComplete)
        geom = GetCurrentGeometry();
      // Builders are dropped so the next run starts a new geometry from its first tap.
      _line = null;
      _poly = null;
      if (geom == null) return null;
      if (geom.IsEmpty) return null;
      // The first part needs at least two vertices for a polyline or three for a polygon; a
      // polygon whose first part has two points returns null.
      int iMin = 2;
      if (!_bLine)
        iMin = 3;
      Multipart mp = geom as Multipart;
      ReadOnlyPart part = mp.Parts[0];
      if (part.PointCount < iMin)
        return null;
      return geom;

      #endregion Convert Graphics to Geometry and Return for Use
    }

    private Geometry GetCurrentGeometry()
    {
      Geometry geom = null;
      if (_bLine)
      {
        if (_line != null)
          geom = _line.ToGeometry();
      }
      else
      {
        if (_poly != null)
          geom = _poly.ToGeometry();
      }
      return geom;
    }

    private IList<Part> GetCurrentParts()
    {
      IList<Part> parts = null;
      if (_bLine)
      {
        if (_line != null)
          parts = _line.Parts;
      }
      else
      {
        if (_poly != null)
          parts = _poly.Parts;
      }
      return parts;
    }

    private void AddPoint(MapPoint pt)
    {
      Geometry geom = null;
      if (_bLine)
      {
        if (_line == null)
          _line = new PolylineBuilder(pt.SpatialReference);
        _line.AddPoint(pt);
        geom = _line.ToGeometry();
      }
      else
      {
        if (_poly == null)
          _poly = new PolygonBuilder(pt.SpatialReference);
        _poly.AddPoint(pt);
        geom = _poly.ToGeometry();
      }
      UpdateGraphic();
    }

    private void MovePoint(MapPoint pt)
    {
      // Parts come from the live builder, so editing the first part changes what UpdateGraphic and
      // OnGeometryChanged read.
      IList<Part> parts = GetCurrentParts();
      if (parts == null)
      {
        AddPoint(pt);
      }
      else
      {
        Part part = parts[0];
        int i = part.PointCount;
        // With one vertex the cursor position is appended as a trailing vertex; after that each
        // move replaces the last vertex. Tapping A, then moving to B and then C, gives A,B and
        // then A,C.
        if (i == 1)
        {
          AddPoint(pt);
        }
        else
        {
          part.RemovePoint(i - 1);
          part.AddPoint(pt);
          UpdateGraphic();
        }
      }
    }

    private void UpdateGraphic()
    {
      Geometry geom = GetCurrentGeometry();
      if (geom == null) return;

      // The graphic is created and added to the overlay on the first update; later updates assign
      // the builder's geometry to it.
      if (_gr == null)
      {
        _gr = new Graphic
        {
          Symbol = _sym
        };
        _go.Graphics.Add(_gr);
      }
      else
        _gr.Geometry = geom;
    }


    #endregion Private Methods

    #region Event Handlers

    private void MapView_GeoViewTapped(object sender, Esri.ArcGISRuntime.UI.Controls.GeoViewInputEventArgs e)
    {
      MapPoint pt = e.Location;
      AddPoint(pt);
      e.Handled = true;
    }


    private void MapView_GeoViewDoubleTapped(object sender, Esri.ArcGISRuntime.UI.Controls.GeoViewInputEventArgs e)
    {
      // A double tap before any tap has created the graphic is ignored and does not end the
      // sketch.
      if (_gr == null) return;
      // Remove the last added point before finishing.
      IList<Part> parts = GetCurrentParts();
      Part part = parts[0];
      int i = part.PointCount;
      part.RemovePoint(i - 1);
      e.Handled = true;
      _bComplete = true;
      _bInterrupt = true;
    }

    private void MapView_MouseMove(object sender, MouseEventArgs e)
    {
      // Movement drags the trailing vertex only after the first tap has created the graphic.
      if (_gr == null) return;

      MapPoint pt = _mv.ScreenToLocation(e.GetPosition(_mv));
      MovePoint(pt);
      OnGeometryChanged();  // Notify listner of new Geometry
    }




    #endregion Event Handlers

  }
}
