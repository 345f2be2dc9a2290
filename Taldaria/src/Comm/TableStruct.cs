/*
 * Provides named empty table layouts from one shared DataSet, plus helpers that fill DataRow
 * cells. TableStruct.DEFAULT builds that DataSet through Init on its first read. newTable hands
 * out a schema-only Clone of a layout, so callers get their own tables and never the shared ones.
 * DataFuns copies cells between rows by column name and fills cells with per-type defaults.
 */
using System;
using System.Data;
using Taldaria.Misc;

namespace Taldaria.Comm
{
    public class TableStruct
    {
        /// <summary>
        /// Created on the first read of DEFAULT; every later read returns this same instance.
        /// </summary>
        private static TableStruct _singleton = null;

        public static TableStruct DEFAULT
        {
            get
            {
                if (_singleton != null)
                    return _singleton;
                _singleton = new TableStruct();
                _singleton.Init();
                return _singleton;
            }
        }

        private DataSet _tbstruct;

        /// <summary>
        /// Tables[tbname] yields null for an unknown name, which the assertNotNull call reports
        /// together with the name. Clone copies columns and constraints but no rows, so each call
        /// returns a separate empty table.
        /// </summary>
        public DataTable newTable(string tbname)
        {
            DataTable tb = _tbstruct.Tables[tbname];
            Exp.assertNotNull(tb, string.Format("找不到表结构[{0}]", tbname));
            return tb.Clone();
        }
        /// <summary>
        /// Rebuilds the whole layout set, and calling it again replaces the earlier set. Every
        /// column is a string, and table names must differ because the DataSet rejects a second
        /// table with the same name.
        /// </summary>
        public void Init()
        {
            _tbstruct = new DataSet();
            DataTable tb;
            //定义条件表结构
            tb = new DataTable("condition");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add("field", typeof(string));
            tb.Columns.Add("operator", typeof(string));
            tb.Columns.Add("value", typeof(string));
            tb.Columns.Add("type", typeof(string));



            //属性结构表
            tb = new DataTable("property");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add("name", typeof(string));
            tb.Columns.Add("value", typeof(string));

            //定义form_panel结构
            tb = new DataTable("panel");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add(new DataColumn("table", typeof(string)));
            tb.Columns.Add(new DataColumn("value", typeof(string)));
            tb.Columns.Add(new DataColumn("columns", typeof(string)));

            //定义pane_info结构
            tb = new DataTable("panel_info");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add(new DataColumn("table", typeof(string)));
            tb.Columns.Add(new DataColumn("fun", typeof(string)));
            tb.Columns.Add(new DataColumn("enable", typeof(string)));
            tb.Columns.Add(new DataColumn("notnull", typeof(string)));

            //交易信息表
            tb = new DataTable("tran_info");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add(new DataColumn("tran_code", typeof(string)));
            tb.Columns.Add(new DataColumn("tran_name", typeof(string)));
            tb.Columns.Add(new DataColumn("main_table", typeof(string)));

            //功能表
            tb = new DataTable("fun");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add(new DataColumn("name", typeof(string)));
            tb.Columns.Add(new DataColumn("icon", typeof(string)));
            tb.Columns.Add(new DataColumn("type", typeof(string)));
            tb.Columns.Add(new DataColumn("text", typeof(string)));
            tb.Columns.Add(new DataColumn("multiline", typeof(string)));
            tb.Columns.Add(new DataColumn("dropdown", typeof(string)));
            tb.Columns.Add(new DataColumn("group", typeof(string)));
            tb.Columns.Add(new DataColumn("confirm", typeof(string)));
            tb.Columns.Add(new DataColumn("prompt", typeof(string)));
            tb.Columns.Add(new DataColumn("tiptext", typeof(string)));
            tb.Columns.Add(new DataColumn("is_priv", typeof(string)));

            //子表系
            tb = new DataTable("childtb");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add(new DataColumn("maintb", typeof(string)));
            tb.Columns.Add(new DataColumn("childtb", typeof(string)));

            //显示表
            tb = new DataTable("tbinfo");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add(new DataColumn("table", typeof(string)));
            tb.Columns.Add(new DataColumn("name", typeof(string)));
            tb.Columns.Add(new DataColumn("readonly", typeof(string)));
            tb.Columns.Add(new DataColumn("visible", typeof(string)));
            tb.Columns.Add(new DataColumn("lockflds", typeof(string)));
            tb.Columns.Add(new DataColumn("editable", typeof(string)));
            tb.Columns.Add(new DataColumn("summary", typeof(string)));

            //打印格式
            tb = new DataTable("print_format");
            _tbstruct.Tables.Add(tb);
            tb.Columns.Add(new DataColumn("fmt_name", typeof(string)));
            tb.Columns.Add(new DataColumn("fmt_cont", typeof(string)));

            //已电子化单据表
            tb = new DataTable("rtn_bill");
            // The columns are added before the table joins the set here; either order gives the
            // same result, since the set holds this same table object.
            tb.Columns.Add(new DataColumn("bill_type", typeof(string)));
            tb.Columns.Add(new DataColumn("bill_code", typeof(string)));
            _tbstruct.Tables.Add(tb);
        }
    }

