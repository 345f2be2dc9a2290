using System;
using System.Windows.Forms;

namespace Taldaria.Gui
{
    // SKELETON: to be written (issue 5).
    public class TrKeyCombo : UserControl
    {
        public bool ShowName { get; set; }
        public string KeyValue { get; set; }
        public bool ReadOnly { get; set; }
        public event EventHandler MyRefresh;
        public event EventHandler MyLeave;
        public void Init(string key, string name) { throw new NotImplementedException(); }
    }
}
