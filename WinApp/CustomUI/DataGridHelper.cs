using System;

namespace CustomUI
{
    public static class DataGridHelper
    {
        /// <summary>
        /// The index of the selected row, or of the row holding the current cell when no row is
        /// selected; throws when there is neither.
        /// </summary>
        public static int SelectedRowIndex(this System.Windows.Controls.DataGrid grid)
        {
            int index = grid.SelectedIndex >= 0 ? grid.SelectedIndex : grid.Items.IndexOf(grid.CurrentItem);
            if (index < 0) throw new Exception("No row selected");
            return index;
        }
    }
}
