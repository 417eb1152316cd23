/*
 * Holds the add-in's map-level state: status text, progress and coordinate visibility, the current
 * map scale, and a table of contents (TOC) built from two layer collections. The XML configuration
 * supplies the Map element and the TOC flags. The Map element is opened when the application
 * raises AppReady, so LoadConfiguration must run before that event fires. Whenever either layer
 * collection changes, the TOC is rebuilt, and the first change can auto-show a child window. The
 * constructor sets the static Current, which is how the command classes reach this instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;

using Xml = System.Xml.Linq;

using Extensibility;

namespace NavAddin
{
    public class MapModelExt : IConfigurable, IStatus, INotifyPropertyChanged, IWindowContent
    {
        /// <summary>
        /// Holds the most recently constructed instance; NavCommands uses it to show or hide the
        /// TOC and to toggle the coordinate display.
        /// </summary>
        public static MapModelExt Current { get; private set; }

        public bool EnableTOC { get; private set; }
        public ObservableCollection<TocDataItem> OperationalLayers { get; private set; }
        public ObservableCollection<TocDataItem> BaseLayers { get; private set; }
        public ObservableCollection<TocDataItem> TOC { get; private set; }

        #region IStatus

        private Xml.XElement _xMap;

        private string _sStatus;
        public string StatusText
        {
            get { return _sStatus; }
            set
            {
                _sStatus = value;
                RaisePropertyChanged("StatusText");
            }
        }

        private Visibility _visCoord = Visibility.Collapsed;
        public Visibility CoordinateVisibility
        {
            get { return _visCoord; }
            set
            {
                _visCoord = value;
                RaisePropertyChanged("CoordinateVisibility");
            }
        }

        private string _sCoord;
        public string CoordinateText
        {
            get { return _sCoord; }
            set
            {
                _sCoord = value;
                RaisePropertyChanged("CoordinateText");
            }
        }

        private Visibility _visProgress = Visibility.Hidden;
        public Visibility ProgressVisibility
        {
            get { return _visProgress; }
            set
            {
                _visProgress = value;
                RaisePropertyChanged("ProgressVisibility");
            }
        }

        public string ViewMapCoordinateText { get { return CoordinateText; } set { CoordinateText = value; } }

        private double _dMapScale;
        /// <summary>
        /// Unlike the other properties here, the setter raises no change notification; it only
        /// stores the scale and, when the TOC is enabled, hands it to every TOC item's
        /// CheckVisibility.
        /// </summary>
        public double ViewMapScale
        {
            get
            {
                return _dMapScale;
            }
            set
            {
                // An unchanged scale returns early, so repeated reports of the same scale do not
                // walk the TOC again.
                if (value == _dMapScale) return;

                _dMapScale = value;
                if (!EnableTOC) return;

                foreach (var dataItem in TOC)
                    dataItem.CheckVisibility(_dMapScale);
            }
        }

        #endregion IStatus

        #region IConfigurable

        /// <summary>
        /// A null or empty string leaves every default in place, and XDocument.Parse throws on
        /// malformed XML.
        /// </summary>
        public void LoadConfiguration(String sConfigData)
        {
            if (string.IsNullOrEmpty(sConfigData)) return;

            Xml.XDocument d = Xml.XDocument.Parse(sConfigData);
            Xml.XElement eConfig = d.Root;

            //map
            this._xMap = eConfig.Element("Map");

            //TOC
            Xml.XElement e = eConfig.Element("EnableTOC");
            // Without an EnableTOC element the TOC stays disabled and the child-window flags keep
            // their false defaults.
            if (e == null) return;
            // The comparison is case-sensitive, so only the exact text "True" enables the TOC;
            // "true" disables it.
            EnableTOC = (e.Value == "True") ? true : false;
            if (!EnableTOC) return;

            // ChildWindowTOC and ShowTOC are read only when the TOC is enabled, so they have no
            // effect otherwise.
            e = eConfig.Element("ChildWindowTOC");
            if (e != null)
                _bUseChildWindow = (e.Value == "True") ? true : false;

            e = eConfig.Element("ShowTOC");
            if (e != null)
                _bAutoShow = (e.Value == "True") ? true : false;
        }

        #endregion IConfigurable

        #region IStatus

        public void Status(string sMsg)
        {
            this.StatusText = sMsg;
        }

        /// <summary>
        /// Hidden, rather than Collapsed, hides the progress indicator while keeping its layout
        /// space, so the status bar does not shift when busy toggles.
        /// </summary>
        public void Status(string sMsg, bool bBusy)
        {
            if (bBusy)
                this.ProgressVisibility = Visibility.Visible;
            else
                this.ProgressVisibility = Visibility.Hidden;

            Status(sMsg);
        }

        /// <summary>
        /// The busy state is cleared and the status set to "OK" before the modal box blocks, so the
        /// bar does not show progress while the user reads the message.
        /// </summary>
        public void Message(String sMsg)
        {
            this.ProgressVisibility = Visibility.Hidden;
            Status("OK", false);

            MessageBox.Show(sMsg,
                MapApplication.Current.ApplicationName,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Mirrors Message but leaves "ERROR" in the status bar and uses the Hand icon.
        /// </summary>
        public void Error(String sErr)
        {
            this.ProgressVisibility = Visibility.Hidden;
            Status("ERROR", false);

            MessageBox.Show(sErr,
                MapApplication.Current.ApplicationName,
                MessageBoxButton.OK,
                MessageBoxImage.Hand);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged

        #region IWindowContent

        public string Title { get { return "TOC"; } }

        public event EventHandler<EventArgs> ShowWindow;

        public event EventHandler<EventArgs> HideWindow;

        public void ShutDown()
        {
        }

        #endregion IWindowContent

        private DateTime _dtTOC = DateTime.MinValue;
        /// <summary>
        /// Taken from ChildWindowTOC; when false, ShowTOC and HideTOC do nothing.
        /// </summary>
        private bool _bUseChildWindow = false;
        /// <summary>
        /// Makes sure CreateChildWindow is called only once, on the first ShowTOC.
        /// </summary>
        private bool _bChildWindowCreated = false;
        private bool _bAutoShow = false;
        /// <summary>
        /// Cleared on the first layer change that auto-shows the TOC, so later changes never reopen
        /// a window the user closed.
        /// </summary>
        private bool _bFirst = true;

        /// <summary>
        /// MapApplication.Current must already exist, because the constructor subscribes to its
        /// AppReady event.
        /// </summary>
        public MapModelExt()
        {
            Current = this;
            EnableTOC = false;

            this.OperationalLayers = new ObservableCollection<TocDataItem>();
            this.OperationalLayers.CollectionChanged += Layers_CollectionChanged;
            this.BaseLayers = new ObservableCollection<TocDataItem>();
            this.BaseLayers.CollectionChanged += Layers_CollectionChanged;

            MapApplication.Current.AppReady += MapApplication_AppReady;

            //initial state
            this.TOC = new ObservableCollection<TocDataItem>();
        }

        public event EventHandler<EventArgs> MapLoaded;
        public void NotifyMapLoaded()
        {
            if (MapLoaded == null) return;
            MapLoaded(this, new EventArgs());
        }

        /// <summary>
        /// The child window is created lazily with this object as its content, and ShowWindow is
        /// then raised for whichever listener has subscribed.
        /// </summary>
        public void ShowTOC()
        {
            if (!this._bUseChildWindow) return;
            if (!this._bChildWindowCreated)
            {
                MapApplication.Current.CreateChildWindow("NavAddin", "TOC", this);
                this._bChildWindowCreated = true;
            }

            if (ShowWindow == null) return;
            ShowWindow(this, new EventArgs());
        }

        /// <summary>
        /// Unlike ShowTOC, this method never creates the window; before the first show it only
        /// raises HideWindow if something is subscribed.
        /// </summary>
        public void HideTOC()
        {
            if (!this._bUseChildWindow) return;
            if (HideWindow == null) return;
            HideWindow(this, new EventArgs());
        }

        private void MapApplication_AppReady(object sender, EventArgs e)
        {
            // When Map is present, its Type attribute selects how the map is opened; a type not
            // listed below opens nothing.
            if (this._xMap != null)
            {
                var mt = this._xMap.Attribute("Type").Value;
                switch (mt)
                {
                    case "SimpleTestMap": MapHelper.OpenSimpleTestMap(); break;
                    case "WebMap": MapHelper.OpenWebMap(this._xMap); break;
                    case "BasicMap": MapHelper.OpenBasicMapAsync(this._xMap); break;
                }
            }
        }

        /// <summary>
        /// Both layer collections share this handler, so any add, remove or move in either one
        /// rebuilds the whole TOC.
        /// </summary>
        private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!EnableTOC) return;
            UpdateTOC();

            if (!this._bUseChildWindow) return;
            if (!this._bAutoShow) return;
            if (!this._bFirst) return;

            this._bFirst = false;
            ShowTOC();
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        /// <summary>
        /// Inserting each item at index 0 reverses the order and puts operational layers above base
        /// layers: base [B1,B2] and operational [O1,O2] give the TOC [O2,O1,B2,B1].
        /// </summary>
        private void UpdateTOC()
        {
            this.TOC.Clear();

            foreach (var item in this.BaseLayers)
                this.TOC.Insert(0, item);
            foreach (var item in this.OperationalLayers)
                this.TOC.Insert(0, item);

            //update Base and Operational layers visibility
            UserSettingsHelper.SetInitialVisibility();
        }
    }
}
