using System.Data;
using System.Windows.Forms;
using Taldaria.Comm;

namespace Taldaria.Client
{
    /// <summary>
    /// A child table's grid with a BindingNavigator; refreshData loads the rows of the form's
    /// current master row through $get_childtb.
    /// </summary>
    public class TrGridChild : TrGrid
    {
        public BindingNavigator InnerNavigator;
        private TrForm0 _form;

        public void Init(TrForm0 form, TrBindingSrc src)
        {
            _form = form;
            Init(src, form == null ? null : form.DsFmt);
            InnerNavigator = new BindingNavigator(true);
            InnerNavigator.BindingSource = src;
            InnerNavigator.GripStyle = ToolStripGripStyle.Hidden;
            // Rows are added and removed only where the owner allows it.
            InnerNavigator.AddNewItem.Visible = !src.ReadOnly;
        }

        public void refreshData()
        {
            DataTable tb = tableOf(_src);
            DataRow master = _form.CurrentRow;
            if (master == null || master.RowState == DataRowState.Added || master.RowState == DataRowState.Detached)
            {
                tb.Clear();
                tb.AcceptChanges();
                return;
            }
            TrPackage req = new TrPackage(_form.TranCode, CommConst.FUN_GET_CHILDTB);
            req.addObject(CommConst.TR_CHILDTB, tb.TableName);
            req.TranDataSet.Tables.Add(TrForm0.oneRowTable(master));
            TrPackage rsp = ClientCtx.DEFAULT.CliComm.callTran(req);
            TrForm0.fillTable(tb, rsp.TranDataSet.Tables[tb.TableName]);
        }
    }
}
