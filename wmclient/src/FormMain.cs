/*
 * The main window turns incoming caller numbers into logged calls and opens transaction forms as
 * tab pages. A caller-number change raised by the call device goes to procCallNum1, which parks it
 * in XHMsgQueue and posts WM_PHONE to the saved handle. WndProc then takes it back out and passes
 * it to procCallNum2, which records the call on the server and in the shared "called" table and
 * opens the call form. Menu items and button-bar items load a transaction's layout and content
 * from the server into a new tab. An optional ping thread runs from Load until FormClosed logs
 * out, stops it and closes the connection.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.CustControls;
using Taldaria.CustControls.KRBTabControl;
using Taldaria.Misc;

namespace wmclient {
public partial class FormMain : Form {
    /// <summary>
    /// 0x1001 (4097) lies above WM_USER (0x0400), the range Windows leaves for an application's own
    /// window messages.
    /// </summary>
    public const int WM_PHONE = 0x1001;

    [DllImport("user32.dll", SetLastError=true)]
    static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    
    /// <summary>
    /// Read once in the constructor so procCallNum1 can post to it from whichever thread raises
    /// PropChanged.
    /// </summary>
    private IntPtr _handle;
    private Thread _threadPing;
    public FormMain() {
        InitializeComponent();
        
        DataTable tlog = ClientCtx.DEFAULT.SysDataSet.Tables["called"];
        // Binding to the shared table means rows that procCallNum2 inserts show up in the history
        // list with no further code.
        listBox1.DataSource = tlog;
        listBox1.DisplayMember = "phone_num";
        
        // Produces the user name followed by "[id:login]".
        statLblUser.Text = "用户名：" +
            ClientCtx.DEFAULT.PropSysInfo["user_name"] + "[" + 
            ClientCtx.DEFAULT.PropSysInfo["user_id"] + ":" + 
            ClientCtx.DEFAULT.PropSysInfo["user_login"] + "]";        
        
        // Log entries at INFO level are also written to the status-bar message label.
        StatLblAppender app = new StatLblAppender(
            Level.INFO, this.statLblMsg);
        Exp.LOG.Appenders.Add(app);
        
        _handle = Handle;
        ClientConfig.DEFAULT.CallDev.PropChanged += new PropChangeHandler(procCallNum1);

	    string show=ClientConfig.DEFAULT.getConfig("init.show");
	    // Only the exact value "false" suppresses the init page; any other value shows it.
	    if(! show.Equals("false")) {
		    this.showTranForm(new TrFormInit());
	    }        
	}

    private void Form1_Load(object sender, EventArgs e) {
        // The ping thread is started only when the setting is exactly "true". It is a foreground
        // thread by default, so Form1_FormClosed aborts it.
        if(ClientConfig.DEFAULT.getConfig("server.keepalive").Equals("true")) {
		    _threadPing=new Thread(new ThreadStart(this.pingLoop));
		    _threadPing.Start();
        }
    }

    private void pingLoop() {
        ClientComm cm = ClientCtx.DEFAULT.CliComm;
        // Never exits on its own. A failed ping is logged and the loop carries on.
        while(true) {
            try {
                TrPackage tp=new TrPackage();
                tp._tranCode="login";
                tp._funCode="ping";
                cm.callTran(10, tp);
            } catch(Exception exp) {
                Exp.Log(exp.Message);
            }

            // 120000 ms is a two-minute pause between pings.
            Thread.Sleep(120000); 
        }
    }

    protected override void WndProc(ref Message m){
        if(m.Msg == WM_PHONE) {
            try {
                // WParam carries the key that pushMsg returned, which turns the posted message
                // back into its PhoneMsg.
                PhoneMsg msg = (PhoneMsg)XHMsgQueue.SINGLETON.popMsg((int)m.WParam);
                // Runs on the UI thread, so procCallNum2 may touch controls and the bound table.
                procCallNum2(this, msg._args);
            } catch(Exception ex) {
                // Errors are logged instead of being rethrown out of the message loop.
                Exp.Log("出错：{0}", ex.Message);
            }
        } else {
            // Every other message goes through normal form processing.
            base.WndProc(ref m);
        }
    }

    public void procCallNum1(object sender, PropChangeArgs args) {
        PhoneMsg msg = new PhoneMsg();
        msg._args = args;

        // The queue key has to fit in wParam, since PostMessage carries only two pointer-sized
        // values.
        int msgKey = XHMsgQueue.SINGLETON.pushMsg(msg);

        // Posting returns at once and defers the work to the UI thread, instead of handling the
        // call on the device's thread.
        FormMain.PostMessage(_handle, WM_PHONE, (IntPtr)msgKey, (IntPtr)0);
    }

    public void procCallNum2(object sender, PropChangeArgs args) {
        switch(args.PropName) {
        case "call_num":
            string phone=(string)args.NewValue;
            // An empty number, such as a property reset, is ignored.
            if(phone.Length==0)
                return;

            TrPackage tpkg=new TrPackage("called", "insert");
            tpkg.addObject("phone_num", phone);

            // The server inserts the call and returns the stored row; only the first returned row
            // is used.
            TrPackage rsp=ClientCtx.DEFAULT.CliComm.callTran(tpkg);

            DataTable dtbl = rsp.TranDataSet.Tables["called"];
            DataRow rowcall = dtbl.Rows[0];

            DataTable tbcalled = ClientCtx.DEFAULT.SysDataSet.Tables["called"];

            DataRow row = tbcalled.NewRow();
            DataFuns.USDataRowCopy(rowcall, row);

            // Inserting at 0 puts the newest call at the top of the history list.
            tbcalled.Rows.InsertAt(row, 0);
            // Marks the copied row unchanged, so the table shows no pending insert for a row the
            // server already holds.
            tbcalled.AcceptChanges();

            this.ShowCallForm(row);
            break;
        }
    }

    /// <summary>
    /// Logs out first, then stops the ping thread and closes the connection, also when the logout
    /// throws.
    /// </summary>
    private void Form1_FormClosed(object sender, FormClosedEventArgs e) {
        try {
            TrPackage tpkg=new TrPackage("login", "logout");
            ClientCtx.DEFAULT.CliComm.callTran(tpkg);
        } catch(Exception exp) {
            MessageBox.Show(exp.Message, "出错");
        }
        if(_threadPing!=null)
            _threadPing.Abort();
        ClientCtx.DEFAULT.CliComm.close();
    }

    public TrFormBase showTranForm(TrFormBase frm) {
        // The form is placed into a new page before the page joins the tab control. Docking, the
        // tab title, ShowForm and selection follow, and the form is returned for chaining.
        frm.MainForm = this;

        TabPageEx myPage = new TabPageEx();
        myPage.Controls.Add(frm);
        tabControl1.Controls.Add(myPage);
        frm.Dock = DockStyle.Fill;

        myPage.Text=frm.TranName;

        frm.ShowForm();

        tabControl1.SelectedTab = myPage;

        return frm;
    }
    
    /// <summary>
    /// Loads the layout and content for the given code from the server before the form is shown. On
    /// failure the error is shown, a page already added is removed, and null is returned, so
    /// callers check the result before calling ProcCommand.
    /// </summary>
    public TrForm0 showTranForm(string code, TrForm0 frm) {
        try {
	        frm.MainForm=this;

	        TrPackage tpkg=new TrPackage("system", "get_tran");
	        tpkg.addObject("$tran_code", code);
	        TrPackage rsp=ClientCtx.DEFAULT.CliComm.callTran(tpkg);

	        DataSet tranFmt=(DataSet)rsp.getObject("$tran_fmt");
	        DataSet tranCnt=(DataSet)rsp.getObject("$tran_cnt");	

            TabPageEx myPage = new TabPageEx();
            myPage.Controls.Add(frm);
            // The page is added before Init, so frm.Parent is already set if Init or ShowForm
            // throws and the catch can take the page out.
            tabControl1.Controls.Add(myPage);

            frm.Init(tranCnt, tranFmt);

            frm.Dock = DockStyle.Fill;
            myPage.Text=frm.TranName;

            frm.ShowForm();

            tabControl1.SelectedTab = myPage;

            return frm;
        } catch(Exception e) {
            // page_remove disposes the page taken out here.
            if(frm.Parent != null)
                tabControl1.Controls.Remove(frm.Parent);
            MessageBox.Show(String.Format("装入交易[{0}]出错：{1}", code, e.Message),
                "出错", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return null;
        }
    }

    public void ShowCallForm(DataRow rowcall) {
        FormCall.ShowForm(this, rowcall);
    }

    public void menu_unit_Click(object sender, EventArgs e) {
        TrForm0 form = this.showTranForm("unit", new TrForm2());
        // A null result means loading failed and an error was already shown, so the refresh is
        // skipped.
        if(form != null)
            form.ProcCommand(new TrCommand(form, "refresh", "refresh"));
    }
    
    public void menu_food_type_click(object sender, EventArgs e) {
        TrForm0 form = this.showTranForm("food_type", new TrForm2());
        if(form != null)
            form.ProcCommand(new TrCommand(form, "refresh", "refresh"));
    }
    
    public void menu_food_menu_Click(object sender, EventArgs e) {
        // Unlike unit and food_type, no refresh command follows the open.
        this.showTranForm("menu", new TrForm2());
    }
    
    private void menu_comm_addr_click(object sender, EventArgs e) {
        this.showTranForm("comm_addr", new TrForm1());
    }
    
    public void menu_comm_rmk_click(object sender, EventArgs e) {
        TrForm0 form = this.showTranForm("comm_rmk", new TrForm1());
        if(form != null)
            form.ProcCommand(new TrCommand(form, "refresh", "refresh"));
    }

    private void menu_customer_click(object sender, EventArgs e) {
        this.showTranForm("customer", new TrForm3());
    }
    
    public void menu_custtype_click(object sender, EventArgs e) {
        TrForm0 form = this.showTranForm("cust_type", new TrForm2());
        if(form != null)
            form.ProcCommand(new TrCommand(form, "refresh", "refresh"));
    }
    
    private void btn_devcfg_click(object sender, EventArgs e) {
        FormDevCfg form = new FormDevCfg();
        form.StartPosition = FormStartPosition.CenterScreen;
        form.ShowDialog();
    }
    
    private void menu_about_click(object sender, EventArgs e) {
        FormAbout frmabout = new FormAbout();
        frmabout.ShowDialog();
    }
    
    private void menu_inorder_click(object sender, EventArgs e) {
        this.showTranForm("in_order", new TrFormOrderIn());
    }
    
    private void menu_outorder_Click(object sender, EventArgs e) {
        this.showTranForm("out_order", new TrFormOrderOut());
    }
    
    private void menu_stat_click(object sender, EventArgs e) {
        this.showTranForm("statistics", new TrFormStat());
    }
    
    private void btnbar_item_click(object sender, 
        Taldaria.CustControls.ButtonBar.Design.Generics.GenericClickEventArgs<Taldaria.CustControls.ButtonBar.BarItem> args) {        
        // Each tag matches one of the four bar items set in InitializeComponent and reuses the
        // matching menu handler. Any other tag does nothing.
        switch((string)args.Value.Tag) {
        case "customer":
            // Passing null for the event arguments works because these handlers do not read them.
            menu_customer_click(this, null);
            break;
            
        case "in_order":
            menu_inorder_click(this, null);
            break;
            
        case "out_order":
            menu_outorder_Click(this, null);
            break;
            
        case "statistic":
            menu_stat_click(this, null);
            break;
        }
    }

    private void menu_cash_click(object sender, EventArgs e) {
        this.showTranForm("cash_line", new TrForm2());
    }
    
    public void menu_print_click(object sender, EventArgs e) {
        FormPrtSetup frmprt = new FormPrtSetup();
        frmprt.StartPosition = FormStartPosition.CenterScreen;
        frmprt.ShowDialog();
    }
    
    private void menu_calls_click(object sender, EventArgs e) {
        this.showTranForm("called", new TrFormCalled());
    }
    
    private void menu_test_click(object sender, EventArgs e) {
        PropChangeArgs args=new PropChangeArgs("call_num", String.Empty, "88888888");
        // Sends a fixed number through the same queue-and-post path that a real device event
        // takes.
        procCallNum1(this, args);
    }
    
    private void hist_dbl_click(object sender, EventArgs e) {
        int index=listBox1.SelectedIndex;
        if(index<0)
            return;
            
        DataTable tcall=ClientCtx.DEFAULT.SysDataSet.Tables["called"];
        // SelectedIndex is used directly as a table row index. This relies on the list showing the
        // table's unsorted rows in their own order, which insertion at 0 keeps.
        DataRow rowcall=tcall.Rows[index];
        
        ShowCallForm(rowcall);
    }
    
    private void menu_exit_click(object sender, EventArgs e) {
        Close();
    }

    private void menu_helpcnt_click(object sender, EventArgs e) {
        string helpfile=ConfigFile.getEntryPath()+"\\zalredor.chm";
        // The help file is looked up next to the path that ConfigFile.getEntryPath returns.
        Help.ShowHelp(null, helpfile);
    }
    
    private void menu_homepage_click(object sender, EventArgs e) {
        System.Diagnostics.Process.Start("http://www.vendor.example");
    }
    
    private void menu_advice_click(object sender, EventArgs e) {
        string serial=ClientCtx.DEFAULT.PropSysInfo["lic_num"];
        // The licence number from PropSysInfo is added to the query string as the serial
        // parameter.
        string url = "http://www.vendor.example/redirect.jsp?id=1&serial="+serial;
        System.Diagnostics.Process.Start(url);
    }
    
    private void menu_initpage_Click(object sender, EventArgs e) {
        // An open init page is selected instead of a second one being opened, matched by its fixed
        // tab text.
        foreach(TabPageEx myPage in tabControl1.TabPages) {
            if(myPage.Text.Equals("初始化")) {
                tabControl1.SelectedTab=myPage;
                return;
            }
        }

        this.showTranForm(new TrFormInit());
    }

    private void page_remove(object sender, ControlEventArgs e) {
	    // Runs whenever a control leaves the tab control, so a closed page and the form inside it
	    // are disposed.
	    if(e.Control is TabPageEx) {
            TabPageEx myPage=(TabPageEx)e.Control;
            myPage.Dispose();
	    }
    }
}
}
