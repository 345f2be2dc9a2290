using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Misc;

// The tests drive OrderOutForm (internal) while it is open.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Taldaria.Tests")]

namespace wmclient
{
    /// <summary>
    /// Takeout orders: add and edit go through OrderOutForm (dishes, totals, the customer and the
    /// delivery address); "确定并审核" saves and then approves.
    /// </summary>
    public class TrFormOrderOut : TrForm3
    {
        public override void procInsert()
        {
            newOrder(null);
        }

        /// <summary>
        /// Starts a new takeout order; with a phone, the customer is looked up by it (an order from a call).
        /// </summary>
        public void newOrder(string phone)
        {
            TrBindingSrc orderSrc = this.BindingSrcs[this.MainTable];
            orderSrc._allowRemove = true;
            orderSrc.AddNew();
            orderSrc.EndEdit();
            TrBindingSrc itemSrc = this.BindingSrcs["outo_item"];
            itemSrc._allowRemove = true;
            // The item table still holds the lines of the order selected before.
            DataTable itemTable = (DataTable)itemSrc.DataSource;
            itemTable.Clear();
            itemTable.AcceptChanges();
            CurrentFun = "insert";
            string rtnCode = showEditor(orderSrc, itemSrc, phone, null);
            if (rtnCode.Equals("cancel"))
            {
                orderSrc.RemoveCurrent();
            }
            orderSrc._allowRemove = false;
            afterEdit(rtnCode);
        }

        public override void procUpdate()
        {
            TrBindingSrc orderSrc = this.BindingSrcs[this.MainTable];
            TrBindingSrc itemSrc = this.BindingSrcs["outo_item"];
            if (orderSrc.Current == null)
            {
                throw new Exp("请选择要修改的记录");
            }
            DataRowView view = (DataRowView)orderSrc.Current;
            if ((int)view["status"] != 0)
            {
                throw new Exp("单据不在[初始]状态，不能修改");
            }
            itemSrc._allowRemove = true;
            this._childGrids["outo_item"].refreshData();
            CurrentFun = "update";
            string rtnCode = showEditor(orderSrc, itemSrc, null, view.Row);
            if (rtnCode.Equals("cancel"))
            {
                // Drops what the editor left in the row and the item lines.
                view.Row.RejectChanges();
            }
            afterEdit(rtnCode);
        }

        private string showEditor(TrBindingSrc orderSrc, TrBindingSrc itemSrc, string phone, DataRow order)
        {
            OrderOutForm f = new OrderOutForm();
            f.Init1(this, orderSrc, itemSrc);
            if (order == null)
            {
                f.Init2(phone);
            }
            else
            {
                f.Init3(order);
            }
            f.MinimumSize = new Size(800, 600);
            f._spCnt.SplitterDistance = 400;
            f.StartPosition = FormStartPosition.CenterScreen;
            f.ShowDialog();
            string rtnCode = f.ReturnCode;
            f.Dispose();
            return rtnCode;
        }

        private void afterEdit(string rtnCode)
        {
            this.BindingSrcs["outo_item"]._allowRemove = false;
            TrGridChild chd = this._childGrids["outo_item"];
            chd.InnerNavigator.DeleteItem.Enabled = false;
            // Shows the item lines as the server saved them (or as they were, after cancel).
            if (this.BindingSrcs[this.MainTable].Current != null)
            {
                chd.refreshData();
            }
            if (rtnCode.Equals("okprov"))
            {
                ProcCommand(new TrCommand(this, "prov", "proc"));
            }
        }
    }
}
