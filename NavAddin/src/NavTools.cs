/*
 * Builds three interactive map tools on ToolHelper: zoom in, zoom out and pan. Each tool's execute
 * command is enabled by NavModelExt's CanExecuteNavCommand. Activate and deactivate commands set
 * the matching checked-state property and record the current tool type. When a zoom sketch
 * completes, ToolHelper_ToolComplete turns its geometry into a new ViewExtent on NavModelExt. Pan
 * collects no geometry and has no completion case here.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;

using Extensibility;

namespace NavAddin
{
    public class NavTools : INotifyPropertyChanged
    {
        private enum NavToolType
        { 
            None,
            ZoomIn, ZoomOut, Pan
        };

        private enum NavZoomType
        { 
            ZoomIn, ZoomOut
        };

        public ICommand ZoomInCommand { get; private set; }

        private bool _bZoomInChecked = false;
        public bool ZoomInToolChecked
        {
            get { return _bZoomInChecked; }
            set
            {
                _bZoomInChecked = value;
                RaisePropertyChanged("ZoomInToolChecked");
            }
        }

        public ICommand ZoomOutCommand { get; private set; }

        private bool _bZoomOutChecked = false;
        public bool ZoomOutToolChecked
        {
            get { return _bZoomOutChecked; }
            set
            {
                _bZoomOutChecked = value;
                RaisePropertyChanged("ZoomOutToolChecked");
            }
        }

        public ICommand PanCommand { get; private set; }

        private bool _bPanChecked = false;
        public bool PanToolChecked
        {
            get { return _bPanChecked; }
            set
            {
                _bPanChecked = value;
                RaisePropertyChanged("PanToolChecked");
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private SimpleFillSymbol _sfZoom;
        /// <summary>
        /// Records the active tool so that ToolHelper_ToolComplete knows how to read the sketch; it
        /// is None when no tool is active.
        /// </summary>
        private NavToolType _ToolType = NavToolType.None;

        public NavTools()
        {
            Init();
        }

        /// <summary>
        /// With Pan or None active, the completed geometry is ignored.
        /// </summary>
        private void ToolHelper_ToolComplete(object sender, ToolHelper.NotifyToolArgs e)
        {
            switch (_ToolType)
            { 
                case NavToolType.ZoomIn:
                    NavModelExt.Current.ViewExtent = GetZoomExtent(e.Geometry, NavZoomType.ZoomIn);
                    break;
                case NavToolType.ZoomOut:
                    NavModelExt.Current.ViewExtent = GetZoomExtent(e.Geometry, NavZoomType.ZoomOut);
                    break;
            }

        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        private void Init()
        {
            // If the resource symbol is missing, an outline-only fallback is used: a fill with the
            // Null style and a 1-wide black long-dash-dot border.
            _sfZoom = ResourceHelper.GetFillSymbol("NavAddin", "NavAddin.ZoomToolSymbol");
            if (_sfZoom == null)
            {
                _sfZoom = new SimpleFillSymbol();
                _sfZoom.Style = SimpleFillSymbolStyle.Null;
                SimpleLineSymbol sl = new SimpleLineSymbol();
                sl.Style = SimpleLineSymbolStyle.LongDashDot;
                sl.Width = 1.0;
                sl.Color = System.Drawing.Color.Black;
                _sfZoom.Outline = sl;
            }

            ToolHelper th;

            th = CreateTool(NavToolType.ZoomIn);
            this.ZoomInCommand = th.ExecuteCommand;

            th = CreateTool(NavToolType.ZoomOut);
            this.ZoomOutCommand = th.ExecuteCommand;

            th = CreateTool(NavToolType.Pan);
            this.PanCommand = th.ExecuteCommand;
        }

        private void ExecuteActivate(object parameter)
        {
            // The parameter is the NavToolType bound to this tool in CreateTool.
            _ToolType = (NavToolType)parameter;
            switch (_ToolType)
            { 
                case NavToolType.ZoomIn:
                    this.ZoomInToolChecked = true;
                    break;
                case NavToolType.ZoomOut:
                    this.ZoomOutToolChecked = true;
                    break;
                case NavToolType.Pan:
                    this.PanToolChecked = true;
                    break;
            }
        }

        private void ExecuteDeactivate(object parameter)
        {
            NavToolType tt = (NavToolType)parameter;
            switch (tt)
            { 
                case NavToolType.ZoomIn:
                    this.ZoomInToolChecked = false;
                    break;
                case NavToolType.ZoomOut:
                    this.ZoomOutToolChecked = false;
                    break;
                case NavToolType.Pan:
                    this.PanToolChecked = false;
                    break;
            }
            // Clearing the type means a completion arriving after deactivation changes nothing.
            _ToolType = NavToolType.None;
        }

        private ToolHelper CreateTool(NavToolType tt)
        {
            ToolHelper th = new ToolHelper(false, null, null);
            th.ExecuteCommand.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            th.ActivateCommand.AddExecuteAction(ExecuteActivate, tt);
            th.DeactivateCommand.AddExecuteAction(ExecuteDeactivate, tt);

            switch (tt)
            { 
                case NavToolType.ZoomIn:
                    th.SetCursor("NavAddin", "Images/ZoomIn.cur");
                    break;
                case NavToolType.ZoomOut:
                    th.SetCursor("NavAddin", "Images/ZoomOut.cur");
                    break;
                case NavToolType.Pan:
                    th.SetCursor("NavAddin", "Images/Pan.cur");
                    break;
            }

            th.ToolComplete += ToolHelper_ToolComplete;

            ToolConfiguration tc = th.Configuration;

            // Pan only receives activation and the cursor; geometry collection is turned off, so
            // it never produces a zoom geometry.
            if (tt == NavToolType.Pan)
            {
                tc.CollectGeometry = false;
                return th;
            }

            tc.SketchType = SketchCreationMode.Rectangle;
            tc.Editable = false;
            // A single tap yields a MapPoint instead of a rectangle, which GetZoomExtent handles
            // by recentring the view.
            tc.SingleTapCreatesPoint = true;

            tc.SketchStyle.FillSymbol = _sfZoom;
            // The line and vertex symbols are cleared so that only the fill symbol's outline draws
            // the drag box.
            tc.SketchStyle.LineSymbol = null;
            tc.SketchStyle.MidVertexSymbol = null;
            tc.SketchStyle.VertexSymbol = null;

            return th;
        }

        /// <summary>
        /// Zoom in returns the drawn box itself; a tapped point is passed on to the overload below.
        /// </summary>
        private Envelope GetZoomExtent(Geometry g, NavZoomType zt)
        {
            if (g is MapPoint)
                return GetZoomExtent((g as MapPoint), zt);

            Envelope e = g.Extent;

            if (zt == NavZoomType.ZoomIn)
                return e;

            Envelope eVE = NavModelExt.Current.ViewExtent;
            SpatialReference sr = eVE.SpatialReference;

            MapPoint ptC = e.GetCenter();
            // Zoom out scales the view so that the current view fits into the drawn box: the new
            // width is the view width squared over the box width, and dw is half of that. A
            // 1000-wide view with a 250-wide box gives 4000, a factor of four, centred on the box.
            double dw = ( ( eVE.Width * eVE.Width ) / e.Width ) / 2.0;
            double dh = ( ( eVE.Height * eVE.Height ) / e.Height ) / 2.0;

            // The result takes the current view's spatial reference.
            Envelope eZoom = new Envelope(ptC.X - dw, ptC.Y - dh, ptC.X + dw, ptC.Y + dh, sr);

            return eZoom;
        }

        /// <summary>
        /// Keeps the size of the current view, moves its centre to the tapped point, then halves or
        /// doubles the width and height: a 1000 by 800 view becomes 500 by 400 when zooming in and
        /// 2000 by 1600 when zooming out.
        /// </summary>
        private Envelope GetZoomExtent(MapPoint ptZ, NavZoomType zt)
        {
            Envelope e = NavModelExt.Current.ViewExtent;

            EnvelopeBuilder eb = new EnvelopeBuilder(e); //in map spatial reference
            eb.CenterAt(ptZ);

            if (zt == NavZoomType.ZoomIn)
                eb.Expand(0.5);
            else
                eb.Expand(2.0);

            return eb.ToGeometry();
        }
    }
}
