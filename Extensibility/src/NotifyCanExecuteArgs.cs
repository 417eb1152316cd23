using System;

namespace Extensibility
{
  /// <summary>
  /// Notification class containing the state of an IViewModelCommand.CanExecute, used
	/// in the CommandHelper class.
  /// </summary>
  public class NotifyCanExecuteArgs : EventArgs
  {
    public bool CanExecute { get; set; }
  }
}
