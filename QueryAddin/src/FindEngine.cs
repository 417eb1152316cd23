/*
 * Turns a set of queryable map layers into the layer and field choices of a search dropdown, then
 * searches the chosen layers for a typed value. Initialize must run first. SetLayerItem picks the
 * search scope and rebuilds the merged field list, which also resets the field choice to all
 * fields, so SetFieldItem should follow it. FindAsync reads that shared selection state. For each
 * layer it builds an SQL where clause joined with OR, runs the query, and then re-checks each
 * returned feature in memory to find which field matched. Results from all layers are gathered
 * into one list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Esri.ArcGISRuntime.Data;

namespace QueryAddin
{
    /// <summary>
    /// Holds the selection and search state between calls, so one instance backs one dropdown pair
    /// and one search at a time.
    /// </summary>
    public class FindEngine
    {
        //Methods
        //The interface consists of:
        //  Initialize: sets the list all queryable layers in the map.
        //  LayerItemList: returns an ObservableCollection of strings containing the list of layers
        //                  as displayed in the addin combo box.
        //  FieldItemList: returns an ObservableCollection of strings containing the list of field names 
        //                  as displayed in the addin combo box. If a selected layer is set, then it 
        //                  returns the field list for the layer, otherwise it returns a merged list 
        //                  of all fields from the layers being searched.
        //  SetLayerItem:  Takes an index (hopefully between 0 and LayerItemCount-1) and sets the selected
        //                  layer. If the index is outside the range, it adjusts it to a valid value.
        //  SetFieldItem:  Takes an index (hopefully between 0 and FieldItemCount-1) and sets the selected
        //                  field. If the index is outside the range, it adjusts it to a valid value.
        //  FindAsync: Find items in the map according to the field selection and return a merged list
        //                  of results from the layers being searched.
        //  ScaleChanged:  When the map scale changes, if the layer setting is set to <Visible layers>, 
        //                  then the field dropdown is repopulated.


        //Member variables
        //Lists
        private List<IQueryableLayer> _Layers = new List<IQueryableLayer>();  //list of all queryable layers
        /// <summary>
        /// The first two entries are pseudo-options, and layer names follow in _Layers order, so
        /// entry k (k &gt;= 2) maps to _Layers[k - 2].
        /// </summary>
        ObservableCollection<string> _LayerItems = new ObservableCollection<string>();  //list of layer items
        /// <summary>
        /// Distinct field aliases from the layers in scope; _iFieldIndex is a position in this
        /// list, not in any single layer's field list.
        /// </summary>
        ObservableCollection<string> _FieldItems = new ObservableCollection<string>();  //list of merged layer layer fields

        //Addin option settings
        private FindOption _findOpt = FindOption.Visible;
        /// <summary>
        /// Position in _LayerItems: 0 means visible layers, 1 means all layers, and anything higher
        /// means one layer.
        /// </summary>
        private int _iLayerIndex;
        /// <summary>
        /// -1 means every field of each layer is searched; otherwise it indexes _FieldItems.
        /// </summary>
        private int _iFieldIndex;
        private const bool UseWebQuery = false;
        /// <summary>
        /// Guards against overlapping searches: a FindAsync call made while another is awaiting
        /// returns null at once.
        /// </summary>
        private bool _bBusy = false;
        /// <summary>
        /// Map image layer ids already searched during the current FindAsync, so each service gets
        /// one service-wide search.
        /// </summary>
        private HashSet<string> _QueriedServices = new HashSet<string>();

        //Search parameters
        private string _sSearchText;
        /// <summary>
        /// True gives a case-insensitive substring match; false gives an exact match.
        /// </summary>
        private bool _bContains;


        //Interface methods
        public void Initialize(List<IQueryableLayer> QueryableLayers)
        {
            // Everything is reset, so Initialize can be called again whenever the layer set
            // changes.
            _Layers.Clear();
            _LayerItems.Clear();
            _FieldItems.Clear();

            foreach (IQueryableLayer lyr in QueryableLayers)
                _Layers.Add(lyr);

            // With no layers both lists stay empty, and the earlier selection fields keep their
            // values.
            if (_Layers.Count == 0) return;

            _LayerItems.Add("<Visible layers>");
            _LayerItems.Add("<All layers>");
            foreach (IQueryableLayer lyr in _Layers)
            {
                _LayerItems.Add(lyr.DisplayName);
            }

            // The default selection is the "<Visible layers>" entry, to match _findOpt.
            _iLayerIndex = 0;
            _findOpt = FindOption.Visible;
            // Fills _FieldItems from the layers visible at the current scale and sets the field
            // choice back to all fields.
            UpdateFieldList();
        }

        public ObservableCollection<string> LayerItemList
        {
            get { return _LayerItems; }
        }

        public ObservableCollection<string> FieldItemList
        {
            get { return _FieldItems; }
        }

        /// <summary>
        /// Clamps the index into the list. For example, Index 7 with 5 items becomes 4, which is
        /// _Layers[2]. If the list is empty the index ends at -1, the Layer option is chosen, and
        /// GetSearchLayers then finds no layer.
        /// </summary>
        public void SetLayerItem(int Index)
        {
            _iLayerIndex = Index;
            if (_iLayerIndex < 0)
                _iLayerIndex = 0;
            if (_iLayerIndex >= _LayerItems.Count)
                _iLayerIndex = _LayerItems.Count - 1;

            switch (_iLayerIndex)
            {
                case 0: _findOpt = FindOption.Visible; break;
                case 1: _findOpt = FindOption.All; break;
                default: _findOpt = FindOption.Layer; break;
            }

            // Changing scope rebuilds the field list, so any earlier field choice is dropped.
            UpdateFieldList();
        }

        /// <summary>
        /// Clamps to the range -1 to count-1, where -1 means all fields. For example, Index 10 with
        /// 3 fields becomes 2. With an empty field list every index becomes -1.
        /// </summary>
        public void SetFieldItem(int Index)
        {
            _iFieldIndex = Index;
            if (_iFieldIndex < -1)
                _iFieldIndex = -1;
            if (_iFieldIndex >= _FieldItems.Count)
                _iFieldIndex = _FieldItems.Count - 1;
        }


        /// <summary>
        /// Returns null when a search is already running. Otherwise it returns a list, possibly
        /// empty, after querying the layers one at a time. Callback gets one progress message per
        /// layer.
        /// </summary>
        public async Task<List<FindResult>> FindAsync(string SearchText, bool Contains, FindStatus callback = null)
        {
            if (_bBusy) return null;
            // The flag is set before the first await, and the finally block clears it even if a
            // layer query throws.
            _bBusy = true;
            try
            {
                _sSearchText = SearchText;
                _bContains = Contains;
                // Search text and mode are kept in fields because BuildQuery, ProcessReturnFeature
                // and FindFromWebLayerAsync read them instead of taking parameters.
                _QueriedServices.Clear();

                List<FindResult> ResultList = new List<FindResult>();

                IQueryLayerHelper pLayerHelper = QueryModelExt.Current.LayerHelper;
                // The layer list is resolved at search time, so the visible-layers option uses the
                // map scale at that moment.
                List<IQueryableLayer> LayerList = GetSearchLayers();

                bool bWeb = false;

                foreach (IQueryableLayer pLyr in LayerList)
                {

                    string sMsg = "Querying " + pLyr.DisplayName + "...";
                    callback?.Invoke(sMsg);
                    Debug.Print(sMsg);
                    List<FindResult> LayerResults = null;

                    // Web layers of a multi-layer scope are searched once per map image service,
                    // covering all of its in-scope sublayers; a single chosen layer always takes
                    // the per-layer path.
                    if (bWeb && pLyr is WebQueryableLayer && _findOpt != FindOption.Layer)
                    {
                        WebQueryableLayer wqLyr = (WebQueryableLayer)pLyr;

                        // A later sublayer of an already searched service is skipped, because the
                        // service-wide search returned its hits too.
                        if (_QueriedServices.Contains(wqLyr.MapImageLayerId)) continue;
                        _QueriedServices.Add(wqLyr.MapImageLayerId);

                        LayerResults = await FindFromWebLayerAsync(wqLyr.MapImageLayerId, LayerList);
                    }
                    else
                        LayerResults = await FindFromLayerAsync(pLyr);

                    // Null means the layer was skipped, for example because it lacks the chosen
                    // field, or its query returned null.
                    if (LayerResults == null) continue;
                    foreach (FindResult result in LayerResults)
                        ResultList.Add(result);
                }

                return ResultList;
            }
            finally
            {
                _bBusy = false;
            }
        }

        /// <summary>
        /// Only the visible-layers scope depends on scale, so the other scopes keep their field
        /// list.
        /// </summary>
        public void ScaleChanged()
        {
            if (_findOpt == FindOption.Visible) UpdateFieldList();
        }

        /// <summary>
        /// A HashSet collects the aliases, so an alias shared by several layers appears once in the
        /// dropdown.
        /// </summary>
        private void UpdateFieldList()
        {
            _FieldItems.Clear();
            // The old index would point into the old list, so the field choice returns to all
            // fields.
            _iFieldIndex = -1;

            var hsFieldList = new HashSet<string>();

            List<IQueryableLayer> LayerList = GetSearchLayers();
            foreach (IQueryableLayer pLyr in LayerList)
            {
                foreach (QueryFieldInfo QInfo in pLyr.Fields)
                    hsFieldList.Add(QInfo.Alias);
            }
            foreach (string item in hsFieldList)
                _FieldItems.Add(item);
        }

        /// <summary>
        /// Returns the layers in the current scope: one layer for the Layer option, every layer for
        /// All, and the scale-visible ones for Visible.
        /// </summary>
        private List<IQueryableLayer> GetSearchLayers()
        {
            List<IQueryableLayer> retval = new List<IQueryableLayer>();

            double dScale;
            bool bVis;

            if (_findOpt == FindOption.Layer)
            {
                // For example, _iLayerIndex 4 gives i = 2, which is _Layers[2].
                int i = _iLayerIndex - 2;       //remove 2 for the <Visible layers> and <All layers> options
                int iLast = _Layers.Count - 1;
                if (i < 0 || i > iLast)
                {
                    string sMsg = "ERROR: FindEngine: index " + i.ToString() + " outside range 0-" + iLast.ToString();
                    Debug.Print(sMsg);
                    return retval;
                }
                else
                    retval.Add(_Layers[i]);
                return  retval;
            }
            else
            {
                // The scale is read from the current map view and is used only by the visibility
                // test.
                dScale = QueryViewExt.Current.MapScale;
                bVis = _findOpt == FindOption.Visible;

                //Scale for visibility
                foreach (IQueryableLayer item in _Layers)
                {
                    if (bVis && !item.IsVisible(dScale)) continue;
                    retval.Add(item);
                }
                return retval;
            }
        }


        /// <summary>
        /// Maps this layer's fields by alias. It searches every field when _iFieldIndex is -1,
        /// otherwise only the chosen alias. It returns null when the layer has no field with that
        /// alias.
        /// </summary>
        private async Task<List<FindResult>> FindFromLayerAsync(IQueryableLayer pLyr)
        {
            Dictionary<string, QueryFieldInfo> FieldInfos = new Dictionary<string, QueryFieldInfo>();
            List<string> FieldNames = new List<string>();
            bool bAllFields = _iFieldIndex == -1;
            foreach (QueryFieldInfo info in pLyr.Fields)
            {
                FieldInfos[info.Alias] = info;
                if (!bAllFields) continue;
                FieldNames.Add(info.Alias);
            }
            if (!bAllFields)       //one field
            {
                string sName = _FieldItems[_iFieldIndex];
                // The merged dropdown list can hold aliases that this particular layer does not
                // have.
                if (!FieldInfos.ContainsKey(sName)) return null;
                QueryFieldInfo info = FieldInfos[sName];
                FieldNames.Add(info.Alias);
            }

            string sWhere = BuildQuery(FieldInfos, FieldNames);
            List<Feature> QueryResults = await pLyr.Query(sWhere, null);
            if (QueryResults == null) return null;

            List<FindResult> FindResults = new List<FindResult>();
            foreach (Feature Feat in QueryResults)
            {
                // The query says only that some field matched, so each feature is re-checked to
                // report which field and value matched.
                FindResult result = ProcessReturnFeature(Feat, FieldInfos, FieldNames, pLyr);
                if (result == null) continue;

                FindResults.Add(result);
            }
            return FindResults;
        }

        /// <summary>
        /// Gathers the in-scope sublayers of one map image service. It makes one service-level find
        /// call for them, keyed by sublayer id. A single sublayer falls back to the ordinary
        /// per-layer query.
        /// </summary>
        private async Task<List<FindResult>> FindFromWebLayerAsync(string sMapLayerId, List<IQueryableLayer> SearchLayers)
        {
            List<long> SublayerList = new List<long>();
            Dictionary<long, WebQueryableLayer> Sublayers = new Dictionary<long, WebQueryableLayer>();

            double dScale = QueryViewExt.Current.MapScale;
            bool bVis = _findOpt == FindOption.Visible;

            //make a list of layers to search
            foreach (IQueryableLayer pLyr in SearchLayers)
            {
                if (!(pLyr is WebQueryableLayer)) continue;
                WebQueryableLayer wqLyr = (WebQueryableLayer)pLyr;
                if (wqLyr.MapImageLayerId != sMapLayerId) continue;

                // The visibility test is repeated here because SearchLayers may have been built
                // for a scope without a scale filter.
                if (bVis) {
                    if (!wqLyr.IsVisible(dScale)) continue;
                }

                SublayerList.Add(wqLyr.SublayerId);
                Sublayers[wqLyr.SublayerId] = wqLyr;
            }
            if (SublayerList.Count == 1) return await FindFromLayerAsync(Sublayers[SublayerList[0]]);

            WebQueryLayerHelper wh = WebQueryLayerHelper.Instances[sMapLayerId];

            WebFindParameters param = new WebFindParameters()
            {
                SearchText = _sSearchText,
                Contains = _bContains,
                Layers = SublayerList
            };
            // The chosen field is passed by its alias from the dropdown list.
            if (_iFieldIndex > -1)      //selected field
            {
                param.Fields = new List<string>();
                param.Fields.Add(FieldItemList[_iFieldIndex]);
            }

            Dictionary<long, List<WebFindResult>> WebResults = 
                        await WebUtilities.Find(wh.ServiceUrl, param);          //Main query here
            if (WebResults == null) return null;

            //Make list of layers that had results
            List<long> SublayerHits = new List<long>();
            foreach (long i in WebResults.Keys)
                SublayerHits.Add(i);
            // Sorting makes the results come out grouped by ascending sublayer id, whatever order
            // the dictionary keys have.
            if (SublayerHits.Count > 1)
                SublayerHits.Sort();

            //Make a list of FindResults to return
            List<FindResult> FindResults = new List<FindResult>();
            foreach (long i in SublayerHits)
            {
                List<WebFindResult> wfResults = WebResults[i];

                IQueryableLayer pLyr = Sublayers[i];
                foreach(WebFindResult wfResult in wfResults)
                {
                    FindResult result = new FindResult(wfResult.Value, wfResult.FoundFieldName, wfResult.Feature, pLyr);
                    FindResults.Add(result);
                }
            }
            return FindResults;
        }


        /// <summary>
        /// Joins one predicate per usable field with OR. For example, text "12" with Contains on, a
        /// text field STREET and an integer field ID gives "lower(STREET) LIKE '%12%' OR ID = 12".
        /// With "Main" the ID field is skipped, because "Main" does not parse as a decimal.
        /// </summary>
        private string BuildQuery(Dictionary<string, QueryFieldInfo> FieldInfos, List<string> FieldNames)
        {
            StringBuilder sbWhere = new StringBuilder();
            bool bFirst = true;

            foreach(string name in FieldNames)
            {
                if (!FieldInfos.ContainsKey(name)) continue;

                QueryFieldInfo fieldInfo = FieldInfos[name];
                FieldType fType = fieldInfo.Type;
                string sField = fieldInfo.Name;
                string sWhere = "";

                switch (fType)
                {
                    case FieldType.Text:
                    case FieldType.Guid:
                    case FieldType.GlobalID:
                        string sF, sV;
                        // An exact match on a Text field compares case as typed. Contains matches,
                        // and all Guid or GlobalID matches, lower-case both sides.
                        if (!_bContains && fType == FieldType.Text)
                        {
                            sF = sField;
                            sV = _sSearchText;
                        }
                        else
                        {
                            sF = "lower(" + sField + ")";
                            sV = _sSearchText.ToLower();
                        }
                        // Doubling quotes keeps the value inside one SQL string literal; for
                        // example, O'Neil becomes O''Neil.
                        sV = sV.Replace("'", "''");
                        if (_bContains)
                            sWhere = sF + " LIKE '%" + sV + "%'";
                        else
                            sWhere = sF + " = '" + sV + "'";
                        break;
                    case FieldType.Date:
                        DateTime dt;
                        // The parsed date is written as yyyy-MM-dd HH:mm:ss, and both sides go
                        // through datetime() so they compare in the same form.
                        if (DateTime.TryParse(_sSearchText, out dt))        //Need to use SQLite dates
                            sWhere = "datetime(" + sField + ") = datetime('" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "')";
                        break;
                    case FieldType.Int16:
                    case FieldType.Int32:
                    case FieldType.Float32:
                    case FieldType.Float64:
                    case FieldType.OID:
                        decimal d;
                        // Parsing uses the current culture, but output uses the invariant culture,
                        // so the SQL always gets '.' as its decimal separator.
                        if (Decimal.TryParse(_sSearchText, out d))
                            sWhere = sField + " = " + d.ToString(CultureInfo.InvariantCulture);
                        break;
                    default:
                        break;
                }

                // Unsupported field types and input that can't be parsed for the field's type add
                // no clause. bFirst puts OR only between clauses.
                if (sWhere == "") continue;

                if (bFirst) bFirst = false;
                else sbWhere.Append(" OR ");
                sbWhere.Append(sWhere);
            }
            string sQuery = sbWhere.ToString();

            return sQuery;
        }

        /// <summary>
        /// Repeats BuildQuery's tests in memory, in FieldNames order, and the first matching field
        /// wins. It returns null when no field matches.
        /// </summary>
        private FindResult ProcessReturnFeature(Feature Feat, Dictionary<string, QueryFieldInfo> FieldInfos, 
                                        List<string> FieldNames, IQueryableLayer pLyr)
        {
            string sFieldFound = "";
            string sValueFound = "";
            FindResult retval = null;

            foreach (string name in FieldNames)
            {
                if (!FieldInfos.ContainsKey(name)) continue;

                QueryFieldInfo fieldInfo = FieldInfos[name];
                FieldType fType = fieldInfo.Type;
                string sField = fieldInfo.Name;

                // Attributes are keyed by the field's real name, not by its alias.
                if (!Feat.Attributes.ContainsKey(sField)) continue;
                object pValue = Feat.Attributes[sField];
                if (pValue == null) continue;

                string sValue = pValue.ToString();

                // With one field the query has already tested only that field, so its value is
                // taken without testing it again.
                if (FieldNames.Count == 1)
                {
                    sFieldFound = sField;
                    sValueFound = sValue;
                    break;
                }

                switch (fType)
                {
                    case FieldType.Text:
                    case FieldType.Guid:
                    case FieldType.GlobalID:
                        string sF, sV;
                        if (!_bContains && fType == FieldType.Text)
                        {
                            sF = sValue;
                            sV = _sSearchText;
                        }
                        else
                        {
                            sF = sValue.ToLower();
                            sV = _sSearchText.ToLower();
                        }
                        // For example, value "Main St" with text "main" in contains mode compares
                        // "main st" with "main" and matches.
                        if (sF == sV || (_bContains && sF.Contains(sV)))
                        {
                            sFieldFound = sField;
                            sValueFound = sValue;
                        }
                        break;
                    case FieldType.Date:
                        DateTime dt;
                        if (DateTime.TryParse(_sSearchText, out dt))
                        {
                            if ((DateTime)pValue == dt)
                            {
                                sFieldFound = sField;
                                sValueFound = sValue;
                            }
                        }
                        break;
                    case FieldType.Int16:
                    case FieldType.Int32:
                    case FieldType.Float32:
                    case FieldType.Float64:
                    case FieldType.OID:
                        decimal d;
                        if (Decimal.TryParse(_sSearchText, out d))
                        {
                            if (Convert.ToDecimal(pValue) == d)
                            {
                                sFieldFound = sField;
                                sValueFound = sValue;
                            }
                        }
                        break;
                    default:
                        break;
                }
                // Stops at the first matching field, so later fields are never reported for this
                // feature.
                if (sFieldFound != "") break;
            }
            if (sFieldFound == "") return retval;

            retval = new FindResult(sValueFound, sFieldFound, Feat, pLyr);
            return retval;
        }

    }
}
