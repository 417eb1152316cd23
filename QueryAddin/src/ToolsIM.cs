/*
 * Names the map tools and their variants, and declares the two callback types through which
 * identify and find report progress text. QueryToolHelperType spells out each tool together with
 * its variant as a single value; for example, the Eraser tool with its Small variant is
 * EraseSmall.
 */
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Mapping.Popups;
using Esri.ArcGISRuntime.ArcGISServices;

namespace QueryAddin
{
    public enum QueryToolType
    {
        None,
        Identify,
        Measure,
        Highlighter,
        /// <summary>
        /// Counting from None as 0, Highlighter is 3 and Eraser is 4, matching the ToolType numbers
        /// in the comment below.
        /// </summary>
        Eraser,
        Text
    }
    // ToolType =3  Highlighter
    //              -YellowHighlighter(0)
    //              -BlueHighlighter(1)
    //              -Greenhighlighter(2)
    //          =4  Eraser
    //              -Entire(0)
    //              -Small(1)
    //              -Medium(2)
    //              -Large(3)

    public enum QueryToolHelperType
    {
        None,
        Identify,
        MeasureLine,
        MeasureArea,
        MeasureFeature,
        HighlightYellow,
        HighlightBlue,
        HighlightGreen,
        EraseEntire,
        EraseSmall,
        EraseMedium,
        EraseLarge,
        Text

    }
    public delegate void IdentifyStatus(string sMsg);
    public delegate void FindStatus(string sMsg);
}
