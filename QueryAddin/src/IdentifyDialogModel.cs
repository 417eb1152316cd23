/*
 * The identify window. Identify runs QueryModelExt's IdentifyEngine on the drawn geometry and
 * shows the results as a tree or a list; the engine's layer choice, stepping through the results
 * (IdentifyListHelper), the location of the identify point in a chosen unit, the attachments of
 * the selected result and a flash of the selected feature on the map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;

using Extensibility;

namespace QueryAddin
{
    /// <summary>
    /// Window model that fills Results from the engine and keeps one selected result in step with
    /// the IsSelected flag of every node. It raises change notices for each binding derived from
    /// that selection.
    /// </summary>
    public class IdentifyDialogModel : IWindowContent, INotifyPropertyChanged
    {
        /// <summary>
        /// Set after the first CreateChildWindow call, so Open registers the child window only
        /// once.
        /// </summary>
        private bool _bCreated = false;
        private IdentifyListHelper _ListHelper = new IdentifyListHelper();
        private IdentifyResult _SelectedResult;
        private MapPoint _ptLocation;
        /// <summary>
        /// Starts at None; LocationText is formatted with whatever unit is current on each read.
        /// </summary>
        private IdentifyUnits _LocationUnits = IdentifyUnits.None;
        private int _iLayerIndex = 0;
        private string _sStatus = "";
        private CommandHelper _cmdAttachments;

        public IdentifyDialogModel()
        {
            Results = new ObservableCollection<IdentifyResult>();
            // The helper is given the Results instance itself, so the later Clear and Add calls
            // act on the collection it holds. IsTree is a bool passed by value, so the helper sees
            // the collection type as it was at construction.
            _ListHelper.Initialize(Results, IsTree);
            LocationUnitsSource = new ObservableCollection<IdentifyUnits>(
                new[] { IdentifyUnits.None, IdentifyUnits.Feet, IdentifyUnits.Meters, IdentifyUnits.DD, IdentifyUnits.DMS });
            _cmdAttachments = new CommandHelper(true);
            _cmdAttachments.AddExecuteAction(ExecuteAttachments);
        }

        #region Public Properties

        public ObservableCollection<IdentifyResult> Results { get; private set; }
        /// <summary>
        /// Read from the shared QueryModelExt on every get; TreeVisibility and ListVisibility
        /// derive from it, so exactly one of the two views is Visible.
        /// </summary>
        public bool IsTree { get { return QueryModelExt.Current.ResultCollectionType == ResultCollectionType.Tree; } }
        public Visibility TreeVisibility { get { return IsTree ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility ListVisibility { get { return IsTree ? Visibility.Collapsed : Visibility.Visible; } }

        public ObservableCollection<string> LayerItemList { get { return QueryModelExt.Current.IdentifyEngine.LayerItemList; } }
        public int LayerSelectedIndex
        {
            get { return _iLayerIndex; }
            set
            {
                // Negative indexes, such as -1 when a selector has nothing selected, are ignored,
                // so the engine keeps its last layer choice.
                if (value < 0) return;
                _iLayerIndex = value;
                QueryModelExt.Current.IdentifyEngine.SetLayerItem(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>First, Previous, Next and Last through the results.</summary>
        public ICommand StepCommand { get { return _ListHelper; } }

        public IdentifyResult SelectedResult
        {
            get { return _SelectedResult; }
            set
            {
                // Returning on an unchanged value ends the loop that starts when a node echoes
                // IsSelected=true back through Result_PropertyChanged.
                if (_SelectedResult == value) return;
                if (_SelectedResult != null) _SelectedResult.IsSelected = false;
                // Assigned before value.IsSelected is set, so that re-entrant call finds the same
                // result and stops at the equality check. The old result is cleared first, and its
                // false notice is ignored by the handler.
                _SelectedResult = value;
                if (value != null)
                {
                    value.IsSelected = true;
                    _ListHelper.ItemSelected(value);
                    // Group nodes that have no feature, or a feature with no geometry, are
                    // selected without a flash.
                    if (value.Feature != null && value.Feature.Geometry != null)
                        QueryViewExt.Current.Flash(new FlashParameters { Geometry = value.Feature.Geometry, Flash = true });
                }
                RaisePropertyChanged();
                // SelectedAttributes and AttachmentsVisibility are computed from _SelectedResult,
                // so they are notified by name along with it. This also happens when the selection
                // is set to null.
                RaisePropertyChanged("SelectedAttributes");
                RaisePropertyChanged("AttachmentsVisibility");
            }
        }

        public ObservableCollection<Attribute> SelectedAttributes { get { return _SelectedResult == null ? null : _SelectedResult.Attributes; } }

        public ObservableCollection<IdentifyUnits> LocationUnitsSource { get; private set; }
        public IdentifyUnits LocationUnits
        {
            get { return _LocationUnits; }
            set
            {
                // No equality guard: every set notifies and makes LocationText recompute.
                _LocationUnits = value;
                RaisePropertyChanged();
                RaisePropertyChanged("LocationText");
            }
        }
        public string LocationText
        {
            // Empty until an identify sets _ptLocation; after that it is reformatted by
            // UnitsHelper in the current unit on each read.
            get { return _ptLocation == null ? "" : UnitsHelper.GetLocationString(_ptLocation, _LocationUnits); }
        }

        public string StatusText
        {
            get { return _sStatus; }
            set { _sStatus = value; RaisePropertyChanged(); }
        }

        public ICommand AttachmentsCommand { get { return _cmdAttachments; } }
        public Visibility AttachmentsVisibility
        {
            get
            {
                // Collapsed when there is no selection, when Attachments is null, or when it is
                // empty.
                bool bHas = _SelectedResult != null && _SelectedResult.Attachments != null && _SelectedResult.Attachments.Count > 0;
                return bHas ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region IWindowContent

        public string Title { get { return "Identify"; } }
        public event EventHandler<EventArgs> ShowWindow;
        public event EventHandler<EventArgs> HideWindow;

        public void ShutDown()
        {
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Methods

        /// <summary>
        /// Shows the window, creating it on first use.
        /// </summary>
        public void Open()
        {
            if (!_bCreated)
            {
                MapApplication.Current.CreateChildWindow("QueryAddin", "IdentifyDialog", this);
                _bCreated = true;
            }
            // If the view has not subscribed to ShowWindow, Open only ensures the window exists.
            if (ShowWindow == null) return;
            ShowWindow(this, new EventArgs());
        }

        /// <summary>
        /// async void, so the caller cannot observe failures and engine exceptions are caught here.
        /// Null geometry or a busy engine returns at once, which drops overlapping requests rather
        /// than queuing them.
        /// </summary>
        public async void Identify(Geometry geom)
        {
            if (geom == null) return;
            IdentifyEngine engine = QueryModelExt.Current.IdentifyEngine;
            if (engine.IsBusy) return;
            // A point is its own location, and any other geometry uses the centre of its extent.
            // For example, an envelope from (0,0) to (10,20) gives (5,10).
            _ptLocation = geom as MapPoint ?? geom.Extent.GetCenter();
            RaisePropertyChanged("LocationText");
            // The selection is cleared before Results, so no stale result stays selected against
            // an emptied list.
            SelectedResult = null;
            Results.Clear();
            StatusText = "Identifying...";
            try
            {
                // The lambda lets the engine post progress text to StatusText while it runs;
                // ShowResults then replaces that text with the count.
                List<IdentifyResult> ResultList = await engine.IdentifyAsync(geom, QueryModelExt.Current.QueryRelated, s => StatusText = s);
                ShowResults(ResultList);
            }
            catch (Exception ex)
            {
                // On failure the progress text is cleared and the message is shown as an
                // application error.
                StatusText = "";
                MapApplication.Current.Error("Identify failed:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as Identify for one known feature. A feature without geometry
        /// leaves _ptLocation null, so LocationText is empty; a null engine result leaves Results
        /// empty and StatusText unchanged.
        /// </summary>
        public async void IdentifyFeature(IQueryableLayer pLyr, Feature feat, bool bQueryRelated)
        {
            IdentifyEngine engine = QueryModelExt.Current.IdentifyEngine;
            if (engine.IsBusy) return;
            _ptLocation = feat.Geometry == null ? null : feat.Geometry.Extent.GetCenter();
            RaisePropertyChanged("LocationText");
            SelectedResult = null;
            Results.Clear();
            try
            {
                IdentifyResult idResult = await engine.IdentifyFeature(pLyr, feat, bQueryRelated);
                ShowResults(idResult == null ? null : new List<IdentifyResult> { idResult });
            }
            catch (Exception ex)
            {
                StatusText = "";
                MapApplication.Current.Error("Identify failed:\n" + ex.Message);
            }
        }

        #endregion

        #region Private Methods

        private void ShowResults(List<IdentifyResult> ResultList)
        {
            // Also reached when IdentifyFeature gets no result, so nothing is added and the status
            // is not touched.
            if (ResultList == null) return;
            foreach (IdentifyResult idResult in ResultList)
            {
                // Each result is watched before it is added, so a selection the view makes as soon
                // as the item appears is still caught.
                Watch(idResult);
                Results.Add(idResult);
            }
            int iCount = Count(Results);
            // For example, one feature gives "1 feature found.", three give "3 features found."
            // and none gives "0 features found."
            StatusText = iCount == 1 ? "1 feature found." : iCount.ToString() + " features found.";
            IdentifyResult first = First(Results);
            // Selecting the first feature node flashes it and fills the attributes; when no node
            // has a feature, nothing is selected.
            if (first != null) SelectedResult = first;
        }

        /// <summary>
        /// Follows the selection of every node, as set by the view or by stepping.
        /// </summary>
        private void Watch(IdentifyResult idResult)
        {
            // Recursion also subscribes every nested related record, so selecting a node at any
            // depth of the tree updates SelectedResult.
            idResult.PropertyChanged += Result_PropertyChanged;
            if (idResult.RelatedRecords == null) return;
            foreach (IdentifyResult sub in idResult.RelatedRecords)
                Watch(sub);
        }

        private void Result_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a node turning selected matters; the false raised when the setter deselects the
            // old result changes nothing.
            if (e.PropertyName != "IsSelected") return;
            IdentifyResult idResult = (IdentifyResult)sender;
            if (idResult.IsSelected) SelectedResult = idResult;
        }

        private static int Count(IEnumerable<IdentifyResult> Results)
        {
            // A node with a feature counts as 1, and its related records are not counted; a node
            // without a feature counts its related records recursively. For example, a featureless
            // group holding two features, one of which has three related records, counts 2.
            return Results.Sum(r => (r.Feature != null ? 1 : 0) + (r.Feature == null && r.RelatedRecords != null ? Count(r.RelatedRecords) : 0));
        }

        private static IdentifyResult First(IEnumerable<IdentifyResult> Results)
        {
            foreach (IdentifyResult r in Results)
            {
                // Depth-first: the first node with a feature wins, and a featureless node's
                // related records are searched before its next sibling.
                if (r.Feature != null) return r;
                if (r.RelatedRecords == null) continue;
                IdentifyResult sub = First(r.RelatedRecords);
                if (sub != null) return sub;
            }
            return null;
        }

        private void ExecuteAttachments(object parameter)
        {
            // With nothing selected the attachments command does nothing.
            if (_SelectedResult == null) return;
            QueryModelExt.Current.OpenAttachmentDialog(_SelectedResult);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so property setters call this
        /// with no argument.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        #endregion
    }
}
