using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

using System.Windows.Shapes;
using System.Windows.Media;


using System.IO;

namespace Extensibility
{
    /// <summary>
    /// This class provides the process to pull various resources from the view extension.  These
    /// resources include:
    ///     - WPF Resources: defined within a Resources.xaml within the Views folder for each extension.
    ///     - Images used for things such as the ribbon bar and various custom views.
    ///     - Cursors used when the map is in mode for the various cursors.
    ///     - Symbols for rendering on the map including text, images, various geometries.
    /// </summary>
    public static class ResourceHelper
    {
        public static string MainAssemblyName
        {
            get;
            set;
        }

        /// <summary>
        /// Stores the view assembly corresponding with a specified key.  The key is either the
        /// name of the main layout assembly or the name of an extension.
        /// </summary>
        public static Dictionary<string, string> ViewAssemblies
        {
            get;
            set;
        }


        /// <summary>
        /// Stores the resource dictionary for the specified view assembly.
        /// </summary>
        public static Dictionary<string, ResourceDictionary> ViewResources
        {
            get;
            set;
        }


        // Color conversions
        public static System.Drawing.Color ConvertColor(System.Windows.Media.Color colorWPF)
        {
            return System.Drawing.Color.FromArgb(colorWPF.A, colorWPF.R, colorWPF.G, colorWPF.B);
        }

        public static System.Windows.Media.Color ConvertColor(System.Drawing.Color colorStd)
        {
            return System.Windows.Media.Color.FromArgb(colorStd.A, colorStd.R, colorStd.G, colorStd.B);
        }

        /// <summary>
        /// Get the ResourceDictionary for the view assembly or extension
        /// </summary>
        /// <param name="sViewKey">The name of the main view assembly or extension</param>
        /// <returns>A resource dictionary.  Will return null if the resource dictionary is not defined.</returns>
        public static ResourceDictionary GetResources(string sViewKey)
        {
            if (!ViewAssemblies.ContainsKey(sViewKey))
                return null;

            string sAssemblyName = ViewAssemblies[sViewKey];
            if (ViewResources.ContainsKey(sAssemblyName))
                return ViewResources[sAssemblyName];

            ResourceDictionary rDict = null;      
            try
            {
                string sPath = "pack://application:,,,/" + sAssemblyName + ";component/Resources.xaml";
                System.Uri uri = new System.Uri(sPath);
                rDict = new ResourceDictionary();
                rDict.Source = uri;
                ViewResources[sAssemblyName] = rDict;
            }
            catch (Exception ex)
            {
                string sMsg = "ResourceHelper.GetResources ERROR: " + ex.Message;
                System.Diagnostics.Debug.Print(sMsg);
            }
            return rDict;
        }


        /// <summary>
        /// Get an Image source.  Use this method to load an icon for use such as in the ribbon bar.
        /// </summary>
        /// <param name="sViewKey">The name of the main view extension or an extension.</param>
        /// <param name="sIconPath">The relative path to the image: i.e. images/myicon.png</param>
        /// <returns>An image source for use in a WPF application</returns>
        public static ImageSource GetImageSource(string sViewKey, string sIconPath)
        {
            if (!ViewAssemblies.ContainsKey(sViewKey))
                return null;

            string sAssemblyName = ViewAssemblies[sViewKey];

            BitmapImage img = null;
            try
            {
                string sPath = "pack://application:,,,/" + sAssemblyName + ";component/" + sIconPath;
                System.Uri uri = new Uri(sPath);
                img = new BitmapImage(uri);
            }
            catch (Exception ex)
            {
                string sMsg = "ResourceHelper.GetImageSource ERROR: " + ex.Message;
                System.Diagnostics.Debug.Print(sMsg);
            }
            return img;
        }

        /// <summary>
        /// Get an Image object.  Use this method to load an image for use in something such as
        /// a custom layout.
        /// </summary>
        /// <param name="sViewKey">The name of the main view extension or an extension.</param>
        /// <param name="sIconPath">The relative path to the image: i.e. images/myicon.png</param>
        /// <returns>A WPF Image</returns>
        public static Image GetImage(string sViewKey, string sIconPath)
        {
            var imgSource = GetImageSource(sViewKey, sIconPath);
            if (imgSource == null)
                return null;

            Image img = new Image();
            img.Source = imgSource;
            return img;
        }

