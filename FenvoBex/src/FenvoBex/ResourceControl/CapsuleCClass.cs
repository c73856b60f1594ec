using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FenvoBex.ResourceControl
{
	/// <summary>
	/// Window messages and user32 calls the meeting program's window finder uses: the form takes
	/// the mouse with SetCapture, follows WM_MOUSEMOVE, and picks the window under the pointer
	/// on WM_LBUTTONUP.
	/// </summary>
	public class CapsuleCClass
	{
		/// <summary>マウス移動</summary>
		public const int WM_MOUSEMOVE = 0x0200;
		/// <summary>左ボタン離し</summary>
		public const int WM_LBUTTONUP = 0x0202;

		/// <summary>
		/// user32 の呼び出し
		/// </summary>
		public class Platform_Win32
		{
			/// <summary>マウスを hWnd に送る。直前にマウスを持っていたウィンドウを返す</summary>
			[DllImport("user32.dll")]
			public static extern IntPtr SetCapture(IntPtr hWnd);

			/// <summary>マウスを元に戻す</summary>
			[DllImport("user32.dll")]
			public static extern bool ReleaseCapture();

			/// <summary>ウィンドウを前面に出す</summary>
			[DllImport("user32.dll")]
			public static extern bool SetForegroundWindow(IntPtr hWnd);

			/// <summary>画面上の点にあるウィンドウ</summary>
			[DllImport("user32.dll")]
			public static extern IntPtr WindowFromPoint(Point point);
		}
	}
}
