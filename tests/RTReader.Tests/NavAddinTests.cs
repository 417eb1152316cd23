/*
 * Tests the navigation add-in's helpers: the scale list and the reading of typed scales, the
 * extent history with its previous and next events and its margin equality, table-of-contents
 * nodes that mirror a layer tree's names, visibility and scale ranges, and the internal GPS
 * provider's NMEA parsing under a comma-decimal culture. The GPS provider is reached through
 * reflection by its type and method names, so renaming them fails only at run time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using NavAddin;
using Xunit;

namespace RTReader.Tests
{
    public class NavAddinTests
    {
        /// <summary>
        /// Web Mercator (WKID 3857), shared by every extent so that they can be compared; extents
        /// in another reference never count as equal.
        /// </summary>
        private static readonly SpatialReference Sr = new SpatialReference(3857);

        [Fact]
        public void ScaleListShowsTheMapScaleInEntryZero()
        {
            var sh = new ScaleHelper();
            var changes = new List<string>();
            sh.ScaleItems.CollectionChanged += (s, e) => changes.Add(e.Action.ToString());
            // Entry zero holds the current map scale and reads NaN until SetScale fills it. The
            // fixed scales start at index one, with 1000. An index outside the list, such as -1 or
            // Count, also gives NaN.
            Assert.True(double.IsNaN(sh.GetScale(0)));
            Assert.Equal(1000, sh.GetScale(1));
            Assert.True(double.IsNaN(sh.GetScale(sh.ScaleItems.Count)));
            Assert.True(double.IsNaN(sh.GetScale(-1)));

            Assert.True(sh.SetScale(12345.6));
            // Setting the scale already shown returns false and changes nothing, so the list
            // reports a single Replace of entry zero.
            Assert.False(sh.SetScale(12345.6));
            Assert.Equal(12345.6, sh.GetScale(0));
            Assert.Equal(new[] { "Replace" }, changes);
            Assert.StartsWith("1:12", sh.ScaleItems[0]);
        }

        [Fact]
        public void TypedScaleIsRead()
        {
            var sh = new ScaleHelper();
            // Text is read with or without the "1:" prefix, with spaces around either part, and
            // with the current culture's group separators. A ratio not starting at 1, words, a
            // negative number and empty text give NaN.
            Assert.Equal(5000, sh.GetScale("1:5000"));
            Assert.Equal(5000, sh.GetScale(" 1 : 5000 "));
            Assert.Equal(5000, sh.GetScale((5000).ToString("N0")));
            Assert.True(double.IsNaN(sh.GetScale("2:5000")));
            Assert.True(double.IsNaN(sh.GetScale("scale")));
            Assert.True(double.IsNaN(sh.GetScale("-5")));
            Assert.True(double.IsNaN(sh.GetScale("")));
        }

        // The first extent of a map also applies the user's saved start extent, which reads the
        // running program's settings (WPF): that part cannot load under Mono.
        private static HistoryHelper StartHistory(Envelope first)
        {
            var h = new HistoryHelper();
            try { h.AddExtent(first, 1); }
            catch (Exception ex) when (ex is TypeLoadException || ex is BadImageFormatException) { }
            return h;
        }

        [Fact]
        public void HistoryStepsBackAndForth()
        {
            var h = StartHistory(new Envelope(0, 0, 100, 100, Sr));
            var prev = new List<bool>();
            var next = new List<bool>();
            h.CanZoomPrevious += (s, e) => prev.Add(e.CanExecute);
            h.CanZoomNext += (s, e) => next.Add(e.CanExecute);

            // A single extent has nothing before it.
            Assert.Null(h.GetPrevious());
            // Every edge of this extent is within the margin of 1 of the current one, so it counts
            // as the same: AddExtent returns false and stores nothing.
            Assert.False(h.AddExtent(new Envelope(0.5, 0, 100.5, 100, Sr), 1));
            Assert.True(h.AddExtent(new Envelope(10, 10, 60, 60, Sr), 1));
            Assert.True(h.AddExtent(new Envelope(20, 20, 40, 40, Sr), 1));

            // The history is [0, 10, 20] with 20 current: stepping back gives 10, then 0, then
            // null at the start; stepping forward gives 10, then 20, then null at the end.
            Assert.Equal(10, h.GetPrevious().XMin);
            Assert.Equal(0, h.GetPrevious().XMin);
            Assert.Null(h.GetPrevious());
            Assert.Equal(10, h.GetNext().XMin);
            Assert.Equal(20, h.GetNext().XMin);
            Assert.Null(h.GetNext());
            Assert.Equal(100, h.GetFull().XMax);
            // Each event fires only when its state flips. Previous turns on when the second extent
            // is stored, off on reaching the first, and on again with the first step forward. Next
            // turns on with the first step back and off on reaching the last.
            Assert.Equal(new[] { true, false, true }, prev);
            Assert.Equal(new[] { true, false }, next);
        }

        [Fact]
        public void NewExtentDropsTheNextOnes()
        {
            var h = StartHistory(new Envelope(0, 0, 100, 100, Sr));
            h.AddExtent(new Envelope(10, 10, 60, 60, Sr), 1);
            h.GetPrevious();
            // Adding after a step back drops the extent ahead: the history becomes [0, 30], so
            // there is nothing next, and the one before is 0.
            h.AddExtent(new Envelope(30, 30, 50, 50, Sr), 1);
            Assert.Null(h.GetNext());
            Assert.Equal(0, h.GetPrevious().XMin);
        }

        [Fact]
        public void ResetClearsTheHistoryAndDisablesPreviousAndNext()
        {
            var h = StartHistory(new Envelope(0, 0, 100, 100, Sr));
            h.AddExtent(new Envelope(10, 10, 60, 60, Sr), 1);
            h.AddExtent(new Envelope(20, 20, 40, 40, Sr), 1);
            h.GetPrevious();
            bool? canPrev = null, canNext = null;
            h.CanZoomPrevious += (s, e) => canPrev = e.CanExecute;
            h.CanZoomNext += (s, e) => canNext = e.CanExecute;

            h.Reset();

            // Reset sends false on both events and empties the history, so even GetFull has
            // nothing.
            Assert.False(canPrev);
            Assert.False(canNext);
            Assert.Null(h.GetPrevious());
            Assert.Null(h.GetNext());
            Assert.Null(h.GetFull());
        }

        [Fact]
        public void ExtentsWithinTheMarginAreEqual()
        {
            var a = new Envelope(0, 0, 100, 100, Sr);
            // Each edge may differ by up to the margin: all four edges here are 1 away and still
            // count as equal, while 1.5 on one edge does not. The same numbers in WGS84 are not
            // equal.
            Assert.True(HistoryHelper.Equals(a, new Envelope(1, -1, 101, 99, Sr), 1));
            Assert.False(HistoryHelper.Equals(a, new Envelope(1.5, 0, 100, 100, Sr), 1));
            Assert.False(HistoryHelper.Equals(a, new Envelope(0, 0, 100, 100, SpatialReferences.Wgs84), 1));
        }

        /// <summary>
        /// A named tiled layer without a service address; only its name, visibility and scale range
        /// matter to these tests.
        /// </summary>
        private static ArcGISTiledLayer Tiles(string name) => new ArcGISTiledLayer((Uri)null) { Name = name };

        [Fact]
        public async Task TocNodeFollowsTheLayerTree()
        {
            var roads = Tiles("Roads");
            var parcels = Tiles("Parcels");
            parcels.IsVisible = false;
            var group = new GroupLayer { Name = "City" };
            group.Layers.Add(roads);
            group.Layers.Add(parcels);

            var item = new TocDataItem(false);
            await item.SetLayer(group, 1, 0);

            Assert.Equal("City", item.DisplayName);
            // The group node comes out expanded and its layer children collapsed, and each check
            // box mirrors the layer's IsVisible, so the hidden Parcels layer starts unchecked.
            Assert.True(item.IsExpanded);
            Assert.Equal(new[] { "Roads", "Parcels" }, new[] { item.Subitems[0].DisplayName, item.Subitems[1].DisplayName });
            Assert.False(item.Subitems[0].IsExpanded);
            Assert.False(item.Subitems[1].IsChecked);

            item.Subitems[0].IsChecked = false;
            // Unchecking a node writes back to its layer's visibility.
            Assert.False(roads.IsVisible);
        }

        [Fact]
        public async Task TocNodeIsMarkedOutsideItsScaleRange()
        {
            var roads = Tiles("Roads");
            roads.MinScale = 50000;
            var group = new GroupLayer { Name = "City" };
            group.Layers.Add(roads);
            var item = new TocDataItem(false);
            await item.SetLayer(group, -1, 0);
            item.MaxScale = 1000;

            // At 1:100000 the group is in scale, while Roads, with a MinScale of 50000, is out; at
            // 1:20000 Roads is back in. At 1:500 the group is out, because 500 is below the
            // MaxScale of 1000 set on the node.
            item.CheckVisibility(100000);
            Assert.True(item.IsInScale);
            Assert.False(item.Subitems[0].IsInScale);

            item.CheckVisibility(20000);
            Assert.True(item.Subitems[0].IsInScale);

            item.CheckVisibility(500);
            Assert.False(item.IsInScale);
        }

        [Fact]
        public async Task TocNodeWithoutLayerSwitchesItsSubitems()
        {
            var roads = Tiles("Roads");
            var leaf = new TocDataItem(true);
            await leaf.SetLayer(roads, -1, 0);
            var node = new TocDataItem(true) { DisplayName = "Package" };
            // A node with no layer of its own passes a change of its check state to its subitems
            // and, through them, to their layers.
            node.SetSubitems(new[] { leaf }, true);
            node.IsChecked = false;
            Assert.False(roads.IsVisible);
        }

        [Fact]
        public void GpsReadsNmeaSentencesInAnyCulture()
        {
            // GPSLocationProvider is internal; each poll parses the receiver's RMC and GSA sentences.
            Type t = typeof(HistoryHelper).Assembly.GetType("NavAddin.GPSLocationProvider");
            // true lets Activator use the non-public constructor.
            object gps = Activator.CreateInstance(t, true);
            Action<string, string> parse = (method, sentence) =>
                t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gps, new object[] { sentence });
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes decimals with a comma, so the expected values below show that
            // the parser reads the NMEA numbers with a dot, whatever the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                parse("ParseGPRMC", "$GPRMC,123519,A,4807.038,N,01131.000,W,022.4,084.4,230394,003.1,W*6A");
                parse("ParseGPGSA", "$GPGSA,A,3,07,20,13,11,22,08,15,24,26,,,,2.0,1.0,1.8*3C");
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            // NMEA gives degrees and minutes: 4807.038 N is 48 + 7.038/60 = 48.1173, and 01131.000
            // W is -(11 + 31/60) = -11.5167. A speed of 22.4 knots is 22.4 × 0.5144 ≈ 11.52 m/s.
            // The status joins the time 123519 with A, read as Valid. HDOP is the second of the
            // three precision fields, 1.0, and NumSat counts the nine satellite fields that are
            // not empty.
            Assert.Equal(48.1173, (double)t.GetProperty("Latitude").GetValue(gps), 4);
            Assert.Equal(-11.5167, (double)t.GetProperty("Longitude").GetValue(gps), 4);
            Assert.Equal(11.52, (double)t.GetProperty("Velocity").GetValue(gps), 2);
            Assert.Equal("12:35:19; Valid", t.GetProperty("Status").GetValue(gps));
            Assert.Equal(1.0, (double)t.GetProperty("HDOP").GetValue(gps));
            Assert.Equal(9, t.GetProperty("NumSat").GetValue(gps));

            // A GSA read that timed out gives an empty sentence, which leaves the precision unset.
            parse("ParseGPGSA", "");
            Assert.True(double.IsNaN((double)t.GetProperty("HDOP").GetValue(gps)));
        }
    }
}
