using System;
using System.Collections.Generic;

namespace CustomUI
{
    /// <summary>
    /// A data grid that edits the array it shows: RemoveItem and AddItem return the new array and
    /// show it, so the caller stores it back in its model.
    /// </summary>
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        /// <summary>
        /// The list without the selected row.
        /// </summary>
        public T[] RemoveItem<T>(T[] list)
        {
            int index = this.SelectedRowIndex();
            List<T> items = new List<T>(list);
            items.RemoveAt(index);
            return Show(items, -1);
        }

        /// <summary>
        /// The list with item inserted above or below the selected row, or at the end, as where
        /// says ("Above", "Below" or "End"); the new row is selected.
        /// </summary>
        public T[] AddItem<T>(T item, T[] list, string where)
        {
            List<T> items = list == null ? new List<T>() : new List<T>(list);
            int index;
            switch (where)
            {
                case "Above":
                    index = this.SelectedRowIndex();
                    break;
                case "Below":
                    index = this.SelectedRowIndex() + 1;
                    break;
                case "End":
                    index = items.Count;
                    break;
                default:
                    throw new ArgumentException("Unknown insert position: " + where);
            }
            items.Insert(index, item);
            return Show(items, index);
        }

        private T[] Show<T>(List<T> items, int selected)
        {
            T[] result = items.ToArray();
            ItemsSource = result;
            SelectedIndex = selected;
            return result;
        }
    }
}
