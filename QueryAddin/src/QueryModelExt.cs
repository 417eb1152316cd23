/*
 * Coordinates the query add-in's shared state. A single instance, exposed as Current, holds the
 * current map's queryable layers, the layer helper and the find and identify engines.
 * LoadConfiguration only stores the configuration text, which is parsed when the application
 * raises AppReady; that builds the layer helper and both engines. Each map change, or change to
 * the map's operational layers, asks the helper for queryable layers, refills the shared list and
 * reinitializes both engines. Spatial reference and scale changes arrive through the two commands,
 * and CanNavigateMap and CanQueryMap tell listeners whether navigation and querying are possible.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Extensibility;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

namespace QueryAddin
{
    public class QueryModelExt : IConfigurable
    {
        public QueryModelExt()
        {
            // Current always points to the most recently constructed instance.
            Current = this;
            QueryableLayers = new List<IQueryableLayer>();
            // These defaults hold when there is no configuration or no Identify element;
            // FinalizeConfiguration may override both.
            ResultCollectionType = ResultCollectionType.Tree;
            QueryRelated = true;
            // Until AppReady runs FinalizeConfiguration, LayerHelper and both engines are null, so
            // GetQueryableLayers returns at once.
            MapApplication.Current.AppReady += MapApplication_AppReady;
            AppViewExt.Current.MapChanged += AppViewExt_MapChanged;
            CommandHelper cmdChanged = new CommandHelper(true);
            cmdChanged.AddExecuteAction(ExecuteSpatialRefChanged, null);
            ViewSpatialRefChangedCommand = cmdChanged;
            cmdChanged = new CommandHelper(true);
            cmdChanged.AddExecuteAction(ExecuteScaleChanged, null);
            ViewScaleChangedCommand = cmdChanged;
        }
        public static QueryModelExt Current { get; private set; }
        public SpatialReference SpatialReference { get; private set; }
        public IQueryLayerHelper LayerHelper { get; private set; }
        public IdentifyEngine IdentifyEngine { get; private set; }
        public FindEngine FindEngine { get; private set; }
        public List<IQueryableLayer> QueryableLayers { get; private set; }
        public ResultCollectionType ResultCollectionType { get; private set; }
        public bool QueryRelated { get; private set; }
        public ICommand ViewSpatialRefChangedCommand { get; private set; }
        public ICommand ViewScaleChangedCommand { get; private set; }

        public event EventHandler<NotifyCanExecuteArgs> CanNavigateMap;
        public event EventHandler<NotifyCanExecuteArgs> CanQueryMap;

        public void LoadConfiguration(string sConfigData)
        {
            // The text is only stored here and is parsed later by FinalizeConfiguration.
            _sConfig = sConfigData;
        }

        public void OpenAttachmentDialog(IdentifyResult idResult)
        {
            IAttachmentDialogModel dataContext;
            // Before configuration, or without an AttachmentDialogModel element, the basic model
            // is used. Otherwise the element's Assembly and ClassName attributes name the type
            // that ConfigHelper creates.
            if (_xAttachmentModel == null)
                dataContext = new BasicAttachmentDialogModel();
            else
                dataContext = ConfigHelper.CreateInstance(
                    _xAttachmentModel.Attribute("Assembly").Value,
                    _xAttachmentModel.Attribute("ClassName").Value, "")
                    as IAttachmentDialogModel;
            dataContext.Initialize(idResult);
            MapApplication.Current.CreateChildWindow("QueryAddin", "AttachmentDialog", dataContext);
        }

        private void MapApplication_AppReady(object sender, EventArgs e)
        {
            FinalizeConfiguration();
        }

        private void AppViewExt_MapChanged(object sender, MapChangedArgs e)
        {
            // Unsubscribing from the previous map stops its layer changes from refreshing the list
            // after it has been replaced.
            if (_map != null)
                _map.OperationalLayers.CollectionChanged -= OperationalLayers_CollectionChanged;
            _map = e.Map;
            _map.OperationalLayers.CollectionChanged += OperationalLayers_CollectionChanged;
            GetQueryableLayers();
        }

        private void OperationalLayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GetQueryableLayers();
        }

        private void ExecuteSpatialRefChanged(object parameter)
        {
            // A parameter that is not a SpatialReference yields null, which is stored and reported
            // as navigation not possible.
            SpatialReference sr = parameter as SpatialReference;
            SpatialReference = sr;
            // The new reference is stored before this check, so it is kept even when nobody
            // listens.
            if (CanNavigateMap == null) return;
            bool bCanExecute = sr != null;
            NotifyCanExecuteArgs args = new NotifyCanExecuteArgs() { CanExecute = bCanExecute };
            CanNavigateMap(this, args);
        }

        private void ExecuteScaleChanged(object parameter)
        {
            // Scale changes that arrive before AppReady are dropped, because FindEngine is still
            // null.
            if (FindEngine != null) FindEngine.ScaleChanged();
        }

        private void FinalizeConfiguration()
        {
            // This is reset first, so a Tree setting without QueryRelated, or an unknown
            // ResultCollection value, keeps related queries on.
            QueryRelated = true;
            if (!String.IsNullOrEmpty(_sConfig))
            {
                XDocument xDoc = XDocument.Parse(_sConfig);
                XElement xRoot = xDoc.Root;
                XElement xNode = xRoot.Element("Identify");
                if (xNode != null)
                {
                    XAttribute xAttr = xNode.Attribute("ResultCollection");
                    if (xAttr != null)
                    {
                        // For example, "List" switches to a list and turns related queries off.
                        // "Tree" with QueryRelated="true" gives false, because only the exact text
                        // True counts.
                        switch (xAttr.Value)
                        {
                            case "List":
                                ResultCollectionType = ResultCollectionType.List;
                                QueryRelated = false;
                                break;
                            case "Tree":
                                xAttr = xNode.Attribute("QueryRelated");
                                if (xAttr != null)
                                    QueryRelated = xAttr.Value == "True";
                                break;
                            default:
                                break;
                        }
                    }

                }
                // Without a QueryLayerHelper element the basic helper is used; otherwise its
                // Assembly and ClassName attributes name the type to create.
                xNode = xRoot.Element("QueryLayerHelper");
                if (xNode == null)
                    LayerHelper = new BasicQueryLayerHelper();
                else
                    LayerHelper = ConfigHelper.CreateInstance(
                        xNode.Attribute("Assembly").Value,
                        xNode.Attribute("ClassName").Value, "")
                        as IQueryLayerHelper;
                _xAttachmentModel = xRoot.Element("AttachmentDialogModel");
            }
            else
                LayerHelper = new BasicQueryLayerHelper();
            // Both branches create the engines after the layer helper.
            FindEngine = new FindEngine();
            IdentifyEngine = new IdentifyEngine();
        }

        private async void GetQueryableLayers()
        {
            if (LayerHelper == null) return;
            List<IQueryableLayer> NewList = await LayerHelper.GetQueryableLayers(_map);
            // Cleared after the wait, so refreshes that overlap do not add their layers twice.
            QueryableLayers.Clear();
            // A null result from the helper leaves the list empty.
            if (NewList != null)
            {
                foreach (IQueryableLayer pLyr in NewList)
                    QueryableLayers.Add(pLyr);
            }
            // The same list instance is passed to both engines on every refresh.
            if (FindEngine != null)
                FindEngine.Initialize(QueryableLayers);
            if (IdentifyEngine != null)
                IdentifyEngine.Initialize(QueryableLayers, ResultCollectionType);
            if (CanQueryMap != null)
            {
                // For example, zero layers sends CanExecute false, and one or more layers sends
                // true.
                NotifyCanExecuteArgs args = new NotifyCanExecuteArgs() { CanExecute = QueryableLayers.Count > 0 };
                CanQueryMap(this, args);
            }
        }

        private string _sConfig;
        private XElement _xAttachmentModel;
        private Map _map;
    }
}
