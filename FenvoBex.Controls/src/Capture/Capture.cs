/*
 * Turns a window's icon, a window, or the whole multi-screen desktop into a GDI+ bitmap. The copy
 * methods borrow a device context from the bitmap's Graphics, copy pixels into it from a window or
 * screen device context, and release every borrowed or created context before returning. The
 * caller owns the returned bitmap and must dispose it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using FenvoBex.Win32;

namespace FenvoBex.Capture
{
    public class Capture
    {
        public Capture()
        {
        }

        public static Bitmap GetWindowSmallIconAsBitmap(System.Int32 handle)
        {
            try
            {
                int retval;

                System.IntPtr hWnd = new System.IntPtr(handle);

                // Three icon sources are tried in order, and the first non-zero handle wins: a
                // message with a 1000 ms timeout, then the window class's small icon, then a
                // second message with the same timeout.
                Win32.Win32.SendMessageTimeout(
                    hWnd, 0x7F, 0, 0, 0x0002, 1000, out retval);

                System.IntPtr hIcon = new System.IntPtr(retval);

                if (hIcon == System.IntPtr.Zero)
                {
                    // Get the icon for the calss.
                    retval = (int)Win32.Win32.GetClassLong(
                        hWnd, Win32.Win32.GCL_HICONSM);

                    hIcon = new System.IntPtr(retval);
                }

                if (hIcon == System.IntPtr.Zero)
                {
                    Win32.Win32.SendMessageTimeout(
                        hWnd, 0x0037, 0, 0, 0x0002, 1000, out retval);

                    hIcon = new System.IntPtr(retval);
                }

                if (hIcon == System.IntPtr.Zero) return null;
                else return Bitmap.FromHicon(hIcon);
            }
            catch (System.Exception) { }

            // Any exception during the lookup or the conversion is swallowed, so null means either
            // that no icon was found or that a step failed.
            return null;
        }

        public static Bitmap GetWindowCaptureAsBitmap(System.Int32 handle)
        {
            System.IntPtr hWnd = new System.IntPtr(handle);

            Win32.Win32.Rect windowsize = new Win32.Win32.Rect();
            if (!Win32.Win32.GetWindowRect(hWnd, ref windowsize))
                return null;
            // The bitmap matches the full window rectangle, and GetWindowDC covers the whole
            // window including its frame, so the BitBlt from 0,0 copies the entire window at
            // one-to-one size.
            Bitmap bitmap = new Bitmap(windowsize.Width, windowsize.Height);
            Graphics newGraphics = Graphics.FromImage(bitmap);
            System.IntPtr dc1 = newGraphics.GetHdc();
            System.IntPtr dc2 = Win32.Win32.GetWindowDC(hWnd);
            Win32.Win32.BitBlt(dc1, 0, 0, windowsize.Width, windowsize.Height, dc2, 0, 0, Win32.Win32.SRCCOPY);
            // The borrowed HDC must be released before the Graphics is disposed. The window DC was
            // obtained rather than created, so it goes back through ReleaseDC.
            newGraphics.ReleaseHdc(dc1);
            Win32.Win32.ReleaseDC(hWnd, dc2);
            newGraphics.Dispose();
            return bitmap;
        }

        public static Bitmap GetDesktopWindowCaptureAsBitmap()
        {
            //build area from screens which bounding box may not have 0,0 origin: http://msdn.microsoft.com/en-us/library/system.windows.forms.screen.allscreens.aspx
            Rectangle rect = Rectangle.Empty;
            Screen[] allScreens = Screen.AllScreens;
            foreach (Screen screen in allScreens)
            {
                // Screens can sit at negative coordinates, so the canvas is the union of all
                // screen bounds. For example, a primary screen at (0,0,1920,1080) and another at
                // (-1280,0,1280,1024) give (-1280,0,3200,1080).
                rect = Rectangle.Union(rect, screen.Bounds);
            }

            Bitmap bitmap = new Bitmap(rect.Width, rect.Height);
            Graphics newGraphics = Graphics.FromImage(bitmap);
            newGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            // Parts of the canvas that no screen covers get the desktop system color instead of
            // staying transparent.
            newGraphics.FillRectangle(SystemBrushes.Desktop, 0, 0, (rect.Width - rect.X), (rect.Height - rect.Y));
            IntPtr device1DC = newGraphics.GetHdc();          

            foreach (Screen screen in allScreens)
            {
                IntPtr dc2 = Win32.Win32.CreateDC(IntPtr.Zero, screen.DeviceName, IntPtr.Zero, IntPtr.Zero);

                //http://en.wikipedia.org/wiki/Coordinate_system use a standardized coordinate system anchored top left based at: v = V - O. "v" is the new vector, "V" is the original vector and "O" is the origin.
                int x = screen.Bounds.X - rect.X;
                // In the example above, the left screen's offset is 0 and the primary screen's is
                // 0 - (-1280) = 1280. The y offsets are worked out the same way.
                int y = screen.Bounds.Y - rect.Y;
                // Source and destination sizes are equal, so StretchBlt copies each screen
                // one-to-one from its own DC.
                bool result = Win32.Win32.StretchBlt(device1DC, x, y, screen.Bounds.Width, screen.Bounds.Height, dc2, 0, 0, screen.Bounds.Width, screen.Bounds.Height, Win32.Win32.SRCCOPY);
                // A failed copy is only traced, with the last Win32 error, and the remaining
                // screens are still captured. That screen's area keeps the fill color.
                if (!result)
                {
                    Win32Exception w32ex = new Win32Exception();
                    Trace.WriteLine(w32ex);
                }
                // Each per-screen DC was made with CreateDC, so it is deleted rather than
                // released, inside the loop.
                Win32.Win32.DeleteDC(dc2);
            }
            newGraphics.ReleaseHdc(device1DC);
            newGraphics.Dispose();
            return bitmap;
        }
    }
}
