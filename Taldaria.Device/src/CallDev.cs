/*
 * Wraps a TAPI line and re-raises its new-call, call-info, call-state and line-change events as
 * PropChanged notifications, using the property-name constants below. The constructor subscribes
 * to all four line events. Call notifications reach listeners only while the line is bound, that
 * is, opened through Bound. Line close and removal notifications are raised whether or not the
 * line is bound. The last call state seen is kept in _status, so each state notification carries
 * both the old and the new value.
 */
using System;
using JulMar.Atapi;
using Taldaria.Misc;


namespace Taldaria.Device
{
    public class CallDev
    {
        public const string PROP_STATE = "state";
        public const string PROP_CALL_NUM = "call_num";
        public const string PROP_NEW_CALL = "new_call";
        public const string PROP_RING = "ring";
        public const string PROP_REMOVE = "remove";
        public const string PROP_BOUND = "bound";

        public const string VALUE_TRUE = "true";
        public const string VALUE_FALSE = "false";
        private TapiLine _dev;

        private String _name;

        public event PropChangeHandler PropChanged;
        private bool _bBound;
        private CallState _status;

        public CallDev(TapiLine line)
        {
            _dev = line;
            _name = line.Name;
            _dev.NewCall += new EventHandler<NewCallEventArgs>(NewCallProc);
            _dev.CallInfoChanged += new EventHandler<CallInfoChangeEventArgs>(CallInfoChgProc);
            _dev.CallStateChanged += new EventHandler<CallStateEventArgs>(CallStateProc);
            _dev.Changed += new EventHandler<LineInfoChangeEventArgs>(DevChangeProc);
        }

        public CallState State
        {
            get { return _status; }
        }

        public bool Bound
        {
            get { return _bBound; }
            set 
            {
                // Setting the current value again returns at once, so a repeated open or close
                // never reaches the line.
                if (_bBound == value) return;
                try
                {
                    if (value)
                        _dev.Open(MediaModes.InteractiveVoice);
                    else
                        _dev.Close();
                    // The flag is assigned only after Open or Close returns. If either throws, the
                    // flag keeps its old value.
                    _bBound = value;
                }
                catch (Exception e)
                {
                    // Any failure from the line is rethrown as Exp, with the device name and the
                    // original message in the text.
                    throw new Exp(String.Format("操作设备[{0}]失败：{1}", _name,e.Message));
                }
            }
        }

        public String Name
        {
            get { return _name; }
        }

        public virtual void OnStateChange(CallState oldv,CallState newv)
        {
            // Events that arrive after Bound was set to false are dropped here, even though the
            // line handlers stay subscribed.
            if (PropChanged != null&&_bBound)
                PropChanged(this,new PropChangeArgs(PROP_STATE,oldv,newv));
        }

        public virtual void OnCallInfoChg(String callNum)
        {
            if (PropChanged != null && _bBound)
                PropChanged(this, new PropChangeArgs(PROP_CALL_NUM, string.Empty, callNum));
        }

        public virtual void OnNewCall()
        {
            if (PropChanged != null && _bBound)
                PropChanged(this, new PropChangeArgs(PROP_NEW_CALL, string.Empty, string.Empty));
        }

        public virtual void OnLineChange(LineInfoChangeTypes change)
        {
            if (change == LineInfoChangeTypes.Close)
            {
                // When the line reports that it closed, the flag is cleared directly without
                // calling Close. The notification is sent even though the device is now unbound.
                _bBound = false;
                if (PropChanged != null)
                    PropChanged(this, new PropChangeArgs(PROP_BOUND, VALUE_TRUE,VALUE_FALSE));
            }
            if (change == LineInfoChangeTypes.Removed)
            {
                if (PropChanged != null)
                    PropChanged(this, new PropChangeArgs(PROP_REMOVE, String.Empty, String.Empty));
            }
        }

        public virtual void CallInfoChgProc(object sender, CallInfoChangeEventArgs args)
        {
            // The caller ID of the changed call becomes the new value, and the old value is empty.
            OnCallInfoChg(args.Call.CallerId);
        }

        public virtual void NewCallProc(object sender, NewCallEventArgs args)
        {
            OnNewCall();
        }

        public virtual void CallStateProc(object sender, CallStateEventArgs args)
        {
            // _status is updated before listeners are notified, so a handler reading State sees
            // the new value. It is updated even while unbound.
            CallState old = _status;
            _status = args.CallState;
            OnStateChange(old, _status);
        }

        public virtual void DevChangeProc(object sender, LineInfoChangeEventArgs args)
        {
            OnLineChange(args.Change);
        }
    }
}
