using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using System.Reflection;
using System.Windows.Data;
using Esri.ArcGISRuntime.UI.Controls;

namespace Extensibility
{
    /// <summary>
    /// Static class to assist in loading the configuration information from a 
    /// configuration file.  This configuration file provides the following
    /// information:
    ///    - MainLayout: Required information to create an instance of the main layout for the viewer.
    ///    - Extensions: List of extensions to add to the viewer.
    /// </summary>
    public static class ConfigHelper
    {
        public static System.Collections.Generic.Dictionary<string, Assembly> Assemblies = new Dictionary<string, Assembly>();
      
        /// <summary>
        /// Load the configuration information from file and start loading the viewer.
        /// </summary>
        /// <param name="pMW">A window that is used to provide visual information on the progress in loading the configuration file.</param>
        /// <returns>An IStatus to be used for return the status.</returns>
        internal static IStatus LoadConfiguration(IMainWindow pMW)
        {
            _pMainWindow = pMW;
            _LayoutModel = MapApplication.Current.MainLayoutModel;
            _ViewExts = new Dictionary<string, DependencyObject>();
            _Bindings = new Dictionary<string, ExtBindingConfig>();

            // Make sure any old suspension call has been cleared.
            _bSuspend = false;

            // Initialize resource helper
            ResourceHelper.ViewAssemblies = new Dictionary<string, string>();
            ResourceHelper.ViewResources = new Dictionary<string, ResourceDictionary>();

            ConfigName = _pMainWindow.Configuration;

            Assembly asm = Assembly.GetEntryAssembly();
            _sLocalPath = Path.GetDirectoryName(asm.Location);

            
            ConfigDoc = LoadConfigDocument();
            if (ConfigDoc == null)
                return null;

            XElement xRoot = ConfigDoc.Root;
            XElement xLayout = xRoot.Element("MainLayout");
            if (xLayout == null)
            {
                MapApplication.Current.Error("MainLayout is not defined in the configuration");
                return null;
            }

            UserControl ucMainLayout = ProcessLayout(xLayout);
            if (ucMainLayout == null)
                return null;


            XElement xExtensions = xRoot.Element("Extensions");
            if (xExtensions != null)
            {
                foreach (XElement xExt in xExtensions.Elements("Extension"))
                {
                    if (_bSuspend)
                        return null;

                    ProcessExtension(xExt);
                }
            }

            ucMainLayout.DataContext = _LayoutModel;


            // Process bindings between data properties and view extention properties.
            ProcessExtBindings();

            return _pStatus;
        }


        /// <summary>
        /// Loads and parses the configuration file
        /// </summary>
        /// <returns>An instance of an XDocument if successful</returns>
        private static XDocument LoadConfigDocument()
        {
            string sConfigFile = Path.Combine(_sLocalPath, "Config", ConfigName + ".xml");
            if (!FileFound(sConfigFile, false))
                return null;

            XDocument doc = null;
            try
            {
                doc = System.Xml.Linq.XDocument.Load(sConfigFile);
            }
            catch (Exception ex)
            {
                string sMsg = "ConfigHelper LoadConfigDocument:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
                return null;
            }
            return doc;
        }


        /// <summary>
        /// Verifys that a specified local file exists.  The method first verifies that the file is 
        /// found at the expected location.  If it is not found at the expected file location and the
        /// UpdateLocation property has been set, then the file will be looked for at the update location.
        /// </summary>
        /// <param name="sLocalFileName">The expected local filename.</param>
        /// <param name="bVersionSubdir">Indicates if the file is stored in a version subdirectory.</param>
        /// <returns>True if file is found at the expected local location or the update location.</returns>
        public static bool FileFound(string sLocalFileName, bool bVersionSubdir)
        {
            try
            {
                if (File.Exists(sLocalFileName))
                    return true;

                string sUpdatePath = MapApplication.Current.UpdateLocation;
                if (!string.IsNullOrEmpty(sUpdatePath))
                {
                    string sLocalDir = Path.GetDirectoryName(sLocalFileName);
                    string sFilename = Path.GetFileName(sLocalFileName);
                    string sUpdateDir = sLocalDir.Replace(_sLocalPath, sUpdatePath);
                    if (bVersionSubdir)
                        sUpdateDir = Path.Combine(sUpdateDir, MapApplication.Current.RuntimeVersion);
                    string sUpdateFileName = Path.Combine(sUpdateDir, sFilename);

                    if (File.Exists(sUpdateFileName))
                    {
                        if (!Directory.Exists(sLocalDir))
                            Directory.CreateDirectory(sLocalDir);

                        File.Copy(sUpdateFileName, sLocalFileName);
                        return true;
                    }
                }

                MapApplication.Current.Error("Could not find file: \n" + sLocalFileName);
            }
            catch (Exception ex)
            {
                string sMsg = "ConfigHelper FileFound:\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
            }
            return false;
        }


