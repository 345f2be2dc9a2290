using System;
using System.Collections.Generic;

namespace wmclient
{
    /// <summary>
    /// Hands message objects across threads: pushMsg stores one and returns its key (sent with
    /// WM_PHONE), popMsg takes it out by that key and removes it.
    /// </summary>
    public class XHMsgQueue
    {
        public static readonly XHMsgQueue SINGLETON = new XHMsgQueue();

        private Dictionary<int, object> _msgs = new Dictionary<int, object>();
        private int _lastKey;

        public int pushMsg(object msg)
        {
            lock (this)
            {
                _lastKey++;
                _msgs[_lastKey] = msg;
                return _lastKey;
            }
        }

        public object popMsg(int key)
        {
            lock (this)
            {
                object msg = _msgs[key];
                _msgs.Remove(key);
                return msg;
            }
        }
    }
}
