namespace wmclient
{
    partial class FormPos
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPos));
            this.label1 = new System.Windows.Forms.Label();
            this.edtYS = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.edtSS = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.edtSK = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.edtZL = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.edtBDZ = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.edtZKL = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.edtZK = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btnOkPrt = new System.Windows.Forms.Button();
            this.btnSetup = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(33, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "应收金额";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // edtYS
            // 
            this.edtYS.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtYS.Location = new System.Drawing.Point(157, 23);
            this.edtYS.Name = "edtYS";
            this.edtYS.ReadOnly = true;
            this.edtYS.Size = new System.Drawing.Size(161, 30);
            this.edtYS.TabIndex = 1;
            this.edtYS.TabStop = false;
            this.edtYS.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(33, 73);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 20);
            this.label2.TabIndex = 0;
            this.label2.Text = "实收金额";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // edtSS
            // 
            this.edtSS.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtSS.Location = new System.Drawing.Point(157, 70);
            this.edtSS.Name = "edtSS";
            this.edtSS.ReadOnly = true;
            this.edtSS.Size = new System.Drawing.Size(161, 30);
            this.edtSS.TabIndex = 1;
            this.edtSS.TabStop = false;
            this.edtSS.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new System.Drawing.Point(33, 127);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 20);
            this.label3.TabIndex = 0;
            this.label3.Text = "收款";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // edtSK
            // 
            this.edtSK.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtSK.Location = new System.Drawing.Point(157, 124);
            this.edtSK.Name = "edtSK";
            this.edtSK.Size = new System.Drawing.Size(161, 30);
            this.edtSK.TabIndex = 1;
            this.edtSK.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.edtSK.TextChanged += new System.EventHandler(this.edtSK_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.Location = new System.Drawing.Point(33, 178);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(49, 20);
            this.label4.TabIndex = 0;
            this.label4.Text = "找零";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // edtZL
            // 
            this.edtZL.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtZL.Location = new System.Drawing.Point(157, 175);
            this.edtZL.Name = "edtZL";
            this.edtZL.ReadOnly = true;
            this.edtZL.Size = new System.Drawing.Size(161, 30);
            this.edtZL.TabIndex = 1;
            this.edtZL.TabStop = false;
            this.edtZL.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.Location = new System.Drawing.Point(33, 233);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(109, 20);
            this.label5.TabIndex = 0;
            this.label5.Text = "不打折金额";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // edtBDZ
            // 
            this.edtBDZ.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtBDZ.Location = new System.Drawing.Point(157, 230);
            this.edtBDZ.Name = "edtBDZ";
            this.edtBDZ.ReadOnly = true;
            this.edtBDZ.Size = new System.Drawing.Size(161, 30);
            this.edtBDZ.TabIndex = 1;
            this.edtBDZ.TabStop = false;
            this.edtBDZ.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label6.Location = new System.Drawing.Point(33, 280);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(119, 20);
            this.label6.TabIndex = 0;
            this.label6.Text = "折扣率（%）";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // edtZKL
            // 
            this.edtZKL.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtZKL.Location = new System.Drawing.Point(157, 277);
            this.edtZKL.Name = "edtZKL";
            this.edtZKL.Size = new System.Drawing.Size(161, 30);
            this.edtZKL.TabIndex = 1;
            this.edtZKL.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.edtZKL.TextChanged += new System.EventHandler(this.edtZKL_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label7.Location = new System.Drawing.Point(33, 332);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(89, 20);
            this.label7.TabIndex = 0;
            this.label7.Text = "折扣金额";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // edtZK
            // 
            this.edtZK.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtZK.Location = new System.Drawing.Point(157, 329);
            this.edtZK.Name = "edtZK";
            this.edtZK.Size = new System.Drawing.Size(161, 30);
            this.edtZK.TabIndex = 1;
            this.edtZK.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.edtZK.TextChanged += new System.EventHandler(this.edtZK_TextChanged);
            // 
            // btnOK
            // 
            this.btnOK.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnOK.Location = new System.Drawing.Point(355, 16);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(121, 40);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "收款";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btCancel.Location = new System.Drawing.Point(355, 202);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(121, 40);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btnOkPrt
            // 
            this.btnOkPrt.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnOkPrt.Location = new System.Drawing.Point(355, 78);
            this.btnOkPrt.Name = "btnOkPrt";
            this.btnOkPrt.Size = new System.Drawing.Size(121, 40);
            this.btnOkPrt.TabIndex = 3;
            this.btnOkPrt.Text = "收款并打印";
            this.btnOkPrt.UseVisualStyleBackColor = true;
            this.btnOkPrt.Click += new System.EventHandler(this.btnOkPrt_Click);
            // 
            // btnSetup
            // 
            this.btnSetup.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSetup.Location = new System.Drawing.Point(355, 140);
            this.btnSetup.Name = "btnSetup";
            this.btnSetup.Size = new System.Drawing.Size(121, 40);
            this.btnSetup.TabIndex = 4;
            this.btnSetup.Text = "打印格式";
            this.btnSetup.UseVisualStyleBackColor = true;
            this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.textBox1.Location = new System.Drawing.Point(340, 277);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(156, 82);
            this.textBox1.TabIndex = 1;
            this.textBox1.Text = "如：9折请输10";
            // 
            // FormPos
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 393);
            this.Controls.Add(this.btnSetup);
            this.Controls.Add(this.btnOkPrt);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.edtZK);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.edtZKL);
            this.Controls.Add(this.edtBDZ);
            this.Controls.Add(this.edtZL);
            this.Controls.Add(this.edtSK);
            this.Controls.Add(this.edtSS);
            this.Controls.Add(this.edtYS);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormPos";
            this.Text = "FormPos";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox edtYS;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox edtSS;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox edtSK;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox edtZL;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox edtBDZ;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox edtZKL;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox edtZK;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btnOkPrt;
        private System.Windows.Forms.Button btnSetup;
        private System.Windows.Forms.TextBox textBox1;
    }
}
