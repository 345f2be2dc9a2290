/*
 * Moves length-prefixed frames over a connected socket in both directions. Each frame is a 4-byte
 * header followed by a payload: the first header byte carries the type in its high nibble and the
 * flag in its low nibble, and the next three bytes hold the payload length, least significant byte
 * first. readFrame loops on Receive until the header and then the whole payload have arrived, and
 * sendFrame loops on Send the same way, so a partial transfer is completed rather than returned.
 */
namespace Taldaria.Device
{
      using System;
      using System.Net.Sockets;

      using Taldaria.Misc;

      /// <summary>通讯类
      /// </summary>
      internal class Comm
      {
            private Socket _sock;

            public Comm(Socket sock)
            {
                  _sock = sock;
            }

            /// <summary>接收帧</summary>
            public Frame readFrame()
            {
                  //4个字节的协议头
                  byte[] hd = new byte[4];

                  int i = 0;
                  int j = 0;
                  while (j < 4)
                  {
                        // Receive may return fewer bytes than asked for, and a return of zero
                        // means the peer closed the connection, so zero is turned into an
                        // exception instead of looping forever.
                        i = _sock.Receive(hd, j, 4-j, SocketFlags.None);
                        if (i <= 0)
                              throw new Exp("连接断开");

                        j += i;
                  }
                 
                  Frame frame = new Frame();
                  frame._type = (Byte) (hd[0] >> 4);
                  frame._flag = (Byte) (hd[0] & 0x0f);
                  // For example, header bytes 0x21 0x10 0x00 0x00 give type 2, flag 1 and a
                  // payload length of 16.
                  frame._len = (uint) (hd[1] | ((uint)hd[2] << 8) | ((uint)hd[3] << 16));

                  // Checked before allocating, so a header can never make the payload buffer
                  // exceed one mebibyte.
                  if (frame._len > Frame.MAX_FRAME_LEN)
                        throw new Exp("出错，帧长度太长");

                  frame._buff = new byte[frame._len];

                  j = 0;
                  while (j < frame._len)
                  {
                        i = _sock.Receive(frame._buff, j, (int)frame._len-j, SocketFlags.None);
                        if (i <= 0)
                              throw new Exp("连接断开");

                        j += i;
                  } 
                 
                  return frame;
           }

           /// <summary>发送报文</summary>
           public void sendFrame(byte type, byte flag, byte[] buff)
           {
                int len = 0;
                if (buff != null) 
                      len = buff.Length;

                int i = 0;
                int j = 0;
                //4字节的协议头
                byte[] hd = new byte[4];
                // Type and flag share one byte, so each has to fit in 4 bits.
                hd[0] = (byte) ((type << 4) | flag);
                hd[1] = (byte) (len & 0xff);
                hd[2] = (byte) ((len >> 8) & 0xff);
                hd[3] = (byte) ((len >> 16) & 0xff);
                
                j = 0;
                while (j < 4)
                {
                      i = _sock.Send(hd,j,4-j,SocketFlags.None);
                      if (i <= 0)
                            throw new Exp("连接断开");

                      j += i;
                }

                // A null or empty payload sends only the header.
                if (len == 0) return;

                j = 0;
                while (j < len)
                {
                      i = _sock.Send(buff,j,len-j,SocketFlags.None);
                      if (i <= 0)
                            throw new Exp("连接断开");

                      j += i;      
                }
          }

    }

}
