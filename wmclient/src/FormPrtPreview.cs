using System;
using System.Drawing;
using System.Windows.Forms;

namespace wmclient
{
    /// <summary>
    /// Shows the text a character printer would get, in a read-only monospace box.
    /// </summary>
    public class FormPrtPreview : Form
    {
        private TextBox _edtText;

        public FormPrtPreview()
        {
            _edtText = new TextBox();
            _edtText.Multiline = true;
            _edtText.ReadOnly = true;
            _edtText.ScrollBars = ScrollBars.Both;
            _edtText.WordWrap = false;
            _edtText.Font = new Font(FontFamily.GenericMonospace, 11);
            _edtText.Dock = DockStyle.Fill;
            this.Controls.Add(_edtText);
            this.Text = "打印预览";
            this.Size = new Size(640, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        public void Init(string text)
        {
            // The box breaks lines only at "\r\n".
            _edtText.Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            _edtText.Select(0, 0);
        }
    }
}
