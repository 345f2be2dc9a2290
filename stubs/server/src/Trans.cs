// Stand-in for the application server: the transaction metadata (tables, keys, select SQL with the
// "X.text" joins, selections, toolbar functions) that drives the generic functions in Server.cs.
using System.Collections.Generic;

namespace wmserver
{
    public class TbDef
    {
        public const int KEY_USER = 0;      // typed by the user
        public const int KEY_SERIAL = 1;    // serial, assigned by the database
        public const int KEY_ORDER = 2;     // order code Prefix + yyyyMMdd + 4-digit sequence

        public string Name, Key, Title, Sql, Order, Lock, Prefix;
        public int KeyKind;
        public bool ReadOnly = true;
        public string[] Sels = new string[0];   // "column:sel_name"

        // Sql selects from the table aliased "a", so conditions can name a.column.
        public TbDef(string name, string key, int kind, string title)
        {
            Name = name;
            Key = key;
            KeyKind = kind;
            Title = title;
            Sql = "select a.* from " + name + " a";
            Order = "a." + key;
            Lock = kind == KEY_USER ? "" : key;
        }
    }

    public class TranDef
    {
        public string Code, Name;
        public TbDef Main;
        public TbDef[] Children = new TbDef[0];
        public string Funs;     // "name,type,text[,confirm];..."

        public TranDef(string code, string name, TbDef main, string funs)
        {
            Code = code;
            Name = name;
            Main = main;
            Funs = funs;
        }
    }

    public static class Trans
    {
        const string EDIT = "refresh,refresh,刷新;query,query,查询;insert,insert,新增;update,update,修改;delete,delete,删除,true";
        const string ORDER = "refresh,refresh,刷新;query,query,查询;insert,insert,新增;update,update,修改;";
        const string PRINT = "print,print,打印;preview,print,预览;prtsetup,custom,打印格式";
        const string ORDER_SQL = "a.order_time desc, a.order_code desc";
        const string ITEM_SQL = "select a.*, m.item_name as \"food_code.text\" from {0} a left join menu_item m on m.item_code = a.food_code";

        public static Dictionary<string, TranDef> ByCode = new Dictionary<string, TranDef>();
        public static Dictionary<string, TbDef> ByTable = new Dictionary<string, TbDef>();

        // sel_<name> -> SQL giving item_code (the column's type), item_name
        public static Dictionary<string, string> Sels = new Dictionary<string, string>
        {
            { "sel_cust_type", "select type_code as item_code, type_name as item_name from cust_type order by 1" },
            { "sel_food_type", "select type_code as item_code, type_name as item_name from food_type order by 1" },
            { "sel_unit", "select unit_code as item_code, unit_name as item_name from unit order by 1" },
            { "sel_disc_flag", "select item_code::int4, item_name from sys_selection where sel_name = 'disc_flag' order by 1" },
            { "sel_order_status", "select item_code::int4, item_name from sys_selection where sel_name = 'order_status' order by 1" },
        };

