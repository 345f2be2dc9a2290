/*
 * A WinForms panel for showing and editing one customer: id, name, phone, type, address and
 * remark. Init1 must run first, because it creates and lays out the controls and binds the type
 * list from the format DataSet. After that, Init2 or Init3 fills the panel. Init2 either looks the
 * customer up by phone or lets the user pick an id. Init3 loads the customer behind an existing
 * order row. Both paths go through server calls that fill the shared _tbCust and _tbAddr tables,
 * and saveToTb later writes the edited fields back into the first row of _tbCust.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Taldaria.Comm;
using Taldaria.Misc;
using Taldaria.CustControls;
using Taldaria.Client;
using Taldaria.Gui;
using Taldaria.Comm.Event;

using System.Data;

namespace wmclient {
  public class CustPanel:Panel {
    
    /// <summary>
    /// Format DataSet kept from Init1 and used as the source of the customer type selection view.
    /// </summary>
    private DataSet _dsfmt;

    private Label _lblCustId;
    private Label _lblCustName;
    private Label _lblPhone;
    private Label _lblAddr;
    private Label _lblRemark;
    private Label _lblCustType;

    private TextBox _edtCustName;
    private TextBox _edtPhone;
    
    private TextBox _edtRemark;

    private TrKeyCombo _edtCustId;
    private ComboBox _comboType;
    private ComboBox _comboAddr;

    /// <summary>
    /// Customer rows returned by the server; only the first row is ever read or written.
    /// </summary>
    public DataTable _tbCust;
    /// <summary>
    /// Address rows of the current customer, shown in _comboAddr through a DataView.
    /// </summary>
    public DataTable _tbAddr;

    public DataTable TbCust {
      get {
        return _tbCust;
      }
    }
    public DataTable TbAddr {
      get {
        return _tbAddr;
      }
    }

    public string CustId { 
      get {
        return _edtCustId.KeyValue;
      }
      set {
        _edtCustId.KeyValue = value;
      }
    }
    public string CustName {
      get {
        return _edtCustName.Text;
      }
      set {
        _edtCustName.Text = value;
      }
    }
    public string PhoneNum {
      get {
        return _edtPhone.Text;
      }
      set {
        _edtPhone.Text = value;
      }
    }
    public string Remark {
      get {
        return _edtRemark.Text;
      }
      set {
        _edtRemark.Text = value;
      }
    }
    public string Address {
      get {
        return _comboAddr.Text;
      }
      set {
        _comboAddr.Text = value;
      }
    }
    /// <summary>
    /// Works on the item_code value rather than the displayed item_name, because Init1 sets
    /// ValueMember to item_code.
    /// </summary>
    public string CustType {
      get {
        return (string)_comboType.SelectedValue;
      }
      set {
        _comboType.SelectedValue = value;
      }
    }
    /// <summary>
    /// Every property and the other Init methods use the controls created here, so this must be
    /// called before any of them.
    /// </summary>
    public void Init1(DataSet dsfmt) {
      _dsfmt = dsfmt;
      TextLayout layout = new TextLayout(12, 24, 2);
      _lblCustId = OrderOutForm.crtLable1("客户编号");
      _lblCustName = OrderOutForm.crtLable1("客户名称");
      _lblPhone = OrderOutForm.crtLable1("电话");
      _lblCustType = OrderOutForm.crtLable1("类型");
      _lblAddr = OrderOutForm.crtLable1("地址");
      _lblRemark = OrderOutForm.crtLable1("备注");

      _edtCustId = new TrKeyCombo();
      _edtCustId.Init("customer.cust_id", "customer.cust_name");
      _edtCustId.ShowName = false;
      _edtCustName = new TextBox();
      _edtPhone = new TextBox();
      _comboType = new ComboBox();
      // Gives the combo its own binding context, so its DataSource, ValueMember and SelectedValue
      // work even before the panel sits on a form that would supply one.
      _comboType.BindingContext = new BindingContext();
      _comboAddr = new ComboBox();

      _edtRemark = new TextBox();
      base.Controls.Add(_lblCustId);
      base.Controls.Add(_edtCustId);
      base.Controls.Add(_lblCustName);
      base.Controls.Add(_edtCustName);
      base.Controls.Add(_lblPhone);
      base.Controls.Add(_edtPhone);
      base.Controls.Add(_lblCustType);
      base.Controls.Add(_comboType);

      base.Controls.Add(_lblAddr);
      base.Controls.Add(_comboAddr);

      base.Controls.Add(_lblRemark);
      base.Controls.Add(_edtRemark);
      Height = layout.calcHeight(5);
      BorderStyle = BorderStyle.Fixed3D;

      //////////编号///////////
      layout.LayoutCtrl(_lblCustId, 0, 1, 5, 0, 2);
      layout.LayoutCtrl(_edtCustId, 0, 6, 10, 0, 2);

      //////////客户名称///////////
      layout.LayoutCtrl(_lblCustName, 0, 16, 5, 0, 2);
      layout.LayoutCtrl(_edtCustName, 0, 21, 10, 0, 2);

      //////////号码///////////
      layout.LayoutCtrl(_lblPhone, 1, 1, 5, 0, 2);
      layout.LayoutCtrl(_edtPhone, 1, 6, 10, 0, 2);
      
      //////////客户类型///////////
      layout.LayoutCtrl(_lblCustType, 1, 16, 5, 0, 2);
      layout.LayoutCtrl(_comboType, 1, 21, 10, 0, 2);

      //////////地址///////////
      layout.LayoutCtrl(_lblAddr, 2, 1, 5, 0, 2);
      layout.LayoutCtrl(_comboAddr, 2, 6, 25, 0, 2);
      
      //////////备注///////////
      layout.LayoutCtrl(_lblRemark, 3, 1, 5, 0, 2);
      layout.LayoutCtrl(_edtRemark, 3, 6, 25, 0, 2);

      _comboType.DataSource = TrForm2.crtSeleView(_dsfmt, "sel_cust_type");
      _comboType.ValueMember = "item_code";
      _comboType.DisplayMember = "item_name";
      // DropDownList keeps the user to entries of the type view, so CustType is always a listed
      // code or nothing.
      _comboType.DropDownStyle = ComboBoxStyle.DropDownList;
    }
    /// <summary>
    /// With a phone, the id is locked and no change handlers are attached, so the loaded customer
    /// stays fixed; with null, the id is editable and both refresh and leave reload the customer.
    /// </summary>
    public void Init2(string phone) {
      if (phone != null) {
        _edtCustId.ReadOnly = true;
        PhoneNum = phone;
        getCustByPhone(phone);
      }
      else {
        _edtCustId.ReadOnly = false;
        _edtCustId.MyRefresh += new EventHandler(_edtCustId_MyLeave);
        _edtCustId.MyLeave += new EventHandler(_edtCustId_MyLeave);
      }      
    }
    public void Init3(DataRow order) {
      _edtCustId.MyRefresh += new EventHandler(_edtCustId_MyLeave);
      _edtCustId.MyLeave += new EventHandler(_edtCustId_MyLeave);

      // The cast throws InvalidCastException if the remark column holds DBNull.
      Remark = (string)order["remark"];
      // A DataTable can belong to only one DataSet, so the order row is copied into a cloned
      // one-row table that can be added to the request package.
      DataTable tb = order.Table.Clone();
      DataRow nrow = tb.NewRow();
      DataFuns.USDataRowCopy(order, nrow);
      tb.Rows.Add(nrow);
      TrPackage con = new TrPackage("out_order", "get_cust_by_order");
      con.TranDataSet.Tables.Add(tb);
      TrPackage result = ClientCtx.DEFAULT.CliComm.callTran(con);
      _tbCust = result.TranDataSet.Tables["customer"];
      // The customer and address tables are detached from the reply DataSet so they can be kept
      // and later placed in another DataSet.
      result.TranDataSet.Tables.Remove(_tbCust);
      _tbAddr = result.TranDataSet.Tables["cust_addr"];
      result.TranDataSet.Tables.Remove(_tbAddr);
      
      if (_tbCust.Rows.Count >0) {
        DataRow row = _tbCust.Rows[0];
        CustId = row["cust_id"].ToString();
        CustName = (string)row["cust_name"];
        PhoneNum = (string)row["phone_num"];
        CustType  = (string)row["cust_type"];
        DataView addrs = new DataView(_tbAddr);
        _comboAddr.DataSource = addrs;
        _comboAddr.DisplayMember = "addr";
        // Equals compares boxed values, so addr_id and the order's address column must have the
        // same type; an Int32 5 does not equal an Int64 5, and if no row matches, the address text
        // is left as it was.
        foreach (DataRow addrRow in _tbAddr.Rows) {
          if (addrRow["addr_id"].Equals(order["address"])) {
            Address = (string)addrRow["addr"];
            break;
          }
        }
      } else {
        throw new Exp("找不到客户信息");
      }
    }
    /// <summary>
    /// A null argument is ignored; any other argument must be a RefreshEventArg, or the cast
    /// throws.
    /// </summary>
    private void _edtCustId_MyLeave(object sender, EventArgs e) {
      if ( e == null) return;
      RefreshEventArg arg = (RefreshEventArg)e;
      DataRow row = arg._row;
      CustId = row["cust_id"].ToString();
      CustName = (string)row["cust_name"];
      PhoneNum = (string)row["phone_num"];
      CustType  = (string)row["cust_type"];

      // Only the addresses are fetched here; _tbCust is not replaced, so saveToTb writes into
      // whatever customer table was loaded before.
      TrPackage con = new TrPackage("out_order", "get_cust_addr");
      con.addObject("cust_id", row["cust_id"]);
      TrPackage result = ClientCtx.DEFAULT.CliComm.callTran(con);
      _tbAddr = result.TranDataSet.Tables["cust_addr"];
      DataView addrs = new DataView(_tbAddr);
      _comboAddr.DataSource = addrs;
      _comboAddr.DisplayMember = "addr";
    }
    private void getCustByPhone(string phone) {
      TrPackage con = new TrPackage("out_order", "get_cust_by_phone");
      con.addObject("phone", phone);
      TrPackage result = ClientCtx.DEFAULT.CliComm.callTran(con);
      _tbCust = result.TranDataSet.Tables["customer"];
      result.TranDataSet.Tables.Remove(_tbCust);
      _tbAddr = result.TranDataSet.Tables["cust_addr"];
      result.TranDataSet.Tables.Remove(_tbAddr);
      
      // With no match, the fields keep their values and _tbCust stays empty, so saveToTb later
      // adds a fresh row.
      if (_tbCust.Rows.Count >0) {
        DataRow row = _tbCust.Rows[0];
        CustId = row["cust_id"].ToString();
        CustName = (string)row["cust_name"];
        PhoneNum = (string)row["phone_num"];
        CustType  = (string)row["cust_type"];
        DataView addrs = new DataView(_tbAddr);
        _comboAddr.DataSource = addrs;
        _comboAddr.DisplayMember = "addr";
      }
    }
    /// <summary>
    /// Creates the customer table if none was loaded, adds an initialized row if it is empty, and
    /// otherwise overwrites row 0; address and remark are not written here.
    /// </summary>
    public void saveToTb() {
      if (_tbCust == null) {
        _tbCust = ModelCashe.DEFAULT.newTable("customer");
      }
      DataRow row;
      if (_tbCust.Rows.Count == 0) {
        row = _tbCust.NewRow();
        DataFuns.InitDataRow(row);
        _tbCust.Rows.Add(row);
      } else {
        row = _tbCust.Rows[0];
      }
      row["cust_id"] = MyConvert.toInt32(CustId);
      row["cust_name"] = CustName;
      row["phone_num"] = PhoneNum;
      row["cust_type"] = CustType;
    }
  }
}
