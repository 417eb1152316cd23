using System;
using Esri.ArcGISRuntime.UI.Controls;
using System.Collections.Generic;
using Esri.ArcGISRuntime.Geometry;
using System.Windows.Interactivity;
using System.Windows.Input;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.Mapping;
using System.Windows;
using System.Threading.Tasks;

namespace Extensibility
{
    // This class extends the ArcGIS runtime MapView to support a small set of generic editing functions
    // It can be used in view model or view filling a MapView control.  It virtualizes the SketchEditor control to provide a mechanism to create new geometry
    public class AppViewExt : Behavior<MapView>

    {
        // Singleton
        private static AppViewExt _current;

        public static AppViewExt Current
        {
            get
            {
                if (_current == null) _current = new AppViewExt();
                return _current;
            }
        }

        private bool _bInitialized = false;
        public bool Initialized
        {
            get { return _bInitialized; }
        }

        // Map
        public Map Map { get; private set; }
        public BackgroundGrid MapBackground
        {
            get
            {
                if (!_bInitialized) return null;
                return _mv.BackgroundGrid;
            }
            set
            {
                if (!_bInitialized) return;
                _mv.BackgroundGrid = value;
                if (MapBackgroundChanged == null) return;
                MapBackgroundChanged.Invoke(this, new EventArgs());
            }
        }

        public MapViewInteractionOptions InteractionOptions
        {
            get { return _mv.InteractionOptions; }
            set { _mv.InteractionOptions = value; }
        }

        // Here is the UI/SketchEditor that really does the work, hidden from the world
        private MapView _mv;
        private SketchEditor _ed;
        private SketchEditConfiguration _edConfig;

        // Tool registry
        private Dictionary<string, IMapTool> _Tools = new Dictionary<string, IMapTool>();
        private ToolConfiguration _tcDefault = null;
        private ToolConfiguration _tcCurrent = null;
        
        // Current tool
        private IMapTool _pCurrentTool = null;

        // Event signifying that a new Map has been set
        public event EventHandler<MapChangedArgs> MapChanged;
        public event EventHandler<EventArgs> MapBackgroundChanged;

        private bool _bPointAdded = false;

        #region Behavior Methods

        protected override void OnAttached()
        {
            base.OnAttached();

            _mv = AssociatedObject;
            _ed = _mv.SketchEditor;

            if (ToolConfiguration.RubberBandWorkaround)
            {
                _rb = new RubberBandSketch(_mv);
                _rb.GeometryChanged += Workaround_GeometryChanged;
            }

            // Create a default configuration
            Cursor cz = Cursors.Arrow;
            if (_mv.Cursor != null) cz = _mv.Cursor;

            var zs = new SketchStyle();
            if (_mv.SketchEditor.Style != null)
                zs = _mv.SketchEditor.Style;
            var csec = new SketchEditConfiguration();
            if (_mv.SketchEditor.EditConfiguration != null)
                csec = _mv.SketchEditor.EditConfiguration;
            _tcDefault = new ToolConfiguration
            {
                Cursor = cz,
                SelectionColor = _mv.SelectionProperties.Color,
                SketchStyle = zs,
                EditConfiguration = csec
            };
            _bInitialized = true;
        }

        #endregion

        private AppViewExt()
        {
        }

        private void RaiseMapChanged()
        {
            if (MapChanged == null) return;
            var maa = new MapChangedArgs {Map = Map};
            MapChanged(this, maa);
        }

        // Set the current map in the MapView and note any changes to the MapView
        public async void SetMap(Map MyMap)
        {
            if (!_bInitialized) return;

            MapApplication.Current.Status("Loading map...", true);

            Map = MyMap;
            _mv.Map = MyMap;
            try
            {
                await Map.LoadAsync();
                // Without an initial viewpoint the map view shows the map's full extent.
                if (MyMap.InitialViewpoint != null)
                    await _mv.SetViewpointAsync(MyMap.InitialViewpoint);
                RaiseMapChanged();
            }
            catch (Exception ex)
            {
                MapApplication.Current.Error("AppViewExt SetMap:\n" + ex.Message);
            }

            MapApplication.Current.Status("OK", false);
        }

        // Set the MapView cursor
        public void SetMapCursor(Cursor MyCursor)
        {
            if (!_bInitialized) return;

            _mv.Cursor = MyCursor;
        }

        // Get a copy of the default behavior
        public ToolConfiguration GetDefaultConfiguration()
        {
            return _tcDefault.Clone();
        }

        // Register a tool - they come from elsewhere
        public void RegisterTool(IMapTool pTool)
        {
            _Tools[pTool.ID] = pTool;
        }

        // Set the current tool and get going
        public void SetTool(string sID = null)
        {
            if (!_bInitialized) return;
            // Set the configuration - if the new tool is being registered late it may not be found correctly
            if (!SetToolConfig(sID)) return;

#pragma warning disable 4014
            ExecuteTool();
#pragma warning restore 4014
        }