        /// <summary>
        /// Get an cursor.  Use this method to load a cursor for use on the map view.
        /// </summary>
        /// <param name="sViewKey">The name of the main view extension or an extension.</param>
        /// <param name="sCursorPath">The relative path to the cursor: i.e. images/drawcircle.cur</param>
        /// <returns></returns>
        public static Cursor GetCursor(string sViewKey, string sCursorPath)
        {
            if (!ViewAssemblies.ContainsKey(sViewKey))
                return null;

            string sAssemblyName = ViewAssemblies[sViewKey];

            Cursor c = null;
            try
            {
                string sPath = "pack://application:,,,/" + sAssemblyName + ";component/" + sCursorPath;
                System.Uri uri = new System.Uri(sPath);
                StreamResourceInfo sr = Application.GetResourceStream(uri);
                using (Stream s = sr.Stream)
                    c = new Cursor(s);
            }
            catch (Exception ex)
            {
                string sMsg = "ResourceHelper.GetCursor ERROR: " + ex.Message;
                System.Diagnostics.Debug.Print(sMsg);
            }
            return c;
        }


        /// <summary>
        /// Get a symbol for a rendering a point on the map as a picture.
        /// </summary>
        /// <param name="sViewKey">The name of the main view extension or an extension.</param>
        /// <param name="sMarkerPath">The relative path to the image to use as the map marker: i.e. images/markers/RedMarker.png</param>
        /// <returns>A picture marker symbol</returns>
        public static async Task<Esri.ArcGISRuntime.Symbology.PictureMarkerSymbol> GetPictureMarkerSymbol(string sViewKey, string sMarkerPath)
        {
            if (!ViewAssemblies.ContainsKey(sViewKey))
                return null;

            string sAssemblyName = ViewAssemblies[sViewKey];

            Esri.ArcGISRuntime.Symbology.PictureMarkerSymbol pmSym = null;
            try
            {
                string sPath = "pack://application:,,,/" + sAssemblyName + ";component/" + sMarkerPath;
                
                StreamResourceInfo pSRI = Application.GetResourceStream(new Uri(sPath));
                using (Stream s = pSRI.Stream)
                    pmSym = await Esri.ArcGISRuntime.Symbology.PictureMarkerSymbol.CreateAsync(s);
            }
            catch (Exception ex)
            {
                string sMsg = "ResourceHelper.GetPictureMarkerSymbol ERROR: " + ex.Message;
                System.Diagnostics.Debug.Print(sMsg);
            }
            return pmSym;
        }

        /// <summary>
        /// Get the ArcGIS fill symbol from a shape in a resource dictionary.
        /// </summary>
        /// <param name="sViewKey">The name of the main view extension or an extension.</param>
        /// <param name="sEntryKey">The key in the resource dictionary for the shape.</param>
        /// <returns></returns>
        public static Esri.ArcGISRuntime.Symbology.SimpleFillSymbol GetFillSymbol(string sViewKey, string sEntryKey)
        {
            ResourceDictionary rDict = GetResources(sViewKey);
            if (rDict == null)
                return null;

            if (!rDict.Contains(sEntryKey))
                return null;

            Shape shpRes = rDict[sEntryKey] as Shape;
            if (shpRes == null)
                return null;

            Esri.ArcGISRuntime.Symbology.SimpleFillSymbol fSym = new Esri.ArcGISRuntime.Symbology.SimpleFillSymbol();
            fSym.Style = Esri.ArcGISRuntime.Symbology.SimpleFillSymbolStyle.Null;

            // Check for a fill.
            System.Windows.Media.SolidColorBrush scBrush = shpRes.Fill as SolidColorBrush;
            if (scBrush != null)
            {
                fSym.Style = Esri.ArcGISRuntime.Symbology.SimpleFillSymbolStyle.Solid;
                fSym.Color = ConvertColor(scBrush.Color);
            }

            // Check for an outline
            Esri.ArcGISRuntime.Symbology.SimpleLineSymbol lSym = GetLineSymbol(sViewKey, sEntryKey);
            fSym.Outline = lSym;
            return fSym;
        }