    public class DataFuns
    {
        /// <summary>
        /// Copies only columns whose names exist in both tables, and dst columns absent from src
        /// keep their values. The DataRow setter converts or rejects each value according to dst's
        /// column type.
        /// </summary>
        public static void USDataRowCopy(DataRow src, DataRow dst)
        {
            foreach (DataColumn fld in src.Table.Columns)
            {
                if (dst.Table.Columns.Contains(fld.ColumnName))
                    dst[fld.ColumnName] = src[fld.ColumnName];
            }
        }
        /// <summary>
        /// Sets every cell by exact column type: Int32 to 0, Decimal to 0, String to empty and
        /// DateTime to CommConst.NULL_DATE. Any other type, Int16 and Int64 included, is left
        /// unchanged and logged as a warning.
        /// </summary>
        public static void InitDataRow(DataRow row)
        {
            DataTable tb = row.Table;
            foreach (DataColumn fld in tb.Columns)
            {
                if (fld.DataType.Equals(typeof(int)))
                    row[fld.ColumnName] = 0;
                else if (fld.DataType.Equals(typeof(decimal)))
                    row[fld.ColumnName] = 0.0M;
                else if (fld.DataType.Equals(typeof(string)))
                    row[fld.ColumnName] = string.Empty;
                else if (fld.DataType.Equals(typeof(DateTime)))
                    row[fld.ColumnName] = CommConst.NULL_DATE;
                else
                    Exp.LOG.Warn("InitDataRow：未知数据类型[{0}]", fld.DataType);
            }
        }

        /// <summary>
        /// Uses the same defaults as InitDataRow but touches only cells that hold DBNull, so values
        /// already set are kept.
        /// </summary>
        public static void NoNullDataRow(DataRow row)
        {
            DataTable tb = row.Table;
            foreach (DataColumn fld in tb.Columns)
            {
                if (row[fld.ColumnName].Equals(DBNull.Value))
                {
                    if (fld.DataType.Equals(typeof(int)))
                        row[fld.ColumnName] = 0;
                    else if (fld.DataType.Equals(typeof(decimal)))
                        row[fld.ColumnName] = 0.0M;
                    else if (fld.DataType.Equals(typeof(string)))
                        row[fld.ColumnName] = string.Empty;
                    else if (fld.DataType.Equals(typeof(DateTime)))
                        row[fld.ColumnName] = CommConst.NULL_DATE;
                    else
                        Exp.LOG.Warn("InitDataRow：未知数据类型[{0}]", fld.DataType);
                }
            }
        }
            
    }
}
