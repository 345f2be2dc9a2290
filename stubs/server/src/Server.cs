// Stand-in for the application server: sessions and the transactions the client calls, each
// answer computed from PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;
using Taldaria.Comm;
using Taldaria.Misc;

namespace wmserver
{
    public class Server
    {
        class Session
        {
            public int Id;
            public string Name, Login;
        }

        string _cs;
        Dictionary<string, Session> _sessions = new Dictionary<string, Session>();

        public Server(string cs)
        {
            _cs = cs;
            Meta.Load(cs);
            TableStruct.DEFAULT.newTable(CommConst.TB_PROPERTY);
        }

        // PostgreSQL refusals in the words the client shows; anything else by its own message.
        public string ErrorText(TrPackage req, Exception e)
        {
            PostgresException pe = e as PostgresException;
            if (pe == null)
                return e.Message;
            Match m = Regex.Match(pe.Detail ?? "", @"\((.+?)\)=\((.*?)\)");
            switch (pe.SqlState)
            {
                case "23505":
                    return String.Format("[{0}]重复：{1}", Meta.Caption(pe.TableName, m.Groups[1].Value), m.Groups[2].Value);
                case "23503":
                    if (req._funCode == "delete")
                        return "记录已被引用，不能删除";
                    return String.Format("[{0}]不存在：{1}", Meta.Caption(pe.TableName, m.Groups[1].Value), m.Groups[2].Value);
                case "23502":
                    return String.Format("[{0}]不能为空", Meta.Caption(pe.TableName, pe.ColumnName));
                default:
                    return pe.MessageText;
            }
        }

        public void Handle(bool auth, TrPackage req, TrPackage rsp)
        {
            string tran = req._tranCode, fun = req._funCode;
            Exp.LOG.Info("{0}/{1}", tran, fun);
            if (auth)
            {
                if (tran != "login" || fun != CommConst.FUN_CUSTOM_LOGIN)
                    throw new Exp("会话无效，请重新登录");
                Login(req, rsp);
                return;
            }
            Session ses;
            string sid = req.getObjectEx(CommConst.CM_SESSION) as string;
            lock (_sessions)
            {
                if (sid == null || !_sessions.TryGetValue(sid, out ses))
                    throw new Exp("会话无效，请重新登录");
                if (tran == "login")
                {
                    if (fun == "logout")
                        _sessions.Remove(sid);
                    return;
                }
            }
            using (Db db = new Db(_cs))
            {
                if (tran == "system")
                    SysTran(db, ses, req, rsp);
                else
                    Tran(db, req, rsp);
                db.Commit();
            }
        }

        void Login(TrPackage req, TrPackage rsp)
        {
            using (Db db = new Db(_cs))
            {
                DataTable tb = db.Query("sys_user", "select user_id, user_name, user_login, password from sys_user where user_login = @p0",
                    req.getObjectEx("user") as string ?? "");
                if (tb.Rows.Count == 0 || !String.Equals((string)tb.Rows[0]["password"], req.getObjectEx("password") as string,
                    StringComparison.OrdinalIgnoreCase))
                    throw new Exp("用户名或密码错误");
                Session ses = new Session();
                ses.Id = (int)tb.Rows[0]["user_id"];
                ses.Name = (string)tb.Rows[0]["user_name"];
                ses.Login = (string)tb.Rows[0]["user_login"];
                string sid = Guid.NewGuid().ToString("N");
                lock (_sessions)
                    _sessions[sid] = ses;
                rsp.addObject(CommConst.CM_SESSION, sid);
            }
        }

