/*
 * The user settings dialog: saves the current extent as the start extent and the current layer
 * visibility, or clears what is saved. A modal dialog opened through CreateChildWindow.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Extensibility;

namespace NavAddin
{
    /// <summary>
    /// Model of the modal settings dialog. The three flags choose what OK does, and both buttons
    /// run through Command.
    /// </summary>
    public class UserSettingsDialogModel : IDialogContent, INotifyPropertyChanged
    {
        private bool _bSaveStartExtent = false;
        private bool _bSaveVisibility = false;
        private bool _bClearSettings = false;

        public UserSettingsDialogModel()
        {
            // Both buttons share this one command, and ExecuteCommand tells them apart by the
            // parameter string.
            CommandHelper ch = new CommandHelper(true);
            ch.AddExecuteAction(ExecuteCommand);
            Command = ch;
        }

        /// <summary>
        /// A new model on each opening, so all three choices start unchecked.
        /// </summary>
        public static void Open()
        {
            MapApplication.Current.CreateChildWindow("NavAddin", "UserSettingsDialog", new UserSettingsDialogModel());
        }

        #region Public Properties

        public bool SaveStartExtent
        {
            get { return _bSaveStartExtent; }
            set { _bSaveStartExtent = value; RaisePropertyChanged(); }
        }

        public bool SaveVisibility
        {
            get { return _bSaveVisibility; }
            set { _bSaveVisibility = value; RaisePropertyChanged(); }
        }

        public bool ClearSettings
        {
            get { return _bClearSettings; }
            set { _bClearSettings = value; RaisePropertyChanged(); }
        }

        /// <summary>"OK" applies the choices; "Cancel" closes without change.</summary>
        public ICommand Command { get; private set; }

        #endregion

        #region IDialogContent

        public string Title { get { return "User Settings"; } }
        public bool Closable { get { return true; } }
        public event EventHandler<EventArgs> DialogOK;
        public event EventHandler<EventArgs> DialogCancel;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Parameters other than "OK" and "Cancel" do nothing.
        /// </summary>
        private void ExecuteCommand(object parameter)
        {
            switch (parameter as string)
            {
                case "OK":
                    try
                    {
                        // Clearing comes first, so extent and visibility saved by the same OK land
                        // in the emptied file instead of being erased.
                        if (ClearSettings)
                            UserSettingsHelper.Clear();
                        // The start extent is skipped when the view has no extent.
                        if (SaveStartExtent && NavModelExt.Current.ViewExtent != null)
                            UserSettingsHelper.SaveStartExtent(NavModelExt.Current.ViewExtent);
                        if (SaveVisibility)
                            UserSettingsHelper.SaveVisibility(MapModelExt.Current.TOC);
                    }
                    catch (Exception ex)
                    {
                        // A failure is reported, but the dialog still closes as OK below. Steps
                        // done before the failure stay saved.
                        MapApplication.Current.Error("Could not save user settings:\n" + ex.Message);
                    }
                    DialogOK?.Invoke(this, new EventArgs());
                    break;
                case "Cancel":
                    DialogCancel?.Invoke(this, new EventArgs());
                    break;
            }
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }
    }
}
