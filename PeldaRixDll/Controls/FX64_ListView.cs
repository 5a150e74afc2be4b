/*
 * Extends the standard list view with two optional behaviours, each driven by its own event
 * overrides. A column click builds a ColumnComparer for that column, sorts once and then drops the
 * sorter again. An item drag that OnItemDrag starts is tracked by OnDragOver, which draws an
 * insertion line at the index DropIndex computes, and OnDragDrop carries out the move. insertIndex
 * is the state the drag handlers share, so the line is redrawn only when the drop place changes. A
 * separate pair of check overrides undoes a refused check change before OnItemChecked subscribers
 * see it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace FX64_ToolLib
{
    /// <summary>
    /// A list view that sorts by a clicked column (AllowColumnSorting; a second click reverses) and
    /// lets the user drag its items into a new order (AllowReorder), showing the drop place as a
    /// line of LineColor.
    /// </summary>
    public class FX64_ListView : ListView
    {
        /// <summary>
        /// -1 means no column has been sorted yet, so the first click on any column sorts
        /// ascending.
        /// </summary>
        private int sortColumn = -1;
        private bool sortDescending;
        /// <summary>
        /// The drop index whose line is currently drawn; -1 when no line is shown, which forces a
        /// redraw on the next drag-over.
        /// </summary>
        private int insertIndex = -1;

        public bool AllowColumnSorting { get; set; }
        private bool allowReorder;

        /// <summary>Item reordering needs drops, so it turns AllowDrop on.</summary>
        public bool AllowReorder
        {
            get { return allowReorder; }
            set
            {
                allowReorder = value;
                // Turning reordering off leaves AllowDrop as it was.
                if (value) AllowDrop = true;
            }
        }
        public Color LineColor { get; set; } = Color.Red;

        private class ColumnComparer : IComparer
        {
            private readonly int column;
            private readonly bool descending;

            public ColumnComparer(int column, bool descending)
            {
                this.column = column;
                this.descending = descending;
            }

            private static string Text(object item, int column)
            {
                var subItems = ((ListViewItem)item).SubItems;
                // A row with fewer subitems than the column index compares as empty text instead
                // of throwing.
                return column < subItems.Count ? subItems[column].Text : "";
            }

            public int Compare(object x, object y)
            {
                string a = Text(x, column), b = Text(y, column);
                double na, nb;
                // Numbers compare as numbers only when both cells parse, so "9" sorts before "10";
                // "10" against "abc" falls back to a case-insensitive current-culture text
                // compare, where the digits sort first.
                int result = double.TryParse(a, out na) && double.TryParse(b, out nb)
                    ? na.CompareTo(nb) : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
                return descending ? -result : result;
            }
        }

        /// <summary>
        /// An ItemCheck handler that sets NewValue back (the trial's limit of checked drawings) refuses
        /// the change. Mono's ListViewItem.Checked ignores NewValue, so a refused change is undone here
        /// before anyone hears of it.
        /// </summary>
        private bool itemCheckRefused;

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            base.OnItemCheck(ice);
            // Equal values mean a handler has put NewValue back; the OnItemChecked that follows
            // reads this flag.
            itemCheckRefused = ice.NewValue == ice.CurrentValue;
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            if (itemCheckRefused)
            {
                itemCheckRefused = false;
                // The flag is cleared before the flip, so it is used up by this one event and
                // can't also swallow a later, unrelated check change.
                e.Item.Checked = !e.Item.Checked;
                return;
            }
            base.OnItemChecked(e);
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (!AllowColumnSorting) return;
            // Clicking column 2 three times gives ascending, descending, ascending; clicking a
            // different column always starts ascending, because e.Column then differs from
            // sortColumn.
            sortDescending = e.Column == sortColumn && !sortDescending;
            sortColumn = e.Column;
            ListViewItemSorter = new ColumnComparer(sortColumn, sortDescending);
            Sort();
            // The sorter is cleared after one Sort, so items added later are not kept in order and
            // a drag reorder is not undone by an automatic re-sort.
            ListViewItemSorter = null;
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            // Only a ListViewItem payload is started, which is the data type OnDragOver and
            // OnDragDrop look for.
            if (AllowReorder && e.Item is ListViewItem) DoDragDrop(e.Item, DragDropEffects.Move);
        }

        private int DropIndex(DragEventArgs e)
        {
            Point point = PointToClient(new Point(e.X, e.Y));
            // x = 4 probes inside the first column, so the hit test depends only on the row; a
            // point below the last row finds nothing and means the end of the list.
            ListViewItem target = GetItemAt(4, point.Y);
            if (target == null) return Items.Count;
            // The lower half of a row means insert after it. For a row with index 3, Top 60 and
            // Height 20, y = 75 is past 70 and gives 4, while y = 65 gives 3.
            return point.Y > target.Bounds.Top + target.Bounds.Height / 2 ? target.Index + 1 : target.Index;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (!AllowReorder || !e.Data.GetDataPresent(typeof(ListViewItem))) return;
            e.Effect = DragDropEffects.Move;
            int index = DropIndex(e);
            // Redrawing only when the index changes avoids repainting on every mouse move.
            if (index == insertIndex) return;
            insertIndex = index;
            Invalidate();
            // Update paints the invalidated area at once, so the old line is erased before the new
            // one is drawn straight onto the control's graphics.
            Update();
            // The line goes at the top of the row the item would land before, at the bottom of the
            // last row when dropping at the end, or at 0 on an empty list.
            int y = Items.Count == 0 ? 0 : index < Items.Count ? Items[index].Bounds.Top : Items[Items.Count - 1].Bounds.Bottom;
            using (Graphics graphics = CreateGraphics())
            using (var pen = new Pen(LineColor, 2))
                graphics.DrawLine(pen, 0, y, ClientSize.Width, y);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            ListViewItem item = e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
            // The item.ListView check refuses items dragged in from another list view.
            if (!AllowReorder || item == null || item.ListView != this) return;
            int index = DropIndex(e);
            // Removing the item shifts the later indexes down by one. Moving index 1 to drop index
            // 4 therefore inserts at 3, just before the item that was at 4.
            if (index > item.Index) index--;
            insertIndex = -1;
            Items.Remove(item);
            // Math.Min keeps the insert position within the shortened list.
            Items.Insert(Math.Min(index, Items.Count), item);
            Invalidate();
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            // Resetting the index and repainting removes the line when the drag leaves the
            // control.
            insertIndex = -1;
            Invalidate();
        }
    }
}
