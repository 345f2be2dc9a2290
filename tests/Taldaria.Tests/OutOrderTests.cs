/*
 * Drives the client's takeout order, call record and device binding screens end to end, with real
 * WinForms dialogs, against a running server. Before each test the constructor sets up logging and
 * a config in a temp directory, logs in, runs initialisation when SysDataSet lacks a called table,
 * and seeds data. Each test runs on the UI thread through RunUi. Before calling the method that
 * opens a modal dialog, it registers an OnDialog handler that fills in and closes that dialog,
 * then asserts the errors list that handler fills is empty. NewPhone supplies fresh numbers so
 * runs do not reuse customers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Device;
using Taldaria.Misc;
using wmclient;
using Xunit;
using static Taldaria.Tests.TestEnv;

namespace Taldaria.Tests
{
    /// <summary>
    /// Takeout orders, call records and device setup, against the running server (port
    /// WMSERVER_PORT, default 9300), on $DISPLAY.
    /// The modal dialogs are driven from a WinForms timer running inside their message loop.
    /// </summary>
    public class OutOrderTests : IDisposable
    {
        /// <summary>
        /// Fresh for each test; Dispose removes it with its contents.
        /// </summary>
        readonly string _dir = TempDir("ootest-");

        public OutOrderTests()
        {
            EnsureLog();
            UseConfig(_dir);
            LoginClient();

            // Initialisation runs only when SysDataSet has no called table.
            if (ClientCtx.DEFAULT.SysDataSet.Tables["called"] == null)
                RunInit();
            Seed();
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        static string NewPhone()
        {
            // Ticks / 10 counts microseconds, and the last 8 digits are zero-padded: 12345 gives
            // 13900012345. The value repeats every 100 seconds.
            return "139" + (DateTime.Now.Ticks / 10 % 100000000).ToString("00000000");
        }

        static TrFormOrderOut OpenOrderOut(Form host)
        {
            // The host is set as MainForm, and procRefresh loads the order list so row counts and
            // Find work.
            TrFormOrderOut frm = Open("out_order", new TrFormOrderOut { MainForm = host }, host);
            frm.procRefresh();
            return frm;
        }

        // Clicks 添加 on the dish's row of the open OrderOutForm's menu grid.
        static void AddItem(OrderOutForm f, string code)
        {
            // The menu grid is the one with an item_code column.
            DataGridView grid = Find<DataGridView>(f, g => g.Columns.Contains("item_code"));
            foreach (DataGridViewRow r in grid.Rows)
            {
                if (code.Equals(r.Cells["item_code"].Value))
                {
                    // The dish's row is made current before the add handler runs, as a click on
                    // its button would leave it.
                    grid.CurrentCell = r.Cells["item_name"];
                    // Calls the handler with the btncol column index and row index, the same
                    // arguments a click on that cell passes.
                    f.procCellAdd(grid, new DataGridViewCellEventArgs(grid.Columns["btncol"].Index, r.Index));
                    return;
                }
            }
            // Fails when the menu has no such dish.
            throw new Exception("菜单中没有 " + code);
        }

        [Fact]
        public void NewOrderForUnknownPhoneSavesCustomerAndAddressFoundAgain()
        {
            string phone = NewPhone();
            RunUi(() =>
            {
                var errors = new List<string>();
                using (Form host = new Form())
                {
                    TrFormOrderOut frm = OpenOrderOut(host);
                    // Counted before the dialog, for the cancel check later.
                    int rows = frm.DsCnt.Tables["out_order"].Rows.Count;
                    // Registered before newOrder, which shows the dialog modally and returns only
                    // after it closes.
                    OnDialog<OrderOutForm>(f =>
                    {
                        CustPanel cp = Find<CustPanel>(f, x => true);
                        Assert.Equal(phone, cp.PhoneNum);
                        cp.CustName = "新客户" + RUN;
                        cp.Address = "幸福路" + RUN + "号";
                        cp.CustType = VIP;
                        AddItem(f, FOOD_A);
                        // A rate of 10 on FOOD_A at 20 takes off 2, so the payable is 18 while
                        // amount_all stays 20; refreshSum recomputes before 确定.
                        f.DiscRate = 10;
                        f.refreshSum();
                        Btn(f, "确定").PerformClick();
                    }, errors);
                    frm.newOrder(phone);
                    Assert.Empty(errors);
                    DataRow order = Current(frm);
                    // An order saved with 确定 alone gets a code starting with W and status 0.
                    Assert.StartsWith("W", (string)order["order_code"]);
                    Assert.Equal(0, (int)order["status"]);
                    Assert.Equal(phone, (string)order["phone_num"]);
                    Assert.Equal(20m, (decimal)order["amount_all"]);
                    Assert.Equal(18m, (decimal)order["amount"]);
                    string code = (string)order["order_code"];

                    // The same phone again: the customer, their type and the address come back.
                    string name = null, addr = null, type = null;
                    OnDialog<OrderOutForm>(f =>
                    {
                        CustPanel cp = Find<CustPanel>(f, x => true);
                        name = cp.CustName;
                        addr = cp.Address;
                        type = cp.CustType;
                        Btn(f, "取消").PerformClick();
                    }, errors);
                    frm.newOrder(phone);
                    Assert.Empty(errors);
                    Assert.Equal("新客户" + RUN, name);
                    Assert.Equal("幸福路" + RUN + "号", addr);
                    Assert.Equal(VIP, type);
                    // Cancel drops the new row.
                    Assert.Equal(rows + 1, frm.DsCnt.Tables["out_order"].Rows.Count);

                    // 修改 shows the customer's own type and the discounted payable, and saves both;
                    // a dish added there takes the order's discount rate.
                    decimal payable = 0, added = 0;
                    TrBindingSrc src = frm.BindingSrcs[frm.MainTable];
                    // Moves the main binding source to the first order so procUpdate edits it.
                    src.Position = src.Find("order_code", code);
                    OnDialog<OrderOutForm>(f =>
                    {
                        type = Find<CustPanel>(f, x => true).CustType;
                        payable = f.AmtYse;
                        // A second FOOD_A makes 40, and the order's 10 percent off gives 36.
                        AddItem(f, FOOD_A);
                        added = f.AmtYse;
                        Btn(f, "确定").PerformClick();
                    }, errors);
                    frm.procUpdate();
                    Assert.Empty(errors);
                    Assert.Equal(VIP, type);
                    Assert.Equal(18m, payable);
                    Assert.Equal(36m, added);
                    Assert.Equal(36m, (decimal)Current(frm)["amount"]);
                    // Asks the server directly, so the check sees the saved customer type rather
                    // than the form's copy.
                    TrPackage cust = new TrPackage("out_order", "get_cust_by_phone");
                    cust.addObject("phone", phone);
                    Assert.Equal(VIP, (string)Call(cust).TranDataSet.Tables["customer"].Rows[0]["cust_type"]);
                }
            });
        }

        [Fact]
        public void OrderTotalsTwoTypesRateAndNonDiscountableThenApprove()
        {
            string phone = NewPhone();
            RunUi(() =>
            {
                var errors = new List<string>();
                decimal all = 0, bdz = 0, zk = 0, ys = 0;
                using (Form host = new Form())
                {
                    TrFormOrderOut frm = OpenOrderOut(host);
                    OnDialog<OrderOutForm>(f =>
                    {
                        Find<CustPanel>(f, x => true).Address = "测试路" + RUN;
                        AddItem(f, FOOD_A);   // 20 x 2, type 1
                        AddItem(f, FOOD_A);
                        AddItem(f, FOOD_B);   // 30, type 2
                        AddItem(f, FOOD_C);   // 10, type 2, no discount
                        // Worked totals: all 20 + 20 + 30 + 10 = 80; non-discountable 10 (FOOD_C);
                        // discount 12.5% of the other 70 = 8.75; payable 80 - 8.75 = 71.25.
                        f.DiscRate = 12.5m;
                        f.refreshSum();
                        all = f.AmtAll; bdz = f.AmtBdz; zk = f.AmtZk; ys = f.AmtYse;
                        Btn(f, "确定并审核").PerformClick();
                    }, errors);
                    frm.newOrder(phone);
                    Assert.Empty(errors);
                    Assert.Equal(80m, all);
                    Assert.Equal(10m, bdz);
                    Assert.Equal(8.75m, zk);
                    Assert.Equal(71.25m, ys);
                    DataRow order = Current(frm);
                    // 确定并审核 saves and approves, giving status 1 instead of the 0 that 确定 gives.
                    Assert.Equal(1, (int)order["status"]);
                    Assert.Equal(80m, (decimal)order["amount_all"]);
                    Assert.Equal(10m, (decimal)order["amount_nd"]);
                    Assert.Equal(8.75m, (decimal)order["discount"]);
                    Assert.Equal(71.25m, (decimal)order["amount"]);
                    // Four outo_item rows, one per add, so the repeated FOOD_A counts twice.
                    Assert.Equal(4, frm.DsCnt.Tables["outo_item"].Rows.Count);
                }
            });
        }

        [Fact]
        public void CallRecordsListTheCallAndOpenFormCall()
        {
            string phone = NewPhone();
            // The call record is inserted through the server before the UI starts, so the called
            // list loads it.
            TrPackage ins = new TrPackage("called", "insert");
            ins.addObject("phone_num", phone);
            Call(ins);
            RunUi(() =>
            {
                var errors = new List<string>();
                string shown = null;
                FormMain main = new FormMain();
                try
                {
                    TrFormCalled frm = (TrFormCalled)main.showTranForm("called", new TrFormCalled());
                    TrBindingSrc src = frm.BindingSrcs[frm.MainTable];
                    int pos = src.Find("phone_num", phone);
                    // Find returns a negative index when the phone is not listed.
                    Assert.True(pos >= 0);
                    src.Position = pos;
                    OnDialog<FormCall>(f =>
                    {
                        shown = f.PhoneNum;
                        Btn(f, "关闭").PerformClick();
                    }, errors);
                    // procCustom opens FormCall for the current record.
                    frm.procCustom();
                    Assert.Empty(errors);
                    Assert.Equal(phone, shown);
                }
                finally
                {
                    main.Dispose();
                    // Exp.LOG is shared across tests, so any StatLblAppender is removed once the
                    // main form is disposed, keeping later log output away from it.
                    Exp.LOG.Appenders.RemoveAll(a => a is StatLblAppender);
                }
            });
        }

        [Fact]
        public void DeviceChosenInFormDevCfgIsBoundAndSaved()
        {
            string fifo = Path.Combine(_dir, "atapi.fifo");
            Process.Start("mkfifo", fifo).WaitForExit();
            // ATAPI_FIFO must point at an existing FIFO before the device is bound.
            Environment.SetEnvironmentVariable("ATAPI_FIFO", fifo);
            CallDev dev = CallDevMng.DEFAULT.Devices[0];
            try
            {
                // BindDevice binds the device, makes it ClientConfig's CallDev, saves its name and
                // location and sets the current calling location, as the asserts below check.
                FormDevCfg.BindDevice(dev.Name, "Default");
                Assert.True(dev.Bound);
                Assert.Same(dev, ClientConfig.DEFAULT.CallDev);
                Assert.Equal(dev.Name, ClientConfig.DEFAULT.getConfig("device.name"));
                Assert.Equal("Default", ClientConfig.DEFAULT.getConfig("device.location"));
                Assert.Equal("Default", CallDevMng.DEFAULT.CurrCallingLoc);
            }
            finally
            {
                // Devices[0] is shared, so it is unbound even when an assert fails.
                dev.Bound = false;
            }
        }
    }
}
