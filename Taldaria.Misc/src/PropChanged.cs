/*
 * Declares PropChangeHandler, an event-style delegate, and PropChangeArgs, which carries a
 * property's name together with its old and new values as plain objects.
 */
using System;

namespace Taldaria.Misc
{
    /**
     * 实现属性改变的通知机制，因为这个阶段要考虑 .NET 的兼容性问题，所以没有使用 
     * Model 的实现方式，而是最低程度实地了属性改变通知。该类采用了简化的类似 .NET 
     * 事件的模式。
     */
    public delegate void PropChangeHandler(Object sender, PropChangeArgs args);

    public class PropChangeArgs : System.EventArgs
    {
        //属性的名称
        public String PropName
        {
            get;
            set;
        }

        //属性改变前的旧值
        public Object OldValue
        {
            get;
            set;
        }

        //属性改变后的新值
        public Object NewValue
        {
            get;
            set;
        }

        public PropChangeArgs(string name, Object oldv, Object newv)
        {
            PropName = name;
            OldValue = oldv;
            NewValue = newv;
        }
    }
}
