/*
 * Checks the comma-text type converters in both directions: text is split on commas into an int
 * array, a string array or an ObservableCollection<int>, and values are joined back with commas. A
 * source type that a converter does not handle gives NotSupportedException, and a null destination
 * type gives ArgumentNullException.
 */
using System;
using System.Collections.ObjectModel;
using Esri.ArcGISRuntime.UI;
using Xunit;

namespace RTReader.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void Int32ArrayConverterReadsAndWritesCommaText()
        {
            var c = new StringToInt32ArrayConverter();
            // Empty entries are skipped, so "1,2,,30" gives three numbers. Text holding only a
            // comma gives null, not an empty array.
            Assert.Equal(new[] { 1, 2, 30 }, (int[])c.ConvertFrom(null, null, "1,2,,30"));
            Assert.Equal("4,5", c.ConvertTo(null, null, new[] { 4, 5 }, typeof(string)));
            Assert.Null(c.ConvertFrom(null, null, ","));
            // The message names the target type, Int32[].
            var ex = Assert.Throws<NotSupportedException>(() => c.ConvertFrom(null, null, 3.5));
            Assert.Contains("Int32[]", ex.Message);
        }

        [Fact]
        public void StringArrayConverterUnescapesCommas()
        {
            var c = new StringToStringArrayConverter();
            // The escaped comma stays inside one item, "a,b"; only plain commas split.
            Assert.Equal(new[] { "a,b", "c" }, (string[])c.ConvertFrom(null, null, "a&#44;b,c"));
            Assert.Equal("x,y", c.ConvertTo(null, null, new[] { "x", "y" }, typeof(string)));
            Assert.Throws<NotSupportedException>(() => c.ConvertTo(null, null, 5, typeof(string)));
        }

        [Fact]
        public void IntCollectionConverterRoundTrips()
        {
            var c = new IntObservableCollectionConverter();
            var list = (ObservableCollection<int>)c.ConvertFrom(null, null, "7,8");
            Assert.Equal(new[] { 7, 8 }, list);
            Assert.Equal("7,8", c.ConvertTo(null, null, list, typeof(string)));
            var ex = Assert.Throws<ArgumentNullException>(() => c.ConvertTo(null, null, list, null));
            Assert.Contains("required parameter", ex.Message);
        }
    }
}
