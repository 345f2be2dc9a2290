/*
 * Drives the client shell end to end against a live server. A shared Start logs in once and runs
 * the start-up load, and then each test builds its own FormMain and reaches its private parts
 * through reflection. Message boxes raised inside ClosingDialogs are closed and returned by
 * caption, so tests assert on which dialogs appeared. Tests that point ClientCtx.DEFAULT.CliComm
 * at an unreachable endpoint, or change ClientConfig.DEFAULT, put the shared values back
 * afterwards, since every test uses those static objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.CustControls.KRBTabControl;
using Taldaria.Misc;
using wmclient;
using Xunit;
using static Taldaria.Tests.TestEnv;

namespace Taldaria.Tests
{
    /// <summary>
    /// The client shell (login, start-up data, main window and its tabs, the init page, an incoming
    /// call) against the server on 127.0.0.1:WMSERVER_PORT and an X display.
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// Static, so one session serves every test instance xUnit creates in the process.
        /// </summary>
        static bool _started;

        // Settings from a copy of the shipped wmclient.xml, logged in, Program.Init run once.
        static void Start()
        {
            if (_started) return;
            UseConfig();
            EnsureLog();
            new FormLogin().Login("admin", "admin");
            RunInit();
            // Set only after every step above succeeds, so a failed login leaves it false and the
            // next test retries the whole sequence.
            _started = true;
        }

        static KRBTabControl Tabs(FormMain f)
        {
            // Reads the private tabControl1 field by reflection. If the field is renamed, GetField
            // returns null and GetValue throws, which fails every test that calls this.
            return (KRBTabControl)typeof(FormMain).GetField("tabControl1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        }

        [Fact]
        public void Login_RefusesWrongPassword_AcceptsAdmin()
        {
            Start();
            Exp e = Assert.Throws<Exp>(() => new FormLogin().Login("admin", "wrong"));
            Assert.Equal("用户名或密码错误", e.Message);
            // Logs in again after the refusal, so later tests in the process run with an admin
            // session whatever the refused attempt left behind.
            new FormLogin().Login("admin", "admin");
        }

        [Fact]
        public void Init_FillsSysDataSetAndSysInfo()
        {
            Start();
            // Runs the start-up load a second time after Start's run, so the assertions also cover
            // a repeated Init.
            RunInit();
            Assert.NotNull(ClientCtx.DEFAULT.SysDataSet.Tables["called"]);
            Assert.NotNull(ClientCtx.DEFAULT.SysDataSet.Tables["sys_selection"]);
            Assert.Equal("admin", ClientCtx.DEFAULT.PropSysInfo["user_login"]);
            Assert.Equal("系统管理员", ClientCtx.DEFAULT.PropSysInfo["user_name"]);
        }

        [Fact]
        public void ShowTranForm_AddsSelectedPage()
        {
            Start();
            using (FormMain f = new FormMain())
            {
                TrForm0 frm = null;
                List<string> boxes = ClosingDialogs(() => frm = f.showTranForm("unit", new TrForm2()));
                Assert.Empty(boxes);
                Assert.Equal("unit", frm.TranCode);
                // frm.Parent is the tab page hosting the form, so this checks that the new page
                // was also made the selected one.
                Assert.Same(frm.Parent, Tabs(f).SelectedTab);

                // With the server unreachable the menu shows the error and adds no page.
                int pages = Tabs(f).TabPages.Count;
                ClientComm live = ClientCtx.DEFAULT.CliComm;
                // Nothing listens on port 1 of the loopback, so the menu's request fails. The
                // finally puts the live connection back for the remaining tests.
                ClientCtx.DEFAULT.CliComm = new ClientComm("127.0.0.1", 1);
                try { boxes = ClosingDialogs(() => f.menu_unit_Click(null, null)); }
                finally { ClientCtx.DEFAULT.CliComm = live; }
                Assert.Equal(new[] { "出错" }, boxes);
                Assert.Equal(pages, Tabs(f).TabPages.Count);
            }
        }

        [Fact]
        public void Close_StopsKeepaliveEvenWhenLogoutFails()
        {
            Start();
            // Turned on before FormMain is created, so the shown form has a ping thread in
            // _threadPing to watch.
            ClientConfig.DEFAULT.setConfig("server.keepalive", "true");
            ClientComm live = ClientCtx.DEFAULT.CliComm;
            Thread ping = null;
            List<string> boxes;
            try
            {
                FormMain f = new FormMain();
                f.Show();
                ping = (Thread)typeof(FormMain).GetField("_threadPing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                // Swapped to the unreachable endpoint only after Show, so the logout during Close
                // fails and raises the single 出错 box.
                ClientCtx.DEFAULT.CliComm = new ClientComm("127.0.0.1", 1);
                boxes = ClosingDialogs(() => f.Close());
            }
            finally
            {
                ClientCtx.DEFAULT.CliComm = live;
                ClientConfig.DEFAULT.setConfig("server.keepalive", "false");
                // Drops the StatLblAppender entries from the shared log so they do not stay
                // attached once this form is gone.
                Exp.LOG.Appenders.RemoveAll(a => a is StatLblAppender);
            }
            Assert.Equal(new[] { "出错" }, boxes);
            // Waits up to 5000 ms for the ping thread to finish. A thread still running is aborted
            // before the assertion so it does not carry on into later tests.
            bool ended = ping.Join(5000);
            if (!ended) ping.Abort();
            Assert.True(ended);
        }

        [Fact]
        public void InitShow_SavedAndHonoured()
        {
            Start();
            ClientConfig.DEFAULT.setConfig("init.show", "true");
            using (FormMain f = new FormMain())
            {
                TabPageEx page = (TabPageEx)Tabs(f).TabPages[0];
                Assert.Equal("初始化", page.Text);
                // _chkNoNext is private to TrFormInit, and page.Controls[0] is the init form
                // inside the first tab. Ticking it before the using disposes the form is what the
                // assertions below expect to leave init.show stored as false.
                CheckBox chk = (CheckBox)typeof(TrFormInit).GetField("_chkNoNext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page.Controls[0]);
                chk.Checked = true;
            }
            // Dispose and init reload the configuration, so the getConfig below reads the stored
            // value rather than the one just set in memory.
            ClientConfig.DEFAULT.Dispose();
            ClientConfig.DEFAULT.init();
            ClientConfig.DEFAULT.setConfig("server.keepalive", "false");
            Assert.Equal("false", ClientConfig.DEFAULT.getConfig("init.show"));
            using (FormMain f = new FormMain())
                Assert.Equal(0, Tabs(f).TabPages.Count);
            // Restores init.show for the tests that follow.
            ClientConfig.DEFAULT.setConfig("init.show", "true");
        }

        [Fact]
        public void CallFromOtherThread_ReachesHistoryThroughWndProc()
        {
            Start();
            // "139" plus eight time digits gives an 11-digit number; at 14:05:09.37, for example,
            // the phone is 13914050937, which differs from calls made at any other hundredth of a
            // second.
            string phone = "139" + DateTime.Now.ToString("HHmmssff");
            DataTable called = ClientCtx.DEFAULT.SysDataSet.Tables["called"];
            using (FormMain f = new FormMain())
            {
                List<string> shown = ClosingDialogs(() =>
                {
                    // procCallNum1 is raised off the UI thread. The Join waits only for that
                    // raise, not for the work it posts to the form.
                    Thread t = new Thread(() => f.procCallNum1(null, new PropChangeArgs(Taldaria.Device.CallDev.PROP_CALL_NUM, "", phone)));
                    t.Start();
                    t.Join();
                    DateTime end = DateTime.Now.AddSeconds(10);
                    // Pumps messages with DoEvents for up to 10 seconds, until the first row of
                    // called carries this phone. Without pumping, work posted to the form's window
                    // procedure would never run on this thread.
                    while (DateTime.Now < end && (called.Rows.Count == 0 || (string)called.Rows[0]["phone_num"] != phone))
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                });
                Assert.Equal(phone, (string)called.Rows[0]["phone_num"]);
                // Exactly one box captioned 来电 must have been raised by the call.
                Assert.Equal(new[] { "来电" }, shown);
            }
        }
    }
}
