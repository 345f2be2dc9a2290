/*
 * Abstract card-reader plugin contract. A plugging lifecycle (InitPlugging, Config, Begin, End)
 * surrounds the card operations, which read the card number, load a key, set, read, raise and
 * lower a block's balance, and read or write raw blocks addressed by block number.
 */
using System;

namespace Taldaria.Device
{
    public abstract class ICardReader:IPlugging
    {
        public abstract void InitPlugging();
        
        public abstract void Config();

        //启动
        public abstract void Begin();

        //获取卡号
        public abstract String getCardNo();

        //初始化密钥
        public abstract void Init(byte secno, byte keyno, String pass);

        //初始化金额
        public abstract void InitValue(byte blockno, int value);

        //获取余额
        public abstract int getBalance(byte blockno);

        //加钱
        public abstract int Increment(byte blockno,int value);

        //减钱
        public abstract int Decrement(byte blockno, int value);

        //读卡
        public abstract byte[] readBlock(byte blockno);

        //写卡
        public abstract void writeBlock(byte blockno, byte[] cont);

        public abstract void End();
    }
}
