/*
 * Edits which printer the client prints through: a pair of radio buttons picks either a character
 * printer, written through the port path in the text box, or a system printer chosen from the
 * installed list. The constructor lays out the controls, fills the printer list and loads the
 * current printer.type, printer.port and printer.name settings. btnOk_Click checks that the chosen
 * kind has its port or printer, writes all three settings back, saves them and closes with OK.
 * WarnAndOpen shows the dialog modally after a warning.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using Taldaria.CustControls;

namespace wmclient
{
    /// <summary>
    /// Printer setup: a character printer written through a port (a path here), or a system
    /// printer drawn on through GraphPrint. Saved to the client settings printer.type, printer.port
    /// and printer.name.
    /// </summary>
    public class FormPrtSetup : Form
    {
        private RadioButton _rbChar;
        private RadioButton _rbGraph;
        private TextBox _edtPort;
        private ComboBox _cbPrinter;

        public FormPrtSetup()
        {
            TextLayout layout = new TextLayout(12, 24, 6);

            _rbChar = new RadioButton();
            _rbChar.Text = "字符打印机";
            _rbGraph = new RadioButton();
            _rbGraph.Text = "图形打印机";

            Label lblPort = new Label();
            lblPort.Text = "端口";
            _edtPort = new TextBox();

            Label lblPrinter = new Label();
            lblPrinter.Text = "打印机";
            _cbPrinter = new ComboBox();
            _cbPrinter.DropDownStyle = ComboBoxStyle.DropDownList;
            // The list holds only the printers installed when the dialog opens.
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                _cbPrinter.Items.Add(name);
            }

            Button btnOk = new Button();
            btnOk.Text = "确定";
            btnOk.Click += new EventHandler(btnOk_Click);
            Button btnCancel = new Button();
            btnCancel.Text = "取消";
            // Cancel closes without writing any setting, and DialogResult stays at its default.
            btnCancel.Click += delegate { this.Close(); };

            layout.LayoutCtrl(_rbChar, 0, 1, 12);
            layout.LayoutCtrl(lblPort, 1, 3, 5);
            layout.LayoutCtrl(_edtPort, 1, 8, 20);
            layout.LayoutCtrl(_rbGraph, 2, 1, 12);
            layout.LayoutCtrl(lblPrinter, 3, 3, 5);
            layout.LayoutCtrl(_cbPrinter, 3, 8, 20);
            layout.LayoutCtrl(btnOk, 5, 8, 7);
            layout.LayoutCtrl(btnCancel, 5, 17, 7);
            this.Controls.AddRange(new Control[] { _rbChar, lblPort, _edtPort, _rbGraph, lblPrinter,
                _cbPrinter, btnOk, btnCancel });

            string type = ClientConfig.DEFAULT.getPrtType();
            // A stored type other than char or graph leaves both buttons unchecked. Neither check
            // in btnOk_Click then applies, and OK saves an empty type.
            _rbChar.Checked = type == "char";
            _rbGraph.Checked = type == "graph";
            _edtPort.Text = ClientConfig.DEFAULT.getConfig("printer.port");
            // A name that is not in the installed list leaves nothing selected, so choosing graph
            // asks for a printer again.
            _cbPrinter.SelectedItem = ClientConfig.DEFAULT.getConfig("printer.name");

            this.Text = "打印设置";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new System.Drawing.Size(30 * 12, layout.calcHeight(6) + 6);
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Only the chosen kind must be complete. The port or printer of the other kind is
            // saved as it stands.
            if (_rbChar.Checked && _edtPort.Text.Trim().Length == 0)
            {
                MessageBox.Show("请输入打印端口");
                return;
            }
            if (_rbGraph.Checked && _cbPrinter.SelectedItem == null)
            {
                MessageBox.Show("请选择打印机");
                return;
            }
            ClientConfig.DEFAULT.setConfig("printer.type", _rbChar.Checked ? "char" : _rbGraph.Checked ? "graph" : "");
            ClientConfig.DEFAULT.setConfig("printer.port", _edtPort.Text.Trim());
            // The port is saved trimmed. printer.name is saved empty when no printer is selected.
            ClientConfig.DEFAULT.setConfig("printer.name", _cbPrinter.SelectedItem == null ? "" : (string)_cbPrinter.SelectedItem);
            ClientConfig.DEFAULT.Save();
            // OK lets a caller tell a saved setup from a cancelled one.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Called when printing finds no printer type set: says so and opens the setup.
        /// </summary>
        public static void WarnAndOpen()
        {
            MessageBox.Show("尚未设置打印机，请先进行打印设置", "提示");
            FormPrtSetup f = new FormPrtSetup();
            f.ShowDialog();
            // ShowDialog does not dispose the form when it closes, so it is disposed here once the
            // dialog returns.
            f.Dispose();
        }
    }
}
