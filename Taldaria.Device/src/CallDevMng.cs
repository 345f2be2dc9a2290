/*
 * Process-wide manager of CallDev wrappers for TAPI lines whose name contains "modem". The first
 * read of DEFAULT creates the TapiManager and builds the device list. Each device's PropChanged is
 * watched so that a removed line drops out of the list. Close unbinds every open device, shuts
 * TAPI down and empties the list, and ReInit runs Close and then Init to rebuild everything.
 * CurrCallingLoc selects a TAPI calling location by its name.
 */
using System;
using System.Collections.Generic;
using JulMar.Atapi;
using Taldaria.Misc;

namespace Taldaria.Device
{
    public class CallDevMng
    {
        public const String NAME_FILTER = "modem";
        private static CallDevMng _singleton;
        private List<CallDev> _devices;
        //TAPI管理器
        protected TapiManager _tapiMng;
        private bool _bInitialized;
        private String _currCallingLoc;
        private CallDevMng()
        {
            _devices = new List<CallDev>();
            _currCallingLoc = String.Empty;
        }

        ~CallDevMng()
        {
            // Close returns early when the manager was never initialized or is already closed, so
            // this finalizer does nothing in that case.
            Close();
        }

        public static CallDevMng DEFAULT
        {
            get
            {
                // Creation and Init happen only on the first read. Every later read returns the
                // same instance until the process ends.
                if (_singleton != null)
                    return _singleton;
                else
                {
                    _singleton = new CallDevMng();
                    _singleton.Init();
                    return _singleton;
                }
            }
        }

        public String CurrCallingLoc
        {
            get { return _currCallingLoc; }
            set
            {
                // A null or empty name clears the TAPI current location and stores an empty
                // string.
                if (value == null || value.Length == 0)
                {
                    _tapiMng.LocationInformation.CurrentLocation = null;
                    _currCallingLoc = String.Empty;
                    return;
                }
                CallingLocation[] locs = _tapiMng.LocationInformation.CallingLocations;
                // Names are compared exactly. When no location matches, neither TAPI nor the
                // stored name changes.
                for (int i = 0; i < locs.Length; ++i)
                    if (locs[i].Name.Equals(value))
                    {
                        _tapiMng.LocationInformation.CurrentLocation = locs[i];
                        _currCallingLoc = value;
                        return;
                    }
            }
        }

        public TapiManager TapiManager
        {
            get { return _tapiMng; }
        }

        public List<CallDev> Devices
        {
            get { return _devices; }
        }

        public CallDev[] BoundDevs
        {
            get
            {
                List<CallDev> list = new List<CallDev>();
                foreach (CallDev dev in _devices)
                {
                    if(dev.Bound)
                        list.Add(dev);
                }
                // A new array is built on each read, reflecting the bound state at the moment of
                // the call.
                return list.ToArray ();
            }
        }

        public CallDev getDevice(String name)
        {
            foreach (CallDev dev in _devices)
                if (dev.Name.Equals(name)) return dev;
            return null;
        }

        protected void Init()
        {
            _tapiMng = new TapiManager("zalredor");
            _tapiMng.Initialize();
            _devices.Clear();
            foreach (TapiLine line in _tapiMng.Lines)
            {
                // The match ignores case and is a substring test. For example, a line named
                // "Standard Modem 56K" is included.
                if (line.Name.ToLower().Contains(NAME_FILTER))
                {
                    CallDev dev = new CallDev(line);
                    dev.PropChanged += new PropChangeHandler(dev_PropChanged);
                    _devices.Add(dev);
                }
            }
            _bInitialized = true;
        }

        public void ReInit()
        {
            Close();
            Init();
        }

        void dev_PropChanged(object sender, PropChangeArgs args)
        {
            // Only removal notifications are acted on. The sender is the CallDev that raised the
            // notification.
            if (args.PropName.Equals(CallDev.PROP_REMOVE))
                _devices.Remove((CallDev)sender);
        }

        public void Close()
        {
            if (!_bInitialized) return;
            // BoundDevs is a separate array, so unbinding inside the loop does not change the
            // collection being walked.
            foreach (CallDev dev in BoundDevs)
                dev.Bound = false;
            _tapiMng.Shutdown();
            _devices.Clear();
            // After Close the stored location is null rather than empty, until CurrCallingLoc is
            // set again.
            _currCallingLoc = null;
            _bInitialized = false;
        }
    }
}
