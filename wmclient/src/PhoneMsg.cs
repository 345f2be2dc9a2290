using Taldaria.Misc;

namespace wmclient
{
    /// <summary>
    /// A call device's property change, carried to the UI thread through XHMsgQueue.
    /// </summary>
    public class PhoneMsg
    {
        public PropChangeArgs _args;
    }
}
