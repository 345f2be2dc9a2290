using System;
using System.Collections.Generic;
using System.Data;
using Taldaria.CustControls;

namespace Taldaria.Client
{
    // SKELETON: to be written (issue 5).
    public class TrForm0 : TrFormBase
    {
        public string CurrentFun;
        public string TranCode;
        public string MainTable;
        public DataSet DsCnt;
        public DataSet DsFmt;
        public Dictionary<string, TrBindingSrc> BindingSrcs = new Dictionary<string, TrBindingSrc>();

        public virtual void Init(DataSet cnt, DataSet fmt) { throw new NotImplementedException(); }
        public override void ProcCommand(TrCommand cmd) { throw new NotImplementedException(); }
        public virtual void procRefresh() { throw new NotImplementedException(); }
        public virtual void procQuery() { throw new NotImplementedException(); }
        public virtual void procInsert() { throw new NotImplementedException(); }
        public virtual void procUpdate() { throw new NotImplementedException(); }
        public virtual void procDelete() { throw new NotImplementedException(); }
        public virtual void procProc() { throw new NotImplementedException(); }
        public virtual void procPrint() { throw new NotImplementedException(); }
        public virtual void procCustom() { throw new NotImplementedException(); }
        public virtual void commitProc() { throw new NotImplementedException(); }
    }
}
