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
    public class ClientConfig : ConfigFile
    {
        public static readonly ClientConfig DEFAULT = new ClientConfig();
        public void init() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
        public CallDev CallDev { get { throw new NotImplementedException(); } }
        public FormPos POS { get { throw new NotImplementedException(); } }
        public string getPrtType() { throw new NotImplementedException(); }
        public StreamWriter getTextPrt() { throw new NotImplementedException(); }
        public GraphPrint getGraphPrt() { throw new NotImplementedException(); }
    }
}
