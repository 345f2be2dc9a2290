// Stand-in for the JulMar.Atapi TAPI wrapper (Windows telephony), which no package serves.
// It holds only the members CallDev and CallDevMng call. TapiManager lists one line whose name
// contains "modem"; while that line is open it reads caller numbers, one a line, from the FIFO
// named by the environment variable ATAPI_FIFO, and raises NewCall, CallStateChanged and
// CallInfoChanged for each, so `echo 13800000000 > $ATAPI_FIFO` rings the line.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace JulMar.Atapi
{
    public enum MediaModes { InteractiveVoice = 4 }

    public enum CallState { Idle, Offering, Connected, Disconnected }

    public enum LineInfoChangeTypes { Open, Close, Removed }

    public class TapiCall
    {
        public TapiCall(string callerId) { CallerId = callerId; }
        public string CallerId { get; private set; }
    }

    public class NewCallEventArgs : EventArgs
    {
        public NewCallEventArgs(TapiCall call) { Call = call; }
        public TapiCall Call { get; private set; }
    }

    public class CallInfoChangeEventArgs : EventArgs
    {
        public CallInfoChangeEventArgs(TapiCall call) { Call = call; }
        public TapiCall Call { get; private set; }
    }

    public class CallStateEventArgs : EventArgs
    {
        public CallStateEventArgs(TapiCall call, CallState state) { Call = call; CallState = state; }
        public TapiCall Call { get; private set; }
        public CallState CallState { get; private set; }
    }

    public class LineInfoChangeEventArgs : EventArgs
    {
        public LineInfoChangeEventArgs(LineInfoChangeTypes change) { Change = change; }
        public LineInfoChangeTypes Change { get; private set; }
    }

    public class CallingLocation
    {
        public CallingLocation(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class LocationInformation
    {
        private CallingLocation[] _locs = { new CallingLocation("Default") };
        public CallingLocation[] CallingLocations { get { return _locs; } }
        public CallingLocation CurrentLocation { get; set; }
    }

    public class TapiLine
    {
        public const string FIFO_VAR = "ATAPI_FIFO";
        private Thread _reader;
        private volatile bool _open;
        private string _fifo;

        public TapiLine(string name) { Name = name; }

        public string Name { get; private set; }
        public bool IsOpen { get { return _open; } }

        public event EventHandler<NewCallEventArgs> NewCall;
        public event EventHandler<CallInfoChangeEventArgs> CallInfoChanged;
        public event EventHandler<CallStateEventArgs> CallStateChanged;
        public event EventHandler<LineInfoChangeEventArgs> Changed;

        public void Open(MediaModes modes)
        {
            if (_open) throw new InvalidOperationException("line already open");
            string fifo = Environment.GetEnvironmentVariable(FIFO_VAR);
            if (String.IsNullOrEmpty(fifo)) { _open = true; return; }
            // Read and write access: opening a FIFO so does not wait for a writer, and the line
            // never sees end of file between two callers. The line is open only once this succeeds.
            FileStream fs = new FileStream(fifo, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            _fifo = fifo;
            _open = true;
            _reader = new Thread(() => readCalls(fs, fifo));
            _reader.IsBackground = true;
            _reader.Start();
        }

        public void Close()
        {
            if (!_open) return;
            _open = false;
            if (_reader != null)
            {
                // Wakes the reading thread, which then sees the line closed and ends.
                using (FileStream w = new FileStream(_fifo, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                    w.WriteByte((byte)'\n');
                _reader.Join(2000);
                _reader = null;
            }
            if (Changed != null) Changed(this, new LineInfoChangeEventArgs(LineInfoChangeTypes.Close));
        }

        private void readCalls(FileStream fs, string fifo)
        {
            using (StreamReader rd = new StreamReader(fs, Encoding.UTF8))
            {
                while (_open)
                {
                    string line = rd.ReadLine();
                    if (line == null || !_open) break;
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    ring(line);
                }
            }
        }

        private void ring(string number)
        {
            TapiCall call = new TapiCall(number);
            if (NewCall != null) NewCall(this, new NewCallEventArgs(call));
            if (CallStateChanged != null) CallStateChanged(this, new CallStateEventArgs(call, CallState.Offering));
            if (CallInfoChanged != null) CallInfoChanged(this, new CallInfoChangeEventArgs(call));
        }
    }

    public class TapiManager
    {
        private TapiLine[] _lines = new TapiLine[0];
        private LocationInformation _loc = new LocationInformation();

        public TapiManager(string appName) { }

        public bool Initialize()
        {
            _lines = new TapiLine[] { new TapiLine("FIFO Voice Modem") };
            return true;
        }

        public TapiLine[] Lines { get { return _lines; } }

        public LocationInformation LocationInformation { get { return _loc; } }

        public void Shutdown()
        {
            foreach (TapiLine line in _lines)
                if (line.IsOpen) line.Close();
            _lines = new TapiLine[0];
        }
    }
}
