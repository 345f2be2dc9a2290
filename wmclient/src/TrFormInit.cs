/*
 * Builds the setup page of the main window: six buttons hand their clicks to the matching menu
 * handlers on FormMain, and a checkbox saves whether the page should show again. ShowForm creates,
 * places and wires every control, so nothing on the page exists until it runs. The checkbox writes
 * the "init.show" setting through ClientConfig.DEFAULT as "false" when ticked and "true" when not.
 * The buttons need MainForm to be a FormMain, because each handler casts it before calling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Taldaria.Misc;
using Taldaria.CustControls;
using Taldaria.Comm;
using Taldaria.Client;

namespace wmclient
{
    public class TrFormInit : TrFormBase
    {
        private GroupBox _groupInit;
        private PictureBox _picStream;

        private Button _btnUnit;
        private Button _btnFoodType;
        private Button _btnMenu;
        private Button _btnRemark;
        private Button _btnCustType;
        private Button _btnPrtSetup;
        private CheckBox _chkNoNext;


        /// <summary>
        /// TranName gives the page its title; the controls are built later by ShowForm.
        /// </summary>
        public TrFormInit():base()
        {
            TranName = "初始化";
        }

        public override void ShowForm()
        {
            TextLayout layout = new TextLayout(14, 24, 2);

            //init gb
            _groupInit = new GroupBox();
            _groupInit.Text = "初始化设置";

            //pic
            _picStream = new PictureBox();
            _picStream.Image = Properties.Resources.stream;

            //buttons
            _btnUnit = new Button();
            _btnUnit.Text = "1、计量单位";

            _btnFoodType = new Button();
            _btnFoodType.Text = "2、菜品类型";

            _btnMenu = new Button();
            _btnMenu.Text = "3、菜品信息";

            _btnRemark = new Button();
            _btnRemark.Text = "4、常用备注";

            _btnCustType = new Button();
            _btnCustType.Text = "5、客户类别";

            _btnPrtSetup = new Button();
            _btnPrtSetup.Text = "6、打印设置";
            
            _chkNoNext = new CheckBox();
            _chkNoNext.Text = "下次不显示本页面";

            // The checkbox is ticked only when the stored value is exactly "false"; any other
            // value leaves it clear.
            _chkNoNext.Checked = ClientConfig.DEFAULT.getConfig("init.show").Equals("false");

            layout.LayoutCtrl(_chkNoNext, 4, 17, 8);            
            layout.LayoutCtrl(_groupInit, 1,2,32,8);

            layout.LayoutCtrl(_btnUnit, 2, 4,10);
            layout.LayoutCtrl(_btnFoodType, 3, 4,10);
            layout.LayoutCtrl(_btnMenu, 4, 4,10);
            layout.LayoutCtrl(_btnRemark, 5, 4,10);
            layout.LayoutCtrl(_btnCustType, 6, 4,10);
            layout.LayoutCtrl(_btnPrtSetup, 7, 4,10);

            layout.LayoutCtrl(_picStream, 10,2, 35,15);

            AutoScroll = true;

            // In WinForms, controls added earlier sit higher in the z-order, so the buttons and
            // checkbox are added before the group box and picture and are drawn above them.
            Controls.Add(_chkNoNext);
            Controls.Add(_btnUnit);
            Controls.Add(_btnFoodType);
            Controls.Add(_btnMenu);
            Controls.Add(_btnRemark);
            Controls.Add(_btnCustType);
            Controls.Add(_btnPrtSetup);
            Controls.Add(_groupInit);
            Controls.Add(_picStream);


            //evt handler
            _btnUnit.Click += new EventHandler(_btnUnit_Click);
            _btnFoodType.Click += new EventHandler(_btnFoodType_Click);
            _btnMenu.Click += new EventHandler(_btnMenu_Click);
            _btnRemark.Click += new EventHandler(_btnRemark_Click);
            _btnCustType.Click += new EventHandler(_btnCustType_Click);
            _btnPrtSetup.Click += new EventHandler(_btnPrtSetup_Click);

            // The handler is attached after Checked is set at load, so loading the stored value
            // does not write it back to the config.
            _chkNoNext.CheckedChanged += new EventHandler(_chkNoNext_CheckedChanged);
        }

        /// <summary>
        /// Each click handler passes its own sender and arguments to FormMain, so the page and the
        /// menu open the same screen. If MainForm is not a FormMain, the cast throws.
        /// </summary>
        private void _btnCustType_Click(object sender, EventArgs e)
        {
            ((FormMain)MainForm).menu_custtype_click(sender, e);
        }


        /// <summary>
        /// This saves the setting on each change, without waiting for the page to close.
        /// </summary>
        private void _chkNoNext_CheckedChanged(object sender, EventArgs e)
        {
            ClientConfig.DEFAULT.setConfig("init.show", _chkNoNext.Checked ? "false" : "true");
        }

        /// <summary>
        /// The page handles no commands; it responds only to its own controls.
        /// </summary>
        public override void ProcCommand(TrCommand cmd)
        {
        }

        private void _btnPrtSetup_Click(object sender, EventArgs e)
        {
            ((FormMain)MainForm).menu_print_click(sender, e);
        }

        private void _btnRemark_Click(object sender, EventArgs e)
        {
            ((FormMain)MainForm).menu_comm_rmk_click(sender, e);
        }

        private void _btnMenu_Click(object sender, EventArgs e)
        {
            ((FormMain)MainForm).menu_food_menu_Click(sender, e);
        }

        private void _btnFoodType_Click(object sender, EventArgs e)
        {
            ((FormMain)MainForm).menu_food_type_click(sender, e);
        }

        private void _btnUnit_Click(object sender, EventArgs e)
        {
            ((FormMain)MainForm).menu_unit_Click(sender, e);
        }

    }
}
