// Stand-in for the KRBTabControl outside control: a TabControl of TabPageEx pages, written small
// with the members FormMain uses. A page closes on a double-click of its tab.
using System.Drawing;
using System.Windows.Forms;

namespace Taldaria.CustControls.KRBTabControl
{
    public class TabPageEx : TabPage
    {
    }

    public class KRBTabControl : TabControl
    {
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            for (int i = 0; i < TabPages.Count; i++)
            {
                if (GetTabRect(i).Contains(e.Location))
                {
                    // Mono shows the next page only when it is selected before the closed one goes.
                    if (i == SelectedIndex && i + 1 < TabPages.Count)
                        SelectedIndex = i + 1;
                    TabPages.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
