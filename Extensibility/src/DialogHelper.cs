/*
 * Wraps the folder browser, open-file and save-file dialogs so that callers get the chosen path as
 * a string, or null when the user does not confirm the dialog.
 */
namespace Extensibility
{
    public static class DialogHelper
    {
        public static string GetFolder(string sStartDir = null)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (sStartDir != null)
                folderBrowserDialog.SelectedPath = sStartDir;

            var result = folderBrowserDialog.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK)
                return null;

            string sFolderPath = folderBrowserDialog.SelectedPath;
            // Appends a trailing backslash so a file name can be concatenated directly: C:\Data
            // becomes C:\Data\, while a path that already ends in one is left alone.
            if (sFolderPath.Substring(sFolderPath.Length - 1) != @"\")
                sFolderPath += @"\";

            return sFolderPath;
        }

        public static string GetInputFile(string sExt = null)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // For sExt "csv" the filter offers "csv files (*.csv)" first, with an All files
            // fallback.
            if (sExt != null)
                openFileDialog.Filter = sExt + " files (*." + sExt + ")|*." + sExt + "|All files (*.*)|*.*";
            var result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so both false and null give null here.
            if (result != true)
                return null;
            return openFileDialog.FileName;
        }

        public static string GetOutputFile(string sExt = null, string sName = null)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            if (sExt != null)
                saveFileDialog.Filter = sExt + " files (*." + sExt + ")|*." + sExt + "|All files (*.*)|*.*";
            if (sName != null)
                saveFileDialog.FileName = sName;
            var result = saveFileDialog.ShowDialog();
            if (result != true)
                return null;
            return saveFileDialog.FileName;
        }
    }
}