        void SysTran(Db db, Session ses, TrPackage req, TrPackage rsp)
        {
            DataSet ds = rsp.TranDataSet;
            switch (req._funCode)
            {
                case "cli_init":
                    TbDef called = Trans.ByTable["called"];
                    ds.Tables.Add(Select(db, called, "a.call_id in (select call_id from called order by call_id desc limit 50)"));
                    ds.Tables.Add(db.Query(CommConst.TB_SELECTION, "select sel_name, item_code, item_name from sys_selection order by sel_name, item_code"));
                    PropTb info = new PropTb();
                    info.Name = CommConst.TB_SYSINFO;
                    info[CommConst.INFO_USER_ID] = ses.Id.ToString();
                    info[CommConst.INFO_USER_NAME] = ses.Name;
                    info[CommConst.INFO_USER_LOGIN] = ses.Login;
                    foreach (DataRow r in db.Query("sys_info", "select name, value from sys_info").Rows)
                        info[(string)r["name"]] = (string)r["value"];
                    ds.Tables.Add(info.writeToTb());
                    break;
                case "get_tran":
                    GetTran(db, (string)req.getObject(CommConst.CM_TRAN_CODE), rsp);
                    break;
                case CommConst.FUN_OPEN_MODEL:
                    string model = (string)req.getObject(CommConst.CM_MODEL);
                    TbDef t;
                    if (Trans.ByTable.TryGetValue(model, out t))
                        ds.Tables.Add(Select(db, t, "false"));
                    else if (Meta.Table(model) != null)
                        ds.Tables.Add(db.Query(model, "select * from " + model + " where false"));
                    else
                        throw new Exp(String.Format("模型[{0}]不存在", model));
                    break;
                case "query_any":
                    string sql = ((string)req.getObject(CommConst.TR_SQL)).Trim();
                    if (!sql.StartsWith("select", StringComparison.OrdinalIgnoreCase))
                        throw new Exp("只能执行查询语句");
                    db.Exec("set transaction read only");
                    ds.Tables.Add(db.Query((string)req.getObject(CommConst.QRY_TABLE), sql));
                    break;
                default:
                    throw new Exp(String.Format("功能[system/{0}]不存在", req._funCode));
            }
        }

        TranDef GetTranDef(string code)
        {
            TranDef td;
            if (!Trans.ByCode.TryGetValue(code, out td))
                throw new Exp(String.Format("交易[{0}]不存在", code));
            return td;
        }

        // The rows of t matching where, with the selection properties the client's grids use.
        DataTable Select(Db db, TbDef t, string where, params object[] ps)
        {
            return SelectLimit(db, t, where, "", ps);
        }

        DataTable SelectLimit(Db db, TbDef t, string where, string limit, params object[] ps)
        {
            return Decorate(t, db.Query(t.Name, t.Sql + " where " + where + " order by " + t.Order + limit, ps));
        }

        static DataTable Decorate(TbDef t, DataTable tb)
        {
            foreach (string s in t.Sels)
            {
                string[] kv = s.Split(':');
                tb.Columns[kv[0]].ExtendedProperties[CommConst.TR_SELECTION] = kv[1];
            }
            return tb;
        }

        DataRow MainRow(TranDef td, TrPackage req)
        {
            DataTable tb = req.TranDataSet.Tables[td.Main.Name];
            if (tb == null || tb.Rows.Count == 0)
                throw new Exp(String.Format("请求中没有[{0}]记录", td.Main.Name));
            return tb.Rows[0];
        }

        static object KeyOf(DataRow row, string key)
        {
            return row.RowState == DataRowState.Deleted ? row[key, DataRowVersion.Original] : row[key];
        }

