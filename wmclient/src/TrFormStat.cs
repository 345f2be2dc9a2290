/*
 * Builds a statistics page with a date-range panel docked above a grid, and reloads the grid from
 * a server transaction. ShowForm must run before procRefresh, because only ShowForm creates the
 * DateFrom and DateTo pickers that procRefresh reads.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.CustControls;

namespace wmclient
{
    /// <summary>
    /// Statistics page: a date range above the statistics grid; the toolbar's 查询 (refresh) sends
    /// statistics/refresh with date_from and date_to and shows the per-day rows.
    /// </summary>
    public class TrFormStat : TrForm0
    {
        public DateTimePicker DateFrom;
        public DateTimePicker DateTo;
        public TrGrid Grid;

        public override void ShowForm()
        {
            base.ShowForm();
            TextLayout layout = new TextLayout(12, 24, 4);
            Panel pnl = new Panel();
            pnl.Height = layout.calcHeight(1);
            pnl.Dock = DockStyle.Top;
            Label lblFrom = new Label();
            lblFrom.Text = "起始日期";
            Label lblTo = new Label();
            lblTo.Text = "结束日期";
            lblFrom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblTo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            DateFrom = new DateTimePicker();
            DateTo = new DateTimePicker();
            DateFrom.Format = DateTimePickerFormat.Short;
            DateTo.Format = DateTimePickerFormat.Short;
            // The default range runs from the first of the current month to today; on the 17th,
            // for example, it covers days 1 to 17.
            DateFrom.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DateTo.Value = DateTime.Today;
            layout.LayoutCtrl(lblFrom, 0, 0, 6);
            layout.LayoutCtrl(DateFrom, 0, 6, 10);
            layout.LayoutCtrl(lblTo, 0, 17, 6);
            layout.LayoutCtrl(DateTo, 0, 23, 10);
            pnl.Controls.AddRange(new Control[] { lblFrom, DateFrom, lblTo, DateTo });

            Grid = new TrGrid();
            Grid.Init(BindingSrcs[MainTable], DsFmt);
            Grid.InnerGrid.Dock = DockStyle.Fill;
            Controls.Add(pnl);
            Controls.Add(Grid.InnerGrid);
            // Docking follows z-order, so the grid is brought to the front last. Its Fill dock is
            // then applied after the panel's Top dock, and the grid takes only the space below the
            // panel.
            pnl.BringToFront();
            Grid.InnerGrid.BringToFront();
        }

        public override void procRefresh()
        {
            TrPackage req = new TrPackage(TranCode, CurrentFun);
            // .Date drops the time of day, so only calendar days are sent. The dates go out as
            // picked, with no check that From is not later than To.
            req.addObject("date_from", DateFrom.Value.Date);
            req.addObject("date_to", DateTo.Value.Date);
            TrPackage rsp = ClientCtx.DEFAULT.CliComm.callTran(req);
            // The response table named MainTable is copied into MainTb.
            fillTable(MainTb, rsp.TranDataSet.Tables[MainTable]);
        }
    }
}
