using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Misc;
using Taldaria.Device;

namespace wmclient
{
    // SKELETON: to be written.
    public class StatLblAppender : Appender
    {
        public StatLblAppender(Level level, ToolStripStatusLabel lbl) { }
        public override void Append(Level level, string value) { throw new NotImplementedException(); }
    }
}
