/*
 * Gives raw access to a port device through Win32 calls. Open gets an exclusive read/write handle
 * with CreateFile, Read and Write pass through to ReadFile and WriteFile on that handle, and Close
 * releases it. iHandle is zero whenever no port is open, and Read and Write assert on that before
 * they use the handle. listPorts queries WMI for parallel and then serial port device IDs.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using Taldaria.Misc;
using System.Threading;

namespace Taldaria.Device
{
    public class PortControl
    {
        /// <summary>
        /// CreateFile returns this value (-1) when it fails.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        String strPort;
        /// <summary>
        /// Zero means no port is open. Open and Close keep it that way on failure and after
        /// release.
        /// </summary>
        private IntPtr iHandle;

        /// <summary>
        /// Sequential layout keeps the five fields marshalled in the declared order. Write passes a
        /// zeroed instance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OVERLAPPED
        {
            private Int32 Internal;
            private Int32 InternalHigh;
            private Int32 Offset;
            private Int32 OffSetHigh;
            private Int32 hEvent;
        }

        #region 系统API函数
        //打开串口        
        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateFile
        (
            String lpFileName,
            UInt32 dwDesiredAccess,
            Int32 dwShareMode,
            Int32 lpSecurityAttributes,
            Int32 dwCreationDisposition,
            Int32 dwFlagsAndAttributes,
            Int32 hTemplateFile
        );


        [DllImport("kernel32", SetLastError = true)]
        //读入        
        private static extern bool ReadFile
        (
            IntPtr hFile,       //handle to file            
            Byte[] pBuffer,     //data buffer            
            Int32 NumberOfBytesToRead,  //number of bytes to read            
            ref Int32 pNumberOfBytesRead,   //number of bytes read            
            Int32 Overlapped    //overlapped buffer        
        );


        [DllImport("kernel32.dll")]
        //写入        
        private static extern bool WriteFile
        (
           IntPtr hFile,           //handle to file            
           Byte[] lpBuffer,        //data buffer            
           Int32 nNumberOfBytesToWrite,    //number of bytes to write            
           ref Int32 lpNumberOfBytesWritten,   //number of bytes written            
           ref OVERLAPPED lpOverlapped     //overlapped buffer        
        );

        [DllImport("kernel32.dll")]
        //关闭连接        
        private static extern bool CloseHandle
        (
            IntPtr hObject //handle to object        
        );

        #endregion


        public PortControl(String port)
        {
            strPort = port;
            iHandle = IntPtr.Zero;
        }

        ~PortControl()
        {
            // Releases the handle if the object is collected while the port is still open.
            Close();
        }

        public bool Open()
        {
            // Read and write access. Share mode 0 asks for exclusive access, so this fails while
            // another program holds the port. Both a null handle and INVALID_HANDLE_VALUE count as
            // failure and leave iHandle at zero.
            iHandle = CreateFile(strPort, 0xC0000000, 0, 0, 0x03, 0, 0);
            if (iHandle == IntPtr.Zero || iHandle == INVALID_HANDLE_VALUE)
            {
                iHandle = IntPtr.Zero;
                return false;
            }
            return true;
        }

        public int Read(Byte[] buff, int start, int len)
        {
            Exp.assertTrue(iHandle != IntPtr.Zero,"写入失败：端口未打开");
            
            int cnt = 0;
            // The read goes into a temporary buffer of len bytes, and only the cnt bytes actually
            // read are copied to buff at start. For example, len 64 with 10 bytes received copies
            // 10 bytes into buff[start] through buff[start+9].
            byte[] newbuf = new byte[len];
            bool r = ReadFile(iHandle, newbuf, len, ref cnt, 0);
            if(!r)
            {
                // A failed ReadFile is reported as 0 bytes, the same result as a read that
                // returned nothing.
                return 0;
            }
            Array.Copy(newbuf, 0, buff, start, cnt);
            return cnt;
        }

        public void Write(Byte[] mybyte, int start, int len)
        {
            Exp.assertTrue(iHandle != IntPtr.Zero, "写入失败：端口未打开");
            
            OVERLAPPED os = new OVERLAPPED();
            int nBytesWritten = 0;
            // The requested slice is copied out first because WriteFile receives the buffer from
            // index 0. For example, start 4 and len 3 send bytes 4, 5 and 6.
            bool r = WriteFile(iHandle, arrayCopy(mybyte,start,len), len, ref nBytesWritten, ref os);
            // Both a failed call and a partial write end in the assertion.
            Exp.assertTrue(r && nBytesWritten == len, "写入失败");
        }

        private static Byte[] arrayCopy(byte[]buff,int start,int len)
        {
            Byte[] ret = new Byte[len];
            // If start+len runs past the end of buff, the array access throws
            // IndexOutOfRangeException.
            for (int i = 0; i < len; i++)
                ret[i] = buff[start+i];
            return ret;
        }

        public void Close()
        {
            // Calling Close again does nothing, because the handle has already been reset to zero.
            if (iHandle != IntPtr.Zero)
            {
                CloseHandle(iHandle);
                iHandle = IntPtr.Zero;
            }
        }

        //枚举出串口端口
        public static String[] listPorts()
        {
            // Parallel ports are listed first, then serial ports. Each entry is the WMI DeviceID
            // value.
            SelectQuery query = new SelectQuery("Win32_ParallelPort");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            List<String> list = new List<string>();
            foreach (ManagementObject port in searcher.Get())
            {
                list.Add((String)port.GetPropertyValue("DeviceID"));
            }

            query = new SelectQuery("Win32_SerialPort");
            searcher = new ManagementObjectSearcher(query);
            foreach (ManagementObject port in searcher.Get())
            {
                list.Add((String)port.GetPropertyValue("DeviceID"));
            }

            return list.ToArray();
        }
    }
}
