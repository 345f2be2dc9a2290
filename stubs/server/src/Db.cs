// Stand-in for the application server: PostgreSQL access (one connection and transaction per
// request) and the column metadata read from the catalog (types, NOT NULL, captions, foreign keys).
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using Taldaria.Comm;

namespace wmserver
{
    public class Col
    {
        public string Name;
        public string Type;     // integer, numeric, character varying, timestamp without time zone
        public bool NotNull;
        public bool HasDef;
        public bool IsFk;
        public string Caption;

        public bool IsText { get { return Type == "character varying"; } }

        // Converts condition or box text to the column's type.
        public object Parse(string v)
        {
            switch (Type)
            {
                case "integer": return MyConvert.toInt32(v);
                case "numeric": return MyConvert.toDecimal(v);
                case "timestamp without time zone": return MyConvert.toDateTime(v);
                default: return v;
            }
        }
    }

    public class Db : IDisposable
    {
        public NpgsqlConnection Conn;
        NpgsqlTransaction _tx;

        public Db(string cs)
        {
            Conn = new NpgsqlConnection(cs);
            Conn.Open();
            _tx = Conn.BeginTransaction();
        }

        public void Commit()
        {
            _tx.Commit();
        }

        public void Dispose()
        {
            Conn.Dispose();
        }

        // Values go as parameters @p0, @p1...
        public NpgsqlCommand Cmd(string sql, object[] ps)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, Conn, _tx);
            for (int i = 0; i < ps.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, ps[i] ?? DBNull.Value);
            return cmd;
        }

        public int Exec(string sql, params object[] ps)
        {
            using (NpgsqlCommand cmd = Cmd(sql, ps))
                return cmd.ExecuteNonQuery();
        }

        public object Scalar(string sql, params object[] ps)
        {
            using (NpgsqlCommand cmd = Cmd(sql, ps))
                return cmd.ExecuteScalar();
        }

        // Rows of sql as a table named name; captions from the column comments, NULLs as the
        // type's empty value (the client casts without checking for DBNull).
        public DataTable Query(string name, string sql, params object[] ps)
        {
            DataTable tb = new DataTable(name);
            tb.ExtendedProperties["caption"] = "";
            using (NpgsqlCommand cmd = Cmd(sql, ps))
            using (NpgsqlDataReader rd = cmd.ExecuteReader())
            {
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    DataColumn col = tb.Columns.Add(rd.GetName(i), rd.GetFieldType(i));
                    col.Caption = Meta.Caption(name, col.ColumnName);
                }
                while (rd.Read())
                {
                    object[] vals = new object[rd.FieldCount];
                    rd.GetValues(vals);
                    DataRow row = tb.Rows.Add(vals);
                    DataFuns.NoNullDataRow(row);
                }
            }
            tb.AcceptChanges();
            return tb;
        }
    }

    public static class Meta
    {
        // table -> column -> Col, in column order
        static Dictionary<string, Dictionary<string, Col>> _tables;
        // column name -> first caption found in any table, for computed columns (quantity, cust_name...)
        static Dictionary<string, string> _captions;

        public static void Load(string cs)
        {
            _tables = new Dictionary<string, Dictionary<string, Col>>();
            _captions = new Dictionary<string, string>();
            using (NpgsqlConnection conn = new NpgsqlConnection(cs))
            {
                conn.Open();
                string sql = "select c.relname::varchar, a.attname::varchar, a.atttypid::regtype::varchar, a.attnotnull, a.atthasdef, "
                    + "col_description(c.oid, a.attnum)::varchar, exists(select 1 from pg_constraint k where k.conrelid = c.oid "
                    + "and k.contype = 'f' and a.attnum = any(k.conkey)) "
                    + "from pg_class c join pg_namespace n on n.oid = c.relnamespace join pg_attribute a on a.attrelid = c.oid "
                    + "where n.nspname = 'public' and c.relkind in ('r', 'v') and a.attnum > 0 and not a.attisdropped "
                    + "order by c.relname, a.attnum";
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                using (NpgsqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        Col c = new Col();
                        c.Name = rd.GetString(1);
                        c.Type = rd.GetString(2);
                        c.NotNull = rd.GetBoolean(3);
                        c.HasDef = rd.GetBoolean(4);
                        c.Caption = rd.IsDBNull(5) ? null : rd.GetString(5);
                        c.IsFk = rd.GetBoolean(6);
                        string tb = rd.GetString(0);
                        if (!_tables.ContainsKey(tb))
                            _tables[tb] = new Dictionary<string, Col>();
                        _tables[tb][c.Name] = c;
                        if (c.Caption != null && !_captions.ContainsKey(c.Name))
                            _captions[c.Name] = c.Caption;
                    }
                }
            }
        }

        public static Dictionary<string, Col> Table(string name)
        {
            Dictionary<string, Col> m;
            return _tables.TryGetValue(name, out m) ? m : null;
        }

        // "X.text" takes X's caption.
        public static string Caption(string table, string col)
        {
            string c = col.EndsWith(CommConst.TEXT_POSTFIX) ? col.Substring(0, col.Length - CommConst.TEXT_POSTFIX.Length) : col;
            Dictionary<string, Col> m = Table(table);
            Col x;
            if (m != null && m.TryGetValue(c, out x) && x.Caption != null)
                return x.Caption;
            string s;
            return _captions.TryGetValue(c, out s) ? s : col;
        }
    }
}
