using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Taldaria.Comm;
using Taldaria.CustControls;
using Taldaria.Misc;

namespace Taldaria.Client
{
    /// <summary>
    /// Base of the transaction forms: reads the format (tran_info, fun, tbinfo...) and the content
    /// tables that system/get_tran returned, builds the toolbar and dispatches its commands.
    /// </summary>
    public class TrForm0 : TrFormBase
    {
        public string CurrentFun;
        public string TranCode;
        public string MainTable;
        public DataSet DsCnt;
        public DataSet DsFmt;
        public Dictionary<string, TrBindingSrc> BindingSrcs = new Dictionary<string, TrBindingSrc>();

        protected ToolStrip _toolBar;

        public virtual void Init(DataSet cnt, DataSet fmt)
        {
            DsCnt = cnt;
            DsFmt = fmt;
            DataRow info = fmt.Tables[CommConst.TR_TRAN_INFO].Rows[0];
            TranCode = (string)info[CommConst.TR_TRAN_CODE];
            TranName = (string)info[CommConst.TR_TRAN_NAME];
            MainTable = (string)info[CommConst.TR_MAIN_TABLE];
            foreach (DataTable tb in cnt.Tables)
            {
                tb.TableNewRow += new DataTableNewRowEventHandler(tb_TableNewRow);
                // Only the main table keeps its key: child rows added together all start with key 0.
                if (tb.TableName != MainTable)
                    tb.PrimaryKey = null;
                BindingSrcs[tb.TableName] = new TrBindingSrc(tb, "");
            }
        }

        // New rows start with 0 / "" rather than DBNull, so editors and casts can read them.
        private void tb_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            DataFuns.InitDataRow(e.Row);
        }

        public DataTable MainTb
        {
            get { return DsCnt.Tables[MainTable]; }
        }

        public DataRow CurrentRow
        {
            get
            {
                DataRowView view = BindingSrcs[MainTable].Current as DataRowView;
                return view == null ? null : view.Row;
            }
        }

        /// <summary>
        /// Builds the toolbar from the fun table; derived forms add their grids after it.
        /// </summary>
        public override void ShowForm()
        {
            _toolBar = new ToolStrip();
            _toolBar.GripStyle = ToolStripGripStyle.Hidden;
            foreach (DataRow fun in DsFmt.Tables[CommConst.TR_FUN].Rows)
            {
                ToolStripButton btn = new ToolStripButton((string)fun[CommConst.TR_TEXT]);
                btn.Tag = fun;
                btn.Click += new EventHandler(toolBar_Click);
                _toolBar.Items.Add(btn);
            }
            Controls.Add(_toolBar);
        }

