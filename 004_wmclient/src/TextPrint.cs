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
    public class TextPrint 
    {
        public static DataTable getTableFmt(string fmtName) { throw new NotImplementedException(); }
        public TextPrint(TextWriter wr) { }
        public void PrintFmt(DataTable fmt, string section, DataRow row) { throw new NotImplementedException(); }
        public void Close() { throw new NotImplementedException(); }
    }
}
