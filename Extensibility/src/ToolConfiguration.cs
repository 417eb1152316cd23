/*
 * Holds the settings for one map tool: cursor, sketch mode, selection color, and flags for
 * geometry collection, tapping, rubber-band sketching and one-shot use. The sketch style and edit
 * configuration setters store new copies instead of the objects passed in. Clone goes through
 * those setters, so a clone and its source do not share those two objects.
 */
using System.Drawing;
using Esri.ArcGISRuntime.UI;
using System.Windows.Input;

namespace Extensibility
{
    public class ToolConfiguration
    {
        private SketchStyle _style = new SketchStyle();

        public SketchStyle SketchStyle
        {
            get { return _style; }
            // Every symbol is cloned into a new SketchStyle, so later changes to the caller's
            // style do not reach this configuration. The value and each of its symbol members must
            // be non-null, or Clone throws.
            set
            {
                var v = value;
                _style = new SketchStyle
                {
                    FeedbackFillSymbol = v.FeedbackFillSymbol.Clone(),
                    FeedbackLineSymbol = v.FeedbackLineSymbol.Clone(),
                    FeedbackVertexSymbol = v.FeedbackVertexSymbol.Clone(),
                    FillSymbol = v.FillSymbol.Clone(),
                    LineSymbol = v.LineSymbol.Clone(),
                    MidVertexSymbol = v.MidVertexSymbol.Clone(),
                    RotateSymbol = v.RotateSymbol.Clone(),
                    ScaleSymbol = v.ScaleSymbol.Clone(),
                    SelectedMidVertexSymbol = v.SelectedMidVertexSymbol.Clone(),
                    SelectedVertexSymbol = v.SelectedVertexSymbol.Clone(),
                    ShowNumbersForVertices = v.ShowNumbersForVertices,
                    TransformBoxSymbol = v.TransformBoxSymbol.Clone(),
                    VertexSymbol = v.VertexSymbol.Clone(),
                    VertexTextSymbol = v.VertexTextSymbol.Clone()
                };
            }
        }

        private SketchEditConfiguration _config = new SketchEditConfiguration();

        public SketchEditConfiguration EditConfiguration
        {
            get { return _config; }
            // Copies the six edit flags into a new object, so the caller's instance can change
            // without affecting this tool. The value must be non-null.
            set
            {
                var v = value;
                _config = new SketchEditConfiguration
                {
                    AllowMove = v.AllowMove,
                    AllowRotate = v.AllowRotate,
                    AllowVertexEditing = v.AllowVertexEditing,
                    RequireSelectionBeforeDrag = v.RequireSelectionBeforeDrag,
                    ResizeMode = v.ResizeMode,
                    VertexEditMode = v.VertexEditMode
                };
            }
        }

        /// <summary>
        /// The Cursor and Color fields are copied as they are, while the style and edit
        /// configuration are rebuilt as copies through their setters.
        /// </summary>
        public ToolConfiguration Clone()
        {
            var v = new ToolConfiguration
            {
                Cursor = Cursor,
                SketchType = SketchType,
                SelectionColor = SelectionColor,
                CollectGeometry = CollectGeometry,
                Editable = Editable,
                SingleTapCreatesPoint = SingleTapCreatesPoint,
                PointPixelTolerance = PointPixelTolerance,
                DoubleTapToFinish = DoubleTapToFinish,
                RubberBand = RubberBand,
                OneShot = OneShot,
                SketchStyle = SketchStyle,
                EditConfiguration = EditConfiguration
            };
            return v;
        }

        public Cursor Cursor = Cursors.Arrow;
        public SketchCreationMode SketchType = SketchCreationMode.Point;
        public Color SelectionColor = Color.Transparent;
        public bool CollectGeometry = true;
        public bool Editable = true;
        public bool SingleTapCreatesPoint = false;
        /// <summary>
        /// NaN or any value at or below zero leaves a tapped point unchanged. For example, a
        /// tolerance of 3 at 2 map units per pixel makes a box reaching 6 units on each side of the
        /// point.
        /// </summary>
        public double PointPixelTolerance = double.NaN;
        public bool DoubleTapToFinish = false;
        public bool RubberBand = false;
        /// <summary>
        /// When true, one geometry is collected and then the default configuration is restored.
        /// When false, collection repeats until it is interrupted.
        /// </summary>
        public bool OneShot = false;

        // This global constant provides our workaround for the known issue with RubberBand
        // described in the Known Issues link.  If the workaround produces an unacceptable 
        // situation for your tool within this app, you can establish a custom subclass
        //of a tool with this member = false and do so without invoking the workaround
        public static bool RubberBandWorkaround = true;
    }
}
