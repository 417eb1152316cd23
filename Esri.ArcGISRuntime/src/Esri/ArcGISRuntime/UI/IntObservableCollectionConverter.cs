using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using Esri.ArcGISRuntime.Properties;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// This IntObservableCollectionConverter class is used to convert a given string
    /// value to an ObservableCollection of type int.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class IntObservableCollectionConverter : TypeConverter
    {
        /// \since 10.2
        /// <summary>
        /// Constructor
        /// </summary>
        public IntObservableCollectionConverter()
        {
        }

        /// \since 10.2
        /// <summary>
        /// Returns whether this converter can convert an object of the given
        /// type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">Object that provides IRuntimeObject</param>
        /// <param name="sourceType">The type to convert from</param>
        /// <returns>true, if this converter can perform the conversion; otherwise, false</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(ObservableCollection<string>);
        }

        /// \since 10.2
        /// <summary>
        /// Returns whether this converter can convert an object of the given
        /// type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">Object that provides IRuntimeObject</param>
        /// <param name="destinationType">The type to convert to</param>
        /// <returns>true, if this converter can perform the conversion; otherwise, false</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || destinationType == typeof(ObservableCollection<int>) || base.CanConvertTo(context, destinationType);
        }

        /// \since 10.2
        /// <summary>
        /// Converts the given object to the type of this converter, using the
        /// specified context and culture information.
        /// </summary>
        /// <param name="context">Object that provides IRuntimeObject</param>
        /// <param name="culture">The culture to represent the resource files</param>
        /// <param name="value">The object to convert from</param>
        /// <returns>An object that represents the converted value</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is ObservableCollection<string>)
                return ConvertFromStringInternal(String.Join(",", (ObservableCollection<string>)value));
            return ConvertFromStringInternal(value as string);
        }

        /// \since 10.2
        /// <summary>
        /// Converts the given value object to the specified type, using the
        /// specified context and culture information.
        /// </summary>
        /// <param name="context">Object that provides IRuntimeObject</param>
        /// <param name="culture">The culture to represent the resource files</param>
        /// <param name="value">The object to convert from</param>
        /// <param name="destinationType">The type to convert to</param>
        /// <returns>An object that represents the converted value</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType", Resources.GetString("Generic_RequiredParameterIsNullOrEmpty"));
            }

            if (destinationType == typeof(string) && value is ObservableCollection<int>)
            {
                return ConvertToStringInternal(value);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Converts the given string to an ObservableCollection of type int
        /// </summary>
        private object ConvertFromStringInternal(string text)
        {
            if (text == null)
            {
                return null;
            }

            string[] list = text.Split(new char[] { ',' });
            ObservableCollection<int> intObservableCollection = new ObservableCollection<int>();

            foreach (string stringRepresentation in list)
            {
                int intValue;
                if (int.TryParse(stringRepresentation, out intValue))
                {
                    intObservableCollection.Add(intValue);
                }
            }

            return intObservableCollection;
        }

        /// <summary>
        /// Converts the given ObservableCollection of int to a string
        /// </summary>
        /// <param name="value"></param>
        private string ConvertToStringInternal(object value)
        {
            var collection = value as ObservableCollection<int>;

            if (collection != null)
            {
                return String.Join(",", collection);
            }

            throw new NotSupportedException();
        }
    }
}
