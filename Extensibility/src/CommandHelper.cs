using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Reflection;

namespace Extensibility
{
  /// <summary>
  /// CommandHelper implements ICommand and allows for mutliple Actions
  /// to be executed when a control is invoked.  This is how we implement
  /// Commands on the ViewModel, so that ALL implementations will execute the
  /// same code, reducing logic specific to controls in the UI.
  /// </summary>
  public class CommandHelper : ICommand
  {
    public CommandHelper(bool bEnabled)
    {
      _bEnabled = bEnabled;
    }

		#region ICommand Members

		public void AddExecuteAction(Action<object> ExecuteAction, object ExecuteParameter = null)
		{
			_ExecuteActions.Add(ExecuteAction);
			_ExecuteParameters.Add(ExecuteParameter);
		}


		/// <summary>
		/// AddCanExecuteEvent sets the CanExecuteChanged event on the sending object to receive
		/// changes to the CanExecute state.  This allows us to update the state of the control outside
		/// the GUI.
		/// </summary>
		/// <param name="Sender">The control to set the action upon</param>
		/// <param name="EventName">The event name to write to, this is typically CanExecuteChanged</param>
		public void AddCanExecuteEvent(object Sender, string EventName)
    {
      EventInfo TheEvent = Sender.GetType().GetEvent(EventName, BindingFlags.Public | BindingFlags.Instance);
      Type HandlerType = TheEvent.EventHandlerType;
      MethodInfo mReceiver = this.GetType().GetMethod("CanExecuteHandler", BindingFlags.NonPublic | BindingFlags.Instance);
      Delegate d = Delegate.CreateDelegate(HandlerType, this, mReceiver);
      MethodInfo AddHandlerMethod = TheEvent.GetAddMethod();

      object[] AddHandlerParameters = { d };
      AddHandlerMethod.Invoke(Sender, AddHandlerParameters);
    }

    public void RemoveCanExecuteEvent(object Sender, string EventName)
    {
      EventInfo TheEvent = Sender.GetType().GetEvent(EventName, BindingFlags.Public | BindingFlags.Instance);
      Type HandlerType = TheEvent.EventHandlerType;
      MethodInfo mReceiver = this.GetType().GetMethod("CanExecuteHandler", BindingFlags.NonPublic | BindingFlags.Instance);
      Delegate d = Delegate.CreateDelegate(HandlerType, this, mReceiver);
      MethodInfo RemoveHandlerMethod = TheEvent.GetRemoveMethod();

      object[] RemoveHandlerParameters = { d };
      RemoveHandlerMethod.Invoke(Sender, RemoveHandlerParameters);
    }


    public bool CanExecute(object parameter)
    {
      return _bEnabled;
    }

    public event EventHandler CanExecuteChanged;

    #endregion ICommand members

    #region Helper Methods

    public void Execute(object parameter)
    {
      int iCount = _ExecuteActions.Count;
      if (iCount == 0) return;
      for (int i = 0; i < iCount; i++)
      {
        Action<object> ExecuteMethod = _ExecuteActions[i];
        object oParameter = _ExecuteParameters[i];
        if (oParameter == null)
          oParameter = parameter;
        ExecuteMethod(oParameter);
      }

    }


    /// <summary>
    /// CanExecuteHandler handles the CanExecuteChanged notifications to update the state of the control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">NotifyCanExecuteArgs</param>
    private void CanExecuteHandler(object sender, NotifyCanExecuteArgs e)
    {
      if (_bEnabled == e.CanExecute) // No Change
        return;

      _bEnabled = e.CanExecute;
      if (CanExecuteChanged != null)
        CanExecuteChanged(this, new EventArgs());
    }

		#endregion Helper Methods

		bool _bEnabled;
		List<Action<object>> _ExecuteActions = new List<Action<object>>();
		List<object> _ExecuteParameters = new List<object>();
	}
}
