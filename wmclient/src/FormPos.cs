/*
 * A payment dialog whose decimal amt properties read and write its text boxes: zero is shown as
 * empty text, and text that is empty or will not parse reads back as zero. Typing in edtZKL or
 * edtZK recomputes the other one, then sets amtSS to amtYS minus amtZK, then sets amtZL through
 * edtSK_TextChanged. The susp setters detach the partner handler during that write so the two
 * handlers do not trigger each other. A caller runs Init, sets amtYS, amtBDZ and amtSS, shows the
 * dialog and then reads ReturnCode. saveLog and invalidLog send a cash_line row as an "insert" or
 * "invalid" transaction.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing.Printing;
using Taldaria.Comm;
using Taldaria.Client;

namespace wmclient
{
    public partial class FormPos : Form
    {
        public FormPos()
        {
            InitializeComponent();
        }
        #region 成员
        /// <summary>
        /// Null until Init, which makes it empty. The buttons set it to "ok", "okprint" or
        /// "cancel". It stays empty if the dialog is closed any other way, such as from the title
        /// bar.
        /// </summary>
        protected String _rtnCode;
        public String ReturnCode
        {
            get { return _rtnCode; }
        }
        #endregion

        #region 触发控制参数
        /// <summary>
        /// Setting true unhooks edtZK_TextChanged and false hooks it back. Writes must come in
        /// true/false pairs, because two false writes in a row would attach the handler twice.
        /// </summary>
        private bool suspZK
        {
            set
            {
                if (value)
                    this.edtZK.TextChanged -= edtZK_TextChanged;
                else
                    this.edtZK.TextChanged += edtZK_TextChanged;
            }
        }

        private bool suspZKL
        {
            set
            {
                if (value)
                    this.edtZKL.TextChanged -= edtZKL_TextChanged;
                else
                    this.edtZKL.TextChanged += edtZKL_TextChanged;
            }
        }
        #endregion

        #region 参数
        /// <summary>
        /// A half-typed entry such as "-" is rejected by decimal.Parse, which uses the current
        /// culture, so it counts as 0 instead of raising an error while the user types.
        /// </summary>
        private decimal myDecParse( String val )
        {
            try
            {
                if (val.Length == 0)
                {
                    return 0;
                }
                return decimal.Parse(val);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// decimal.Equals treats 0.00 as equal to 0m, so any zero value clears the box.
        /// </summary>
        private String format( decimal value )
        {
            if (value.Equals(0m))
            {
                return String.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// Every amt property follows this pattern. Setting edtSK, edtZKL or edtZK this way also
        /// fires that box's TextChanged handler, unless the handler is suspended.
        /// </summary>
        public decimal amtYS
        {
            get
            {
                return this.myDecParse(edtYS.Text);
            }
            set
            {
                this.edtYS.Text = format(value);
            }
        }

        public decimal amtSS
        {
            get
            {
                return this.myDecParse(edtSS.Text);
            }
            set
            {
                this.edtSS.Text = format(value);
            }
        }

        public decimal amtSK
        {
            get
            {
                return this.myDecParse(edtSK.Text);
            }
            set
            {
                this.edtSK.Text = format(value);
            }
        }

        public decimal amtZL
        {
            get
            {
                return this.myDecParse(edtZL.Text);
            }
            set
            {
                this.edtZL.Text = format(value);
            }
        }

        public decimal amtZKL
        {
            get
            {
                return this.myDecParse(edtZKL.Text);
            }
            set
            {
                this.edtZKL.Text = format(value);
            }
        }

        public decimal amtZK
        {
            get
            {
                return this.myDecParse(edtZK.Text);
            }
            set
            {
                this.edtZK.Text = format(value);
            }
        }
        public decimal amtBDZ
        {
            get
            {
                return this.myDecParse(edtBDZ.Text);
            }
            set
            {
                this.edtBDZ.Text = format(value);
            }
        }
        #endregion

        #region 成员函数
        /// <summary>
        /// Must run before each showing so that amounts and the return code from an earlier use do
        /// not carry over. Handlers fired by clearing the boxes only write zeros, so every box ends
        /// up empty.
        /// </summary>
        public void Init()
        {
            _rtnCode = String.Empty;
            this.edtBDZ.Text = String.Empty;
            this.edtSK.Text = String.Empty;
            this.edtSS.Text = String.Empty;
            this.edtYS.Text = String.Empty;
            this.edtZK.Text = String.Empty;
            this.edtZKL.Text = String.Empty;
            this.edtZL.Text = String.Empty;
        }

        /// <summary>
        /// Equal amounts pass. For example, amtSS 95 with amtSK 95 or 100 passes, and amtSK 90
        /// shows the message and keeps the dialog open.
        /// </summary>
        private bool checkValue()
        {
            if (this.amtSK < this.amtSS)
            {
                MessageBox.Show("收款金额不足");
                return false;
            }
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!checkValue())
            {
                return;
            }
            this._rtnCode = "ok";
            this.Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            this._rtnCode = "cancel";
            this.Close();
        }

        private void btnSetup_Click(object sender, EventArgs e)
        {
            // Opens the same print-format setup, keyed by "in_order", that
            // TrFormOrderIn.procCustom opens.
            FormPrtFormat.PrtSetup("in_order");
        }

        private void btnOkPrt_Click(object sender, EventArgs e)
        {
            if (!checkValue())
            {
                return;
            }
            this._rtnCode = "okprint";
            this.Close();
        }
        #endregion
        /// <summary>
        /// Also called directly with null EventArgs after amtSS changes. Example: amtSK 100 and
        /// amtSS 87.5 give amtZL 12.5. A short payment shows empty change rather than a negative
        /// number.
        /// </summary>
        private void edtSK_TextChanged(object sender, EventArgs e)
        {
            if (this.amtSK < this.amtSS)
            {
                this.amtZL = 0;
                return;
            }
            this.amtZL = this.amtSK - this.amtSS;
        }

        /// <summary>
        /// An out-of-range rate clears edtZKL. That re-enters this handler with 0, which resets
        /// amtZK to 0 and amtSS back to amtYS.
        /// </summary>
        private void edtZKL_TextChanged(object sender, EventArgs e)
        {
            if (this.amtZKL < 0 || this.amtZKL > 100)
            {
                this.amtZKL = 0;
                return;
            }
            // Without the suspension, writing edtZK would run edtZK_TextChanged. That handler
            // derives the rate from amtYS alone and would overwrite the rate just typed.
            suspZK = true;
            // The rate applies only to amtYS minus amtBDZ. Example: amtYS 120, amtBDZ 20 and a
            // rate of 10 give amtZK = round(100 × 10 / 100, 2) = 10.00 and amtSS 110.
            this.amtZK = decimal.Round( (amtYS - amtBDZ) * this.amtZKL / 100, 2 );
            suspZK = false;
            this.amtSS = amtYS - amtZK;
            edtSK_TextChanged(this, null);
        }

        /// <summary>
        /// A discount above amtYS clears edtZK. That re-enters this handler with 0, so amtZKL
        /// becomes 0 and amtSS becomes amtYS.
        /// </summary>
        private void edtZK_TextChanged(object sender, EventArgs e)
        {
            if (this.amtZK > this.amtYS)
            {
                this.amtZK = 0;
                return;
            }
            suspZKL = true;
            // Guards against dividing by zero when amtYS is 0. Example: amtZK 10 and amtYS 120
            // give 8.33.
            this.amtZKL = this.amtYS == 0 ? 0 : decimal.Round(this.amtZK * 100 / this.amtYS, 2);
            suspZKL = false;
            this.amtSS = amtYS - amtZK;
            edtSK_TextChanged(this, null);
        }

        /// <summary>
        /// Reads the amounts from the text boxes, so it must run before Init clears them. amtZKL
        /// and amtBDZ are not stored in the row.
        /// </summary>
        public void saveLog( String type, String code )
        {
            DataTable cash = ModelCashe.DEFAULT.newTable("cash_line");
            DataRow row = cash.NewRow();
            DataFuns.InitDataRow(row);
            row["amt_ys"] = this.amtYS;
            row["amt_ss"] = this.amtSS;
            row["amt_sk"] = this.amtSK;
            row["amt_zk"] = this.amtZK;
            row["amt_zl"] = this.amtZL;
            row["bill_type"] = type;
            row["bill_code"] = code;
            cash.Rows.Add(row);
            TrPackage pg = new TrPackage("cash_line", "insert");
            pg.TranDataSet.Tables.Add(cash);
            ClientCtx.DEFAULT.CliComm.callTran(pg);
        }

        /// <summary>
        /// Reads no amounts. The row carries only the bill type and code.
        /// </summary>
        public void invalidLog(String type, String code)
        {
            DataTable cash = ModelCashe.DEFAULT.newTable("cash_line");
            DataRow row = cash.NewRow();
            DataFuns.InitDataRow(row);
            row["bill_type"] = type;
            row["bill_code"] = code;
            cash.Rows.Add(row);
            TrPackage pg = new TrPackage("cash_line", "invalid");
            pg.TranDataSet.Tables.Add(cash);
            ClientCtx.DEFAULT.CliComm.callTran(pg);
        }
    }
}
