using TalriTia;
using WinApp.Views;

namespace WinApp
{
    public static class ObjectLoader
    {
        /// <summary>
        /// Lets the user pick the ID of an object of a category in the static database, among the
        /// acceptable types (all when null); with allowNew the user may instead type a new ID.
        /// Returns false when the user cancels.
        /// </summary>
        public static bool Select(string category, out string id, string[] acceptableTypes = null, bool allowNew = false)
        {
            ObjectDescription[] list = WinDb.ConfigDb.ListObjects(category, acceptableTypes);
            string title = "Select " + category;
            bool ok;
            if (allowNew)
            {
                NewOrListObjectView view = new NewOrListObjectView(list);
                ok = Prompt.OKCancel(title, view);
                id = ok ? view.ID : null;
            }
            else
            {
                ListObjectView view = new ListObjectView(list);
                ok = Prompt.OKCancel(title, view);
                id = ok ? view.ID : null;
            }
            return ok;
        }
    }
}
