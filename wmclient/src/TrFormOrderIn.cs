/*
 * Overrides the insert, update, process, print and custom commands of an order form that has an
 * "ino_item" child table. Insert and update open OrderInForm modally; on "okprint" they issue a
 * "pos"/"proc" command. The "pos" branch takes a status 0 order through FormPos, writes the paid
 * amount and discount, commits and logs it, and can then issue a print command. Printing needs
 * status 2. It renders the "in_order.fmt" layout to text and sends it to the character or graphic
 * printer named by ClientConfig. CurrentFun picks the branch inside each override.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using Taldaria.Misc;
using Taldaria.Comm;
using Taldaria.Client;

namespace wmclient
{
    public class TrFormOrderIn : TrForm3
    {
        /// <summary>
        /// Adds a blank order row and empties the item table before opening the editor. Removal is
        /// allowed only while the editor is open. A "cancel" result removes the new order row
        /// again.
        /// </summary>
        public override void procInsert()
        {
            TrBindingSrc orderSrc = this.BindingSrcs[this.MainTable];
            orderSrc._allowRemove = true;
            orderSrc.AddNew();
            orderSrc.EndEdit();
            TrBindingSrc itemSrc = this.BindingSrcs["ino_item"];
            itemSrc._allowRemove = true;
            DataTable itemTable = (DataTable)itemSrc.DataSource;
            // AcceptChanges after Clear leaves the new order with an empty item list that has no
            // pending changes.
            itemTable.Clear();
            itemTable.AcceptChanges();
            OrderInForm f = new OrderInForm();
            f.Init(this, orderSrc, itemSrc);
            f.MinimumSize = new Size(800, 600);
            f._spCnt.SplitterDistance = 400;
            CurrentFun = "insert";
            f.StartPosition = FormStartPosition.CenterScreen;
            f.ShowDialog();
            String rtnCode = f.ReturnCode;
            f.Dispose();
            if (rtnCode.Equals("cancel"))
            {
                orderSrc.RemoveCurrent();
            }
            itemSrc._allowRemove = false;
            orderSrc._allowRemove = false;
            TrGridChild chd = this._childGrids["ino_item"];
            chd.InnerNavigator.DeleteItem.Enabled = false;
            if (rtnCode.Equals("okprint"))
            {
                ProcCommand(new TrCommand(this, "pos", "proc"));
            }
        }

        /// <summary>
        /// Only orders in status 0 can be edited; other orders throw before anything is opened.
        /// refreshData reloads the items first. Unlike insert, a "cancel" result leaves the order
        /// row untouched.
        /// </summary>
        public override void procUpdate()
        {
            TrBindingSrc orderSrc = this.BindingSrcs[this.MainTable];
            TrBindingSrc itemSrc = this.BindingSrcs["ino_item"];
            DataRowView view = (DataRowView)orderSrc.Current;
            if ((int)view["status"] != 0)
            {
                throw new Exp("单据不在[初始]状态，不能修改");
            }
            itemSrc._allowRemove = true;
            TrGridChild chd = this._childGrids["ino_item"];
            chd.refreshData();
            OrderInForm f = new OrderInForm();
            f.Init(this, orderSrc, itemSrc);
            f.MinimumSize = new Size(800, 600);
            f._spCnt.SplitterDistance = 400;
            CurrentFun = "update";
            f.StartPosition = FormStartPosition.CenterScreen;
            f.ShowDialog();
            String rtnCode = f.ReturnCode;
            f.Dispose();
            itemSrc._allowRemove = false;
            chd.InnerNavigator.DeleteItem.Enabled = false;
            if (rtnCode.Equals("okprint"))
            {
                ProcCommand(new TrCommand(this, "pos", "proc"));
            }
        }

        /// <summary>
        /// A null or unrecognised CurrentFun returns without doing anything.
        /// </summary>
        public override void procProc()
        {
            if (CurrentFun == null) return;
            if (CurrentFun == "pos") //结账
            {
                TrBindingSrc orderSrc = this.BindingSrcs[this.MainTable];
                TrBindingSrc itemSrc = this.BindingSrcs["ino_item"];
                DataRowView view = (DataRowView)orderSrc.Current;
                if ((int)view["status"] != 0)
                {
                    throw new Exp("单据不在[初始]状态，不能收款");
                }
                // Init runs first, then the amounts are loaded. amtSS starts equal to amtYS,
                // meaning no discount until the user enters one.
                FormPos pf = ClientConfig.DEFAULT.POS;
                pf.Init();
                // These columns must hold decimals, not DBNull, or the unboxing casts throw.
                pf.amtYS = (decimal)view["amount_all"];
                pf.amtBDZ = (decimal)view["amount_nd"];
                pf.amtSS = pf.amtYS;
                pf.ShowDialog();
                // Both "ok" and "okprint" write amount and discount and commit before logging, so
                // no log is sent if commitProc throws. Any other return code leaves the order
                // unchanged.
                switch( pf.ReturnCode )
                {
                    case "ok":
                        view["amount"] = pf.amtSS;
                        view["discount"] = pf.amtZK;
                        commitProc();
                        pf.saveLog("in_order", (String)view["order_code"] );
                        break;
                    case "okprint":
                        view["amount"] = pf.amtSS;
                        view["discount"] = pf.amtZK;
                        commitProc();
                        pf.saveLog("in_order", (String)view["order_code"]);                   
                        ProcCommand(new TrCommand(this, "print", "print"));
                        break;
                    case "cancel":
                        break;
                    default:
                        break;
                }
            }
            else if (CurrentFun == "invalid") //撤单
            {
                TrBindingSrc orderSrc = this.BindingSrcs[this.MainTable];
                DataRowView view = (DataRowView)orderSrc.Current;
                // Only orders in status 2 can be voided. base.procProc runs first, so the
                // "invalid" log is sent only if it does not throw.
                if ((int)view["status"] != 2 )
                {
                    throw new Exp("单据不在[关闭]状态，不能作废");
                }
                base.procProc();
                FormPos pf = ClientConfig.DEFAULT.POS;
                pf.invalidLog("in_order", (String)view["order_code"] );
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Prints the head section from the order row, then one body section per item row after
        /// refreshing the items, then the tail section from the order row. The finally block closes
        /// the writer even if a section fails.
        /// </summary>
        private String getPrintDoc()
        {
            TrBindingSrc orderSrc = this.BindingSrcs[this.MainTable];
            TrBindingSrc itemSrc = this.BindingSrcs["ino_item"];
            DataTable prtTable = TextPrint.getTableFmt("in_order.fmt");
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            TextPrint pt = new TextPrint(sw);
            try
            {
                DataRow rowOrder = ((DataRowView)orderSrc.Current).Row;
                pt.PrintFmt(prtTable, "head", rowOrder);
                TrGridChild chd = this._childGrids["ino_item"];
                chd.refreshData();
                DataTable itemTable = (DataTable)itemSrc.DataSource;
                foreach (DataRow item in itemTable.Rows)
                {
                    pt.PrintFmt(prtTable, "body", item);
                }
                pt.PrintFmt(prtTable, "tail", rowOrder);
            }
            finally
            {
                pt.Close();
            }
            return sb.ToString();
        }

        private void printDocText()
        {
            String strDoc = getPrintDoc();
            StreamWriter sw = ClientConfig.DEFAULT.getTextPrt();
            try
            {
                sw.Write( strDoc );
                // A form feed follows the document so the character printer ejects the page.
                sw.Write("\f");
            }
            finally
            {
                sw.Close();
            }
        }

        private void printDocGraph()
        {
            String strDoc = getPrintDoc();
            GraphPrint gp = ClientConfig.DEFAULT.getGraphPrt();
            gp.PrintText(strDoc);
        }

        /// <summary>
        /// Requires a current order in status 2. A CurrentFun other than "print" or "preview"
        /// throws.
        /// </summary>
        public override void procPrint()
        {
            if (this.BindingSrcs[this.MainTable].Current == null)
            {
                throw new Exp("请选择要打印的记录");
            }
            DataRowView orderView = (DataRowView)this.BindingSrcs[this.MainTable].Current;
            if ((int)orderView["status"] != 2)
            {
                throw new Exp("单据未收款，不能打印");
            }
            switch( CurrentFun )
            {
                case "print":
                    doPrint();
                    break;
                case "preview":
                    doPreview();
                    break;
                default:
                    throw new Exp(String.Format("未知功能[{0}]", CurrentFun));
            }
        }

        /// <summary>
        /// "char" shows the text in FormPrtPreview. "graph" loads the text into the GraphPrint and
        /// previews it as the dialog's Document. Any other printer type warns and opens printer
        /// setup.
        /// </summary>
        private void doPreview()
        {
            String strPrtType = ClientConfig.DEFAULT.getPrtType();
            switch (strPrtType)
            {
                case "char":
                    String strDoc = getPrintDoc();
                    FormPrtPreview f = new FormPrtPreview();
                    f.Init(strDoc);
                    f.ShowDialog();
                    f.Dispose();
                    break;
                case "graph":
                    String strDoc1 = getPrintDoc();
                    GraphPrint gpp = ClientConfig.DEFAULT.getGraphPrt();
                    gpp.setPrtText(strDoc1);
                    PrintPreviewDialog pd = new PrintPreviewDialog();
                    pd.Document = gpp;
                    pd.ShowDialog();
                    pd.Dispose();
                    break;
                default:
                    FormPrtSetup.WarnAndOpen();
                    break;
            }
        }

        /// <summary>
        /// Uses the same printer-type dispatch as doPreview, but sends the output straight to the
        /// printer.
        /// </summary>
        private void doPrint()
        {
            String strPrtType = ClientConfig.DEFAULT.getPrtType();
            switch (strPrtType)
            {
                case "char":
                    printDocText();
                    break;
                case "graph":
                    printDocGraph();
                    break;
                default:
                    FormPrtSetup.WarnAndOpen();
                    break;
            }
        }

        /// <summary>
        /// Only "prtsetup" has an action here: it opens the "in_order" format setup.
        /// </summary>
        public override void procCustom()
        {
            if (CurrentFun.Equals("prtsetup"))
            {
                FormPrtFormat.PrtSetup("in_order");
            }
            else
            {
                return;
            }
        }
    }
}
