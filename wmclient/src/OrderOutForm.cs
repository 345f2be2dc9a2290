/*
 * Builds the order-entry dialog: food types and a filterable menu grid on the left, and the
 * order's detail grid, totals and delivery customer panel on the right. Init1 must run first,
 * since it creates every control and binds the order and detail sources handed over by the parent
 * form. Init2 and Init3 then fill the customer panel and, for an existing order, the discount.
 * Each add or delete click edits the detail source and calls refreshSum, which rebuilds every
 * total from the detail rows. OK sends the order row, detail rows and customer table in one
 * transaction call, copies the returned order row back and sets ReturnCode.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Drawing;
using Taldaria.Comm;
using Taldaria.Misc;
using Taldaria.Client;

namespace wmclient
{
	// 选菜界面
	internal class OrderOutForm : Form
	{
		private TrBindingSrc _srcOrder;
		private TrBindingSrc _srcDetail;
		private TrBindingSrc _srcMenu;
		private DataTable _tbMenu;
		private DataView _menuView;
		
		private TrGrid _gridMenu;
		private TrGrid _gridDetail;
		private ListView _lvFoodType;
		private TableLayoutPanel _pnlCtl;
		private TableLayoutPanel _pnlSum;
		
		/// <summary>
		/// Outcome read through ReturnCode: it stays null while the form is open and becomes "ok",
		/// "okprov" or "cancel". OnClosed turns any remaining null into "cancel".
		/// </summary>
		private string _rtnCode = null;
		
		private TrFormOrderOut _parent;
		
		// 最外层用一个可调控的框分成左右两边
		public SplitContainer _spCnt;
		// 左边用一个panel分开菜单上下两部分
		private Panel _pnlType;
		// 一个panel放菜品，包括标签和表格
		private Panel _pnlMenu;
		// 右边也用panel分成两部分
		private Panel _pnlDetail;
		private Panel _pnlCust;
		
		private CustPanel _pnlCust1;
		
		// 各部分的标签
		private Label _lblType;
		private Label _lblMenu;
		private Label _lblDetail;
		private Label _lblCust;
		
		// 菜的数量	总金额	折扣率	折扣额	不打折额	应收金额
		private TextBox _edtCount;
		private TextBox _edtSum;
		private TextBox _edtZkl;
		private TextBox _edtZke;
		private TextBox _edtBdz;
		private TextBox _edtYse;

		public string ReturnCode
		{
			get { return _rtnCode; }
		}
		/// <summary>
		/// The amount properties parse and write the summary text boxes directly, so the totals
		/// live in those boxes, and a discount the user types is read back the same way.
		/// </summary>
		public decimal AmtAll
		{
			get { return MyConvert.toDecimal(_edtSum.Text); }
			set { _edtSum.Text = value.ToString(); }
		}
		public decimal AmtBdz
		{
			get { return MyConvert.toDecimal(_edtBdz.Text); }
			set { _edtBdz.Text = value.ToString(); }
		}
		public decimal AmtYse
		{
			get { return MyConvert.toDecimal(_edtYse.Text); }
			set { _edtYse.Text = value.ToString(); }
		}
		public decimal AmtSk
		{
			get { return MyConvert.toDecimal(_edtYse.Text); }
			set { _edtYse.Text = value.ToString(); }
		}
		public decimal AmtZk
		{
			get { return MyConvert.toDecimal(_edtZke.Text); }
			set { _edtZke.Text = value.ToString(); }
		}
		public decimal DiscRate
		{
			get { return MyConvert.toDecimal(_edtZkl.Text); }
			set { _edtZkl.Text = value.ToString(); }
		}

		public OrderOutForm()
		{
		}
		
		public void Init1(TrFormOrderOut parent, TrBindingSrc order, TrBindingSrc detail)
		{
			_parent = parent;
			_srcDetail = detail;
			_srcOrder = order;
			
			var fontLab = new Font("宋体", 12);
			
			// The Fill container is added before the Bottom button panel because WinForms docks
			// controls in reverse order of adding. The last one added claims its edge first, and
			// the first added Fill control takes what remains. The same pattern is used for the
			// panels, grids and labels below.
			_spCnt = new SplitContainer();
			_spCnt.Dock = DockStyle.Fill;
			this.Controls.Add(_spCnt);
			
			_pnlCtl = new TableLayoutPanel();
			_pnlCtl.Dock = DockStyle.Bottom;
			this.Controls.Add(_pnlCtl);
			
			_pnlType = new Panel();
			_pnlType.Dock = DockStyle.Top;
			_pnlType.Height = 124;
			
			_pnlMenu = new Panel();
			_pnlMenu.Dock = DockStyle.Fill;
			_spCnt.Panel1.Controls.Add(_pnlMenu);

			_spCnt.Panel1.Controls.Add(_pnlType);

			_lvFoodType = new ListView();
			Image imgMenu = (Image)(Properties.Resources.ResourceManager.GetObject("menu"));
		    var imgLst = new ImageList();
		    imgLst.ImageSize = new System.Drawing.Size(32, 32);
		    imgLst.ColorDepth = ColorDepth.Depth24Bit;
		    imgLst.Images.Add(imgMenu);
		    _lvFoodType.SmallImageList = imgLst;
			
		    // Each food type becomes one list item. The name is shown, the type code is kept in
		    // SubItems[1] for foodTypeChange to filter on, and every item uses the single menu
		    // icon at index 0.
		    var tb = ClientCtx.DEFAULT.CliComm.queryAny("food_type", "select * from food_type order by type_code");
		    foreach (DataRow dr in tb.Rows)
		    {
		        var lvItem = new ListViewItem((string)dr["type_name"]);
		        lvItem.SubItems.Add((string)dr["type_code"]);
		        lvItem.ImageIndex = 0;
		        _lvFoodType.Items.Add(lvItem);
		    }		    

			_lvFoodType.MultiSelect = false;
			_lvFoodType.View = View.SmallIcon;
			_lvFoodType.SelectedIndexChanged += new EventHandler(foodTypeChange);
			_lvFoodType.Dock = DockStyle.Top;
			_lvFoodType.Alignment = ListViewAlignment.Left;
			_pnlType.Controls.Add(_lvFoodType);
		
			_lblType = crtLable("菜品类别", fontLab);
			_lblType.Dock = DockStyle.Top;
			_pnlType.Controls.Add(_lblType);

			// The menu table belongs to the parent's dataset and is refilled here. Each dish gets
			// a default quantity of 1.0 and an empty remark so the user can set them before adding
			// it. AcceptChanges leaves the loaded rows unchanged.
			_tbMenu = parent.DsCnt.Tables["menu_item"];
			{
				var tbAll = ClientCtx.DEFAULT.CliComm.queryAny("menu_item", "select *, 1.0 as quantity, '' as remark from menu_item order by item_code");
				_tbMenu.BeginLoadData();
				_tbMenu.Clear();
				_tbMenu.Merge(tbAll);
				_tbMenu.AcceptChanges();
				_tbMenu.EndLoadData();
			}
			_menuView = new DataView(_tbMenu);
			_srcMenu = new TrBindingSrc(_menuView, "");
            _srcMenu._allowEdit = true;
            _srcMenu.ReadOnly = false;
			
			_gridMenu = new TrGrid();
			_gridMenu.Init(_srcMenu, parent.DsFmt);
			_gridMenu.InnerGrid.ReadOnly = false;
			_gridMenu.InnerGrid.EditMode = DataGridViewEditMode.EditOnEnter;
			_gridMenu.InnerGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			// Only quantity and remark stay editable, and the item name column gets twice the
			// width weight of the others.
			foreach (DataGridViewColumn col in _gridMenu.InnerGrid.Columns)
			{
				if (!col.Name.Equals("quantity") && !col.Name.Equals("remark"))
				{
					col.ReadOnly = true;
				}

				if (col.Name.Equals("item_name"))
				{
					col.FillWeight = 100;
				}
				else
				{
					col.FillWeight = 50;
				}
			}
			
			// Both grids name their button column "btncol", and procCellAdd and procCellDel
			// recognise button clicks by that name, not by column position.
			var btnAdd = new DataGridViewButtonColumn();
			btnAdd.Text       = "添加";
			btnAdd.HeaderText = "操作";
			btnAdd.Name       = "btncol";
			btnAdd.CellTemplate.Style.BackColor = Color.LightSalmon;
			btnAdd.UseColumnTextForButtonValue  = true;        
            btnAdd.FillWeight = 50;
			
            _gridMenu.InnerGrid.Columns.Add(btnAdd);
            _gridMenu.InnerGrid.CellClick += new DataGridViewCellEventHandler(procCellAdd);
			
			_gridMenu.InnerGrid.Dock = DockStyle.Fill;
			_pnlMenu.Controls.Add(_gridMenu.InnerGrid);
			
			_lblMenu = crtLable("全部", fontLab);
			_lblMenu.Dock = DockStyle.Top;
			_pnlMenu.Controls.Add(_lblMenu);
			
			_pnlDetail = new Panel();
			_pnlDetail.Dock = DockStyle.Fill;
			_spCnt.Panel2.Controls.Add(_pnlDetail);
			
			_pnlCust = new Panel();
			_pnlCust.Dock = DockStyle.Top;
			_pnlCust.Height = 123;
			_spCnt.Panel2.Controls.Add(_pnlCust);
			
			// 合计部分单独作为一个panel，和fundtl一起作为上层!pnlDetail的组件
			
			var labNums = crtLable1("数量");
			var labSum  = crtLable1("金额");

			var labBdz  = crtLable1("不打折额");
			var labYse  = crtLable1("应收金额");

			var labZkl  = crtLable1("折扣率");
			var labZke  = crtLable1("折扣额");
			labZke.TextAlign = ContentAlignment.MiddleCenter;
			
			_edtCount = new TextBox();
			_edtSum   = new TextBox();
			_edtBdz   = new TextBox();
			_edtYse   = new TextBox();
			_edtZkl   = new TextBox();
			_edtZke   = new TextBox();
			
			// Count, total, non-discountable and payable are display-only. Only the discount rate
			// and discount amount boxes accept typing, and their LostFocus handlers recompute the
			// rest.
			_edtCount.ReadOnly = true;
			_edtSum.ReadOnly   = true;
			_edtBdz.ReadOnly = true;
			_edtYse.ReadOnly = true;
			
			_pnlSum = new TableLayoutPanel();
			_pnlSum.Dock = DockStyle.Fill;
			_pnlSum.ColumnCount = 4;
			_pnlSum.RowCount    = 3;

			_pnlSum.RowStyles.Add(new    RowStyle(SizeType.Percent, 33F));
			_pnlSum.RowStyles.Add(new    RowStyle(SizeType.Percent, 33F));
			_pnlSum.RowStyles.Add(new    RowStyle(SizeType.Percent, 33F));
			_pnlSum.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			_pnlSum.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
			_pnlSum.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			_pnlSum.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));

			_pnlSum.Controls.Add(labNums, 0, 0);
			_pnlSum.Controls.Add(_edtCount, 1, 0);
			_pnlSum.Controls.Add(labSum, 2, 0);
			_pnlSum.Controls.Add(_edtSum, 3, 0);
			
			_pnlSum.Controls.Add(labBdz, 0, 1);
			_pnlSum.Controls.Add(_edtBdz, 1, 1);
			_pnlSum.Controls.Add(labYse, 2, 1);
			_pnlSum.Controls.Add(_edtYse, 3, 1);

			_pnlSum.Controls.Add(labZkl, 0, 2);
			_pnlSum.Controls.Add(_edtZkl, 1, 2);
			_pnlSum.Controls.Add(labZke, 2, 2);
			_pnlSum.Controls.Add(_edtZke, 3, 2);
			
			var pnlBorderPad = new Panel();
			pnlBorderPad.Height = 75;
			pnlBorderPad.BorderStyle = BorderStyle.FixedSingle;
			pnlBorderPad.Dock = DockStyle.Bottom;
			pnlBorderPad.Controls.Add(_pnlSum);
			
			_pnlDetail.Controls.Add(pnlBorderPad);
			
			// 写菜份部分
			_gridDetail = new TrGrid();
			_gridDetail.Init(_srcDetail, parent.DsFmt);
			_gridDetail.InnerGrid.Dock = DockStyle.Fill;

			_gridDetail.InnerGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			
			foreach (DataGridViewColumn col in _gridDetail.InnerGrid.Columns)
			{
				if (col.Name.Equals("food_code"))
				{
					col.FillWeight = 100;
				}
				else
				{
					col.FillWeight = 50;
				}
			}

			var btnDel = new DataGridViewButtonColumn();
			btnDel.Text = "删除";
			btnDel.HeaderText = "操作";
			btnDel.Name = "btncol";
			btnDel.UseColumnTextForButtonValue = true;
			btnDel.CellTemplate.Style.BackColor = Color.LightSalmon;
			btnDel.FillWeight = 50;
			
			_gridDetail.InnerGrid.Columns.Add(btnDel);			
			_gridDetail.InnerGrid.CellClick += new DataGridViewCellEventHandler(procCellDel);

			_gridDetail.InnerGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			_pnlDetail.Controls.Add(_gridDetail.InnerGrid);
			
			_lblDetail = crtLable("点单明细", fontLab);
			_lblDetail.Dock = DockStyle.Top;
			_pnlDetail.Controls.Add(_lblDetail);

			// 写客户部分
			_pnlCust1 = new CustPanel();
			_pnlCust1.Dock = DockStyle.Fill;
			_pnlCust1.Init1(parent.DsFmt);
			_lblCust = crtLable("送餐信息", fontLab);
			_lblCust.Dock = DockStyle.Top;
			
			_pnlCust.Controls.Add(_pnlCust1);
			_pnlCust.Controls.Add(_lblCust);
			
			// 增加事件
			_edtZke.LostFocus += new EventHandler(_edtZke_LostFocus);
			_edtZkl.LostFocus += new EventHandler(_edtZkl_LostFocus);
			
			// 完成键部分用panel填充
			var btnOk = new Button();
			btnOk.Text = "确定";
			btnOk.Click += new EventHandler(procOk);
			
			var btnOkProv = new Button();
			btnOkProv.Text = "确定并审核";
			btnOkProv.Click += new EventHandler(procOkProv);

			var btnCancel = new Button();
			btnCancel.Text = "取消";
			btnCancel.Click += new EventHandler(procCancel);

			// Five equal columns with the three buttons in columns 1 to 3 leave an empty column on
			// each side, which centres the buttons.
			_pnlCtl.RowCount = 1;
			_pnlCtl.Padding = new Padding(10);
			_pnlCtl.ColumnCount = 5;

			_pnlCtl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
			_pnlCtl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
			_pnlCtl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
			_pnlCtl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
			_pnlCtl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));

			_pnlCtl.Height = 60;
			
			_pnlCtl.Controls.Add(btnOk, 1, 0);
			_pnlCtl.Controls.Add(btnOkProv, 2, 0);
			_pnlCtl.Controls.Add(btnCancel, 3, 0);

			// 刷新一下合计部分
			refreshSum();
		}
		
		public void Init2(string phone)
		{
			_pnlCust1.Init2(phone);
		}
		
		/// <summary>
		/// Depends on Init1 having built the discount boxes and the customer panel.
		/// </summary>
		public void Init3(DataRow order)
		{
			// Loading an existing order sets the discount amount; the rate and the payable are derived
			// from it as when the amount is typed, so a later add or delete keeps the discount.
			AmtZk = (decimal)order["discount"];
			_edtZke_LostFocus(this, EventArgs.Empty);
			_pnlCust1.Init3(order);
		}
		
		/// <summary>
		/// Derives the rate as a percentage of the discountable part (total minus
		/// non-discountable), and the payable from the full total. For example, total 100,
		/// non-discountable 20 and discount 8 give rate round(800 / 80, 2) = 10.00 and payable 92.
		/// A zero discount or a zero discountable part sets the rate to 0 instead of dividing.
		/// </summary>
		private void _edtZke_LostFocus(object sender, EventArgs args)
		{
			if (AmtZk == 0)
			{
				DiscRate = 0;
			}
			else
			{
				var amt = AmtAll - AmtBdz;
				if (amt == 0)
				{
					DiscRate = 0;
				}
				else
				{
					DiscRate = Decimal.Round((AmtZk * 100) / amt, 2);
				}
			}
			AmtYse = AmtAll - AmtZk;
		}
		
		/// <summary>
		/// Inverse of the discount-amount handler: rate 10 on a total of 100 with 20
		/// non-discountable gives discount round(80 * 10 / 100, 2) = 8.00 and payable 92.
		/// </summary>
		private void _edtZkl_LostFocus(object sender, EventArgs args)
		{
			var zk = (AmtAll - AmtBdz) * DiscRate;
			AmtZk = Decimal.Round(zk / 100, 2);
			AmtYse = AmtAll - AmtZk;
		}
		
		// 书写表格时label比较特别，一般是左对齐
		private static Label crtLable(string text, Font font)
		{
			var lbl = new Label();
			lbl.Text = text;
			
			if (font != null)
			{
				lbl.Font = font;
			}
			lbl.TextAlign = ContentAlignment.MiddleLeft;
			return lbl;
		}

		// 居中对齐的label
		public static Label crtLable1(string text)
		{
			var lbl = new Label();
			lbl.Text = text;
			lbl.TextAlign = ContentAlignment.MiddleCenter;
			return lbl;
		}
		
		// listview中选择不同的菜系会有不同的菜单显示出来
		public void foodTypeChange(object sender, EventArgs arg)
		{
			// With nothing selected the filter is cleared, so every dish shows again. Otherwise
			// the view keeps only rows whose item_type equals the selected type code.
			if (_lvFoodType.SelectedItems.Count == 0)
			{
				_menuView.RowFilter = null;
				_lblMenu.Text = "全部";
				return;
			}
			
			_menuView.RowFilter = "item_type = '" + _lvFoodType.SelectedItems[0].SubItems[1].Text + "'";
			_lblMenu.Text = _lvFoodType.SelectedItems[0].Text;
		}
		
		// 实现窗体自动随着大小变化调整窗体内部的大小
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			
			// 分界线
			_gridMenu.InnerGrid.Width = this.Width / 2;
		}
		
		// 将界面数据写回表格
		private void saveToTb()
		{
			// Copies the totals and the customer panel's remark into the order row currently
			// selected in the order source; procOk calls this before packing that row.
			var drv = (DataRowView)_srcOrder.Current;
			drv["amount_all"] = this.AmtAll;
			drv["amount_nd"]  = this.AmtBdz;
			drv["discount"] = this.AmtZk;
			drv["remark"]   = this._pnlCust1.Remark;
		}
		
		private void readBack()
		{
			var drv = (DataRowView)_srcOrder.Current;
			this.AmtZk = (decimal)drv["discount"];
			this._pnlCust1.Remark = (string)drv["remark"];
		}
		
		// 确定并提交表格
		public void procOk(Object sender, EventArgs args)
		{
			try
			{
				// An empty phone number stops the submit before anything is written to the order
				// row.
				if (_pnlCust1.PhoneNum.Length == 0)
				{
					MessageBox.Show("电话号码不能为空！");
					return;
				}
				saveToTb();

				// The order row goes up as the only row of an empty clone of the main table, so
				// the request carries the same columns without the table's other rows.
				var tbMain = (DataTable)_srcOrder.DataSource;
				var tbUp = tbMain.Clone();
				var tbUpRow = tbUp.NewRow();
				tbUp.Rows.Add(tbUpRow);

				var drv = (DataRowView)_srcOrder.Current;
				var rowOrder = drv.Row;

				DataFuns.USDataRowCopy(rowOrder, tbUpRow);
				
				var tbDetail = (DataTable)_srcDetail.DataSource;

				// The detail table is sent as a copy, so the request does not hold the bound table
				// itself.
				var tbUp2 = tbDetail.Copy();

				// 提交
				var pgRequest = new TrPackage(_parent.TranCode, _parent.CurrentFun);
				pgRequest.TranDataSet.Tables.Add(tbUp);
				pgRequest.TranDataSet.Tables.Add(tbUp2);

				// The customer panel writes its fields into _tbCust before that table is copied
				// into the request, and the address travels separately as a named object.
				_pnlCust1.saveToTb();
				pgRequest.TranDataSet.Tables.Add(_pnlCust1._tbCust.Copy());
				pgRequest.addObject("address", _pnlCust1.Address);

				var pgResult = ClientCtx.DEFAULT.CliComm.callTran(pgRequest);
				// The reply is looked up by the main table's name, and its first row is copied
				// back into the bound order row; AcceptChanges then marks the main table
				// unchanged. Any exception, whether from the copies or the call, is shown in a
				// message box and leaves the form open with ReturnCode untouched.
				tbUp = pgResult.TranDataSet.Tables[tbMain.TableName];
				tbUpRow = tbUp.Rows[0];
				DataFuns.USDataRowCopy(tbUpRow, rowOrder);

				tbMain.AcceptChanges();
				_rtnCode = "ok";
				this.Close();
			}
			catch (Exception re)
			{
				MessageBox.Show(re.Message, "提交出错");
			}
		}		
		
		public void procCancel(Object sender, EventArgs args)
		{
			_rtnCode = "cancel";
			this.Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Closing through the window's close button, or any path that set no code, reports
			// "cancel", so callers do not see null once the form has closed.
			if (_rtnCode == null)
			{
				_rtnCode = "cancel";
			}
		}

		// 确定订单并且审核，和ok函数相比就是多了一步
		public void procOkProv(Object sender, EventArgs args)
		{
			procOk(sender, args);
			// The code becomes "okprov" only when procOk succeeded; a failed submit leaves it as
			// it was.
			if ("ok".Equals(_rtnCode))
			{
				_rtnCode = "okprov";
			}
		}
		
		// 用于删除单一项目
		public void procCellDel(Object sender, DataGridViewCellEventArgs arg)
		{
			// Negative indexes are header clicks. They, and clicks outside the button column, are
			// ignored.
			if (arg.RowIndex < 0)
			{
				return;
			}	        	
        	if (arg.ColumnIndex < 0)
        	{
	        	return;
        	}
        	var colName = _gridDetail.InnerGrid.Columns[arg.ColumnIndex].Name;

        	if (colName.Equals("btncol"))
        	{
	        	// Removed through the bound detail source (Mono's grid leaves the data row when only
	        	// the grid row is removed), so the sum below no longer includes it.
	        	_srcDetail.RemoveAt(arg.RowIndex);
	        	refreshSum();
        	}
		}
		
		// 用于添加单一项目
		public void procCellAdd(Object sender, DataGridViewCellEventArgs arg)
		{
			if (arg.RowIndex < 0)
			{
				return;
			}
			if (arg.ColumnIndex < 0)
			{
				return;
			}
			
        	var colName = _gridMenu.InnerGrid.Columns[arg.ColumnIndex].Name;

        	if (colName.Equals("btncol"))
        	{
				// The dish is taken from the menu source's current row, not from arg.RowIndex, and
				// its edited quantity and remark are carried over. A price of 12.5 with quantity 2
				// gives an amount of 25.
				var drv1 = (DataRowView)_srcMenu.Current;
				var drv = (DataRowView)_srcDetail.AddNew();
				
				drv["food_code"]        = drv1["item_code"];
				drv["food_code.text"]   = drv1["item_name"];

				drv["unit"] = drv1["unit"];
				drv["price"] = drv1["price"];
				
				drv["quantity"]     = drv1["quantity"];
				drv["amount"]       = (decimal)drv["price"] * (decimal)drv["quantity"];
				
				drv["remark"]       = drv1["remark"];
				// EndEdit commits the new row so that refreshSum, which walks the detail source,
				// counts it.
				_srcDetail.EndEdit();
				
				_gridDetail.InnerGrid.ClearSelection();
				refreshSum();
			}
		}
		
		// 每次添加、删除之后都会由此函数重新计算下总价
		// 计算
		public void refreshSum()
		{
			// Quantities are summed as decimals, so fractional portions add as fractions. The
			// discount is recomputed from the current rate rather than kept as an amount. With 60
			// discountable, 40 non-discountable and rate 10, the discount is round(60 * 10 / 100,
			// 2) = 6.00 and the payable is 94.
			decimal count = 0;
			decimal sum   = 0;
			decimal bdz   = 0;
			foreach (DataRowView drv in _srcDetail)
			{
				count += (decimal)drv["quantity"];
				sum += (decimal)drv["amount"];
				var dt = ((DataView)_srcMenu.DataSource).Table;
				// Each detail row is matched to its menu row by item code, and Exp.assertTrue
				// receives the missing-menu-record message when none matches. A dish whose menu
				// row has disc_flag 0 adds its amount to the non-discountable part.
				var drss = dt.Select("item_code = '" + drv["food_code"] + "'");
				Exp.assertTrue(drss.Length > 0, "找不到菜单记录");
				if ((int)drss[0]["disc_flag"] == 0)
				{
					bdz += (decimal)drv["amount"];
				}
			}
			_edtCount.Text = count.ToString();
			this.AmtAll = sum;
			this.AmtBdz = bdz;
			this.AmtZk = Decimal.Round(((sum - bdz) * DiscRate) / 100, 2);
			this.AmtYse = (sum - AmtZk);
		}
	}
}
