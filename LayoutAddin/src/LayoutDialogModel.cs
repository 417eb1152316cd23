/*
 * Backs the "Open Layout" dialog: the constructor copies the given layouts and lists their display
 * names, and each change of the selected index refills the list of editable properties for that
 * layout. The view sends "OK" or "Cancel" through this object, which is its own command. OK hands
 * the selected layout to the map behavior for opening and then raises DialogOK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Extensibility;

namespace LayoutAddin
{
  internal class LayoutDialogModel : INotifyPropertyChanged, IDialogContent, ICommand
  {
    #region Members

      /// <summary>
      /// Kept in the same order as LayoutItemsSource, so one selected index addresses both lists.
      /// </summary>
      private List<Layout> _Layouts = new List<Layout>();

      private int _iLayoutIndex = 0;

    #endregion


    #region Public Properties

      public ObservableCollection<string> LayoutItemsSource { get; private set; }

      /// <summary>
      /// The setter refills PropertyItemsSource before announcing the change, so bindings see the
      /// new property list together with the new index.
      /// </summary>
      public int LayoutSelectedIndex
      {
        get { return _iLayoutIndex; }
        set
        {
          _iLayoutIndex = value;
          SelectLayout();
          RaisePropertyChanged("LayoutSelectedIndex");
        }
      }

      public ObservableCollection<LayoutProperty> PropertyItemsSource { get; private set; }

      public ICommand Command { get { return this; } }

    #endregion


    #region Interace Implementations

      public event PropertyChangedEventHandler PropertyChanged;

      public string Title { get { return "Open Layout";  } }

      public bool Closable { get { return true; } }

      public event EventHandler<EventArgs> DialogOK;

      public event EventHandler<EventArgs> DialogCancel;

      public bool CanExecute(object parameter) { return true; }

      /// <summary>
      /// Adding and removing handlers does nothing, since CanExecute always returns true.
      /// </summary>
      public event EventHandler CanExecuteChanged { add { /* Not used */ } remove { /* Not used */ } }

      public void Execute(object parameter)
      {
        // Any parameter other than the strings "OK" and "Cancel" is ignored.
        string command = parameter as string;
        if (command == null) return;
        switch (command)
        {
          case "OK":
            OK();
            break;
          case "Cancel":
            Cancel();
            break;
          default:
            break;
        }
      }

    #endregion


    #region Constructor

      public LayoutDialogModel(List<Layout> Layouts)
      {
        LayoutItemsSource = new ObservableCollection<string>();
        PropertyItemsSource = new ObservableCollection<LayoutProperty>();
        List<string> sNames = new List<string>();

        foreach (Layout layout in Layouts)
        {
          string sName = layout.DisplayName;
          sNames.Add(sName);
          _Layouts.Add(layout);
        }

        foreach (string sText in sNames) LayoutItemsSource.Add(sText);
        // Goes through the property setter so the first layout's properties show at once. With no
        // layouts, index 0 fails the range check in SelectLayout and the property list stays
        // empty.
        LayoutSelectedIndex = 0;
      }

    #endregion


    #region Private Functions

      private void RaisePropertyChanged([CallerMemberName]string sPropertyName = null)
      {
        if (PropertyChanged == null) return;
        PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
      }

      private void SelectLayout()
      {
        PropertyItemsSource.Clear();
        if (LayoutSelectedIndex < 0 || LayoutSelectedIndex >= LayoutItemsSource.Count) return;
        List<LayoutProperty> Properties = _Layouts[LayoutSelectedIndex].Properties;

        if (Properties == null) return;

        foreach (LayoutProperty prop in Properties)
        {
          // Only Input properties are offered for editing. The items are the layout's own
          // LayoutProperty objects, so values edited in the dialog are stored in the Layout that
          // OK passes on.
          if (prop.Type != LayoutPropertyType.Input) continue;
          PropertyItemsSource.Add(prop);
        }
      }

      private void OK()
      {
        // An index out of range, as with no layouts, makes OK do nothing, not even raise DialogOK.
        if (LayoutSelectedIndex < 0 || LayoutSelectedIndex >= LayoutItemsSource.Count) return;
        Layout layout = _Layouts[LayoutSelectedIndex];
        LayoutViewExt.Current.OpenLayout(layout);
        if (DialogOK == null) return;
        DialogOK(this, new EventArgs());
      }

      private void Cancel()
      {
        if (DialogCancel == null) return;
        DialogCancel(this, new EventArgs());
      }

    #endregion

  }
}
