using System;
using System.Collections.Generic;

namespace wmclient
{
    /// <summary>
    /// 跨线程传递消息对象：pushMsg 存入并返回键值（随 WM_PHONE 发出），popMsg 按键值取出并删除。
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
