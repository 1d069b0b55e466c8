using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EPFDResultsView
{
    /// <summary>
    /// A double-buffered DataGridView, so that large result tables scroll and repaint without
    /// flicker. The form's grids only show data.
    /// </summary>
    public class DBDataGridView : DataGridView
    {
        static readonly bool onMono = Type.GetType("Mono.Runtime") != null;

        public DBDataGridView()
        {
            DoubleBuffered = true;
            // Mono starts editing a cell clicked a second time whatever the EditMode; the editor
            // then takes the clicks, so a double click never reaches the grid.
            ReadOnly = true;
        }

        /// <summary>
        /// Mono's DataGridView drops the columns made from the data whenever it binds again, also
        /// once AutoGenerateColumns is false (.NET then keeps them for the next data source), and it
        /// binds again when its window is made, which for a grid on a page not yet shown happens
        /// only then. So under Mono the window is made first (unless the form has none yet: a
        /// database opened from the command line) and a new data source always gets its columns.
        /// </summary>
        public new object DataSource
        {
            get { return base.DataSource; }
            set
            {
                if (!onMono)
                {
                    base.DataSource = value;
                    return;
                }
                if (!IsHandleCreated && TopLevelControl != null && TopLevelControl.IsHandleCreated)
                    CreateHandle();
                bool autoGenerate = AutoGenerateColumns;
                AutoGenerateColumns = true;
                base.DataSource = value;
                AutoGenerateColumns = autoGenerate;
            }
        }

        /// <summary>
        /// Mono never raises CellContentDoubleClick; there a double click on a data cell stands
        /// for it.
        /// </summary>
        protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
        {
            base.OnCellDoubleClick(e);
            if (onMono && e.RowIndex >= 0 && e.ColumnIndex >= 0)
                OnCellContentDoubleClick(e);
        }

        /// <summary>
        /// Mono's DataGridView makes a Ctrl+click on a row select that row alone and then toggle it
        /// off, so the selection ends empty; there the rows selected before are kept and the
        /// clicked row is toggled.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            HitTestInfo hit = HitTest(e.X, e.Y);
            bool ctrlClick = onMono && (ModifierKeys & Keys.Control) != 0 && SelectionMode == DataGridViewSelectionMode.FullRowSelect
                && MultiSelect && hit.Type == DataGridViewHitTestType.Cell;
            List<DataGridViewRow> before = ctrlClick ? SelectedRows.Cast<DataGridViewRow>().ToList() : null;
            base.OnMouseDown(e);
            if (!ctrlClick)
                return;
            foreach (DataGridViewRow r in before)
                r.Selected = true;
            Rows[hit.RowIndex].Selected = !before.Contains(Rows[hit.RowIndex]);
        }
    }
}
