using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Device;
using Taldaria.Misc;
using wmclient;
using Xunit;

namespace Taldaria.Tests
{
    /// <summary>
    /// Takeout orders, incoming calls, call records and device setup (GAPS jobs 9, 11, 14, 15),
    /// against the running server (port WMSERVER_PORT, default 9300), on $DISPLAY.
    /// The modal dialogs are driven from a WinForms timer running inside their message loop.
    /// </summary>
    public class OutOrderTests : IDisposable
    {
        static readonly string RUN = (DateTime.Now.Ticks / 10000 % 100000000).ToString("00000000");
        static bool _seeded;
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ootest-" + Guid.NewGuid().ToString("N"));

        // Menu of the tests: two food types, the last dish takes no discount.
        static readonly string TYPE1 = "T1" + RUN, TYPE2 = "T2" + RUN;
        static readonly string FOOD_A = "A" + RUN, FOOD_B = "B" + RUN, FOOD_C = "C" + RUN;

        public OutOrderTests()
        {
            Directory.CreateDirectory(_dir);
            if (Exp.LOG == null) Exp.LOG = new TinyLog("test", Level.DEBUG);
            string cfg = Path.Combine(_dir, "wmclient.xml");
            File.WriteAllText(cfg, "<?xml version=\"1.0\" encoding=\"utf-8\"?><config>" +
                "<server addr=\"127.0.0.1\" port=\"" + Port + "\" keepalive=\"false\" /><init show=\"false\" />" +
                "<device name=\"\" location=\"\" /><printer type=\"\" port=\"\" name=\"\" /></config>");
            Environment.SetEnvironmentVariable("WMCLIENT_CONFIG", cfg);
            ClientConfig.DEFAULT.init();

            ClientCtx.DEFAULT.CliComm = new ClientComm("127.0.0.1", Port);
            TrPackage req = new TrPackage("login", CommConst.FUN_CUSTOM_LOGIN);
            req.addObject("user", "admin");
            req.addObject("password", SecurityFuns.getMd5Hash("admin"));
            ClientCtx.DEFAULT.CliComm.callTran(req);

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

        static int Port
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("WMSERVER_PORT");
                return String.IsNullOrEmpty(p) ? 9300 : int.Parse(p);
            }
        }

        static TrPackage Call(TrPackage req)
        {
            return ClientCtx.DEFAULT.CliComm.callTran(req);
        }

        static void Save(string tran, string table, params object[] kv)
        {
            TrPackage fmt = new TrPackage("system", "get_tran");
            fmt.addObject("$tran_code", tran);
            DataSet cnt = (DataSet)Call(fmt).getObject("$tran_cnt");
            DataTable tb = cnt.Tables[table].Clone();
            DataRow row = tb.NewRow();
            for (int i = 0; i < kv.Length; i += 2)
                row[(string)kv[i]] = kv[i + 1];
            tb.Rows.Add(row);
            TrPackage req = new TrPackage(tran, "insert");
            req.TranDataSet.Tables.Add(tb);
            Call(req);
        }

        static void Seed()
        {
            if (_seeded) return;
            Save("unit", "unit", "unit_code", "U" + RUN, "unit_name", "份");
            Save("cust_type", "cust_type", "type_code", "K" + RUN, "type_name", "普通" + RUN);
            Save("food_type", "food_type", "type_code", TYPE1, "type_name", "热菜" + RUN);
            Save("food_type", "food_type", "type_code", TYPE2, "type_name", "饮料" + RUN);
            Save("menu", "menu_item", "item_code", FOOD_A, "item_name", "炒饭" + RUN, "item_type", TYPE1,
                "unit", "U" + RUN, "price", 20m, "disc_flag", 1);
            Save("menu", "menu_item", "item_code", FOOD_B, "item_name", "果汁" + RUN, "item_type", TYPE2,
                "unit", "U" + RUN, "price", 30m, "disc_flag", 1);
            Save("menu", "menu_item", "item_code", FOOD_C, "item_name", "啤酒" + RUN, "item_type", TYPE2,
                "unit", "U" + RUN, "price", 10m, "disc_flag", 0);
            _seeded = true;
        }

        static string NewPhone()
        {
            return "139" + (DateTime.Now.Ticks / 10 % 100000000).ToString("00000000");
        }

        // Runs the body on its own UI thread; a stuck dialog fails the test instead of hanging it.
        static void RunUi(Action body)
        {
            Exception err = null;
            Thread t = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { err = e; }
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(90000), "界面线程超时");
            if (err != null) ExceptionDispatchInfo.Capture(err).Throw();
        }

        // When a T opens, runs act on it inside its modal loop; any other dialog that stays open
        // (e.g. an error MessageBox) is recorded and closed so the test fails instead of hanging.
        static void OnDialog<T>(Action<T> act, List<string> errors) where T : Form
        {
            System.Windows.Forms.Timer tm = new System.Windows.Forms.Timer();
            tm.Interval = 300;
            int ticks = 0;
            tm.Tick += (s, e) =>
            {
                ++ticks;
                T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (f != null)
                {
                    tm.Stop();
                    tm.Dispose();
                    try { act(f); }
                    catch (Exception ex) { errors.Add(ex.ToString()); f.Close(); }
                    return;
                }
                if (ticks > 60)
                {
                    tm.Stop();
                    tm.Dispose();
                    foreach (Form o in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                    {
                        errors.Add("意外的窗口：" + o.Text + " " + String.Join(" ", o.Controls.Cast<Control>().Select(c => c.Text)));
                        o.Close();
                    }
                }
            };
            tm.Start();
        }

        static TC Find<TC>(Control parent, Func<TC, bool> pred) where TC : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is TC && pred((TC)c)) return (TC)c;
                TC r = Find(c, pred);
                if (r != null) return r;
            }
            return null;
        }

        static Button Btn(Control parent, string text)
        {
            return Find<Button>(parent, b => b.Text == text);
        }

        static TrFormOrderOut OpenOrderOut(Form host)
        {
            TrPackage req = new TrPackage("system", "get_tran");
            req.addObject("$tran_code", "out_order");
            TrPackage rsp = Call(req);
            TrFormOrderOut frm = new TrFormOrderOut();
            frm.MainForm = host;
            host.Controls.Add(frm);
            frm.Init((DataSet)rsp.getObject("$tran_cnt"), (DataSet)rsp.getObject("$tran_fmt"));
            frm.Dock = DockStyle.Fill;
            frm.ShowForm();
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

        static DataRow Current(TrFormOrderOut frm)
        {
            return ((DataRowView)frm.BindingSrcs[frm.MainTable].Current).Row;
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
