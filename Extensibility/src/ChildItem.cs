using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Extensibility
{
  /// <summary>
  /// ChildItem is a class to enable any UserControl to be used in the same way as a ChildWindow,
	/// it is appended to the MainLayoutModel's ChildItems collection.
  /// </summary>
  public class ChildItem : INotifyPropertyChanged
  {
    #region Public Properties

    /// <summary>
    /// Content is the contained View instance of the ChildItem.
    /// </summary>
    public UserControl Content { get; private set; }
    /// <summary>
    /// Model is the contained ViewModel instance of the ChildItem.
    /// </summary>
    public object Model { get; private set; }

    /// <summary>
    /// The Icon of the ChildItem.  Icon is taken from the content UserControl's Resources property.
    /// </summary>
    public ImageSource Icon { get; private set; }


    /// <summary>
    /// The Icon visibility encompassing the Icon visibility
    /// </summary>
    public Visibility IconVisibility { get; private set; }

    /// <summary>
    /// The Title of the item as set by the IWindowContent Title property
    /// </summary>
    public string Title { get; private set; }
    /// <summary>
    /// The TItle of the item visibility
    /// </summary>
    public Visibility TitleVisibility { get; private set; }

    /// <summary>
    /// IsSelected is true for the last selected ChildItem
    /// </summary>
    public bool IsSelected
    {
      get { return _bIsSelected; }
      set
      {
        _bIsSelected = value;
        RaisePropertyChanged();
      }
    }

    /// <summary>
    /// Visibility is for the ChildItem as a whole
    /// </summary>
    public Visibility Visibility
    {
      get { return _visItem; }
      set
      {
        _visItem = value;
        RaisePropertyChanged();
      }
    }

    /// <summary>
    /// ICommand set to Show or Hide the ChildItem, accordingly
    /// </summary>
    public ICommand CloseCommand { get; private set; }
    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region Public Methods

    /// <summary>
    /// SetContent associates a View and ViewModel to a ChildItem
    /// </summary>
    /// <param name="MyView">View instance</param>
    /// <param name="MyViewModel">ViewModel instance</param>
    public void SetContent(UserControl MyView, IWindowContent MyViewModel)
    {
      MyView.DataContext = MyViewModel;
      this.Content = MyView;
      this.Model = MyViewModel;
      this.Title = MyViewModel.Title;
      if (MapApplication.Current.ShowChildItemTitle)
      {
        if (!string.IsNullOrEmpty(MyViewModel.Title))
          this.TitleVisibility = Visibility.Visible;
      }
      MyViewModel.ShowWindow += MyViewModel_ShowWindow;
      MyViewModel.HideWindow += MyViewModel_HideWindow;

      ResourceDictionary rd = MyView.Resources;
      if (MapApplication.Current.ShowChildItemIcon)
      {
        if (rd.Contains("Icon"))
        {
          Image img = rd["Icon"] as Image;
          if (img != null)
          {
            this.Icon = img.Source;
            this.IconVisibility = Visibility.Visible;
          }
        }
      }
    }

    /// <summary>
    /// ShutDown invokes the ShutDown method on the ChildItem's contained ViewModel.
    /// </summary>
    public void ShutDown()
    {
      IWindowContent model = (IWindowContent)this.Model;
      model.ShutDown();
    }
    #endregion

    #region Members and Constructor

    private bool _bIsSelected = false;
    private Visibility _visItem = Visibility.Visible;

    public ChildItem()
    {
      Visibility = Visibility.Visible;
      IconVisibility = Visibility.Collapsed;
      TitleVisibility = Visibility.Collapsed;

      CommandHelper cmdHelper = new CommandHelper(true);
      cmdHelper.AddExecuteAction(ExecuteHide);
      CloseCommand = cmdHelper;
    }

    #endregion Members and Constructor

    #region Event Handlers
    private void MyViewModel_HideWindow(object sender, EventArgs e)
    {
      ExecuteHide(null);
    }

    private void MyViewModel_ShowWindow(object sender, EventArgs e)
    {
      ExecuteShow(null);
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// RaisePropertyChanged for ChildItem
    /// </summary>
    /// <param name="sPropertyName">automatic child item name</param>
    private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
    {
      if (PropertyChanged == null) return;
      PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
    }

    private void ExecuteHide(object parameter)
    {
      IsSelected = false;
      Visibility = Visibility.Collapsed;
      SelectNext();
      MapApplication.Current.MainLayoutModel.CheckChildItemsVisibility();
    }

    private void ExecuteShow(object parameter)
    {
      Visibility = Visibility.Visible;
      IsSelected = true;
      MapApplication.Current.MainLayoutModel.ChildItemsVisible = true;
    }

    private void SelectNext()
    {
      int iCount = MapApplication.Current.MainLayoutModel.ChildItems.Count;
      int index = MapApplication.Current.MainLayoutModel.ChildItems.IndexOf(this);
      int next = index + 1;
      ChildItem item;
      // Try Next
      while (next < iCount)
      {
        item = MapApplication.Current.MainLayoutModel.ChildItems[next];
        if (item.Visibility == Visibility.Visible)
        {
          item.IsSelected = true;
          return;
        }
        next++;
      }

      // Try Previous
      int prev = index - 1;
      while (prev > -1)
      {
        ChildItem hide = MapApplication.Current.MainLayoutModel.ChildItems[prev];
        if (hide.Visibility == Visibility.Visible)
        {
          hide.IsSelected = true;
          return;
        }
        prev--;
      }
    }

    #endregion Private methods
  }
}
