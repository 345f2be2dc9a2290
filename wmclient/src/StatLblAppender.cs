using System;
using System.Windows.Forms;
using Taldaria.Misc;

namespace wmclient
{
    /// <summary>
    /// Shows the log in the status bar; a line logged on another thread is shown through the UI thread.
    /// </summary>
    public class StatLblAppender : Appender
    {
        private ToolStripStatusLabel _lbl;

        public StatLblAppender(Level level, ToolStripStatusLabel lbl) : base(level)
        {
            _lbl = lbl;
        }

        public override void Append(Level level, string value)
        {
            if (level < AppLevel) return;
            ToolStrip owner = _lbl.Owner;
            if (owner != null && owner.IsHandleCreated && owner.InvokeRequired)
                owner.BeginInvoke(new MethodInvoker(delegate { _lbl.Text = value; }));
            else
                _lbl.Text = value;
        }
    }
}
