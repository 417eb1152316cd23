using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Extensibility
{
  /// <summary>
  /// MapApplication is the main, static, controlling class for the application.  Popularly, this is
  /// known as the MainWindow.  THis is changed in this class as it is partially controlled by the requirements
  /// of the MVC architecture.
  /// </summary>
  public class MapApplication : IStatus
  {
    #region Constructors

    private MapApplication()
    {
    }

    #endregion Constructors

    #region Private Fields

    private static MapApplication _current;
    private IMainWindow _pMainWindow;
    private IStatus _pStatus;

    #endregion Private Fields

    #region Public Properties

    /// <summary>
    /// MainLayoutModel is for the MainWindow, primarily used for binding.
    /// </summary>
    public MainLayoutModel MainLayoutModel { get; private set; }
    /// <summary>Application name</summary>
    public string ApplicationName { get; private set; }
    /// <summary>Runtime version</summary>
    public string RuntimeVersion { get; private set; }
    /// <summary>Upate location for updates.</summary>
    public string UpdateLocation { get; private set; }
    /// <summary>Default window icon in the task bar and titlebar.</summary>
    public ImageSource WindowIcon { get; private set; }

    #endregion Public Properties

    #region Events

    public event EventHandler AppReady;

		#endregion
		#region Public Methods

		public static void Init(IMainWindow pMainWindow)
		{
			MapApplication app = new MapApplication();
			app._pMainWindow = pMainWindow;
			_current = app;
			try
			{
				app.Initialize();
			}
			catch (Exception ex)
			{
				string sMsg = "Error initializing MapApplication:\n" + ex.Message + "\n" + ex.StackTrace;
				app.Error(sMsg);
			}
		}
		/// <summary>
		/// MapApplication is a singleton class.  Instantiate on first use.
		/// </summary>
		public static MapApplication Current
		{
			get
			{
				if (_current == null)
				{
					Init(null);
				}
				return _current;
			}
		}

    #region IState Members

    /// <summary>
    /// The Status method is delegated to the IMainWindow implementation
    /// </summary>
    /// <param name="sMsg">The status message to use</param>
    public void Status(string sMsg)
    {
      System.Diagnostics.Debug.Print("MapApplication.Status: " + sMsg);
      if (_pStatus == null) return;
      _pStatus.Status(sMsg);
    }

    public void Status(string sMsg, bool bBusy)
    {
      System.Diagnostics.Debug.Print("MapApplication.Status: " + sMsg);
      if (_pStatus == null) return;
      _pStatus.Status(sMsg, bBusy);
    }

    /// <summary>
    /// The Message method is delegated to the IMainWindow implementation, and is
    /// a MessageBox otherwise.
    /// </summary>
    /// <param name="sMsg"></param>
    public void Message(string sMsg)
    {
      if (_pStatus != null)
      {
        _pStatus.Message(sMsg);
      }
      else
        MessageBox.Show(sMsg, _pMainWindow?.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// The Error method is delegated to the IMainWindow implementation, and displays a 
    /// MessageBox otherwise.
    /// </summary>
    /// <param name="sErr">The error message to display.</param>
    public void Error(string sErr)
    {
      if (_pStatus != null)
      {
        _pStatus.Error(sErr);
      }
      else
        MessageBox.Show("ERROR: " + sErr, _pMainWindow?.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    #endregion IState members

    /// <summary>
    /// CreateChildWindow creates an arbitrary child window or child item based upon the UserControl rules.
    /// </summary>
    /// <param name="sViewKey">The dictionary key for the View Assembly Name and Version</param>
    /// <param name="sViewName">The View Name (also know as the View class name or actual Assemby (.dll) name, must be strongly typed</param>
    /// <param name="ViewModel">The ViewModel to attach to the View</param>
    /// <returns>DialogBox.DialogResult if DialogBox, null otherwise</returns>
    public bool? CreateChildWindow(string sViewKey, string sViewName, object ViewModel)
    {
			if (!ResourceHelper.ViewAssemblies.ContainsKey(sViewKey))
			{
				string sMsg = sViewKey + " is not a registered view assembly key.";
				sMsg += "\nViewName = " + sViewName;
				sMsg += "\nView Model = " + ViewModel.ToString();
				Error(sMsg);
				return null;
			}
			string sViewAssembly = ResourceHelper.ViewAssemblies[sViewKey];
			UserControl MyView = ConfigHelper.CreateInstance(sViewAssembly, sViewName) as UserControl;
			if (MyView == null)
      {
        Error(sViewName + " is not found or is not a UserControl.");
        return null;
      }

			bool bIsDialog = ViewModel is IDialogContent;

			if (!bIsDialog && !UseChildWindow) // Add it as ChildItem
      {
        IWindowContent content = ViewModel as IWindowContent;
        ChildItem childItem = new ChildItem();
        childItem.SetContent(MyView, content);
        this.MainLayoutModel.ChildItems.Add(childItem);
        return null;
      }

      ChildWindow MyWindow = new ChildWindow();
      ChildWindowModel ChildWindowModel = new ChildWindowModel();
      Interaction.GetBehaviors(MyWindow).Add(ChildWindowModel);
      ChildWindowModel.SetContent(MyView, ViewModel);

      if (!bIsDialog)
      {
        MyWindow.Owner = Application.Current.MainWindow;
        _Windows.Add(ChildWindowModel);
        return null;
      }
      else
        return MyWindow.ShowDialog();

    }

    /// <summary>
    /// Same as MainWindow.Close()
    /// </summary>
    public void Exit()
    {
      Application.Current.MainWindow.Close();
    }
		#endregion

    #region Internal Properties

    internal bool UseChildWindow { get; set; }

    internal bool ShowChildItemIcon { get; set; }

    internal bool ShowChildItemTitle { get; set; }

    #endregion Internal Properties

    #region Private Methods

    private void MainWindow_AppClosing(object sender, EventArgs e)
    {
      ShutDown();
    }

    private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
    {
      System.Diagnostics.Debug.Print(e.Exception.Message);
    }

    private void Initialize()
    {
      MainLayoutModel = new MainLayoutModel();
      UseChildWindow = true;
      ShowChildItemIcon = true;
      ShowChildItemTitle = true;

      #region Initialize MainWindow

      if (_pMainWindow == null)
      {
        Application App = Application.Current;
        Window MainWindow = App.MainWindow;
        if (!(MainWindow is IMainWindow))
          throw new Exception("IMainWindow not found");
				_pMainWindow = (IMainWindow)MainWindow;
      }
      ApplicationName = _pMainWindow.ApplicationName;
      RuntimeVersion = _pMainWindow.RuntimeVersion;
      UpdateLocation = _pMainWindow.UpdateLocation;
      WindowIcon = _pMainWindow.WindowIcon;
      _pMainWindow.AppClosing += MainWindow_AppClosing;
      AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;

      #endregion Initialize MainWindow

      #region Load configuration file

      if (string.IsNullOrEmpty(_pMainWindow.Configuration))
        throw new Exception("No configuration set");

      _pStatus = ConfigHelper.LoadConfiguration(_pMainWindow);

      #endregion Load configuration file

      // Notify other listeners
      if (AppReady == null) return;
      AppReady(this, new EventArgs());
    }

    private void ShutDown()
    {
      // Close all child ChildWindow Instances
      foreach (ChildWindowModel win in _Windows)
        win.ShutDown();

      // Close all child ChildItems Instances
      foreach (ChildItem item in this.MainLayoutModel.ChildItems)
        item.ShutDown();

    }

    private List<ChildWindowModel> _Windows = new List<ChildWindowModel>();

    #endregion Private Methods

  }
}
