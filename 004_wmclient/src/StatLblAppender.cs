using System;
using System.Windows.Forms;
using Taldaria.Misc;

namespace wmclient
{
    /// <summary>
    /// 把日志显示在状态栏上；其它线程的日志转到界面线程显示。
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
