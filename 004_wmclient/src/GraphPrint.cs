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
    public class GraphPrint : System.Drawing.Printing.PrintDocument
    {
        public void PrintText(string text) { throw new NotImplementedException(); }
        public void setPrtText(string text) { throw new NotImplementedException(); }
    }
}
