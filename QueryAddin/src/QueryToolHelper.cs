using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Extensibility;
using System.Linq;



namespace QueryAddin
{
    /// <summary>
    /// Class for helping the custom query tool - cursors, symbols, ...
    /// </summary>
    public static class QueryToolHelper
    {
        #region Class Private Members

        private const double _HighlightWidth = 6.0;
        private const double _SmallEraserWidth = 2.0;
        private const double _MediumEraserWidth = 6.0;
        private const double _LargeEraserWidth = 10.0;
        private static Dictionary<QueryToolHelperType, Cursor> _cursorDictionary = new Dictionary<QueryToolHelperType, Cursor>();
        private static Dictionary<QueryToolHelperType, Symbol> _symbolDictionary = new Dictionary<QueryToolHelperType, Symbol>();

        #endregion Class Private Members

        /// <summary>
        /// Get a cursor for the specified tool type.
        /// The function makes up a mapping from tool type to the name of the cursor file, and calls GetCursor in the ResourceHelper to get the cursor.
        /// If the cursor is not found, the function returns null.
        /// </summary>
        /// <param name="tt">Tool type to get the cursor for.</param>
        /// <returns>The cursor for the tool type.</returns>
        public static Cursor GetCursor(QueryToolHelperType tt)
        {
            Cursor curs = null;
            if (_cursorDictionary.ContainsKey(tt))
                return curs = _cursorDictionary[tt];
            else
            {
                string sFileName = "";
                switch (tt)
                {
                    case QueryToolHelperType.Identify:
                        sFileName = "Images/Identify.cur";
                        break;
                    case QueryToolHelperType.MeasureLine:
                    case QueryToolHelperType.MeasureArea:
                    case QueryToolHelperType.MeasureFeature:
                        sFileName = "Images/Measure.cur";

                        break;
                    case QueryToolHelperType.HighlightYellow:
                        sFileName = "Images/HighlighterYellow.cur";
                        break;
                    case QueryToolHelperType.HighlightBlue:
                        sFileName = "Images/HighlighterBlue.cur";
                        break;
                    case QueryToolHelperType.HighlightGreen:
                        sFileName = "Images/HighlighterGreen.cur";
                        break;
                    case QueryToolHelperType.EraseEntire:
                        sFileName = "Images/Eraser.cur";
                        break;
                    case QueryToolHelperType.EraseSmall:
                        sFileName = "Images/EraserSmall.cur";
                        break;
                    case QueryToolHelperType.EraseMedium:
                        sFileName = "Images/EraserMedium.cur";
                        break;
                    case QueryToolHelperType.EraseLarge:
                        sFileName = "Images/EraserLarge.cur";
                        break;
                    case QueryToolHelperType.Text:
                        sFileName = "Images/Text.cur";
                        break;
                }
                curs = ResourceHelper.GetCursor("QueryAddin", sFileName);
                _cursorDictionary[tt] = curs;
                return curs;
            }
        }