        /// <summary>
        /// Creates an instance of a class in the specified assembly.
        /// </summary>
        /// <param name="sAssemblyName"></param>
        /// <param name="sClassName"></param>
        /// <param name="sNameSpace"></param>
        /// <returns>The instance of the class</returns>
        public static object CreateInstance(string sAssemblyName, string sClassName, string sNameSpace="")
        {
            if (string.IsNullOrEmpty(sAssemblyName))
                return null;

            if (!Assemblies.ContainsKey(sAssemblyName))
                return null;

            if (string.IsNullOrEmpty(sClassName))
                return null;

            string sFullName;
            if (string.IsNullOrEmpty(sNameSpace))
                sFullName = sAssemblyName + "." + sClassName;
            else
                sFullName = sNameSpace + "." + sClassName;

            object obj = null;
            try
            {
                Assembly assm = Assemblies[sAssemblyName];
                obj = assm.CreateInstance(sFullName);
            }
            catch (Exception ex)
            {               
                string sMsg = "ConfigHelper.CreateInstance :\n" + ex.Message;
                MapApplication.Current.Error(sMsg);
            }
            return obj;
        }

        #region Main Layout Process

        /// <summary>
        /// Create an instance of the main layout user control as specified in the configuration.
        /// </summary>
        /// <param name="xLayout"></param>
        /// <returns>An instance of a user control defining the layout</returns>
        private static UserControl ProcessLayout(XElement xLayout)
        {
            XElement xTitle = xLayout.Element("Title");
            if (xTitle != null)
                _pMainWindow.SetTitle(xTitle.Value);

            XElement xAssembly = xLayout.Element("ViewAssembly");
            if (xAssembly == null)
            {
                MapApplication.Current.Error("ViewAssembly is not defined in the configuration");
                return null;
            }

            string sAssemblyName = xAssembly.Value;
            Assembly assm = GetViewAssembly(sAssemblyName, MapApplication.Current.ApplicationName);
            if (assm == null)
                return null;

            // Create an instance of the main layout container
            XElement xLayoutName = xLayout.Element("MainLayoutName");
            if (xLayoutName == null)
            {
                MapApplication.Current.Error("MainLayoutName is not defined in the configuration");
                return null;
            }
            string sLayoutName = xLayoutName.Value;
            UserControl ucLayout = CreateInstance(sAssemblyName, sLayoutName, "") as UserControl;
            if (ucLayout == null)
            {
                string sMsg = "ConfigHelper MainLayoutName:\nNot found or not a UserControl.";
                MapApplication.Current.Error(sMsg);
                return null;
            }


            // Set the NonModalChild value if it is defined.
            xLayoutName = xLayout.Element("NonModalChild");
            if (xLayoutName != null)
            {
                string sValue = xLayoutName.Value;
                switch (sValue)
                {
                    case "ChildWindow":
                        MapApplication.Current.UseChildWindow = true;
                        break;

                    case "ChildItem":
                        MapApplication.Current.UseChildWindow = false;
                        break;
                }
            }

            // Set the ShowChildItemIcon value if it is defined.
            xLayoutName = xLayout.Element("ShowChildItemIcon");
            if (xLayoutName != null)
            {
                string sValue = xLayoutName.Value;
                switch (sValue)
                {
                    case "True":
                        MapApplication.Current.ShowChildItemIcon = true;
                        break;

                    case "False":
                        MapApplication.Current.ShowChildItemIcon = false;
                        break;
                }
            }

            // Set the ShowChildItemTitle value if it is defined.
            xLayoutName = xLayout.Element("ShowChildItemTitle");
            if (xLayoutName != null)
            {
                string sValue = xLayoutName.Value;
                switch (sValue)
                {
                    case "True":
                        MapApplication.Current.ShowChildItemTitle = true;
                        break;

                    case "False":
                        MapApplication.Current.ShowChildItemTitle = false;
                        break;
                }
            }

            // Add the MapView container
            MapView m = new MapView();
            _LayoutModel.MapViewContainerContent = m;

            // Create the AppViewExt
            var vw = AppViewExt.Current;

            // Add the AppViewExt behaviour to the MapView.
            System.Windows.Interactivity.Interaction.GetBehaviors(m).Add(vw);

            _pMainWindow.SetLayout(ucLayout);
            return ucLayout;
        }

        #endregion


        #region Extension Process

