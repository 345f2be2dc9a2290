using System;
using System.Windows.Forms;

namespace Taldaria.Client
{
    // SKELETON: to be written (issue 5).
    public class TrGridChild : TrGrid
    {
        public BindingNavigator InnerNavigator;
        public void refreshData() { throw new NotImplementedException(); }
    }
}
