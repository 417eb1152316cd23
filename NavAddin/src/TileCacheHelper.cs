using System;
using System.IO;

using Extensibility;

namespace NavAddin
{
    public static class TileCacheHelper
    {
        /// <summary>
        /// Whether the tile cache at the path, which exists, can be opened: a tile package file, or a
        /// folder that holds a cache (its conf.xml, at the top or under Layers). Reports an error when
        /// not.
        /// </summary>
        public static bool CheckTileCache(string sPath)
        {
            if (File.Exists(sPath))
            {
                string sExt = Path.GetExtension(sPath).ToLowerInvariant();
                if (sExt == ".tpk" || sExt == ".tpkx")
                    return true;
                MapApplication.Current.Error("Not a tile package:\n" + sPath);
                return false;
            }

            if (File.Exists(Path.Combine(sPath, "conf.xml")) || File.Exists(Path.Combine(sPath, "Layers", "conf.xml")))
                return true;
            MapApplication.Current.Error("No tile cache found in folder:\n" + sPath);
            return false;
        }
    }
}
