/*
 * Attaches to a ChildWindow as a behavior and acts as the window's binding source, hosting a view
 * and viewmodel passed in through SetContent. OnAttached must run first: it hooks the window's
 * Closing event and makes this object the window's DataContext, so the window can bind Opacity and
 * ChildLayout. Init then copies optional window settings from the view's resources, wires the
 * viewmodel's dialog or show/hide events, and starts a timer that re-raises Opacity at intervals.
 * Closing depends on modality: a modal window closes only when closable and then shuts down, while
 * a modeless one is hidden and kept alive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

using Extensibility;

namespace Extensibility
{
    public class ChildWindowModel : Behavior<ChildWindow>, INotifyPropertyChanged
    {
        #region Constructor

        public ChildWindowModel()
        {
            // empty
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Seconds between the Refresh calls made by the timer that Init creates.
        /// </summary>
        private const int TimerIntervalSeconds = 5;
        /// <summary>
        /// Constant switch; while it is true, Init always creates a new refresh timer.
        /// </summary>
        private const bool RefreshTimer = true;

        private UserControl _ucLayout;

        private double _dOpacity = 1.0;
        /// <summary>
        /// Starts true so a viewmodel that is not IDialogContent never blocks a modal close; Init
        /// overrides it with IDialogContent.Closable.
        /// </summary>
        private bool _bClosable = true;
        /// <summary>
        /// Makes ShutDown run its cleanup at most once, however many times it is called.
        /// </summary>
        private bool _bShutDown = false;
        /// <summary>
        /// Kept only so ShutDown can forward to it; stays null for IDialogContent viewmodels.
        /// </summary>
        private IWindowContent _pWC;
        private DispatcherTimer _Timer;

        #endregion

        #region Public Properties

        public double Opacity
        {
            get { return _dOpacity; }
            set { _dOpacity = value; RaisePropertyChanged(); }
        }

        public UserControl ChildLayout
        {
            get { return _ucLayout; }
            set { _ucLayout = value; RaisePropertyChanged(); }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Property change event for binding notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region Parent Overrides

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.Closing += AssociatedObject_Closing;
            // Makes this behavior the window's binding source for Opacity and ChildLayout.
            this.AssociatedObject.DataContext = this;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Initialize this utility window with layout and viewmodel.
        /// </summary>
        /// <param name="MyView">Child window layout</param>
        /// <param name="MyViewModel">ViewModel used with the View (data binding)</param>
        public void SetContent(UserControl MyView, object MyViewModel)
        {
            // Init reads and writes AssociatedObject, so a call made before the behavior is
            // attached is silently ignored.
            if (this.AssociatedObject == null) return;
            Init(MyView, MyViewModel);
        }

        /// <summary>
        /// Shut down content class if required by inherited class.
        /// </summary>
        public void ShutDown()
        {
            if (_bShutDown) return;
            if (_pWC != null) _pWC.ShutDown();
            if (_Timer != null) _Timer.Stop();

            // Clearing ChildLayout raises a change notification, so the bound view is removed from
            // the window.
            this.ChildLayout = null;
            _pWC = null;
            _bShutDown = true;
        }

        #endregion

        #region Event Handlers

        private void DC_OK(object sender, EventArgs e)
        {
            // Closable is forced true first because setting DialogResult on a modal window closes
            // it and raises Closing; with a false flag, AssociatedObject_Closing would cancel that
            // close.
            _bClosable = true;
            this.AssociatedObject.DialogResult = true;
        }

        private void DC_Cancel(object sender, EventArgs e)
        {
            _bClosable = true;
            this.AssociatedObject.DialogResult = false;
        }

        private void WC_Show(object sender, EventArgs e)
        {
            // Called by an IWindowContent viewmodel to reopen a window that
            // AssociatedObject_Closing hid instead of closing.
            this.AssociatedObject.Show();
        }

        private void WC_Hide(object sender, EventArgs e)
        {
            this.AssociatedObject.Hide();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                Refresh();
            }
            catch (Exception ex)
            {
                // Errors from a tick are only written to debug output, so the timer keeps running.
                Debug.Print("ChildWindowModel Timer_Tick Error: " + ex.Message);
            }
        }
        #endregion

        #region Sponsor overrides

        private void AssociatedObject_Closing(object sender, CancelEventArgs e)
        {
            if (IsModal())
            {
                // A closable modal window may close, and its content and timer are shut down;
                // otherwise the close is cancelled until DC_OK or DC_Cancel sets the flag.
                if (_bClosable) ShutDown();
                else e.Cancel = true;
            }
            else
            {
                // A modeless window is never closed here: hiding it and cancelling keeps the same
                // window instance for a later WC_Show.
                this.AssociatedObject.Hide();
                e.Cancel = true;
            }
        }

        #endregion

        #region Private Methods

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        private void Init(UserControl MyView, object MyViewModel)
        {
            // This is the default icon; it is replaced below if the view supplies an Icon
            // resource.
            this.AssociatedObject.Icon = MapApplication.Current.WindowIcon;

            // Each optional key in the view's resources is applied only when it is present and
            // holds a value of the expected type; anything else leaves that window setting
            // unchanged.
            ResourceDictionary RD = MyView.Resources;
            // Window style: resizable, borderless, borders with blur, etc.
            if (RD.Contains("WindowStyle"))
            {
                object oStyle = RD["WindowStyle"];
                if (oStyle is WindowStyle)
                    this.AssociatedObject.WindowStyle = (WindowStyle)oStyle;
            }

            // Icon (pass it as Image with Source)
            if (RD.Contains("Icon"))
            {
                Image imgIcon = RD["Icon"] as Image;
                if (imgIcon != null)
                    this.AssociatedObject.Icon = imgIcon.Source;
            }

            // Sizing properties (Resize, Size, Position)
            if (RD.Contains("ResizeMode"))
            {
                object oResizeMode = RD["ResizeMode"];
                if (oResizeMode is ResizeMode)
                    this.AssociatedObject.ResizeMode = (ResizeMode)oResizeMode;
            }
            if (RD.Contains("SizeToContent"))
            {
                object oSTC = RD["SizeToContent"];
                if (oSTC is SizeToContent)
                    this.AssociatedObject.SizeToContent = (SizeToContent)oSTC;
            }
            if (RD.Contains("WindowSize"))
            {
                object oSize = RD["WindowSize"];
                if (oSize is Size) // struct Size
                {
                    Size s = (Size)oSize;
                    this.AssociatedObject.Height = s.Height;
                    this.AssociatedObject.Width = s.Width;
                }
            }

            this.ChildLayout = MyView;
            // The viewmodel becomes the view's DataContext, which is separate from the window's
            // DataContext set in OnAttached.
            this.ChildLayout.DataContext = MyViewModel;

            // Rest of the details depend on content methods from viewmodel interface.
            if (MyViewModel is IDialogContent)
            {
                // This is checked before IWindowContent, so a viewmodel that implements both gets
                // only the dialog wiring and is not stored for ShutDown.
                IDialogContent pDC = (IDialogContent)MyViewModel;
                _bClosable = pDC.Closable;
                pDC.DialogOK += DC_OK;
                pDC.DialogCancel += DC_Cancel;
            }
            else if (MyViewModel is IWindowContent)
            {
                IWindowContent pWC = (IWindowContent)MyViewModel;
                pWC.ShowWindow += WC_Show;
                pWC.HideWindow += WC_Hide;
                _pWC = pWC;
            }

            if (RefreshTimer)
            {
                // Timer ensures that content is rendered; content set again replaces the old timer.
                if (_Timer != null) _Timer.Stop();
                _Timer = new DispatcherTimer();
                _Timer.Interval = TimeSpan.FromSeconds(TimerIntervalSeconds);
                _Timer.Tick += Timer_Tick;
                _Timer.Start();
            }
        }

        private void Refresh()
        {
            // Moves Opacity by 0.01 toward the middle and then restores the saved value, raising
            // two change notifications without a lasting change. For example, 1.0 becomes 0.99 and
            // then 1.0 again, and 0.3 becomes 0.31 and then 0.3.
            double dOpacity = this.Opacity;
            if (dOpacity < 0.5)
                this.Opacity = dOpacity + 0.01;
            else
                this.Opacity = dOpacity - 0.01;
            this.Opacity = dOpacity;
        }

        private bool IsModal()
        {
            // Reads the non-public WPF Window field _showingAsDialog through reflection to tell
            // whether the window was opened with ShowDialog.
            var fi = typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic);
            return (bool)fi.GetValue(this.AssociatedObject);
        }

        #endregion
    }
}
