using System.Windows.Forms;
using Taldaria.Client;

namespace Taldaria.CustControls
{
    /// <summary>
    /// A page of the main window's tab control: it is titled by TranName, built by ShowForm and
    /// driven by ProcCommand.
    /// </summary>
    public class TrFormBase : UserControl
    {
        public string TranName { get; set; }

        public Form MainForm { get; set; }

        public virtual void ShowForm()
        {
        }

        public virtual void ProcCommand(TrCommand cmd)
        {
        }
    }
}
