using System;
using System.Data;
using Taldaria.Client;
using Taldaria.Comm;
using Taldaria.Misc;
using Xunit;
using static Taldaria.Tests.TestEnv;

namespace Taldaria.Tests
{
    /// <summary>
    /// Through ClientComm against the running server stand-in (stubs/start-services.sh) on
    /// 127.0.0.1 and the port from WMSERVER_PORT (default 9300).
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void LoginRefusesWrongPasswordThenAccepts()
        {
            ClientComm cc = new ClientComm("127.0.0.1", Port);
            Exp e = Assert.Throws<Exp>(() => cc.callTran(LoginPkg("wrong")));
            Assert.Equal("用户名或密码错误", e.Message);
            TrPackage rsp = cc.callTran(LoginPkg("admin"));
            Assert.NotEmpty((string)rsp.getObject(CommConst.CM_SESSION));
            cc.close();
        }

        [Fact]
        public void RequestWithoutSessionIsRefused()
        {
            ClientComm cc = new ClientComm("127.0.0.1", Port);
            Exp e = Assert.Throws<Exp>(() => cc.callTran(new TrPackage("system", "cli_init")));
            Assert.Equal("会话无效，请重新登录", e.Message);
            cc.close();
        }

        [Fact]
        public void CliInitAndGetTran()
        {
            ClientComm cc = Login();
            DataSet ds = Call(cc, "system", "cli_init").TranDataSet;
            Assert.NotNull(ds.Tables["called"]);
            Assert.Contains(ds.Tables["sys_selection"].Select(), r => (string)r["item_name"] == "已收款");
            PropTb info = new PropTb();
            info.readFromTb(ds.Tables["sysInfo"]);
            Assert.Equal("admin", info["user_login"]);
            Assert.Equal("系统管理员", info["user_name"]);
            Assert.Equal("1.0", info["soft_ver"]);

            TrPackage req = new TrPackage("system", "get_tran");
            req.addObject(CommConst.CM_TRAN_CODE, "unit");
            TrPackage rsp = cc.callTran(req);
            DataSet fmt = (DataSet)rsp.getObject(CommConst.CM_TRAN_FMT);
            DataSet cnt = (DataSet)rsp.getObject(CommConst.CM_TRAN_CNT);
            Assert.Equal("unit", fmt.Tables["tran_info"].Rows[0]["main_table"]);
            Assert.Contains(fmt.Tables["fun"].Select(), r => (string)r["type"] == "insert");
            Assert.Equal(0, cnt.Tables["unit"].Rows.Count);
            Assert.Equal("单位编码", cnt.Tables["unit"].Columns["unit_code"].Caption);
            cc.close();
        }

        [Fact]
        public void UnitInsertUpdateRefreshDelete()
        {
            ClientComm cc = Login();
            DataTable model = GetTran(cc, "unit", CommConst.CM_TRAN_CNT).Tables["unit"];
            string code = "T" + DateTime.Now.Ticks % 100000000;
            DataTable tb = model.Clone();
            tb.Rows.Add(code, "测试单位");
            DataTable saved = Call(cc, "unit", "insert", tb.Copy()).TranDataSet.Tables["unit"];
            Assert.Equal("测试单位", saved.Rows[0]["unit_name"]);

            Exp e = Assert.Throws<Exp>(() => Call(cc, "unit", "insert", tb.Copy()));
            Assert.Equal("[单位编码]重复：" + code, e.Message);

            tb.Rows[0]["unit_name"] = "改过的";
            saved = Call(cc, "unit", "update", tb.Copy()).TranDataSet.Tables["unit"];
            Assert.Equal("改过的", saved.Rows[0]["unit_name"]);

            DataTable cond = TableStruct.DEFAULT.newTable(CommConst.QRY_CONDITION);
            cond.Rows.Add("unit_code", "=", code, "string");
            DataTable found = Call(cc, "unit", "refresh", cond.Copy()).TranDataSet.Tables["unit"];
            Assert.Equal("改过的", Assert.Single(found.Select())["unit_name"]);

            Assert.Equal(0, Call(cc, "unit", "delete", tb.Copy()).TranDataSet.Tables["unit"].Rows.Count);
            Assert.Equal(0, Call(cc, "unit", "refresh", cond.Copy()).TranDataSet.Tables["unit"].Rows.Count);
            cc.close();
        }

        [Fact]
        public void CalledInsertReturnsTheRow()
        {
            ClientComm cc = Login();
            TrPackage req = new TrPackage("called", "insert");
            req.addObject("phone_num", "13900001111");
            DataRow row = cc.callTran(req).TranDataSet.Tables["called"].Rows[0];
            Assert.Equal("13900001111", row["phone_num"]);
            Assert.IsType<int>(row["call_id"]);
            Assert.IsType<DateTime>(row["call_time"]);
            cc.close();
        }

        [Fact]
        public void QueryAnyRunsOrderOutFormSql()
        {
            ClientComm cc = Login();
            DataTable types = cc.queryAny("food_type", "select * from food_type order by type_code");
            Assert.Equal("food_type", types.TableName);
            Assert.True(types.Columns.Contains("type_name"));
            DataTable menu = cc.queryAny("menu_item", "select *, 1.0 as quantity, '' as remark from menu_item order by item_code");
            Assert.Equal(typeof(decimal), menu.Columns["quantity"].DataType);
            Assert.True(menu.Columns.Contains("remark"));
            cc.close();
        }
    }
}
