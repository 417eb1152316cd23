/*
 * Provides a map tool built from three CommandHelper commands: ExecuteCommand passes this tool's
 * generated ID to AppViewExt.Current.SetTool, while ActivateCommand and DeactivateCommand start
 * with no actions and run whatever callers add through AddExecuteAction. Each instance registers
 * itself when constructed, and NotifyProgress and NotifyComplete pass a geometry to subscribers of
 * ToolProgress and ToolComplete.
 */
using System;

using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.UI;

namespace Extensibility
{
  public class ToolHelper : IMapTool
  {
    /// <summary>
    /// ToolHelper implements IMapTool.
    /// </summary>
    /// <param name="bEnabled">Initial ExecuteCommand.CanExecute state</param>
    /// <param name="sAssemblyKey">Assembly key for the cursor image</param>
    /// <param name="sCursorPath">Path to the resource</param>
    public ToolHelper(bool bEnabled, string sAssemblyKey = null, string sCursorPath = null)
    {
      _sID = Guid.NewGuid().ToString();
      // The _tc field initializer has already run, so a cursor found here is written onto the
      // default configuration.
      SetCursor(sAssemblyKey, sCursorPath);

      ExecuteCommand = new CommandHelper(bEnabled);
      ExecuteCommand.AddExecuteAction(Execute);
      ActivateCommand = new CommandHelper(true);
      DeactivateCommand = new CommandHelper(true);

      // Registration comes after the ID and commands are set, so the registered tool already has
      // both.
      AppViewExt.Current.RegisterTool(this);
    }

    public void SetCursor(string sAssemblyKey, string sCursorPath)
    {
      // An empty key or path, or a cursor that cannot be found, leaves the current cursor
      // unchanged.
      if (string.IsNullOrEmpty(sAssemblyKey)) return;
      if (string.IsNullOrEmpty(sCursorPath)) return;

      System.Windows.Input.Cursor c = ResourceHelper.GetCursor(sAssemblyKey, sCursorPath);
      if (c != null)
        _tc.Cursor = c;
    }

    #region Public Properties

    public CommandHelper ExecuteCommand { get; private set; }
    public CommandHelper ActivateCommand { get; private set; }
    public CommandHelper DeactivateCommand { get; private set; }

    #endregion PublicProperties

    #region Events

    public event EventHandler<NotifyToolArgs> ToolProgress;
    public event EventHandler<NotifyToolArgs> ToolComplete;
    public class NotifyToolArgs : EventArgs
    {
      public Geometry Geometry;
    }

    #endregion Events

    #region IMapTool Members
    string _sID;
    ToolConfiguration _tc = AppViewExt.Current.GetDefaultConfiguration();

    public string ID
    {
      get { return _sID; }
    }

    public ToolConfiguration Configuration
    {
      get { return _tc; }
      set { _tc = value; }
    }

    public void Activate()
    {
      // Nothing runs while the command is disabled, and with no added actions Execute returns
      // without effect.
      if (!ActivateCommand.CanExecute(null)) return;
      ActivateCommand.Execute(null);
    }

    public void Deactivate()
    {
      if (!DeactivateCommand.CanExecute(null)) return;
      DeactivateCommand.Execute(null);
    }

    #endregion IMapTool members

    #region Helper Methods

    public void NotifyProgress(Geometry g)
    {
      if (ToolProgress == null) return;
      NotifyToolArgs e = new NotifyToolArgs { Geometry = g };
      ToolProgress(this, e);
    }

    public void NotifyComplete(Geometry g)
    {
      if (ToolComplete == null) return;
      NotifyToolArgs e = new NotifyToolArgs { Geometry = g };
      ToolComplete(this, e);
    }

    #endregion HelperMethods

    private void Execute(object parameter)
    {
      AppViewExt.Current.SetTool(_sID);
      return;
    }

  }
}
