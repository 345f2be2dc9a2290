using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;

namespace wmclient
{
    /// <summary>
    /// Edits a transaction's receipt formats (print_format rows "tran.xxx") on the server: pick a
    /// format, change its text, save it back through tran/upd_prtfmt.
    /// </summary>
    public class FormPrtFormat : Form
    {
        private string _tran;
        private DataTable _tbFmt;
        private ComboBox _cbName;
        private TextBox _edtCont;
        private int _curIdx = -1;

        public FormPrtFormat()
        {
            Panel pnlTop = new Panel();
            pnlTop.Dock = DockStyle.Top;
            pnlTop.Height = 36;
            Label lblName = new Label();
            lblName.Text = "格式名称";
            lblName.TextAlign = ContentAlignment.MiddleLeft;
            lblName.SetBounds(8, 8, 70, 22);
            _cbName = new ComboBox();
            _cbName.DropDownStyle = ComboBoxStyle.DropDownList;
            _cbName.SetBounds(80, 8, 240, 22);
            _cbName.SelectedIndexChanged += new EventHandler(cbName_Changed);
            pnlTop.Controls.Add(lblName);
            pnlTop.Controls.Add(_cbName);

            _edtCont = new TextBox();
            _edtCont.Multiline = true;
            _edtCont.ScrollBars = ScrollBars.Both;
            _edtCont.WordWrap = false;
            _edtCont.AcceptsReturn = true;
            _edtCont.Font = new Font(FontFamily.GenericMonospace, 11);
            _edtCont.Dock = DockStyle.Fill;

            FlowLayoutPanel pnlBtn = new FlowLayoutPanel();
            pnlBtn.Dock = DockStyle.Bottom;
            pnlBtn.Height = 40;
            pnlBtn.FlowDirection = FlowDirection.RightToLeft;
            Button btnClose = new Button();
            btnClose.Text = "关闭";
            btnClose.Click += delegate { this.Close(); };
            Button btnSave = new Button();
            btnSave.Text = "保存";
            btnSave.Click += new EventHandler(btnSave_Click);
            pnlBtn.Controls.Add(btnClose);
            pnlBtn.Controls.Add(btnSave);

            this.Controls.Add(_edtCont);
            this.Controls.Add(pnlTop);
            this.Controls.Add(pnlBtn);
            this.Text = "打印格式";
            this.Size = new Size(640, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Loads the formats of tran; with none on the server yet, offers a new "tran.fmt".
        /// </summary>
        public void Init(string tran)
        {
            _tran = tran;
            TrPackage rsp = ClientCtx.DEFAULT.CliComm.callTran(new TrPackage(tran, CommConst.FUN_GETPRTFMT));
            DataTable tb = rsp.TranDataSet.Tables[CommConst.TB_PRTFMT];
            setTable(tb != null ? tb : TableStruct.DEFAULT.newTable(CommConst.TB_PRTFMT));
            if (_tbFmt.Rows.Count == 0)
            {
                _tbFmt.Rows.Add(tran + ".fmt", "[head]\n[body]\n[tail]\n");
                setTable(_tbFmt);
            }
        }

        private void setTable(DataTable tb)
        {
            _tbFmt = tb;
            _curIdx = -1;
            _cbName.Items.Clear();
            foreach (DataRow row in tb.Rows)
            {
                _cbName.Items.Add(row[CommConst.FMT_NAME]);
            }
            if (_cbName.Items.Count > 0)
                _cbName.SelectedIndex = 0;
        }

        /// <summary>
        /// The text being edited, in the format's own line ends ("\n").
        /// </summary>
        public string FmtText
        {
            get { return _edtCont.Text.Replace("\r\n", "\n"); }
            set { _edtCont.Text = value.Replace("\r\n", "\n").Replace("\n", "\r\n"); }
        }

        private void storeText()
        {
            if (_curIdx < 0)
                return;
            DataRow row = _tbFmt.Rows[_curIdx];
            if (!FmtText.Equals(row[CommConst.FMT_CONT]))
                row[CommConst.FMT_CONT] = FmtText;
        }

        private void cbName_Changed(object sender, EventArgs e)
        {
            storeText();
            _curIdx = _cbName.SelectedIndex;
            FmtText = _curIdx < 0 ? "" : (string)_tbFmt.Rows[_curIdx][CommConst.FMT_CONT];
        }

        /// <summary>
        /// Sends every format of the list through tran/upd_prtfmt and shows the server's copy.
        /// </summary>
        public void saveFmt()
        {
            storeText();
            int idx = _curIdx;
            TrPackage pg = new TrPackage(_tran, CommConst.FUN_UPDPRTFMT);
            pg.TranDataSet.Tables.Add(_tbFmt.Copy());
            TrPackage rsp = ClientCtx.DEFAULT.CliComm.callTran(pg);
            setTable(rsp.TranDataSet.Tables[CommConst.TB_PRTFMT]);
            if (idx < _cbName.Items.Count)
                _cbName.SelectedIndex = idx;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                saveFmt();
                MessageBox.Show("打印格式已保存", "提示");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "出错");
            }
        }

        public static void PrtSetup(string tran)
        {
            FormPrtFormat f = new FormPrtFormat();
            f.Init(tran);
            f.ShowDialog();
            f.Dispose();
        }
    }
}
