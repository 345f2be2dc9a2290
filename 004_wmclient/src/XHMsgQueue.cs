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
    public class XHMsgQueue 
    {
        public static readonly XHMsgQueue SINGLETON = new XHMsgQueue();
        public int pushMsg(object msg) { throw new NotImplementedException(); }
        public object popMsg(int key) { throw new NotImplementedException(); }
    }
}
