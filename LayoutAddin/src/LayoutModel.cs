/*
 * View model of the layout window. It holds the page size, the zoom factor for the page, the map
 * content inside the page and the text values of the layout's properties. LayoutHelper creates it,
 * shows it in a child window and then calls Open, which copies the page settings and computes date
 * and scale values. The view reports its own width and height through two commands so ZoomToFit
 * can size the page. The main command string selects zoom steps, export or print, and the last two
 * are handed back to LayoutHelper.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Esri.ArcGISRuntime.UI.Controls;
using Extensibility;

namespace LayoutAddin
{
  public class LayoutModel : INotifyPropertyChanged, IWindowContent
  {
    #region Members

      private Layout _Layout = null;

      private string _sTitle = "";

      /// <summary>
      /// Either the live MapView or, after export or print, the image rendered from it.
      /// </summary>
      private object _MapContent = null;

      private LayoutHelper _lh = null;

      private double _dPageWidth = 1056d; // = 11 inches at 96dpi
      private double _dPageHeight = 816d; // ANSI A layout 8.5 x 11 inches
      private double _dViewWidth = 0d;
      private double _dViewHeight = 0d;
      /// <summary>
      /// Zoom factor of the page on screen; 1 shows the page at its own size.
      /// </summary>
      private double _dLayoutScale = 1;

    #endregion


    #region Public Properties

      public ICommand Command { get; private set; }
    
      public ICommand ViewWidthCommand { get; private set; }

      public ICommand ViewHeightCommand { get; private set; }

      /// <summary>
      /// Read from the helper on each access, so raising a change for LayoutContent is enough to
      /// show a newly created control.
      /// </summary>
      public object LayoutContent { get { if (_lh == null) return null; return _lh.LayoutControl; } }

      public object MapViewContainerContent
      {
        get { return _MapContent; }
        set
        {
          _MapContent = value;
          RaisePropertyChanged("MapViewContainerContent");
        }
      }

      public double PageWidth
      {
        get { return _dPageWidth; }
        set
        {
          _dPageWidth = value;
          RaisePropertyChanged("PageWidth");
        }
      }

      public double PageHeight
      {
        get { return _dPageHeight; }
        set
        {
          _dPageHeight = value;
          RaisePropertyChanged("PageHeight");
        }
      }

      public double LayoutScale
      {
        get { return _dLayoutScale; }
        set
        {
          _dLayoutScale = value;
          RaisePropertyChanged("LayoutScale");
        }
      }

      /// <summary>
      /// Values keyed by property name. Open fills them, and LayoutHelper updates scale entries
      /// after navigation. Any change is passed on as a change of LayoutProperties itself.
      /// </summary>
      public DataHelper LayoutProperties { get; private set; }

    #endregion


    #region Interace Implementations

      public event PropertyChangedEventHandler PropertyChanged;

      public string Title { get { return _sTitle; } set { _sTitle = value; RaisePropertyChanged("Title"); } }

      public event EventHandler<EventArgs> ShowWindow;

      public event EventHandler<EventArgs> HideWindow { add { } remove { } }

      public void ShutDown() { }

    #endregion


    #region Constructor

      public LayoutModel(LayoutHelper lh)
      {
        _lh = lh;
      
        LayoutProperties = new DataHelper();
        LayoutProperties.PropertyChanged += LayoutProperties_PropertyChanged;

        CommandHelper cmd = new CommandHelper(true);
        cmd.AddExecuteAction(Execute);
        Command = cmd;
        
        cmd = new CommandHelper(true);
        cmd.AddExecuteAction(ExecuteViewWidth);
        ViewWidthCommand = cmd;
        
        cmd = new CommandHelper(true);
        cmd.AddExecuteAction(ExecuteViewHeight);
        ViewHeightCommand = cmd;
      }

    #endregion


    #region Public Functions

      public void Open(Layout layout)
      {
        _Layout = layout;
        Title = _Layout.DisplayName;
        PageWidth = _Layout.PageWidth;
        PageHeight = _Layout.PageHeight;
        RaisePropertyChanged("LayoutContent");
        RaisePropertyChanged("MapViewContainerContent");
        // Clears values left from an earlier layout before the properties are set again.
        LayoutProperties.Clear();
        
        Dictionary<string, string> props = new Dictionary<string, string>();
        foreach (LayoutProperty prop in _Layout.Properties)
        {
          string sName = prop.Name;
          string sValue = prop.Value;
          switch (prop.Type)
          {
            case LayoutPropertyType.Date:
              if (prop.Parameters.ContainsKey("FormatString"))
              {
                string sFormat = prop.Parameters["FormatString"];
                // Date values are taken when the layout opens. A FormatString parameter is used as
                // a .NET date format; without one, today's date with a zero time part is written
                // in the current culture's default format.
                sValue = DateTime.Now.ToString(sFormat);
              }
              else
              {
                sValue = DateTime.Now.Date.ToString();
              }
              break;
            case LayoutPropertyType.Scale:
              // This runs before the copied map has navigated, so LayoutHelper may refresh the
              // text afterwards.
              sValue = _lh.GetScaleText(prop);
              break;
            default:
              break;
          }
          // Input and other types keep the property's Value, including values edited in the open
          // dialog.
          LayoutProperties[sName] = sValue;
        }


        if (ShowWindow == null) return;
        ShowWindow(this, new EventArgs());
      }

      public void ZoomToFit()
      {
        if (PageWidth == 0 || PageHeight == 0) return;
        // Fits the page into 90% of the view. For a 1000 by 800 view and a 1056 by 816 page,
        // 1000/1056 ≈ 0.947 and 800/816 ≈ 0.980, so LayoutScale becomes 0.947 × 0.9 ≈ 0.852. Until
        // both view sizes are reported the factor is 0 and nothing changes.
        double dScaleHoriz = _dViewWidth / PageWidth;
        double dScaleVert = _dViewHeight / PageHeight;
        
        double dScale = Math.Min(dScaleHoriz, dScaleVert) * 0.9;
        if (dScale == 0) return;
        LayoutScale = dScale;
      }

    #endregion

    #region Private Functions

      void LayoutProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        RaisePropertyChanged("LayoutProperties");
      }

      private void RaisePropertyChanged([CallerMemberName]string sPropertyName = null)
      {
        if (PropertyChanged == null) return;
        PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
      }

      private void Execute(object parameter)
      {
        string sCommand = parameter as string;
        if (string.IsNullOrEmpty(sCommand)) return;

        switch (sCommand)
        {
          case "ZoomIn":
            // The zoom steps do not cancel out: 1 becomes 1.5 after ZoomIn and 1.125 after a
            // following ZoomOut.
            LayoutScale = LayoutScale * 1.5;
            break;
          case "ZoomOut":
            LayoutScale = LayoutScale * 0.75;
            break;
          case "ZoomFit":
            ZoomToFit();
            break;
          case "ZoomActual":
            LayoutScale = 1;
            break;
          case "Export":
            _lh.ExportLayout();
            break;
          case "Print":
            _lh.PrintLayout();
            break;
          default:
            break;
        }
      }

      private void ExecuteViewWidth(object parameter)
      {
        // Values that are not boxed doubles are ignored.
        if (!(parameter is double)) return;
        _dViewWidth = (double)parameter;
      }

      private void ExecuteViewHeight(object parameter)
      {
        if (!(parameter is double)) return;
        _dViewHeight = (double)parameter;
      }

      #endregion

  }
}
