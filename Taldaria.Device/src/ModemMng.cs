/*
 * Singleton that, on the first read of DEFAULT, creates one ModemPort for each serial port name
 * the system reports. No port is opened at that point. BoundDevs returns the ports that are
 * currently open as a new list, and getPort finds a port by its exact name. Close, which the
 * finalizer also runs, closes every open port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Taldaria.Misc;

namespace Taldaria.Device
{
    public class ModemMng
    {
        private static ModemMng _singleton;

        private List<ModemPort> _devices;

        private ModemMng()
        {
        }

        ~ModemMng()
        {
            Close();
        }

        /// <summary>
        /// The port list is fixed at this moment. Serial ports that appear later are not added.
        /// </summary>
        private void Init()
        {
            _devices = new List<ModemPort>();
            String[] ports = SerialPort.GetPortNames();
            foreach (String port in ports)
            {
                ModemPort p = new ModemPort(port);
                _devices.Add(p);
            }
        }

        public static ModemMng DEFAULT
        {
            get
            {
                if (_singleton != null)
                    return _singleton;
                else
                {
                    _singleton = new ModemMng();
                    _singleton.Init();
                    return _singleton;
                }
            }
        }

        public List<ModemPort> Devices
        {
            get { return _devices; }
        }

        public List<ModemPort> BoundDevs
        {
            get
            {
                List<ModemPort> list = new List<ModemPort>();
                foreach (ModemPort dev in _devices)
                {
                    if(dev.Bound)
                        list.Add(dev);
                }
                // The caller receives a fresh list, so closing ports while walking it leaves the
                // list unchanged.
                return list;
            }
        }

        public ModemPort getPort(String name)
        {
            foreach (ModemPort p in _devices)
                if (p.Name.Equals(name))
                    return p;
            // Returns null when no port has the given name.
            return null;
        }

        public void Close()
        {
            foreach (ModemPort p in BoundDevs)
            {
                p.Bound = false;
            }
        }
    }
}
