using System;
using System.Data;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Misc;

namespace wmclient
{
    /// <summary>
    /// Call records: the framework lists them and queries by date and number; the custom function
    /// ("来电信息") opens the incoming-call window for the selected record.
    /// </summary>
    public class TrFormCalled : TrForm1
    {
        public override void ShowForm()
        {
            base.ShowForm();
            ProcCommand(new TrCommand(this, "refresh", "refresh"));
        }

        public override void procCustom()
        {
            TrBindingSrc src = this.BindingSrcs[this.MainTable];
            if (src.Current == null)
            {
                throw new Exp("请选择来电记录");
            }
            DataRow row = ((DataRowView)src.Current).Row;
            FormCall.ShowForm((FormMain)this.MainForm, row);
        }
    }
}
