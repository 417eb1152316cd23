/*
 * Acts as the window's view model, its close command and the host object handed to the map
 * extension. Outside design mode, construction hooks first-chance exception logging, builds the
 * icon, restores saved bounds, passes itself to Extensibility.MapApplication.Init and starts a
 * five-second refresh timer. The extension sets the title and layout through SetTitle and
 * SetLayout, and each property setter raises PropertyChanged so bindings update. The "Close"
 * command saves the window's restore bounds to user settings and only then raises AppClosing.
 */
using RTReader.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RTReader
{
    internal class MainWindowModel : INotifyPropertyChanged, ICommand, Extensibility.IMainWindow
    {
        private const string AppName = "RTReader";
        /// <summary>
        /// Init reads this to decide whether to subscribe to AppDomain.FirstChanceException.
        /// </summary>
        private const bool CatchFirstChanceException = true;
        /// <summary>
        /// Seconds between Refresh calls driven by the DispatcherTimer.
        /// </summary>
        private const int TimerIntervalSeconds = 5;
        private const bool RefreshTimer = true;

        // Private member fields
        private string _sTitle = "MainWindow";
        /// <summary>
        /// Defaults apply when no saved bounds exist: 525 wide, 360 high, at the screen origin.
        /// </summary>
        private double _dHeight = 360;
        private double _dWidth = 525;
        private double _dTop = 0;
        private double _dLeft = 0;
        private double _dOpacity = 1;
        private ImageSource _imgSrc = null;
        private UserControl _ucLayout;
        private DispatcherTimer _Timer = null;

        /// <summary>
        /// Static so the value set by App startup is shared by every instance; Configuration
        /// returns it to the extension.
        /// </summary>
        public static string Config { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowModel"/> class.
        /// </summary>
        public MainWindowModel()
        {
            // In the designer this returns before Init, so no event hooks, settings reads,
            // extension start-up or timer run on the design surface.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;

            Init();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return _sTitle; }
            // Every setter raises PropertyChanged, even when the value is unchanged;
            // CallerMemberName fills in the property name, here "Title".
            set
            {
                _sTitle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public ImageSource Icon
        {
            get { return _imgSrc; }
            set
            {
                _imgSrc = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public double Height
        {
            get { return _dHeight; }
            set
            {
                _dHeight = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public double Width
        {
            get { return _dWidth; }
            set
            {
                _dWidth = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>The top.</value>
        public double Top
        {
            get { return _dTop; }
            set
            {
                _dTop = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>The left.</value>
        public double Left
        {
            get { return _dLeft; }
            set
            {
                _dLeft = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the opacity.
        /// </summary>
        /// <value>The opacity.</value>
        public double Opacity
        {
            get { return _dOpacity; }
            set
            {
                // Refresh relies on each assignment raising a notification, because it sets this
                // twice in a row.
                _dOpacity = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the main layout.
        /// </summary>
        /// <value>The main layout.</value>
        public UserControl MainLayout
        {
            get { return _ucLayout; }
            set
            {
                _ucLayout = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public ICommand Command { get { return this; } }

        #endregion

        #region INotifyPropertyChanged interface members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ICommand interface members

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">This parameter will always be ignored.</param>
        /// <returns>
        /// True if this command can be executed; otherwise, false.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // The command is always enabled, so there is never a change to announce through
            // CanExecuteChanged.
            return true;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers are dropped, because the result of CanExecute never changes.
            add { }
            remove { }
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter)
        {
            // Only a non-empty string parameter is acted on; null, other types and unknown strings
            // do nothing. "Close" saves the bounds and raises AppClosing.
            if (!(parameter is string sCommand)) return;
            if (string.IsNullOrEmpty(sCommand)) return;

            switch (sCommand)
            {
                case @"Close":
                    Close();
                    break;
            }
        }
        #endregion

        #region Extensibility.IMainWindow interface members

        public string ApplicationName => AppName;
        /// <summary>
        /// WindowIcon forwards the icon built in Init, and Configuration forwards the static name
        /// set at startup.
        /// </summary>
        public ImageSource WindowIcon => Icon;
        public string RuntimeVersion => @"";
        public string UpdateLocation => @"";
        public string Configuration => Config;

        public void SetTitle(string sTitle)
        {
            // Assigning through the property raises PropertyChanged, so the bound window title
            // updates.
            Title = sTitle;
        }

        public void SetLayout(UserControl ucLayout)
        {
            // Assigning through the property notifies bindings, so the window displays the
            // extension's layout.
            MainLayout = ucLayout;
        }

        /// <summary>
        /// Raised only by Close, after the window bounds have been saved.
        /// </summary>
        public event EventHandler AppClosing;

        #endregion

        #region Private Methods

        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            var exception = e.Exception;
            // Writes the outer exception and, if present, its first inner exception to debug
            // output. This runs for every exception thrown in the AppDomain, even one that is
            // caught later.
            var sMessage = @"MainWindowModel First Chance Exception: " + exception.Message + "\n" + exception.StackTrace;
            var ex = exception.InnerException;
            if (ex != null)
                sMessage += "\nInner Exception: " + ex.Message + "\n" + ex.StackTrace;
            Debug.Print(sMessage);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Exceptions are caught and printed here, because one escaping a DispatcherTimer tick
            // would surface as an unhandled exception on the UI dispatcher.
            try { Refresh(); }
            catch (Exception ex)
            {
                Debug.Print(@"Timer_Tick Error: " + ex.Message);
            }
        }

        private void Init()
        {
            // FirstChanceException indicates that an exception has been thrown in the managed code of an application, 
            // even if the exception is handled.
            bool bCatchExceptions = CatchFirstChanceException;
            if (bCatchExceptions)
                AppDomain.CurrentDomain.FirstChanceException += new EventHandler<FirstChanceExceptionEventArgs>(CurrentDomain_FirstChanceException);

            // Load Icon
            var icon = Resources.World;
            var sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            // Converts the Win32 icon resource into a WPF ImageSource through its handle;
            // Int32Rect.Empty takes the whole icon.
            Icon = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, sizeOptions);

            // Get from App.Settings
            var sSettings = Settings.Default.WindowSettings;
            // The setting holds the Rect text written by Close. For example, "100,50,800,600"
            // restores Left 100, Top 50, Width 800 and Height 600.
            if (!string.IsNullOrEmpty(sSettings))
            {
                var rectSettings = Rect.Parse(sSettings);
                // An empty Rect is stored as the text "Empty" and parses back to Rect.Empty; in
                // that case the default bounds are kept.
                if (!rectSettings.IsEmpty)
                {
                    Left = rectSettings.Left;
                    Top = rectSettings.Top;
                    Width = rectSettings.Width;
                    Height = rectSettings.Height;
                }
            }

            // Initialize Map Application
            Extensibility.MapApplication.Init(this);

            var bCheck = true;
            if (bCheck)
            {
                // Refresh timer
                _Timer = new DispatcherTimer();
                // A DispatcherTimer ticks on the dispatcher that created it, so Timer_Tick and
                // Refresh run on the UI thread every five seconds.
                _Timer.Interval = TimeSpan.FromSeconds(TimerIntervalSeconds);
                _Timer.Tick += new System.EventHandler(Timer_Tick);
                // Start the timer:
                _Timer.Start();
            }
        }

       

        /// <summary>
        /// Refresh the window by briefly changing the opacity.
        /// </summary>
        private void Refresh()
        {
            var op = Opacity;
            // Moves opacity by 0.01 toward the middle so the value stays within 0 to 1. For
            // example, 1 becomes 0.99 and 0 becomes 0.01.
            var dOpacity = op < .5 ? op + .01 : op - .01;
            Opacity = dOpacity;
            // Restoring the original value leaves opacity unchanged overall; bound targets still
            // receive both change notifications.
            Opacity = op;
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="sPropertyName">Name of the changing property.</param>
        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            // The null-conditional call makes raising the event with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sPropertyName));
        }

        /// <summary>
        /// Close the application.
        /// </summary>
        private void Close()
        {
            // Set the current restore bounds
            var sRect = Application.Current.MainWindow.RestoreBounds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // RestoreBounds gives the normal-state bounds even while the window is maximised or
            // minimised, so the next start restores a normal-size window from this Rect text,
            // written invariantly as Rect.Parse reads it.
            Settings.Default.WindowSettings = sRect;
            // Save persists the user-scoped setting so that Init on the next run can read it back.
            Settings.Default.Save();

            // Notify
            AppClosing?.Invoke(this, new EventArgs());
        }

        #endregion
    }
}
