using System;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Taldaria.Comm;
using Taldaria.Misc;

namespace Taldaria.Client
{
    /// <summary>
    /// The client's connection to the application server: one request frame, one reply frame, one
    /// request at a time. Login goes as TYPE_AUTH_REQ and keeps the $session that every later
    /// request carries; an error reply throws Exp with the server's message.
    /// </summary>
    public class ClientComm
    {
        public const int DEF_TIMEOUT = 60;
        private string _host;
        private int _port;
        private Socket _sock;
        private string _session;

        public ClientComm(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public TrPackage callTran(TrPackage req)
        {
            return callTran(DEF_TIMEOUT, req);
        }

        public TrPackage callTran(int seconds, TrPackage req)
        {
            bool auth = req._tranCode == "login" && req._funCode == CommConst.FUN_CUSTOM_LOGIN;
            lock (this)
            {
                if (!auth && _session != null && !req.contains(CommConst.CM_SESSION))
                    req.addObject(CommConst.CM_SESSION, _session);
                CommFrame rspFrm;
                try
                {
                    if (_sock == null)
                    {
                        _sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        _sock.Connect(_host, _port);
                    }
                    _sock.ReceiveTimeout = seconds * 1000;
                    CommFrame frm = new CommFrame();
                    frm._type = auth ? CommConst.TYPE_AUTH_REQ : CommConst.TYPE_TRAN_REQ;
                    frm._buff = new CommBuffer(Encoding.UTF8.GetBytes(req.toXml().OuterXml));
                    Taldaria.Comm.Comm comm = new Taldaria.Comm.Comm(_sock);
                    comm.sendFrame(frm);
                    rspFrm = comm.recvFreameExp();
                }
                catch (Exception e)
                {
                    // A broken or timed-out connection is dropped, so the next call connects anew.
                    close();
                    throw new Exp(String.Format("与服务器通讯出错：{0}", e.Message), e);
                }
                TrPackage rsp = new TrPackage();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(new StreamReader(new CommBuffStream(rspFrm._buff), Encoding.UTF8));
                rsp.fromXml(doc);
                if (rsp.ErrorCode != TrPackage.ERR_SUCCESS)
                    throw new Exp(rsp.ErrorMsg);
                if (auth)
                    _session = (string)rsp.getObject(CommConst.CM_SESSION);
                return rsp;
            }
        }

        /// <summary>
        /// Runs the given select on the server and returns its rows as a table named table.
        /// </summary>
        public DataTable queryAny(string table, string sql)
        {
            TrPackage req = new TrPackage("system", "query_any");
            req.addObject(CommConst.QRY_TABLE, table);
            req.addObject(CommConst.TR_SQL, sql);
            TrPackage rsp = callTran(req);
            DataTable tb = rsp.TranDataSet.Tables[table];
            rsp.TranDataSet.Tables.Remove(tb);
            return tb;
        }

        public void close()
        {
            lock (this)
            {
                if (_sock == null) return;
                try { _sock.Close(); } catch (Exception) { }
                _sock = null;
            }
        }
    }
}