        void GetTran(Db db, string code, TrPackage rsp)
        {
            TranDef td = GetTranDef(code);
            TableStruct ts = TableStruct.DEFAULT;
            DataSet fmt = new DataSet("fmt");
            DataSet cnt = new DataSet("cnt");
            List<TbDef> tbs = new List<TbDef>();
            tbs.Add(td.Main);
            tbs.AddRange(td.Children);

            DataTable tb = ts.newTable(CommConst.TR_TRAN_INFO);
            tb.Rows.Add(td.Code, td.Name, td.Main.Name);
            fmt.Tables.Add(tb);

            tb = ts.newTable(CommConst.TR_FUN);
            foreach (string f in td.Funs.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = f.Split(',');
                DataRow r = tb.Rows.Add();
                DataFuns.InitDataRow(r);
                r["name"] = p[0];
                r["type"] = p[1];
                r["text"] = p[2];
                r["confirm"] = p.Length > 3 ? p[3] : "";
            }
            fmt.Tables.Add(tb);

            tb = ts.newTable(CommConst.TR_CHILDTB);
            foreach (TbDef c in td.Children)
                tb.Rows.Add(td.Main.Name, c.Name);
            fmt.Tables.Add(tb);

            DataTable tbinfo = ts.newTable(CommConst.TR_TBINFO);
            fmt.Tables.Add(tbinfo);
            foreach (TbDef t in tbs)
            {
                tbinfo.Rows.Add(t.Name, t.Title, t.ReadOnly ? "true" : "false", "", t.Lock, "", "");
                cnt.Tables.Add(Select(db, t, "false"));
            }
            if (td.Code == "out_order")
            {
                TbDef menu = Trans.ByTable["menu_item"];
                tbinfo.Rows.Add(menu.Name, "菜单", "false", "", "", "", "");
                cnt.Tables.Add(Decorate(menu, db.Query("menu_item", "select *, 1.0 as quantity, '' as remark from menu_item where false")));
                // CustPanel's customer type combo
                fmt.Tables.Add(db.Query("sel_cust_type", Trans.Sels["sel_cust_type"]));
            }

            List<string> cols = new List<string>(), notnull = new List<string>();
            foreach (Col c in Meta.Table(td.Main.Name).Values)
            {
                cols.Add(c.Name);
                if (c.NotNull && c.IsText && !(c.Name == td.Main.Key && td.Main.KeyKind != TbDef.KEY_USER))
                    notnull.Add(c.Name);
            }
            tb = ts.newTable(CommConst.TR_PANEL);
            tb.Rows.Add(td.Main.Name, CommConst.TR_QUERY, String.Join(",", cols));
            fmt.Tables.Add(tb);
            tb = ts.newTable(CommConst.TR_PNL_INFO);
            tb.Rows.Add(td.Main.Name, CommConst.TR_EDIT, "", String.Join(",", notnull));
            fmt.Tables.Add(tb);

            foreach (DataTable t in cnt.Tables)
            {
                foreach (DataColumn c in t.Columns)
                {
                    string sel = c.ExtendedProperties[CommConst.TR_SELECTION] as string;
                    if (sel != null && fmt.Tables[sel] == null)
                        fmt.Tables.Add(db.Query(sel, Trans.Sels[sel]));
                }
            }
            rsp.addObject(CommConst.CM_TRAN_FMT, fmt);
            rsp.addObject(CommConst.CM_TRAN_CNT, cnt);
        }

