using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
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
    /// Takeout orders, incoming calls, call records and device setup (GAPS jobs 9, 11, 14, 15),
    /// against the running server (port WMSERVER_PORT, default 9300), on $DISPLAY.
    /// The modal dialogs are driven from a WinForms timer running inside their message loop.
    /// </summary>
    public class OutOrderTests : IDisposable
    {
        readonly string _dir = TempDir("ootest-");

        public OutOrderTests()
        {
            EnsureLog();
            UseConfig(_dir);
            LoginClient();

            if (ClientCtx.DEFAULT.SysDataSet.Tables["called"] == null)
            {
                TrPackage rsp = Call(new TrPackage("system", "cli_init"));
                DataTable called = rsp.TranDataSet.Tables["called"];
                DataTable sel = rsp.TranDataSet.Tables["sys_selection"];
                rsp.TranDataSet.Tables.Remove(called);
                rsp.TranDataSet.Tables.Remove(sel);
                ClientCtx.DEFAULT.SysDataSet.Tables.Add(called);
                ClientCtx.DEFAULT.SysDataSet.Tables.Add(sel);
                ClientCtx.DEFAULT.PropSysInfo.readFromTb(rsp.TranDataSet.Tables["sysInfo"]);
            }
            Seed();
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        static string NewPhone()
        {
            return "139" + (DateTime.Now.Ticks / 10 % 100000000).ToString("00000000");
        }

        static TrFormOrderOut OpenOrderOut(Form host)
        {
            TrFormOrderOut frm = Open("out_order", new TrFormOrderOut { MainForm = host }, host);
            frm.procRefresh();
            return frm;
        }

        // Clicks 添加 on the dish's row of the open OrderOutForm's menu grid.
        static void AddItem(OrderOutForm f, string code)
        {
            DataGridView grid = Find<DataGridView>(f, g => g.Columns.Contains("item_code"));
            foreach (DataGridViewRow r in grid.Rows)
            {
                if (code.Equals(r.Cells["item_code"].Value))
                {
                    grid.CurrentCell = r.Cells["item_name"];
                    f.procCellAdd(grid, new DataGridViewCellEventArgs(grid.Columns["btncol"].Index, r.Index));
                    return;
                }
            }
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
                    int rows = frm.DsCnt.Tables["out_order"].Rows.Count;
                    OnDialog<OrderOutForm>(f =>
                    {
                        CustPanel cp = Find<CustPanel>(f, x => true);
                        Assert.Equal(phone, cp.PhoneNum);
                        cp.CustName = "新客户" + RUN;
                        cp.Address = "幸福路" + RUN + "号";
                        AddItem(f, FOOD_A);
                        Btn(f, "确定").PerformClick();
                    }, errors);
                    frm.newOrder(phone);
                    Assert.Empty(errors);
                    DataRow order = Current(frm);
                    Assert.StartsWith("W", (string)order["order_code"]);
                    Assert.Equal(0, (int)order["status"]);
                    Assert.Equal(phone, (string)order["phone_num"]);
                    Assert.Equal(20m, (decimal)order["amount_all"]);

                    // The same phone again: the customer and the address come back.
                    string name = null, addr = null;
                    OnDialog<OrderOutForm>(f =>
                    {
                        CustPanel cp = Find<CustPanel>(f, x => true);
                        name = cp.CustName;
                        addr = cp.Address;
                        Btn(f, "取消").PerformClick();
                    }, errors);
                    frm.newOrder(phone);
                    Assert.Empty(errors);
                    Assert.Equal("新客户" + RUN, name);
                    Assert.Equal("幸福路" + RUN + "号", addr);
                    // Cancel drops the new row.
                    Assert.Equal(rows + 1, frm.DsCnt.Tables["out_order"].Rows.Count);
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
                        f.DiscRate = 10;
                        f.refreshSum();
                        all = f.AmtAll; bdz = f.AmtBdz; zk = f.AmtZk; ys = f.AmtYse;
                        Btn(f, "确定并审核").PerformClick();
                    }, errors);
                    frm.newOrder(phone);
                    Assert.Empty(errors);
                    Assert.Equal(80m, all);
                    Assert.Equal(10m, bdz);
                    Assert.Equal(7m, zk);
                    Assert.Equal(73m, ys);
                    DataRow order = Current(frm);
                    Assert.Equal(1, (int)order["status"]);
                    Assert.Equal(80m, (decimal)order["amount_all"]);
                    Assert.Equal(10m, (decimal)order["amount_nd"]);
                    Assert.Equal(7m, (decimal)order["discount"]);
                    Assert.Equal(73m, (decimal)order["amount"]);
                    Assert.Equal(4, frm.DsCnt.Tables["outo_item"].Rows.Count);
                }
            });
        }

        [Fact]
        public void IncomingCallHeadsHistoryAndPopsFormCall()
        {
            string phone = NewPhone();
            RunUi(() =>
            {
                var errors = new List<string>();
                string shown = null;
                FormMain main = new FormMain();
                try
                {
                    OnDialog<FormCall>(f =>
                    {
                        shown = f.PhoneNum;
                        Btn(f, "关闭").PerformClick();
                    }, errors);
                    main.procCallNum2(main, new PropChangeArgs(CallDev.PROP_CALL_NUM, String.Empty, phone));
                    Assert.Empty(errors);
                    Assert.Equal(phone, shown);
                    DataTable called = ClientCtx.DEFAULT.SysDataSet.Tables["called"];
                    Assert.Equal(phone, (string)called.Rows[0]["phone_num"]);
                }
                finally
                {
                    main.Dispose();
                    Exp.LOG.Appenders.RemoveAll(a => a is StatLblAppender);
                }
            });
        }

        [Fact]
        public void CallRecordsListTheCallAndOpenFormCall()
        {
            string phone = NewPhone();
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
                    Assert.True(pos >= 0);
                    src.Position = pos;
                    OnDialog<FormCall>(f =>
                    {
                        shown = f.PhoneNum;
                        Btn(f, "关闭").PerformClick();
                    }, errors);
                    frm.procCustom();
                    Assert.Empty(errors);
                    Assert.Equal(phone, shown);
                }
                finally
                {
                    main.Dispose();
                    Exp.LOG.Appenders.RemoveAll(a => a is StatLblAppender);
                }
            });
        }

        [Fact]
        public void DeviceBoundByFormDevCfgRaisesCallNumFromFifo()
        {
            string fifo = Path.Combine(_dir, "atapi.fifo");
            Process.Start("mkfifo", fifo).WaitForExit();
            Environment.SetEnvironmentVariable("ATAPI_FIFO", fifo);
            CallDev dev = CallDevMng.DEFAULT.Devices[0];
            string got = null;
            var rang = new ManualResetEvent(false);
            PropChangeHandler h = (s, a) =>
            {
                if (a.PropName == CallDev.PROP_CALL_NUM) { got = (string)a.NewValue; rang.Set(); }
            };
            dev.PropChanged += h;
            try
            {
                FormDevCfg.BindDevice(dev.Name, "Default");
                Assert.True(dev.Bound);
                Assert.Same(dev, ClientConfig.DEFAULT.CallDev);
                Assert.Equal(dev.Name, ClientConfig.DEFAULT.getConfig("device.name"));
                using (StreamWriter w = new StreamWriter(new FileStream(fifo, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)))
                    w.WriteLine("13912345678");
                Assert.True(rang.WaitOne(5000));
                Assert.Equal("13912345678", got);
            }
            finally
            {
                dev.PropChanged -= h;
                dev.Bound = false;
            }
        }
    }
}