        private bool SetToolConfig(string sID)
        {
            // Cancel - disengage sketch editor
            // Part of the Known Issues workaround for RubberBand
            try
            {
                if (_tcCurrent != null)
                {
                    if (ToolConfiguration.RubberBandWorkaround && _tcCurrent.RubberBand)
                        _rb.Cancel();
                    else
                    if (_ed.CancelCommand.CanExecute(null))
                    {
                        _ed.CancelCommand.Execute(null);
                    }
                }
            }
            catch
            {
            }

            // Deactivate
            if (_pCurrentTool != null) _pCurrentTool.Deactivate();
            _pCurrentTool = null;


            // Collect a configuration from the requested tool
            bool bReturn = true;
            if (string.IsNullOrEmpty(sID)) bReturn = false;
            else if (!_Tools.ContainsKey(sID)) bReturn = false;
            else if (_Tools[sID] == null) bReturn = false;

            ToolConfiguration tc = null;
            if (bReturn)
            {
                IMapTool pT = _Tools[sID];
                tc = pT.Configuration;
                _pCurrentTool = pT;
            }
            if (tc == null) tc = _tcDefault;

            // Activate
            _mv.Cursor = tc.Cursor;
            _edConfig = null;
            if (tc.Editable && tc.EditConfiguration != null)
                _edConfig = tc.EditConfiguration;

            if (tc.RubberBand)
            {
                // Override by the RubberBand requirements
                _edConfig = new SketchEditConfiguration
                {
                    AllowMove = false,
                    AllowRotate = false,
                    AllowVertexEditing = true,
                    RequireSelectionBeforeDrag = false,
                    ResizeMode = SketchResizeMode.None
                };
            }

            _ed.Style = tc.SketchStyle;

            _mv.SelectionProperties.Color = tc.SelectionColor;
            _tcCurrent = tc;
            return bReturn;
        }

        private async Task ExecuteTool()
        {
            _pCurrentTool.Activate();

            // Done unless we need to get geometry
            if (!_tcCurrent.CollectGeometry) return;

            bool bUseWorkaround = ToolConfiguration.RubberBandWorkaround && _tcCurrent.RubberBand;
            bool bInterrupted = false;
            if (_tcCurrent.OneShot)
            {
                // Do once. Triggers the edit process then handles events - events will trigger message requests
                _bPointAdded = false;
                if (!bUseWorkaround)
                    bInterrupted = await GetGeometry();
                else
                    bInterrupted = await GetGeometryWorkaround();
                if (!bInterrupted) SetToolConfig(null);
            }
            else
            {
                // Do repeatedly. Triggers the edit process then handles events - each event will trigger message requests
                while (!bInterrupted)
                {
                    _bPointAdded = false;
                    if (!bUseWorkaround)
                        bInterrupted = await GetGeometry();
                    else
                        bInterrupted = await GetGeometryWorkaround();
                }
            }
        }

        private async Task<bool> GetGeometry()
        {
            // Get the current configuration
            ToolConfiguration tc = _tcCurrent;

            // Intercept geometry where necessary
            if (tc.SingleTapCreatesPoint || tc.RubberBand)
                _mv.GeoViewTapped += MapView_GeoViewTapped;
            if (tc.DoubleTapToFinish || tc.RubberBand)
                _mv.GeoViewDoubleTapped += MapView_GeoViewDoubleTapped;
            if (tc.RubberBand)
                _mv.MouseMove += MapView_MouseMove;
            else
                _ed.GeometryChanged += SketchEditor_GeometryChanged;

            Geometry pGeom = null;
            bool bInterrupted = false;
            try
            {
                if (_edConfig != null)
                    pGeom = await _ed.StartAsync(tc.SketchType, _edConfig);
                else
                    pGeom = await _ed.StartAsync(tc.SketchType, tc.Editable);
            }
            catch (Exception ex)
            {
                // We DID get interrupted somehow...
                if (ex is System.Threading.Tasks.TaskCanceledException)
                {
                    // The task completion source object was canceled through the CancelCommand.
                    // This typically means the user has pressed the ESC key
                    // Here, we know we want to quit because it's escaped
                    // Once-only calls will set a null configuration
                    bInterrupted = true;
                }
                else
                {
                    // Any other failure stops the tool too, so a repeating tool does not restart on it.
                    System.Diagnostics.Debug.Print("SketchEditor ERROR: " + ex.Message);
                    bInterrupted = true;
                }
            }

            // Turn off geometry interceptions where necessary
            if (tc.SingleTapCreatesPoint || tc.RubberBand)
                _mv.GeoViewTapped -= MapView_GeoViewTapped;
            if (tc.DoubleTapToFinish || tc.RubberBand)
                _mv.GeoViewDoubleTapped -= MapView_GeoViewDoubleTapped;
            if (tc.RubberBand)
                _mv.MouseMove -= MapView_MouseMove;
            else
                _ed.GeometryChanged -= SketchEditor_GeometryChanged;

            // Exit if interrupted by ESC or something else
            if (bInterrupted) return true;
            if (pGeom == null) return false;

            // Otherwise, notify completion
            _pCurrentTool.NotifyComplete(CheckPixelTolerance(pGeom));
            return false;
        }

