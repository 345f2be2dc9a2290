/*
 * Serial modem port that reports caller ID. Text arriving on the port is fed to a LineReader,
 * which splits it at CRLF. Each complete line is trimmed and logged. A line starting with RING
 * raises a "ring" change, and a line starting with NMBR raises "call_num" with the text after "=".
 * Opening the port through Bound sends AT+VCID=1 to the modem.
 */
using System;
using System.IO.Ports;
using Taldaria.Misc;

namespace Taldaria.Device
{
    public class ModemPort
    {
        public const string TXT_RING = "RING";
        public const String TXT_DATE = "DATE";
        public const String TXT_TIME = "TIME";
        public const String TXT_NMBR = "NMBR";
        public const string TXT_OK = "OK";
        public const string TXT_AT_VCID = "AT+VCID=1\r";
        private SerialPort _port;
        private LineReader _reader;
        public event PropChangeHandler PropChange;

        public ModemPort(String port)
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
            String recv = arg.Text.Trim();
            Exp.LOG.Debug(recv);
            // Lines are still logged when nobody is listening. Only the matching is skipped.
            if (PropChange == null) return;
            if (recv.StartsWith(TXT_RING))
                PropChange(this, new PropChangeArgs("ring", String.Empty, String.Empty));
            else if (recv.StartsWith(TXT_NMBR))
            {
                // For example, "NMBR = 5551234" gives "5551234" after Trim. Without an "=",
                // IndexOf returns -1, so the whole line is taken.
                String num = recv.Substring(recv.IndexOf("=") + 1);
                PropChange(this, new PropChangeArgs("call_num", String.Empty, num.Trim()));
            }
        }

        void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // ReadExisting returns whatever has arrived so far, which can be part of a line. The
            // LineReader joins these pieces until a break completes.
            String cont = _port.ReadExisting();
            _reader.putString(cont);
        }

        public bool Bound
        {
            get { return _port.IsOpen; }
            set
            {
                // Setting true on a port that is already open, or false on a port that is already
                // closed, does nothing.
                if (value && !_port.IsOpen)
                {
                    _port.Open();
                    // The command is written right after opening, so caller-ID lines can arrive
                    // from the first ring onward.
                    _port.Write(TXT_AT_VCID);

                }
                else if (!value && _port.IsOpen)
                {
                    _port.Close();
                    
                }
            }
        }
        
    }
}
