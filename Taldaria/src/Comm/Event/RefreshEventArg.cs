using System;
using System.Data;

namespace Taldaria.Comm.Event
{
    /// <summary>
    /// Carries the row a lookup control has chosen to its MyRefresh and MyLeave handlers.
    /// </summary>
    public class RefreshEventArg : EventArgs
    {
        public DataRow _row;

        public RefreshEventArg(DataRow row)
        {
            _row = row;
        }
    }
}