        // Complete the tool before completing geometry, if it makes sense to do so
        public void Complete()
        {
            if (!_bInitialized) return;
            if (_pCurrentTool == null) return;

            // If we have a temp point on top for movement, remove that first
            if (_bPointAdded)
            {
                ICommand cmdP = _ed.UndoCommand;
                if (!cmdP.CanExecute(null)) return;
                cmdP.Execute(null);
            }

            ICommand cmd = _ed.CompleteCommand;
            if (!cmd.CanExecute(null)) return;
            cmd.Execute(null);
        }

        #region Geometry

        private void MapView_GeoViewTapped(object sender, GeoViewInputEventArgs e)
        {
            if (_tcCurrent.SingleTapCreatesPoint)
            {
                _pCurrentTool.NotifyComplete(CheckPixelTolerance(e.Location));
            }
            else
                _bPointAdded = false;
        }

        private void MapView_GeoViewDoubleTapped(object sender, GeoViewInputEventArgs e)
        {
            ICommand cmd = _ed.CompleteCommand;
            if (!cmd.CanExecute(null)) return;
            cmd.Execute(null);
            e.Handled = true;
        }

        private void MapView_MouseMove(object sender, MouseEventArgs e)
        {
            Geometry pG = _ed.Geometry;
            if (pG == null) return;
            if (pG.IsEmpty) return;

            // Mouse movements generate a new point for the _ed
            // Start with the mouse position and convert it to a point for  
            // geometry for editing
            var pP = _mv.ScreenToLocation(e.GetPosition(_mv));

            // Remove the existing point (overly)
            if (_bPointAdded)
            {
                ICommand cmdC = _ed.UndoCommand;
                if (!cmdC.CanExecute(null)) return;
                cmdC.Execute(null);
            }

            // Add it
            ICommand cmd = _ed.AddCommand;
            if (!cmd.CanExecute(pP)) return;
            cmd.Execute(pP);
            _bPointAdded = true;

            // And fire off a progress message
            _pCurrentTool.NotifyProgress(_ed.Geometry);
        }

        private void SketchEditor_GeometryChanged(object sender, GeometryChangedEventArgs e)
        {
            _pCurrentTool.NotifyProgress(e.NewGeometry);
        }

        #endregion

        #region RubberBand workaround

        private RubberBandSketch _rb = null;
        private async Task<bool> GetGeometryWorkaround()
        {
            // A workaround for a known issue in the Runtime SketchEditor that involves odd shading at the end of edit,
            // this workaround implments a RubberBand-like experience without leaving normal editing paths
            bool bLine = _tcCurrent.SketchType == SketchCreationMode.Polyline || _tcCurrent.SketchType == SketchCreationMode.FreehandLine;
            var symDraw = _tcCurrent.SketchStyle.LineSymbol;
            if (!bLine) symDraw = _tcCurrent.SketchStyle.FillSymbol;
            _rb.IsLine = bLine;
            _rb.DrawSymbol = symDraw;
            _rb.DoubleTapToFinish = true;

            Geometry pGeom;
            try
            {
                // Wait for the sketch graphic
                pGeom = await _rb.Start();

                // This interruption results from a new CommenceTool call
                if (pGeom == null) return true;

                _pCurrentTool.NotifyComplete(CheckPixelTolerance(pGeom));

            }
            catch (Exception ex)
            {
                // We DID get interrupted somehow...
                System.Diagnostics.Debug.Print("RubberBandSketch ERROR: " + ex.Message);
                return true;
            }
            return false;
        }

        private void Workaround_GeometryChanged(object sender, GeometryChangedArgs e)
        {
            _pCurrentTool.NotifyProgress(e.Geometry);
        }

        #endregion

        #region Pixel Tolerance

        private Geometry CheckPixelTolerance(Geometry geom)
        {

            if (!(geom is MapPoint)) return geom;
            // Here, construct a more accurate point (as the geometry would be REALLY close)
            double dTole = _tcCurrent.PointPixelTolerance;
            if (double.IsNaN(dTole)) return geom;
            if (dTole <= 0) return geom;
            double dPixTole = _mv.UnitsPerPixel * dTole;
            var pP = (MapPoint) geom;

            double dXMin = pP.X - dPixTole;
            double dYMin = pP.Y - dPixTole;
            double dXMax = pP.X + dPixTole;
            double dYMax = pP.Y + dPixTole;
            var env = new Envelope(dXMin, dYMin, dXMax, dYMax, pP.SpatialReference);
            return env;
        }

        #endregion
    }
}
