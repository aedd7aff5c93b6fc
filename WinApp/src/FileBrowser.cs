using System.Windows.Forms;

namespace WinApp
{
    public static class FileBrowser
    {
        /// <summary>
        /// Lets the user pick a folder; false when the user cancels.
        /// </summary>
        public static bool GetFolderPath(out string path)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                bool picked = dialog.ShowDialog() == DialogResult.OK;
                path = picked ? dialog.SelectedPath : null;
                return picked;
            }
        }
    }
}