        void Tran(Db db, TrPackage req, TrPackage rsp)
        {
            TranDef td = GetTranDef(req._tranCode);
            TbDef main = td.Main;
            DataSet ds = rsp.TranDataSet;
            DataRow row;
            switch (req._tranCode + "/" + req._funCode)
            {
                case "called/insert":
                    object id = db.Scalar("insert into called (call_time, phone_num) values (now(), @p0) returning call_id",
                        (string)req.getObject("phone_num"));
                    ds.Tables.Add(Select(db, main, "a.call_id = @p0", id));
                    return;
                case "cash_line/insert":
                    List<int> ids = new List<int>();
                    foreach (DataRow r in req.TranDataSet.Tables[main.Name].Rows)
                    {
                        ids.Add((int)db.Scalar("insert into cash_line (line_time, line_type, bill_type, bill_code, amt_ys, amt_ss, amt_sk, "
                            + "amt_zk, amt_zl) values (now(), @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) returning line_id", "收款",
                            r["bill_type"], r["bill_code"], r["amt_ys"], r["amt_ss"], r["amt_sk"], r["amt_zk"], r["amt_zl"]));
                    }
                    ds.Tables.Add(Select(db, main, "a.line_id = any(@p0)", ids.ToArray()));
                    return;
                case "cash_line/invalid":
                    row = MainRow(td, req);
                    id = db.Scalar("insert into cash_line (line_time, line_type, bill_type, bill_code, amt_ys, amt_ss, amt_sk, amt_zk, amt_zl) "
                        + "select now(), @p0, bill_type, bill_code, -amt_ys, -amt_ss, -amt_sk, -amt_zk, -amt_zl from cash_line "
                        + "where bill_type = @p1 and bill_code = @p2 and line_type = @p3 order by line_id desc limit 1 returning line_id",
                        "作废", row["bill_type"], row["bill_code"], "收款");
                    if (id == null)
                        throw new Exp("找不到该单据的收款记录");
                    ds.Tables.Add(Select(db, main, "a.line_id = @p0", id));
                    return;
                case "statistics/refresh":
                    if (!req.contains("date_from"))
                        break;
                    ds.Tables.Add(Select(db, main, "a.stat_date between @p0 and @p1",
                        ((DateTime)req.getObject("date_from")).ToString(CommConst.CM_DATE_FORMAT),
                        ((DateTime)req.getObject("date_to")).ToString(CommConst.CM_DATE_FORMAT)));
                    return;
                case "out_order/get_cust_by_phone":
                    CustTables(db, "(select max(cust_id) from customer where phone_num = @p0)", (string)req.getObject("phone"), ds);
                    return;
                case "out_order/get_cust_by_order":
                    CustTables(db, "@p0", MainRow(td, req)["cust_id"], ds);
                    return;
                case "out_order/get_cust_addr":
                    ds.Tables.Add(Select(db, Trans.ByTable["cust_addr"], "a.cust_id = @p0", req.getObject("cust_id")));
                    return;
                case "out_order/insert":
                case "out_order/update":
                    SaveOutOrder(db, td, req, ds);
                    return;
                case "out_order/prov":
                    SetStatus(db, td, req, ds, 0, 1);
                    return;
                case "out_order/unprov":
                    SetStatus(db, td, req, ds, 1, 0);
                    return;
                case "in_order/pos":
                    SetStatus(db, td, req, ds, 0, 2);
                    return;
                case "in_order/invalid":
                    SetStatus(db, td, req, ds, 2, 9);
                    return;
            }

            Dictionary<string, Col> cols = Meta.Table(main.Name);
            switch (req._funCode)
            {
                case CommConst.FUN_REFRESH:
                    List<string> where = new List<string>();
                    List<object> ps = new List<object>();
                    where.Add("true");
                    DataTable cond = req.TranDataSet.Tables[CommConst.QRY_CONDITION];
                    if (cond != null)
                    {
                        foreach (DataRow r in cond.Rows)
                        {
                            string f = r["field"] as string ?? "", op = r["operator"] as string ?? "", v = r["value"] as string ?? "";
                            Col c;
                            if (!cols.TryGetValue(f, out c))
                                throw new Exp(String.Format("查询字段[{0}]不存在", f));
                            string p = "@p" + ps.Count;
                            switch (op)
                            {
                                case "=": case ">": case "<": case ">=": case "<=":
                                    where.Add("a." + f + " " + op + " " + p);
                                    ps.Add(c.Parse(v));
                                    break;
                                case CommConst.QRY_OPR_LIKE:
                                    where.Add("a." + f + "::varchar like '%' || " + p + " || '%'");
                                    ps.Add(v);
                                    break;
                                case CommConst.QRY_OPR_START:
                                    where.Add("a." + f + "::varchar like " + p + " || '%'");
                                    ps.Add(v);
                                    break;
                                default:
                                    throw new Exp(String.Format("查询条件[{0}]不支持", op));
                            }
                        }
                    }
                    ds.Tables.Add(Select(db, main, String.Join(" and ", where), ps.ToArray()));
                    break;
                case CommConst.FUN_GET_CHILDTB:
                    TbDef child = Trans.Child(td, (string)req.getObject(CommConst.TR_CHILDTB));
                    Exp.assertNotNull(child, "子表不存在");
                    ds.Tables.Add(Select(db, child, "a." + main.Key + " = @p0", MainRow(td, req)[main.Key]));
                    break;
                case "insert":
                case "update":
                    object key = SaveTran(db, td, req, req._funCode == "insert");
                    Reply(db, td, key, ds);
                    break;
                case "delete":
                    foreach (DataRow r in req.TranDataSet.Tables[main.Name].Rows)
                        db.Exec("delete from " + main.Name + " where " + main.Key + " = @p0", KeyOf(r, main.Key));
                    ds.Tables.Add(Select(db, main, "false"));
                    break;
                case CommConst.FUN_GET_BY_KEY:
                    ds.Tables.Add(Select(db, main, "a." + main.Key + " = @p0", cols[main.Key].Parse((string)req.getObject("value"))));
                    break;
                case CommConst.FUN_AUTO_COMPLETE:
                    where = new List<string>();
                    where.Add("a." + main.Key + "::varchar like @p0 || '%'");
                    foreach (Col c in cols.Values)
                    {
                        if (c.IsText && (c.Name.EndsWith("_name") || c.Name == "phone_num"))
                            where.Add("a." + c.Name + " like @p0 || '%'");
                    }
                    ds.Tables.Add(SelectLimit(db, main, "(" + String.Join(" or ", where) + ")", " limit " + CommConst.AUTO_COMP_NUM,
                        req.getObjectEx(CommConst.AUTO_COMP_TEXT) as string ?? ""));
                    break;
                case CommConst.FUN_GETPRTFMT:
                    string name = req.getObjectEx(CommConst.FMT_NAME) as string;
                    if (name != null)
                        ds.Tables.Add(db.Query(CommConst.TB_PRTFMT, "select fmt_name, fmt_cont from print_format where fmt_name = @p0", name));
                    else
                        ds.Tables.Add(db.Query(CommConst.TB_PRTFMT, "select fmt_name, fmt_cont from print_format "
                            + "where left(fmt_name, length(@p0)) = @p0 order by fmt_name", td.Code + "."));
                    break;
                case CommConst.FUN_UPDPRTFMT:
                    List<string> names = new List<string>();
                    foreach (DataRow r in req.TranDataSet.Tables[CommConst.TB_PRTFMT].Rows)
                    {
                        db.Exec("insert into print_format (fmt_name, fmt_cont) values (@p0, @p1) "
                            + "on conflict (fmt_name) do update set fmt_cont = excluded.fmt_cont", r["fmt_name"], r["fmt_cont"]);
                        names.Add((string)r["fmt_name"]);
                    }
                    ds.Tables.Add(db.Query(CommConst.TB_PRTFMT, "select fmt_name, fmt_cont from print_format where fmt_name = any(@p0) "
                        + "order by fmt_name", (object)names.ToArray()));
                    break;
                default:
                    throw new Exp(String.Format("功能[{0}/{1}]不存在", req._tranCode, req._funCode));
            }
        }

