/*
 * Used when group layers of a mobile map package are not preserved: ParseMap moves the package
 * map's layers out of their groups and keeps the group structure as a MobileLayerTree, and GetTOC
 * builds the table of contents from that tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Esri.ArcGISRuntime.Mapping;

namespace NavAddin
{
    /// <summary>
    /// A node of a mobile map's layer tree: a group with sublayers, or a leaf naming its layer by Id.
    /// </summary>
    public class MobileLayerTree : ILayerContent
    {
        public string Name { get; set; }
        public string LayerId { get; set; }
        public bool IsVisible { get; set; } = true;
        public List<MobileLayerTree> Sublayers { get; private set; } = new List<MobileLayerTree>();

        public bool CanChangeVisibility { get { return false; } }
        public IReadOnlyList<ILayerContent> SublayerContents { get { return Sublayers; } }
        public bool IsVisibleAtScale(double scale) { return true; }
    }

    /// <summary>
    /// The result of parsing a map: its leaf layers and the tree entries that place them.
    /// </summary>
    public class MapResult
    {
        public List<Layer> Layers { get; private set; } = new List<Layer>();
        public List<MobileLayerTree> TreeEntries { get; private set; } = new List<MobileLayerTree>();
    }

    public static class MobileMapHelper
    {
        /// <summary>
        /// Removes the map's operational layers, flattening groups into their leaf layers.
        /// </summary>
        public static MapResult ParseMap(Map map)
        {
            MapResult result = new MapResult();
            foreach (Layer lyr in map.OperationalLayers.ToList())
            {
                map.OperationalLayers.Remove(lyr);
                result.TreeEntries.Add(ParseLayer(lyr, result.Layers));
            }
            return result;
        }

        /// <summary>
        /// The TOC nodes for the tree's sublayers; nodes are expanded down to the given level.
        /// </summary>
        public static async Task<List<TocDataItem>> GetTOC(MobileLayerTree mlt, Dictionary<string, Layer> Layers, int iLevel)
        {
            List<TocDataItem> items = new List<TocDataItem>();
            foreach (MobileLayerTree node in mlt.Sublayers)
            {
                TocDataItem item = new TocDataItem(true);
                if (node.LayerId != null && Layers.ContainsKey(node.LayerId))
                {
                    await item.SetLayer(Layers[node.LayerId], iLevel, 0);
                }
                else
                {
                    item.DisplayName = node.Name;
                    item.SetSubitems(await GetTOC(node, Layers, iLevel - 1), true);
                    if (iLevel >= 0) item.IsExpanded = iLevel > 0;
                }
                items.Add(item);
            }
            return items;
        }

        private static MobileLayerTree ParseLayer(Layer lyr, List<Layer> Layers)
        {
            MobileLayerTree node = new MobileLayerTree { Name = lyr.Name, IsVisible = lyr.IsVisible };
            GroupLayer grp = lyr as GroupLayer;
            if (grp == null)
            {
                node.LayerId = lyr.Id;
                Layers.Add(lyr);
                return node;
            }
            foreach (Layer sub in grp.Layers.ToList())
            {
                grp.Layers.Remove(sub);
                node.Sublayers.Add(ParseLayer(sub, Layers));
            }
            return node;
        }
    }
}
