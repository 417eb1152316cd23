using System;

using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;


/// <summary>
/// Interfaces midified for Windows WPF.
/// New methods along with utility classes.
/// </summary>

namespace Extensibility
{
    public interface IMainWindow
    {
        /// <summary>
        /// Main window application name (with version)
        /// Typically used for main window Title.
        /// </summary>
        string ApplicationName { get; }

        /// <summary>
        /// Main window Icon replacement
        /// </summary>
        System.Windows.Media.ImageSource WindowIcon { get; }

        /// <summary>
        ///  Runtime version used by this applicaiton
        /// </summary>
        string RuntimeVersion { get; }

        /// <summary>
        /// Location of the updates file.
        /// </summary>
        string UpdateLocation { get; }

        /// <summary>
        /// Configuration file name used for application
        /// </summary>
        string Configuration { get; }

        /// <summary>
        /// Document/Application/Main window title
        /// </summary>
        /// <param name="sTitle"></param>
        void SetTitle(string sTitle);

        /// <summary>
        /// In case layout needs to be modified.
        /// </summary>
        /// <param name="ucLayout"></param>
        void SetLayout(System.Windows.Controls.UserControl ucLayout);

        /// <summary>
        /// Empty event for the main window that may be used to indicate
        /// that the application is closing
        /// </summary>
        event EventHandler AppClosing;
    }

    public interface IDialogContent
    {
        /// <summary>
        ///  Title for the dialog (e.g. Options, etc.)
        /// </summary>
        string Title { get; }

        /// <summary>
        /// True if dialog can be closed. False, if only Close and OK are enabled.
        /// </summary>
        bool Closable { get; }


        /// <summary>
        /// Two SIMPLE events to detect that only OK or Cancel was attempted.
        /// </summary>
        event EventHandler<EventArgs> DialogOK;
        event EventHandler<EventArgs> DialogCancel;
    }

    public interface IStatus
    {
        /// <summary>
        /// Slightly fancier status, since it can update UI 
        /// in a non-blocking fashion
        /// </summary>
        /// <param name="sMsg">Status message</param>
        /// <param name="bBusy">True, indicate a long operation</param>
        void Status(string sMsg, bool bBusy);
        void Status(string sMsg);

        /// <summary>
        /// Very simple message to pass along to the main application window
        /// (an actual MessageBox).
        /// </summary>
        /// <param name="sMsg"></param>
        void Message(string sMsg);

        void Error(string sErr);
    }

    public interface IWindowContent
    {
        string Title { get; }
        event EventHandler<EventArgs> ShowWindow;
        event EventHandler<EventArgs> HideWindow;

        void ShutDown();

    }

    public interface IConfigurable
    {
        void LoadConfiguration(string sConfigData);
    }
}
