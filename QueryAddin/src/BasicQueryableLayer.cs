/*
 * Wraps a feature layer or a standalone ArcGIS feature table as an IQueryableLayer. The static
 * factories load the layer or table and return null if loading fails. They then copy its name, id,
 * popup settings, field infos, display field and attachment flag into the protected fields.
 * Because the constructor is protected, instances come from these factories or from subclasses.
 * Each interface member forwards to a protected virtual method that passes the table or feature to
 * BasicQueryLayerHelper, so a subclass can replace any query or the visibility test.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Mapping.Popups;

namespace QueryAddin
{
    /// <summary>
    /// The local queryable layer: a feature layer, or a table of the map, queried through its
    /// feature table with BasicQueryLayerHelper's static helpers.
    /// </summary>
    public class BasicQueryableLayer : IQueryableLayer
    {
        /// <summary>
        /// Null when a table is wrapped without a layer, which makes CheckVisibility return false.
        /// </summary>
        protected ILayerContent _pLyr;
        protected ArcGISFeatureTable _fTab;
        protected string _sName;
        protected string _sID;
        protected List<QueryFieldInfo> _Fields;
        protected string _sDisplayField;
        protected PopupDefinition _PopupDefinition;
        /// <summary>
        /// IsPopupEnabled also needs _PopupDefinition to be set.
        /// </summary>
        protected bool _bPopupEnabled = false;

        protected BasicQueryableLayer()
        {
        }

        /// <summary>
        /// Null when the layer cannot be queried: it does not load or has no service feature table.
        /// </summary>
        public static async Task<BasicQueryableLayer> CreateFromFeatureLayer(FeatureLayer fLyr)
        {
            try
            {
                // Loads only when not yet loaded; any load exception turns into a null result
                // instead of reaching the caller.
                if (fLyr.LoadStatus != LoadStatus.Loaded) await fLyr.LoadAsync();
            }
            catch (Exception)
            {
                return null;
            }
            // A layer whose table is some other kind of feature table yields null.
            ArcGISFeatureTable afTab = fLyr.FeatureTable as ArcGISFeatureTable;
            if (afTab == null) return null;
            return await CreateFromFeatureTable(afTab, fLyr);
        }

        /// <summary>
        /// A queryable layer for the table, shown on the map by fLyr (null for a table alone). Null
        /// when the table does not load.
        /// </summary>
        public static async Task<BasicQueryableLayer> CreateFromFeatureTable(ArcGISFeatureTable afTab, FeatureLayer fLyr)
        {
            try
            {
                if (afTab.LoadStatus != LoadStatus.Loaded) await afTab.LoadAsync();
            }
            catch (Exception)
            {
                return null;
            }

            BasicQueryableLayer bqLyr = new BasicQueryableLayer();
            bqLyr._pLyr = fLyr;
            bqLyr._fTab = afTab;
            // The name, id and popup settings come from the layer when there is one, else from the
            // table.
            if (fLyr != null)
            {
                bqLyr._sName = fLyr.Name;
                bqLyr._sID = fLyr.Id;
                bqLyr._PopupDefinition = fLyr.PopupDefinition;
                bqLyr._bPopupEnabled = fLyr.IsPopupEnabled;
            }
            else
            {
                // An empty DisplayName falls back to TableName. The id joins the table name and
                // the service layer id, so table "Parcels" with service layer id 3 gets
                // "Parcels;3".
                bqLyr._sName = string.IsNullOrEmpty(afTab.DisplayName) ? afTab.TableName : afTab.DisplayName;
                bqLyr._sID = afTab.TableName + ";" + afTab.ServiceLayerId.ToString();
                bqLyr._PopupDefinition = afTab.PopupDefinition;
                bqLyr._bPopupEnabled = afTab.IsPopupEnabled;
            }
            // fLyr may be null here, for a table on its own.
            bqLyr._Fields = BasicQueryLayerHelper.GetQueryFieldInfos(afTab.LayerInfo, fLyr);
            // The service's display field is preferred; otherwise the helper picks one from
            // _Fields, which is why the fields are set first.
            string sDisplayField = afTab.LayerInfo.DisplayFieldName;
            if (!string.IsNullOrEmpty(sDisplayField))
                bqLyr._sDisplayField = sDisplayField;
            else
                bqLyr._sDisplayField = BasicQueryLayerHelper.GetDefaultDisplayField(bqLyr._Fields);
            bqLyr.HasAttachments = afTab.HasAttachments;
            return bqLyr;
        }

        #region IQueryableLayer

        public string DisplayName { get { return _sName; } }
        public string LayerID { get { return _sID; } }
        public bool IsVisible(double dScale) { return CheckVisibility(dScale); }
        /// <summary>
        /// False when popups are switched on but there is no definition to show.
        /// </summary>
        public bool IsPopupEnabled { get { return _bPopupEnabled && _PopupDefinition != null; } }
        public PopupDefinition PopupDefinition { get { return _PopupDefinition; } }
        public string DisplayField { get { return _sDisplayField; } }
        public IReadOnlyList<QueryFieldInfo> Fields { get { return _Fields; } }
        public bool HasAttachments { get; protected set; }

        /// <summary>
        /// Each interface member delegates to a protected virtual method, so subclasses change
        /// behaviour without changing the public surface.
        /// </summary>
        public Task<List<Feature>> Query(string sWhere = null, Geometry geom = null)
        {
            return QueryGeneral(sWhere, geom);
        }

        public Task<List<Attachment>> GetAttachments(Feature feat)
        {
            return QueryAttachments(feat);
        }

        public Task<List<QueryRelatedResult>> GetRelatedFeatures(Feature feat)
        {
            return QueryRelated(feat);
        }

        public Task<List<string>> GetUniqueValues(string sField, string sWhereClause = null)
        {
            return QueryUniqueValues(sField, sWhereClause);
        }

        #endregion

        #region Overridable queries

        protected virtual Task<List<Feature>> QueryGeneral(string sWhere = null, Geometry geom = null)
        {
            return BasicQueryLayerHelper.QueryGeneral(_fTab, sWhere, geom);
        }

        protected virtual Task<List<string>> QueryUniqueValues(string sField, string sWhereClause = null)
        {
            return BasicQueryLayerHelper.QueryUniqueValues(_fTab, sField, sWhereClause);
        }

        protected virtual Task<List<Attachment>> QueryAttachments(Feature feat)
        {
            // A feature that is not an ArcGISFeature reaches the helper as null.
            return BasicQueryLayerHelper.QueryAttachments(feat as ArcGISFeature);
        }

        protected virtual Task<List<QueryRelatedResult>> QueryRelated(Feature feat)
        {
            return BasicQueryLayerHelper.QueryRelated(feat as ArcGISFeature);
        }

        /// <summary>
        /// Visible when its layer is switched on and shows at the scale; a table alone never is.
        /// </summary>
        protected virtual bool CheckVisibility(double dScale)
        {
            if (_pLyr == null) return false;
            if (!_pLyr.IsVisible) return false;
            // A NaN, zero or negative scale counts as not visible and is never passed to the
            // layer.
            if (double.IsNaN(dScale) || dScale <= 0) return false;
            return _pLyr.IsVisibleAtScale(dScale);
        }

        #endregion
    }
}