        // Main row (insert or update by the fun) and the child rows by their states; returns the key.
        object SaveTran(Db db, TranDef td, TrPackage req, bool insert)
        {
            object key = SaveRow(db, td.Main, MainRow(td, req), insert, null, null);
            foreach (TbDef c in td.Children)
            {
                DataTable tb = req.TranDataSet.Tables[c.Name];
                if (tb == null)
                    continue;
                foreach (DataRow r in tb.Rows)
                {
                    switch (r.RowState)
                    {
                        case DataRowState.Added:
                        case DataRowState.Modified:
                            SaveRow(db, c, r, r.RowState == DataRowState.Added, td.Main.Key, key);
                            break;
                        case DataRowState.Deleted:
                            db.Exec("delete from " + c.Name + " where " + c.Key + " = @p0", KeyOf(r, c.Key));
                            break;
                    }
                }
            }
            return key;
        }

        // The saved main row and its children, re-read.
        void Reply(Db db, TranDef td, object key, DataSet ds)
        {
            ds.Tables.Add(Select(db, td.Main, "a." + td.Main.Key + " = @p0", key));
            foreach (TbDef c in td.Children)
                ds.Tables.Add(Select(db, c, "a." + td.Main.Key + " = @p0", key));
        }

        // Inserts or updates one row of t from the row's columns that the table has; the parent
        // column fk (of a child table) gets fkVal. Returns the row's key.
        object SaveRow(Db db, TbDef t, DataRow row, bool insert, string fk, object fkVal)
        {
            List<string> names = new List<string>();
            List<object> vals = new List<object>();
            object key = null;
            if (!insert)
                key = row[t.Key];
            else if (t.KeyKind == TbDef.KEY_ORDER)
            {
                string prefix = t.Prefix + DateTime.Now.ToString("yyyyMMdd");
                // Held until commit, so concurrent inserts take consecutive numbers.
                db.Exec("select pg_advisory_xact_lock(hashtext(@p0))", t.Name);
                int seq = (int)db.Scalar("select coalesce(max(substr(order_code, 10)::int4), 0) + 1 from " + t.Name
                    + " where left(order_code, 9) = @p0", prefix);
                key = prefix + seq.ToString("0000");
            }
            foreach (Col c in Meta.Table(t.Name).Values)
            {
                object v;
                if (c.Name == t.Key)
                {
                    if (!insert || t.KeyKind == TbDef.KEY_SERIAL)
                        continue;
                    v = t.KeyKind == TbDef.KEY_ORDER ? key : row[c.Name];
                }
                else if (c.Name == fk)
                    v = fkVal;
                else if (t.KeyKind == TbDef.KEY_ORDER && (c.Name == "status" || c.Name == "order_time"))
                {
                    if (!insert)
                        continue;
                    v = c.Name == "status" ? (object)0 : DateTime.Now;
                }
                else if (row.Table.Columns.Contains(c.Name))
                    v = row[c.Name];
                else
                    continue;
                if (c.IsFk && (v is string && ((string)v).Length == 0 || v is int && (int)v == 0))
                    v = DBNull.Value;
                if (c.NotNull && c.IsText && (v == DBNull.Value || v is string && ((string)v).Trim().Length == 0))
                    throw new Exp(String.Format("[{0}]不能为空", c.Caption));
                if (v == DBNull.Value && c.HasDef)
                    continue;
                names.Add(c.Name);
                vals.Add(v);
            }
            if (insert)
            {
                List<string> ps = new List<string>();
                for (int i = 0; i < vals.Count; i++)
                    ps.Add("@p" + i);
                return db.Scalar("insert into " + t.Name + " (" + String.Join(", ", names) + ") values (" + String.Join(", ", ps)
                    + ") returning " + t.Key, vals.ToArray());
            }
            List<string> sets = new List<string>();
            for (int i = 0; i < names.Count; i++)
                sets.Add(names[i] + " = @p" + i);
            vals.Add(key);
            if (sets.Count > 0 && db.Exec("update " + t.Name + " set " + String.Join(", ", sets) + " where " + t.Key + " = @p" + names.Count,
                vals.ToArray()) == 0)
                throw new Exp("记录不存在或已被删除");
            return key;
        }

