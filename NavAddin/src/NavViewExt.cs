/*
 * Links a MapView's navigation to dependency properties in both directions. Setting NavScale or
 * NavExtent from outside starts a view change through the property-changed callbacks. Completed
 * draws and navigations write the view's actual scale, extent and units per pixel back into the
 * same properties, then notify NavModelExt.Current. Each callback compares the incoming value with
 * what the view already shows, so these write-backs do not start another navigation.
 */
namespace NavAddin {
    using System;
    using System.Windows;
    using System.Windows.Interactivity;
    using Esri.ArcGISRuntime.Mapping;
    using Esri.ArcGISRuntime.UI;
    using Esri.ArcGISRuntime.Geometry;
    using Esri.ArcGISRuntime.UI.Controls;

    public class NavViewExt : Behavior<MapView>
    {
        #region Properties and initialization

        /// <summary>
        /// The NaN default stands for no scale yet, and OnNavScaleChanged ignores it.
        /// </summary>
        public static readonly DependencyProperty NavScaleProperty = DependencyProperty.Register(
            "NavScale", typeof(double), typeof(NavViewExt), new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender, OnNavScaleChanged));
        public static readonly DependencyProperty NavExtentProperty = DependencyProperty.Register(
            "NavExtent", typeof(Envelope), typeof(NavViewExt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnNavExtentChanged));
        public static readonly DependencyProperty NavUnitsPerPixelProperty = DependencyProperty.Register(
            "NavUnitsPerPixel", typeof(double), typeof(NavViewExt));

        public static NavViewExt Current { get; private set; }
        public LocationDisplay LocationDisplay
        {
            get
            {
                if (AssociatedObject == null) return null;
                return AssociatedObject.LocationDisplay;
            }
        }


        protected override void OnAttached()
        {
            base.OnAttached();
            Current = this;

            // Attach event handler
            AssociatedObject.DrawStatusChanged += AssociatedObject_DrawStatusChanged;
            AssociatedObject.NavigationCompleted += AssociatedObject_NavigationCompleted;
        }

        public double NavScale
        {
            get
            {
                return (double)GetValue(NavScaleProperty);
            }
            set
            {
                SetValue(NavScaleProperty, value);
            }
        }
        private static void OnNavScaleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs eventArgs)
        {
            NavViewExt nav = (NavViewExt)obj;
            MapView mv = nav.AssociatedObject;
            if (mv == null) return;
            double d = (double)eventArgs.NewValue;
            // If NaN, nothing has been loaded.
            if (double.IsNaN(d)) return;
            if (d <= 0) return;
            // Ignore it if no change is being made to the value.
            if (d == mv.MapScale) return;
            // Not awaited, so the view is still changing when this callback returns; the view's
            // own events later write the settled scale back.
            mv.SetViewpointScaleAsync(d);
        }

        public Envelope NavExtent
        {
            get
            {
                return (Envelope)GetValue(NavExtentProperty);
            }
            set
            {
                SetValue(NavExtentProperty, value);
            }
        }
        private static void OnNavExtentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs eventArgs)
        {
            NavViewExt nav = (NavViewExt)obj;
            MapView mv = nav.AssociatedObject;
            Envelope env = (Envelope)eventArgs.NewValue;
            if (env == null) return;
            // Without a VisibleArea the extent is dropped, not queued.
            if (mv == null || mv.VisibleArea == null) return;
            Envelope envCurrent = mv.VisibleArea.Extent;
            // The tolerance is one pixel in map units. With UnitsPerPixel 2.5, an extent whose
            // edges each lie within 2.5 units of the visible one counts as already shown.
            double dMargin = mv.UnitsPerPixel;
            if (HistoryHelper.Equals(env, envCurrent, dMargin)) return;
            mv.SetViewpointAsync(new Viewpoint(env));
            return;
        }
        /// <summary>
        /// Written only from the view; setting it from outside has no effect on the map.
        /// </summary>
        public double NavUnitsPerPixel
        {
            get
            {
                return (double)GetValue(NavUnitsPerPixelProperty);
            }
            set
            {
                SetValue(NavUnitsPerPixelProperty, value);
            }
        }

        #endregion
        #region Event handlers

        private void AssociatedObject_DrawStatusChanged(object sender, DrawStatusChangedEventArgs e)
        {
            if (e.Status != DrawStatus.Completed) return;
            // The map view may report this off the UI thread; the dependency properties are set on it.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => AssociatedObject_DrawStatusChanged(sender, e)));
                return;
            }
            double dMapScale = AssociatedObject.MapScale;
            if (double.IsNaN(dMapScale)) return;
            // Draws that finish without a usable scale publish nothing.
            if (dMapScale <= 0) return;
            NavigationCompleted();
        }

        private void AssociatedObject_NavigationCompleted(object sender, EventArgs e)
        {
            NavigationCompleted();
        }

        private void NavigationCompleted()
        {
            if (AssociatedObject.VisibleArea == null) return;
            // These writes pass through the callbacks above with values the view already shows, so
            // the callbacks return without navigating. NavModelExt is told only after all three
            // are updated.
            SetValue(NavScaleProperty, AssociatedObject.MapScale);
            SetValue(NavExtentProperty, AssociatedObject.VisibleArea.Extent);
            SetValue(NavUnitsPerPixelProperty, AssociatedObject.UnitsPerPixel);
            NavModelExt elm = NavModelExt.Current;
            elm.NavigationCompleted();
        }
        #endregion
    }
}
