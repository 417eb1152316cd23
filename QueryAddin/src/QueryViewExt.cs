/*
 * A WPF behavior attached to a MapView that exposes map extent, scale and size, identify, flashing
 * and graphics drawing to the rest of the add-in. OnAttached publishes the instance through
 * Current and adds a private graphics overlay, which the collection-changed handler keeps last in
 * the collection. It also creates the flash and graphic helpers that draw on that overlay. Spatial
 * reference changes and real scale changes after navigation are forwarded to bindable commands.
 * Before attachment, the properties return null or NaN, and Flash and ProcessGraphic do nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Data;
namespace QueryAddin
{
    public class QueryViewExt : Behavior<MapView>
    {
        #region Stuff for Commanding

        #region Properties
        /// <summary>
        /// Set in OnAttached; if several instances are attached, the last one wins. It stays null
        /// until an instance is attached.
        /// </summary>
        public static QueryViewExt Current { get; private set; }
        public Envelope MapExtent
        {
            get
            {
                if (AssociatedObject == null) return null;
                return AssociatedObject.VisibleArea.Extent;
            }
        }
        public double MapScale
        {
            get
            {
                if (AssociatedObject == null) return Double.NaN;
                return AssociatedObject.MapScale;
            }
        }
        public Size DisplaySize
        {
            get
            {
                // Returns a NaN size, not zero, when detached, so callers can tell that there is
                // no view from a collapsed one.
                if (AssociatedObject == null) return new Size(Double.NaN, Double.NaN);
                return new Size(AssociatedObject.ActualWidth, AssociatedObject.ActualHeight);
            }
        }
        #endregion

        #region Attaching/Detaching
        /// <summary>
        /// The own overlay is added before CollectionChanged is subscribed, so its own addition
        /// does not trigger the reordering handler. Both helpers share this overlay.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            Current = this;

            AssociatedObject.SpatialReferenceChanged += AssociatedObject_SpatialReferenceChanged;
            AssociatedObject.NavigationCompleted += AssociatedObject_NavigationCompleted;

            _ov = new GraphicsOverlay();
            // A fresh GUID gives the overlay an Id that the CollectionChanged handler can use to
            // find it.
            _ov.Id = Guid.NewGuid().ToString();
            GraphicsOverlayCollection col = AssociatedObject.GraphicsOverlays;
            col.Add(_ov);
            col.CollectionChanged += GraphicsOverlay_CollectionChanged;

            _fh = new FlashHelper(AssociatedObject, _ov, 1000);
            _gh = new GraphicHelper(AssociatedObject, _ov);
        }
        #endregion

        #region Commands
        #region QuerySpatialRefChanged
        /// <summary>
        /// A dependency property, so the command can be bound in XAML; it receives the new
        /// SpatialReference as its parameter.
        /// </summary>
        public static readonly DependencyProperty QuerySpatialRefChangedCommandProperty = DependencyProperty.Register("QuerySpatialRefChangedCommand", typeof(ICommand), typeof(QueryViewExt));
        public ICommand QuerySpatialRefChangedCommand
        {
            get { return (ICommand)GetValue(QuerySpatialRefChangedCommandProperty); }
            set { SetValue(QuerySpatialRefChangedCommandProperty, value); }
        }
        #endregion

        #region QueryScaleChanged
        /// <summary>
        /// A bindable command that receives the new map scale as a double.
        /// </summary>
        public static readonly DependencyProperty QueryScaleChangedCommandProperty = DependencyProperty.Register("QueryScaleChangedCommand", typeof(ICommand), typeof(QueryViewExt));
        public ICommand QueryScaleChangedCommand
        {
            get { return (ICommand)GetValue(QueryScaleChangedCommandProperty); }
            set { SetValue(QueryScaleChangedCommandProperty, value); }
        }
        #endregion
        #endregion

        #endregion

        /// <summary>
        /// Executes the Identify tool on the map using either the visible, the topmost or all layers
        /// </summary>
        public async Task<List<IdentifyLayerResult>> Identify(MapPoint pt, IdentifyOption opt)
        {
            return await DoIdentify(pt, opt);
        }
        /// <summary>
        /// Flashes a graphic on the map
        /// </summary>
        public void Flash(FlashParameters fp)
        {
            if (_fh == null) return;

            _fh.Flash(fp);
        }
        public void ProcessGraphic(GraphicParameters gp)
        {
            if (_gh == null) return;

            _gh.ProcessRequest(gp);
        }

        private GraphicsOverlay _ov;

        private FlashHelper _fh;
        private GraphicHelper _gh;
        /// <summary>
        /// Starts as NaN, and NaN never equals a scale, so the first valid scale after attachment
        /// always fires the command.
        /// </summary>
        private double _dCurrentScale = Double.NaN;

        /// <summary>
        /// Puts the Graphics Overlay above all others in case they add more overlays
        /// </summary>
        private void GraphicsOverlay_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GraphicsOverlayCollection col = AssociatedObject.GraphicsOverlays;
            int iCount = col.Count;
            int iIndex = -1;
            for (int i = 0; i < iCount; i++)
            {
                GraphicsOverlay ov = col[i];
                if (ov.Id != _ov.Id) continue;

                iIndex = i;
                break;
            }
            // Nothing happens if the overlay has been removed from the collection.
            if (iIndex < 0) return;
            if (iIndex == (iCount - 1)) return;

            col.Move(iIndex, iCount - 1);
        }
        private void AssociatedObject_SpatialReferenceChanged(object sender, EventArgs e)
        {
            SpatialReference sr = AssociatedObject.SpatialReference;
            if (QuerySpatialRefChangedCommand == null) return;
            if (!QuerySpatialRefChangedCommand.CanExecute(sr)) return;

            QuerySpatialRefChangedCommand.Execute(sr);
        }
        private void AssociatedObject_NavigationCompleted(object sender, EventArgs e)
        {
            double dScale = AssociatedObject.MapScale;
            // NaN, non-positive and unchanged scales are ignored, so pans that keep the scale do
            // not fire the command.
            if (Double.IsNaN(dScale)) return;
            if (dScale <= 0) return;
            if (dScale == _dCurrentScale) return;
            _dCurrentScale = dScale;

            if (QueryScaleChangedCommand == null) return;
            if (!QueryScaleChangedCommand.CanExecute(dScale)) return;

            QueryScaleChangedCommand.Execute(dScale);
        }
        private async Task <List<IdentifyLayerResult>> DoIdentify(MapPoint ptLocation, IdentifyOption opt)
        {
            // 6 pixels of tolerance and at most 50 results per layer.
            double dPixelTol = 6;
            long iMaxRecs = 50;
            // Any option except All skips hidden layers and layers out of scale range. Topmost
            // also stops after the first layer that returns hits.
            bool bVis = opt != IdentifyOption.All;
            bool bTopmost = opt == IdentifyOption.Topmost;

            Point ptScreen = AssociatedObject.LocationToScreen(ptLocation);
            double dScale = AssociatedObject.MapScale;

            List<IdentifyLayerResult> Results = new List<IdentifyLayerResult>();

            LayerCollection Layers = AssociatedObject.Map.OperationalLayers;
            int iCount = Layers.Count;
            // Layers are checked from last to first, so Topmost favours the last layer in the
            // collection.
            for (int i = iCount - 1; i > -1; i--)
            {
                Layer lyr = Layers[i];
                if (bVis)
                {
                    if (!lyr.IsVisible) continue;
                    if (!lyr.IsVisibleAtScale(dScale)) continue;
                }
                // The false argument requests geo-elements rather than popups only.
                IdentifyLayerResult result = await AssociatedObject.IdentifyLayerAsync(lyr, ptScreen, dPixelTol, false, iMaxRecs);
                if (result == null) continue;
                // Empty results are skipped, so Topmost stops at the first layer with hits, not
                // simply at the first visible layer.
                if (result.GeoElements.Count == 0 && result.SublayerResults.Count == 0) continue;

                Results.Add(result);

                if (bTopmost) break;
            }

            return Results;
        }
    }
}
