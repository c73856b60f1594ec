using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using CallClientStub;
using Xunit;

namespace Tests.InsideMeeting
{
    /// <summary>The program run as its own process (mono InsideMeeting.exe), attached to the call-client stand-in.</summary>
    public class ProgramExitTests
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
        [DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);
        [DllImport("libX11.so.6")] static extern int XFree(IntPtr data);
        [DllImport("libX11.so.6")] static extern int XGetWindowAttributes(IntPtr display, IntPtr w, int[] attributes);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, long[] xevent);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);

        /// <summary>The shown (IsViewable: map_state, the XWindowAttributes' 24th int) top-level windows whose title starts with the program's.</summary>
        static List<IntPtr> ProgramWindows(IntPtr x)
        {
            var found = new List<IntPtr>();
            XQueryTree(x, XDefaultRootWindow(x), out _, out _, out IntPtr children, out uint count);
            for (int i = 0; i < count; i++)
            {
                IntPtr w = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                int[] attributes = new int[40];
                if (XGetWindowAttributes(x, w, attributes) != 0 && attributes[23] == 2 && XFetchName(x, w, out IntPtr name) != 0 && name != IntPtr.Zero)
                {
                    if (Marshal.PtrToStringAnsi(name).StartsWith("InsideMeeting")) found.Add(w);
                    XFree(name);
                }
            }
            if (children != IntPtr.Zero) XFree(children);
            return found;
        }

        [Fact]
        public void ClosingTheWindowEndsTheProcessAndTheStandInSeesTheUserLeave()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string bin = AppDomain.CurrentDomain.BaseDirectory, work = Path.Combine(bin, "work");
            bool hadWork = Directory.Exists(work);
            var server = new Server { Log = TextWriter.Null };
            server.Start(0);
            IntPtr x = XOpenDisplay(IntPtr.Zero);
            var si = new ProcessStartInfo("mono", "InsideMeeting.exe") { WorkingDirectory = bin, UseShellExecute = false };
            si.EnvironmentVariables["CALLCLIENT_STUB_PORT"] = server.Port.ToString();
            si.EnvironmentVariables["CALLCLIENT_STUB_USER"] = "carol";
            si.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "eventlog");
            List<IntPtr> before = ProgramWindows(x);
            Process program = Process.Start(si);
            try
            {
                IntPtr window = IntPtr.Zero;
                for (int i = 0; i < 300 && (window == IntPtr.Zero || !server.Execute("users").Contains("carol NORMAL inside_meeting")); i++)
                {
                    Thread.Sleep(100);
                    window = ProgramWindows(x).Except(before).FirstOrDefault();
                }
                Assert.Contains("carol NORMAL inside_meeting", server.Execute("users"));
                // The attach handler still pumps messages while it asks for the user's name (a
                // close inside that pump is Mono's DoEvents dropping the quit, not this test's job).
                Thread.Sleep(2000);

                // The close box: WM_PROTOCOLS / WM_DELETE_WINDOW as a ClientMessage (type 33, format 32).
                long[] close = new long[24];
                close[0] = 33; close[2] = 1; close[3] = (long)x; close[4] = (long)window;
                close[5] = (long)XInternAtom(x, "WM_PROTOCOLS", false); close[6] = 32;
                close[7] = (long)XInternAtom(x, "WM_DELETE_WINDOW", false);
                XSendEvent(x, window, false, IntPtr.Zero, close);
                XFlush(x);

                Assert.True(program.WaitForExit(20000), "the program's process still runs after its window closed");
                Assert.Equal(0, program.ExitCode);
                for (int i = 0; i < 50 && server.Execute("users").Contains("carol"); i++) Thread.Sleep(100);
                Assert.DoesNotContain("carol", server.Execute("users"));
            }
            finally
            {
                if (!program.HasExited) program.Kill();
                XCloseDisplay(x);
                server.Stop();
                if (!hadWork && Directory.Exists(work)) Directory.Delete(work, true);
                Directory.Delete(dir, true);
            }
        }
    }
}
