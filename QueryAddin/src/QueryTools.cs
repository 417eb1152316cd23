/*
 * Builds five map sketch tools (identify, measure, highlighter, eraser, text) and exposes their
 * commands, checked flags, icons and tooltips as bindable properties. Init, run from the
 * constructor, creates each tool through CreateTool, which stores it by type, hooks its activate,
 * deactivate and completion handlers, and writes its sketch configuration. Activating a tool
 * records its type and marks it checked. When a sketch finishes, ToolHelper_ToolComplete uses that
 * recorded type to send the geometry to the identify or measure dialog, to
 * QueryViewExt.Current.ProcessGraphic as a highlight or erase action, or to a new text note.
 * SetMeasureType and the two menu handlers rewrite a stored tool's configuration and then run its
 * execute command.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using Extensibility;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.Symbology;

namespace QueryAddin
{
  public class QueryTools : INotifyPropertyChanged
  {
    /// <summary>
    /// Holds the most recently constructed instance, so constructing a second QueryTools replaces
    /// this handle.
    /// </summary>
    public static QueryTools Current { get; private set; }

    public QueryTools()
    {
      // Set an instance handle
      Current = this;

      // Initialize tools
      Init();
    }

    /// <summary>
    /// Used as PointPixelTolerance by the identify and eraser tools, whose circle sketches also
    /// accept a single tap as a point.
    /// </summary>
    public const double PixelTolerance = 3.0;

    // Identify
    public ICommand IdentifyCommand { get; private set; }

    private bool _bIdentifyChecked = false;
    /// <summary>
    /// The setter raises the change notification on every write, even when the value is unchanged.
    /// ExecuteActivate sets it true and ExecuteDeactivate sets it false; the other checked flags
    /// work the same way.
    /// </summary>
    public bool IdentifyToolChecked
    {
      get { return _bIdentifyChecked; }
      set 
      {
        _bIdentifyChecked = value;
        RaisePropertyChanged("IdentifyToolChecked");
      }
    }

    // Measure
    public ICommand MeasureCommand { get; private set; }

    private bool _bMeasureChecked = false;
    public bool MeasureToolChecked
    {
      get { return _bMeasureChecked; }
      set 
      {
        _bMeasureChecked = value;
        RaisePropertyChanged("MeasureToolChecked");
      }
    }

    // Highlighter
    public ICommand HighlighterCommand { get; private set; }

    private Image _imgHighlighterIcon = null;
    /// <summary>
    /// Init sets this to the yellow icon, and ExecuteHighlighterMenu replaces it whenever a colour
    /// is chosen, so the toolbar button shows the current colour.
    /// </summary>
    public Image HighlighterIcon
    {
      get { return _imgHighlighterIcon; }
      set
      {
        _imgHighlighterIcon = value;
        RaisePropertyChanged("HighlighterIcon");
      }
    }

    private bool _bHighlighterChecked = false;
    public bool HighlighterToolChecked
    {
      get { return _bHighlighterChecked; }
      set 
      { 
        _bHighlighterChecked = value;
        RaisePropertyChanged("HighlighterToolChecked");
      }
    }

    private string _sHighlighterText;
    /// <summary>
    /// Tooltip paired with HighlighterIcon and refreshed at the same moments.
    /// </summary>
    public string HighlighterText
    {
      get { return _sHighlighterText; }
      set 
      {
        _sHighlighterText = value;
        RaisePropertyChanged("HighlighterText");
      }
    }

    /// <summary>
    /// ExecuteHighlighterMenu expects the chosen menu item's name as the parameter of this command.
    /// </summary>
    public ICommand HighlighterMenuCommand { get; private set; }

    // Eraser
    public ICommand EraserCommand { get; private set; }

    private Image _imgEraserIcon = null;
    /// <summary>
    /// Init starts this at the entire-erase icon, and ExecuteEraserMenu replaces it whenever a size
    /// is chosen.
    /// </summary>
    public Image EraserIcon
    {
      get { return _imgEraserIcon; }
      set
      {
        _imgEraserIcon = value;
        RaisePropertyChanged("EraserIcon");
      }
    }

    private bool _bEraserChecked = false;
    public bool EraserToolChecked
    {
      get { return _bEraserChecked; }
      set 
      { 
        _bEraserChecked = value;
        RaisePropertyChanged("EraserToolChecked");
      }
    }

    private string _sEraserText;
    public string EraserText
    {
      get { return _sEraserText; }
      set 
      {
        _sEraserText = value;
        RaisePropertyChanged("EraserText");
      }
    }

    public ICommand EraserMenuCommand { get; private set; }

    // Text
    public ICommand TextCommand { get; private set; }

    private bool _bTextChecked = false;
    public bool TextToolChecked
    {
      get { return _bTextChecked; }
      set 
      {
        _bTextChecked = value;
        RaisePropertyChanged("TextToolChecked");
      }
    }

    // Common variables
    private QueryToolType _ToolType = QueryToolType.None;
    /// <summary>
    /// These defaults match the first configuration CreateTool gives each tool: freehand line
    /// measurement, yellow highlight and whole-graphic erase.
    /// </summary>
    private MeasureType _MeasureType = MeasureType.Line;
    private HighlighterType _HighlighterType = HighlighterType.Yellow;
    private EraserType _EraserType = EraserType.Entire;

    /// <summary>
    /// Created on first use and then reused on every later activation.
    /// </summary>
    private IdentifyDialogModel _IdentifyDialog = null;
    private MeasureDialogModel _MeasureDialog = null;

    /// <summary>
    /// Holds one ToolHelper per tool type and is filled by CreateTool. SetMeasureType and the menu
    /// handlers index it directly, so Init must run before they are called.
    /// </summary>
    private Dictionary<QueryToolType, ToolHelper> _QueryTools =
                                                  new Dictionary<QueryToolType, ToolHelper>();

    /// <summary>
    /// Shows one given feature in the identify dialog without any sketch, creating the dialog on
    /// first use just as activating the identify tool does.
    /// </summary>
    public void IdentifyFeature(IQueryableLayer pLyr, Esri.ArcGISRuntime.Data.Feature Feat, 
                                bool QueryRelated)
    {
      if (_IdentifyDialog == null) _IdentifyDialog = new IdentifyDialogModel();
      _IdentifyDialog.Open();
      _IdentifyDialog.IdentifyFeature(pLyr, Feat, QueryRelated);
    }

    /// <summary>
    /// Rewrites the stored measure tool's sketch for the chosen mode and then runs its execute
    /// command. Example: Area switches the sketch to a freehand polygon, clears the line symbol and
    /// draws only the area fill symbol.
    /// </summary>
    public void SetMeasureType(MeasureType mt)
    {
      _MeasureType = mt;
      // Set the measure tool configuration
      ToolHelper th = _QueryTools[QueryToolType.Measure];
      ToolConfiguration tc = th.Configuration;
      switch (mt)
      {
        case MeasureType.Line:
        tc.SketchType = SketchCreationMode.FreehandLine;
        tc.SketchStyle.LineSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.MeasureLine);
        tc.SketchStyle.FillSymbol = null;
        break;
        case MeasureType.Area:
        tc.SketchType = SketchCreationMode.FreehandPolygon;
        tc.SketchStyle.LineSymbol = null;
        tc.SketchStyle.FillSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.MeasureArea);
        break;
        // Feature mode sketches a single point and draws no symbol at all.
        case MeasureType.Feature:
        tc.SketchType = SketchCreationMode.Point;
        tc.SketchStyle.LineSymbol = null;
        tc.SketchStyle.FillSymbol = null;
        break;
      }
      th.ExecuteCommand.Execute(null);
    }

    /// <summary>
    /// Only the measure tool raises this, because CreateTool subscribes it for Measure alone. It
    /// passes each in-progress geometry to the measure dialog.
    /// </summary>
    private void ToolHelper_ToolProgress(object sender, ToolHelper.NotifyToolArgs e)
    {
      _MeasureDialog.MeasureProgress(e.Geometry);
    }

    /// <summary>
    /// Dispatch depends on _ToolType, the type stored by the latest ExecuteActivate, and not on
    /// which ToolHelper raised the event. When _ToolType is None, no case matches and the geometry
    /// is dropped.
    /// </summary>
    private void ToolHelper_ToolComplete(object sender, ToolHelper.NotifyToolArgs e)
    {
      GraphicParameters gParams;
      switch (_ToolType)
      {
        case QueryToolType.Identify:
        _IdentifyDialog.Identify(e.Geometry);
        break;
        case QueryToolType.Measure:
        _MeasureDialog.MeasureComplete(e.Geometry);
        break;
        case QueryToolType.Highlighter:
        gParams = new GraphicParameters();
        // The colour chosen in the highlighter menu picks one of three add-highlight actions, and
        // the drawn square is passed on as the geometry.
        switch (_HighlighterType)
        {
          case HighlighterType.Yellow:
          gParams.Action = GraphicAction.AddHighlightYellow;
          break;
          case HighlighterType.Blue:
          gParams.Action = GraphicAction.AddHighlightBlue;
          break;
          case HighlighterType.Green:
          gParams.Action = GraphicAction.AddHighlightGreen;
          break;
        }
        gParams.Geometry = e.Geometry;
        QueryViewExt.Current.ProcessGraphic(gParams);
        break;
        case QueryToolType.Eraser:
        gParams = new GraphicParameters();
        // Entire erase arrives as a circle or tapped point and the sized erasers as a square, as
        // set in ExecuteEraserMenu. The size travels only in the action, while the geometry is
        // passed on as drawn.
        switch (_EraserType)
        {
          case EraserType.Entire:
          gParams.Action = GraphicAction.EraseHighlightEntire;
          break;
          case EraserType.Small:
          gParams.Action = GraphicAction.EraseHighlightSmall;
          break;
          case EraserType.Medium:
          gParams.Action = GraphicAction.EraseHighlightMedium;
          break;
          case EraserType.Large:
          gParams.Action = GraphicAction.EraseHighlightLarge;
          break;
        }
        gParams.Geometry = e.Geometry;
        QueryViewExt.Current.ProcessGraphic(gParams);
        break;
        case QueryToolType.Text:
        // OpenNew is called on the type itself, so no text dialog is kept in a field here.
        TextDialogModel.OpenNew(e.Geometry);
        break;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName would fill in the name, but every caller here passes it explicitly. Nothing
    /// is raised while no handler is subscribed.
    /// </summary>
    private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
    {
      if (PropertyChanged == null) return;
      PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
    }

    /// <summary>
    /// Creates the five tools and keeps each one's execute command for binding. The highlighter and
    /// eraser icons and tooltips are seeded with yellow and entire to match the field defaults.
    /// Then it builds the two dropdown menu commands.
    /// </summary>
    private void Init()
    {
      ToolHelper QueryTool;

      // Create the tools
      QueryTool = CreateTool(QueryToolType.Identify);
      IdentifyCommand = QueryTool.ExecuteCommand;

      QueryTool = CreateTool(QueryToolType.Measure);
      MeasureCommand = QueryTool.ExecuteCommand;

      QueryTool = CreateTool(QueryToolType.Highlighter);
      HighlighterCommand = QueryTool.ExecuteCommand;
      HighlighterIcon = QueryToolHelper.GetHighlighterIcon(HighlighterType.Yellow);
      HighlighterText = QueryToolHelper.GetHighlighterToolTip(HighlighterType.Yellow);

      QueryTool = CreateTool(QueryToolType.Eraser);
      EraserCommand = QueryTool.ExecuteCommand;
      EraserIcon = QueryToolHelper.GetEraserIcon(EraserType.Entire);
      EraserText = QueryToolHelper.GetEraserToolTip(EraserType.Entire);

      QueryTool = CreateTool(QueryToolType.Text);
      TextCommand = QueryTool.ExecuteCommand;

      // Create the toolbar menus
      // Highlighter
      CommandHelper MenuCommand = new CommandHelper(false);
      // Ties the menu command's availability to QueryModelExt.Current through the CanNavigateMap
      // condition, the same condition every tool except identify uses.
      MenuCommand.AddCanExecuteEvent(QueryModelExt.Current, "CanNavigateMap");
      // Unlike the tool commands, no fixed parameter is bound here, because the handler reads the
      // menu item name from its parameter.
      MenuCommand.AddExecuteAction(ExecuteHighlighterMenu, null);
      HighlighterMenuCommand = MenuCommand;

      // Eraser
      MenuCommand = new CommandHelper(false);
      MenuCommand.AddCanExecuteEvent(QueryModelExt.Current, "CanNavigateMap");
      MenuCommand.AddExecuteAction(ExecuteEraserMenu, null);
      EraserMenuCommand = MenuCommand;
    }

    /// <summary>
    /// CreateTool binds each tool's own QueryToolType as this parameter, so the cast always
    /// receives a tool type. The recorded type is what ToolHelper_ToolComplete later dispatches on.
    /// </summary>
    private void ExecuteActivate(object parameter)
    {
      _ToolType = (QueryToolType)parameter;
      switch (_ToolType)
      {
        case QueryToolType.Identify:
        if (_IdentifyDialog == null) _IdentifyDialog = new IdentifyDialogModel();
        _IdentifyDialog.Open();
        IdentifyToolChecked = true;
        break;
        case QueryToolType.Measure:
        if (_MeasureDialog == null) _MeasureDialog = new MeasureDialogModel();
        _MeasureDialog.Open();
        MeasureToolChecked = true;
        break;
        case QueryToolType.Highlighter:
        HighlighterToolChecked = true;
        break;
        case QueryToolType.Eraser:
        EraserToolChecked = true;
        break;
        case QueryToolType.Text:
        TextToolChecked = true;
        break;
      }
    }

    /// <summary>
    /// Clears only the flag of the tool named by the parameter. It then resets _ToolType to None,
    /// so later completions are ignored until a tool activates again.
    /// </summary>
    private void ExecuteDeactivate(object parameter)
    {
      QueryToolType qtt = (QueryToolType)parameter;
      switch (qtt)
      {
        case QueryToolType.Identify:
        IdentifyToolChecked = false;
        break;
        case QueryToolType.Measure:
        MeasureToolChecked = false;
        break;
        case QueryToolType.Highlighter:
        HighlighterToolChecked = false;
        break;
        case QueryToolType.Eraser:
        EraserToolChecked = false;
        break;
        case QueryToolType.Text:
        TextToolChecked = false;
        break;
      }
      _ToolType = QueryToolType.None;
    }

    /// <summary>
    /// First picks the cursor, sketch symbol and enabling condition for the type, with identify
    /// alone using CanQueryMap. Then it wires the commands and events, records the tool in
    /// _QueryTools and writes a configuration that starts with every option off and no symbols,
    /// switching on only what the type needs.
    /// </summary>
    private ToolHelper CreateTool(QueryToolType tt)
    {
      Cursor tCursor = null;
      Symbol tSymbol = null;
      string sCanExecute = "CanNavigateMap";
      switch (tt)
      {
        case QueryToolType.Identify:
        tCursor = QueryToolHelper.GetCursor(QueryToolHelperType.Identify);
        tSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.Identify);
        sCanExecute = "CanQueryMap";
        break;
        case QueryToolType.Measure:
        tCursor = QueryToolHelper.GetCursor(QueryToolHelperType.MeasureLine);
        tSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.MeasureLine);
        break;
        case QueryToolType.Highlighter:
        tCursor = QueryToolHelper.GetCursor(QueryToolHelperType.HighlightYellow);
        tSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.HighlightYellow);
        break;
        case QueryToolType.Eraser:
        tCursor = QueryToolHelper.GetCursor(QueryToolHelperType.EraseEntire);
        tSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.EraseEntire);
        break;
        case QueryToolType.Text:
        tCursor = QueryToolHelper.GetCursor(QueryToolHelperType.Text);
        tSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.Text);
        break;
      }
      ToolHelper qt = new ToolHelper(false, null, null);
      qt.ExecuteCommand.AddCanExecuteEvent(QueryModelExt.Current, sCanExecute);
      // The tool type is bound as the parameter, and ExecuteActivate and ExecuteDeactivate cast it
      // back.
      qt.ActivateCommand.AddExecuteAction(ExecuteActivate, tt);
      qt.DeactivateCommand.AddExecuteAction(ExecuteDeactivate, tt);
      qt.ToolComplete += ToolHelper_ToolComplete;
      // Only measure reports progress, which matches ToolHelper_ToolProgress feeding the measure
      // dialog.
      if (tt == QueryToolType.Measure) qt.ToolProgress += ToolHelper_ToolProgress;

      // Keep a record of the tool
      _QueryTools[tt] = qt;

      // Set the tool configuration
      ToolConfiguration tc = qt.Configuration;
      tc.Cursor = tCursor;
      // Editing, moving, rotating, resizing, vertex symbols and the selection colour are all
      // turned off, so a sketch serves only as the drawn input geometry.
      tc.Editable = false;
      tc.EditConfiguration.AllowMove = false;
      tc.EditConfiguration.AllowRotate = false;
      tc.EditConfiguration.AllowVertexEditing = false;
      tc.EditConfiguration.ResizeMode = SketchResizeMode.None;
      tc.SketchStyle.FillSymbol = null;
      tc.SketchStyle.LineSymbol = null;
      tc.SketchStyle.MidVertexSymbol = null;
      tc.SketchStyle.VertexSymbol = null;
      tc.SketchStyle.SelectedVertexSymbol = null;
      tc.SelectionColor = System.Drawing.Color.Transparent;
      switch (tt)
      {
        case QueryToolType.Identify:
        // Identify draws a circle, but SingleTapCreatesPoint lets a tap produce a point with a
        // 3-pixel PointPixelTolerance.
        tc.SketchType = SketchCreationMode.Circle;
        tc.SingleTapCreatesPoint = true;
        tc.PointPixelTolerance = PixelTolerance;
        tc.SketchStyle.FillSymbol = tSymbol;
        break;
        case QueryToolType.Measure:
        tc.SketchType = SketchCreationMode.FreehandLine;
        // Measure starts as a freehand line finished by a double tap, with rubber-banding on.
        // SetMeasureType can later change the sketch type and symbols.
        tc.DoubleTapToFinish = true;
        tc.RubberBand = true;
        tc.SketchStyle.LineSymbol = tSymbol;
        break;
        case QueryToolType.Highlighter:
        // The highlighter draws a square outlined with the yellow line symbol until the menu picks
        // another colour.
        tc.SketchType = SketchCreationMode.Square;
        tc.SketchStyle.LineSymbol = tSymbol;
        break;
        case QueryToolType.Eraser:
        tc.SketchType = SketchCreationMode.Circle;
        tc.SingleTapCreatesPoint = true;
        tc.PointPixelTolerance = PixelTolerance;
        tc.SketchStyle.FillSymbol = tSymbol;
        break;
        case QueryToolType.Text:
        // Text only needs a tapped point, so it keeps no symbols.
        tc.SketchType = SketchCreationMode.Point;
        break;
      }
      return qt;
    }

    /// <summary>
    /// SelectYellow, SelectBlue and SelectGreen set the colour and swap the cursor and line symbol.
    /// Any other value, including a non-string that casts to null, leaves the configuration
    /// unchanged, but the icon and tooltip are still refreshed and the tool still runs.
    /// </summary>
    private void ExecuteHighlighterMenu(object parameter)
    {
      string sMenuItem = parameter as string;

      // Change the highlighter type to match menu item
      ToolHelper qt = _QueryTools[QueryToolType.Highlighter];
      ToolConfiguration tc = qt.Configuration;
      switch (sMenuItem)
      {
        case "SelectYellow":
        _HighlighterType = HighlighterType.Yellow;
        tc.Cursor = QueryToolHelper.GetCursor(QueryToolHelperType.HighlightYellow);
        tc.SketchStyle.LineSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.HighlightYellow);
        break;
        case "SelectBlue":
        _HighlighterType = HighlighterType.Blue;
        tc.Cursor = QueryToolHelper.GetCursor(QueryToolHelperType.HighlightBlue);
        tc.SketchStyle.LineSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.HighlightBlue);
        break;
        case "SelectGreen":
        _HighlighterType = HighlighterType.Green;
        tc.Cursor = QueryToolHelper.GetCursor(QueryToolHelperType.HighlightGreen);
        tc.SketchStyle.LineSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.HighlightGreen);
        break;
      }
      HighlighterIcon = QueryToolHelper.GetHighlighterIcon(_HighlighterType);
      HighlighterText = QueryToolHelper.GetHighlighterToolTip(_HighlighterType);

      // Activate the tool
      ICommand cmd = qt.ExecuteCommand;
      cmd.Execute(null);
    }

    /// <summary>
    /// SelectEntire restores the circle sketch with a fill symbol, as CreateTool set it.
    /// SelectSmall, SelectMedium and SelectLarge switch to a square sketch with a line symbol and
    /// clear the fill. Settings not touched here, such as SingleTapCreatesPoint, keep their
    /// CreateTool values.
    /// </summary>
    private void ExecuteEraserMenu(object parameter)
    {
      string sMenuItem = parameter as string;

      // Change the eraser type to match menu item
      ToolHelper qt = _QueryTools[QueryToolType.Eraser];
      ToolConfiguration tc = qt.Configuration;
      switch (sMenuItem)
      {
        case "SelectEntire":
        _EraserType = EraserType.Entire;
        tc.Cursor = QueryToolHelper.GetCursor(QueryToolHelperType.EraseEntire);
        tc.SketchType = SketchCreationMode.Circle;
        tc.SketchStyle.LineSymbol = null;
        tc.SketchStyle.FillSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.EraseEntire);
        break;
        case "SelectSmall":
        _EraserType = EraserType.Small;
        tc.Cursor = QueryToolHelper.GetCursor(QueryToolHelperType.EraseSmall);
        tc.SketchType = SketchCreationMode.Square;
        tc.SketchStyle.LineSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.EraseSmall);
        tc.SketchStyle.FillSymbol = null;
        break;
        case "SelectMedium":
        _EraserType = EraserType.Medium;
        tc.Cursor = QueryToolHelper.GetCursor(QueryToolHelperType.EraseMedium);
        tc.SketchType = SketchCreationMode.Square;
        tc.SketchStyle.LineSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.EraseMedium);
        tc.SketchStyle.FillSymbol = null;
        break;
        case "SelectLarge":
        _EraserType = EraserType.Large;
        tc.Cursor = QueryToolHelper.GetCursor(QueryToolHelperType.EraseLarge);
        tc.SketchType = SketchCreationMode.Square;
        tc.SketchStyle.LineSymbol = QueryToolHelper.GetDrawSymbol(QueryToolHelperType.EraseLarge);
        tc.SketchStyle.FillSymbol = null;
        break;
      }
      // This runs even when no menu item matched, so the button always shows the current
      // _EraserType.
      EraserIcon = QueryToolHelper.GetEraserIcon(_EraserType);
      EraserText = QueryToolHelper.GetEraserToolTip(_EraserType);

      // Activate the tool
      ICommand cmd = qt.ExecuteCommand;
      cmd.Execute(null);
    }
  }
}
