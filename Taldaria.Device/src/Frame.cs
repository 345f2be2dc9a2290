/*
 * Holds one decoded frame as Comm reads it: the 4-bit type and flag, the 24-bit payload length and
 * the payload bytes, together with the type codes, the end flag and the size limit that both
 * reading and sending rely on.
 */
namespace Taldaria.Device
{
      using Taldaria.Misc;

      /// <summary>协议报文
      /// </summary>
      internal class Frame
      {
            public const byte TYPE_REQ   =   1;
            public const byte TYPE_RSP   =   2;
            public const byte TYPE_PING  =   3;
            public const byte TYPE_PONG  =   4;


            public const byte FLAG_END  =   0x01;


            /// <summary>帧长度最多3字节</summary>
            public const int MSK_LEN    =   (0xffffff);

            /// <summary>最大帧长度</summary>
            public const int MAX_FRAME_LEN    =   (1024*1024);


            public byte _type;
            public byte _flag;
            public uint _len;
            public byte[] _buff;
      }

}
