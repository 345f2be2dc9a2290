/*
 * An exception type that also reports itself. Constructing one writes its message at Error level
 * to the static LOG when LOG is set, and the assert helpers throw Exp when their condition fails.
 */
using System;
namespace Taldaria.Misc
{
	public class Exp:Exception
	{

		/// <summary>
		/// Null by default, so until a logger is assigned nothing is logged.
		/// </summary>
		public static TinyLog LOG=null;

		public Exp (string msg):
		base(msg)
		{
            if (LOG != null)
            {
                LOG.Error(msg);	
            }
		}

        public Exp(string msg,Exception exp) :
            base(msg,exp)
        {
            if (LOG != null)
            {
                LOG.Error(msg);
            }
        }

		public static void Log (string msg,params object[] para)
		{
            if (LOG == null) return;
			LOG.Error (msg,para);
		}

        public static void Log(string msg)
        {
            if (LOG == null) return;
            LOG.Error(msg);
        }

		

		public static void assertTrue(bool value,String msg)
		{
			if (!value)
				throw new Exp (msg);
		}
		
		public static void assertFalse(bool value,String msg)
		{
			if (value)
				throw new Exp (msg);
		}
		
		public static void assertNotNull(Object obj,String msg)
		{
			if (obj == null)
				throw new Exp (msg);
		}
	}
}
