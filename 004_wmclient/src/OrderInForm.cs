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
    public class OrderInForm : Form
    {
        public SplitContainer _spCnt;
        public string ReturnCode { get { throw new NotImplementedException(); } }
        public void Init(TrFormOrderIn parent, TrBindingSrc orderSrc, TrBindingSrc itemSrc) { throw new NotImplementedException(); }
    }
}
