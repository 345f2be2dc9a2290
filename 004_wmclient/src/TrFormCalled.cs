using System;
using System.Data;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Misc;

namespace wmclient
{
    /// <summary>
    /// 来电记录：列表和按日期、号码查询由框架完成；自定义功能（如"来电信息"）或双击为选中的记录打开来电窗口。
    /// </summary>
    public class TrFormCalled : TrForm1
    {
        public override void ShowForm()
        {
            base.ShowForm();
            // 双击一条记录也打开来电窗口
            MainGrid.InnerGrid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                {
                    ProcCommand(new TrCommand(this, "showcall", "custom"));
                }
            };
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
