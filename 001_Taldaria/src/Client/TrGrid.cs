using System;
using System.Data;
using System.Windows.Forms;

namespace Taldaria.Client
{
    // SKELETON: to be written (issue 5).
    public class TrGrid
    {
        public DataGridView InnerGrid;
        public void Init(TrBindingSrc src, DataSet fmt) { throw new NotImplementedException(); }
    }
}