        /// <summary>
        /// Get a symbol for drawing the current tool.
        /// The function returns a pre-determined symbol for the tool (either from XAML or constructed).
        /// The function caches the symbols, so multiple calls for the same tool return the same symbol.
        /// The function supports: Identify, MeasureLine, MeasureArea, all the Highlighters and all the Eraser types.
        /// </summary>
        /// <param name="tt">The tool type.</param>
        /// <returns>The symbol resource object.</returns>
        public static Symbol GetDrawSymbol(QueryToolHelperType tt)
        {
            if (_symbolDictionary.ContainsKey(tt))
                return _symbolDictionary[tt];

            SimpleFillSymbol defaultFillSymbol = new SimpleFillSymbol { Style = SimpleFillSymbolStyle.Null };
            SimpleLineSymbol defaultLineSymbol = new SimpleLineSymbol
            {
                Style = SimpleLineSymbolStyle.Solid,
                Width = 1,
                Color = System.Drawing.Color.Black
            };
            defaultFillSymbol.Outline = defaultLineSymbol;

            Symbol resSymbol = null;
            switch (tt)
            {
                case QueryToolHelperType.Identify:
                    resSymbol = ResourceHelper.GetFillSymbol("QueryAddin", "QueryAddin.IdentifyDrawSymbol");
                    if (resSymbol == null)
                        resSymbol = defaultFillSymbol;
                    break;
                case QueryToolHelperType.MeasureLine:
                    resSymbol = ResourceHelper.GetLineSymbol("QueryAddin", "QueryAddin.MeasureLineSymbol");
                    if (resSymbol == null)
                        resSymbol = defaultLineSymbol;
                    break;
                case QueryToolHelperType.MeasureArea:
                    resSymbol = ResourceHelper.GetFillSymbol("QueryAddin", "QueryAddin.MeasurePolygonSymbol");
                    if (resSymbol == null)
                        resSymbol = defaultFillSymbol;
                    break;
                case QueryToolHelperType.HighlightYellow:
                    resSymbol = ResourceHelper.GetLineSymbol("QueryAddin", "QueryAddin.HighlightYellowSymbol");
                    if (resSymbol == null)
                        resSymbol = GetDefaultHighlighterSymbol(HighlighterType.Yellow);
                    break;
                case QueryToolHelperType.HighlightBlue:
                    resSymbol = ResourceHelper.GetLineSymbol("QueryAddin", "QueryAddin.HighlightBlueSymbol");
                    if (resSymbol == null)
                        resSymbol = GetDefaultHighlighterSymbol(HighlighterType.Blue);
                    break;
                case QueryToolHelperType.HighlightGreen:
                    resSymbol = ResourceHelper.GetLineSymbol("QueryAddin", "QueryAddin.HighlightGreenSymbol");
                    if (resSymbol == null)
                        resSymbol = GetDefaultHighlighterSymbol(HighlighterType.Green);
                    break;
                case QueryToolHelperType.EraseEntire:
                    resSymbol = ResourceHelper.GetFillSymbol("QueryAddin", "QueryAddin.EraseEntireDrawSymbol");
                    if (resSymbol == null)
                        resSymbol = defaultFillSymbol;
                    break;
                case QueryToolHelperType.EraseSmall:
                    resSymbol = GetDefaultEraserLineSymbol(EraserType.Small);
                    break;
                case QueryToolHelperType.EraseMedium:
                    resSymbol = GetDefaultEraserLineSymbol(EraserType.Medium);
                    break;
                case QueryToolHelperType.EraseLarge:
                    resSymbol = GetDefaultEraserLineSymbol(EraserType.Large);
                    break;
            }
            _symbolDictionary[tt] = resSymbol;

            return resSymbol;
        }

        /// <summary>
        /// Get an icon for the highlighter toolbar callout.
        /// The image object for a control is looked up as a resource object with an hard-coded resources key.
        /// If not found the function returns null.
        /// </summary>
        /// <param name="ht">The highlighter type.</param>
        /// <returns>The image resource object.</returns>
        public static Image GetHighlighterIcon(HighlighterType ht)
        {
            string sResourceKey = "";
            switch (ht)
            {
                case HighlighterType.Yellow:
                    sResourceKey = "QueryAddin.HighlightYellowIcon";
                    break;
                case HighlighterType.Blue:
                    sResourceKey = "QueryAddin.HighlightBlueIcon";
                    break;
                case HighlighterType.Green:
                    sResourceKey = "QueryAddin.HighlightGreenIcon";
                    break;
            }
            if (string.IsNullOrEmpty(sResourceKey))
                return null;
            var resDic = ResourceHelper.GetResources("QueryAddin");
            if (!resDic.Contains(sResourceKey))
                return null;
            Image img = resDic[sResourceKey] as Image;
            return img;
        }

