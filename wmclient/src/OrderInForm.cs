/*
 * Edits a dine-in order. On the left, the menu is filtered by the dish category picked above it;
 * on the right are the order's item lines with quantity, amount and non-discount totals. Init must
 * run before the form is shown: it takes the caller's order and item binding sources, builds every
 * control and reads the categories and the menu from the server. A row's add button copies the
 * menu row into the item table through addItem, the delete button goes through removeItem, and
 * each change reruns refreshSum. The two OK buttons send the order through saveOrder and close
 * with a return code; any other close rolls the unsaved changes back in OnClosed.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Misc;

namespace wmclient
{
    // 店内点菜界面：左边按类别选菜，右边是点单明细和合计
    public class OrderInForm : Form
    {
        /// <summary>
        /// Supplies the grid format (DsFmt) and the TranCode and CurrentFun that saveOrder sends.
        /// </summary>
        private TrFormOrderIn _parent;
        private TrBindingSrc _srcOrder;
        private TrBindingSrc _srcItem;
        /// <summary>
        /// The table behind the caller's item source. Lines are added to and deleted from it
        /// directly, so the caller's own item grid sees the same rows.
        /// </summary>
        private DataTable _tbItem;
        /// <summary>
        /// Every menu row, kept unfiltered. refreshSum also reads disc_flag from it, while
        /// _menuView is the filtered copy the grid shows.
        /// </summary>
        private DataTable _tbMenu;
        private DataView _menuView;

        // 最外层左右两边
        public SplitContainer _spCnt;
        private ListView _lvFoodType;
        private DataGridView _gridMenu;
        private TrGrid _gridItem;
        private Label _lblMenu;

        // 数量 金额 不打折额 备注
        private TextBox _edtCount;
        private TextBox _edtSum;
        private TextBox _edtBdz;
        private TextBox _edtRemark;

        // Closing by the window frame leaves "cancel", so callers never see null.
        private string _rtnCode = "cancel";

        /// <summary>
        /// "ok" or "okprint" after a successful save, and "cancel" otherwise.
        /// </summary>
        public string ReturnCode
        {
            get { return _rtnCode; }
        }

        public decimal AmtAll
        {
            // Read back from the total box, so it holds the figure from the last refreshSum.
            get { return MyConvert.toDecimal(_edtSum.Text); }
        }

        public decimal AmtBdz
        {
            get { return MyConvert.toDecimal(_edtBdz.Text); }
        }

        public void Init(TrFormOrderIn parent, TrBindingSrc orderSrc, TrBindingSrc itemSrc)
        {
            _parent = parent;
            _srcOrder = orderSrc;
            _srcItem = itemSrc;
            _tbItem = (DataTable)itemSrc.DataSource;
            this.Text = "店内订单";
            // Wide enough before the split container is laid out for the caller's splitter distance.
            this.Size = new Size(1000, 680);
            Font fontLab = new Font("宋体", 12);

            _spCnt = new SplitContainer();
            _spCnt.Dock = DockStyle.Fill;
            this.Controls.Add(_spCnt);

            TableLayoutPanel pnlCtl = new TableLayoutPanel();
            pnlCtl.Dock = DockStyle.Bottom;
            pnlCtl.Height = 50;
            pnlCtl.Padding = new Padding(6);
            pnlCtl.ColumnCount = 5;
            // Five equal columns with buttons only in the middle three leave an empty column at
            // each side.
            for (int i = 0; i < 5; i++)
                pnlCtl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
            pnlCtl.Controls.Add(crtButton("确定", procOk), 1, 0);
            pnlCtl.Controls.Add(crtButton("确定并收款", procOkPrint), 2, 0);
            pnlCtl.Controls.Add(crtButton("取消", procCancel), 3, 0);
            this.Controls.Add(pnlCtl);

            // 左边：上面菜品类别，下面菜品
            _lvFoodType = new ListView();
            ImageList imgLst = new ImageList();
            imgLst.ImageSize = new Size(32, 32);
            imgLst.ColorDepth = ColorDepth.Depth24Bit;
            imgLst.Images.Add(Properties.Resources.menu);
            _lvFoodType.SmallImageList = imgLst;
            // "全部" carries an empty code in its second column, and foodTypeChange turns that into
            // no filter.
            _lvFoodType.Items.Add(new ListViewItem(new string[] { "全部", "" }, 0));
            DataTable tbType = ClientCtx.DEFAULT.CliComm.queryAny("food_type", "select * from food_type order by type_code");
            foreach (DataRow dr in tbType.Rows)
            {
                // Each category item keeps type_code in its second column. type_name is the text
                // that is shown.
                _lvFoodType.Items.Add(new ListViewItem(new string[] { (string)dr["type_name"], (string)dr["type_code"] }, 0));
            }
            _lvFoodType.MultiSelect = false;
            _lvFoodType.HideSelection = false;
            _lvFoodType.View = View.SmallIcon;
            _lvFoodType.Dock = DockStyle.Fill;
            _lvFoodType.SelectedIndexChanged += new EventHandler(foodTypeChange);

            Panel pnlType = new Panel();
            pnlType.Dock = DockStyle.Top;
            pnlType.Height = 124;
            pnlType.Controls.Add(_lvFoodType);
            Label lblType = OrderOutForm.crtLable1("菜品类别");
            lblType.Font = fontLab;
            lblType.Dock = DockStyle.Top;
            pnlType.Controls.Add(lblType);

            // Quantity and remark come as editable columns, typed before a dish is added.
            _tbMenu = ClientCtx.DEFAULT.CliComm.queryAny("menu_item", "select *, 1.0 as quantity, '' as remark from menu_item order by item_code");
            // The grid edits quantity and remark in these rows directly; adding and deleting menu
            // rows through the view is turned off.
            _menuView = new DataView(_tbMenu);
            _menuView.AllowNew = false;
            _menuView.AllowDelete = false;

            _gridMenu = new DataGridView();
            _gridMenu.AutoGenerateColumns = false;
            _gridMenu.AllowUserToAddRows = false;
            _gridMenu.AllowUserToDeleteRows = false;
            _gridMenu.RowHeadersVisible = false;
            // EditOnEnter lets a quantity or remark cell take typing as soon as it is entered.
            _gridMenu.EditMode = DataGridViewEditMode.EditOnEnter;
            _gridMenu.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            addMenuCol("item_code", "编码", true, 50);
            addMenuCol("item_name", "菜品名称", true, 100);
            addMenuCol("unit", "单位", true, 40);
            addMenuCol("price", "单价", true, 50).DefaultCellStyle.Format = "0.00";
            addMenuCol("quantity", "数量", false, 40);
            addMenuCol("remark", "备注", false, 60);
            DataGridViewButtonColumn btnAdd = crtBtnCol("添加");
            btnAdd.FillWeight = 40;
            _gridMenu.Columns.Add(btnAdd);
            // With AutoGenerateColumns off, only the columns added above show. item_type and
            // disc_flag stay in the table for the filter and the totals.
            _gridMenu.DataSource = _menuView;
            _gridMenu.CellClick += new DataGridViewCellEventHandler(procCellAdd);
            // A quantity that is not a number is dropped rather than reported.
            _gridMenu.DataError += (s, e) => { e.ThrowException = false; };
            _gridMenu.Dock = DockStyle.Fill;

            _lblMenu = OrderOutForm.crtLable1("全部");
            _lblMenu.Font = fontLab;
            _lblMenu.Dock = DockStyle.Top;
            // A docked control added later is laid out first. The category panel therefore takes
            // the top, the label sits below it and the grid fills the rest.
            _spCnt.Panel1.Controls.Add(_gridMenu);
            _spCnt.Panel1.Controls.Add(_lblMenu);
            _spCnt.Panel1.Controls.Add(pnlType);

            // 右边：点单明细和合计
            _gridItem = new TrGrid();
            // The item grid is bound to the caller's item source and formatted by the parent's
            // DsFmt.
            _gridItem.Init(_srcItem, parent.DsFmt);
            _gridItem.InnerGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // crtBtnCol names the column btncol, which procCellDel checks for.
            _gridItem.InnerGrid.Columns.Add(crtBtnCol("删除"));
            _gridItem.InnerGrid.CellClick += new DataGridViewCellEventHandler(procCellDel);
            _gridItem.InnerGrid.Dock = DockStyle.Fill;

            _edtCount = crtEdit(true);
            _edtSum = crtEdit(true);
            _edtBdz = crtEdit(true);
            _edtRemark = crtEdit(false);
            TableLayoutPanel pnlSum = new TableLayoutPanel();
            pnlSum.Dock = DockStyle.Bottom;
            pnlSum.Height = 64;
            pnlSum.ColumnCount = 4;
            pnlSum.RowCount = 2;
            pnlSum.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            pnlSum.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            pnlSum.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            pnlSum.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            pnlSum.Controls.Add(OrderOutForm.crtLable1("数量"), 0, 0);
            pnlSum.Controls.Add(_edtCount, 1, 0);
            pnlSum.Controls.Add(OrderOutForm.crtLable1("金额"), 2, 0);
            pnlSum.Controls.Add(_edtSum, 3, 0);
            pnlSum.Controls.Add(OrderOutForm.crtLable1("不打折额"), 0, 1);
            pnlSum.Controls.Add(_edtBdz, 1, 1);
            pnlSum.Controls.Add(OrderOutForm.crtLable1("备注"), 2, 1);
            pnlSum.Controls.Add(_edtRemark, 3, 1);

            // pnlSum, added last, takes the bottom first, the label takes the top, and the grid
            // fills between them.
            _spCnt.Panel2.Controls.Add(_gridItem.InnerGrid);
            Label lblItem = OrderOutForm.crtLable1("点单明细");
            lblItem.Font = fontLab;
            lblItem.Dock = DockStyle.Top;
            _spCnt.Panel2.Controls.Add(lblItem);
            _spCnt.Panel2.Controls.Add(pnlSum);

            // The order source must have a current row here. A DBNull remark shows as empty.
            object remark = ((DataRowView)_srcOrder.Current)["remark"];
            _edtRemark.Text = remark == DBNull.Value ? "" : (string)remark;
            // The totals start from any lines the item table already holds.
            refreshSum();
        }

        private static Button crtButton(string text, EventHandler click)
        {
            Button btn = new Button();
            btn.Text = text;
            btn.Width = 100;
            btn.Click += click;
            return btn;
        }

        // The "操作" column of the menu and detail grids: one button per row.
        private static DataGridViewButtonColumn crtBtnCol(string text)
        {
            DataGridViewButtonColumn col = new DataGridViewButtonColumn();
            col.Text = text;
            col.HeaderText = "操作";
            // procCellAdd and procCellDel both find the button column by this name.
            col.Name = "btncol";
            col.UseColumnTextForButtonValue = true;
            col.CellTemplate.Style.BackColor = Color.LightSalmon;
            return col;
        }

        private static TextBox crtEdit(bool readOnly)
        {
            TextBox edt = new TextBox();
            edt.ReadOnly = readOnly;
            edt.Dock = DockStyle.Fill;
            return edt;
        }

        private DataGridViewTextBoxColumn addMenuCol(string name, string caption, bool readOnly, int weight)
        {
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.Name = name;
            col.DataPropertyName = name;
            col.HeaderText = caption;
            col.ReadOnly = readOnly;
            col.FillWeight = weight;
            _gridMenu.Columns.Add(col);
            return col;
        }

        // 选择菜品类别，过滤菜品
        private void foodTypeChange(object sender, EventArgs arg)
        {
            // A selection change can raise the event while nothing is selected, and that call is
            // skipped.
            if (_lvFoodType.SelectedItems.Count == 0)
                return;
            ListViewItem item = _lvFoodType.SelectedItems[0];
            string code = item.SubItems[1].Text;
            // Quotes in the code are doubled for the filter expression, so a code A'1 gives
            // item_type = 'A''1'. The empty code of "全部" clears the filter.
            _menuView.RowFilter = code.Length == 0 ? null : "item_type = '" + code.Replace("'", "''") + "'";
            _lblMenu.Text = item.Text;
        }

        private void procCellAdd(object sender, DataGridViewCellEventArgs arg)
        {
            // Header clicks come with an index of -1.
            if (arg.RowIndex < 0 || arg.ColumnIndex < 0)
                return;
            if (!_gridMenu.Columns[arg.ColumnIndex].Name.Equals("btncol"))
                return;
            // Commits a quantity or remark still being typed in the row.
            _gridMenu.EndEdit();
            DataRowView drv = (DataRowView)_gridMenu.Rows[arg.RowIndex].DataBoundItem;
            // This pushes the view's edit into the DataRow, so addItem reads the quantity and
            // remark that were just typed.
            drv.EndEdit();
            try
            {
                addItem(drv.Row);
            }
            catch (Exception ex)
            {
                // An exception from addItem is shown as a message instead of leaving the handler.
                MessageBox.Show(ex.Message, "提示");
            }
        }

        private void procCellDel(object sender, DataGridViewCellEventArgs arg)
        {
            if (arg.RowIndex < 0 || arg.ColumnIndex < 0)
                return;
            if (!_gridItem.InnerGrid.Columns[arg.ColumnIndex].Name.Equals("btncol"))
                return;
            // A row with no DataRowView behind it is ignored.
            DataRowView drv = _gridItem.InnerGrid.Rows[arg.RowIndex].DataBoundItem as DataRowView;
            if (drv != null)
                removeItem(drv.Row);
        }

        /// <summary>
        /// Adds a line for the menu row (item_code, item_name, unit, price, quantity, remark) with
        /// amount = price * quantity.
        /// </summary>
        public void addItem(DataRow menu)
        {
            // A DBNull quantity counts as 0.
            decimal quantity = toDec(menu["quantity"]);
            DataRow row = _tbItem.NewRow();
            DataFuns.InitDataRow(row);
            object code = ((DataRowView)_srcOrder.Current)["order_code"];
            // order_code is copied only when the order row already has one.
            if (code != DBNull.Value)
                row["order_code"] = code;
            row["food_code"] = menu["item_code"];
            row["food_code.text"] = menu["item_name"];
            row["unit"] = menu["unit"];
            row["price"] = toDec(menu["price"]);
            row["quantity"] = quantity;
            // For example, price 12.50 and quantity 2 give an amount of 25.00.
            row["amount"] = toDec(menu["price"]) * quantity;
            // The menu row keeps its quantity and remark, so the next add of the same dish repeats
            // them.
            row["remark"] = menu["remark"];
            _tbItem.Rows.Add(row);
            refreshSum();
        }

        /// <summary>
        /// A line already saved stays as a Deleted row, so the save deletes it on the server.
        /// </summary>
        public void removeItem(DataRow item)
        {
            // Delete on a line that was added in this form removes it from the table outright.
            item.Delete();
            refreshSum();
        }

        private static decimal toDec(object value)
        {
            // Convert.ToDecimal throws on text that is not a number.
            return value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }

        // 重新计算合计：不打折额是菜单中 disc_flag 为 0 的菜的金额
        public void refreshSum()
        {
            decimal count = 0;
            decimal sum = 0;
            decimal bdz = 0;
            foreach (DataRow row in _tbItem.Rows)
            {
                // Deleted rows are skipped, since reading their current values throws.
                if (row.RowState == DataRowState.Deleted)
                    continue;
                decimal amount = toDec(row["amount"]);
                count += toDec(row["quantity"]);
                sum += amount;
                // The dish is looked up in the menu by code, with quotes doubled. For example,
                // lines of 25.00 with disc_flag 0 and 30.00 with disc_flag 1 give sum 55.00 and
                // bdz 25.00. A code missing from the menu adds to sum only.
                DataRow[] drs = _tbMenu.Select("item_code = '" + ((string)row["food_code"]).Replace("'", "''") + "'");
                if (drs.Length > 0 && Convert.ToInt32(drs[0]["disc_flag"]) == 0)
                    bdz += amount;
            }
            // The count keeps the scale of the quantities, so 1.0 and 2 show as 3.0.
            _edtCount.Text = count.ToString();
            _edtSum.Text = sum.ToString("0.00");
            _edtBdz.Text = bdz.ToString("0.00");
        }

        /// <summary>
        /// Writes the totals and remark into the order row and sends it with the item lines as
        /// parent.TranCode/parent.CurrentFun; the server's copy of the order row and its lines
        /// replace the local ones.
        /// </summary>
        public void saveOrder()
        {
            // Commits any pending edit of the order row before its values are read.
            _srcOrder.EndEdit();
            DataRow rowOrder = ((DataRowView)_srcOrder.Current).Row;
            DataFuns.NoNullDataRow(rowOrder);
            // The totals come from the boxes that refreshSum filled.
            rowOrder["amount_all"] = AmtAll;
            rowOrder["amount_nd"] = AmtBdz;
            rowOrder["remark"] = _edtRemark.Text;

            DataTable tbMain = rowOrder.Table;
            // Only the current order row is sent, in a clone that keeps its table's name and
            // columns.
            DataTable tbUp = tbMain.Clone();
            DataRow rowUp = tbUp.NewRow();
            DataFuns.USDataRowCopy(rowOrder, rowUp);
            tbUp.Rows.Add(rowUp);

            TrPackage pg = new TrPackage(_parent.TranCode, _parent.CurrentFun);
            pg.TranDataSet.Tables.Add(tbUp);
            // A copy keeps the row states, so added, changed and deleted lines reach the server as
            // such.
            pg.TranDataSet.Tables.Add(_tbItem.Copy());
            // A failed call throws here before the reply is applied. saveAndClose then reports the
            // error and keeps the form open.
            TrPackage rsp = ClientCtx.DEFAULT.CliComm.callTran(pg);

            // The reply's order table is found by the main table's name, and its first row is
            // copied back and accepted so it counts as saved.
            DataFuns.USDataRowCopy(rsp.TranDataSet.Tables[tbMain.TableName].Rows[0], rowOrder);
            rowOrder.AcceptChanges();
            DataTable tbRsp = rsp.TranDataSet.Tables[_tbItem.TableName];
            // When the reply has no item table, the local lines are kept and simply accepted.
            if (tbRsp != null)
            {
                _tbItem.Clear();
                _tbItem.Merge(tbRsp);
            }
            // Accepting drops the Deleted rows and marks the rest unchanged, so the rollback in
            // OnClosed no longer undoes the save.
            _tbItem.AcceptChanges();
        }

        private void saveAndClose(string rtnCode)
        {
            try
            {
                saveOrder();
                // The code is set only after saveOrder returns. After an exception it stays
                // "cancel", so a later close rolls back.
                _rtnCode = rtnCode;
                this.Close();
            }
            catch (Exception re)
            {
                MessageBox.Show(re.Message, "提交出错");
            }
        }

        public void procOk(object sender, EventArgs args)
        {
            saveAndClose("ok");
        }

        // 确定并收款
        public void procOkPrint(object sender, EventArgs args)
        {
            saveAndClose("okprint");
        }

        public void procCancel(object sender, EventArgs args)
        {
            _rtnCode = "cancel";
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (_rtnCode == "cancel")
            {
                // Nothing was saved: the lines and an edited order row go back to what they were.
                // A new (Added) order row is left for the caller to remove.
                _tbItem.RejectChanges();
                DataRowView drv = (DataRowView)_srcOrder.Current;
                if (drv != null && drv.Row.RowState == DataRowState.Modified)
                    drv.Row.RejectChanges();
            }
        }
    }
}
