/*
 * The user32 and gdi32 calls and constants that Capture uses.
 */
using System;
using System.Runtime.InteropServices;

namespace FenvoBex.Win32
{
	/// <summary>
	/// Declares the user32 and gdi32 entry points and two constants that Capture calls, plus a
	/// sequential Rect that GetWindowRect fills. Capture gets device contexts with GetWindowDC or
	/// CreateDC, copies pixels with BitBlt or StretchBlt, and returns each context through
	/// ReleaseDC or DeleteDC respectively.
	/// </summary>
	public class Win32
	{
		public const int GCL_HICONSM = -34;
		public const int SRCCOPY = 0x00CC0020;

		/// <summary>
		/// Sequential layout keeps Left, Top, Right, Bottom in declaration order, the order
		/// GetWindowRect writes them in.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Rect
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			/// <summary>
			/// Sizes are edge differences, so Left 100 and Right 900 give a width of 800.
			/// </summary>
			public int Width { get { return Right - Left; } }
			public int Height { get { return Bottom - Top; } }
		}

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessageTimeout(IntPtr hWnd, int Msg, int wParam, int lParam, int fuFlags, int uTimeout, out int lpdwResult);

		[DllImport("user32.dll")]
		public static extern uint GetClassLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref Rect rect);

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateDC(IntPtr lpszDriver, string lpszDevice, IntPtr lpszOutput, IntPtr lpInitData);

		[DllImport("gdi32.dll")]
		public static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, int dwRop);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);
	}
}
