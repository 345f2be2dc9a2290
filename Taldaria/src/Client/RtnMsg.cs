/*
 * Struct carrying a result code, a message and an optional object, all set only by its
 * constructors; the two-argument form leaves the object null.
 */
namespace Taldaria.Client 
{
    public struct RtnMsg
    {
        public RtnMsg(int code, string msg)
        {
            _code = code;
            _msg = msg;
            _obj = null;
        }

        public RtnMsg(int code, string msg, object obj)
        {
            _code = code;
            _msg = msg;
            _obj = obj;
        }

        int _code;
        string _msg;
        object _obj;
    }
}
