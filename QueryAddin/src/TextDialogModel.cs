/*
 * Backs a WPF dialog that places a new map text label or edits an existing one. A private
 * constructor, reached only through OpenNew or OpenExisting, fills private fields either with
 * defaults or from an existing MapTextModel, and the view binds to those fields. Every setter goes
 * through RaisePropertyChanged, which also marks the dialog as changed so that "Apply" becomes
 * enabled. The model is also its own ICommand: the view passes it a clicked color Shape or a
 * string such as "SetColor", "OK", "Cancel" or "Apply". ApplyValues copies the fields onto the
 * MapTextModel, and the first OK or Apply for a new label adds it to the map.
 */
using Esri.ArcGISRuntime.Geometry;
using Extensibility;
using System.Windows.Shapes;
using System.Windows;
using System;

using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Windows.Media;
using System.Collections.ObjectModel;

namespace QueryAddin
{
    public class TextDialogModel : INotifyPropertyChanged, ICommand, IDialogContent
    {
        #region Variables and Properties
        /// <summary>
        /// Sizes offered in the size list; they are copied into FontSizesSource once for each
        /// dialog.
        /// </summary>
        private static double[] FontSizes= new double[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

        /// <summary>
        /// Compared with each system family's ToString(); if no family matches, a new label starts
        /// with a null font family.
        /// </summary>
        private const string DefaultFontFamily = "Arial";
        private const double DefaultFontSize = 11;

        /// <summary>
        /// Anchor point for a new label. It is null when editing an existing label and is read only
        /// by Create.
        /// </summary>
        private MapPoint _pt=null;
        /// <summary>
        /// True once the label is on the map, either from construction or after Create, so that
        /// later OK or Apply calls only UpdateLayout instead of adding a second label.
        /// </summary>
        private bool _bExisting = false;
        /// <summary>
        /// Set by every RaisePropertyChanged and cleared by Apply; it alone decides whether "Apply"
        /// can execute. The constructor assigns fields directly, so this starts as false.
        /// </summary>
        private bool _bUpdated = false;
        /// <summary>
        /// The label being edited. Its styling stays in the local fields until ApplyValues writes
        /// it here.
        /// </summary>
        private MapTextModel _mt;
        private string _sText;

        #region TextDialog properties

        private FontFamily _FontFamily;
        private double _dFontSize;
        private FontWeight _FontWeight;
        private FontStyle _FontStyle;
        private TextDecorationCollection _TextDecorations;
        private bool _bColorGrid;
        private Brush _brushForeground;
        private double _dAngle;
        private TextAlignment _TextAlignment;

        public string Text
        {
            get { return _sText; }
            set { _sText = value; RaisePropertyChanged(); }
        }

        public ObservableCollection<FontFamily> FontFamiliesSource { get; private set; }
        public FontFamily FontFamiliesSelectedItem
        {
            get { return _FontFamily; }
            set { _FontFamily = value; RaisePropertyChanged(); }
        }

        public ObservableCollection<double> FontSizesSource { get; private set; }
        public double FontSizesSelectedItem
        {
            get { return _dFontSize; }
            set { _dFontSize = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Any weight other than Bold reads as false, and clearing the box sets Normal, so a
        /// SemiBold label becomes Normal once the box is cleared.
        /// </summary>
        public bool IsBold
        {
            get { return _FontWeight == FontWeights.Bold; }
            set
            {
                if (value) _FontWeight = FontWeights.Bold; else _FontWeight = FontWeights.Normal;
                RaisePropertyChanged();
            }
        }

        public bool IsItalic
        {
            get { return _FontStyle == FontStyles.Italic; }
            set
            {
                if (value) _FontStyle = FontStyles.Italic; else _FontStyle = FontStyles.Normal;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A reference comparison with the shared TextDecorations.Underline collection; clearing
        /// the box sets null, which means no decoration.
        /// </summary>
        public bool IsUnderline
        {
            get { return _TextDecorations == TextDecorations.Underline; }
            set
            {
                if (value) _TextDecorations = TextDecorations.Underline; else _TextDecorations = null;
                RaisePropertyChanged();
            }
        }

        #endregion TextDialog Properties

        #region ColorPanel properties

        /// <summary>
        /// Returns the model itself, so every button and color swatch in the view routes to
        /// CanExecute and Execute.
        /// </summary>
        public ICommand Command { get { return this; } }

        public bool ColorGridVisible
        {
            get { return _bColorGrid; }
            set { _bColorGrid = value; RaisePropertyChanged(); }
        }

        public Brush FontColor
        {
            get { return _brushForeground; }
            set { _brushForeground = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Only input that parses as a double raises a change. ApplyValues negates the angle shown
        /// here before writing it to the label.
        /// </summary>
        public string TextAngle
        {
            get { return _dAngle.ToString(); }
            set
            {
                if (!double.TryParse(value, out double dAngle) ) return;
                _dAngle = dAngle;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setting false does nothing. The radio-style group updates because SetTextAlignment
        /// raises all four names whenever an option is chosen.
        /// </summary>
        public bool IsAlignLeft
        {
            get { return _TextAlignment == TextAlignment.Left; }
            set { if (value) SetTextAlignment(TextAlignment.Left); }
        }

        public bool IsAlignCenter
        {
            get { return _TextAlignment == TextAlignment.Center; }
            set { if (value) SetTextAlignment(TextAlignment.Center); }
        }

        public bool IsAlignRight
        {
            get { return _TextAlignment == TextAlignment.Right; }
            set { if (value) SetTextAlignment(TextAlignment.Right); }
        }

        public bool IsAlignFull
        {
            get { return _TextAlignment == TextAlignment.Justify; }
            set { if (value) SetTextAlignment(TextAlignment.Justify); }
        }

        #endregion ColorPanel Properties
        #endregion Variables and Properties

        public event PropertyChangedEventHandler PropertyChanged;

        #region ICommand Implementation
        /// <summary>
        /// Shapes are color swatches and are always enabled, while non-strings and unknown strings
        /// are disabled. For example, "Apply" stays disabled until some property changes after
        /// construction or after the last Apply.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (parameter is Shape) return true;

            string msg = parameter as string;
            if (msg == null) return false;

            switch (msg)
            {
                case "SetColor":
                case "OK":
                case "Cancel": return true;
                case "Apply": return _bUpdated;
            }

            return false;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // The swatch's Fill becomes the font color and the grid closes. The shape is not a
            // string, so the method returns at the null check below.
            if (parameter is Shape)
            {
                Shape oShape = (System.Windows.Shapes.Shape)parameter;
                FontColor = oShape.Fill;
                ColorGridVisible = false;
            }

            string msg = parameter as string;
            if (msg == null) return;

            switch (msg)
            {
                case "SetColor": ColorGridVisible = true; break;
                case "OK": OK(); break;
                case "Cancel": Cancel(); break;
                case "Apply": Apply(); break;
            }
        }
        #endregion

        #region IDialogContent implementation
        public string Title
        {
            get { return "Add Text"; }
        }
        public bool Closable
        {
            get { return true; }
        }

        public event EventHandler<EventArgs> DialogOK;
        public event EventHandler<EventArgs> DialogCancel;

        #endregion

        /// <summary>
        /// Anything that is not a MapPoint, including null, opens no dialog.
        /// </summary>
        public static void OpenNew(Esri.ArcGISRuntime.Geometry.Geometry geom)
        {
            MapPoint pt = geom as MapPoint;
            if (pt == null) return;

            TextDialogModel oTextDialogModel = new TextDialogModel(pt, null);
            MapApplication.Current.CreateChildWindow("QueryAddin", "TextDialog", oTextDialogModel);
        }

        /// <summary>
        /// A null label opens no dialog.
        /// </summary>
        public static void OpenExisting(MapTextModel mt)
        {
            if (mt == null) return;

            TextDialogModel oTextDialogModel = new TextDialogModel(null, mt);
            MapApplication.Current.CreateChildWindow("QueryAddin", "TextDialog", oTextDialogModel);
        }

        #region private methods

        private TextDialogModel(MapPoint pt, MapTextModel mt)
        {
            _pt = pt;
            _mt = mt;
            _bExisting = (_mt != null);
            if (!_bExisting) _mt = new MapTextModel();
            // The label stays marked as selected while the dialog is open. OK and Cancel clear the
            // mark, and Apply keeps it.
            _mt.MapTextIsSelected = true;

            FontFamily ff = null;
            FontFamiliesSource = new System.Collections.ObjectModel.ObservableCollection<FontFamily>();
            // The loop does not stop at a match so that every system font fills the list; if
            // several match, the last family named DefaultFontFamily wins.
            foreach (FontFamily f in Fonts.SystemFontFamilies)
            {
                FontFamiliesSource.Add(f);
                if (f.ToString() != DefaultFontFamily) continue;
                ff = f;
            }

            FontSizesSource = new System.Collections.ObjectModel.ObservableCollection<double>();
            foreach (double size in FontSizes) FontSizesSource.Add(size);

            if (_bExisting)
            {
                _sText = _mt.MapTextValue;
                _FontFamily = _mt.MapTextFontFamily;
                _dFontSize = _mt.MapTextFontSize;
                _FontWeight = _mt.MapTextFontWeight;
                _FontStyle = _mt.MapTextFontStyle;
                _TextDecorations = _mt.MapTextDecorations;
                _brushForeground = _mt.MapTextForeground;
                // The label stores its angle with the opposite sign, so a label with MapTextAngle
                // -30 shows 30 in the dialog; ApplyValues negates it back.
                _dAngle = -_mt.MapTextAngle;
                _TextAlignment = _mt.MapTextAlignment;
            }
            else
            {
                _sText = "Text";
                _FontFamily = ff;
                _dFontSize = DefaultFontSize;
                _FontWeight = FontWeights.Normal;
                _FontStyle = FontStyles.Normal;
                _TextDecorations = null;
                _brushForeground = Brushes.Black;
                _dAngle = 0;
                _TextAlignment = TextAlignment.Left;

                // Writes the defaults into the new MapTextModel at once. The label reaches the map
                // only when OK or Apply calls Create.
                ApplyValues();
            }

            _bColorGrid = false;
        }

        /// <summary>
        /// Each change, including each of the four raised by SetTextAlignment, marks the dialog as
        /// changed and re-queries the command state before it notifies the bindings.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName]string sPropertyName = null)
        {
            _bUpdated = true;

            RaiseCanExecuteChanged();

            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        private void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged == null) return;
            CanExecuteChanged(this, new System.EventArgs());
        }

        private void ApplyValues()
        {
            _mt.MapTextValue = _sText;
            _mt.MapTextFontFamily = _FontFamily;
            _mt.MapTextFontSize = _dFontSize;
            _mt.MapTextFontWeight = _FontWeight;
            _mt.MapTextFontStyle= _FontStyle;
            _mt.MapTextDecorations = _TextDecorations;
            _mt.MapTextForeground = _brushForeground;
            _mt.MapTextAngle= -_dAngle;
            _mt.MapTextAlignment = _TextAlignment;
        }

        private void SetTextAlignment(TextAlignment ta)
        {
            _TextAlignment = ta;
            RaisePropertyChanged("IsAlignLeft");
            RaisePropertyChanged("IsAlignCenter");
            RaisePropertyChanged("IsAlignRight");
            RaisePropertyChanged("IsAlignFull");
        }

        /// <summary>
        /// Writes the values and clears the selection. A new label is then created at _pt and an
        /// existing one is refreshed, and finally DialogOK lets the host close the dialog.
        /// </summary>
        private void OK()
        {
            ApplyValues();
            _mt.MapTextIsSelected = false;

            if (!_bExisting) Create();
            else _mt.UpdateLayout();

            if (DialogOK == null) return;
            DialogOK.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Values already written by Apply stay on the label; Cancel only clears the selection and
        /// raises DialogCancel.
        /// </summary>
        private void Cancel()
        {
            _mt.MapTextIsSelected = false;

            if (DialogCancel == null) return;
            DialogCancel.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// After the first Apply creates the label, _bExisting is true, so later Applies only
        /// refresh it. Clearing _bUpdated and raising CanExecuteChanged disables "Apply" until the
        /// next edit.
        /// </summary>
        private void Apply()
        {
            ApplyValues();
            _mt.MapTextIsSelected = true;

            if (!_bExisting) Create();
            else _mt.UpdateLayout();

            _bUpdated = false;
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sends an AddMapText request with the anchor point and the label to QueryViewExt. Setting
        /// _bExisting afterwards makes sure the label is added only once.
        /// </summary>
        private void Create()
        {
            GraphicParameters gp = new GraphicParameters();
            gp.Action = GraphicAction.AddMapText;
            gp.Geometry = _pt;
            gp.MapText = _mt;
            QueryViewExt.Current.ProcessGraphic(gp);

            _bExisting = true; 
        }

        #endregion
    }
}
