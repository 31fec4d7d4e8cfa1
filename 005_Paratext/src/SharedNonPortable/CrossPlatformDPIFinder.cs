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

		public override double GetDPI()
		{
			return GetDeviceCaps(GetDC(IntPtr.Zero), LOGPIXELSX);
		}
	}
}
