using System.Data;
using Taldaria.Comm;

namespace Taldaria.Client
{
    /// <summary>
    /// What the running client shares: the server connection, the start-up tables ("called",
    /// "sys_selection") and the sysInfo properties.
    /// </summary>
    public class ClientCtx
    {
        public static readonly ClientCtx DEFAULT = new ClientCtx();

        public ClientComm CliComm { get; set; }
        public DataSet SysDataSet { get; private set; }
        public PropTb PropSysInfo { get; private set; }

        public ClientCtx()
        {
            SysDataSet = new DataSet();
            PropSysInfo = new PropTb();
        }
    }
}
