using System;
using System.Data;
using System.Windows.Forms;
using Taldaria.Comm;

namespace Taldaria.Client
{
    /// <summary>
    /// Adds the selection lists: a column whose extended property "selection" names a sel_ table
    /// of the format is shown by its item_name and chosen from a combo.
    /// </summary>
    public class TrForm2 : TrForm1
    {
        public static DataView crtSeleView(DataSet fmt, string name)
        {
            return new DataView(fmt.Tables[name]);
        }

        /// <summary>
        /// One entry of a selection combo.
        /// </summary>
        public class SelItem
        {
            public object Code;
            public string Name;

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// The editor of a column: a drop-down list for a selection column (with an empty entry
        /// when blank is true), else a text box.
        /// </summary>
        public static Control crtField(DataColumn col, DataSet fmt, bool blank)
        {
            string sel = col.ExtendedProperties[CommConst.TR_SELECTION] as string;
            if (sel == null || fmt == null || !fmt.Tables.Contains(sel))
                return new TextBox();
            ComboBox combo = new ComboBox();
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            if (blank)
                combo.Items.Add(new SelItem { Code = DBNull.Value, Name = "" });
            foreach (DataRowView item in crtSeleView(fmt, sel))
                combo.Items.Add(new SelItem { Code = item[CommConst.COL_ITEM_CODE], Name = Convert.ToString(item[CommConst.COL_ITEM_NAME]) });
            if (combo.Items.Count > 0)
                combo.SelectedIndex = 0;
            return combo;
        }

        public static void setField(Control ctrl, object value)
        {
            ComboBox combo = ctrl as ComboBox;
            if (combo != null)
            {
                for (int i = 0; i < combo.Items.Count; i++)
                {
                    if (Convert.ToString(((SelItem)combo.Items[i]).Code) == Convert.ToString(value))
                        combo.SelectedIndex = i;
                }
            }
            else if (value is DateTime)
                ctrl.Text = ((DateTime)value).ToString(CommConst.CM_DATETIME_FORMAT);
            else
                ctrl.Text = Convert.ToString(value);
        }

        public static object getField(Control ctrl, DataColumn col)
        {
            ComboBox combo = ctrl as ComboBox;
            if (combo != null)
                return combo.SelectedItem == null ? DBNull.Value : ((SelItem)combo.SelectedItem).Code;
            return MyConvert.toAnyType(col.DataType.FullName, ctrl.Text.Trim());
        }
    }
}
