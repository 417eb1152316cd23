/*
 * Holds the main layout's bindable state: a DataHelper exposed as the DataContexts dictionary, the
 * MapView shown in the layout, and a collection of ChildItem entries with a flag for whether that
 * area is visible. Any property change the DataHelper reports is re-raised as a DataContexts
 * change, so bindings on that dictionary read it again. Change notification goes through
 * INotifyPropertyChanged rather than dependency properties.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using System.Collections.ObjectModel;


using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;

namespace Extensibility
{
    public class MainLayoutModel : DependencyObject, INotifyPropertyChanged
    {
        #region Constructor
        public MainLayoutModel()
        {
            _Data = new DataHelper();
            // Subscribed once here, so every change the helper reports reaches
            // Data_PropertyChanged for the life of this model.
            _Data.PropertyChanged += Data_PropertyChanged;

            ChildItems = new ObservableCollection<ChildItem>();
        }

        #endregion

        #region Private Variables

        private DataHelper _Data;
        private MapView _mv;

        private bool _bChildItemsVisible = false;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the same DataHelper instance, so entries added through this dictionary belong to
        /// the helper whose changes are forwarded.
        /// </summary>
        public IDictionary<string, object> DataContexts { get { return _Data; } }

        public MapView MapViewContainerContent
        {
            get { return _mv; }
            // Settable only from inside this assembly.
            internal set { _mv = value; RaisePropertyChanged(); }
        }

        public ObservableCollection<ChildItem> ChildItems { get; private set; }
        public bool ChildItemsVisible
        {
            get { return _bChildItemsVisible; }
            set { _bChildItemsVisible = value; RaisePropertyChanged(); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Scans ChildItems and hides the area when no item is Visible; an empty collection also
        /// hides it.
        /// </summary>
        public void CheckChildItemsVisibility()
        {
            bool bHide = true;
            foreach (ChildItem ci in ChildItems)
            {
                if (ci.Visibility == System.Windows.Visibility.Visible)
                {
                    bHide = false;
                    break;
                }
            }
            // Only ever clears the flag; showing the area again is left to whoever sets
            // ChildItemsVisible.
            if (bHide) ChildItemsVisible = false;
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Event Handlers

        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Whatever property name the helper reports, listeners are told that DataContexts
            // changed.
            RaisePropertyChanged(nameof(DataContexts));
        }

        #endregion

        #region Private Methods

        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        #endregion
    }
}
