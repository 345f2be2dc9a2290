using System;
using System.IO;
using System.Text;
using Taldaria.Misc;
using Taldaria.Device;

namespace wmclient
{
    /// <summary>
    /// The client's settings: wmclient.xml beside the exe (the environment variable WMCLIENT_CONFIG
    /// can name another path), and the call device, cash window and printer taken from them.
    /// </summary>
    public class ClientConfig : ConfigFile
    {
        public const string ENV_CONFIG = "WMCLIENT_CONFIG";
        public static readonly ClientConfig DEFAULT = new ClientConfig();

        private FormPos _pos;

        public void init()
        {
            string file = Environment.GetEnvironmentVariable(ENV_CONFIG);
            if (String.IsNullOrEmpty(file))
                file = Path.Combine(getEntryPath(), "wmclient.xml");
            FileName = file;
            Load();

            if (getConfig("device.name").Length > 0)
            {
                try
                {
                    CallDevMng.DEFAULT.CurrCallingLoc = getConfig("device.location");
                    if (CallDev != null)
                        CallDev.Bound = true;
                }
                catch (Exception)
                {
                    // 设备打不开时照常启动，可在“来电设备”中重新绑定
                }
            }
        }

        public void Dispose()
        {
            Save();
            foreach (CallDev dev in CallDevMng.DEFAULT.BoundDevs)
                dev.Bound = false;
        }

        /// <summary>
        /// The configured device; the first one when none is configured or it is not found.
        /// </summary>
        public CallDev CallDev
        {
            get
            {
                CallDevMng mng = CallDevMng.DEFAULT;
                CallDev dev = mng.getDevice(getConfig("device.name"));
                if (dev == null && mng.Devices.Count > 0)
                    dev = mng.Devices[0];
                return dev;
            }
        }

        public FormPos POS
        {
            get
            {
                if (_pos == null || _pos.IsDisposed)
                    _pos = new FormPos();
                return _pos;
            }
        }

        /// <summary>
        /// "char", "graph" or an empty string.
        /// </summary>
        public string getPrtType()
        {
            return getConfig("printer.type");
        }

        public StreamWriter getTextPrt()
        {
            return new StreamWriter(new PortStream(getConfig("printer.port")), new UTF8Encoding(false));
        }

        public GraphPrint getGraphPrt()
        {
            GraphPrint gp = new GraphPrint();
            gp.PrinterSettings.PrinterName = getConfig("printer.name");
            return gp;
        }
    }
}