        private void toolBar_Click(object sender, EventArgs e)
        {
            DataRow fun = (DataRow)((ToolStripItem)sender).Tag;
            string type = (string)fun[CommConst.CM_TYPE];
            if ((fun[CommConst.TR_CONFIRM].Equals(CommConst.CM_TRUE) || type == CommConst.TR_DELETE)
                && MessageBox.Show(String.Format("确定要{0}吗？", fun[CommConst.TR_TEXT]), "确认",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            ProcCommand(new TrCommand(this, (string)fun[CommConst.CM_NAME], type));
        }

        public override void ProcCommand(TrCommand cmd)
        {
            try
            {
                CurrentFun = cmd.Name;
                switch (cmd.Type)
                {
                    case "refresh": procRefresh(); break;
                    case "query": procQuery(); break;
                    case "insert": procInsert(); break;
                    case "update": procUpdate(); break;
                    case "delete": procDelete(); break;
                    case "proc": procProc(); break;
                    case "print": procPrint(); break;
                    case "custom": procCustom(); break;
                    default: throw new Exp(String.Format("未知功能类型[{0}]", cmd.Type));
                }
            }
            catch (Exception e)
            {
                Exp.Log("{0}/{1}出错：{2}", TranCode, cmd.Name, e.Message);
                MessageBox.Show(e.Message, "出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public virtual void procRefresh() { refreshData(null); }
        public virtual void procQuery() { }
        public virtual void procInsert() { }
        public virtual void procUpdate() { }
        public virtual void procDelete() { }
        public virtual void procPrint() { }
        public virtual void procCustom() { }

        public virtual void procProc()
        {
            if (CurrentFun == CommConst.TR_PROV || CurrentFun == CommConst.TR_UNPROV || CurrentFun == "invalid")
                commitProc();
        }

        /// <summary>
        /// Sends the current main row as TranCode/CurrentFun and takes the server's row back.
        /// </summary>
        public virtual void commitProc()
        {
            DataRow row = CurrentRow;
            if (row == null)
                throw new Exp("请选择记录");
            TrPackage rsp = call(CurrentFun, oneRowTable(row));
            DataFuns.USDataRowCopy(rsp.TranDataSet.Tables[MainTable].Rows[0], row);
            row.AcceptChanges();
        }

        /// <summary>
        /// Reloads the main table through refresh, with an optional condition table.
        /// </summary>
        public virtual void refreshData(DataTable cond)
        {
            TrPackage rsp = call("refresh", cond);
            fillTable(MainTb, rsp.TranDataSet.Tables[MainTable]);
        }

        public TrPackage call(string fun, params DataTable[] tables)
        {
            TrPackage req = new TrPackage(TranCode, fun);
            foreach (DataTable tb in tables)
            {
                if (tb != null)
                    req.TranDataSet.Tables.Add(tb);
            }
            return ClientCtx.DEFAULT.CliComm.callTran(req);
        }

        /// <summary>
        /// A one-row table of row's schema holding a copy of row.
        /// </summary>
        public static DataTable oneRowTable(DataRow row)
        {
            DataTable tb = row.Table.Clone();
            tb.PrimaryKey = null;
            DataRow nrow = tb.NewRow();
            DataFuns.USDataRowCopy(row, nrow);
            tb.Rows.Add(nrow);
            return tb;
        }

        /// <summary>
        /// Replaces dst's rows by copies of src's rows, all unchanged.
        /// </summary>
        public static void fillTable(DataTable dst, DataTable src)
        {
            dst.BeginLoadData();
            dst.Clear();
            foreach (DataRow r in src.Rows)
            {
                DataRow nrow = dst.NewRow();
                DataFuns.USDataRowCopy(r, nrow);
                dst.Rows.Add(nrow);
            }
            dst.EndLoadData();
            dst.AcceptChanges();
        }

        /// <summary>
        /// The tbinfo row of a table, or null.
        /// </summary>
        public static DataRow tbInfo(DataSet fmt, string table)
        {
            DataTable info = fmt == null ? null : fmt.Tables[CommConst.TR_TBINFO];
            if (info == null) return null;
            foreach (DataRow r in info.Rows)
            {
                if (table.Equals(r[CommConst.TR_TABLE]))
                    return r;
            }
            return null;
        }

        /// <summary>
        /// A comma list from the table's tbinfo column, or an empty list.
        /// </summary>
        public static List<string> tbInfoList(DataSet fmt, string table, string field)
        {
            List<string> lst = new List<string>();
            DataRow r = tbInfo(fmt, table);
            if (r != null && r[field] is string)
            {
                foreach (string s in ((string)r[field]).Split(','))
                {
                    if (s.Trim().Length > 0)
                        lst.Add(s.Trim());
                }
            }
            return lst;
        }

        /// <summary>
        /// The columns shown for a table: tbinfo's visible list, else all but the "X.text" ones.
        /// </summary>
        public static List<DataColumn> visibleColumns(DataTable tb, DataSet fmt)
        {
            List<DataColumn> cols = new List<DataColumn>();
            List<string> names = tbInfoList(fmt, tb.TableName, CommConst.TR_VISIBLE);
            if (names.Count > 0)
            {
                foreach (string n in names)
                {
                    if (tb.Columns.Contains(n))
                        cols.Add(tb.Columns[n]);
                }
            }
            else
            {
                foreach (DataColumn col in tb.Columns)
                {
                    if (!col.ColumnName.EndsWith(CommConst.TEXT_POSTFIX))
                        cols.Add(col);
                }
            }
            return cols;
        }
    }
}
