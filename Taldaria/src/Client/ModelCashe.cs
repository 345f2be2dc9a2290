/*
 * Keeps one table per model name, fetched on first request over ClientCtx.DEFAULT's connection,
 * which must be set before then; the lock lets concurrent first requests for a name fetch it only
 * once.
 */
using System.Collections.Generic;
using System.Data;
using Taldaria.Comm;

namespace Taldaria.Client
{
    /// <summary>
    /// Empty tables of the server's models, fetched once through system/$open_model and cached;
    /// each caller gets its own copy.
    /// </summary>
    public class ModelCashe
    {
        public static readonly ModelCashe DEFAULT = new ModelCashe();
        private Dictionary<string, DataTable> _models = new Dictionary<string, DataTable>();

        public DataTable newTable(string name)
        {
            lock (this)
            {
                DataTable tb;
                // A failed call throws before anything is stored, so the next request for that
                // name tries again.
                if (!_models.TryGetValue(name, out tb))
                {
                    TrPackage req = new TrPackage("system", CommConst.FUN_OPEN_MODEL);
                    req.addObject(CommConst.CM_MODEL, name);
                    TrPackage rsp = ClientCtx.DEFAULT.CliComm.callTran(req);
                    tb = rsp.TranDataSet.Tables[name];
                    // Detached from the reply's data set so the cached table belongs to no set.
                    rsp.TranDataSet.Tables.Remove(tb);
                    _models[name] = tb;
                }
                // Clone copies the schema without rows, so callers' changes never reach the cached
                // table.
                return tb.Clone();
            }
        }
    }
}
