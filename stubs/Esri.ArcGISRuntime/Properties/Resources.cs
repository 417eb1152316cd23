// Stand-in for the mapping runtime's string resources (Esri.ArcGISRuntime.Properties): the messages
// its XAML converters report, read from Resources.resx.
using System.Globalization;
using System.Resources;

namespace Esri.ArcGISRuntime.Properties
{
    internal static class Resources
    {
        private static readonly ResourceManager Manager =
            new ResourceManager("Esri.ArcGISRuntime.Properties.Resources", typeof(Resources).Assembly);

        internal static string GetString(string name)
        {
            return Manager.GetString(name, CultureInfo.CurrentUICulture);
        }
    }
}
