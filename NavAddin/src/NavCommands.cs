/*
 * Exposes the toolbar's commands as ICommand properties for binding. Almost every command is a
 * CommandHelper whose execute action routes to ExecuteNavCommand with a NavCommandType as its
 * parameter. Most take their enabled state from NavModelExt's CanExecuteNavCommand event, which is
 * raised when MapReady changes. Zoom previous and next instead follow the history object's own
 * events. Open map and exit are built with a true flag and no can-execute subscription. The
 * constructor reads NavModelExt.Current, so a NavModelExt must exist before this class is built.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Xml = System.Xml.Linq;

using Extensibility;

namespace NavAddin
{
    /// <summary>
    /// Always executable; it passes the parameter's string form to MapViewExt, so a null parameter
    /// throws NullReferenceException.
    /// </summary>
    public class SetCoordinateUnitsCommand : ICommand
    {
        /// <summary>
        /// The accessors discard subscribers, since CanExecute never changes and no listener ever
        /// needs to be told.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) { return true; }

        public void Execute(object parameter)
        {
            MapViewExt.Current.SetCoordinateUnits(parameter.ToString());
        }
    }

    public class NavCommands : INotifyPropertyChanged, IConfigurable
    {
        public ICommand OpenMapCommand { get; private set; }
        /// <summary>
        /// Has a private setter and raises no notification, so only bindings read after
        /// LoadConfiguration see the configured value.
        /// </summary>
        public Visibility OpenMapVisibility { get; private set; }
        public ICommand ExportMapCommand { get; private set; }
        public ICommand CopyMapCommand { get; private set; }
        public ICommand UserSettingsCommand { get; private set; }
        public ICommand ZoomInFixedCommand { get; private set; }
        public ICommand ZoomOutFixedCommand { get; private set; }
        public ICommand ZoomFullCommand { get; private set; }
        public ICommand ZoomPrevCommand { get; private set; }
        public ICommand ZoomNextCommand { get; private set; }
        public ICommand GPSCommand { get; private set; }
        public Visibility GPSVisibility { get; private set; }
        public ICommand ShowTOCCommand { get; private set; }
        public ICommand HideTOCCommand { get; private set; }
        public ICommand ToggleCoordinatesCommand { get; private set; }
        public ICommand SetUnitsCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each value is stored as the parameter of its command's execute action and comes back to
        /// ExecuteNavCommand to select the case.
        /// </summary>
        private enum NavCommandType
        {
            OpenMap,
            ExportMap,
            CopyMap,
            UserSettings,
            ZoomInFixed,
            ZoomOutFixed,
            ZoomFull,
            ZoomPrev,
            ZoomNext,
            GPS,
            ShowTOC,
            HideTOC,
            ToggleCoordinateDisplay,
            Exit
        };

        /// <summary>
        /// A missing element keeps its button visible, and any text other than "True" collapses it:
        /// &lt;EnableGPS&gt;false&lt;/EnableGPS&gt; hides GPS, while having no EnableGPS element
        /// leaves it shown.
        /// </summary>
        public void LoadConfiguration(String sConfigData)
        {
            if (string.IsNullOrEmpty(sConfigData)) return;

            Xml.XDocument d = Xml.XDocument.Parse(sConfigData);
            Xml.XElement eConfig = d.Root;

            Xml.XElement e = eConfig.Element("EnableOpenMap");
            bool bEnable = true;
            if (e != null)
                bEnable = (e.Value == "True") ? true : false;
            if (bEnable) this.OpenMapVisibility = Visibility.Visible; else this.OpenMapVisibility = Visibility.Collapsed;

            bEnable = true;
            e = eConfig.Element("EnableGPS");
            if (e != null)
                bEnable = (e.Value == "True") ? true : false;
            if (bEnable) this.GPSVisibility = Visibility.Visible; else this.GPSVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each command gets its own CommandHelper instance; the local variable is reused only to
        /// build them.
        /// </summary>
        public NavCommands()
        {
            CommandHelper ch;

            ch = new CommandHelper(true);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.OpenMap);
            this.OpenMapCommand = ch;
            this.OpenMapVisibility = Visibility.Visible;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.ExportMap);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.ExportMapCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.CopyMap);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.CopyMapCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.UserSettings);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.UserSettingsCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.ZoomInFixed);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.ZoomInFixedCommand = ch;

            ch = new CommandHelper(false);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.ZoomOutFixed);
            this.ZoomOutFixedCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.ZoomFull);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.ZoomFullCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.ZoomPrev);
            // Previous and next listen to the history's CanZoomPrevious and CanZoomNext events, so
            // they enable according to what the history holds rather than to MapReady alone.
            ch.AddCanExecuteEvent(NavModelExt.Current.History, "CanZoomPrevious");
            this.ZoomPrevCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.ZoomNext);
            ch.AddCanExecuteEvent(NavModelExt.Current.History, "CanZoomNext");
            this.ZoomNextCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.GPS);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.GPSCommand = ch;
            this.GPSVisibility = Visibility.Visible;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.ShowTOC);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.ShowTOCCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.HideTOC);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.HideTOCCommand = ch;

            ch = new CommandHelper(false);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.ToggleCoordinateDisplay);
            ch.AddCanExecuteEvent(NavModelExt.Current, "CanExecuteNavCommand");
            this.ToggleCoordinatesCommand = ch;

            // The units command is a plain ICommand that is always enabled and takes the unit name
            // from the binding's CommandParameter.
            this.SetUnitsCommand = new SetCoordinateUnitsCommand();

            ch = new CommandHelper(true);
            ch.AddExecuteAction(ExecuteNavCommand, NavCommandType.Exit);
            this.ExitCommand = ch;
        }

        private void RaisePropertyChanged([CallerMemberName] string sPropertyName = null)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        /// <summary>
        /// Parameters that are not a NavCommandType are ignored.
        /// </summary>
        private void ExecuteNavCommand(object parameter)
        {
            if (!(parameter is NavCommandType)) return;
            switch ((NavCommandType)parameter)
            {
                case NavCommandType.OpenMap:
                    {
                        // A cancelled dialog returns an empty path, and nothing is opened.
                        var sInFile = DialogHelper.GetInputFile("mmpk");
                        if (string.IsNullOrEmpty(sInFile)) return;

                        MapHelper.OpenMobileMapPackage(sInFile);
                    }
                    break;

                case NavCommandType.ExportMap:
                    {
                        var sOutFile = DialogHelper.GetOutputFile("bmp", null);
                        if (string.IsNullOrEmpty(sOutFile)) return;

                        // Export runs asynchronously, and this method returns without waiting for
                        // it to finish.
                        var task = MapViewExt.Current.ExportMap(sOutFile);
                    }
                    break;

                case NavCommandType.CopyMap:
                    {
                        // Copy also runs asynchronously and is not awaited.
                        var task = MapViewExt.Current.CopyMap();
                    }
                    break;

                case NavCommandType.UserSettings:
                    {
                        UserSettingsDialogModel.Open();
                    }
                    break;

                case NavCommandType.ZoomInFixed:
                    {
                        // Halving the scale denominator zooms in by a factor of two, for example
                        // 1:10000 becomes 1:5000; NavModelExt raises the ViewScale change for its
                        // bound listeners.
                        double dScale = NavModelExt.Current.ViewScale;
                        dScale = dScale / 2.0;
                        NavModelExt.Current.ViewScale = dScale;
                    }
                    break;

                case NavCommandType.ZoomOutFixed:
                    {
                        // Doubling zooms out by a factor of two, for example 1:10000 becomes
                        // 1:20000.
                        double dScale = NavModelExt.Current.ViewScale;
                        dScale = dScale * 2.0;
                        NavModelExt.Current.ViewScale = dScale;
                    }
                    break;

                case NavCommandType.ZoomFull:
                    {
                        // A null extent from the history leaves the view unchanged.
                        var e = NavModelExt.Current.History.GetFull();
                        if (e == null) return;
                        NavModelExt.Current.ViewExtent = e;
                    }
                    break;

                case NavCommandType.ZoomPrev:
                    {
                        // The history returns null when there is no previous extent, and the view
                        // stays where it is.
                        var e = NavModelExt.Current.History.GetPrevious();
                        if (e == null) return;
                        NavModelExt.Current.ViewExtent = e;
                    }
                    break;

                case NavCommandType.ZoomNext:
                    {
                        var e = NavModelExt.Current.History.GetNext();
                        if (e == null) return;
                        NavModelExt.Current.ViewExtent = e;
                    }
                    break;

                case NavCommandType.GPS:
                    {
                        GPSDialogModel.Open();
                    }
                    break;

                case NavCommandType.ShowTOC:
                    {
                        MapModelExt.Current.ShowTOC();
                    }
                    break;

                case NavCommandType.HideTOC:
                    {
                        MapModelExt.Current.HideTOC();
                    }
                    break;

                case NavCommandType.ToggleCoordinateDisplay:
                    {
                        // Only Collapsed counts as hidden, so any other visibility value toggles
                        // to Collapsed.
                        if (MapModelExt.Current.CoordinateVisibility == Visibility.Collapsed)
                            MapModelExt.Current.CoordinateVisibility = Visibility.Visible;
                        else
                            MapModelExt.Current.CoordinateVisibility = Visibility.Collapsed;
                    }
                    break;

                case NavCommandType.Exit:
                    {
                        MapApplication.Current.Exit();
                    }
                    break;
            }
        }
    }
}
