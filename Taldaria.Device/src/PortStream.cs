/*
 * Stream adapter over PortControl. The constructor opens the port at once and throws Exp if that
 * fails. Read and Write forward to the port handle. Length, Position, Seek and SetLength throw
 * NotSupportedException, as expected for a stream that cannot seek.
 */
using System;
using System.IO;
using Taldaria.Misc;

namespace Taldaria.Device
{
    public class PortStream : Stream
    {
        private PortControl _ctrl;

        public PortStream(String portName)
        {
            // The "\\.\" device-namespace prefix lets CreateFile open a port such as COM10 by its
            // device name.
            _ctrl = new PortControl("\\\\.\\" + portName);
            if (!_ctrl.Open())
                throw new Exp(String.Format("打开端口[{0}]失败", portName));
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Write passes data straight to WriteFile, so there is nothing buffered here to flush.
        /// </summary>
        public override void Flush()
        {
            
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Can return fewer bytes than count. It also returns 0 when ReadFile fails.
            return _ctrl.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _ctrl.Write(buffer, offset, count);
        }

        public override void Close()
        {
            // The port handle is released before the base Stream close runs.
            _ctrl.Close();
            base.Close();
        }
    }
}
