// Stand-in for the mapping runtime's pop-ups (Esri.ArcGISRuntime.Mapping.Popups): a definition names
// the fields to show and a title with {field} placeholders; the manager fills them from a feature.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Esri.ArcGISRuntime.Data;

namespace Esri.ArcGISRuntime.Mapping.Popups
{
    public interface IPopupSource
    {
        PopupDefinition PopupDefinition { get; set; }
        bool IsPopupEnabled { get; set; }
    }

    public class PopupField
    {
        public string FieldName { get; set; }
        public string Label { get; set; }
    }

    public class PopupDefinition
    {
        internal string Title { get; set; }
        public IList<PopupField> Fields { get; } = new List<PopupField>();
    }

    public class Popup
    {
        public Popup(Feature geoElement, PopupDefinition popupDefinition)
        {
            GeoElement = geoElement;
            PopupDefinition = popupDefinition;
        }
        internal Feature GeoElement { get; }
        internal PopupDefinition PopupDefinition { get; }
    }

    public class PopupFieldValue
    {
        internal PopupFieldValue(PopupField field, object value) { Field = field; Value = value; }
        public PopupField Field { get; }
        public object Value { get; }
        /// <summary>
        /// This gives the value's plain ToString(), or an empty string for null. The runtime
        /// formats the value by the field's format settings, such as decimal places or date style,
        /// which this stub's fields lack.
        /// </summary>
        public string FormattedValue => Value == null ? "" : Value.ToString();
    }

    public class PopupManager
    {
        public PopupManager(Popup popup) { Popup = popup; }

        internal Popup Popup { get; }

        /// <summary>The definition's title with each {field} replaced by the feature's value.</summary>
        public string Title
        {
            get
            {
                string title = Popup.PopupDefinition?.Title ?? "";
                var attributes = Popup.GeoElement.Attributes;
                return Regex.Replace(title, @"\{([^}]+)\}", m =>
                    attributes.TryGetValue(m.Groups[1].Value, out object v) && v != null ? v.ToString() : "");
            }
        }

        public IReadOnlyList<PopupFieldValue> DisplayedFields
        {
            get
            {
                var attributes = Popup.GeoElement.Attributes;
                return (Popup.PopupDefinition?.Fields ?? new List<PopupField>())
                    .Select(f => new PopupFieldValue(f, attributes.TryGetValue(f.FieldName, out object v) ? v : null)).ToList();
            }
        }
    }
}
