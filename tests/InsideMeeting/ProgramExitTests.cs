/*
 * Starts the program as a separate mono process against an in-process call-client server and waits
 * until its new X window is shown and the server lists the user inside the meeting. It then sends
 * the window the close-box message directly over Xlib. It checks that the process exits with code
 * 0 and that the user disappears from the server's user list. Windows shown before the start are
 * excluded, so only this run's window is targeted. The finally block kills a leftover process,
 * closes the display, stops the server and removes the temp folder, plus the work folder if this
 * run created it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using CallClientStub;
using Tests.Capture;
using Xunit;
using static Tests.Capture.CaptureTests;

namespace Tests.InsideMeeting
{
    /// <summary>The program run as its own process (mono InsideMeeting.exe), attached to the call-client stand-in.</summary>
    public class ProgramExitTests
    {
        /// <summary>
        /// XInternAtom turns a name into an atom; the close message below needs two of them.
        /// </summary>
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        /// <summary>
        /// The event is passed as a raw array of 24 longs, the size of an Xlib XEvent on a 64-bit
        /// system, so each index below is one 8-byte slot of an XClientMessageEvent.
        /// </summary>
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, long[] xevent);

        /// <summary>The shown top-level windows whose title starts with the program's.</summary>
        static List<IntPtr> ProgramWindows() =>
            Regex.Matches(XLogo.Run("xwininfo", "-root -children"), @"0x([0-9a-f]+) ""InsideMeeting").Cast<Match>()
                .Select(m => new IntPtr(Convert.ToInt64(m.Groups[1].Value, 16)))
                .Where(w => XLogo.Run("xwininfo", "-id " + w).Contains("IsViewable")).ToList();

        [Fact]
        public void ClosingTheWindowEndsTheProcessAndTheStandInSeesTheUserLeave()
        {
            // The random temp folder receives the program's event log store through
            // MONO_EVENTLOG_TYPE, which keeps its entries out of any shared store; it is deleted
            // in the finally block.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string bin = AppDomain.CurrentDomain.BaseDirectory, work = Path.Combine(bin, "work");
            // Remembered so that the finally block deletes the work folder only when this run
            // created it.
            bool hadWork = Directory.Exists(work);
            var server = new Server { Log = TextWriter.Null };
            // The server is started with 0, and the program is then given the port read back from
            // server.Port.
            server.Start(0);
            IntPtr x = XOpenDisplay(IntPtr.Zero);
            var si = new ProcessStartInfo("mono", "InsideMeeting.exe") { WorkingDirectory = bin, UseShellExecute = false };
            si.EnvironmentVariables["CALLCLIENT_STUB_PORT"] = server.Port.ToString();
            si.EnvironmentVariables["CALLCLIENT_STUB_USER"] = "carol";
            si.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "eventlog");
            // Windows already shown before the start are subtracted later, so a window of another
            // instance is never taken for this one.
            List<IntPtr> before = ProgramWindows();
            Process program = Process.Start(si);
            try
            {
                IntPtr window = IntPtr.Zero;
                // Polls every 100 ms for up to 300 rounds (about 30 s) and stops once a new window
                // has appeared and the server lists carol as inside the meeting.
                for (int i = 0; i < 300 && (window == IntPtr.Zero || !server.Execute("users").Contains("carol NORMAL inside_meeting")); i++)
                {
                    Thread.Sleep(100);
                    window = ProgramWindows().Except(before).FirstOrDefault();
                }
                // Checked again after the loop, so a timeout fails here with the server's user
                // list in the message.
                Assert.Contains("carol NORMAL inside_meeting", server.Execute("users"));
                // The attach handler still pumps messages while it asks for the user's name (a
                // close inside that pump is Mono's DoEvents dropping the quit, not this test's job).
                Thread.Sleep(2000);

                // The close box: WM_PROTOCOLS / WM_DELETE_WINDOW as a ClientMessage (type 33, format 32).
                long[] close = new long[24];
                // Slots: 0 is the type ClientMessage, 1 is the serial (left at zero), 2 sets
                // send_event, 3 is the display and 4 is the target window.
                close[0] = 33; close[2] = 1; close[3] = (long)x; close[4] = (long)window;
                // Slot 5 is message_type WM_PROTOCOLS, and slot 6 is the format: 32 means the data
                // are read as longs.
                close[5] = (long)XInternAtom(x, "WM_PROTOCOLS", false); close[6] = 32;
                // data.l[0] names the protocol WM_DELETE_WINDOW, which a window manager sends for
                // the close box; the remaining data slots stay zero.
                close[7] = (long)XInternAtom(x, "WM_DELETE_WINDOW", false);
                XSendEvent(x, window, false, IntPtr.Zero, close);
                // XSync flushes the output buffer so the event reaches the X server before the
                // wait starts.
                XSync(x, false);

                // Allows up to 20 s for the process to end, and then requires exit code 0.
                Assert.True(program.WaitForExit(20000), "the program's process still runs after its window closed");
                Assert.Equal(0, program.ExitCode);
                // The leave can reach the server after the process has ended, so the list is
                // polled for up to 50 × 100 ms before the final check.
                for (int i = 0; i < 50 && server.Execute("users").Contains("carol"); i++) Thread.Sleep(100);
                Assert.DoesNotContain("carol", server.Execute("users"));
            }
            finally
            {
                // A failed assertion can leave the program running; killing it here keeps it from
                // outliving the test.
                if (!program.HasExited) program.Kill();
                XCloseDisplay(x);
                server.Stop();
                if (!hadWork && Directory.Exists(work)) Directory.Delete(work, true);
                Directory.Delete(dir, true);
            }
        }
    }
}
