/*
 * Caller-ID reader for fixed-line phone terminals on serial ports, together with a singleton
 * manager for them. FixPhonePort feeds received text to a LineReader and tests each trimmed line
 * against three prefixes. A match raises a "call_num" change with the extracted number. Unlike
 * ModemPort, opening the port sends no command. FixPhoneMng creates one port object per serial
 * port name on the first read of DEFAULT, and BoundDevs, getPort and Close work on that list.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Taldaria.Misc;

namespace Taldaria.Device
{
    public class FixPhonePort
    {
        /// <summary>
        /// Each prefix is matched against the start of a trimmed line, in the order they are tested
        /// below.
        /// </summary>
        public const String HUAWEI_ETS5623 = "^CRMCLIP";
        public const String ZHONGXIN_WP288 = "+CALLIN";
        public const String HUAWEI_F561 = "*SPCSC: 1,10,";

        private SerialPort _port;
        private LineReader _reader;
        public event PropChangeHandler PropChange;

        public FixPhonePort(String port)
        {
            _port = new SerialPort(port);
            _reader = new LineReader();
            _reader.LineEvent += new LineReader.LineEventHandler(_reader_LineEvent);
            _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
        }

        public String Name
        {
            get { return _port.PortName; }
        }

        void _reader_LineEvent(object sender, LineEventArgs arg)
        {
            String cont = arg.Text.Trim();
            Exp.LOG.Debug(cont);
            if (PropChange == null) return;
            if (cont.StartsWith(HUAWEI_ETS5623))//华为五代机格式
            {
                // The number is the text after the first colon, trimmed. For example, "^CRMCLIP:
                // 5551234" gives "5551234". Without a colon the whole line is used.
                String num = cont.Substring(cont.IndexOf(":") + 1);
                PropChange(this, new PropChangeArgs("call_num", String.Empty, num.Trim()));
            }
            else if (cont.StartsWith(ZHONGXIN_WP288))//大唐中兴格式
            {
                String num = cont.Substring(cont.IndexOf(":") + 1);
                PropChange(this, new PropChangeArgs("call_num", String.Empty, num.Trim()));
            }
            else if (cont.StartsWith(HUAWEI_F561))//华为F561
            {
                // The number is the text between the first two double quotes. For example, *SPCSC:
                // 1,10,"5551234" gives 5551234. With no quote, p1 is 0 and p2 is -1. With one
                // quote, p2 is -1. With empty quotes, p2 equals p1. All three cases return without
                // an event.
                int p1 = cont.IndexOf("\"") + 1;
                int p2 = cont.IndexOf("\"", p1);
                if (p2 <= p1) return;
                String num = cont.Substring(p1, p2 - p1);
                PropChange(this, new PropChangeArgs("call_num", String.Empty, num.Trim()));
            }
        }

        void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // ReadExisting may deliver part of a line. The LineReader holds it until the break
            // arrives.
            String cont = _port.ReadExisting();
            _reader.putString(cont);
        }

        public bool Bound
        {
            get { return _port.IsOpen; }
            set
            {
                // Setting true on an open port, or false on a closed port, does nothing.
                if (value && !_port.IsOpen)
                {
                    _port.Open();
                }
                else if (!value && _port.IsOpen)
                {
                    _port.Close();
                }
            }
        }
    }

    public class FixPhoneMng
    {
        private static FixPhoneMng _singleton;

        private List<FixPhonePort> _devices;

        private FixPhoneMng()
        {
        }

        ~FixPhoneMng()
        {
            Close();
        }

        private void Init()
        {
            _devices = new List<FixPhonePort>();
            // The port list is fixed at first access. This list is built separately from
            // ModemMng's list, so each manager has its own objects for the same port names.
            String[] ports = SerialPort.GetPortNames();
            foreach (String port in ports)
            {
                FixPhonePort p = new FixPhonePort(port);
                _devices.Add(p);
            }
        }

        public static FixPhoneMng DEFAULT
        {
            get
            {
                if (_singleton != null)
                    return _singleton;
                else
                {
                    _singleton = new FixPhoneMng();
                    _singleton.Init();
                    return _singleton;
                }
            }
        }

        public List<FixPhonePort> Devices
        {
            get { return _devices; }
        }

        public List<FixPhonePort> BoundDevs
        {
            get
            {
                List<FixPhonePort> list = new List<FixPhonePort>();
                foreach (FixPhonePort dev in _devices)
                {
                    if(dev.Bound)
                        list.Add(dev);
                }
                // A fresh list, so Close can unbind ports while walking it.
                return list;
            }
        }

        public FixPhonePort getPort(String name)
        {
            foreach (FixPhonePort p in _devices)
                if (p.Name.Equals(name))
                    return p;
            // Returns null when no port has the given name.
            return null;
        }

        public void Close()
        {
            foreach (FixPhonePort p in BoundDevs)
            {
                p.Bound = false;
            }
        }
    }
}
