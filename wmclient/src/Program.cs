/*
 * Starts the client: it sets up logging and configuration, shows a modal login dialog, and opens
 * the main window only when the login returns OK. Init runs between login and the main window and
 * copies system tables from a server call into the shared client context. The configuration is
 * disposed on both the cancelled-login path and after the main window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Taldaria.Misc;
using Taldaria.Comm;
using Taldaria.Client;

namespace wmclient {
    static class Program {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main() {
            try {
                // Both rendering calls must run before any window is created, so they come first.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                //creat log
                Exp.LOG = new TinyLog("client", Level.INFO);
                //load config
                ClientConfig.DEFAULT.init();

                FormLogin frmLogin = new FormLogin();
                DialogResult dr = frmLogin.ShowDialog();
                // Any result other than OK, such as the dialog being closed, ends the program
                // without starting the main window.
                if (dr != DialogResult.OK) {
                    frmLogin.Dispose();
                    ClientConfig.DEFAULT.Dispose();
                    return;
                }
                frmLogin.Dispose();
                
                // Init catches and shows its own errors, so a failed server call still lets the
                // main window open.
                Init();

                Application.Run(new FormMain());

                ClientConfig.DEFAULT.Dispose();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        static void Init() {
            try {
                TrPackage initPkg = new TrPackage("system", "cli_init");
                ClientCtx cliCtx = ClientCtx.DEFAULT;

                TrPackage initResPkg = cliCtx.CliComm.callTran(initPkg);

                System.Data.DataTable calledTbl = initResPkg.TranDataSet.Tables["called"];
                System.Data.DataTable sysSelTbl = initResPkg.TranDataSet.Tables["sys_selection"];

                // A DataTable can belong to only one DataSet, so each table is removed from the
                // response set before it is added to SysDataSet.
                initResPkg.TranDataSet.Tables.Remove(calledTbl);
                initResPkg.TranDataSet.Tables.Remove(sysSelTbl);

                cliCtx.SysDataSet.Tables.Add(calledTbl);
                cliCtx.SysDataSet.Tables.Add(sysSelTbl);

                cliCtx.PropSysInfo.readFromTb(initResPkg.TranDataSet.Tables["sysInfo"]);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
