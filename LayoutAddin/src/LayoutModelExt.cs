/*
 * Declares the layout and property types read from configuration, plus the extension that loads
 * them and opens the layout picker. LoadConfiguration turns the XML into Layout objects and keeps
 * only properties whose Type is Input, Date or Scale. The open-layout command then passes this
 * list to a new dialog model shown as a child window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Esri.ArcGISRuntime.UI.Controls;
using Extensibility;
using NavAddin;

namespace LayoutAddin
{
  public enum LayoutPropertyType { Unknown, Input, Date, Scale }

  public class LayoutProperty
  {
    public string Name { get; set; }
    public string Label { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// Stays Unknown when the Type attribute is missing or not recognized; such properties are
    /// dropped while loading.
    /// </summary>
    public LayoutPropertyType Type = LayoutPropertyType.Unknown;
    /// <summary>
    /// Holds every attribute besides Name, Label and Type, such as PageUnit, DistanceUnit or
    /// FormatString, which LayoutHelper and LayoutModel read.
    /// </summary>
    public Dictionary<string, string> Parameters = new Dictionary<string, string>();
  }

  public class Layout
  {
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public double PageWidth { get; set; }
    public double PageHeight { get; set; }

    public List<LayoutProperty> Properties = new List<LayoutProperty>();
  }

  public class LayoutModelExt : IConfigurable
  {
    #region Members

      List<Layout> _Layouts = null;

    #endregion


    #region Public Properties

      /// <summary>
      /// Set by the constructor, so it refers to the most recently created instance.
      /// </summary>
      public static LayoutModelExt Current { get; private set; }

      public ICommand OpenLayoutCommand { get; private set; }

      public Visibility OpenLayoutVisibility { get; private set; }

    #endregion


    #region IConfigurable interface

      public void LoadConfiguration(string sConfigData)
      {
        // The list is replaced on every call, so an empty configuration leaves no layouts.
        _Layouts = new List<Layout>();
        if (string.IsNullOrEmpty(sConfigData)) return;
        
        XDocument xml = XDocument.Parse(sConfigData);
        XElement root = xml.Root;
        // Expects a Layouts element under the root, and Name, DisplayName, PageWidth and
        // PageHeight on each Layout. Sizes are parsed with invariant culture, so "1056.5" reads
        // the same on any system.
        XElement layouts = root.Element("Layouts");
        foreach (XElement layout in layouts.Elements("Layout"))
        {
          Layout l = new Layout();
          l.Name = layout.Attribute("Name").Value;
          l.DisplayName = layout.Attribute("DisplayName").Value;
          l.PageWidth = Convert.ToDouble(layout.Attribute("PageWidth").Value, CultureInfo.InvariantCulture);
          l.PageHeight = Convert.ToDouble(layout.Attribute("PageHeight").Value, CultureInfo.InvariantCulture);
          _Layouts.Add(l);

          // A Layout without a Properties element is kept with no properties.
          XElement properties = layout.Element("Properties");
          if (properties == null) continue;
          foreach (XElement prop in properties.Elements("Property"))
          {
            LayoutProperty lp = new LayoutProperty();
            foreach (XAttribute att in prop.Attributes())
            {
              string sAttName = att.Name.LocalName;
              string sAttValue = att.Value;
              switch (sAttName)
              {
                case "Name":
                  lp.Name = sAttValue;
                  break;
                case "Label":
                  lp.Label = sAttValue;
                  break;
                case "Type":
                  switch(sAttValue)
                  {
                    case "Input":
                      lp.Type = LayoutPropertyType.Input;
                      break;
                    case "Date":
                      lp.Type = LayoutPropertyType.Date;
                      break;
                    case "Scale":
                      lp.Type = LayoutPropertyType.Scale;
                      break;
                    default:
                      break;
                  }
                  break;
                default:
                  // An attribute named Value also lands here, since only Name, Label and Type are
                  // read into members.
                  lp.Parameters[sAttName] = sAttValue;
                  break;
              }
            }
            if (lp.Type == LayoutPropertyType.Unknown) continue;
            l.Properties.Add(lp);
          }
        }
      }

    #endregion


    #region Constructor

      public LayoutModelExt()
      {
        Current = this;
        
        CommandHelper cmdOpenLayout = new CommandHelper(false);
        cmdOpenLayout.AddExecuteAction(ExecuteOpenLayout);
        cmdOpenLayout.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
        OpenLayoutCommand = cmdOpenLayout;

        OpenLayoutVisibility = Visibility.Visible;      
      }

    #endregion


    #region Command Functions

      private void ExecuteOpenLayout(object parameter)
      {
        // The dialog model copies the list; LoadConfiguration must have run first, as _Layouts is
        // null until then.
        LayoutDialogModel LayoutDialogViewModel = new LayoutDialogModel(_Layouts);
        MapApplication.Current.CreateChildWindow("LayoutAddin", "LayoutDialog", LayoutDialogViewModel);

      }

    #endregion

  }
}