        static Trans()
        {
            TbDef t;
            Add("unit", "计量单位", new TbDef("unit", "unit_code", TbDef.KEY_USER, "计量单位"), EDIT);
            Add("food_type", "菜品类别", new TbDef("food_type", "type_code", TbDef.KEY_USER, "菜品类别"), EDIT);
            t = new TbDef("menu_item", "item_code", TbDef.KEY_USER, "菜品");
            t.Sql = "select a.*, t.type_name as \"item_type.text\", u.unit_name as \"unit.text\" from menu_item a "
                + "left join food_type t on t.type_code = a.item_type left join unit u on u.unit_code = a.unit";
            t.Sels = new string[] { "item_type:sel_food_type", "unit:sel_unit", "disc_flag:sel_disc_flag" };
            Add("menu", "菜品管理", t, EDIT);
            Add("comm_rmk", "常用备注", new TbDef("comm_rmk", "rmk_code", TbDef.KEY_USER, "常用备注"), EDIT);
            Add("cust_type", "客户分类", new TbDef("cust_type", "type_code", TbDef.KEY_USER, "客户分类"), EDIT);

            t = new TbDef("customer", "cust_id", TbDef.KEY_SERIAL, "客户");
            t.Sql = "select a.*, t.type_name as \"cust_type.text\" from customer a left join cust_type t on t.type_code = a.cust_type";
            t.Sels = new string[] { "cust_type:sel_cust_type" };
            TbDef c = new TbDef("cust_addr", "addr_id", TbDef.KEY_SERIAL, "地址");
            c.Lock = "addr_id,cust_id";
            c.ReadOnly = false;
            Add("customer", "客户信息", t, EDIT).Children = new TbDef[] { c };

            t = new TbDef("in_order", "order_code", TbDef.KEY_ORDER, "店内订单");
            t.Prefix = "N";
            t.Order = ORDER_SQL;
            t.Lock = "order_code,order_time,status,amount_all,amount_nd,amount";
            t.Sels = new string[] { "status:sel_order_status" };
            c = new TbDef("ino_item", "item_id", TbDef.KEY_SERIAL, "菜品明细");
            c.Sql = string.Format(ITEM_SQL, "ino_item");
            c.Lock = "item_id,order_code,amount";
            Add("in_order", "店内订单", t, ORDER + "pos,proc,收款;invalid,proc,作废,true;" + PRINT).Children = new TbDef[] { c };

            t = new TbDef("out_order", "order_code", TbDef.KEY_ORDER, "外卖订单");
            t.Prefix = "W";
            t.Order = ORDER_SQL;
            t.Sql = "select a.*, c.cust_name as \"cust_id.text\", d.addr as \"address.text\" from out_order a "
                + "left join customer c on c.cust_id = a.cust_id left join cust_addr d on d.addr_id = a.address";
            t.Lock = "order_code,order_time,status,amount_all,amount_nd,amount";
            t.Sels = new string[] { "status:sel_order_status" };
            c = new TbDef("outo_item", "item_id", TbDef.KEY_SERIAL, "菜品明细");
            c.Sql = string.Format(ITEM_SQL, "outo_item");
            c.Lock = "item_id,order_code,amount";
            Add("out_order", "外卖订单", t, ORDER + "prov,proc,审核;unprov,proc,取消审核,true").Children = new TbDef[] { c };

            t = new TbDef("cash_line", "line_id", TbDef.KEY_SERIAL, "收款明细");
            t.Order = "a.line_id desc";
            Add("cash_line", "收款明细", t, "refresh,refresh,刷新;query,query,查询");

            t = new TbDef("called", "call_id", TbDef.KEY_SERIAL, "来电记录");
            t.Order = "a.call_id desc";
            t.Lock = "call_id,cust_name,address";
            t.Sql = "select a.*, coalesce((select c.cust_name from customer c where c.phone_num = a.phone_num "
                + "order by c.cust_id desc limit 1), '') as cust_name, coalesce((select d.addr from cust_addr d "
                + "join customer c on c.cust_id = d.cust_id where c.phone_num = a.phone_num order by d.addr_id desc limit 1), '') "
                + "as address from called a";
            Add("called", "来电记录", t, "refresh,refresh,刷新;query,query,查询;delete,delete,删除,true;showcall,custom,来电信息");

            t = new TbDef("statistics", "stat_date", TbDef.KEY_USER, "统计分析");
            Add("statistics", "统计分析", t, "refresh,refresh,查询");
            foreach (TranDef td in ByCode.Values)
            {
                foreach (TbDef ch in td.Children)
                    ByTable[ch.Name] = ch;
            }
        }

        static TranDef Add(string code, string name, TbDef main, string funs)
        {
            TranDef td = new TranDef(code, name, main, funs);
            ByCode[code] = td;
            ByTable[main.Name] = main;
            return td;
        }

        public static TbDef Child(TranDef td, string name)
        {
            foreach (TbDef c in td.Children)
            {
                if (c.Name == name)
                    return c;
            }
            return null;
        }
    }
}
