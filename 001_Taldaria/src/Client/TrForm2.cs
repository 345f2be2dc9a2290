using System;
using System.Data;

namespace Taldaria.Client
{
    // SKELETON: to be written (issue 5).
    public class TrForm2 : TrForm1
    {
        public static DataView crtSeleView(DataSet fmt, string name) { throw new NotImplementedException(); }
    }
}
