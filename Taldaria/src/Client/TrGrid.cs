/*
 * A DataGridView is built over a binding source with one text column per visible column of the
 * bound table. Columns are read-only when locked in the format, when they are selection columns,
 * or when they have an "X.text" partner. Init stores a DataView of choices for each selection
 * column in _sels. grid_CellFormatting uses it to swap a code for its item name, or else shows the
 * partner text. Conversion and commit errors are swallowed by grid_DataError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Taldaria.Comm;

namespace Taldaria.Client
{
    /// <summary>
    /// A DataGridView over a TrBindingSrc with the server's captions: a selection column shows the
    /// item_name of its code, a column X with an "X.text" partner shows that text.
    /// </summary>
    public class TrGrid
    {
        /// <summary>
        /// Null until Init runs, so callers such as TrGridChild touch it only afterwards.
        /// </summary>
        public DataGridView InnerGrid;
        protected TrBindingSrc _src;
        // column name -> selection view, for the selection columns
        private Dictionary<string, DataView> _sels = new Dictionary<string, DataView>();

        /// <summary>
        /// A DataView source yields its underlying table. Any other source is cast to DataTable, so
        /// a different type throws InvalidCastException, and null gives null.
        /// </summary>
        public static DataTable tableOf(BindingSource src)
        {
            return src.DataSource is DataView ? ((DataView)src.DataSource).Table : (DataTable)src.DataSource;
        }

        public void Init(TrBindingSrc src, DataSet fmt)
        {
            _src = src;
            DataTable tb = tableOf(src);
            InnerGrid = new DataGridView();
            // Off, so that only the columns built below appear even though the source also exposes
            // the partner columns.
            InnerGrid.AutoGenerateColumns = false;
            InnerGrid.AllowUserToAddRows = false;
            InnerGrid.AllowUserToDeleteRows = false;
            InnerGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            InnerGrid.MultiSelect = false;
            InnerGrid.RowHeadersWidth = 24;
            // The source's ReadOnly governs the whole grid; the per-column flags below can only
            // lock more.
            InnerGrid.ReadOnly = src.ReadOnly;
            List<string> locks = TrForm0.tbInfoList(fmt, tb.TableName, CommConst.TR_LOCKFLDS);
            foreach (DataColumn col in TrForm0.visibleColumns(tb, fmt))
            {
                DataGridViewTextBoxColumn gcol = new DataGridViewTextBoxColumn();
                gcol.Name = col.ColumnName;
                gcol.DataPropertyName = col.ColumnName;
                gcol.HeaderText = col.Caption;
                gcol.ReadOnly = locks.Contains(col.ColumnName);
                // Decimals show two places, for example 12.5 as "12.50".
                if (col.DataType == typeof(decimal))
                    gcol.DefaultCellStyle.Format = "0.00";
                else if (col.DataType == typeof(DateTime))
                {
                    gcol.DefaultCellStyle.Format = "yyyy-MM-dd HH:mm";
                    gcol.Width = 130;
                }
                string sel = col.ExtendedProperties[CommConst.TR_SELECTION] as string;
                // When fmt is null or lacks the named table, the column is not a selection column
                // and falls through to the partner check.
                if (sel != null && fmt != null && fmt.Tables.Contains(sel))
                {
                    _sels[col.ColumnName] = TrForm2.crtSeleView(fmt, sel);
                    // Read-only because the cell displays the item name, not the stored code.
                    gcol.ReadOnly = true;
                }
                else if (tb.Columns.Contains(col.ColumnName + CommConst.TEXT_POSTFIX))
                {
                    gcol.ReadOnly = true;
                }
                InnerGrid.Columns.Add(gcol);
            }
            InnerGrid.CellFormatting += new DataGridViewCellFormattingEventHandler(grid_CellFormatting);
            InnerGrid.DataError += new DataGridViewDataErrorEventHandler(grid_DataError);
            // The data source is set last, after all columns and handlers exist, so binding
            // follows their DataPropertyName.
            InnerGrid.DataSource = src;
        }

        private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // A value the grid cannot convert or commit is dropped without raising an exception.
            e.ThrowException = false;
        }

        // Shows a selection column's item_name and a foreign key's "X.text" instead of the code.
        private void grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells carry index -1.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            string name = InnerGrid.Columns[e.ColumnIndex].DataPropertyName;
            if (String.IsNullOrEmpty(name)) return;
            DataView sel;
            // Each painted cell scans the choices in order and takes the first code that Equals
            // the value. Boxed Equals also needs the same type, so an int code never matches a
            // long one.
            if (_sels.TryGetValue(name, out sel))
            {
                foreach (DataRowView item in sel)
                {
                    if (item[CommConst.COL_ITEM_CODE].Equals(e.Value))
                    {
                        e.Value = item[CommConst.COL_ITEM_NAME];
                        e.FormattingApplied = true;
                        return;
                    }
                }
                // An unmatched code is shown raw; the partner text is not consulted for selection
                // columns.
                return;
            }
            // This is null when the row is not bound to a DataRowView, and then nothing is
            // formatted.
            DataRowView view = InnerGrid.Rows[e.RowIndex].DataBoundItem as DataRowView;
            string txt = name + CommConst.TEXT_POSTFIX;
            if (view != null && view.Row.Table.Columns.Contains(txt))
            {
                // The partner's text replaces the cell value whatever that value is; for example,
                // a unit_id cell holding 7 shows unit_id.text's "Box".
                e.Value = view[txt];
                e.FormattingApplied = true;
            }
        }
    }
}