        /// <summary>
        /// Loads an extension.  Pulls view and model extensions from the assembly.
        /// </summary>
        /// <param name="xExtension">An XML element representing a configuration extension.</param>
        private static void ProcessExtension(XElement xExtension)
        {
            string sName = xExtension.Attribute("Name").Value;

            try
            {
                string sExtAssemblyName = Path.Combine(_sLocalPath, "Extensions", sName + ".dll");
                if (!FileFound(sExtAssemblyName, true))
                    return;

                Assembly assm = System.Reflection.Assembly.LoadFrom(sExtAssemblyName);
                Assemblies[sName] = assm;
            }
            catch (Exception ex)
            {
                string sErr = "ConfigHelper ProcessExtension:\n" + ex.Message;
                MapApplication.Current.Error(sErr);
                return;
            }

            // Optional defined resources.
            XElement xViewAssembly = xExtension.Element("ViewAssembly");
            if (xViewAssembly != null)
            {
                string sViewAssemblyName = xViewAssembly.Value;
                Assembly assmView = GetViewAssembly(sViewAssemblyName, sName);
            }


            XElement xViewExts = xExtension.Element("ViewExtensions");
            if (xViewExts != null)
            {
                foreach (XElement xViewExt in xViewExts.Elements("ViewExtension"))
                    ProcessViewExtension(sName, xViewExt);
            }

            XElement xModelExts = xExtension.Element("ModelExtensions");
            if (xModelExts != null)
            {
                foreach (XElement xModelExt in xModelExts.Elements("ModelExtension"))
                    ProcessModelExtension(sName, xModelExt);
            }
        }

        /// <summary>
        /// Add an instance of the specified view extension behaviour to the MapView
        /// </summary>
        /// <param name="xViewExt">A View Extension element from the configuration file.</param>
        private static void ProcessViewExtension(string sExtAssemblyName, XElement xViewExt)
        {
            string sClassName = xViewExt.Attribute("Name").Value;

            var obj = CreateInstance(sExtAssemblyName, sClassName, "");
            System.Windows.Interactivity.Behavior<MapView> b = obj as System.Windows.Interactivity.Behavior<MapView>;
            if (b == null)
            {
                string sMsg = "ConfigHelper " + sClassName +  ":\nNot found or not a Behavior<MapView>.";
                MapApplication.Current.Error(sMsg);
                return;
            }

            string sKey = sExtAssemblyName + "." + sClassName;
            _ViewExts[sKey] = b;

            // Check for a data context
            XElement xDataContext = xViewExt.Element("DataContext");
            if (xDataContext != null)
            {
                // Check for bindings
                XElement xBindings = xViewExt.Element("Bindings");
                if (xBindings != null)
                {
                    var eb = new ExtBindingConfig();
                    eb.DataContext = xDataContext.Attribute("Name").Value;
                    eb.Bindings = new List<ExtBinding>();

                    foreach (var xBinding in xBindings.Elements())
                    {
                        var b1 = new ExtBinding();
                        b1.TargetDependencyProperty = xBinding.Attribute("TargetDependencyProperty").Value;
                        b1.SourceProperty = xBinding.Attribute("SourceProperty").Value;
                        string sMode = xBinding.Attribute("BindingMode").Value;
                        BindingMode m;
                        switch (sMode)
                        {
                            case "OneWay": m = BindingMode.OneWay; break;
                            case "TwoWay": m = BindingMode.TwoWay; break;
                            case "OneWayToSource": m = BindingMode.OneWayToSource; break;
                            case "OneTime": m = BindingMode.OneTime; break;
                            default: m = BindingMode.Default; break;
                        }
                        b1.BindingMode = m;
                        eb.Bindings.Add(b1);
                    }
                    _Bindings[sKey] = eb;
                }
            }

            // Check if the view extension is configurable.
            if (obj is IConfigurable)
            {
                IConfigurable con = (IConfigurable)obj;

                // Check for an optional ConfigData section.
                XElement xConfigData = xViewExt.Element("ConfigData");
                if (xConfigData != null)
                {
                    string sConfigData = null;
                    if (xConfigData.HasElements)
                        sConfigData = xConfigData.ToString();
                    else
                        sConfigData = xConfigData.Value;

                    con.LoadConfiguration(sConfigData);
                }
            }

            // Add an instance of the view extension behaviour to the MapView
            MapView mv = _LayoutModel.MapViewContainerContent as MapView;
            System.Windows.Interactivity.Interaction.GetBehaviors(mv).Add(b);
        }


