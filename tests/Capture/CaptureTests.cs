/*
 * Runs the capture and window-picking helpers against real X windows. XLogo starts an xlogo
 * process at a fixed geometry and polls xwininfo until the window is viewable. It then records the
 * window id, its first child and its outer rectangle in root coordinates. The capture tests
 * compare those numbers with the bitmaps returned for that window, for the whole desktop and for a
 * form's small icon. The finder test moves the real pointer through the XTest extension, so
 * FinderForm receives mouse moves while it holds the capture. It then checks that the picked
 * window shows a red frame until Refresh clears it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using FenvoBex.ResourceControl;
using Capsule = FenvoBex.ResourceControl.CapsuleCClass;

namespace Tests.Capture
{
    // Another X program's window (Debian's xlogo, white with a black logo) to capture and pick.
    sealed class XLogo : IDisposable
    {
        /// <summary>
        /// Started in the constructor; Dispose kills it if it is still running and waits for it to
        /// exit.
        /// </summary>
        readonly Process process;
        public int Id, Inner;     // the top-level window and the logo widget's window filling it
        public Rectangle Outer;   // root coordinates, border included

        public XLogo(int x, int y)
        {
            // A fresh title per instance lets xwininfo -name match only this window and never one
            // left over from another instance.
            string title = "CaptureTest" + Guid.NewGuid().ToString("N");
            // For x=40, y=50 the geometry reads "120x90+40+50": an interior 120 wide and 90 high,
            // placed at (40,50).
            process = Process.Start("xlogo", "-title " + title + " -bg white -fg black -geometry 120x90+" + x + "+" + y);
            // Polls every 100 ms, up to 100 times (about ten seconds), and stops once Id is set;
            // if the window never becomes viewable, Id stays 0.
            for (int i = 0; i < 100 && Id == 0; i++)
            {
                Thread.Sleep(100);
                string info = Run("xwininfo", "-name " + title);
                // Until the window is mapped, xwininfo does not report IsViewable and the geometry
                // fields are not yet useful, so the loop tries again.
                if (!info.Contains("IsViewable")) continue;
                int border = Field(info, "Border width");
                // The border counts on both sides: a 120-wide interior with a border of 1 gives an
                // outer width of 122.
                Outer = new Rectangle(Field(info, "Absolute upper-left X"), Field(info, "Absolute upper-left Y"),
                    Field(info, "Width") + 2 * border, Field(info, "Height") + 2 * border);
                Id = Convert.ToInt32(Regex.Match(info, "Window id: 0x([0-9a-f]+)").Groups[1].Value, 16);
                // The regex allows a line break after "child:", so it takes the first id listed
                // under the child count.
                Inner = Convert.ToInt32(Regex.Match(Run("xwininfo", "-children -id " + Id), @"child:\s+0x([0-9a-f]+)").Groups[1].Value, 16);
            }
            Thread.Sleep(300);   // drawn
        }

        /// <summary>
        /// Returns the first integer after "name:", negative ones included, for windows partly off
        /// the left or top edge; int.Parse throws if the field is missing.
        /// </summary>
        static int Field(string info, string name) { return int.Parse(Regex.Match(info, name + @":\s+(-?\d+)").Groups[1].Value); }

        /// <summary>
        /// Standard output is read to its end before WaitForExit, so the child cannot stall on a
        /// full pipe while this side waits for it to exit.
        /// </summary>
        internal static string Run(string file, string args)
        {
            ProcessStartInfo si = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(si)) { string o = p.StandardOutput.ReadToEnd(); p.WaitForExit(); return o; }
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            process.Dispose();
            // Gives the server time to destroy the window; the null check after the using block in
            // the first test depends on the window being gone.
            Thread.Sleep(200);
        }
    }

    public class CaptureTests
    {
        /// <summary>
        /// Built with FromArgb rather than Color.White and Color.Black because Color equality also
        /// compares the name, and GetPixel returns unnamed colours.
        /// </summary>
        static readonly Color White = Color.FromArgb(255, 255, 255, 255), Black = Color.FromArgb(255, 0, 0, 0);

        [Fact]
        public void WindowCapture_CopiesAnotherProgramsWindow_AndNullForAHandleThatIsNoWindow()
        {
            // Declared outside the using block so the same id can be tried again after the window
            // is destroyed.
            int id;
            using (XLogo logo = new XLogo(40, 50))
            {
                id = logo.Id;
                using (Bitmap b = FenvoBex.Capture.Capture.GetWindowCaptureAsBitmap(id))
                {
                    // The capture includes the border, so its size equals Outer and not the 120x90
                    // interior.
                    Assert.Equal(logo.Outer.Size, b.Size);
                    Assert.Equal(White, b.GetPixel(4, 4));
                    bool logoSeen = false;
                    // Scans the middle row from left to right and stops at the first black pixel,
                    // which belongs to the logo.
                    for (int x = 0; x < b.Width && !logoSeen; x++) logoSeen = b.GetPixel(x, b.Height / 2) == Black;
                    Assert.True(logoSeen);
                }
            }
            Assert.Null(FenvoBex.Capture.Capture.GetWindowCaptureAsBitmap(id));
        }

        [Fact]
        public void DesktopCapture_CoversTheUnionOfAllScreensWithTheirPixels()
        {
            // The desktop bitmap is expected to match the union of all screen bounds; two 1024x768
            // screens side by side give 2048x768.
            Rectangle all = Rectangle.Empty;
            foreach (Screen s in Screen.AllScreens) all = Rectangle.Union(all, s.Bounds);
            using (XLogo logo = new XLogo(300, 200))
            using (Bitmap b = FenvoBex.Capture.Capture.GetDesktopWindowCaptureAsBitmap())
            using (Bitmap w = FenvoBex.Capture.Capture.GetWindowCaptureAsBitmap(logo.Id))
            {
                Assert.Equal(all.Size, b.Size);
                // Every 7th pixel in each direction is compared after shifting into desktop
                // coordinates; with Outer at (300,200) and the union at (0,0), window pixel (7,14)
                // must equal desktop pixel (307,214).
                for (int y = 0; y < w.Height; y += 7)
                    for (int x = 0; x < w.Width; x += 7)
                        Assert.Equal(w.GetPixel(x, y), b.GetPixel(logo.Outer.X - all.X + x, logo.Outer.Y - all.Y + y));
            }
        }

        [Fact]
        public void SmallIcon_OfAFormWithAnIcon_NullForOneWithout()
        {
            // A blue top-left quarter on lime, so (2,2) must read blue and (12,12) must read lime
            // (0,255,0).
            Bitmap picture = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(picture)) { g.Clear(Color.Lime); g.FillRectangle(Brushes.Blue, 0, 0, 8, 8); }
            using (Form with = new Form { Icon = Icon.FromHandle(picture.GetHicon()) })
            using (Form without = new Form { ShowIcon = false })
            {
                // DoEvents lets both forms create and show their windows before the icons are
                // requested.
                with.Show(); without.Show(); Application.DoEvents();
                using (Bitmap icon = FenvoBex.Capture.Capture.GetWindowSmallIconAsBitmap((int)with.Handle))
                {
                    Assert.Equal(new Size(16, 16), icon.Size);
                    Assert.Equal(Color.FromArgb(255, 0, 0, 255), icon.GetPixel(2, 2));
                    Assert.Equal(Color.FromArgb(255, 0, 255, 0), icon.GetPixel(12, 12));
                }
                // A form shown without an icon yields null rather than an empty bitmap.
                Assert.Null(FenvoBex.Capture.Capture.GetWindowSmallIconAsBitmap((int)without.Handle));
            }
        }

        // The finder as frmMain drives it: a press on the picture takes the capture for the form,
        // whose WndProc then follows the real pointer over another program's window and frames it.
        class FinderForm : Form
        {
            /// <summary>
            /// At (10,10) and 32x32, client point (16,16) is the picture's centre.
            /// </summary>
            public PictureBox Finder = new PictureBox { Location = new Point(10, 10), Size = new Size(32, 32) };
            public IntPtr Picked;
            public bool Released;
            public int MovesOutside;

            public FinderForm()
            {
                // Placed at (700,100), well clear of the logo at (40,50), so the pointer over the
                // logo is outside Bounds.
                StartPosition = FormStartPosition.Manual; Location = new Point(700, 100); Size = new Size(200, 200);
                Controls.Add(Finder);
                // The capture goes to the form's handle, not to the picture box, so every later
                // move reaches this form's WndProc even over other programs' windows.
                Finder.MouseDown += (s, e) => Capsule.Platform_Win32.SetCapture(Handle);
            }

            protected override void WndProc(ref Message m)
            {
                // Only WM_MOUSEMOVE looks up the window under the pointer; for every other message
                // h is zero and nothing is picked.
                IntPtr h = m.Msg == Capsule.WM_MOUSEMOVE ? Capsule.Platform_Win32.WindowFromPoint(Cursor.Position) : IntPtr.Zero;
                // Points over the form itself are skipped, so neither the form nor its own
                // controls are ever picked.
                if (h != IntPtr.Zero && !Bounds.Contains(Cursor.Position))
                {
                    MovesOutside++;
                    // The previous window is refreshed only when the pointer has moved to a
                    // different one, so only the current window keeps its frame.
                    if (Picked != IntPtr.Zero && Picked != h) WindowHighlighter.Refresh(Picked);
                    Picked = h;
                    WindowHighlighter.Highlight(h);
                }
                if (m.Msg == Capsule.WM_LBUTTONUP) { Released = true; Capsule.Platform_Win32.ReleaseCapture(); }
                // Always passed on, so the form's normal message handling still runs.
                base.WndProc(ref m);
            }
        }

        [DllImport("libX11.so.6")] internal static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] internal static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] internal static extern int XSync(IntPtr display, bool discard);
        /// <summary>
        /// A screen of -1 means the pointer's current screen, and a zero delay sends the event at
        /// once.
        /// </summary>
        [DllImport("libXtst.so.6")] internal static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
        [DllImport("libXtst.so.6")] internal static extern int XTestFakeButtonEvent(IntPtr display, int button, bool press, IntPtr delay);

        /// <summary>
        /// About 300 ms of message processing, so each faked event is handled before the next step.
        /// </summary>
        static void Pump()
        {
            for (int i = 0; i < 30; i++) { Application.DoEvents(); Thread.Sleep(10); }
        }

        [Fact]
        public void Finder_FollowsThePointerOverAnotherWindow_FramesIt_AndEndsOnRelease()
        {
            // A separate display connection (IntPtr.Zero takes DISPLAY) used only to inject
            // pointer events.
            IntPtr x = XOpenDisplay(IntPtr.Zero);
            try
            {
                using (XLogo logo = new XLogo(40, 50))
                using (FinderForm form = new FinderForm())
                {
                    form.Show(); Pump();
                    Point onFinder = form.Finder.PointToScreen(new Point(16, 16));
                    // Precondition: nothing covers the finder, so the fake press lands on it and
                    // its MouseDown takes the capture.
                    Assert.Equal(form.Finder.Handle, Capsule.Platform_Win32.WindowFromPoint(onFinder));

                    // The order matters: move onto the finder, press, then move to roughly the
                    // logo's centre; each event is flushed with XSync and pumped before the next.
                    XTestFakeMotionEvent(x, -1, onFinder.X, onFinder.Y, IntPtr.Zero); XSync(x, false); Pump();
                    XTestFakeButtonEvent(x, 1, true, IntPtr.Zero); XSync(x, false); Pump();
                    XTestFakeMotionEvent(x, -1, logo.Outer.X + 60, logo.Outer.Y + 45, IntPtr.Zero); XSync(x, false); Pump();
                    Assert.True(form.MovesOutside > 0);
                    Assert.Equal(new IntPtr(logo.Inner), form.Picked);   // the deepest window, as on Windows
                    // Red at (2,2), inside the window's edge, shows the highlight frame was drawn
                    // over the white background.
                    using (Bitmap framed = FenvoBex.Capture.Capture.GetWindowCaptureAsBitmap(logo.Id))
                        Assert.Equal(Color.FromArgb(255, 255, 0, 0), framed.GetPixel(2, 2));

                    XTestFakeButtonEvent(x, 1, false, IntPtr.Zero); XSync(x, false); Pump();
                    Assert.True(form.Released);
                    // Refresh removes the frame, so the same pixel reads white again.
                    WindowHighlighter.Refresh(form.Picked); Pump();
                    using (Bitmap plain = FenvoBex.Capture.Capture.GetWindowCaptureAsBitmap(logo.Id))
                        Assert.Equal(White, plain.GetPixel(2, 2));
                }
            }
            finally { XTestFakeButtonEvent(x, 1, false, IntPtr.Zero); XCloseDisplay(x); }
        }
    }
}
