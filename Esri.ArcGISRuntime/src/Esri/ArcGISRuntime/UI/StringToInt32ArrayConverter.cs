using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Esri.ArcGISRuntime.UI
{
    /// \since 10.2
    /// <summary>
    /// Type converter to aid in deserialization of Xaml
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class StringToInt32ArrayConverter : TypeConverter
    {
        #region Constructor
        /// \since 10.2
        /// <summary>
        /// Constructor
        /// </summary>
        public StringToInt32ArrayConverter()
        {
        }
        #endregion

        #region Properties

        /// \since 10.2
        /// <summary>
        /// Returns whether this converter can convert an object of the given
        /// type to an integer array.
        /// </summary>
        /// <param name="context">Object that provides IRuntimeObject</param>
        /// <param name="destinationType">The type to convert to</param>
        /// <returns>true, if this converter can perform the conversion; otherwise, false</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(int[]) || destinationType == typeof(string);
        }

        /// \since 10.2
        /// <summary>
        /// Returns whether this converter can convert an object of the given
        /// type to an integer array.
        /// </summary>
        /// <param name="context">Object that provides IRuntimeObject</param>
        /// <param name="sourceType">The type to convert from</param>
        /// <returns>true, if this converter can perform the conversion; otherwise, false</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(int[]);
        }

        #endregion Properties

        #region Methods
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                return null;
            }

            var inputString = value as string;
            if (inputString != null)
            {
                var values = new List<int>();
                foreach (var index in inputString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    values.Add(int.Parse(index));
                if (values.Count == 0)
                    return null;
                else
                    return values.ToArray();
            }

            var inputArray = value as int[];
            if (inputArray != null)
            {
                return this.ConvertTo(context, culture, value, typeof(string));
            }

            throw new NotSupportedException(string.Format(Properties.Resources.GetString("StringToArrayConverter_TypeNotSupported"), typeof(int[])));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value == null)
            {
                return null;
            }

            var arrayValue = value as int[];
            if (arrayValue != null && destinationType == typeof(string))
            {
                var stringBuilder = new StringBuilder();
                foreach (var index in arrayValue)
                {
                    if (stringBuilder.Length > 0)
                        stringBuilder.Append(',');
                    stringBuilder.Append(index);
                }
                return stringBuilder.ToString();
            }

            if (value is string && destinationType == typeof(int[]))
            {
                return this.ConvertFrom(context, culture, value);
            }

            throw new NotSupportedException(Properties.Resources.GetString("Converter_TypeToStringNotSupported"));
        }

        #endregion Methods
    }
}
