/*
 * The measure window. The user picks line, area or feature and the units; the running value
 * follows the sketch, and the final one is put on the map as a labelled measure graphic.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Esri.ArcGISRuntime.Geometry;

using Extensibility;

namespace QueryAddin
{
    /// <summary>
    /// Keeps the measure mode, the units and the last measured geometry. The length and area texts
    /// are recomputed whenever the geometry or the units change, so switching units redisplays the
    /// current measure.
    /// </summary>
    public class MeasureDialogModel : IWindowContent, INotifyPropertyChanged
    {
        /// <summary>
        /// Set after the child window is first created, so that Open creates it only once.
        /// </summary>
        private bool _bCreated = false;
        /// <summary>
        /// Starts in line mode with meters and square meters.
        /// </summary>
        private MeasureType _MeasureType = MeasureType.Line;
        private MeasureLinearUnits _LinearUnits = MeasureLinearUnits.Meters;
        private MeasureAreaUnits _AreaUnits = MeasureAreaUnits.SquareMeters;
        /// <summary>
        /// The geometry last shown, kept so that changing the units can recompute the texts.
        /// </summary>
        private Geometry _geomLast;
        private string _sLength = "";
        private string _sArea = "";
        private string _sStatus = "";

        public MeasureDialogModel()
        {
            // None is left out of both unit lists, so it cannot be chosen.
            LinearUnitsSource = new ObservableCollection<MeasureLinearUnits>(
                Enum.GetValues(typeof(MeasureLinearUnits)).Cast<MeasureLinearUnits>().Where(u => u != MeasureLinearUnits.None));
            AreaUnitsSource = new ObservableCollection<MeasureAreaUnits>(
                Enum.GetValues(typeof(MeasureAreaUnits)).Cast<MeasureAreaUnits>().Where(u => u != MeasureAreaUnits.None));
            CommandHelper ch = new CommandHelper(true);
            ch.AddExecuteAction(ExecuteClear);
            ClearCommand = ch;
        }

        #region Public Properties

        /// <summary>
        /// These work like radio buttons: setting one to true switches the mode, and setting one to
        /// false is ignored, because the option turned on makes the change.
        /// </summary>
        public bool IsLine { get { return _MeasureType == MeasureType.Line; } set { if (value) SetMeasureType(MeasureType.Line); } }
        public bool IsArea { get { return _MeasureType == MeasureType.Area; } set { if (value) SetMeasureType(MeasureType.Area); } }
        public bool IsFeature { get { return _MeasureType == MeasureType.Feature; } set { if (value) SetMeasureType(MeasureType.Feature); } }

        public ObservableCollection<MeasureLinearUnits> LinearUnitsSource { get; private set; }
        public MeasureLinearUnits LinearUnitsSelectedItem
        {
            get { return _LinearUnits; }
            // The texts are recomputed at once from the last geometry, or cleared when there is
            // none.
            set { _LinearUnits = value; RaisePropertyChanged(); ShowMeasure(_geomLast); }
        }

        public ObservableCollection<MeasureAreaUnits> AreaUnitsSource { get; private set; }
        public MeasureAreaUnits AreaUnitsSelectedItem
        {
            get { return _AreaUnits; }
            set { _AreaUnits = value; RaisePropertyChanged(); ShowMeasure(_geomLast); }
        }

        public string LengthText { get { return _sLength; } private set { _sLength = value; RaisePropertyChanged(); } }
        public string AreaText { get { return _sArea; } private set { _sArea = value; RaisePropertyChanged(); } }
        public string StatusText { get { return _sStatus; } private set { _sStatus = value; RaisePropertyChanged(); } }

        /// <summary>Removes the measure graphics from the map.</summary>
        public ICommand ClearCommand { get; private set; }

        #endregion

        #region IWindowContent

        public string Title { get { return "Measure"; } }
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
                // Passes the add-in name, the view name and this model as the window's content.
                MapApplication.Current.CreateChildWindow("QueryAddin", "MeasureDialog", this);
                _bCreated = true;
            }
            // ShowWindow is raised on every call; if nothing has subscribed, the window is not
            // shown.
            if (ShowWindow == null) return;
            ShowWindow(this, new EventArgs());
        }

        public void MeasureProgress(Geometry geom)
        {
            // Clears an earlier status such as "No feature found." once a new sketch is in
            // progress.
            StatusText = "";
            ShowMeasure(geom);
        }

        /// <summary>
        /// Shows the final measure and labels it on the map; in feature mode the measured shape
        /// is the first visible feature that the sketched geometry identifies.
        /// </summary>
        public async void MeasureComplete(Geometry geom)
        {
            if (geom == null) return;
            // In feature mode, the sketch only picks a feature: the found feature's geometry
            // replaces it and is both measured and drawn.
            if (_MeasureType == MeasureType.Feature)
            {
                StatusText = "Looking for a feature...";
                geom = await QueryModelExt.Current.IdentifyEngine.FindFeatureGeometry(geom);
                // When no feature is found, the texts and graphics from the earlier measure are
                // left as they were.
                if (geom == null)
                {
                    StatusText = "No feature found.";
                    return;
                }
                StatusText = "";
            }
            ShowMeasure(geom);

            string sLabel;
            // Feature labels are built by UnitsHelper from both units. Area and line labels reuse
            // the texts that ShowMeasure has just set, so a zero measure gives an empty label.
            if (_MeasureType == MeasureType.Feature)
                sLabel = UnitsHelper.GetMeasureFeatureLabel(geom, new MeasureLinearUnit(_LinearUnits), new MeasureAreaUnit(_AreaUnits));
            else if (_MeasureType == MeasureType.Area)
                sLabel = AreaText;
            else
                sLabel = LengthText;

            // The old measure graphic is removed first, so that only one is on the map at a time.
            QueryViewExt.Current.ProcessGraphic(new GraphicParameters { Action = GraphicAction.ClearMeasure });
            QueryViewExt.Current.ProcessGraphic(new GraphicParameters { Action = GraphicAction.AddMeasure, Geometry = geom, Label = sLabel });
        }

        #endregion

        #region Private Methods

        private void SetMeasureType(MeasureType mt)
        {
            _MeasureType = mt;
            RaisePropertyChanged("IsLine");
            RaisePropertyChanged("IsArea");
            RaisePropertyChanged("IsFeature");
            // The measure tool is told about the new mode so that the sketch matches it.
            QueryTools.Current.SetMeasureType(mt);
        }

        private void ShowMeasure(Geometry geom)
        {
            // Stored even when null, so changing the units after a clear shows nothing.
            _geomLast = geom;
            if (geom == null)
            {
                LengthText = "";
                AreaText = "";
                return;
            }
            // Length and area are both computed in every mode; Format blanks a zero value, so a
            // geometry with no area gets an empty AreaText.
            LengthText = Format(UnitsHelper.GetMeasureLength(geom, new MeasureLinearUnit(_LinearUnits)));
            AreaText = Format(UnitsHelper.GetMeasureArea(geom, new MeasureAreaUnit(_AreaUnits)));
        }

        private static string Format(Measurement m)
        {
            // Zero gives an empty string rather than a number. Otherwise N2 gives two decimals
            // with group separators, so 1234.567 becomes "1,234.57" followed by the units
            // (separators depend on the culture).
            if (m.Value == 0) return "";
            return m.Value.ToString("N2") + " " + m.Units;
        }

        private void ExecuteClear(object parameter)
        {
            // Resets the texts and the stored geometry before removing the graphic.
            ShowMeasure(null);
            QueryViewExt.Current.ProcessGraphic(new GraphicParameters { Action = GraphicAction.ClearMeasure });
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        #endregion
    }
}