        /// <summary>
        /// Process a model extension from the configuration file.  The model extension is added to
        /// the DataContexts dictionary.
        /// </summary>
        /// <param name="xModelExt">A model extension element from the configuration file.</param>
        private static void ProcessModelExtension(string sExtAssemblyName, XElement xModelExt)
        {
            string sClassName = xModelExt.Attribute("Name").Value;

            var obj = CreateInstance(sExtAssemblyName, sClassName, "");
            if (obj == null)
            {
                string sMsg = "ConfigHelper " + sClassName + ":\nNot found.";
                MapApplication.Current.Error(sMsg);
                return;
            }
            _LayoutModel.DataContexts[sExtAssemblyName + "." + sClassName] = obj;

            // Check if the model extension is configurable.
            if (obj is IConfigurable)
            {
                IConfigurable con = (IConfigurable)obj;

                // Check for an optional ConfigData section.
                XElement xConfigData = xModelExt.Element("ConfigData");
                if (xConfigData != null)
                {
                    string sConfigData = null;
                    if (xConfigData.HasElements)
                        sConfigData = xConfigData.ToString();
                    else
                        sConfigData = xConfigData.Value;

                    if (!string.IsNullOrEmpty(sConfigData))
                        con.LoadConfiguration(sConfigData);
                }
            }

            // Save a reference to the IStatus object if it exists.
            if (obj is IStatus)
                _pStatus = (IStatus)obj;
        }


        #region Bindings
        private struct ExtBinding
        {
            public string TargetDependencyProperty;
            public string SourceProperty;
            public BindingMode BindingMode;
        }

        private struct ExtBindingConfig
        {
            public string DataContext;
            public List<ExtBinding> Bindings;
        }


        /// <summary>
        /// Process all bindings between data model properties in the DataContexts and properties of the view extension.
        /// This is called after all view and model extensions have been loaded.
        /// </summary>
        private static void ProcessExtBindings()
        {
            foreach (string sKey in _Bindings.Keys)
            {
                if (!_ViewExts.ContainsKey(sKey))
                    continue;

                var objSource = _ViewExts[sKey];
                Type tSource = objSource.GetType();
                var ecBindings = _Bindings[sKey];
                var objTarget = _LayoutModel.DataContexts[ecBindings.DataContext];
                if (objTarget == null)
                    continue;
                
                foreach (var eBind in ecBindings.Bindings)
                {
                    FieldInfo fInfo = tSource.GetField(eBind.TargetDependencyProperty);
                    if (fInfo == null)
                        continue;
                        
                    object objDependencyProperty = fInfo.GetValue(objSource);
                    if (!(objDependencyProperty is DependencyProperty))
                        continue;
                    DependencyProperty dpTarget = (DependencyProperty)objDependencyProperty;

                    Binding b = new Binding(eBind.SourceProperty);
                    b.Source = objTarget;
                    b.Mode = eBind.BindingMode;
                    BindingOperations.SetBinding(objSource, dpTarget, b);
                }
            }
        }
        #endregion
        #endregion

        private static IMainWindow  _pMainWindow;
        private static string   _sLocalPath;
        private static MainLayoutModel  _LayoutModel;
        private static IStatus  _pStatus;

        private static Dictionary<string, DependencyObject>  _ViewExts;
        private static Dictionary<string, ExtBindingConfig> _Bindings;

        public static XDocument ConfigDoc;
        public static string    ConfigName;

        private static bool _bSuspend = false;

        private const string MapViewContentKey = "MapViewContainerContent";
        
        /// <summary>
        /// Suspend loading the configuration file.  This is used when an error has been encounter
        /// in loading a configuration file.
        /// </summary>
        public static void Suspend()
        {
            _bSuspend = true;
        }


        /// <summary>
        /// Load the view assembly associated with the view and resolve any existing updates.
        /// </summary>
        /// <param name="sViewAssemblyName">The name of the view assembly</param>
        /// <param name="sAssemblyKey">The key to find the view assembly, usually the extension or main assembly name.</param>
        /// <returns>An instance of the assembly.</returns>
        private static Assembly GetViewAssembly(string sViewAssemblyName, string sAssemblyKey)
        {
            // Load the view assembly
            Assembly assmView = null;
            try
            {
                if (!Assemblies.ContainsKey(sViewAssemblyName))
                {
                    string sViewAssemblyPath = Path.Combine(_sLocalPath, "Views", sViewAssemblyName + ".dll");
                    if (!FileFound(sViewAssemblyPath, false))
                        return null;

                    assmView = System.Reflection.Assembly.LoadFrom(sViewAssemblyPath);
                    Assemblies[sViewAssemblyName] = assmView;
                }
                else
                    assmView = Assemblies[sViewAssemblyName];

                // Key each view assembly to its source.
                ResourceHelper.ViewAssemblies[sAssemblyKey] = sViewAssemblyName;
            }
            catch (Exception ex) 
            {
                string sErr = "ConfigHelper GetViewAssembly:\n" + ex.Message;
                MapApplication.Current.Error(sErr);
                assmView = null;
            }
            return assmView;
        }
    }
}
