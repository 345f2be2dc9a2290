/*
 * Exercises the generic transaction screens through their public methods, without a visible
 * window. Each test opens a form by transaction code and drives it with ProcCommand, the edit
 * dialog's DoSave and the query dialog's DoQuery, checking the form's MainTb after each step. Keys
 * come from NewCode, so each run writes rows of its own, and CodeTable deletes the row it added.
 * The refused delete is checked twice: once as an Exp thrown from the form method, and once,
 * through ProcCommand, as a closed 出错 box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Misc;
using wmclient;
using Xunit;
using static Taldaria.Tests.TestEnv;

namespace Taldaria.Tests
{
    /// <summary>
    /// The transaction screens (units, food types, menu items, remarks, customer types, customers,
    /// cash lines, statistics) through their form classes as FormMain opens them
    /// (get_tran -> Init -> ShowForm -> ProcCommand), against the server on WMSERVER_PORT (9300).
    /// Insert and update go through the edit dialog's OK path (TrEditDlg.DoSave) without showing it.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// Static, so the numbers keep rising across the per-test instances. NewCode("K") and then
        /// NewCode("U") yield "K"+RUN+"1" and "U"+RUN+"2".
        /// </summary>
        static int _seq;

        /// <summary>
        /// xUnit builds a new instance for each test, so the log, configuration and login are set
        /// up again before every test.
        /// </summary>
        public FormTests()
        {
            EnsureLog();
            UseConfig();
            LoginClient();
        }

        static string NewCode(string prefix)
        {
            return prefix + RUN + (++_seq);
        }

        // Runs a command; a message box it raises is closed and fails the test.
        static void Cmd(TrForm0 form, string name, string type)
        {
            List<string> msgs = ClosingDialogs(() => form.ProcCommand(new TrCommand(form, name, type)));
            Assert.Empty(msgs);
        }

        /// <summary>
        /// Compares the cell with object.Equals, so the value must have the column's runtime type:
        /// a string key matches a string column, but 5 would not match a decimal 5m. Returns null
        /// when no listed row matches.
        /// </summary>
        static DataRow Find(TrForm0 form, string col, object value)
        {
            foreach (DataRow r in form.MainTb.Rows)
            {
                if (r[col].Equals(value)) return r;
            }
            return null;
        }

        static void Select(TrForm0 form, DataRow row)
        {
            // The main table's binding source drives CurrentRow, so setting its Position
            // reproduces a user picking that row.
            TrBindingSrc bs = form.BindingSrcs[form.MainTable];
            for (int i = 0; i < bs.Count; i++)
            {
                // There is no break, so the scan runs to the end. This is harmless, since at most
                // one view wraps the row.
                if (((DataRowView)bs[i]).Row == row) bs.Position = i;
            }
            Assert.Same(row, form.CurrentRow);
        }

        // The edit dialog of insert (row null) or update, filled with column/value pairs.
        static TrEditDlg Edit(TrForm1 form, DataRow row, params object[] kv)
        {
            if (row != null) Select(form, row);
            // Insert is chosen when row is null, and crtEditDlg then gets no row. For update, the
            // row passed is form.CurrentRow, which Select has just pointed at row.
            form.CurrentFun = row == null ? "insert" : "update";
            TrEditDlg dlg = form.crtEditDlg(row == null ? null : form.CurrentRow);
            // kv alternates field name and value: ("unit_code", "K…1", "unit_name", "名K…1") fills
            // two fields. An odd count throws at kv[i + 1].
            for (int i = 0; i < kv.Length; i += 2)
                TrForm2.setField(dlg.Fields[(string)kv[i]], kv[i + 1]);
            return dlg;
        }

        static DataRow Insert(TrForm1 form, string keyCol, object key, params object[] kv)
        {
            Edit(form, null, kv).DoSave();
            DataRow row = Find(form, keyCol, key);
            Assert.NotNull(row);
            // Unchanged means the saved row came back into MainTb with its changes accepted, not
            // left pending as Added.
            Assert.Equal(DataRowState.Unchanged, row.RowState);
            return row;
        }

        // List, add, edit, query and delete on a code/name table.
        static void CodeTable(string code, TrForm1 form, string keyCol, string nameCol)
        {
            Open(code, form);
            Cmd(form, "refresh", "refresh");
            string key = NewCode("K");
            Insert(form, keyCol, key, keyCol, key, nameCol, "名" + key);
            // The refresh reloads the list from the server, so the name check below reads the
            // stored value rather than the local copy.
            Cmd(form, "refresh", "refresh");
            DataRow row = Find(form, keyCol, key);
            Assert.Equal("名" + key, row[nameCol]);

            Edit(form, row, nameCol, "改" + key).DoSave();
            Cmd(form, "refresh", "refresh");
            Assert.Equal("改" + key, Find(form, keyCol, key)[nameCol]);

            // Querying with "=" on the new key must narrow MainTb to exactly that row, which is
            // then the one deleted.
            TrQueryDlg q = new TrQueryDlg(form);
            TrForm2.setField(q.Fields[keyCol], key);
            q.Operators[keyCol].SelectedItem = "=";
            q.DoQuery();
            Assert.Equal(1, form.MainTb.Rows.Count);

            Select(form, form.MainTb.Rows[0]);
            Cmd(form, "delete", "delete");
            Cmd(form, "refresh", "refresh");
            // The final refresh confirms that the delete reached the server, not just the listed
            // rows.
            Assert.Null(Find(form, keyCol, key));
        }

        [Fact]
        public void Unit_ListAddEditQueryDelete()
        {
            CodeTable("unit", new TrForm2(), "unit_code", "unit_name");
        }

        [Fact]
        public void FoodType_ListAddEditQueryDelete()
        {
            CodeTable("food_type", new TrForm2(), "type_code", "type_name");
        }

        [Fact]
        public void CommRmk_ListAddEditQueryDelete()
        {
            // Remarks use TrForm1 and the name column rmk_text, where the other code tables use
            // TrForm2.
            CodeTable("comm_rmk", new TrForm1(), "rmk_code", "rmk_text");
        }

        [Fact]
        public void CustType_ListAddEditQueryDelete()
        {
            CodeTable("cust_type", new TrForm2(), "type_code", "type_name");
        }

        [Fact]
        public void Menu_FoodTypeAndUnitChosenFromLists()
        {
            // A fresh unit and food type are inserted first, so the menu item can point at codes
            // that exist.
            TrForm2 unit = Open("unit", new TrForm2());
            string u = NewCode("U");
            Insert(unit, "unit_code", u, "unit_code", u, "unit_name", "份");
            TrForm2 ft = Open("food_type", new TrForm2());
            string t = NewCode("T");
            Insert(ft, "type_code", t, "type_code", t, "type_name", "类" + t);

            TrForm2 menu = Open("menu", new TrForm2());
            Cmd(menu, "refresh", "refresh");
            string item = NewCode("M");
            TrEditDlg dlg = Edit(menu, null, "item_code", item, "item_name", "菜" + item, "item_type", t, "unit", u, "price", "12.5");
            // Both foreign-key fields must be combo boxes rather than plain text boxes.
            Assert.IsType<ComboBox>(dlg.Fields["item_type"]);
            Assert.IsType<ComboBox>(dlg.Fields["unit"]);
            dlg.DoSave();
            DataRow row = Find(menu, "item_code", item);
            Assert.Equal(t, row["item_type"]);
            // item_type.text is the type name the server joins in, so it must equal the name given
            // to the new type.
            Assert.Equal("类" + t, row["item_type.text"]);
            Assert.Equal(u, row["unit"]);
            // The price was typed as the string "12.5" and comes back as the decimal 12.5m.
            Assert.Equal(12.5m, row["price"]);

            Edit(menu, row, "price", "13").DoSave();
            Cmd(menu, "refresh", "refresh");
            Assert.Equal(13m, Find(menu, "item_code", item)["price"]);
            Select(menu, Find(menu, "item_code", item));
            Cmd(menu, "delete", "delete");
            // No refresh is done here, because the delete already took the row out of MainTb.
            Assert.Null(Find(menu, "item_code", item));
        }

        [Fact]
        public void Customer_WithAddresses()
        {
            // TrForm3 shows the customer together with its addresses as a child table.
            TrForm3 form = Open("customer", new TrForm3());
            Cmd(form, "refresh", "refresh");
            string phone = NewCode("13");
            TrEditDlg dlg = Edit(form, null, "cust_name", "张三", "phone_num", phone);
            // Children[0] is the dialog's own address table. Rows added to it are saved with the
            // customer by DoSave.
            DataTable addrs = dlg.Children[0];
            DataRow a = addrs.NewRow();
            a["addr"] = "一号路1号";
            addrs.Rows.Add(a);
            dlg.DoSave();
            DataRow cust = Find(form, "phone_num", phone);
            // cust_id is left to the server's serial, so a positive value shows that the saved row
            // came back with its assigned key.
            Assert.True((int)cust["cust_id"] > 0);
            // shown is the form's displayed address table, separate from the dialog's copy, and
            // holds the current customer's addresses.
            DataTable shown = form.DsCnt.Tables["cust_addr"];
            Assert.Equal(1, shown.Rows.Count);
            Assert.Equal("一号路1号", shown.Rows[0]["addr"]);

            // Edit one address and add another with the customer's update.
            dlg = Edit(form, cust, "cust_name", "张三丰");
            dlg.Children[0].Rows[0]["addr"] = "一号路2号";
            a = dlg.Children[0].NewRow();
            a["addr"] = "二号路9号";
            dlg.Children[0].Rows.Add(a);
            dlg.DoSave();
            Cmd(form, "refresh", "refresh");
            cust = Find(form, "phone_num", phone);
            Assert.Equal("张三丰", cust["cust_name"]);
            Select(form, cust);
            // refreshChildren(true) reloads the addresses of the selected customer. The sort
            // removes any dependence on the order they come back in.
            form.refreshChildren(true);
            List<string> texts = new List<string>();
            foreach (DataRow r in shown.Rows) texts.Add((string)r["addr"]);
            texts.Sort();
            Assert.Equal(new[] { "一号路2号", "二号路9号" }, texts.ToArray());

            // Delete an address.
            dlg = Edit(form, cust);
            // Delete only marks a loaded, Unchanged row as Deleted, so the foreach over Rows keeps
            // working. A row added in this dialog would instead be removed at once and break the
            // enumeration.
            foreach (DataRow r in dlg.Children[0].Rows)
                if ("一号路2号".Equals(r["addr"])) r.Delete();
            dlg.DoSave();
            Assert.Equal(1, shown.Rows.Count);
            Assert.Equal("二号路9号", shown.Rows[0]["addr"]);

            // The customer is still the row selected by the Select above, so this deletes that
            // customer.
            Cmd(form, "delete", "delete");
            Cmd(form, "refresh", "refresh");
            Assert.Null(Find(form, "phone_num", phone));
        }

        [Fact]
        public void CashLine_ListsFormPosRecords()
        {
            // NewCode("N") gives a bill code without creating any order; saveLog then records a
            // line against that code alone.
            string bill = NewCode("N");
            FormPos pf = new FormPos();
            pf.Init();
            // Only the amounts are set before saveLog, and the listed line must carry amt_ys 30.
            pf.amtYS = 30m;
            pf.amtSS = 30m;
            pf.saveLog("in_order", bill);
            TrForm2 form = Open("cash_line", new TrForm2());
            Cmd(form, "refresh", "refresh");
            DataRow row = Find(form, "bill_code", bill);
            Assert.NotNull(row);
            Assert.Equal("收款", row["line_type"]);
            Assert.Equal(30m, row["amt_ys"]);
        }

        static void PaidInOrder(decimal amount)
        {
            // The CM_TRAN_CNT dataset supplies the table structures. Clone copies their columns
            // with no rows, so the request holds exactly the one new order.
            DataSet cnt = GetTran("in_order", CommConst.CM_TRAN_CNT);
            DataTable order = cnt.Tables["in_order"].Clone();
            DataRow row = order.NewRow();
            // InitDataRow fills the row's defaults before amount_all is set.
            DataFuns.InitDataRow(row);
            row["amount_all"] = amount;
            order.Rows.Add(row);
            TrPackage req = new TrPackage("in_order", "insert");
            req.TranDataSet.Tables.Add(order);
            // An empty item table goes along with the order, so the order is saved with no lines.
            req.TranDataSet.Tables.Add(cnt.Tables["ino_item"].Clone());
            // The insert's reply holds the saved order with the values the server filled in, such
            // as its order code, which the pos request needs.
            DataTable saved = ClientCtx.DEFAULT.CliComm.callTran(req).TranDataSet.Tables["in_order"];
            saved.Rows[0]["amount"] = amount;
            saved.Rows[0]["discount"] = 0m;
            saved.TableName = "in_order";
            req = new TrPackage("in_order", "pos");
            // Copy is needed because saved still belongs to the reply's DataSet, and
            // DataSet.Tables.Add refuses a table that belongs to another one.
            req.TranDataSet.Tables.Add(saved.Copy());
            ClientCtx.DEFAULT.CliComm.callTran(req);
        }

        static DataRow Today(TrFormStat form)
        {
            form.DateFrom.Value = DateTime.Today;
            form.DateTo.Value = DateTime.Today;
            Cmd(form, "refresh", "refresh");
            // stat_date is matched as a yyyy-MM-dd string through Find's Equals.
            return Find(form, "stat_date", DateTime.Today.ToString("yyyy-MM-dd"));
        }

        [Fact]
        public void Statistics_CountsPaidOrdersOfTheDay()
        {
            TrFormStat form = Open("statistics", new TrFormStat());
            DataRow before = Today(form);
            // Other orders may already have been paid today, so the figures are taken as a
            // baseline and only the increase is checked.
            int count = before == null ? 0 : (int)before["in_count"];
            decimal sum = before == null ? 0m : (decimal)before["in_amount"];
            PaidInOrder(10.5m);
            PaidInOrder(20m);
            DataRow after = Today(form);
            Assert.Equal(count + 2, (int)after["in_count"]);
            // Two payments of 10.5 and 20 add 2 to in_count and 30.5 to in_amount; for example, 3
            // orders totalling 100 before become 5 totalling 130.5.
            Assert.Equal(sum + 30.5m, (decimal)after["in_amount"]);

            // A past range with no orders must give an empty list rather than leftover rows.
            form.DateFrom.Value = new DateTime(2001, 1, 1);
            form.DateTo.Value = new DateTime(2001, 1, 31);
            Cmd(form, "refresh", "refresh");
            Assert.Equal(0, form.MainTb.Rows.Count);
        }

        [Fact]
        public void Refusal_KeepsTypingAndAddsNothing()
        {
            TrForm2 form = Open("unit", new TrForm2());
            string key = NewCode("D");
            Insert(form, "unit_code", key, "unit_code", key, "unit_name", "斤");
            int rows = form.MainTb.Rows.Count;

            TrEditDlg dup = Edit(form, null, "unit_code", key, "unit_name", "两");
            // The refusal comes out of DoSave as an Exp, and the typed values stay in the dialog
            // so they can be corrected.
            Exp e = Assert.Throws<Exp>(() => dup.DoSave());
            Assert.Contains("重复", e.Message);
            Assert.Equal(key, dup.Fields["unit_code"].Text);
            Assert.Equal("两", dup.Fields["unit_name"].Text);

            TrEditDlg empty = Edit(form, null, "unit_code", NewCode("E"), "unit_name", "");
            e = Assert.Throws<Exp>(() => empty.DoSave());
            Assert.Contains("不能为空", e.Message);
            // Neither refused insert added a row to the listed table.
            Assert.Equal(rows, form.MainTb.Rows.Count);

            // A refused update leaves the listed row as it was.
            DataRow row = Find(form, "unit_code", key);
            TrEditDlg upd = Edit(form, row, "unit_name", "");
            Assert.Throws<Exp>(() => upd.DoSave());
            // The listed row still shows 斤 while the dialog keeps the empty text, so a refused
            // update changes only the dialog.
            Assert.Equal("斤", row["unit_name"]);
            Assert.Equal("", upd.Fields["unit_name"].Text);
        }

        [Fact]
        public void Refusal_DeleteOfReferencedRowKeepsRow()
        {
            TrForm2 unit = Open("unit", new TrForm2());
            string u = NewCode("R");
            DataRow row = Insert(unit, "unit_code", u, "unit_code", u, "unit_name", "碗");
            TrForm2 menu = Open("menu", new TrForm2());
            string item = NewCode("I");
            // The menu item references the unit, and that reference is what makes the unit's
            // delete refused.
            Edit(menu, null, "item_code", item, "item_name", "面" + item, "unit", u).DoSave();

            Select(unit, row);
            unit.CurrentFun = "delete";
            // deleteRow is called directly so the Exp reaches the test. The row stays listed and
            // Unchanged, with no delete left pending on it.
            Exp e = Assert.Throws<Exp>(() => unit.deleteRow(row));
            Assert.Equal("记录已被引用，不能删除", e.Message);
            Assert.Same(row, Find(unit, "unit_code", u));
            Assert.Equal(DataRowState.Unchanged, row.RowState);

            // Through the toolbar's path the refusal is shown in a message box.
            List<string> msgs = ClosingDialogs(() => unit.ProcCommand(new TrCommand(unit, "delete", "delete")));
            // ProcCommand turns the same refusal into one message box, and the unit is still
            // listed afterwards.
            Assert.Equal(new[] { "出错" }, msgs.ToArray());
            Assert.NotNull(Find(unit, "unit_code", u));
        }
    }
}
