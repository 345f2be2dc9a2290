using System;
using System.Data;
using System.Windows.Forms;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Comm.Event;

namespace Taldaria.Gui
{
    /// <summary>
    /// A key box over a server table: typing lists the rows whose key, name or phone
    /// starts with the typed text (<tran>/auto_comp); picking one raises MyRefresh, and leaving
    /// with a typed key looks it up (<tran>/get_by_key) and raises MyLeave. Both carry the row in
    /// a RefreshEventArg (MyLeave gets null when the key is unknown).
    /// </summary>
    public class TrKeyCombo : UserControl
    {
        private ComboBox _combo = new ComboBox();
        private Label _lblName = new Label();
        private string _table;
        private string _keyCol;
        private string _nameCol;
        private string _lastKey = "";
        private string _listed = "";
        private bool _showName = true;

        public event EventHandler MyRefresh;
        public event EventHandler MyLeave;

        private class Item
        {
            public DataRow Row;
            public string Text;
            public override string ToString() { return Text; }
        }

        public TrKeyCombo()
        {
            _combo.Dock = DockStyle.Fill;
            _lblName.Dock = DockStyle.Right;
            _lblName.Width = 0;
            _lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            Controls.Add(_combo);
            Controls.Add(_lblName);
            _combo.KeyUp += new KeyEventHandler(combo_KeyUp);
            _combo.SelectionChangeCommitted += new EventHandler(combo_SelectionChangeCommitted);
            _combo.Leave += new EventHandler(combo_Leave);
        }

        public bool ShowName
        {
            get { return _showName; }
            set { _showName = value; _lblName.Visible = value; }
        }

        public string KeyValue
        {
            get { return _combo.Text.Trim(); }
            set { _combo.Text = value; _lastKey = value; }
        }

        public bool ReadOnly
        {
            get { return !_combo.Enabled; }
            set { _combo.Enabled = !value; }
        }

        /// <summary>
        /// key and name are "table.column"; the table is also the transaction code.
        /// </summary>
        public void Init(string key, string name)
        {
            string[] k = key.Split('.');
            _table = k[0];
            _keyCol = k[1];
            _nameCol = name.Split('.')[1];
        }

        private DataTable query(string fun, string box, string value)
        {
            TrPackage req = new TrPackage(_table, fun);
            req.addObject(box, value);
            return ClientCtx.DEFAULT.CliComm.callTran(req).TranDataSet.Tables[_table];
        }

        // The list is filled while typing, so it is ready when the user opens it (opening it
        // from here takes the keyboard away under Mono).
        private void combo_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Escape)
                return;
            string txt = _combo.Text.Trim();
            if (txt.Length == 0 || txt == _listed) return;
            _listed = txt;
            try
            {
                _combo.Items.Clear();
                foreach (DataRow r in query(CommConst.FUN_AUTO_COMPLETE, CommConst.AUTO_COMP_TEXT, txt).Rows)
                {
                    string phone = r.Table.Columns.Contains("phone_num") ? " " + r["phone_num"] : "";
                    _combo.Items.Add(new Item { Row = r, Text = r[_keyCol] + " " + r[_nameCol] + phone });
                }
                _combo.Text = txt;
                _combo.SelectionStart = txt.Length;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "出错");
            }
        }

        private void combo_SelectionChangeCommitted(object sender, EventArgs e)
        {
            Item item = _combo.SelectedItem as Item;
            if (item == null) return;
            choose(item.Row);
            if (MyRefresh != null)
                MyRefresh(this, new RefreshEventArg(item.Row));
            // The list shows "key name phone"; the box keeps the key once the pick is done.
            BeginInvoke(new MethodInvoker(() => { _combo.SelectedIndex = -1; _combo.Text = _lastKey; }));
        }

        private void choose(DataRow row)
        {
            _lastKey = Convert.ToString(row[_keyCol]);
            _lblName.Text = Convert.ToString(row[_nameCol]);
            _lblName.Width = _showName ? Width / 2 : 0;
        }

        private void combo_Leave(object sender, EventArgs e)
        {
            string txt = KeyValue;
            if (txt == _lastKey || txt.Length == 0) return;
            try
            {
                DataRow row = null;
                foreach (Item item in _combo.Items)
                {
                    // The box may hold a list entry's whole text.
                    if (item.Text == txt) row = item.Row;
                }
                if (row == null)
                {
                    DataTable tb = query(CommConst.FUN_GET_BY_KEY, CommConst.AUTO_COMP_VALUE, txt);
                    row = tb.Rows.Count > 0 ? tb.Rows[0] : null;
                }
                _lastKey = txt;
                if (row != null)
                {
                    choose(row);
                    _combo.Text = _lastKey;
                }
                if (MyLeave != null)
                    MyLeave(this, row == null ? null : new RefreshEventArg(row));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "出错");
            }
        }
    }
}