        /// <summary>
        /// Get an icon for the eraser toolbar callout.
        /// The image object for a control is looked up as a resource object with an hard-coded resources key.
        /// If not found the function returns null.
        /// </summary>
        /// <param name="et">The eraser type.</param>
        /// <returns>The image resource object.</returns>
        public static Image GetEraserIcon(EraserType et)
        {
            string sResourceKey = "";
            switch (et)
            {
                case EraserType.Entire:
                    sResourceKey = "QueryAddin.EraseEntireIcon";
                    break;
                case EraserType.Small:
                    sResourceKey = "QueryAddin.EraseSmallIcon";
                    break;
                case EraserType.Medium:
                    sResourceKey = "QueryAddin.EraseMediumIcon";
                    break;
                case EraserType.Large:
                    sResourceKey = "QueryAddin.EraseLargeIcon";
                    break;
            }
            if (string.IsNullOrEmpty(sResourceKey))
                return null;
            var resDic = ResourceHelper.GetResources("QueryAddin");
            if (!resDic.Contains(sResourceKey))
                return null;
            Image img = resDic[sResourceKey] as Image;
            return img;
        }

        /// <summary>
        /// Get a text for tool tip of the highlighter toolbar callout.
        /// </summary>
        /// <param name="ht">The highlighter type.</param>
        /// <returns>The tool tip string.</returns>
        public static string GetHighlighterToolTip(HighlighterType ht)
        {
            string sToolTip = "";
            switch (ht)
            {
                case HighlighterType.Yellow:
                    sToolTip = "Yellow Highlighter";
                    break;
                case HighlighterType.Blue:
                    sToolTip = "Blue Highlighter";
                    break;
                case HighlighterType.Green:
                    sToolTip = "Green Highlighter";
                    break;
            }
            return sToolTip;
        }

        /// <summary>
        /// Get a text for tool tip of the eraser toolbar callout.
        /// </summary>
        /// <param name="et">The eraser type.</param>
        /// <returns>The tool tip string.</returns>
        public static string GetEraserToolTip(EraserType et)
        {
            string sToolTip = "";
            switch (et)
            {
                case EraserType.Entire:
                    sToolTip = "Erase Entire Ink Stroke";
                    break;
                case EraserType.Small:
                    sToolTip = "Erase Using Small Eraser";
                    break;
                case EraserType.Medium:
                    sToolTip = "Erase Using Medium Eraser";
                    break;
                case EraserType.Large:
                    sToolTip = "Erase Using Large Eraser";
                    break;
            }
            return sToolTip;
        }

        #region Class Private Members

        /// <summary>
        /// Get a default line symbol for the specified highlighter type.
        /// </summary>
        /// <param name="ht">The highlighter type.</param>
        /// <returns>The line symbol.</returns>
        private static SimpleLineSymbol GetDefaultHighlighterSymbol(HighlighterType ht)
        {
            System.Drawing.Color color = System.Drawing.Color.Black;
            switch (ht)
            {
                case HighlighterType.Yellow:
                    color = System.Drawing.Color.Yellow;
                    break;
                case HighlighterType.Blue:
                    color = System.Drawing.Color.Cyan;
                    break;
                case HighlighterType.Green:
                    color = System.Drawing.Color.Lime;
                    break;
            }
            color = System.Drawing.Color.FromArgb(127, color);  // Set transparency to 50%
            SimpleLineSymbol highlightSymbol = new SimpleLineSymbol
            {
                Style = SimpleLineSymbolStyle.Solid,
                Width = _HighlightWidth,
                Color = color
            };
            return highlightSymbol;
        }

        /// <summary>
        /// Get the default line symbol for the specified eraser type.
        /// </summary>
        /// <param name="et">The eraser type.</param>
        /// <returns>The line symbol.</returns>
        private static SimpleLineSymbol GetDefaultEraserLineSymbol(EraserType et)
        {
            System.Drawing.Color color = System.Drawing.Color.White;
            Esri.ArcGISRuntime.UI.BackgroundGrid mapBackground = AppViewExt.Current.MapBackground;
            if (mapBackground != null)
                color = mapBackground.Color;

            SimpleLineSymbol eraserSymbol = new SimpleLineSymbol
            {
                Style = SimpleLineSymbolStyle.Solid,
                Color = color
            };
            switch (et)
            {
                case EraserType.Small:
                    eraserSymbol.Width = _SmallEraserWidth;
                    break;
                case EraserType.Medium:
                    eraserSymbol.Width = _MediumEraserWidth;
                    break;
                case EraserType.Large:
                    eraserSymbol.Width = _LargeEraserWidth;
                    break;
            }
            return eraserSymbol;
        }

        #endregion Class Private Members
    }
}
