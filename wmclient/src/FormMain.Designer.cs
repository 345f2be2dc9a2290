using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Taldaria.CustControls.ButtonBar;
using Taldaria.CustControls.ButtonBar.Design.Enums;
using Taldaria.CustControls.ButtonBar.Design.Generics;

namespace wmclient {

partial class FormMain {
    private IContainer components = null;

    protected override void Dispose(bool disposing) {
        if(disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        this.components = new Container();
        BarItem barItem1 = new BarItem();
        BarItem barItem2 = new BarItem();
        BarItem barItem3 = new BarItem();
        BarItem barItem4 = new BarItem();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
        this.menuStrip1 = new MenuStrip();
        this.menu_base = new ToolStripMenuItem();
        this.menu_unit = new ToolStripMenuItem();
        this.menu_type = new ToolStripMenuItem();
        this.menu_menu = new ToolStripMenuItem();
        this.menu_remark = new ToolStripMenuItem();
        this.toolStripSeparator4 = new ToolStripSeparator();
        this.menu_exit = new ToolStripMenuItem();
        this.menu_cust = new ToolStripMenuItem();
        this.menu_custtype = new ToolStripMenuItem();
        this.menu_custinfo = new ToolStripMenuItem();
        this.menu_order = new ToolStripMenuItem();
        this.menu_inorder = new ToolStripMenuItem();
        this.menu_outorder = new ToolStripMenuItem();
        this.toolStripSeparator3 = new ToolStripSeparator();
        this.menu_cashline = new ToolStripMenuItem();
        this.menu_calls = new ToolStripMenuItem();
        this.toolStripSeparator6 = new ToolStripSeparator();
        this.menu_statistics = new ToolStripMenuItem();
        this.menu_admin = new ToolStripMenuItem();
        this.menu_device = new ToolStripMenuItem();
        this.menu_print = new ToolStripMenuItem();
        this.toolStripSeparator1 = new ToolStripSeparator();
        this.menu_initpage = new ToolStripMenuItem();
        this.menuTest = new ToolStripMenuItem();
        this.menu_help = new ToolStripMenuItem();
        this.menu_helpcont = new ToolStripMenuItem();
        this.menu_web = new ToolStripMenuItem();
        this.menu_advice = new ToolStripMenuItem();
        this.toolStripSeparator2 = new ToolStripSeparator();
        this.menu_about = new ToolStripMenuItem();
        this.statusStrip1 = new StatusStrip();
        this.statLblMsg = new ToolStripStatusLabel();
        this.statLblUser = new ToolStripStatusLabel();
        this.tabControl1 = new Taldaria.CustControls.KRBTabControl.KRBTabControl();
        this.panel2 = new Panel();
        this.pnlcall = new Panel();
        this.listBox1 = new ListBoxCall();
        this.lblcall = new Label();
        this.buttonBar1 = new ButtonBar(this.components);
        this.menuStrip1.SuspendLayout();
        this.statusStrip1.SuspendLayout();
        this.panel2.SuspendLayout();
        this.pnlcall.SuspendLayout();
        this.SuspendLayout();
        // 
        // menuStrip1
        // 
        this.menuStrip1.BackColor = Color.LightSteelBlue;
        this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.menu_base,
            this.menu_cust,
            this.menu_order,
            this.menu_admin,
            this.menu_help});
        this.menuStrip1.Location = new Point(0, 0);
        this.menuStrip1.Name = "menuStrip1";
        this.menuStrip1.RenderMode = ToolStripRenderMode.System;
        this.menuStrip1.Size = new Size(741, 24);
        this.menuStrip1.TabIndex = 0;
        this.menuStrip1.Text = "menuStrip1";
        // 
        // menu_base
        // 
        this.menu_base.DropDownItems.AddRange(new ToolStripItem[] {
            this.menu_unit,
            this.menu_type,
            this.menu_menu,
            this.menu_remark,
            this.toolStripSeparator4,
            this.menu_exit});
        this.menu_base.Name = "menu_base";
        this.menu_base.Size = new Size(65, 20);
        this.menu_base.Text = "基础信息";
        // 
        // menu_unit
        // 
        this.menu_unit.Name = "menu_unit";
        this.menu_unit.Size = new Size(118, 22);
        this.menu_unit.Text = "计量单位";
        this.menu_unit.Click += new EventHandler(this.menu_unit_Click);
        // 
        // menu_type
        // 
        this.menu_type.Name = "menu_type";
        this.menu_type.Size = new Size(118, 22);
        this.menu_type.Text = "菜品类别";
        this.menu_type.Click += new EventHandler(this.menu_food_type_click);
        // 
        // menu_menu
        // 
        this.menu_menu.Name = "menu_menu";
        this.menu_menu.Size = new Size(118, 22);
        this.menu_menu.Text = "菜品管理";
        this.menu_menu.Click += new EventHandler(this.menu_food_menu_Click);
        // 
        // menu_remark
        // 
        this.menu_remark.Name = "menu_remark";
        this.menu_remark.Size = new Size(118, 22);
        this.menu_remark.Text = "常用备注";
        this.menu_remark.Click += new EventHandler(this.menu_comm_rmk_click);
        // 
        // toolStripSeparator4
        // 
        this.toolStripSeparator4.Name = "toolStripSeparator4";
        this.toolStripSeparator4.Size = new Size(115, 6);
        // 
        // menu_exit
        // 
        this.menu_exit.Name = "menu_exit";
        this.menu_exit.Size = new Size(118, 22);
        this.menu_exit.Text = "退出";
        this.menu_exit.Click += new EventHandler(this.menu_exit_click);
        // 
        // menu_cust
        // 
        this.menu_cust.DropDownItems.AddRange(new ToolStripItem[] {
            this.menu_custtype,
            this.menu_custinfo});
        this.menu_cust.Name = "menu_cust";
        this.menu_cust.Size = new Size(65, 20);
        this.menu_cust.Text = "客户信息";
        // 
        // menu_custtype
        // 
        this.menu_custtype.BackColor = SystemColors.Control;
        this.menu_custtype.Name = "menu_custtype";
        this.menu_custtype.Size = new Size(118, 22);
        this.menu_custtype.Text = "客户分类";
        this.menu_custtype.Click += new EventHandler(this.menu_custtype_click);
        // 
        // menu_custinfo
        // 
        this.menu_custinfo.Name = "menu_custinfo";
        this.menu_custinfo.Size = new Size(118, 22);
        this.menu_custinfo.Text = "客户信息";
        this.menu_custinfo.Click += new EventHandler(this.menu_customer_click);
        // 
        // menu_order
        // 
        this.menu_order.DropDownItems.AddRange(new ToolStripItem[] {
            this.menu_inorder,
            this.menu_outorder,
            this.toolStripSeparator3,
            this.menu_cashline,
            this.menu_calls,
            this.toolStripSeparator6,
            this.menu_statistics});
        this.menu_order.Name = "menu_order";
        this.menu_order.Size = new Size(65, 20);
        this.menu_order.Text = "订单信息";
        // 
        // menu_inorder
        // 
        this.menu_inorder.Name = "menu_inorder";
        this.menu_inorder.Size = new Size(118, 22);
        this.menu_inorder.Text = "店内订单";
        this.menu_inorder.Click += new EventHandler(this.menu_inorder_click);
        // 
        // menu_outorder
        // 
        this.menu_outorder.Name = "menu_outorder";
        this.menu_outorder.Size = new Size(118, 22);
        this.menu_outorder.Text = "外卖订单";
        this.menu_outorder.Click += new EventHandler(this.menu_outorder_Click);
        // 
        // toolStripSeparator3
        // 
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new Size(115, 6);
        // 
        // menu_cashline
        // 
        this.menu_cashline.Name = "menu_cashline";
        this.menu_cashline.Size = new Size(118, 22);
        this.menu_cashline.Text = "收款明细";
        this.menu_cashline.Click += new EventHandler(this.menu_cash_click);
        // 
        // menu_calls
        // 
        this.menu_calls.Name = "menu_calls";
        this.menu_calls.Size = new Size(118, 22);
        this.menu_calls.Text = "来电记录";
        this.menu_calls.Click += new EventHandler(this.menu_calls_click);
        // 
        // toolStripSeparator6
        // 
        this.toolStripSeparator6.Name = "toolStripSeparator6";
        this.toolStripSeparator6.Size = new Size(115, 6);
        // 
        // menu_statistics
        // 
        this.menu_statistics.Name = "menu_statistics";
        this.menu_statistics.Size = new Size(118, 22);
        this.menu_statistics.Text = "统计分析";
        this.menu_statistics.Click += new EventHandler(this.menu_stat_click);
        // 
        // menu_admin
        // 
        this.menu_admin.DropDownItems.AddRange(new ToolStripItem[] {
            this.menu_device,
            this.menu_print,
            this.toolStripSeparator1,
            this.menu_initpage,
            this.menuTest});
        this.menu_admin.Name = "menu_admin";
        this.menu_admin.Size = new Size(65, 20);
        this.menu_admin.Text = "参数设置";
        // 
        // menu_device
        // 
        this.menu_device.Name = "menu_device";
        this.menu_device.Size = new Size(130, 22);
        this.menu_device.Text = "来电设备";
        this.menu_device.Click += new EventHandler(this.btn_devcfg_click);
        // 
        // menu_print
        // 
        this.menu_print.Name = "menu_print";
        this.menu_print.Size = new Size(130, 22);
        this.menu_print.Text = "打印设置";
        this.menu_print.Click += new EventHandler(this.menu_print_click);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new Size(127, 6);
        // 
        // menu_initpage
        // 
        this.menu_initpage.Name = "menu_initpage";
        this.menu_initpage.Size = new Size(130, 22);
        this.menu_initpage.Text = "显示初始页";
        this.menu_initpage.Click += new EventHandler(this.menu_initpage_Click);
        // 
        // menuTest
        // 
        this.menuTest.Name = "menuTest";
        this.menuTest.Size = new Size(130, 22);
        this.menuTest.Text = "测试";
        this.menuTest.Visible = false;
        this.menuTest.Click += new EventHandler(this.menu_test_click);
        // 
        // menu_help
        // 
        this.menu_help.DropDownItems.AddRange(new ToolStripItem[] {
            this.menu_helpcont,
            this.menu_web,
            this.menu_advice,
            this.toolStripSeparator2,
            this.menu_about});
        this.menu_help.Name = "menu_help";
        this.menu_help.Size = new Size(41, 20);
        this.menu_help.Text = "帮助";
        // 
        // menu_helpcont
        // 
        this.menu_helpcont.Name = "menu_helpcont";
        this.menu_helpcont.Size = new Size(152, 22);
        this.menu_helpcont.Text = "帮助主题";
        this.menu_helpcont.Click += new EventHandler(this.menu_helpcnt_click);
        // 
        // menu_web
        // 
        this.menu_web.Name = "menu_web";
        this.menu_web.Size = new Size(152, 22);
        this.menu_web.Text = "星辰主页";
        this.menu_web.Click += new EventHandler(this.menu_homepage_click);
        // 
        // menu_advice
        // 
        this.menu_advice.Name = "menu_advice";
        this.menu_advice.Size = new Size(152, 22);
        this.menu_advice.Text = "问题与建议";
        this.menu_advice.Click += new EventHandler(this.menu_advice_click);
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new Size(149, 6);
        // 
        // menu_about
        // 
        this.menu_about.Name = "menu_about";
        this.menu_about.Size = new Size(152, 22);
        this.menu_about.Text = "关于";
        this.menu_about.Click += new EventHandler(this.menu_about_click);
        // 
        // statusStrip1
        // 
        this.statusStrip1.BackColor = Color.LightSteelBlue;
        this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.statLblMsg,
            this.statLblUser});
        this.statusStrip1.Location = new Point(0, 428);
        this.statusStrip1.Name = "statusStrip1";
        this.statusStrip1.Size = new Size(741, 22);
        this.statusStrip1.TabIndex = 1;
        // 
        // statLblMsg
        // 
        this.statLblMsg.Name = "statLblMsg";
        this.statLblMsg.Size = new Size(685, 17);
        this.statLblMsg.Spring = true;
        this.statLblMsg.Text = "消息";
        this.statLblMsg.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // statLblUser
        // 
        this.statLblUser.Name = "statLblUser";
        this.statLblUser.RightToLeft = RightToLeft.No;
        this.statLblUser.Size = new Size(41, 17);
        this.statLblUser.Text = "用户名";
        // 
        // tabControl1
        // 
        this.tabControl1.AllowDrop = true;
        this.tabControl1.Dock = DockStyle.Fill;
        this.tabControl1.ItemSize = new Size(73, 28);
        this.tabControl1.Location = new Point(140, 24);
        this.tabControl1.Name = "tabControl1";
        this.tabControl1.Size = new Size(601, 404);
        this.tabControl1.TabIndex = 0;
        this.tabControl1.ControlRemoved += new ControlEventHandler(this.page_remove);
        // 
        // panel2
        // 
        this.panel2.Controls.Add(this.pnlcall);
        this.panel2.Controls.Add(this.buttonBar1);
        this.panel2.Dock = DockStyle.Left;
        this.panel2.Location = new Point(0, 24);
        this.panel2.Name = "panel2";
        this.panel2.Size = new Size(140, 404);
        this.panel2.TabIndex = 16;
        // 
        // pnlcall
        // 
        this.pnlcall.BorderStyle = BorderStyle.FixedSingle;
        this.pnlcall.Controls.Add(this.listBox1);
        this.pnlcall.Controls.Add(this.lblcall);
        this.pnlcall.Dock = DockStyle.Fill;
        this.pnlcall.Location = new Point(0, 126);
        this.pnlcall.Name = "pnlcall";
        this.pnlcall.Size = new Size(140, 278);
        this.pnlcall.TabIndex = 0;
        // 
        // listBox1
        // 
        this.listBox1.BackColor1 = Color.White;
        this.listBox1.BackColor2 = Color.PapayaWhip;
        this.listBox1.BackColorSel = Color.LightSteelBlue;
        this.listBox1.Dock = DockStyle.Fill;
        this.listBox1.DrawMode = DrawMode.OwnerDrawFixed;
        this.listBox1.Font = new Font("Arial", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        this.listBox1.ForeColor1 = Color.Black;
        this.listBox1.ForeColor2 = Color.Black;
        this.listBox1.ForeColorSel = Color.Black;
        this.listBox1.ItemHeight = 20;
        this.listBox1.Location = new Point(0, 23);
        this.listBox1.Name = "listBox1";
        this.listBox1.Size = new Size(138, 253);
        this.listBox1.TabIndex = 0;
        this.listBox1.DoubleClick += new EventHandler(this.hist_dbl_click);
        // 
        // lblcall
        // 
        this.lblcall.BackColor = Color.NavajoWhite;
        this.lblcall.Dock = DockStyle.Top;
        this.lblcall.Location = new Point(0, 0);
        this.lblcall.Name = "lblcall";
        this.lblcall.Size = new Size(138, 23);
        this.lblcall.TabIndex = 1;
        this.lblcall.Text = "历史来电";
        this.lblcall.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // buttonBar1
        // 
        this.buttonBar1.AutoScroll = true;
        this.buttonBar1.AutoScrollMinSize = new Size(0, 121);
        this.buttonBar1.BackColor = Color.Transparent;
        this.buttonBar1.ButtonWidth = 140;
        this.buttonBar1.Dock = DockStyle.Top;
        barItem1.Caption = "客户信息";
        barItem1.ImageAlignment = ItemImageAlignment.Top;
        barItem1.Selected = true;
        barItem1.Tag = "customer";
        barItem1.ToolTipText = "客户信息";
        barItem2.Caption = "店内订单";
        barItem2.ImageAlignment = ItemImageAlignment.Top;
        barItem2.Tag = "in_order";
        barItem2.ToolTipText = "店内订单";
        barItem3.Caption = "外卖订单";
        barItem3.ImageAlignment = ItemImageAlignment.Top;
        barItem3.Tag = "out_order";
        barItem3.ToolTipText = "外卖订单";
        barItem4.Caption = "统计分析";
        barItem4.ImageAlignment = ItemImageAlignment.Top;
        barItem4.Tag = "statistic";
        barItem4.ToolTipText = "统计分析";
        this.buttonBar1.Items.AddRange(new BarItem[] {
            barItem1,
            barItem2,
            barItem3,
            barItem4});
        this.buttonBar1.Location = new Point(0, 0);
        this.buttonBar1.Name = "buttonBar1";
        this.buttonBar1.Padding = new Padding(3);
        this.buttonBar1.Size = new Size(140, 126);
        this.buttonBar1.TabIndex = 1;
        this.buttonBar1.ThemeProperty.ColorScheme = ColorScheme.Blue;
        this.buttonBar1.ItemClick += new GenericClickEventHandler<BarItem>(this.btnbar_item_click);
        // 
        // FormMain
        // 
        this.AutoScaleDimensions = new SizeF(6F, 12F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(741, 450);
        this.Controls.Add(this.tabControl1);
        this.Controls.Add(this.panel2);
        this.Controls.Add(this.menuStrip1);
        this.Controls.Add(this.statusStrip1);
        this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
        this.IsMdiContainer = true;
        this.MainMenuStrip = this.menuStrip1;
        this.Name = "FormMain";
        this.Text = "星辰来电外卖管理软件";
        this.WindowState = FormWindowState.Maximized;
        this.FormClosed += new FormClosedEventHandler(this.Form1_FormClosed);
        this.Load += new EventHandler(this.Form1_Load);
        this.menuStrip1.ResumeLayout(false);
        this.menuStrip1.PerformLayout();
        this.statusStrip1.ResumeLayout(false);
        this.statusStrip1.PerformLayout();
        this.panel2.ResumeLayout(false);
        this.pnlcall.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private MenuStrip menuStrip1;
    private StatusStrip statusStrip1;
    private ToolStripMenuItem menu_base;
    private ToolStripMenuItem menu_cust;
    private ToolStripMenuItem menu_order;
    private ToolStripMenuItem menu_admin;
    private ToolStripMenuItem menu_custtype;
    private ToolStripMenuItem menu_custinfo;
    private ToolStripMenuItem menu_outorder;
    private ToolStripMenuItem menu_help;
    private ToolStripMenuItem menu_menu;
    private ToolStripMenuItem menu_remark;
    private ToolStripMenuItem menu_inorder;
    private ToolStripMenuItem menu_statistics;
    private ToolStripMenuItem menu_device;
    private ToolStripMenuItem menu_helpcont;
    private ToolStripMenuItem menu_web;
    private ToolStripMenuItem menu_about;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripMenuItem menu_exit;
    private ToolStripSeparator toolStripSeparator2;
    private Taldaria.CustControls.KRBTabControl.KRBTabControl tabControl1;
    private Panel panel2;
    private ButtonBar buttonBar1;
    private ListBoxCall listBox1;
    private ToolStripMenuItem menu_type;
    private ToolStripMenuItem menu_unit;
    private Panel pnlcall;
    private Label lblcall;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem menu_cashline;
    private ToolStripSeparator toolStripSeparator6;
    private ToolStripMenuItem menu_advice;
    private ToolStripMenuItem menu_print;
    private ToolStripMenuItem menu_calls;
    private ToolStripMenuItem menuTest;
    private ToolStripStatusLabel statLblUser;
    private ToolStripStatusLabel statLblMsg;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem menu_initpage;
}
}
