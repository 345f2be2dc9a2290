/*
 * The form's body is split in two: the master body from the base form sits on top, and below it
 * are tabs holding one TrGridChild for each child table listed for MainTable. When the master
 * source's current row changes, refreshChildren is called, and it reloads every child grid only if
 * the row is a different DataRow from _lastMaster. refreshData and saveEdit set _loading around
 * their base calls, so the many current-row changes raised inside them fetch nothing. Afterwards
 * refreshData forces one reload, while saveEdit only records the new current row. crtEditDlg gives
 * the edit dialog its own copies of the child tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Taldaria.Comm;

namespace Taldaria.Client
{
    /// <summary>
    /// Master grid above one TrGridChild per childtb row; the children follow the master's current
    /// row, and insert/update send the child rows (with their states) along with the master row.
    /// </summary>
    public class TrForm3 : TrForm2
    {
        /// <summary>
        /// Keyed by child table name; filled by crtBody and walked by refreshChildren.
        /// </summary>
        public Dictionary<string, TrGridChild> _childGrids = new Dictionary<string, TrGridChild>();
        /// <summary>
        /// Compared with == in refreshChildren, which is reference equality for DataRow, so only a
        /// different row object counts as a change.
        /// </summary>
        private DataRow _lastMaster;
        /// <summary>
        /// While this is true, refreshChildren returns at once, even when force is true.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Built anew on each get by scanning the TR_CHILDTB format table, keeping rows whose
        /// TR_MAINTB equals MainTable. Without that format table the list is empty and crtBody adds
        /// no tabs.
        /// </summary>
        public List<string> ChildTables
        {
            get
            {
                List<string> lst = new List<string>();
                DataTable tb = DsFmt.Tables[CommConst.TR_CHILDTB];
                if (tb != null)
                {
                    foreach (DataRow r in tb.Rows)
                    {
                        if (MainTable.Equals(r[CommConst.TR_MAINTB]))
                            lst.Add((string)r[CommConst.TR_CHILDTB]);
                    }
                }
                return lst;
            }
        }

        protected override Control crtBody()
        {
            SplitContainer split = new SplitContainer();
            split.Orientation = Orientation.Horizontal;
            Control master = base.crtBody();
            master.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(master);
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            foreach (string c in ChildTables)
            {
                TrGridChild g = new TrGridChild();
                // BindingSrcs must already hold a source for every child table name.
                g.Init(this, BindingSrcs[c]);
                g.InnerGrid.Dock = DockStyle.Fill;
                g.InnerNavigator.Dock = DockStyle.Top;
                TabPage page = new TabPage();
                DataRow info = tbInfo(DsFmt, c);
                // The tab takes the table's CM_NAME from tbInfo when that is a string; otherwise
                // it takes the raw table name.
                page.Text = info != null && info[CommConst.CM_NAME] is string ? (string)info[CommConst.CM_NAME] : c;
                // The fill grid is added before the navigator because WinForms docks the
                // last-added control first: the navigator takes its top strip and the grid fills
                // the rest.
                page.Controls.Add(g.InnerGrid);
                page.Controls.Add(g.InnerNavigator);
                tabs.TabPages.Add(page);
                _childGrids[c] = g;
            }
            split.Panel2.Controls.Add(tabs);
            // The handler is hooked only after _childGrids is filled, so the first change already
            // has grids to reload.
            BindingSrcs[MainTable].CurrentChanged += (s, e) => refreshChildren(false);
            return split;
        }

        /// <summary>
        /// Reloads the child grids when the master's current row is another row than last time
        /// (or always when force is true).
        /// </summary>
        public void refreshChildren(bool force)
        {
            DataRow row = CurrentRow;
            // This reads as _loading || (!force && same row). Example: force true during a load
            // still returns; force false with the same row as last time also returns.
            if (_loading || !force && row == _lastMaster)
                return;
            // _lastMaster is recorded before loading, so if a child load throws, a later
            // non-forced change to this row does not retry.
            _lastMaster = row;
            foreach (TrGridChild g in _childGrids.Values)
                g.refreshData();
        }

        public override void refreshData(DataTable cond)
        {
            _loading = true;
            try
            {
                base.refreshData(cond);
            }
            finally
            {
                // finally clears the flag even when base.refreshData throws; the forced reload
                // below is then skipped because the exception propagates.
                _loading = false;
            }
            // The reload is forced because the reloaded current row may still be the same DataRow
            // object as _lastMaster.
            refreshChildren(true);
        }

        public override TrEditDlg crtEditDlg(DataRow target)
        {
            List<DataTable> children = new List<DataTable>();
            // An existing row has its children reloaded first, so the copies carry the freshest
            // server rows and their states.
            if (target != null)
                refreshChildren(true);
            foreach (string c in ChildTables)
                children.Add(target == null ? DsCnt.Tables[c].Clone() : DsCnt.Tables[c].Copy());
            return new TrEditDlg(this, CurrentFun, target, children.ToArray());
        }

        public override DataRow saveEdit(string fun, DataRow target, DataTable edit, DataTable[] children)
        {
            // The reply already holds the children: moving to the saved row needs no reload.
            _loading = true;
            try
            {
                target = base.saveEdit(fun, target, edit, children);
            }
            finally
            {
                _loading = false;
            }
            // Without this, the next CurrentChanged on the saved row would differ from _lastMaster
            // and fetch the children again.
            _lastMaster = CurrentRow;
            return target;
        }
    }
}
