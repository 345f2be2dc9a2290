/*
 * Holds named values of a few types and turns them into field elements and back. toXml tags each
 * value with a type word and writes it as text; DataSet and DataTable values are nested as XML
 * text built through DataExtend. fromXml clears the box and rebuilds each value according to its
 * type word, so the type words and text formats of the two methods must match.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Taldaria.Misc;
using System.Data;
using System.IO;

namespace Taldaria.Comm
{
    public class TrBox
    {
        /// <summary>
        /// Keyed by code with the default string comparer, which is ordinal and case-sensitive.
        /// </summary>
        private Dictionary<string, Object> _box;
        public TrBox()
        {
            _box = new Dictionary<string, object>();
        }

        //=============================================
        // 公开方法
        //=============================================
        public bool contains(string code)
        {
            return _box.ContainsKey(code);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when code is already present, so this can't
        /// replace a value; fromXml uses the indexer and overwrites instead.
        /// </summary>
        public void setObject(string code, object value)
        {
            _box.Add(code, value);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing code; callers can test with contains first.
        /// </summary>
        public object getObject(string code)
        {
            return _box[code];
        }

        public virtual void clear()
        {
            _box.Clear();
        }

        /// <summary>
        /// Only eight runtime types are written (Int32, String, Decimal, DateTime, DataSet,
        /// DataTable, Byte[], Boolean); anything else, such as Int64, throws Exp.
        /// </summary>
        public void toXml(XmlElement elem)
        {
            foreach (KeyValuePair<string, object> item in _box)
            {
                XmlElement felem = elem.OwnerDocument.CreateElement("field");
                elem.AppendChild(felem);
                felem.SetAttribute("name", item.Key);
                switch (item.Value.GetType().FullName)
                {
                    case "System.Int32":
                        felem.SetAttribute("type", "int");
                        felem.InnerText = item.Value.ToString();
                        break;
                    case "System.String":
                        felem.SetAttribute("type", "string");
                        felem.InnerText = item.Value.ToString();
                        break;
                    case "System.Decimal":
                        felem.SetAttribute("type", "decimal");
                        felem.InnerText = item.Value.ToString();
                        break;
                    case "System.DateTime":
                        felem.SetAttribute("type", "datetime");
                        felem.InnerText = ((DateTime)item.Value).ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                    case "System.Data.DataSet":
                        felem.SetAttribute("type", "dataset");
                        XmlDocument xmlDs = new XmlDocument();
                        XmlElement dsroot = xmlDs.CreateElement("dataset");
                        xmlDs.AppendChild(dsroot);
                        DataExtend.WriteToXml((DataSet)item.Value, dsroot);
                        // The nested document's markup becomes element text, so it is escaped
                        // here, and fromXml parses it again as a separate document.
                        felem.InnerText = xmlDs.InnerXml;
                        break;
                    case "System.Data.DataTable":
                        felem.SetAttribute("type", "table");
                        XmlDocument xmlTb = new XmlDocument();
                        XmlElement tbroot = xmlTb.CreateElement("table");
                        xmlTb.AppendChild(tbroot);
                        DataExtend.WriteToXml((DataTable)item.Value, tbroot);
                        felem.InnerText = xmlTb.InnerXml;
                        break;
                    case "System.Byte[]":
                        string val = Convert.ToBase64String((byte[])item.Value);
                        felem.SetAttribute("type", "bytes");
                        felem.InnerText = val;
                        break;
                    case "System.Boolean":
                        felem.SetAttribute("type", "bool");
                        // Booleans travel as 1 or 0, and fromXml treats only 1 as true.
                        felem.InnerText = (bool)item.Value ? "1" : "0";
                        break;
                    default:
                        throw new Exp("未知数据类型，请检查程序");
                }
            }
        }

        /// <summary>
        /// Empties the box first, so no earlier entry survives. A field name that appears twice
        /// keeps the later value.
        /// </summary>
        public void fromXml(XmlElement elem)
        {
            _box.Clear();
            XmlNodeList nlist = elem.SelectNodes("field");
            foreach (XmlElement felem in nlist)
            {
                string name = felem.GetAttribute("name");
                string type = felem.GetAttribute("type");
                switch (type)
                {
                    case "int":
                        _box[name] = int.Parse(felem.InnerText);
                        break;
                    case "string":
                        _box[name] = felem.InnerText;
                        break;
                    case "decimal":
                        _box[name] = decimal.Parse(felem.InnerText);
                        break;
                    case "datetime":
                        _box[name] = DateTime.ParseExact(felem.InnerText, "yyyy-MM-dd HH:mm:ss", null);
                        break;
                    case "dataset":
                        DataSet ds = new DataSet();
                        StringReader stream = new StringReader(felem.InnerText);
                        XmlDocument xmldoc1 = new XmlDocument();
                        // With the resolver set to null, loading the nested text fetches nothing
                        // external.
                        xmldoc1.XmlResolver = null;
                        xmldoc1.Load(stream);
                        stream.Close();
                        // The root must be named dataset, matching what toXml writes; the table
                        // case below likewise expects a table root.
                        XmlElement dselem = (XmlElement)xmldoc1.SelectSingleNode("dataset");
                        DataExtend.ReadFromXml(ds, dselem);
                        _box[name] = ds;
                        break;
                    case "table":
                        DataTable tb = new DataTable();
                        StringReader stream2 = new StringReader(felem.InnerText);
                        XmlDocument xmldoc2 = new XmlDocument();
                        xmldoc2.XmlResolver = null;
                        xmldoc2.Load(stream2);
                        stream2.Close();
                        XmlElement tbelem = (XmlElement)xmldoc2.SelectSingleNode("table");
                        DataExtend.ReadFromXml(tb, tbelem);
                        _box[name] = tb;
                        break;
                    case "bytes":
                        _box[name] = Convert.FromBase64String(felem.InnerText);
                        break;
                    case "bool":
                        _box[name] = int.Parse(felem.InnerText) == 1;
                        break;
                    default:
                        throw new Exp("数据类型错");
                }
            }
        }

        /// <summary>
        /// Writes key:value lines, leaving out keys that begin with $; TrPackage.ToString includes
        /// this text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> item in _box)
            {
                if( ! item.Key.StartsWith("$"))
                {
                    sb.Append(item.Key);
                    sb.Append(':');
                    sb.AppendLine(item.Value.ToString());
                }
            }
            return sb.ToString();
        }
    }
}
