using System;
using System.Windows.Forms;
using JulMar.Atapi;
using Taldaria.CustControls;
using Taldaria.Device;
using Taldaria.Misc;

namespace wmclient
{
    /// <summary>
    /// Call device setup: chooses and binds the caller-ID line (unbinding the others) and the dialing
    /// location, and saves them to the settings, so the next start uses the same line.
    /// </summary>
    public class FormDevCfg : Form
    {
        private ComboBox _comboDev;
        private ComboBox _comboLoc;
        private Label _lblState;

        public FormDevCfg()
        {
            Text = "来电设备";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            TextLayout layout = new TextLayout(12, 24, 4);
            Label lblDev = OrderOutForm.crtLable1("来电设备");
            Label lblLoc = OrderOutForm.crtLable1("拨号位置");
            _comboDev = new ComboBox();
            _comboDev.DropDownStyle = ComboBoxStyle.DropDownList;
            _comboLoc = new ComboBox();
            _comboLoc.DropDownStyle = ComboBoxStyle.DropDownList;
            _lblState = new Label();

            Button btnOk = new Button();
            btnOk.Text = "确定";
            btnOk.Click += new EventHandler(procOk);
            Button btnCancel = new Button();
            btnCancel.Text = "取消";
            btnCancel.DialogResult = DialogResult.Cancel;

            layout.LayoutCtrl(lblDev, 0, 1, 6);
            layout.LayoutCtrl(_comboDev, 0, 7, 20);
            layout.LayoutCtrl(_lblState, 1, 7, 20);
            layout.LayoutCtrl(lblLoc, 2, 1, 6);
            layout.LayoutCtrl(_comboLoc, 2, 7, 20);
            layout.LayoutCtrl(btnOk, 4, 7, 9);
            layout.LayoutCtrl(btnCancel, 4, 18, 9);
            Controls.AddRange(new Control[] { lblDev, _comboDev, _lblState, lblLoc, _comboLoc,
                btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(29 * 12, layout.calcHeight(5) + 4);

            CallDevMng mng = CallDevMng.DEFAULT;
            string devName = ClientConfig.DEFAULT.getConfig("device.name");
            foreach (CallDev dev in mng.Devices)
            {
                _comboDev.Items.Add(dev.Name);
                if (dev.Bound || (_comboDev.SelectedIndex < 0 && dev.Name.Equals(devName)))
                {
                    _comboDev.SelectedIndex = _comboDev.Items.Count - 1;
                }
            }
            if (_comboDev.SelectedIndex < 0 && _comboDev.Items.Count > 0)
            {
                _comboDev.SelectedIndex = 0;
            }
            _comboDev.SelectedIndexChanged += new EventHandler(devChange);
            devChange(null, null);

            string locName = ClientConfig.DEFAULT.getConfig("device.location");
            foreach (CallingLocation loc in mng.TapiManager.LocationInformation.CallingLocations)
            {
                _comboLoc.Items.Add(loc.Name);
                if (loc.Name.Equals(locName))
                {
                    _comboLoc.SelectedIndex = _comboLoc.Items.Count - 1;
                }
            }
            if (_comboLoc.SelectedIndex < 0 && _comboLoc.Items.Count > 0)
            {
                _comboLoc.SelectedIndex = 0;
            }
        }

        private void devChange(object sender, EventArgs e)
        {
            CallDev dev = CallDevMng.DEFAULT.getDevice((string)_comboDev.SelectedItem ?? String.Empty);
            _lblState.Text = dev == null ? "没有可用的来电设备" : (dev.Bound ? "已绑定" : "未绑定");
        }

        private void procOk(object sender, EventArgs e)
        {
            try
            {
                Exp.assertTrue(_comboDev.SelectedItem != null, "请选择来电设备");
                BindDevice((string)_comboDev.SelectedItem, (string)_comboLoc.SelectedItem);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "出错");
                devChange(null, null);
            }
        }

        /// <summary>
        /// Binds the named line (unbinding the others), sets the dialing location and saves both.
        /// </summary>
        public static CallDev BindDevice(string devName, string location)
        {
            CallDevMng mng = CallDevMng.DEFAULT;
            CallDev dev = mng.getDevice(devName);
            Exp.assertNotNull(dev, String.Format("来电设备[{0}]不存在", devName));
            foreach (CallDev other in mng.BoundDevs)
            {
                if (other != dev)
                {
                    other.Bound = false;
                }
            }
            dev.Bound = true;
            mng.CurrCallingLoc = location;
            ClientConfig.DEFAULT.setConfig("device.name", devName);
            ClientConfig.DEFAULT.setConfig("device.location", location ?? String.Empty);
            ClientConfig.DEFAULT.Save();
            return dev;
        }
    }
}
