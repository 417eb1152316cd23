/*
 * The user's start extent and layer visibility, kept in a settings file through
 * Extensibility.SettingsHelper. SetInitialView and SetInitialVisibility apply what is saved;
 * nothing saved means nothing changes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

using Esri.ArcGISRuntime.Geometry;

using Extensibility;

namespace NavAddin
{
    /// <summary>
    /// Every call opens the settings file anew. Each save replaces only its own element and writes
    /// the file back, so the extent and the visibility are kept independently.
    /// </summary>
    public static class UserSettingsHelper
    {
        private const string SettingsFileName = "NavAddinSettings.xml";

        /// <summary>
        /// Moves the view to the saved start extent, when one is saved in the map's spatial reference.
        /// </summary>
        public static void SetInitialView()
        {
            Envelope env = GetStartExtent();
            if (env == null) return;
            NavModelExt nav = NavModelExt.Current;
            if (nav == null) return;
            Envelope envCurrent = nav.ViewExtent;
            // A saved extent is ignored when its spatial reference differs from the current
            // view's. It is applied when the view has no extent yet.
            if (envCurrent != null && !SpatialReference.IsEqual(envCurrent.SpatialReference, env.SpatialReference)) return;
            nav.ViewExtent = env;
        }

        /// <summary>
        /// Sets the saved visibility on the TOC nodes, matched by their path of display names.
        /// </summary>
        public static void SetInitialVisibility()
        {
            MapModelExt model = MapModelExt.Current;
            if (model == null) return;
            // No LayerVisibility element means nothing was saved, and the TOC is left as it is.
            XElement xLayers = SettingsHelper.OpenSettings(SettingsFileName).Root.Element("LayerVisibility");
            if (xLayers == null) return;

            Dictionary<string, bool> saved = new Dictionary<string, bool>();
            foreach (XElement xLayer in xLayers.Elements("Layer"))
                saved[(string)xLayer.Attribute("Path")] = (string)xLayer.Attribute("Visible") == "True";

            // Top-level nodes start from an empty path, so a node "Roads" matches the saved path
            // "/Roads".
            foreach (TocDataItem item in model.TOC)
                ApplyVisibility(item, "", saved);
        }

        public static Envelope GetStartExtent()
        {
            XElement xExtent = SettingsHelper.OpenSettings(SettingsFileName).Root.Element("StartExtent");
            if (xExtent == null) return null;
            // SaveStartExtent writes 0 here when the envelope has no spatial reference. int.Parse
            // throws when the attribute is missing or not a number.
            SpatialReference sr = new SpatialReference(int.Parse((string)xExtent.Attribute("WKID"), CultureInfo.InvariantCulture));
            return new Envelope(Read(xExtent, "XMin"), Read(xExtent, "YMin"), Read(xExtent, "XMax"), Read(xExtent, "YMax"), sr);
        }

        public static void SaveStartExtent(Envelope env)
        {
            XDocument xDoc = SettingsHelper.OpenSettings(SettingsFileName);
            // Any earlier StartExtent is removed, so the file holds only one.
            xDoc.Root.Elements("StartExtent").Remove();
            // The "R" format with the invariant culture round-trips each double exactly, and Read
            // parses it back the same way in any locale.
            xDoc.Root.Add(new XElement("StartExtent",
                new XAttribute("XMin", env.XMin.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("YMin", env.YMin.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("XMax", env.XMax.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("YMax", env.YMax.ToString("R", CultureInfo.InvariantCulture)),
                new XAttribute("WKID", env.SpatialReference == null ? 0 : env.SpatialReference.Wkid)));
            SettingsHelper.SaveSettings(SettingsFileName, xDoc);
        }

        public static void SaveVisibility(IEnumerable<TocDataItem> items)
        {
            XDocument xDoc = SettingsHelper.OpenSettings(SettingsFileName);
            xDoc.Root.Elements("LayerVisibility").Remove();
            XElement xLayers = new XElement("LayerVisibility");
            foreach (TocDataItem item in items)
                AddVisibility(xLayers, item, "");
            xDoc.Root.Add(xLayers);
            SettingsHelper.SaveSettings(SettingsFileName, xDoc);
        }

        public static void Clear()
        {
            XDocument xDoc = SettingsHelper.OpenSettings(SettingsFileName);
            // Removes every saved element, extent and visibility alike, but keeps the root
            // element.
            xDoc.Root.RemoveNodes();
            SettingsHelper.SaveSettings(SettingsFileName, xDoc);
        }

        private static double Read(XElement xElement, string sName)
        {
            return double.Parse((string)xElement.Attribute(sName), CultureInfo.InvariantCulture);
        }

        private static void AddVisibility(XElement xLayers, TocDataItem item, string sParentPath)
        {
            // A group "Base" holding "Roads" gives "/Base/Roads". Two siblings with the same name
            // share a path.
            string sPath = sParentPath + "/" + item.DisplayName;
            xLayers.Add(new XElement("Layer", new XAttribute("Path", sPath), new XAttribute("Visible", item.IsChecked ? "True" : "False")));
            foreach (TocDataItem sub in item.Subitems)
                AddVisibility(xLayers, sub, sPath);
        }

        private static void ApplyVisibility(TocDataItem item, string sParentPath, Dictionary<string, bool> saved)
        {
            string sPath = sParentPath + "/" + item.DisplayName;
            bool bVisible;
            // IsChecked is set only when it differs, because its setter changes layer visibility.
            // A node without a layer cascades the value to its subitems. The loop below then gives
            // each subitem its own saved value, overriding that cascade.
            if (saved.TryGetValue(sPath, out bVisible) && bVisible != item.IsChecked)
                item.IsChecked = bVisible;
            foreach (TocDataItem sub in item.Subitems)
                ApplyVisibility(sub, sPath, saved);
        }
    }
}
