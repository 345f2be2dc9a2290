/*
 * TCP server for app clients. start launches a worker thread running doWork, which listens on
 * Address (any address when empty) and Port. For each accepted socket it creates an AppService,
 * registers it, hooks its close and call events, and starts it. _trServices is shared between the
 * worker and callers and is guarded by lock(this). A call event is re-raised as a "call_num"
 * PropChanged, and a close event removes the service. stop stops the services and the listener and
 * then joins the worker. checkTimeout stops services that have been idle longer than
 * CHECK_TIMEOUT.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using Taldaria.Misc;


namespace Taldaria.Device
{
    public class AppServer
    {
        /// <summary>
        /// Milliseconds, which is 180 seconds. It is compared against differences of
        /// Environment.TickCount.
        /// </summary>
        public const int CHECK_TIMEOUT = 180000;
        public event PropChangeHandler PropChanged;
        private TcpListener _listener;
        private Thread _workThread;
        private bool _stop;
        private List<AppService> _trServices;
        private short _port;
        private String _addr;
        private bool _bRunning;
        /// <summary>
        /// True while doWork runs, from before the bind until the worker ends.
        /// </summary>
        public bool IsRunning { get { return _bRunning; } }
        static AppServer _singleton;

        public static AppServer DEFAULT
        {
            get
            {
                // The first read creates an unbound instance. Port and Address must be set before
                // start.
                if (_singleton != null)
                    return _singleton;
                else
                {
                    _singleton = new AppServer();
                    return _singleton;
                }
            }
        }

        public short Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public String Address
        {
            get { return _addr; }
            set { _addr = value; }
        }

        public List<AppService> Services
        {
            get { return _trServices; }
        }

        public List<String> getClientList()
        {
            lock (this)
            {
                List<String> list = new List<String>();
                foreach (AppService svc in _trServices)
                {
                    list.Add(svc.getClientAddr());
                }
                return list;
            }
        }

        public AppServer()
        {
            _trServices = new List<AppService>();
            Address = String.Empty;
            Port = 0;
            _bRunning = false;
            _stop = false;
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public void start()
        {
            // A second start while a worker exists does nothing. stop clears _workThread so that
            // start can run again.
            if (_workThread == null)
            {
                _workThread = new Thread(new ThreadStart(doWork));
                _workThread.Start();
            }
        }

        /// <summary>
        /// 等待直到服务结束
        /// </summary>
        public void wait()
        {
            // start must have been called first, because _workThread is null before start and
            // after stop.
            _workThread.Join();
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void stop()
        {
            Exp.LOG.Info("停止APP服务...");
            // A copy, taken under the lock: each stopped service removes itself from _trServices
            // through OnServiceClose, and the worker may add one meanwhile.
            AppService[] svcs;
            lock (this)
            {
                svcs = _trServices.ToArray();
            }
            foreach (AppService svc in svcs)
            {
                svc.Stop();
            }

            // Stopping the listener makes the blocking AcceptSocket throw, and the catch then ends
            // the worker. Join waits for that. A worker that could not bind has already ended and
            // cleared _listener.
            _stop = true;
            if (_listener != null)
                _listener.Stop();

            _workThread.Join();
            _workThread = null;
            // _stop is reset so the loop in a later start runs again.
            _stop = false;
        }


        public void OnServiceClose(Object sender, EventArgs e)
        {
            lock (this)
            {
                // The service is removed by reference. A sender that is not in the list is
                // ignored.
                _trServices.Remove((AppService)sender);
            }
        }

        //检查超时链接
        public void checkTimeout()
        {
            if (!IsRunning) return;
            int now = Environment.TickCount;
            int distance;
            lock (this)
            {
                foreach (AppService svc in _trServices)
                {
                    // Subtraction in int gives the elapsed time even across a TickCount wrap. For
                    // example, now 200000 and LastAccess 10000 give 190000, which exceeds 180000,
                    // so the service is stopped.
                    distance = now - svc.LastAccess;
                    if (distance > CHECK_TIMEOUT)
                    {
                        svc.Stop();
                    }
                }
            }
        }

        
        public void doWork()
        {
            // Set before the bind, so IsRunning is briefly true even when binding then fails.
            _bRunning = true;
            try
            {
                IPAddress addr;
                // IPAddress.Parse throws on malformed text. The catch logs the error and the
                // worker ends.
                if (Address.Length > 0)
                    addr = IPAddress.Parse(Address);
                else
                    addr = IPAddress.Any;

                _listener = new TcpListener(addr, Port);
                _listener.Start();
                Exp.LOG.Info("监听IP[{0}]端口[{1}]",Address,Port);
                while (!_stop)
                {
                    // Blocks until a client connects. It throws once stop calls _listener.Stop,
                    // and the catch then leaves the loop.
                    Socket sock = _listener.AcceptSocket();
                    AppService svc = new AppService(sock);
                    lock (this)
                    {
                        // The service is registered before its events are hooked and before it is
                        // started.
                        _trServices.Add(svc);
                    }
                    svc.CloseEvent += new EventHandler(OnServiceClose);
                    svc.CallEvent += new EventHandler(svc_CallEvent);
                    svc.Start();
                }

            }
            catch (Exception e)
            {
                Exp.Log("出错：" + e.Message);
                if (_listener != null)
                    _listener.Stop();
            }
            // Reached both after the loop ends and after an exception. IsRunning then reports
            // false.
            _listener = null;
            _bRunning = false;
        }

        void svc_CallEvent(object sender, EventArgs e)
        {
            if (PropChanged != null)
            {
                // The cast requires services to raise CallEvent with a CallEventArgs. Only
                // PhoneNum is forwarded.
                CallEventArgs args = (CallEventArgs)e;
                PropChanged(this, new PropChangeArgs("call_num", String.Empty, args.PhoneNum));
            }
        }
    }

    /// <summary>
    /// Call details raised by a service. This server reads only PhoneNum.
    /// </summary>
    public class CallEventArgs : EventArgs
    {
        public String PhoneNum;
        public String Name;
        public String Address;
    }
}
