/*
 * Holds the navigation state shared by commands and tools: whether the map is ready, the view
 * scale and extent, the scale list and typed scale entry, and the extent history. The view reports
 * each finished navigation through NavigationCompleted, which records the extent and syncs the
 * scale helper. Commands and tools write ViewScale or ViewExtent, and change notifications carry
 * those values onward. Changing MapReady broadcasts CanExecuteNavCommand to enable or disable the
 * commands. The constructor requires AppViewExt.Current to exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Esri.ArcGISRuntime.Geometry;

using Extensibility;

namespace NavAddin
{
    public class NavModelExt : INotifyPropertyChanged
    {
        public HistoryHelper History;

        private bool _bMapReady = false;
        public bool MapReady
        {
            get { return _bMapReady; }
            set
            {
                _bMapReady = value;
                RaisePropertyChanged("MapReady");

                // Each assignment rebroadcasts the enabled state, even when the value is
                // unchanged.
                RaiseCanExecuteNavCommand();
            }
        }

        public ObservableCollection<String> ScaleItemsSource { get; private set; }

        /// <summary>
        /// Starting at -1 makes the constructor's assignment of 0 a real change, so the setter runs
        /// once during construction.
        /// </summary>
        private int _iScaleItemIndex = -1;
        public Int32 ScaleSelectedIndex
        {
            get { return _iScaleItemIndex; }
            set
            {
                if (value == _iScaleItemIndex) return;

                _iScaleItemIndex = value;
                RaisePropertyChanged("ScaleSelectedIndex");

                // NavigationCompleted sets this flag, so resetting the list to 0 there does not
                // push that entry's scale back to the map.
                if (_bOverride)
                {
                    _bOverride = false;
                    return;
                }

                double d = _sh.GetScale(_iScaleItemIndex);
                // A NaN result from the scale helper leaves ViewScale unchanged.
                if (Double.IsNaN(d)) return;
                ViewScale = d;
            }
        }

        private bool _bScaleVisible = false;
        private Visibility _visScale = Visibility.Collapsed;
        public Visibility ScaleVisibility
        {
            get { return _visScale; }
            set
            {
                _visScale = value;
                RaisePropertyChanged("ScaleVisibility");
            }
        }
        public bool IsScaleVisible
        {
            get { return _bScaleVisible; }
            set
            {
                _bScaleVisible = value;
                if (_bScaleVisible)
                    ScaleVisibility = Visibility.Visible;
                else
                    ScaleVisibility = Visibility.Collapsed;
            }
        }

        public string ScaleText { get; set; }
        public ICommand ScaleEnteredCommand { get; private set; }

        private double _dViewScale;
        public double ViewScale
        {
            get { return _dViewScale; }
            set
            {
                // Equal values raise no notification, so setting the current scale again does not
                // trigger another zoom.
                if (value == ViewScale) return;

                _dViewScale = value;
                RaisePropertyChanged("ViewScale");
            }
        }

        private Envelope _envViewExtent;
        public Envelope ViewExtent
        {
            get { return _envViewExtent; }
            set
            {
                _envViewExtent = value;
                RaisePropertyChanged("ViewExtent");
            }
        }

        public double ViewUnitsPerPixel { get; set; }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged

        #region CanExecuteNavCommand

        public event EventHandler<NotifyCanExecuteArgs> CanExecuteNavCommand;

        #endregion CanExecuteNavCommand

        public static NavModelExt Current { get; private set; }

        private ScaleHelper _sh;

        public NavModelExt()
        {
            Current = this;

            this.History = new HistoryHelper();
            _sh = new ScaleHelper();
            this.ScaleItemsSource = _sh.ScaleItems;

            this.ScaleSelectedIndex = 0;

            AppViewExt.Current.MapChanged += App_MapChanged;

            CommandHelper ch = new CommandHelper(true);
            ch.AddExecuteAction(ExecuteScaleEntered, null);
            this.ScaleEnteredCommand = ch;
        }

        /// <summary>
        /// The history stores the extent together with its units-per-pixel, and the scale helper is
        /// given the new scale before the list is reset.
        /// </summary>
        public void NavigationCompleted()
        {
            bool b = this.History.AddExtent(this.ViewExtent, this.ViewUnitsPerPixel);
            b = _sh.SetScale(this.ViewScale);
            // This assignment broadcasts CanExecuteNavCommand with true, which enables the
            // commands bound to that event.
            if (!this.MapReady) this.MapReady = true;

            //reset List index on previous 
            if (this.ScaleSelectedIndex == 0) return;
            // The override flag makes the setter swallow this reset instead of applying entry 0's
            // scale to the map.
            _bOverride = true;
            this.ScaleSelectedIndex = 0;
        }

        private bool _bOverride = false;

        /// <summary>
        /// A new map clears the history, so previous and next cannot jump to extents from the old
        /// map.
        /// </summary>
        private void App_MapChanged(object sender, MapChangedArgs e)
        {
            this.History.Reset();
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        private void RaiseCanExecuteNavCommand()
        {
            if (CanExecuteNavCommand == null) return;

            // Commands receive MapReady as their CanExecute value.
            NotifyCanExecuteArgs e = new NotifyCanExecuteArgs();
            e.CanExecute = this.MapReady;
            CanExecuteNavCommand(this, e);
        }

        private void ExecuteScaleEntered(object parameter)
        {
            // Typed input is ignored until the map is ready, and text the scale helper cannot read
            // gives NaN, which changes nothing.
            if (!this.MapReady) return;
            String sScale = this.ScaleText;
            double dScale = _sh.GetScale(sScale);
            if (Double.IsNaN(dScale)) return;
            this.ViewScale = dScale;
        }
    }
}
