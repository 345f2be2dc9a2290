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
    public class FormPrtPreview : Form
    {
        public void Init(string text) { throw new NotImplementedException(); }
    }
}
