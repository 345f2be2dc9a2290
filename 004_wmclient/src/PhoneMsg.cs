using Taldaria.Misc;

namespace wmclient
{
    /// <summary>
    /// 来电设备的属性变化，经 XHMsgQueue 送到界面线程
    /// </summary>
    public class PhoneMsg
    {
        public PropChangeArgs _args;
    }
}
