using System;
using System.Runtime.InteropServices;

namespace FenvoBex.ResourceControl
{
	/// <summary>
	/// Frames a window on the screen while the finder is over it: Highlight draws a solid frame
	/// inside the window's rectangle on its window DC, and Refresh has the window repaint itself
	/// (frame and children included), which removes the frame.
	/// </summary>
	public class WindowHighlighter
	{
		private const int FRAME_WIDTH = 3;
		private const int FRAME_COLOR = 0x0000FF;		// COLORREF 0x00BBGGRR: red
		private const int PS_INSIDEFRAME = 6;
		private const int NULL_BRUSH = 5;
		private const int RDW_INVALIDATE = 0x0001;
		private const int RDW_ERASE = 0x0004;
		private const int RDW_ALLCHILDREN = 0x0080;
		private const int RDW_UPDATENOW = 0x0100;
		private const int RDW_FRAME = 0x0400;

		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		[DllImport("user32.dll")]
		private static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);
		[DllImport("user32.dll")]
		private static extern IntPtr GetWindowDC(IntPtr hWnd);
		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
		[DllImport("user32.dll")]
		private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, int flags);
		[DllImport("gdi32.dll")]
		private static extern IntPtr CreatePen(int fnPenStyle, int nWidth, int crColor);
		[DllImport("gdi32.dll")]
		private static extern IntPtr GetStockObject(int fnObject);
		[DllImport("gdi32.dll")]
		private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);
		[DllImport("gdi32.dll")]
		private static extern bool Rectangle(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

		/// <summary>ウィンドウを枠で囲む</summary>
		public static void Highlight(IntPtr hwnd)
		{
			RECT rect = new RECT();
			if (!GetWindowRect(hwnd, ref rect))
				return;
			IntPtr hdc = GetWindowDC(hwnd);
			if (hdc == IntPtr.Zero)
				return;
			// The window DC's origin is the window's top-left corner, frame included.
			IntPtr pen = CreatePen(PS_INSIDEFRAME, FRAME_WIDTH, FRAME_COLOR);
			IntPtr old_pen = SelectObject(hdc, pen);
			IntPtr old_brush = SelectObject(hdc, GetStockObject(NULL_BRUSH));
			Rectangle(hdc, 0, 0, rect.Right - rect.Left, rect.Bottom - rect.Top);
			SelectObject(hdc, old_brush);
			SelectObject(hdc, old_pen);
			DeleteObject(pen);
			ReleaseDC(hwnd, hdc);
		}

		/// <summary>枠を消す(ウィンドウを描き直させる)</summary>
		public static void Refresh(IntPtr hwnd)
		{
			RedrawWindow(hwnd, IntPtr.Zero, IntPtr.Zero,
				RDW_FRAME | RDW_INVALIDATE | RDW_ERASE | RDW_UPDATENOW | RDW_ALLCHILDREN);
		}
	}
}
