/*
 * Converts DataTables and DataSets to a compact XML form and back. The form keeps column types,
 * captions, column extended properties, the primary key, row states and, for modified rows, both
 * current and original values. WriteToXml(DataSet) writes one tb element per table through
 * WriteToXml(DataTable), and ReadFromXml mirrors both. toXmlString and fromXmlString wrap a single
 * table in its own XmlDocument, and MyTableCopy chains the two to make a copy. Column types travel
 * as short codes translated by two static maps, which must stay the reverse of each other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Xml;
using Taldaria.Misc;

namespace Taldaria.Comm
{
    /// <summary>
    /// DataSet
    ///     + DataTable
    ///         + DataColumns
    ///         + ExtendedProperties 表扩展属性
    ///             + Key / Value
    ///         + DataRows
    ///             + RowState / [value]
    ///         + Primary Key
    ///
    /// </summary>
    public static class DataExtend
    {
        /// <summary>
        /// Attribute names for name, caption, type and value; VALUE and VAL share the text "v", as
        /// do CAPTION and CAP.
        /// </summary>
        public const string NAME = "n";
        public const string CAPTION = "c";
        public const string TYPE = "t";
        public const string VALUE = "v";

        /// <summary>
        /// Element names of the XML form; the writer and the reader share them, so both ends of an
        /// exchange must use the same values.
        /// </summary>
        public const string COLUMNS = "cls";
        public const string COLUMN = "cl";
        public const string EXTEND_PROP = "e";
        public const string KEY = "k";
        public const string ROWS = "rs";
        public const string ROW = "r";
        public const string VAL = "v";
        public const string CAP = "c";
        public const string STATE = "s";
        public const string NULL = "[-N-]";
        public const string TABLES = "tbs";
        public const string TABLE = "tb";
        public const string DATASET = "ds";
        public const string ORIGINAL = "o";

        /// <summary>
        /// Maps a full type name to its short code, used when writing column types; longMap holds
        /// the reverse pairs, and an entry added to one needs its mirror in the other.
        /// </summary>
        static private Dictionary<string, string> shortMap = newShortMap();
        static private Dictionary<string, string> longMap = newLongMap();

        /// <summary>
        /// Maps each of nine full type names to its Type and throws Exp for any other name; unlike
        /// the two maps it has no entry for System.DBNull.
        /// </summary>
        public static Type getTypeOf(string typename)
        {
            switch (typename)
            {
                case "System.Byte":
                    return typeof(Byte);
                case "System.Int16":
                    return typeof(Int16);
                case "System.Int32":
                    return typeof(Int32);
                case "System.Int64":
                    return typeof(Int64);
                case "System.String":
                    return typeof(String);
                case "System.Boolean":
                    return typeof(Boolean);
                case "System.DateTime":
                    return typeof(DateTime);
                case "System.Decimal":
                    return typeof(decimal);
                case "System.Byte[]":
                    return typeof(byte[]);
                default:
                    throw new Exp(string.Format("未知数据类型[{0}]", typename));
            }
        }

        /// <summary>
        /// Accepts exactly the names DataRowState.ToString() produces, which is what WriteToXml
        /// puts in the s attribute; the match is case-sensitive and any other text throws Exp.
        /// </summary>
        public static DataRowState parseRowState(string state)
        {
            switch (state)
            {
                case "Added":
                    return DataRowState.Added;
                case "Deleted":
                    return DataRowState.Deleted;
                case "Detached":
                    return DataRowState.Detached;
                case "Modified":
                    return DataRowState.Modified;
                case "Unchanged":
                    return DataRowState.Unchanged;
            }
            throw new Exp(string.Format("未知行状态类型[{0}]", state));
        }

        static private Dictionary<string, string> newLongMap()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add("bt", "System.Byte");
            map.Add("i16", "System.Int16");
            map.Add("i32", "System.Int32");
            map.Add("i64", "System.Int64");
            map.Add("str", "System.String");
            map.Add("bl", "System.Boolean");
            map.Add("dec", "System.Decimal");
            map.Add("dt", "System.DateTime");
            map.Add("ba", "System.Byte[]");
            map.Add("dn", "System.DBNull");
            return map;
        }

        static private Dictionary<string, string> newShortMap()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add("System.Byte", "bt");
            map.Add("System.Int16", "i16");
            map.Add("System.Int32", "i32");
            map.Add("System.Int64", "i64");
            map.Add("System.String", "str");
            map.Add("System.Boolean", "bl");
            map.Add("System.Decimal", "dec");
            map.Add("System.DateTime", "dt");
            map.Add("System.Byte[]", "ba");
            map.Add("System.DBNull", "dn");
            return map;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a type name missing from shortMap, so a column of any
        /// other type, such as Double, stops WriteToXml.
        /// </summary>
        public static string shortName(string longName)
        {
            return shortMap[longName];
        }
        public static string longName(string shortName)
        {
            return longMap[shortName];
        }

        public static void WriteToXml(DataTable tb, XmlElement elem)
        {
            //写入表名称、描述
            elem.SetAttribute(NAME, tb.TableName);
            // The caption comes from the table's "caption" extended property, and ReadFromXml
            // stores it back under the same key.
            elem.SetAttribute(CAPTION, (string)tb.ExtendedProperties["caption"]);
            //增加列标签
            XmlElement cselem = elem.OwnerDocument.CreateElement(COLUMNS);
            elem.AppendChild(cselem);
            //顺序列出所有列
            for (int col = 0; col < tb.Columns.Count; col++)
            {
                //定义具体列标签
                DataColumn column = tb.Columns[col];
                XmlElement celem = cselem.OwnerDocument.CreateElement(COLUMN);
                cselem.AppendChild(celem);

                //写入：列名称，类型，描述
                celem.SetAttribute(NAME, column.ColumnName);
                // The column type is stored as its short code, so System.Int32 becomes i32.
                celem.SetAttribute(TYPE, shortName(column.DataType.FullName));
                celem.SetAttribute(CAPTION, column.Caption);
                //写入列扩展属性
                foreach (System.Collections.DictionaryEntry item in column.ExtendedProperties)
                {
                    XmlElement pelem = celem.OwnerDocument.CreateElement(EXTEND_PROP);
                    celem.AppendChild(pelem);
                    pelem.SetAttribute(NAME, item.Key.ToString());
                    // Keys and values are written with ToString, so ReadFromXml gets every column
                    // extended property back as a string.
                    pelem.SetAttribute(VALUE, item.Value.ToString());
                }
            }
            //写入表键值标签
            XmlElement keyelem = elem.OwnerDocument.CreateElement(KEY);
            elem.AppendChild(keyelem);
            //写入所有列名，逗号格开
            StringBuilder sbkeys = new StringBuilder();
            // Each key column is prefixed with a comma and the first comma is cut afterwards: for
            // keys id and code the text grows to ",id,code" and ends as "id,code". A table without
            // a key gives empty text.
            foreach (DataColumn item in tb.PrimaryKey)
            {
                sbkeys.Append(",");
                sbkeys.Append(item.ColumnName);
            }
            if (sbkeys.Length > 0)
                sbkeys.Remove(0, 1);
            keyelem.InnerText = sbkeys.ToString();

            //行标签
            XmlElement rselem = elem.OwnerDocument.CreateElement(ROWS);
            elem.AppendChild(rselem);
            //输出所有行
            foreach (DataRow row in tb.Rows)
            {
                switch (row.RowState)
                {
                    // Only these four states are written; detached rows fall to the default branch
                    // and produce no element.
                    case DataRowState.Unchanged:
                    case DataRowState.Added:
                    case DataRowState.Modified:
                    case DataRowState.Deleted:
                        // 定义行标签
                        XmlElement relem = rselem.OwnerDocument.CreateElement(ROW);
                        rselem.AppendChild(relem);
                        //行状态属性
                        relem.SetAttribute(STATE, row.RowState.ToString());

                        // A modified row also sends its original values, in an ORIGINAL element
                        // after the current ones, so the reader restores both versions.
                        int cells = row.RowState == DataRowState.Modified ? 2 * tb.Columns.Count : tb.Columns.Count;
                        XmlElement vparent = relem;
                        // With 3 columns a modified row runs cells 0 to 5. Cells 0-2 go straight
                        // under the row element, cell 3 first creates the o element, and the
                        // modulo wraps cells 3-5 back to columns 0-2.
                        for (int cell = 0; cell < cells; cell++)
                        {
                            int col = cell % tb.Columns.Count;
                            if (cell == tb.Columns.Count)
                            {
                                vparent = relem.OwnerDocument.CreateElement(ORIGINAL);
                                relem.AppendChild(vparent);
                            }
                            Object objVal;
                            // A deleted row has no current version, so reading row[col] would
                            // throw. Its original values are sent instead, as are a modified row's
                            // second run of cells.
                            if (row.RowState == DataRowState.Deleted || cell >= tb.Columns.Count)
                                objVal = row[col, DataRowVersion.Original];
                            else
                                objVal = row[col];

                            // Each value element is created on the row's document but attached to
                            // vparent, which is either the row element itself or its o child.
                            XmlElement velem = relem.OwnerDocument.CreateElement(VAL);
                            vparent.AppendChild(velem);
                            //按类型输出值及类型
                            switch (objVal.GetType().FullName)
                            {
                                case "System.String":
                                    // Strings go through XmlConvert.EncodeName, which escapes
                                    // characters not allowed in an XML name, spaces among them, as
                                    // _xHHHH_ sequences. ReadFromXml trims before decoding, so
                                    // escaped spaces survive the trim.
                                    velem.InnerText = XmlConvert.EncodeName(objVal.ToString());
                                    break;
                                case "System.Byte":
                                case "System.Int16":
                                case "System.Int32":
                                case "System.Int64":
                                case "System.Boolean":
                                case "System.Decimal":
                                    velem.InnerText = objVal.ToString();
                                    break;
                                case "System.DateTime":
                                    // This pattern keeps whole seconds only, and ReadFromXml
                                    // parses exactly the same pattern.
                                    velem.InnerText = ((DateTime)objVal).ToString("yyyy-MM-dd HH:mm:ss");
                                    break;
                                case "System.Byte[]":
                                    throw new Exp("功能未实现");
                                case "System.DBNull":
                                    // A null is marked by the attribute and leaves the element
                                    // text empty; the reader checks this attribute before it looks
                                    // at the text.
                                    velem.SetAttribute("null", "true");
                                    break;
                                default:
                                    throw new Exp(string.Format("未知数据类型[{0}]", objVal.GetType().FullName));
                            }

                        }
                        break;
                    case DataRowState.Detached | DataRowState.Unchanged:
                    case DataRowState.Detached:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rows are matched to their saved states by index, so tb must start with no rows. It must
        /// also lack a "caption" extended property, because Add throws on a duplicate key.
        /// </summary>
        public static void ReadFromXml(DataTable tb, XmlElement elem)
        {
            //保存表的rowstate，代后面的行add之后按此状态修改
            List<DataRowState> states = new List<DataRowState>();
            // The current values of modified rows, set after AcceptChanges.
            List<object[]> currents = new List<object[]>();

            // 读取表名称，描述
            tb.TableName = elem.GetAttribute(NAME);
            tb.ExtendedProperties.Add("caption", elem.GetAttribute(CAPTION));

            //读取列标签
            XmlElement cselem = (XmlElement)elem.SelectSingleNode(COLUMNS);
            //读取所有列
            XmlNodeList clist = cselem.SelectNodes(COLUMN);
            foreach (XmlElement celem in clist)
            {
                //创建列并添加到表
                DataColumn column = new DataColumn();
                column.ColumnName = celem.GetAttribute(NAME);  //读列名
                // The short code is turned back into a full name and resolved with Type.GetType;
                // an unknown code throws KeyNotFoundException from longName.
                column.DataType = Type.GetType(longName(celem.GetAttribute(TYPE)));
                column.Caption = celem.GetAttribute(CAPTION);
                tb.Columns.Add(column);
                //读取列的扩展属性
                XmlNodeList plist = celem.SelectNodes(EXTEND_PROP);
                foreach (XmlElement pelem in plist)
                {
                    column.ExtendedProperties.Add(pelem.GetAttribute(NAME), pelem.GetAttribute(VALUE));
                }
            }
            //设置表的主键
            XmlElement keyelem = (XmlElement)elem.SelectSingleNode(KEY);
            string keys = keyelem.InnerText;
            if (keys.Length > 0)
            {
                // The key text is split on commas, and each name is looked up among the columns
                // just added.
                string[] keyCols = keys.Split(',');
                DataColumn[] cols = new DataColumn[keyCols.Length];
                for (int n = 0; n < cols.Length; n++)
                {
                    cols[n] = tb.Columns[keyCols[n]];
                }
                tb.PrimaryKey = cols;
            }

            //读取所有行
            // Key constraints wait for EndLoadData, after the row states are set, so a deleted
            // row and a new row with the same key can both be read.
            tb.BeginLoadData();
            XmlElement rselem = (XmlElement)elem.SelectSingleNode(ROWS);
            int rsc = 0;
            XmlNodeList rlist = rselem.SelectNodes(ROW);
            foreach (XmlElement relem in rlist)
            {
                //创建新行
                DataRow row = tb.NewRow();
                //保存行的状态
                states.Add(parseRowState(relem.GetAttribute(STATE)));
                //读取所有值
                int col = 0;
                // A modified row's ORIGINAL values follow its current ones and take their place,
                // so the row is added with its originals; the current ones are set again below.
                object[] current = null;
                // The XPath union returns nodes in document order, so the current values come
                // first and the values inside the o child follow them.
                XmlNodeList vlist = relem.SelectNodes(VAL + "|" + ORIGINAL + "/" + VAL);
                foreach (XmlElement velem in vlist)
                {
                    // For a 3-column modified row the fourth value reaches this point. The current
                    // run is saved from ItemArray, and col restarts at 0 so the originals
                    // overwrite the same cells.
                    if (col == tb.Columns.Count)
                    {
                        current = row.ItemArray;
                        col = 0;
                    }
                    Object value;
                    // GetAttribute returns an empty string when the attribute is absent, so only
                    // the exact text true yields DBNull.
                    string isnull = velem.GetAttribute("null");
                    if (isnull.Equals("true"))
                    {
                        value = DBNull.Value;
                    }
                    else
                    {
                        // Each value is parsed by the column's declared type, read earlier from
                        // the column list; text that doesn't parse throws from the Parse call.
                        string val = velem.InnerText.Trim();
                        //根据列的类型把值转换为对象
                        switch (tb.Columns[col].DataType.FullName)
                        {
                            case "System.Byte":
                                value = byte.Parse(val);
                                break;
                            case "System.Int16":
                                value = Int16.Parse(val);
                                break;
                            case "System.Int32":
                                value = Int32.Parse(val);
                                break;
                            case "System.Int64":
                                value = Int64.Parse(val);
                                break;
                            case "System.String":
                                value = XmlConvert.DecodeName(val);
                                break;
                            case "System.Boolean":
                                value = bool.Parse(val);
                                break;
                            case "System.Decimal":
                                value = decimal.Parse(val);
                                break;
                            case "System.DateTime":
                                // With a null provider the current culture is used, together with
                                // the same pattern WriteToXml writes.
                                value = DateTime.ParseExact(val, "yyyy-MM-dd HH:mm:ss", null);
                                break;
                            case "System.Byte[]":
                                throw new Exp("功能未实现");
                            default:
                                throw new Exp(string.Format("未知数据类型[{0}]", tb.Columns[col].DataType.FullName));
                        }
                    }
                    //把值赋给行的列
                    row[col] = value;
                    col++;
                }
                //保存行到表
                tb.Rows.Add(row);
                // currents stays in step with the rows and holds null for every row that had no o
                // element.
                currents.Add(current);
                rsc++;
            }
            // 改变所有行的状态
            tb.AcceptChanges();
            for (int n = 0; n < rsc; n++)
            {
                switch (states[n])
                {
                    case DataRowState.Unchanged:
                    case DataRowState.Detached | DataRowState.Unchanged:
                        break;
                    case DataRowState.Added:
                        // SetAdded works only on an Unchanged row, and AcceptChanges has just made
                        // every row Unchanged.
                        tb.Rows[n].SetAdded();
                        break;
                    case DataRowState.Deleted:
                        // Delete on an Unchanged row marks it Deleted but keeps it in Rows, so
                        // later rows stay aligned with states.
                        tb.Rows[n].Delete();
                        break;
                    case DataRowState.Detached:
                        throw new Exp("不支持DETACHED状态");
                    case DataRowState.Modified:
                        // Assigning the saved current values after AcceptChanges keeps the read
                        // values as originals and marks the row Modified. With no o element the
                        // row keeps a single version and is only flagged.
                        if (currents[n] != null)
                            tb.Rows[n].ItemArray = currents[n];
                        else
                            tb.Rows[n].SetModified();
                        break;
                }
            }
            // EndLoadData turns constraint checking back on and checks the loaded rows against the
            // key.
            tb.EndLoadData();
        }

        /// <summary>
        /// Writes the set name, then a tbs element holding one tb element per table in collection
        /// order; the "n" literal is the same text as NAME.
        /// </summary>
        public static void WriteToXml(DataSet ds, XmlElement elem)
        {
            elem.SetAttribute("n", ds.DataSetName);
            XmlElement tablesElem = elem.OwnerDocument.CreateElement(TABLES);
            elem.AppendChild(tablesElem);
            foreach (DataTable tb in ds.Tables)
            {
                XmlElement tbelem = tablesElem.OwnerDocument.CreateElement(TABLE);
                tablesElem.AppendChild(tbelem);
                WriteToXml(tb, tbelem);
            }
        }

        /// <summary>
        /// Each tb element gets a new DataTable, so the empty-table precondition of the table
        /// overload holds. Adding to ds throws if the set already has a table of that name.
        /// </summary>
        public static void ReadFromXml(DataSet ds, XmlElement elem)
        {
            ds.DataSetName = elem.GetAttribute("n");
            XmlElement tablesElem = (XmlElement)elem.SelectSingleNode(TABLES);
            XmlNodeList nlist = tablesElem.SelectNodes(TABLE);
            foreach (XmlElement tbelem in nlist)
            {
                DataTable tb = new DataTable();
                ReadFromXml(tb, tbelem);
                ds.Tables.Add(tb);
            }
        }

        /// <summary>
        /// The table goes under a tb root element, which is the element fromXmlString looks for.
        /// </summary>
        public static string toXmlString(DataTable tb)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement elem = doc.CreateElement(TABLE);
            doc.AppendChild(elem);
            WriteToXml(tb, elem);
            return doc.InnerXml;
        }

        public static DataTable fromXmlString(String xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs that the text refers to are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlElement elem = (XmlElement)doc.SelectSingleNode(TABLE);
            DataTable tb = new DataTable();
            ReadFromXml(tb, elem);
            return tb;
        }

        /// <summary>
        /// 对DataTable进行深度拷贝
        /// </summary>
        public static DataTable MyTableCopy(DataTable tb)
        {
            string xml = toXmlString(tb); // 调用序列化方法把datatable转换成xml
            return fromXmlString(xml);
        }
    }
}
