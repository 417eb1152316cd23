// Stand-in for the mapping runtime's symbols (Esri.ArcGISRuntime.Symbology): plain property holders;
// nothing is drawn.
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Symbology
{
    /// <summary>
    /// Symbols that only hold property values and draw nothing. These enums carry only some of the
    /// members of the ArcGIS Runtime enums; its SimpleLineSymbolStyle, for example, also has Dot
    /// and Null. The three-argument symbol constructors are internal here, but public in ArcGIS
    /// Runtime, so only code in this assembly can build a symbol with them.
    /// </summary>
    public enum SimpleLineSymbolStyle { Dash, Solid, LongDashDot }
    public enum SimpleFillSymbolStyle { Null, Solid }
    public enum SimpleMarkerSymbolStyle { Circle, Square }
    public enum FontStyle { Normal, Italic, Oblique }
    public enum FontWeight { Normal, Bold }
    public enum FontDecoration { None, Underline, LineThrough }
    public enum HorizontalAlignment { Center }
    public enum VerticalAlignment { Top, Middle }

    public abstract class Symbol
    {
        public Symbol Clone() => (Symbol)MemberwiseClone();
    }

    public class SimpleLineSymbol : Symbol
    {
        public SimpleLineSymbol() { }
        internal SimpleLineSymbol(SimpleLineSymbolStyle style, Color color, double width) { Style = style; Color = color; Width = width; }
        public SimpleLineSymbolStyle Style { get; set; } = SimpleLineSymbolStyle.Solid;
        public Color Color { get; set; } = Color.Black;
        public double Width { get; set; } = 1;
    }

    public class SimpleFillSymbol : Symbol
    {
        public SimpleFillSymbol() { }
        internal SimpleFillSymbol(SimpleFillSymbolStyle style, Color color, SimpleLineSymbol outline) { Style = style; Color = color; Outline = outline; }
        public SimpleFillSymbolStyle Style { get; set; } = SimpleFillSymbolStyle.Solid;
        public Color Color { get; set; } = Color.Gray;
        public SimpleLineSymbol Outline { get; set; }
    }

    public class SimpleMarkerSymbol : Symbol
    {
        public SimpleMarkerSymbol() { }
        internal SimpleMarkerSymbol(SimpleMarkerSymbolStyle style, Color color, double size) { Style = style; Color = color; Size = size; }
        public SimpleMarkerSymbolStyle Style { get; set; } = SimpleMarkerSymbolStyle.Circle;
        public Color Color { get; set; } = Color.Gray;
        public double Size { get; set; } = 8;
    }

    public class TextSymbol : Symbol
    {
        public string Text { get; set; }
        public Color Color { get; set; } = Color.Black;
        public double Size { get; set; } = 8;
        public string FontFamily { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontDecoration FontDecoration { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Middle;
        public double OffsetY { get; set; }
        public Color HaloColor { get; set; } = Color.Transparent;
        public double HaloWidth { get; set; }

        /// <summary>The symbol as a web map text symbol.</summary>
        public string ToJson()
        {
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            string Rgba(Color c) => "[" + c.R + "," + c.G + "," + c.B + "," + c.A + "]";
            return "{\"type\":\"esriTS\",\"color\":" + Rgba(Color) + ",\"haloColor\":" + Rgba(HaloColor)
                + ",\"haloSize\":" + HaloWidth.ToString(ci) + ",\"yoffset\":" + OffsetY.ToString(ci)
                + ",\"font\":{\"family\":\"" + (FontFamily ?? "").Replace("\"", "\\\"") + "\",\"size\":" + Size.ToString(ci)
                + ",\"style\":\"" + FontStyle.ToString().ToLowerInvariant() + "\",\"weight\":\"" + FontWeight.ToString().ToLowerInvariant()
                + "\",\"decoration\":\"" + FontDecoration.ToString().ToLowerInvariant() + "\"}}";
        }
    }

    public class CompositeSymbol : Symbol
    {
        public IList<Symbol> Symbols { get; } = new System.Collections.Generic.List<Symbol>();
    }

    public class PictureMarkerSymbol : Symbol
    {
        private PictureMarkerSymbol() { }

        /// <summary>Nothing is drawn, so the picture in the stream is not read.</summary>
        public static Task<PictureMarkerSymbol> CreateAsync(Stream stream)
        {
            return Task.FromResult(new PictureMarkerSymbol());
        }
    }
}
