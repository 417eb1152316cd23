/*
 * Runs identify queries at a geometry against a set of queryable layers and builds a hierarchy of
 * IdentifyResult records. Each layer header record holds feature records in RelatedRecords, and a
 * feature record can hold related-table headers with their own records. Initialize fills the layer
 * list and combo items, and SetLayerItem maps the selected combo index to an identify option.
 * IdentifyAsync then picks layers through GetSearchLayers and queries either one layer at a time
 * or, for web layers, once per map image service. The three async entry points share the query
 * geometry, the related-records flag and the busy flag as instance state, and each returns null
 * without querying while another holds the busy flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping.Popups;
#pragma warning restore 1591

namespace QueryAddin
{
  /// <summary>Performs identify operations on queryable layers</summary>
  public class IdentifyEngine
  {
    /// <summary>
    /// When true, IdentifyAsync clears the related-records flag whatever its QueryRelated argument
    /// is.
    /// </summary>
    private const bool OverrideRelatedQuery = false;
    /// <summary>
    /// When true, web layers are grouped by map image service and sent one service identify, except
    /// when a single layer is selected; when false, every layer goes through its own query.
    /// </summary>
    private const bool UseWebQuery = true;

    /// <summary>
    /// Tree keeps layer header records in the returned list; List flattens them to feature records
    /// and turns related queries off.
    /// </summary>
    private ResultCollectionType _rcType;

    private List<IQueryableLayer> _Layers = new List<IQueryableLayer>();
    private ObservableCollection<string> _LayerItems = new ObservableCollection<string>();
    /// <summary>
    /// Selected combo index: 0-2 are the fixed options added in Initialize, and 3 or more maps to
    /// _Layers[index - 3].
    /// </summary>
    private int _iLayerIndex;
    /// <summary>
    /// Query geometry for the current call; IdentifyFromLayerAsync and IdentifyFromWebLayerAsync
    /// read it instead of taking it as an argument, so it must be set before they run.
    /// </summary>
    private Geometry _geomQuery;
    /// <summary>
    /// Set at the start of each async entry point and cleared in its finally block, so a second
    /// call made during an await returns null instead of overwriting the shared query state.
    /// </summary>
    private bool _bBusy = false;
    private bool _bQueryRelated;
    /// <summary>
    /// Map image layer ids already sent a web identify during the current IdentifyAsync, so sibling
    /// sublayers of that service are not queried again.
    /// </summary>
    private HashSet<string> _QueriedServices = new HashSet<string>();
    private IdentifyOption _idOption;

    /// <summary>Finds if engine busy</summary>
    public bool IsBusy { get { return _bBusy; } }

    /// <summary>Initializes the Identify Engine, clearing existing layer list</summary>
    /// <param name="QueryableLayers">IQueryableLayer object</param>
    /// <param name="rcType">type of structure of the identify results</param>
    public void Initialize(List<IQueryableLayer> QueryableLayers, ResultCollectionType rcType)
    {
      // List mode turns related queries off here, and IdentifyAsync applies the same rule again on
      // every call.
      _rcType = rcType;
      if (_rcType == ResultCollectionType.List)
        _bQueryRelated = false;

      _Layers.Clear();
      _LayerItems.Clear();

      // The layers are copied into the engine's own list, so later changes to the caller's list do
      // not reach the engine.
      foreach (IQueryableLayer LyrObj in QueryableLayers)
        _Layers.Add(LyrObj);
      // With no layers the combo list stays empty, and the index and option keep their previous
      // values.
      if (_Layers.Count == 0)
        return;

      // add default layer options
      _LayerItems.Add("<Top-most layer>");
      _LayerItems.Add("<Visible layers>");
      _LayerItems.Add("<All layers>");
      // add layer names
      foreach (IQueryableLayer ql in _Layers)
        _LayerItems.Add(ql.DisplayName);
      _iLayerIndex = 0;
      _idOption = IdentifyOption.Topmost;
    }

    /// <summary>Gets list of layers for queryable layers combobox</summary>
    public ObservableCollection<string> LayerItemList { get { return _LayerItems; } }
    /// <summary>Sets the selected identify option</summary>
    /// <param name="Index">0 = top-most; 1 = visible; 2 = all; 3..n = individual layers</param>
    public void SetLayerItem(int Index)
    {
      _iLayerIndex = Index;
      // No range check is made here; GetSearchLayers checks it later, e.g. index 5 with two layers
      // gives layer index 2 against a maximum of 1, so it logs an error and searches nothing.
      switch (_iLayerIndex)
      {
        case 0:
          _idOption = IdentifyOption.Topmost;
          break;
        case 1:
          _idOption = IdentifyOption.Visible;
          break;
        case 2:
          _idOption = IdentifyOption.All;
          break;
        default:
          _idOption = IdentifyOption.Layer;
          break;
      }
    }

    /// <summary>Perform Identify on all layers with feature geometry as criteria</summary>
    /// <param name="Geom">featureGeometry</param>
    /// <param name="QueryRelated">retrieves related records if true</param>
    /// <param name="callback">delegate callback for UI</param>
    /// <returns>array of results</returns>
    public async Task<List<IdentifyResult>> IdentifyAsync(Geometry Geom, bool QueryRelated, IdentifyStatus callback = null)
    {
      // Returns null, not an empty list, when another call is running.
      if (_bBusy)
        return null;

      _bBusy = true;

      try
      {
        _geomQuery = Geom;
        // Cleared on each call, so a service is identified once per call and again on the next
        // call.
        _QueriedServices.Clear();
        // Related records are queried only in Tree mode.
        if (_rcType == ResultCollectionType.Tree)
          _bQueryRelated = QueryRelated;
        else
          _bQueryRelated = false;

        bool bOverride = OverrideRelatedQuery;
        if (bOverride)
          _bQueryRelated = false;
        List<IdentifyResult> ResultList = new List<IdentifyResult>();

        List<IQueryableLayer> LayerList = GetSearchLayers();
        bool bWeb = UseWebQuery;
        // Layers come in _Layers order, filtered by GetSearchLayers; with Topmost, the first layer
        // that yields a result ends the call.
        foreach (IQueryableLayer pLyr in LayerList)
        {
          string sMsg = "Querying " + pLyr.DisplayName + "...";
          callback?.Invoke(sMsg);
          Debug.Print(sMsg);

          List<IdentifyResult> LayerResults = new List<IdentifyResult>();
          // Web identify is used only for the multi-layer options, so a single selected layer
          // always goes through its own query.
          if (bWeb && (pLyr is WebQueryableLayer) && (_idOption != IdentifyOption.Layer))
          {
            // use web identify
            WebQueryableLayer wqLyr = (WebQueryableLayer)pLyr;
            // The first sublayer seen for a service identifies every matching sublayer of that
            // service, so later sublayers of it are skipped.
            if (_QueriedServices.Contains(wqLyr.MapImageLayerId))
            {
              // skip - already queried this service using Web Service Identify
              continue;
            }
            _QueriedServices.Add(wqLyr.MapImageLayerId);
            // Can return null when the service has exactly one matching sublayer and it has no
            // hits, which the null check below handles.
            LayerResults = await IdentifyFromWebLayerAsync(wqLyr.MapImageLayerId, LayerList);
          }
          else
          {
            // use REST query
            IdentifyResult idResult = await IdentifyFromLayerAsync(pLyr);
            if (idResult == null)
            {
              continue;
            }
            LayerResults.Add(idResult);
          }

          if (LayerResults == null)
          {
            continue;
          }

          // In Tree mode each layer header goes into the list; in List mode only its feature
          // children are added, and their Parent still points at the header.
          foreach (IdentifyResult idResult in LayerResults)
          {
            if (_rcType == ResultCollectionType.Tree)
              ResultList.Add(idResult);
            else
            {
              // add each feature separately, skipping parent
              foreach (IdentifyResult idFeatureResult in idResult.RelatedRecords)
                ResultList.Add(idFeatureResult);
            }
            // Topmost returns after the first header is processed, e.g. if the first searched
            // layer returns three features, all three are kept and no later layer is queried.
            if (_idOption == IdentifyOption.Topmost)
            {
              return ResultList;
            }
          }
        }

        return ResultList;
      }
      finally
      {
        // In finally, so an exception from a layer query still releases the busy flag.
        _bBusy = false;
      }
    }

    /// <summary>Queries single feature from single layer using ObjectID</summary>
    /// <param name="pLyr">query layer</param>
    /// <param name="Feat">feature to Identify</param>
    /// <param name="QueryRelated">retrieves related records if true</param>
    /// <returns>identify result</returns>
    public async Task<IdentifyResult> IdentifyFeature(IQueryableLayer pLyr, Feature Feat, bool QueryRelated)
    {
      // Same busy rule as IdentifyAsync: returns null without querying.
      if (_bBusy)
        return null;

      _bBusy = true;

      try
      {
        IdentifyResult idResult;
        // A popup definition takes precedence over the field list when popups are enabled on the
        // layer.
        if (pLyr.IsPopupEnabled)
          idResult = BuildResult(Feat, pLyr.PopupDefinition);
        else
          idResult = BuildResult(Feat, pLyr.Fields, pLyr.DisplayField);
        await QueryAttachments(idResult, pLyr);
        // The collection is created before the query, so in Tree mode the record has an empty
        // RelatedRecords even when no related features are found.
        if (QueryRelated && (_rcType == ResultCollectionType.Tree))
        {
          idResult.RelatedRecords = new ObservableCollection<IdentifyResult>();
          await QueryRelatedRecords(idResult, pLyr);
        }

        // create the layer header record
        IdentifyResult idLayerResult = new IdentifyResult()
        {
          Value = pLyr.DisplayName,
          RelatedRecords = new ObservableCollection<IdentifyResult>()
        };
        idLayerResult.RelatedRecords.Add(idResult);
        idResult.Parent = idLayerResult;

        return idLayerResult;
      }
      finally
      {
        _bBusy = false;
      }
    }

    /// <summary>
    /// Returns the geometry of the first feature found at Geom in the first searched layer that is
    /// visible at the current scale, or null when busy or when nothing is hit; related queries are
    /// turned off and only per-layer queries are used.
    /// </summary>
    public async Task<Geometry> FindFeatureGeometry(Geometry Geom)
    {
      if (_bBusy)
        return null;

      _bBusy = true;

      try
      {
        _geomQuery = Geom;
        _bQueryRelated = false;
        // Visibility is checked below for every option, including All and a single layer, which
        // GetSearchLayers does not filter by scale.
        double dScale = QueryViewExt.Current.MapScale;

        List<IQueryableLayer> LayerList = GetSearchLayers();

        foreach (IQueryableLayer pLyr in LayerList)
        {
          if (!pLyr.IsVisible(dScale))
          {
            continue;
          }
          IdentifyResult idLayerResult = await IdentifyFromLayerAsync(pLyr);
          if (idLayerResult == null)
          {
            continue;
          }
          // IdentifyFromLayerAsync returns null when there are no features, so a non-null header
          // has at least one child.
          IdentifyResult idFeatureResult = idLayerResult.RelatedRecords[0];

          return idFeatureResult.Feature.Geometry;
        }

        return null;
      }
      finally
      {
        _bBusy = false;
      }
    }

    /// <summary>
    /// Picks the layers for the current option: the one selected layer, the layers visible at the
    /// current scale, or all layers.
    /// </summary>
    private List<IQueryableLayer> GetSearchLayers()
    {
      List<IQueryableLayer> SearchLayers = new List<IQueryableLayer>();

      // convert from selected index to layer index
      if (_idOption == IdentifyOption.Layer)
      {
        // Removes the three fixed combo entries, e.g. combo index 4 selects _Layers[1].
        int iLyrIndex = _iLayerIndex - 3;
        int iIndexMax = _Layers.Count - 1;
        if ((iLyrIndex < 0) || (iLyrIndex > iIndexMax))
        {
          // An out-of-range index returns an empty list, so the identify finds nothing instead of
          // throwing.
          string sMsg = "ERROR: IdentifyEngine: index " + iLyrIndex + " outside range 0-" + iIndexMax;
          Debug.Print(sMsg);
          return SearchLayers;
        }
        SearchLayers.Add(_Layers[iLyrIndex]);

        return SearchLayers;
      }

      // otherwise, decide which layers to query
      double dScale = QueryViewExt.Current.MapScale;
      // Topmost and Visible both keep only layers visible at the current scale; All keeps every
      // layer.
      bool bVisible = (_idOption == IdentifyOption.Topmost) || (_idOption == IdentifyOption.Visible);
      foreach (IQueryableLayer pLyr in _Layers)
      {
        if (bVisible && !pLyr.IsVisible(dScale))
        {
          continue;
        }
        SearchLayers.Add(pLyr);
      }

      return SearchLayers;
    }

    /// <summary>
    /// Queries one layer at _geomQuery and returns a header named after the layer with one child
    /// per feature, or null when the query returns null or no features.
    /// </summary>
    private async Task<IdentifyResult> IdentifyFromLayerAsync(IQueryableLayer pLyr)
    {
      List<Feature> FeatureList = await pLyr.Query(null, _geomQuery);

      if (FeatureList == null)
        return null;
      if (FeatureList.Count == 0)
        return null;

      IdentifyResult idLayerResult = new IdentifyResult()
      {
        Value = pLyr.DisplayName,
        RelatedRecords = new ObservableCollection<IdentifyResult>()
      };
      foreach (Feature feat in FeatureList)
      {
        ArcGISFeature agFeat = feat as ArcGISFeature;
        if (agFeat != null)
        {
          // ensures feature attributes and attachments are loaded
          if (agFeat.LoadStatus != Esri.ArcGISRuntime.LoadStatus.Loaded)
            await agFeat.LoadAsync();
        }
        IdentifyResult idResult;
        if (pLyr.IsPopupEnabled)
          idResult = BuildResult(feat, pLyr.PopupDefinition);
        else
          idResult = BuildResult(feat, pLyr.Fields, pLyr.DisplayField);
        // Links the feature record back to its source layer.
        idResult.LayerID = pLyr.LayerID;
        idLayerResult.RelatedRecords.Add(idResult);
        idResult.Parent = idLayerResult;

        await QueryAttachments(idResult, pLyr);

        // The per-feature related query follows the shared flag set by the caller.
        if (!_bQueryRelated)
          continue;

        await QueryRelatedRecords(idResult, pLyr);
      }

      return idLayerResult;
    }

    /// <summary>
    /// Identifies all matching sublayers of one map image service in a single request and returns
    /// one header per sublayer with hits, ordered by sublayer id.
    /// </summary>
    private async Task<List<IdentifyResult>> IdentifyFromWebLayerAsync(string sMapLayerId, List<IQueryableLayer> SearchLayers)
    {
      List<IdentifyResult> ResultList = new List<IdentifyResult>();

      // need to get list of layers to query
      List<long> SublayerList = new List<long>();
      Dictionary<long, WebQueryableLayer> Sublayers = new Dictionary<long, WebQueryableLayer>();
      double dScale = QueryViewExt.Current.MapScale;
      // Same visibility rule as GetSearchLayers: only Topmost and Visible filter by scale.
      bool bVis = ((_idOption == IdentifyOption.Topmost) || (_idOption == IdentifyOption.Visible));
      foreach (IQueryableLayer pLyr in SearchLayers)
      {
        if (!(pLyr is WebQueryableLayer))
          continue;

        WebQueryableLayer wqLyr = (WebQueryableLayer)pLyr;
        // Keeps only sublayers of the requested service.
        if (wqLyr.MapImageLayerId != sMapLayerId)
        {
          continue;
        }
        if (bVis)
        {
          if (!wqLyr.IsVisible(dScale))
          {
            continue;
          }
        }
        SublayerList.Add(wqLyr.SublayerId);
        // Keyed by sublayer id so the web results can be mapped back to their layers.
        Sublayers[wqLyr.SublayerId] = wqLyr;
      }

      // With exactly one sublayer, the service request is skipped and the per-layer query is used;
      // the result is null when nothing is found.
      if (SublayerList.Count == 1)
      {
        // only one sublayer, so query it directly
        IdentifyResult idResult = await IdentifyFromLayerAsync(Sublayers[SublayerList[0]]);
        if (idResult == null)
          return null;

        ResultList.Add(idResult);
        return ResultList;
      }

      WebQueryLayerHelper wh = WebQueryLayerHelper.Instances[sMapLayerId];
      // Tolerance, map extent and display size come from the current view and are passed with the
      // geometry to the service identify.
      WebIdentifyParameters param = new WebIdentifyParameters()
      {
        Geometry = _geomQuery,
        Layers = WebIdentifyOption.All,
        LayerIds = SublayerList,
        Tolerance = 0,
        MapExtent = QueryViewExt.Current.MapExtent,
        DisplayHeight = QueryViewExt.Current.DisplaySize.Height,
        DisplayWidth = QueryViewExt.Current.DisplaySize.Width
      };

      // Replaces the All set in the initializer; IdentifyAsync does not call this method for the
      // single-layer option, so the default covers All.
      switch (_idOption)
      {
        case IdentifyOption.Topmost:
          param.Layers = WebIdentifyOption.Topmost;
          break;
        case IdentifyOption.Visible:
          param.Layers = WebIdentifyOption.Visible;
          break;
        default:
          param.Layers = WebIdentifyOption.All;
          break;
      }

      // request all at once
      Dictionary<long, List<Feature>> WebResults = await WebUtilities.Identify(wh.ServiceUrl, param);

      // need to sort results by layer id
      List<long> SublayerHits = new List<long>();
      // Dictionary key order is not defined, so the ids are sorted to give ascending sublayer
      // order, e.g. hits on 7 and 2 come back as 2 then 7.
      foreach(long i in WebResults.Keys)
        SublayerHits.Add(i);
      if (SublayerHits.Count > 1)
        SublayerHits.Sort();

      foreach (long i in SublayerHits)
      {
        List<Feature> FeatureList = WebResults[i];
        IQueryableLayer pLyr = Sublayers[i];
        IdentifyResult idLayerResult = new IdentifyResult()
        {
          Value = pLyr.DisplayName,
          RelatedRecords = new ObservableCollection<IdentifyResult>()
        };
        foreach (Feature feat in FeatureList)
        {
          IdentifyResult idResult;
          if (pLyr.IsPopupEnabled)
            idResult = BuildResult(feat, pLyr.PopupDefinition);
          else
            idResult = BuildResult(feat, pLyr.Fields, pLyr.DisplayField);
          idResult.LayerID = pLyr.LayerID;
          idLayerResult.RelatedRecords.Add(idResult);
          idResult.Parent = idLayerResult;

          await QueryAttachments(idResult, pLyr);

          if (!_bQueryRelated)
            continue;

          await QueryRelatedRecords(idResult, pLyr);
        }
        ResultList.Add(idLayerResult);
      }

      return ResultList;
    }

    private async Task QueryAttachments(IdentifyResult idResult, IQueryableLayer pLyr)
    {
      if (!pLyr.HasAttachments)
        return;

      // Created before the fetch, so a layer with attachments always yields a non-null collection,
      // which stays empty when the fetch returns null.
      idResult.Attachments = new ObservableCollection<Attachment>();

      List<Attachment> AttachmentResults = await pLyr.GetAttachments(idResult.Feature);
      if (AttachmentResults == null)
        return;
      foreach (Attachment item in AttachmentResults)
        idResult.Attachments.Add(item);
    }

    /// <summary>
    /// Adds one header per relationship that has features under the feature record, named from
    /// result.Name, with records built the same way as the layer's own records.
    /// </summary>
    private async Task QueryRelatedRecords(IdentifyResult idResult, IQueryableLayer pLyr)
    {
      List<QueryRelatedResult> RelatedResults = await pLyr.GetRelatedFeatures(idResult.Feature);

      foreach (QueryRelatedResult result in RelatedResults)
      {
        List<Feature> Features = result.RelatedFeatures;
        // Relationships with null or empty feature lists add no header.
        if (Features == null)
          continue;
        if (Features.Count == 0)
          continue;

        IdentifyResult idLayerResult = new IdentifyResult()
        {
          Value = result.Name,
          RelatedRecords = new ObservableCollection<IdentifyResult>()
        };

        foreach (Feature feat in Features)
        {
          IdentifyResult idRelResult;
          if (result.IsPopupEnabled)
            idRelResult = BuildResult(feat, result.PopupDefinition);
          else
            idRelResult = BuildResult(feat, result.Fields, result.DisplayField);
          idLayerResult.RelatedRecords.Add(idRelResult);
          idRelResult.Parent = idLayerResult;
        }

        // Created only when needed, so a feature with no related hits keeps whatever
        // RelatedRecords it had.
        if (idResult.RelatedRecords == null)
          idResult.RelatedRecords = new ObservableCollection<IdentifyResult>();
        idResult.RelatedRecords.Add(idLayerResult);
        // Parent links let a related record walk up to its feature record and on to the layer
        // header.
        idLayerResult.Parent = idResult;
      }
    }

    /// <summary>
    /// The popup title becomes the display value; attributes follow the popup's displayed fields in
    /// order, keyed by field label.
    /// </summary>
    private IdentifyResult BuildResult(Feature feat, PopupDefinition popDef)
    {
      // build identify list, given popup definition
      Popup idPopup = new Popup(feat, popDef);
      PopupManager idPop = new PopupManager(idPopup);
      IdentifyResult idResult = new IdentifyResult()
      {
        Feature = feat,
        Value = idPop.Title,
        Attributes = new ObservableCollection<Attribute>()
      };

      // build attribute table
      foreach (PopupFieldValue pFld in idPop.DisplayedFields)
      {
        Attribute att = new Attribute()
        {
          Key = pFld.Field.Label,
          Value = StringValue(pFld)
        };
        idResult.Attributes.Add(att);
      }

      return idResult;
    }

    private IdentifyResult BuildResult(Feature feat, IReadOnlyList<QueryFieldInfo> Fields, string sDisplayField)
    {
      // A null field list falls back to listing every attribute of the feature.
      if (Fields == null)
        return BuildResult(feat, sDisplayField);

      // construc identify list, given list of fields, checking for coded values
      IdentifyResult idResult = new IdentifyResult() { Value = "Record", Feature = feat, Attributes = new ObservableCollection<Attribute>() };
      IDictionary<string, object> attributes = feat.Attributes;
      foreach (QueryFieldInfo pFld in Fields)
      {
        string sFldName = pFld.Name;
        string sAlias = pFld.Alias;
        Dictionary<string, string> dictCodeValues = pFld.CodedValues;

        // get value, checking for coded value replacement
        string sVal = "<null>";
        object oVal = null;

        // Looks up by field name first, then by alias; if neither key is present the value stays
        // "<null>".
        if (attributes.ContainsKey(sFldName))
          oVal = attributes[sFldName];
        else if (attributes.ContainsKey(sAlias))
          oVal = attributes[sAlias];

        if (oVal != null)
        {
          sVal = StringValue(oVal);
          // Coded values are matched on the string form, e.g. a stored 3 becomes "3" and is
          // replaced by its description if "3" is a key.
          if (dictCodeValues != null)
          {
            if (dictCodeValues.ContainsKey(sVal))
              sVal = dictCodeValues[sVal];
          }
        }

        // The value stays "Record" unless the display field matches one of the listed field names.
        if (sFldName == sDisplayField)
          idResult.Value = sVal;

        Attribute att = new Attribute() { Key = sAlias, Value = sVal };
        idResult.Attributes.Add(att);
      }

      return idResult;
    }

    /// <summary>
    /// Used when no field list is given: every attribute is listed, sorted by key with the default
    /// string comparer, keyed by the raw field name.
    /// </summary>
    private IdentifyResult BuildResult(Feature feat, string sDisplayField)
    {
      // construc identify list, using all fields from GeoElement
      IdentifyResult idResult = new IdentifyResult() { Value = "Record", Feature = feat, Attributes = new ObservableCollection<Attribute>() };
      IDictionary<string, object> attributes = feat.Attributes;

      List<string> FieldNames = new List<string>();
      foreach (string s in attributes.Keys)
        FieldNames.Add(s);
      FieldNames.Sort();

      foreach (string sFldName in FieldNames)
      {
        string sVal = "<null>";
        object oVal = feat.Attributes[sFldName];
        if (oVal != null)
        {
          sVal = StringValue(oVal);
        }

        // Same display-field rule as the field-list overload.
        if (sFldName == sDisplayField)
          idResult.Value = sVal;

        Attribute att = new Attribute() { Key = sFldName, Value = sVal };
        idResult.Attributes.Add(att);
      }

      return idResult;
    }


    /// <summary>
    /// Uses the popup's formatted text, except for date values, which go through
    /// StringValue(object) so they get the date handling there.
    /// </summary>
    private string StringValue(PopupFieldValue popVal)
    {
      object oVal = popVal.Value;

      if (oVal == null)
        return "<null>";

      if ((oVal is DateTime) || (oVal is DateTimeOffset))
        return StringValue(oVal);

      return popVal.FormattedValue;
    }

    private string StringValue(object oVal)
    {
      if (oVal == null)
        return "<null>";

      // since PopupManager returns FormattedValue, no need to check for coded values, but it does not
      // handle date/time values well, so we handle them here
      if ((oVal is DateTime) || (oVal is DateTimeOffset))
      {
        // For DateTimeOffset only the clock time is used and the offset is dropped.
        DateTime dtVal;
        if (oVal is DateTime)
          dtVal = (DateTime)oVal;
        else
          dtVal = ((DateTimeOffset)oVal).DateTime;
        // A value at exactly midnight is treated as date-only and printed as a short date, with no
        // time zone conversion.
        if (dtVal.TimeOfDay == new TimeSpan())
          return dtVal.ToString("d");
        // ToLocalTime treats an Unspecified kind as UTC, e.g. a UTC 05:00 value in a UTC-5 zone
        // becomes local midnight and prints as a short date.
        dtVal = dtVal.ToLocalTime();
        if (dtVal.TimeOfDay == new TimeSpan())
          return dtVal.ToString("d");
        // Any other time prints as the full date and time in the current culture.
        return dtVal.ToString();
      }

      return oVal.ToString();
    }

  }
}