        /// <summary>
        /// Get the ArcGIS line symbol from a shape in a resource dictionary.
        /// </summary>
        /// <param name="sViewKey">The name of the main view extension or an extension.</param>
        /// <param name="sEntryKey">The key in the resource dictionary for the shape.</param>
        /// <returns>A simple line symbol</returns>
        public static Esri.ArcGISRuntime.Symbology.SimpleLineSymbol GetLineSymbol(string sViewKey, string sEntryKey)
        {
            ResourceDictionary rDict = GetResources(sViewKey);
            if (rDict == null)
                return null;

            if (!rDict.Contains(sEntryKey))
                return null;

            Shape shpRes = rDict[sEntryKey] as Shape;
            if (shpRes == null)
                return null;

            Esri.ArcGISRuntime.Symbology.SimpleLineSymbol lSym = new Esri.ArcGISRuntime.Symbology.SimpleLineSymbol();
            lSym.Style = Esri.ArcGISRuntime.Symbology.SimpleLineSymbolStyle.Solid;
            lSym.Width = shpRes.StrokeThickness;

            System.Windows.Media.SolidColorBrush scStroke = shpRes.Stroke as SolidColorBrush;
            if (scStroke != null)
                lSym.Color = ConvertColor(scStroke.Color);
            return lSym;
        }

        /// <summary>
        /// Get the ArcGIS text symbol from a TextBlock in the resource dictionary.
        /// </summary>
        /// <param name="sViewKey">The name of the main view extension or an extension.</param>
        /// <param name="sEntryKey">The key in the resource dictionary for the TextBlock.</param>
        /// <returns>A text symbol</returns>
        public static Esri.ArcGISRuntime.Symbology.TextSymbol GetTextSymbol(string sViewKey, string sEntryKey)
        {
            ResourceDictionary rDict = GetResources(sViewKey);
            if (rDict == null)
                return null;

            if (!rDict.Contains(sEntryKey))
                return null;

            Style sResource = rDict[sEntryKey] as Style;
            if (sResource == null)
                return null;

            if (sResource.TargetType != typeof(TextBlock))
                return null;

            Esri.ArcGISRuntime.Symbology.TextSymbol tSym = new Esri.ArcGISRuntime.Symbology.TextSymbol();
            foreach (Setter setter in sResource.Setters)
            {
                DependencyProperty p = setter.Property;
                object val = setter.Value;

                switch (p.Name)
                {
                    case "FontFamily":
                        System.Windows.Media.FontFamily fam = (System.Windows.Media.FontFamily)val;
                        tSym.FontFamily = fam.ToString();
                        break;

                    case "FontSize":
                        tSym.Size = (double)val;
                        break;

                    case "FontStyle":
                        System.Windows.FontStyle fs = (System.Windows.FontStyle)val;
                        if (fs == System.Windows.FontStyles.Italic)
                            tSym.FontStyle = Esri.ArcGISRuntime.Symbology.FontStyle.Italic;
                        if (fs == System.Windows.FontStyles.Oblique)
                            tSym.FontStyle = Esri.ArcGISRuntime.Symbology.FontStyle.Oblique;
                        break;

                    case "FontWeight":
                        System.Windows.FontWeight fw = (System.Windows.FontWeight)val;
                        if (fw == System.Windows.FontWeights.Bold)
                            tSym.FontWeight = Esri.ArcGISRuntime.Symbology.FontWeight.Bold;
                        break;

                    case "TextDecorations":
                        var td = (System.Windows.TextDecorationCollection)val;
                        if (td.Any(d => d.Location == System.Windows.TextDecorationLocation.Underline))
                            tSym.FontDecoration = Esri.ArcGISRuntime.Symbology.FontDecoration.Underline;
                        if (td.Any(d => d.Location == System.Windows.TextDecorationLocation.Strikethrough))
                            tSym.FontDecoration = Esri.ArcGISRuntime.Symbology.FontDecoration.LineThrough;
                        break;

                    case "Foreground":
                        var sb = (System.Windows.Media.SolidColorBrush) val;
                        tSym.Color = ConvertColor(sb.Color);
                        break;
                }
            }

            return tSym;
        }
    }
}
