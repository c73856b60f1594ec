/*
 * Drives Tail, which watches a file and raises event_TailNotify once per appended line,
 * event_TailError on failure and event_TailStop when it ends. Notifications arrive asynchronously,
 * so the tests poll with WaitFor and lock the line list the handlers fill. Appends use a
 * FileStream with ReadWrite sharing. Lines present before StartTail are not reported, a truncated
 * file is read again from its start, and nothing arrives after StopTail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using FenvoBex.ResourceControl.File;

namespace Tests.ResourceControl
{
    public class TailTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tail" + Guid.NewGuid().ToString("N") + ".log");

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so this also works after
            // MissingFileReportsErrorThenStop, which never creates it.
            File.Delete(m_file);
        }

        private void Append(string text)
        {
            using (var s = new FileStream(m_file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                byte[] b = Encoding.UTF8.GetBytes(text);
                s.Write(b, 0, b.Length);
            }
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Polls up to 100 times at 50 ms, about five seconds in all. It then checks once more
            // so the result reflects the final state.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        [Fact]
        public void NotifiesAppendedLinesUntilStopped()
        {
            File.WriteAllText(m_file, "before\n");
            var lines = new List<string>();
            using (var tail = new Tail(""))
            {
                tail.event_TailNotify += (s, line) => { lock (lines) lines.Add(line); };
                Assert.True(tail.StartTail(m_file));
                // Starting a second watch while one is running fails and sets m_last_error.
                Assert.False(tail.StartTail(m_file));
                Assert.NotEqual("", tail.m_last_error);
                // The before line was already in the file and is never reported. The pause gives
                // the watcher time to start.
                Thread.Sleep(500);
                Append("one\ntwo\n");
                Assert.True(WaitFor(() => { lock (lines) return lines.Count >= 2; }));
                Append("three\n");
                Assert.True(WaitFor(() => { lock (lines) return lines.Count >= 3; }));
                Assert.Equal(new[] { "one", "two", "three" }, lines);
                File.WriteAllText(m_file, "new\n");    // truncated, as a rotated log
                Assert.True(WaitFor(() => { lock (lines) return lines.Count >= 4; }));
                // After truncation, the new first line is reported as a fresh line.
                Assert.Equal("new", lines[3]);

                Assert.True(tail.StopTail());
                Append("after\n");
                Thread.Sleep(400);
                // Nothing appended after StopTail is reported.
                Assert.Equal(4, lines.Count);
            }
        }

        [Fact]
        public void StopDuringANotificationRaisesStopNotError()
        {
            File.WriteAllText(m_file, "");
            string error = null;
            var busy = new ManualResetEvent(false);
            var stopped = new ManualResetEvent(false);
            using (var tail = new Tail(""))
            {
                // The handler blocks for a second so that StopTail arrives while a notification is
                // in progress.
                tail.event_TailNotify += (s, line) => { busy.Set(); Thread.Sleep(1000); };
                tail.event_TailError += (s, m) => error = m;
                tail.event_TailStop += s => stopped.Set();
                Assert.True(tail.StartTail(m_file));
                Thread.Sleep(300);
                Append("line\n");
                Assert.True(busy.WaitOne(5000));
                Assert.True(tail.StopTail());
                Assert.True(stopped.WaitOne(5000));
                // Stopping mid-notification raises event_TailStop without event_TailError.
                Assert.Null(error);
            }
        }

        [Fact]
        public void MissingFileReportsErrorThenStop()
        {
            string error = null;
            var stopped = new ManualResetEvent(false);
            using (var tail = new Tail(""))
            {
                tail.event_TailError += (s, m) => error = m;
                tail.event_TailStop += s => stopped.Set();
                // StartTail succeeds even though the file is absent. The failure arrives later
                // through event_TailError followed by event_TailStop, and GetInfo then returns
                // null.
                Assert.True(tail.StartTail(m_file));
                Assert.True(stopped.WaitOne(5000));
                Assert.False(string.IsNullOrEmpty(error));
                Assert.Null(tail.GetInfo(m_file));
            }
        }
    }
}
