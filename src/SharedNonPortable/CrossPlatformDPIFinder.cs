/*
 * Reports the screen's DPI: Get returns a Windows subclass that asks GDI for the screen's logical
 * pixels per inch, and on other platforms GetDPI returns a fixed 96.
 */
using System;
using System.Runtime.InteropServices;
using PtxUtils;

namespace SharedNonPortable
{
	public class CrossPlatformDPIFinder
	{
		public static CrossPlatformDPIFinder Get()
		{
			if (Platform.IsWindows)
			{
				return new WindowsDPIFinder();
			}
			return new CrossPlatformDPIFinder();
		}

		public virtual double GetDPI()
		{
			return 96; //Default to 96
		}
	}

	public class WindowsDPIFinder : CrossPlatformDPIFinder
	{
		private const int LOGPIXELSX = 88;
		private const int LOGPIXELSY = 90;

		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		[DllImport("user32.dll")]
		static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		public override double GetDPI()
		{
			// Uses the whole-screen device context from a null window handle, reads only the
			// horizontal value, and releases the context before returning.
			IntPtr hdc = GetDC(IntPtr.Zero);
			int dpi = GetDeviceCaps(hdc, LOGPIXELSX);
			ReleaseDC(IntPtr.Zero, hdc);
			return dpi;
		}
	}
}
