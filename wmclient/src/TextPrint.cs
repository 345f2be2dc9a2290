using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Misc;

namespace wmclient
{
    /// <summary>
    /// Writes receipt text from a print format: each line of a section with {column} (or
    /// {column,width}) replaced by the row's value.
    /// </summary>
    public class TextPrint
    {
        private static readonly Regex FLD = new Regex(@"\{([^{},]+)(,\s*-?\d+)?\}");

        private TextWriter _wr;

        public TextPrint(TextWriter wr)
        {
            _wr = wr;
        }

        /// <summary>
        /// Fetches the format fmtName ("tran.xxx") through tran/get_prtfmt and splits its text into
        /// a table of (section, line) rows, section being the last "[head]", "[body]" or "[tail]"
        /// line above.
        /// </summary>
        public static DataTable getTableFmt(string fmtName)
        {
            int pos = fmtName.IndexOf('.');
            TrPackage pg = new TrPackage(pos < 0 ? fmtName : fmtName.Substring(0, pos), CommConst.FUN_GETPRTFMT);
            pg.addObject(CommConst.FMT_NAME, fmtName);
            TrPackage rsp = ClientCtx.DEFAULT.CliComm.callTran(pg);
            DataTable tb = rsp.TranDataSet.Tables[CommConst.TB_PRTFMT];
            if (tb == null || tb.Rows.Count == 0)
            {
                throw new Exp(String.Format("找不到打印格式[{0}]", fmtName));
            }

            DataTable fmt = new DataTable(fmtName);
            fmt.Columns.Add("section", typeof(string));
            fmt.Columns.Add("line", typeof(string));
            string[] lines = ((string)tb.Rows[0]["fmt_cont"]).Replace("\r\n", "\n").Split('\n');
            // A final newline leaves one empty piece that is not a line of the format.
            int cnt = lines.Length > 0 && lines[lines.Length - 1].Length == 0 ? lines.Length - 1 : lines.Length;
            string section = null;
            for (int i = 0; i < cnt; i++)
            {
                string line = lines[i];
                string name = line.Trim();
                if (name == "[head]" || name == "[body]" || name == "[tail]")
                {
                    section = name.Substring(1, 4);
                }
                else if (section != null)
                {
                    fmt.Rows.Add(section, line);
                }
            }
            return fmt;
        }

        /// <summary>
        /// Writes the lines of section with row's values; a {name} that is not a column of row is
        /// left as written.
        /// </summary>
        public void PrintFmt(DataTable fmt, string section, DataRow row)
        {
            foreach (DataRow fr in fmt.Rows)
            {
                if (!section.Equals(fr["section"]))
                    continue;
                string line = FLD.Replace((string)fr["line"], m =>
                {
                    string col = m.Groups[1].Value.Trim();
                    if (!row.Table.Columns.Contains(col))
                        return m.Value;
                    return String.Format("{0" + m.Groups[2].Value.Replace(" ", "") + "}", toText(row[col]));
                });
                _wr.WriteLine(line);
            }
        }

        private static string toText(object value)
        {
            if (value is decimal)
                return ((decimal)value).ToString("0.00");
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm");
            return Convert.ToString(value);
        }

        public void Close()
        {
            _wr.Flush();
            _wr.Close();
        }
    }
}
