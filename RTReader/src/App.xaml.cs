/*
 * Prepares the mapping runtime before the main window is used: it applies the licence key when one
 * is set, initializes the runtime, and stores the configuration name in the static
 * MainWindowModel.Config. The name is the first command-line argument, or BasicReader when there
 * is none.
 */
using System;
using System.Linq;
using System.Windows;
using Esri.ArcGISRuntime;

namespace RTReader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Replace the placeholder below with your deployment license key.
        internal const string MyLicenseKey =  @"YOUR_LICENSE_KEY";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string sLicenseKey = MyLicenseKey;
            if (!string.IsNullOrEmpty(sLicenseKey))
                ArcGISRuntimeEnvironment.SetLicense(sLicenseKey);

            try
            {
                ArcGISRuntimeEnvironment.Initialize();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not initialize Runtime:\n" + ex.Message);
                // Returning here skips storing the configuration, so Config keeps its default of
                // null.
                return;
            }

            // Get Configuration
            string sConfig = @"BasicReader";
            if (e.Args != null)
            {
                // For example, with arguments "Traffic Extra", Args[0] gives "Traffic"; any later
                // arguments are ignored.
                if (e.Args.Count() > 0)
                    sConfig = e.Args[0];
            }

            MainWindowModel.Config = sConfig;
        }
    }
}
