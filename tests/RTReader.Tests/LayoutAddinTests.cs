/*
 * Drives the layout add-in's internal dialog model through reflection. Built from a list of
 * layouts, it offers their display names and the input fields of the selected layout. The model is
 * itself a command, whose "Cancel" parameter raises DialogCancel. Type, property and event names
 * are looked up as strings, so renaming them breaks this test at run time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LayoutAddin;
using Xunit;

namespace RTReader.Tests
{
    public class LayoutAddinTests
    {
        private static Layout Letter()
        {
            // One Input property and one Date property, so the test can show that only Input
            // fields are listed.
            var layout = new Layout { Name = "LetterLandscape", DisplayName = "Letter", PageWidth = 1000, PageHeight = 800 };
            layout.Properties.Add(new LayoutProperty { Name = "Title", Label = "Title", Type = LayoutPropertyType.Input, Value = "Roads" });
            var date = new LayoutProperty { Name = "Date", Label = "Date", Type = LayoutPropertyType.Date };
            date.Parameters["FormatString"] = "yyyy";
            layout.Properties.Add(date);
            return layout;
        }

        [Fact]
        public void DialogListsLayoutsAndTheirInputFields()
        {
            var other = new Layout { Name = "Portrait", DisplayName = "Portrait", PageWidth = 816, PageHeight = 1056 };
            // LayoutDialogModel is internal to the add-in; the open-layout command builds it from the configured layouts.
            Type t = typeof(Layout).Assembly.GetType("LayoutAddin.LayoutDialogModel");
            object dialog = Activator.CreateInstance(t, new object[] { new List<Layout> { Letter(), other } });

            var names = (IEnumerable<string>)t.GetProperty("LayoutItemsSource").GetValue(dialog);
            Assert.Equal(new[] { "Letter", "Portrait" }, names);
            var fields = ((IEnumerable)t.GetProperty("PropertyItemsSource").GetValue(dialog)).Cast<LayoutProperty>();
            // The first layout starts selected, and its Date property is left out of the fields.
            Assert.Equal(new[] { "Title" }, fields.Select(f => f.Name));

            // The second layout has no properties, so selecting it empties the field list.
            t.GetProperty("LayoutSelectedIndex").SetValue(dialog, 1);
            Assert.Empty((IEnumerable<LayoutProperty>)t.GetProperty("PropertyItemsSource").GetValue(dialog));

            bool cancelled = false;
            t.GetEvent("DialogCancel").AddEventHandler(dialog, new EventHandler<EventArgs>((s, e) => cancelled = true));
            ((ICommand)dialog).Execute("Cancel");
            Assert.True(cancelled);
        }
    }
}
