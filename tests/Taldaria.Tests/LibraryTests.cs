/*
 * Exercises the shared library directly: TrPackage and DataExtend XML round trips, CommFrame
 * transfer over a loopback socket pair, AppServer's device protocol, FIFO and serial line parsing,
 * PortStream, ConfigFile, TinyLog, TxtUtils, SyncQueue and SecurityFuns. MakeTable builds one
 * reference table and CheckTable compares against a fresh copy of it, so any change to MakeTable's
 * rows or columns changes every round-trip check. The socket tests build device frames by hand
 * with DevFrame and read replies with ReadN, which returns null when the peer closes. Each test
 * gets its own temp directory, which Dispose removes.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Taldaria.Comm;
using Taldaria.Device;
using Taldaria.Misc;
using Xunit;
using static Taldaria.Tests.TestEnv;

namespace Taldaria.Tests
{
    public class LibraryTests : IDisposable
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 14, 8, 30, 15);
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own directory, and Dispose
        /// deletes it with everything inside.
        /// </summary>
        readonly string _dir = TempDir("tltest-");

        // AppServer, ModemPort and FixPhonePort write through Exp.LOG without a null check.
        public LibraryTests()
        {
            EnsureLog();
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        // Every column type DataExtend writes; rows Unchanged, Modified (its key too), Deleted, Added.
        static DataTable MakeTable()
        {
            DataTable tb = new DataTable("t");
            // Columns are named c0 to c7 by position: int key, string, decimal, DateTime, bool,
            // long, short and byte.
            foreach (Type t in new[] { typeof(int), typeof(string), typeof(decimal), typeof(DateTime),
                typeof(bool), typeof(long), typeof(short), typeof(byte) })
                tb.Columns.Add("c" + tb.Columns.Count, t);
            // Caption and the selection extended property must survive serialization, and
            // CheckTable asserts both.
            tb.Columns[1].Caption = "名称";
            tb.Columns[1].ExtendedProperties["selection"] = "sel_x";
            tb.PrimaryKey = new[] { tb.Columns[0] };
            for (int i = 1; i <= 3; i++)
                tb.Rows.Add(i, " a b " + i, 12.5m * i, T0, i == 1, 1L << 40, (short)i, (byte)i);
            // AcceptChanges makes all three rows Unchanged with Original equal to Current, so the
            // edits below yield Modified and Deleted rows that still carry an Original version.
            tb.AcceptChanges();
            // Row 1 becomes Modified; its key is 20 in Current while Original keeps 2.
            tb.Rows[1][0] = 20;
            tb.Rows[1][1] = "改";
            // Delete leaves the row in Rows as Deleted with only an Original version, and the
            // primary-key check ignores Deleted rows, which is why the Added row can reuse key 3.
            tb.Rows[2].Delete();
            // A new row with the deleted row's key.
            tb.Rows.Add(3, "新", DBNull.Value, T0, false, 0L, (short)4, (byte)4);
            // Resulting order: Unchanged 1, Modified 2 to 20, Deleted 3, Added 3 with a DBNull
            // decimal.
            return tb;
        }

        static void CheckTable(DataTable tb)
        {
            // A freshly built table is the reference, so states and values are checked against
            // exactly what MakeTable produces.
            DataTable exp = MakeTable();
            Assert.Equal("t c0 名称 sel_x", tb.TableName + " " + tb.PrimaryKey[0].ColumnName + " "
                + tb.Columns[1].Caption + " " + tb.Columns[1].ExtendedProperties["selection"]);
            // Rows still holds the Deleted row, so both counts are four.
            Assert.Equal(exp.Rows.Count, tb.Rows.Count);
            for (int i = 0; i < exp.Rows.Count; i++)
            {
                // Rows are compared by index, so order must be kept as well as state.
                Assert.Equal(exp.Rows[i].RowState, tb.Rows[i].RowState);
                // A Deleted row has only Original and an Added row only Current; HasVersion on the
                // expected row picks which versions to compare, since reading a missing version
                // throws.
                foreach (DataRowVersion v in new[] { DataRowVersion.Original, DataRowVersion.Current })
                    if (exp.Rows[i].HasVersion(v))
                        for (int c = 0; c < exp.Columns.Count; c++)
                            Assert.Equal(exp.Rows[i][c, v], tb.Rows[i][c, v]);
            }
        }

        [Fact]
        public void TrPackageRoundTrip()
        {
            TrPackage pkg = new TrPackage("customer", "insert");
            // One value of each field type under test: int, a string with spaces, non-ASCII text
            // and XML special characters, decimal, DateTime, a byte array including 0 and 255, and
            // bool.
            object[] vals = { 7, "中 文 <&>", 12.34m, T0, new byte[] { 0, 1, 255 }, true };
            for (int i = 0; i < vals.Length; i++)
                pkg.addObject("v" + i, vals[i]);
            DataSet inner = new DataSet("inner");
            inner.Tables.Add(MakeTable());
            pkg.addObject("ds", inner);
            pkg.addObject("tb", MakeTable());
            // TranDataSet is separate from the named fields, so the table is checked three ways:
            // inside a DataSet field, as a DataTable field and in TranDataSet.
            pkg.TranDataSet.Tables.Add(MakeTable());

            XmlDocument doc = new XmlDocument();
            // The XML is turned into text and parsed again, so fromXml reads a separate document.
            doc.LoadXml(pkg.toXml().OuterXml);
            TrPackage back = new TrPackage();
            back.fromXml(doc);
            Assert.Equal("customer/insert", back._tranCode + "/" + back._funCode);
            for (int i = 0; i < vals.Length; i++)
                Assert.Equal(vals[i], back.getObject("v" + i));
            CheckTable(((DataSet)back.getObject("ds")).Tables["t"]);
            CheckTable((DataTable)back.getObject("tb"));
            CheckTable(back.TranDataSet.Tables["t"]);
            // After clear() the package has no DataSet until it reads one.
            back.clear();
            back.fromXml(doc);
            CheckTable(back.TranDataSet.Tables["t"]);
        }

        [Fact]
        public void UnknownTypesAndStatesRaiseExp()
        {
            // TrPackage fields do not take long, though DataExtend round trips long columns; both
            // writing such a field and reading a field typed long raise Exp.
            TrPackage pkg = new TrPackage("a", "b");
            pkg.addObject("x", 5L);
            Assert.Throws<Exp>(() => pkg.toXml());
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<tran tran=\"a\" fun=\"b\"><box><field name=\"x\" type=\"long\">5</field></box></tran>");
            Assert.Throws<Exp>(() => new TrPackage().fromXml(doc));
            // Real DataExtend output is built, the Added state is confirmed as s="Added", and then
            // only that attribute is corrupted, so the failure comes from the state name alone.
            string xml = DataExtend.toXmlString(MakeTable());
            Assert.Contains("s=\"Added\"", xml);
            Assert.Throws<Exp>(() => DataExtend.fromXmlString(xml.Replace("s=\"Added\"", "s=\"Bogus\"")));
            // An odd number of hex digits cannot form whole bytes.
            Assert.Throws<Exp>(() => SecurityFuns.fromHexStr("abc"));
        }

        [Fact]
        public void CommFrameOverSocket()
        {
            // The size depends on DEF_BUFF_SIZE so the payload spans more than one default buffer;
            // the split below needs it longer than 17000 bytes.
            byte[] data = new byte[CommFrame.DEF_BUFF_SIZE * 2 + 1000];
            // Seeded, so the payload is the same on every run.
            new Random(1).NextBytes(data);
            // Three chained buffers; the middle one is used only in part.
            byte[] a = new byte[5000], b = new byte[14000], c3 = new byte[data.Length - 17000];
            Buffer.BlockCopy(data, 0, a, 0, 5000);
            Buffer.BlockCopy(data, 5000, b, 0, 12000);
            // 5000 + 12000 = 17000 and c3 takes the rest, so the used parts of the three buffers
            // are the data in order.
            Buffer.BlockCopy(data, 17000, c3, 0, c3.Length);
            CommFrame frm = new CommFrame { _type = CommConst.TYPE_TRAN_REQ, _buff = new CommBuffer(a) };
            // Only 12000 of b's 14000 bytes count, so its 2000 trailing zero bytes must not be
            // sent.
            frm._buff._next = new CommBuffer(b, 12000);
            frm._buff._next._next = new CommBuffer(c3);

            // Port 0 lets the OS pick a free port; the listener stops once the one connection is
            // accepted.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Socket c = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            c.Connect(l.LocalEndpoint);
            Socket s = l.AcceptSocket();
            l.Stop();
            try
            {
                // Sending on its own thread keeps a frame larger than the socket buffers from
                // stalling before the receiver reads.
                Thread t = new Thread(() => new Comm.Comm(c).sendFrame(frm));
                t.Start();
                CommFrame got = new Comm.Comm(s).recvFreameExp();
                t.Join();
                Assert.Equal(CommConst.TYPE_TRAN_REQ, got._type);
                Assert.Equal(data.Length, got.Length);
                byte[] read = new byte[data.Length + 10];
                // The read buffer is 10 bytes longer, so a return of exactly data.Length shows the
                // stream ends at the frame's length.
                Assert.Equal(data.Length, new CommBuffStream(got._buff).Read(read, 0, read.Length));
                Array.Resize(ref read, data.Length);
                Assert.Equal(data, read);

                // A zero-length frame has no buffer, and its stream reads nothing.
                new Comm.Comm(c).sendFrame(new CommFrame { _type = CommConst.TYPE_TRAN_REQ });
                Assert.Equal(0, new CommBuffStream(new Comm.Comm(s).recvFreameExp()._buff).Read(read, 0, 10));

                // A frame past MAX_FRAME_SIZE, then a closed peer.
                byte[] head = new byte[5];
                head[0] = CommConst.TYPE_TRAN_REQ;
                // The header is one type byte, then the length as 4 bytes in BitConverter's host
                // byte order; no body is sent, because the length check alone must raise Exp.
                Array.Copy(BitConverter.GetBytes(CommFrame.MAX_FRAME_SIZE + 1), 0, head, 1, 4);
                c.Send(head);
                Assert.Throws<Exp>(() => new Comm.Comm(s).recvFreameExp());
                c.Close();
                // After Close the receiver hits end of stream while reading a header, which must
                // also raise Exp.
                Assert.Throws<Exp>(() => new Comm.Comm(s).recvFreameExp());
            }
            finally { c.Close(); s.Close(); }
        }

        /// <summary>
        /// Loops because Receive may return fewer bytes than asked. It returns null when the peer
        /// closes first (Receive returns 0), which the tests treat as the other side dropping the
        /// connection.
        /// </summary>
        static byte[] ReadN(Socket s, int n)
        {
            byte[] buf = new byte[n];
            for (int got = 0, rc; got < n; got += rc)
                if ((rc = s.Receive(buf, got, n - got, SocketFlags.None)) <= 0) return null;
            return buf;
        }

        // Taldaria.Device's frame: type in the high nibble, end flag 1, 24-bit length.
        static byte[] DevFrame(int type, string body)
        {
            byte[] b = Encoding.UTF8.GetBytes(body);
            byte[] f = new byte[4 + b.Length];
            // Example: type 3 gives (3 << 4) | 1 = 0x31.
            f[0] = (byte)((type << 4) | 1);
            // The length goes low byte first in bytes 1 and 2; byte 3 stays zero, so bodies built
            // here must fit in 16 bits.
            f[1] = (byte)b.Length; f[2] = (byte)(b.Length >> 8);
            Array.Copy(b, 0, f, 4, b.Length);
            return f;
        }

        // Connects once the server listens on port, then PING gets PONG.
        static void ConnectAndPing(Socket c, short port)
        {
            // Retries about every 100 ms, giving up after 51 sleeps, because the server's worker
            // may not be listening yet.
            for (int i = 0; ; i++)
                try { c.Connect(IPAddress.Loopback, port); break; }
                catch (SocketException) { if (i > 50) throw; Thread.Sleep(100); }
            c.Send(DevFrame(3, ""));
            // By DevFrame's layout the reply is a bare header: type 4 with the end flag, and
            // length 0.
            Assert.Equal(new byte[] { 0x41, 0, 0, 0 }, ReadN(c, 4));
        }

        [Fact]
        public void AppServerPingAndCall()
        {
            // Port is a short: pick a free one below 32768.
            short port = 20000;
            // Binds and releases each port from 20000 upward, and the first port that binds is
            // used.
            for (; ; port++)
                try { TcpListener l = new TcpListener(IPAddress.Loopback, port); l.Start(); l.Stop(); break; }
                catch (SocketException) { }
            AppServer srv = new AppServer { Address = "127.0.0.1", Port = port };
            BlockingCollection<string> nums = new BlockingCollection<string>();
            // PropChanged fires on the server's thread, so values pass through a
            // BlockingCollection and the test waits with a timeout.
            srv.PropChanged += (s, e) => nums.Add(e.PropName + "=" + e.NewValue);
            srv.start();
            Socket c = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Socket[] phones = new Socket[3];
            try
            {
                ConnectAndPing(c, port);

                c.Send(DevFrame(1, "<tran code=\"call\" numb=\"13912345678\" name=\"张三\"/>"));
                byte[] head = ReadN(c, 4);
                Assert.Equal(0x21, head[0]); // RSP, end flag
                // The body length comes from header bytes 1 and 2, as DevFrame encodes it; rc="0"
                // in the reply is the expected result.
                Assert.Contains("rc=\"0\"", Encoding.UTF8.GetString(ReadN(c, head[1] | head[2] << 8)));
                string got;
                // The call's number arrives as a call_num property change, and the wait is bounded
                // at five seconds.
                Assert.True(nums.TryTake(out got, 5000));
                Assert.Equal("call_num=13912345678", got);

                // A frame past Frame.MAX_FRAME_LEN drops the connection.
                c.Send(new byte[] { 0x11, 1, 0, 0x10 });
                // The header just sent is type 1 with the end flag and a length of 1 + (0x10 <<
                // 16) = 1048577 in bytes 1 to 3. No body follows, and the server closes, so ReadN
                // sees end of stream.
                Assert.Null(ReadN(c, 1));

                // stop() with phones still connected closes each of them and the port.
                for (int i = 0; i < phones.Length; i++)
                {
                    // Each phone connects and has its PING answered before stop(), so all three
                    // are live sessions.
                    phones[i] = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    phones[i].Connect(IPAddress.Loopback, port);
                    phones[i].Send(DevFrame(3, ""));
                    Assert.NotNull(ReadN(phones[i], 4));
                }
                srv.stop();
                foreach (Socket p in phones)
                    Assert.Null(ReadN(p, 1));
                // With the listener closed, the connect is refused.
                Assert.Throws<SocketException>(() => new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp).Connect(IPAddress.Loopback, port));
            }
            finally
            {
                c.Close();
                foreach (Socket p in phones)
                    if (p != null) p.Close();
                // Stops only if an assertion left the server running, so the IsRunning check after
                // the block holds either way.
                if (srv.IsRunning) srv.stop();
            }
            Assert.False(srv.IsRunning);

            // A port in use ends the worker at once; stop() still clears it, so start() runs again.
            TcpListener busy = new TcpListener(IPAddress.Loopback, port);
            // Another listener holds the port, so the server's bind fails.
            busy.Start();
            srv.start();
            // wait() returns after the failed worker has ended, so stop() below acts on a finished
            // worker.
            srv.wait();
            busy.Stop();
            srv.stop();
            // A second start() on the same instance must work once the port is free.
            srv.start();
            c = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                ConnectAndPing(c, port);
            }
            finally
            {
                c.Close();
                srv.stop();
            }
        }

        /// <summary>
        /// Writes one newline-terminated line. The count line.Length + 1 matches the encoded bytes
        /// only because ASCII uses one byte per character, and a buffer size of 1 sends writes
        /// straight through.
        /// </summary>
        static void WriteFifo(string fifo, string line)
        {
            // Opened for reading too, so it never waits for a reader.
            using (FileStream fs = new FileStream(fifo, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                fs.Write(Encoding.ASCII.GetBytes(line + "\n"), 0, line.Length + 1);
        }

        [Fact]
        public void CallDevRingsThroughFifo()
        {
            string fifo = Path.Combine(_dir, "line.fifo"), got;
            // mkfifo must be on PATH; the FIFO is created in the test's temp directory.
            Process.Start("mkfifo", fifo).WaitForExit();
            string oldFifo = Environment.GetEnvironmentVariable("ATAPI_FIFO");
            // Devices[0] is a shared static device, so finally unbinds it, removes the handler and
            // restores the environment variable.
            CallDev dev = CallDevMng.DEFAULT.Devices[0];
            // Another test may have left the line bound to its own FIFO.
            dev.Bound = false;
            // Set before Bound becomes true below, so binding sees this FIFO path.
            Environment.SetEnvironmentVariable("ATAPI_FIFO", fifo);
            BlockingCollection<string> nums = new BlockingCollection<string>();
            // Other property changes are ignored; only call numbers are queued.
            PropChangeHandler h = (s, e) => { if (e.PropName == CallDev.PROP_CALL_NUM) nums.Add((string)e.NewValue); };
            dev.PropChanged += h;
            try
            {
                // Written while the line is unbound, so no number may arrive within 500 ms.
                WriteFifo(fifo, "13900000001");
                Assert.False(nums.TryTake(out got, 500));
                dev.Bound = true;
                WriteFifo(fifo, "13912345678");
                Assert.True(nums.TryTake(out got, 5000));
                Assert.Equal("13912345678", got);
            }
            finally
            {
                dev.Bound = false;
                dev.PropChanged -= h;
                Environment.SetEnvironmentVariable("ATAPI_FIFO", oldFifo);
            }
        }

        static void Feed(object port, string text)
        {
            // Reaches the private _reader field by reflection and pushes text into it as though it
            // came from the port. The field name must match the port classes.
            FieldInfo f = port.GetType().GetField("_reader", BindingFlags.NonPublic | BindingFlags.Instance);
            ((LineReader)f.GetValue(port)).putString(text);
        }

        [Fact]
        public void SerialPortsParseLines()
        {
            StringBuilder sb = new StringBuilder();
            // Each event is recorded as name=value; so the expected strings check both order and
            // count.
            PropChangeHandler h = (s, e) => sb.Append(e.PropName).Append('=').Append(e.NewValue).Append(';');
            ModemPort modem = new ModemPort("/dev/ttyS90");
            modem.PropChange += h;
            // A stray "\r" before the break still ends the DATE line.
            Feed(modem, "OK\r\nRING\r\nDATE = 1214\r\r\nNMBR = 13912345678\r\nNMBR = 0571\r");
            // RING gives a ring event with an empty value, OK and DATE give none, and only one
            // call_num appears for the two NMBR lines.
            Assert.Equal("ring=;call_num=13912345678;", sb.ToString());

            sb.Length = 0;
            FixPhonePort fix = new FixPhonePort("/dev/ttyS91");
            fix.PropChange += h;
            // Three caller-ID formats each give one number, and the trailing space after +CALLIN's
            // number is not kept; ATE0 and the SPCSC line with an empty number give no event.
            Feed(fix, "^CRMCLIP:13800000001\r\n+CALLIN: 13800000002 \r\n*SPCSC: 1,10,\"13800000003\",0\r\nATE0\r\n*SPCSC: 1,10,\"\"\r\n");
            Assert.Equal("call_num=13800000001;call_num=13800000002;call_num=13800000003;", sb.ToString());

            // More than the buffer holds without a line break.
            Assert.Throws<Exp>(() => new LineReader().putString(new string('x', LineReader.DEF_BUFFSIZE + 1)));
        }

        [Fact]
        public void PortStreamWritesFile()
        {
            string path = Path.Combine(_dir, "lpt.txt");
            // PortStream is opened on a file that already exists, empty.
            File.WriteAllText(path, "");
            // UTF8Encoding(false) writes no byte order mark, so the file holds only the text's
            // bytes.
            using (StreamWriter w = new StreamWriter(new PortStream(path), new UTF8Encoding(false)))
                w.Write("收据 No.1\n");
            Assert.Equal("收据 No.1\n", File.ReadAllText(path));
            byte[] buf = new byte[64];
            using (PortStream ps = new PortStream(path))
                Assert.Equal("收据 No.1\n", Encoding.UTF8.GetString(buf, 0, ps.Read(buf, 0, buf.Length)));
            // A file in a directory that does not exist raises Exp.
            Assert.Throws<Exp>(() => new PortStream(Path.Combine(_dir, "nodir", "x")));
        }

        [Fact]
        public void ConfigLogAndWrap()
        {
            string path = Path.Combine(_dir, "sub", "c.xml");
            // The sub directory does not exist yet, so Save has to create it.
            ConfigFile cf = new ConfigFile(path);
            cf.setConfig("server.port", "9300");
            cf.setConfig("a/b.__TEXT__", "文本");
            cf.Save();
            // A new instance and Load read the values back from disk, not from the earlier object.
            cf = new ConfigFile(path);
            cf.Load();
            Assert.Equal(9300, cf.getConfigInt("server.port", 0));
            Assert.Equal("文本", cf.getConfig("a/b.__TEXT__"));
            Assert.Throws<Exp>(() => cf.getConfig("nodot"));

            path = Path.Combine(_dir, "log.txt");
            // The logger passes DEBUG and up, but the file appender takes only WARN and up, so
            // Debug and Info add no file lines.
            TinyLog log = new TinyLog("t", Level.DEBUG);
            log.Appenders.Add(new FileAppender(Level.WARN, path));
            log.Debug("d{0}", 1);
            log.Info("i");
            // Format arguments are applied, so the line ends in w2x.
            log.Warn("w{0}{1}", 2, "x");
            log.Error("e");
            // With the logger at ERROR, w3 is dropped before any appender sees it, leaving two
            // lines.
            log.LogLevel = Level.ERROR;
            log.Warn("w3");
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" w2x", lines[0]);
            Assert.EndsWith(" e", lines[1]);
            Assert.Throws<Exp>(() => TinyLog.getLevelByName("loud"));

            string nl = Environment.NewLine;
            // Every output line, the last too, ends with Environment.NewLine. In the second case
            // ASCII counts as 1 and Chinese characters as 2: A宫保鸡丁 uses 1 + 8 = 9 of 10, and 一
            // would make 11, so it starts the next line.
            Assert.Equal("\fab中" + nl + "文字" + nl + "xy" + nl, TxtUtils.WrapText("\fab中文字\nxy", 4));
            // A wide character that would pass the width starts the next line.
            Assert.Equal("A宫保鸡丁" + nl + "一份加辣" + nl, TxtUtils.WrapText("A宫保鸡丁一份加辣", 10));
        }

        [Fact]
        public void SyncQueueFeedsTwoConsumers()
        {
            // Even, so each of the two consumers takes exactly N / 2.
            const int N = 20000;
            SyncQueue q = new SyncQueue();
            ConcurrentBag<object> got = new ConcurrentBag<object>();
            ConcurrentBag<Exception> errors = new ConcurrentBag<Exception>();
            Thread[] consumers = new Thread[2];
            for (int t = 0; t < consumers.Length; t++)
            {
                // Consumers start first and wait in Dequeue on an empty queue; any exception is
                // kept so the main thread can assert on it.
                consumers[t] = new Thread(() =>
                {
                    try { for (int i = 0; i < N / 2; i++) got.Add(q.Dequeue()); }
                    catch (Exception e) { errors.Add(e); }
                });
                // Background threads do not keep the process alive if a consumer never finishes.
                consumers[t].IsBackground = true;
                consumers[t].Start();
            }
            for (int i = 0; i < N; i++)
                q.Enqueue(i);
            foreach (Thread t in consumers)
                Assert.True(t.Join(10000));
            Assert.Empty(errors);
            // The sorted results must be exactly 0 to N-1, with nothing lost and nothing delivered
            // twice.
            Assert.Equal(Enumerable.Range(0, N), got.Cast<int>().OrderBy(i => i));
        }

        [Fact]
        public void SecurityFunsAesAndMd5()
        {
            // getMd5Hash returns lowercase hex, and verifyMd5Hash accepts the same digest in
            // uppercase.
            Assert.Equal("21232f297a57a5a743894a0e4a801fc3", SecurityFuns.getMd5Hash("admin"));
            Assert.True(SecurityFuns.verifyMd5Hash("admin", "21232F297A57A5A743894A0E4A801FC3"));
            string plain = "外卖 order 13912345678";
            string enc = SecurityFuns.aesStrEncrypt(plain, "0123456789abcdef");
            // The ciphertext must not contain the plain ASCII word.
            Assert.DoesNotContain("order", enc);
            Assert.Equal(plain, SecurityFuns.aesStrDescrypt(enc, "0123456789abcdef"));
        }
    }
}
