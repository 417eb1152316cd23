/*
 * A node of the table of contents, built from a layer (or from a mobile map's layer tree through
 * SetSubitems). Checking a node switches its layer's visibility; CheckVisibility marks the nodes
 * whose scale range excludes the map scale so that the view can grey them out.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Mapping;

namespace NavAddin
{
    public class TocDataItem : INotifyPropertyChanged
    {
        /// <summary>
        /// True when group layers are not kept as TOC nodes: the leaf layers of a group are then
        /// listed directly under the node.
        /// </summary>
        private readonly bool _bFlattenGroups;
        private ILayerContent _Layer;
        private string _sDisplayName;
        private bool _bIsChecked = true;
        private bool _bIsExpanded = false;
        private bool _bIsInScale = true;
        private double _dMinScale = 0;
        private double _dMaxScale = 0;

        public TocDataItem(bool bFlattenGroups)
        {
            _bFlattenGroups = bFlattenGroups;
            Subitems = new ObservableCollection<TocDataItem>();
        }

        #region Public Properties

        public ObservableCollection<TocDataItem> Subitems { get; private set; }

        public string DisplayName
        {
            get { return _sDisplayName; }
            set { _sDisplayName = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Switches the layer's visibility; a node without a layer switches its subitems.
        /// </summary>
        public bool IsChecked
        {
            get { return _bIsChecked; }
            set
            {
                _bIsChecked = value;
                if (_Layer != null)
                {
                    if (_Layer.CanChangeVisibility) _Layer.IsVisible = value;
                }
                else
                {
                    foreach (var item in Subitems)
                        item.IsChecked = value;
                }
                RaisePropertyChanged();
            }
        }

        public bool IsExpanded
        {
            get { return _bIsExpanded; }
            set { _bIsExpanded = value; RaisePropertyChanged(); }
        }

        /// <summary>The smallest scale (largest denominator) the node shows at; 0 for none.</summary>
        public double MinScale
        {
            get { return _dMinScale; }
            set { _dMinScale = value; RaisePropertyChanged(); }
        }

        /// <summary>The largest scale (smallest denominator) the node shows at; 0 for none.</summary>
        public double MaxScale
        {
            get { return _dMaxScale; }
            set { _dMaxScale = value; RaisePropertyChanged(); }
        }

        /// <summary>False when the last map scale given to CheckVisibility is outside the node's range.</summary>
        public bool IsInScale
        {
            get { return _bIsInScale; }
            private set { _bIsInScale = value; RaisePropertyChanged(); }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// Takes name, visibility and scale range from the layer and builds a node per sublayer.
        /// Nodes above the expansion level are expanded; a negative level leaves IsExpanded alone.
        /// </summary>
        public async Task SetLayer(ILayerContent layer, int iExpansionLevel, int iLevel)
        {
            _Layer = layer;
            ILoadable loadable = layer as ILoadable;
            if (loadable != null && loadable.LoadStatus != LoadStatus.Loaded)
            {
                try { await loadable.LoadAsync(); }
                catch { }
            }

            if (string.IsNullOrEmpty(_sDisplayName)) DisplayName = layer.Name;
            _bIsChecked = layer.IsVisible;
            RaisePropertyChanged(nameof(IsChecked));
            Layer lyr = layer as Layer;
            if (lyr != null)
            {
                MinScale = lyr.MinScale;
                MaxScale = lyr.MaxScale;
            }
            if (iExpansionLevel >= 0) IsExpanded = iLevel < iExpansionLevel;

            Subitems.Clear();
            foreach (ILayerContent sub in GetSublayers(layer))
            {
                TocDataItem item = new TocDataItem(_bFlattenGroups);
                await item.SetLayer(sub, iExpansionLevel, iLevel + 1);
                Subitems.Add(item);
            }
        }

        /// <summary>
        /// Adds ready-made nodes below this one, after clearing the existing ones when bReplace.
        /// </summary>
        public void SetSubitems(IEnumerable<TocDataItem> items, bool bReplace)
        {
            if (bReplace) Subitems.Clear();
            foreach (TocDataItem item in items)
                Subitems.Add(item);
        }

        /// <summary>
        /// Marks this node and its subitems in or out of scale for the map scale.
        /// </summary>
        public void CheckVisibility(double dMapScale)
        {
            bool bInScale = true;
            if (_dMinScale > 0 && dMapScale > _dMinScale) bInScale = false;
            if (_dMaxScale > 0 && dMapScale < _dMaxScale) bInScale = false;
            if (_Layer != null && !_Layer.IsVisibleAtScale(dMapScale)) bInScale = false;
            if (bInScale != _bIsInScale) IsInScale = bInScale;

            foreach (TocDataItem item in Subitems)
                item.CheckVisibility(dMapScale);
        }

        #endregion

        #region Private Methods

        private IEnumerable<ILayerContent> GetSublayers(ILayerContent layer)
        {
            if (!_bFlattenGroups || !(layer is GroupLayer))
                return layer.SublayerContents ?? new List<ILayerContent>();
            return GetLeaves(layer);
        }

        private static IEnumerable<ILayerContent> GetLeaves(ILayerContent layer)
        {
            foreach (ILayerContent sub in layer.SublayerContents)
            {
                if (sub is GroupLayer)
                    foreach (ILayerContent leaf in GetLeaves(sub)) yield return leaf;
                else
                    yield return sub;
            }
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        #endregion
    }
}
