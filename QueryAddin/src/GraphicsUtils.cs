/*
 * Declares the value types that describe graphic work on the map. GraphicParameters bundles one
 * GraphicAction with the geometry, label and map text it acts on, and the enums name the actions,
 * highlighter colours, eraser sizes and map-text operations.
 */
using System;

using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Mapping.Popups;
using Esri.ArcGISRuntime.Symbology;

namespace QueryAddin
{
    /// <summary>
    /// As a struct it is copied on assignment, and unset fields keep their defaults: Geometry,
    /// Label and MapText are null, and Action is AddXYPoint, the first GraphicAction.
    /// </summary>
    public struct GraphicParameters
    {
        public GraphicAction Action;
        public Geometry Geometry;
        public string Label;
        public MapTextModel MapText;
    }
    public enum GraphicAction
    {
        AddXYPoint,
        AddXYLabeledPoint,
        AddXYCallout,
        AddMeasure,
        AddHighlightYellow,
        AddHighlightBlue,
        AddHighlightGreen,
        AddMapText,
        ClearXY,
        ClearMeasure,
        EraseHighlightEntire,
        EraseHighlightSmall,
        EraseHighlightMedium,
        EraseHighlightLarge,
        ClearHighlight,
        ClearText
    }
    public enum HighlighterType
    {
        Yellow,
        Blue,
        Green,
    }
    public enum EraserType
    {
        Entire,
        Small,
        Medium,
        Large,
    }
    public enum MapTextAction
    {
        UpdateLayout,
        Move,
        Delete,
    }
}
