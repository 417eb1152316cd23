/*
 * The attachments dialog: lists the attachments of an identify result and opens the one chosen.
 * A modal dialog, so that CreateChildWindow shows it at once.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Esri.ArcGISRuntime.Data;

using Extensibility;

namespace QueryAddin
{
    /// <summary>
    /// Initialize must run before the dialog is shown: it loads Attachments and the title from one
    /// identify result. OpenCommand writes the chosen attachment to the temp folder and launches
    /// it, and CloseCommand closes the dialog by raising DialogOK.
    /// </summary>
    public class BasicAttachmentDialogModel : IAttachmentDialogModel, IDialogContent, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays "Attachments" until Initialize appends the result's Value.
        /// </summary>
        private string _sTitle = "Attachments";

        public BasicAttachmentDialogModel()
        {
            Attachments = new ObservableCollection<Attachment>();
            CommandHelper ch = new CommandHelper(true);
            ch.AddExecuteAction(ExecuteOpen);
            OpenCommand = ch;
            ch = new CommandHelper(true);
            // Closing reports the dialog as accepted through DialogOK; DialogCancel is not raised
            // by this class.
            ch.AddExecuteAction(p => DialogOK?.Invoke(this, new EventArgs()));
            CloseCommand = ch;
        }

        public ObservableCollection<Attachment> Attachments { get; private set; }
        public Attachment SelectedAttachment { get; set; }

        /// <summary>Opens the attachment given as parameter, else the selected one.</summary>
        public ICommand OpenCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        public void Initialize(IdentifyResult idResult)
        {
            // Cleared first so that a reused model lists only the new result's attachments; when
            // the result has no attachment list, the title still updates and the list stays empty.
            Attachments.Clear();
            _sTitle = "Attachments: " + idResult.Value;
            // Title has no setter, so its change is announced by name.
            RaisePropertyChanged("Title");
            if (idResult.Attachments == null) return;
            foreach (Attachment att in idResult.Attachments)
                Attachments.Add(att);
        }

        #region IDialogContent

        public string Title { get { return _sTitle; } }
        public bool Closable { get { return true; } }
        public event EventHandler<EventArgs> DialogOK;
        public event EventHandler<EventArgs> DialogCancel;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private async void ExecuteOpen(object parameter)
        {
            // An Attachment passed as the command parameter wins; a null or any other parameter
            // falls back to the selection.
            Attachment att = parameter as Attachment ?? SelectedAttachment;
            if (att == null) return;
            try
            {
                // GetFileName drops any folder part of the name, so "docs/plan.pdf" is written as
                // plan.pdf in the temp folder, and File.Create overwrites an earlier copy of that
                // name.
                string sPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(att.Name));
                using (Stream src = await att.FetchDataAsync())
                using (Stream dst = File.Create(sPath))
                {
                    await src.CopyToAsync(dst);
                }
                // Runs only after both using blocks have closed the streams, so the launched
                // program sees the complete file.
                Process.Start(sPath);
            }
            catch (Exception ex)
            {
                // A failure while fetching, writing or launching is reported to the user, not
                // thrown.
                MapApplication.Current.Error("Could not open attachment:\n" + ex.Message);
            }
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }
    }
}
