/*
 * Reads and writes XML settings files in a folder named by MapApplication.Current.ApplicationName
 * under the user's roaming AppData folder.
 */
using System;
using System.IO;

using System.Xml.Linq;

namespace Extensibility
{
  public static class SettingsHelper
  {
    public static XDocument OpenSettings(string sFileName)
    {
      XDocument xDoc = null;
      string sPath = GetUserSettingsPath();
      string sFilePath = sPath + @"\" + sFileName;
      // A missing file yields an in-memory document with an empty Settings root; nothing is
      // written until SaveSettings.
      if (!File.Exists(sFilePath))
      {
        xDoc = new XDocument();
        XElement xe = new XElement("Settings");
        xDoc.Add(xe);
      }
      else
      {
        using (StreamReader sr = new StreamReader(sFilePath))
          xDoc = XDocument.Load(sr);
      }

      return xDoc;
    }

    public static void SaveSettings(string sFileName, XDocument xSettings)
    {
      string sPath = GetUserSettingsPath();
      string sFilePath = sPath + @"\" + sFileName;
      using (StreamWriter sw = new StreamWriter(sFilePath))
        xSettings.Save(sw);
    }


    public static string GetUserSettingsPath()
    {
      // Windows Environment Get Reference to User AppData folder
      string sPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
      sPath = sPath + @"\" + MapApplication.Current.ApplicationName;

      // The folder is created on demand, so even opening settings can create it.
      if (!Directory.Exists(sPath))
        Directory.CreateDirectory(sPath);

      return sPath;
    }
  }
}