        // customer (0/1 row) and cust_addr of the customer whose id is the SQL expression idExpr.
        void CustTables(Db db, string idExpr, object p, DataSet ds)
        {
            ds.Tables.Add(Select(db, Trans.ByTable["customer"], "a.cust_id = " + idExpr, p));
            ds.Tables.Add(Select(db, Trans.ByTable["cust_addr"], "a.cust_id = " + idExpr, p));
        }

        // Takeout order with its customer (new when unknown) and address (found or added).
        void SaveOutOrder(Db db, TranDef td, TrPackage req, DataSet ds)
        {
            DataTable ct = req.TranDataSet.Tables["customer"];
            if (ct == null || ct.Rows.Count == 0)
                throw new Exp("请求中没有[customer]记录");
            DataRow cust = ct.Rows[0];
            int custId = cust["cust_id"] is int ? (int)cust["cust_id"] : 0;
            string phone = cust["phone_num"] as string ?? "";
            if (custId != 0)
                db.Exec("update customer set cust_name = @p0, phone_num = @p1, cust_type = @p2 where cust_id = @p3", cust["cust_name"], phone,
                    cust["cust_type"] as string == "" ? DBNull.Value : cust["cust_type"], custId);
            else
            {
                object found = db.Scalar("select max(cust_id) from customer where phone_num = @p0", phone);
                custId = found is int ? (int)found : (int)SaveRow(db, Trans.ByTable["customer"], cust, true, null, null);
            }
            int addrId = 0;
            string addr = (req.getObjectEx("address") as string ?? "").Trim();
            if (addr.Length > 0)
            {
                object found = db.Scalar("select min(addr_id) from cust_addr where cust_id = @p0 and addr = @p1", custId, addr);
                addrId = found is int ? (int)found : (int)db.Scalar("insert into cust_addr (cust_id, addr) values (@p0, @p1) returning addr_id",
                    custId, addr);
            }
            DataRow row = MainRow(td, req);
            row["cust_id"] = custId;
            row["phone_num"] = phone;
            row["address"] = addrId;
            row["amount"] = (decimal)row["amount_all"] - (decimal)row["discount"];
            object key = SaveTran(db, td, req, req._funCode == "insert");
            Reply(db, td, key, ds);
            CustTables(db, "@p0", custId, ds);
        }

        // commitProc functions: the order must be in status from; pos also saves amount, discount.
        void SetStatus(Db db, TranDef td, TrPackage req, DataSet ds, int from, int to)
        {
            DataRow row = MainRow(td, req);
            object key = row[td.Main.Key];
            int n;
            if (req._funCode == "pos")
                n = db.Exec("update in_order set status = @p0, amount = @p1, discount = @p2 where order_code = @p3 and status = @p4",
                    to, row["amount"], row["discount"], key, from);
            else
                n = db.Exec("update " + td.Main.Name + " set status = @p0 where order_code = @p1 and status = @p2", to, key, from);
            if (n == 0)
                throw new Exp("单据状态不对");
            ds.Tables.Add(Select(db, td.Main, "a.order_code = @p0", key));
        }
    }
}
