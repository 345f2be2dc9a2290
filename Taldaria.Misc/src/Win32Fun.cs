using System;
using System.Runtime.InteropServices;


namespace Taldaria.Misc
{
	public class Win32Fun 
	{


		[DllImport("kernel32")]
		public static extern IntPtr LoadLibrary(string librayName);


		/// <summary>
		/// Ends the process at once; managed finally blocks and finalizers do not run.
		/// </summary>
		[DllImport("kernel32")]
		public static extern void ExitProcess(uint uExitCode);
		


		//发送消息到窗口的消息队列中。
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);


		/// <summary>
		/// Returns nNumber * nNumerator / nDenominator, rounded, with a 64-bit intermediate, so the
		/// product cannot overflow; e.g. MulDiv(96, 3, 2) = 144.
		/// </summary>
		[DllImport("kernel32")]
		public static extern int MulDiv(
		  int nNumber,      // 要乘的数
		  int nNumerator, // 要乘的数
		  int nDenominator  // 要除的数
		);



        /// <summary>
        /// 获取窗口的设备上下文句柄
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(
            IntPtr hwnd // handle to window
        );

        /// <summary>
        /// Each handle from GetDC must be given back here with the same hwnd.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(
            IntPtr hwnd, // handle to window
            IntPtr hdc   // handle to device context
        );

        [DllImport("Gdi32.dll")]
        public static extern int GetDeviceCaps(
            IntPtr hdc, // handle to DC
            int nIndex  // index of capability
        );

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(
            int index  // index of capability
        );

    }
}
