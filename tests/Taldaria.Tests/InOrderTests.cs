/*
 * Runs in-store orders from creation to receipt against the live server. Each test gets a temp
 * directory, a login and Seed's data, then opens TrFormOrderIn under a host form that is never
 * shown, on a UI thread of its own. Dialogs are filled through OnDialog callbacks registered
 * before the form method that opens them, and the errors list handed to OnDialog is asserted empty
 * by the tests. Order items and cash lines are read back with direct TrPackage calls, so those
 * checks do not depend on what the form lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Misc;
using wmclient;
using Xunit;
using static Taldaria.Tests.TestEnv;

namespace Taldaria.Tests
{
    /// <summary>
    /// In-store orders: OrderInForm's save, checkout through FormPos, void, receipts
    /// through TextPrint and the char printer, against the running server (WMSERVER_PORT, default
    /// 9300), on $DISPLAY. Modal dialogs are driven by a WinForms timer inside their loop.
    /// </summary>
    public class InOrderTests : IDisposable
    {
        /// <summary>
        /// A fresh temp directory per test instance, passed to UseConfig and deleted with its
        /// contents in Dispose. The printer test also writes its port file there.
        /// </summary>
        readonly string _dir = TempDir("iotest-");

        public InOrderTests()
        {
            UseConfig(_dir);
            LoginClient();
            Seed();
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        static TrFormOrderIn OpenOrderIn(Form host)
        {
            return Open("in_order", new TrFormOrderIn { MainForm = host }, host);
        }

        static DataRow Menu(string code, decimal qty)
        {
            // Reads every menu item with extra quantity and remark columns, then overwrites the
            // quantity with qty. Select's [0] throws IndexOutOfRangeException when no item has
            // that code.
            DataTable tb = ClientCtx.DEFAULT.CliComm.queryAny("menu_item",
                "select *, 1.0 as quantity, '' as remark from menu_item order by item_code");
            DataRow row = tb.Select("item_code = '" + code + "'")[0];
            row["quantity"] = qty;
            return row;
        }

        // Through 新增: 2 x A (20), B (30), C (10, no discount), a fourth line added and removed.
        static void NewOrder(TrFormOrderIn frm, List<string> errors)
        {
            // The callback is only registered here; it runs when procInsert below opens the
            // OrderInForm dialog.
            OnDialog<OrderInForm>(f =>
            {
                // Totals: 2 x A at 20 is 40, plus B at 30 and C at 10, giving amount_all 80, of
                // which C's 10 is amount_nd.
                f.addItem(Menu(FOOD_A, 2m));
                f.addItem(Menu(FOOD_B, 1m));
                f.addItem(Menu(FOOD_C, 1m));
                f.addItem(Menu(FOOD_B, 1m));
                DataTable items = (DataTable)frm.BindingSrcs["ino_item"].DataSource;
                // Rows[3] is the second B line, added last, so removing it leaves the three lines
                // the totals above count.
                f.removeItem(items.Rows[3]);
                Btn(f, "确定").PerformClick();
            }, errors);
            // Listed first, as a user sees it: the new row is added after the others.
            frm.CurrentFun = "refresh";
            // The orders listed before the insert are captured, so the check below can prove the
            // current row carries a new code rather than an old one.
            frm.procRefresh();
            DataTable orders = frm.DsCnt.Tables[frm.MainTable];
            List<string> before = orders.Rows.Cast<DataRow>().Select(r => (string)r["order_code"]).ToList();
            frm.CurrentFun = "insert";
            frm.procInsert();
            Assert.Equal(before.Count + 1, orders.Rows.Count);
            Assert.DoesNotContain((string)Current(frm)["order_code"], before);
        }

        // Runs body on its own UI thread with a new order saved through OrderInForm.
        static void WithNewOrder(Action<TrFormOrderIn, List<string>> body)
        {
            RunUi(() =>
            {
                var errors = new List<string>();
                using (Form host = new Form())
                {
                    TrFormOrderIn frm = OpenOrderIn(host);
                    NewOrder(frm, errors);
                    body(frm, errors);
                }
            });
        }

        // Checkout at 10 percent with 100 cash through FormPos's button named btnText.
        static decimal Pay(TrFormOrderIn frm, List<string> errors, string btnText)
        {
            // Stays -1 if the FormPos dialog never opens, which fails any check on the change.
            decimal change = -1;
            OnDialog<FormPos>(p =>
            {
                p.amtZKL = 10;
                p.amtSK = 100;
                // amtZL is read after the rate and cash are set, and before the button closes the
                // dialog.
                change = p.amtZL;
                Btn(p, btnText).PerformClick();
            }, errors);
            frm.CurrentFun = "pos";
            frm.procProc();
            return change;
        }

        static DataTable CashLines(string code)
        {
            DataTable cond = TableStruct.DEFAULT.newTable("condition");
            // Each condition row holds column, operator, value and type, here bill_code = code, so
            // the refresh returns only this order's lines.
            cond.Rows.Add("bill_code", "=", code, "string");
            TrPackage req = new TrPackage("cash_line", "refresh");
            req.TranDataSet.Tables.Add(cond);
            return Call(req).TranDataSet.Tables["cash_line"];
        }

        [Fact]
        public void OrderInFormSavesItemsAndTotals()
        {
            WithNewOrder((frm, errors) =>
            {
                Assert.Empty(errors);
                DataRow order = Current(frm);
                Assert.StartsWith("N", (string)order["order_code"]);
                Assert.Equal(0, (int)order["status"]);
                Assert.Equal(80m, (decimal)order["amount_all"]);
                Assert.Equal(10m, (decimal)order["amount_nd"]);
                // $get_childtb with childtb ino_item returns the items of the single order row
                // sent, read straight from the server.
                TrPackage req = new TrPackage("in_order", "$get_childtb");
                req.addObject("childtb", "ino_item");
                // ImportRow copies the row into a clone of its table, since a DataRow cannot be
                // added to a second table.
                DataTable one = order.Table.Clone();
                one.ImportRow(order);
                req.TranDataSet.Tables.Add(one);
                // Three lines, not four, because the removed B line was never saved.
                Assert.Equal(3, Call(req).TranDataSet.Tables["ino_item"].Rows.Count);
            });
        }

        [Fact]
        public void UpdateChangesLinesAndCancelKeepsThem()
        {
            WithNewOrder((frm, errors) =>
            {
                DataTable items = (DataTable)frm.BindingSrcs["ino_item"].DataSource;
                // 修改: the two A dropped, two more C (no discount) added.
                OnDialog<OrderInForm>(f =>
                {
                    // Worked totals: 80 minus 40 for the A line plus 2 x 10 for C gives 60, and
                    // amount_nd becomes 10 + 20 = 30. The lines left are B, C and the new C.
                    f.removeItem(items.Select("food_code = '" + FOOD_A + "'")[0]);
                    f.addItem(Menu(FOOD_C, 2m));
                    Btn(f, "确定").PerformClick();
                }, errors);
                frm.CurrentFun = "update";
                frm.procUpdate();
                Assert.Empty(errors);
                Assert.Equal(60m, (decimal)Current(frm)["amount_all"]);
                Assert.Equal(30m, (decimal)Current(frm)["amount_nd"]);
                Assert.Equal(3, items.Rows.Count);

                // 取消 after removing a line: nothing changes.
                OnDialog<OrderInForm>(f =>
                {
                    f.removeItem(items.Rows[0]);
                    Btn(f, "取消").PerformClick();
                }, errors);
                // CurrentFun is still update from the step above.
                frm.procUpdate();
                Assert.Empty(errors);
                // Select() leaves out rows marked Deleted, so 3 shows that the cancelled removal
                // did not stick, and the order row shows no pending change.
                Assert.Equal(3, items.Select().Length);
                Assert.Equal(DataRowState.Unchanged, Current(frm).RowState);
            });
        }

        [Fact]
        public void PosWritesCashLineAndVoidWritesItsRecord()
        {
            WithNewOrder((frm, errors) =>
            {
                // 80 due, 10 not discountable: 7.00 off, 73 to pay, 27 back from 100.
                Assert.Equal(27m, Pay(frm, errors, "收款"));
                Assert.Empty(errors);
                DataRow order = Current(frm);
                string code = (string)order["order_code"];
                Assert.Equal(2, (int)order["status"]);
                Assert.Equal(73m, (decimal)order["amount"]);
                Assert.Equal(7m, (decimal)order["discount"]);
                DataRow line = CashLines(code).Rows.Cast<DataRow>().Single();
                Assert.Equal("收款", line["line_type"]);
                Assert.Equal(73m, (decimal)line["amt_ss"]);
                Assert.Equal(27m, (decimal)line["amt_zl"]);

                frm.CurrentFun = "invalid";
                frm.procProc();
                Assert.Equal(9, (int)Current(frm)["status"]);
                // Single with a predicate picks the 作废 line among this order's cash lines, and
                // throws unless exactly one matches.
                DataRow inv = CashLines(code).Rows.Cast<DataRow>().Single(r => "作废".Equals(r["line_type"]));
                Assert.Equal(-73m, (decimal)inv["amt_ss"]);
            });
        }

        [Fact]
        public void PayAndPrintWritesReceiptThroughCharPrinterFile()
        {
            string file = Path.Combine(_dir, "lpt.txt");
            // The file is emptied first so the checks read only this receipt. With printer.type
            // char, the port setting names this file.
            File.WriteAllText(file, "");
            ClientConfig.DEFAULT.setConfig("printer.type", "char");
            ClientConfig.DEFAULT.setConfig("printer.port", file);
            string code = null;
            WithNewOrder((frm, errors) =>
            {
                // 收款并打印: pays, then prints through PortStream into the file.
                Pay(frm, errors, "收款并打印");
                Assert.Empty(errors);
                code = (string)Current(frm)["order_code"];
            });
            // Read after WithNewOrder returns, when the form and its printing are done.
            string text = File.ReadAllText(file);
            Assert.Contains(code, text);
            Assert.Contains("米饭" + RUN, text);
            Assert.Contains("啤酒" + RUN, text);
            // The receipt must end with a form feed.
            Assert.EndsWith("\f", text);
        }

        [Fact]
        public void UnpaidOrderPrintRefused()
        {
            WithNewOrder((frm, errors) =>
            {
                Assert.Empty(errors);
                frm.CurrentFun = "print";
                // procPrint is called right after the order is saved, before any payment.
                Exp e = Assert.Throws<Exp>(() => frm.procPrint());
                Assert.Equal("单据未收款，不能打印", e.Message);
            });
        }

        [Fact]
        public void PrintFormatEditorLoadsAndSavesInOrderFmt()
        {
            RunUi(() =>
            {
                using (FormPrtFormat f = new FormPrtFormat())
                {
                    f.Init("in_order");
                    // The format text loaded from the server must hold a [body] section.
                    string text = f.FmtText;
                    Assert.Contains("[body]", text);
                    f.FmtText = text + "谢谢惠顾" + RUN + "\n";
                    // saveFmt stores the text on the server. The finally writes the original text
                    // back, so the shared format is left as it was found.
                    f.saveFmt();
                    try
                    {
                        // Reopened: the server's copy holds the new line.
                        using (FormPrtFormat g = new FormPrtFormat())
                        {
                            g.Init("in_order");
                            Assert.Contains("谢谢惠顾" + RUN, g.FmtText);
                        }
                    }
                    finally
                    {
                        f.FmtText = text;
                        f.saveFmt();
                    }
                }
            });
        }
    }
}
