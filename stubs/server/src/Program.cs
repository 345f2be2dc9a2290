// Stand-in for the application server: a loopback TCP server speaking Taldaria.Comm frames with
// TrPackage XML bodies, keeping its data in PostgreSQL (see stubs/server/schema.sql).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Npgsql;
using Taldaria.Comm;
using Taldaria.Misc;

namespace wmserver
{
    static class Program
    {
        static Server _server;

        static void Main(string[] args)
        {
            Exp.LOG = new TinyLog("server", Level.INFO);
            Exp.LOG.Appenders.Add(new ConsoleAppender());
            ConfigFile cfg = new ConfigFile(Path.Combine(ConfigFile.getEntryPath(), "server.xml"));
            cfg.Load();
            int port = cfg.getConfigInt("listen.port", 9300);
            string env = Environment.GetEnvironmentVariable("WMSERVER_PORT");
            if (!String.IsNullOrEmpty(env))
                port = int.Parse(env);
            NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder(cfg.getConfig("db.conn"));
            env = Environment.GetEnvironmentVariable("WMSERVER_DB");
            if (!String.IsNullOrEmpty(env))
                csb.Database = env;
            _server = new Server(csb.ConnectionString);

            TcpListener lsn = new TcpListener(IPAddress.Parse(cfg.getConfig("listen.addr", "127.0.0.1")), port);
            lsn.Start();
            Exp.LOG.Info("wmserver: port {0}, database {1}", port, csb.Database);
            while (true)
            {
                Socket sock = lsn.AcceptSocket();
                Thread th = new Thread(Serve);
                th.IsBackground = true;
                th.Start(sock);
            }
        }

        // One thread per connection: a request frame in, a reply frame out, until the peer closes.
        static void Serve(object o)
        {
            Socket sock = (Socket)o;
            Comm comm = new Comm(sock);
            try
            {
                while (true)
                {
                    CommFrame frm = comm.recvFreame();
                    if (frm == null)
                        break;
                    TrPackage req = new TrPackage();
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(new StreamReader(new CommBuffStream(frm._buff), Encoding.UTF8));
                    req.fromXml(doc);
                    TrPackage rsp = new TrPackage(req._tranCode, req._funCode);
                    try
                    {
                        _server.Handle(frm._type == CommConst.TYPE_AUTH_REQ, req, rsp);
                    }
                    catch (Exception e)
                    {
                        rsp = new TrPackage(req._tranCode, req._funCode);
                        rsp.setError(TrPackage.ERR_ERROR, _server.ErrorText(req, e));
                    }
                    CommFrame rfrm = new CommFrame();
                    rfrm._type = frm._type == CommConst.TYPE_AUTH_REQ ? CommConst.TYPE_AUTH_RSP : CommConst.TYPE_TRAN_RSP;
                    rfrm._buff = new CommBuffer(Encoding.UTF8.GetBytes(rsp.toXml().OuterXml));
                    comm.sendFrame(rfrm);
                }
            }
            catch (Exception e)
            {
                Exp.Log("连接出错：{0}", e.Message);
            }
            finally
            {
                sock.Close();
            }
        }
    }
}
