using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Misc;
using wmclient;
using Xunit;

namespace Taldaria.Tests
{
    /// <summary>
    /// What the test classes share: the server on 127.0.0.1 and WMSERVER_PORT (default 9300, the
    /// stand-in started by stubs/start-services.sh), the client's settings and login, the seeded
    /// menu, and driving WinForms dialogs.
    /// </summary>
    static class TestEnv
    {
        // Suffix that keeps the codes of one run apart from earlier runs' rows.
        public static readonly string RUN = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond % 100000000).ToString("00000000");

        public static int Port
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("WMSERVER_PORT");
                return String.IsNullOrEmpty(p) ? 9300 : int.Parse(p);
            }
        }

        // Library code writes through Exp.LOG without a null check.
        public static void EnsureLog()
        {
            if (Exp.LOG == null) Exp.LOG = new TinyLog("test", Level.DEBUG);
        }

        // A new, empty directory under the temp path.
        public static string TempDir(string prefix)
        {
            string dir = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A private settings file through WMCLIENT_CONFIG, on the server's Port, keepalive off so no
        // ping thread outlives a test: without dir a copy of the shipped wmclient.xml, with dir a
        // minimal one in it.
        public static void UseConfig(string dir = null)
        {
            string cfg;
            if (dir == null)
            {
                cfg = Path.Combine(Path.GetTempPath(), "wmclient-test.xml");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmclient.xml"), cfg, true);
            }
            else
            {
                cfg = Path.Combine(dir, "wmclient.xml");
                File.WriteAllText(cfg, "<?xml version=\"1.0\" encoding=\"utf-8\"?><config>" +
                    "<server addr=\"127.0.0.1\" /><init show=\"false\" />" +
                    "<device name=\"\" location=\"\" /><printer type=\"\" port=\"\" name=\"\" /></config>");
            }
            Environment.SetEnvironmentVariable(ClientConfig.ENV_CONFIG, cfg);
            ClientConfig.DEFAULT.init();
            ClientConfig.DEFAULT.setConfig("server.port", Port.ToString());
            ClientConfig.DEFAULT.setConfig("server.keepalive", "false");
        }

        // Logs in as admin through the login window's own call, on the server UseConfig set.
        public static void LoginClient()
        {
            new FormLogin().Login("admin", "admin");
        }

        // Through the client context's connection.
        public static TrPackage Call(TrPackage req)
        {
            return ClientCtx.DEFAULT.CliComm.callTran(req);
        }

        public static TrPackage GetTran(string code)
        {
            TrPackage req = new TrPackage("system", "get_tran");
            req.addObject(CommConst.CM_TRAN_CODE, code);
            return Call(req);
        }

        public static DataSet GetTran(string code, string box)
        {
            return (DataSet)GetTran(code).getObject(box);
        }

        // Inserts one row of table (column/value pairs) through tran, shaped by get_tran's cnt table.
        public static void Save(string tran, string table, params object[] kv)
        {
            DataSet cnt = GetTran(tran, CommConst.CM_TRAN_CNT);
            DataTable tb = cnt.Tables[table].Clone();
            DataRow row = tb.NewRow();
            for (int i = 0; i < kv.Length; i += 2)
                row[(string)kv[i]] = kv[i + 1];
            tb.Rows.Add(row);
            TrPackage req = new TrPackage(tran, "insert");
            req.TranDataSet.Tables.Add(tb);
            Call(req);
        }

        // Program.Init, the program's own start-up data load, into an emptied SysDataSet.
        public static void RunInit()
        {
            ClientCtx.DEFAULT.SysDataSet.Tables.Clear();
            Type prog = typeof(FormMain).Assembly.GetType("wmclient.Program");
            prog.GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        // The menu of the order tests: two food types, the last dish takes no discount.
        public static readonly string TYPE1 = "T1" + RUN, TYPE2 = "T2" + RUN;
        public static readonly string FOOD_A = "A" + RUN, FOOD_B = "B" + RUN, FOOD_C = "C" + RUN;
        // A customer type that is never the first of the list.
        public static readonly string VIP = "V" + RUN;
        static bool _seeded;

        public static void Seed()
        {
            if (_seeded) return;
            Save("unit", "unit", "unit_code", "U" + RUN, "unit_name", "份");
            Save("cust_type", "cust_type", "type_code", "K" + RUN, "type_name", "普通" + RUN);
            Save("cust_type", "cust_type", "type_code", VIP, "type_name", "会员" + RUN);
            Save("food_type", "food_type", "type_code", TYPE1, "type_name", "主食" + RUN);
            Save("food_type", "food_type", "type_code", TYPE2, "type_name", "饮料" + RUN);
            Save("menu", "menu_item", "item_code", FOOD_A, "item_name", "米饭" + RUN, "item_type", TYPE1,
                "unit", "U" + RUN, "price", 20m, "disc_flag", 1);
            Save("menu", "menu_item", "item_code", FOOD_B, "item_name", "果汁" + RUN, "item_type", TYPE2,
                "unit", "U" + RUN, "price", 30m, "disc_flag", 1);
            Save("menu", "menu_item", "item_code", FOOD_C, "item_name", "啤酒" + RUN, "item_type", TYPE2,
                "unit", "U" + RUN, "price", 10m, "disc_flag", 0);
            _seeded = true;
        }

        // What FormMain.showTranForm does (get_tran -> Init -> ShowForm), on host or a new hidden window.
        public static T Open<T>(string code, T form, Form host = null) where T : TrForm0
        {
            TrPackage rsp = GetTran(code);
            (host ?? new Form()).Controls.Add(form);
            form.Init((DataSet)rsp.getObject(CommConst.CM_TRAN_CNT), (DataSet)rsp.getObject(CommConst.CM_TRAN_FMT));
            form.Dock = DockStyle.Fill;
            form.ShowForm();
            return form;
        }

        // The main table's row under the form's cursor.
        public static DataRow Current(TrForm0 frm)
        {
            return ((DataRowView)frm.BindingSrcs[frm.MainTable].Current).Row;
        }

        // Runs body on its own UI thread; a stuck dialog fails the test instead of hanging it.
        public static void RunUi(Action body)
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
        public static void OnDialog<T>(Action<T> act, List<string> errors) where T : Form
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

        // Closes whatever modal window (message box, FormCall) opens while act runs; returns their titles.
        public static List<string> ClosingDialogs(Action act)
        {
            List<string> titles = new List<string>();
            using (System.Windows.Forms.Timer tm = new System.Windows.Forms.Timer())
            {
                tm.Interval = 300;
                tm.Tick += delegate
                {
                    List<Form> open = new List<Form>();
                    foreach (Form d in Application.OpenForms) open.Add(d);
                    foreach (Form d in open)
                        if (d.Modal) { titles.Add(d.Text); d.Close(); }
                };
                tm.Start();
                act();
            }
            return titles;
        }

        // The first TC under parent, at any depth, that pred accepts.
        public static TC Find<TC>(Control parent, Func<TC, bool> pred) where TC : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is TC && pred((TC)c)) return (TC)c;
                TC r = Find(c, pred);
                if (r != null) return r;
            }
            return null;
        }

        public static Button Btn(Control parent, string text)
        {
            return Find<Button>(parent, b => b.Text == text);
        }
    }
}
